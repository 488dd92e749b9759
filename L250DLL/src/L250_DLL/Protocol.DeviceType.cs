#pragma warning disable

namespace L250_DLL
{

    public partial class Protocol
    {

        public enum DateFormat
        {
            MM_DD_YY,
            YYYY_MM_DD,
            DD_MM_YY
        };

        public enum DeviceType
        {
            PRO_PC_DEVICE=5,
            PRO_HANDSET_BOOTLOADER_DEVICE=10,
            PRO_BROADCAST_DEVICE=11,
            PRO_RELAY_BOOTLOADER_DEVICE=12,
            PRO_FC250_CAMERA_DEVICE=22,
            PRO_CAMERA_BOOTLOADER_DEVICE=23,
            PRO_FC250_HANDSET_DEVICE=24,
            PRO_FC250_RELAY_DEVICE=25,   
            PRO_MMU_BASE_DEVICE=26,
            PRO_MMU_BOOTLOADER_DEVICE=27,
            PRO_HANDSET_BOOTLOADER_APPLICATION_DEVICE=28,
            PRO_RELAY_BOOTLOADER_APPLICATION_DEVICE=29,
            PRO_CAMERA_BOOTLOADER_APPLICATION_DEVICE=30,
            PRO_MMU_BOOTLOADER_APPLICATION_DEVICE = 31,
            PRO_CELL_APP_DEVICE = 32,
            PRO_WIRELESS_SERVER = 33,
            PRO_PAMV3_SAMPLER_DEVICE = 34,			/* MSP430 based PAMv3 Sampler Device */
            PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE = 35,			/* MSP430 based PAMv3 Sampler Bootloader Device */
            PRO_PAMV3_SAMPLER_BOOTLOADER_APPLICATION_DEVICE = 36,	    /* MSP430 based PAMv3 Sampler BootLoader Dev */
            PRO_VMSM_DEVICE,           /* Vaporing Mercury Speciation Meter (VMSM) */
            PRO_VMSM_BOOTLOADER_DEVICE,   /* VMSM Bootloader Device */
            PRO_ISAM_DEVICE,           /* Isokinetic Sampling Meter Device (PAMv3-C ) */
            PRO_ISAM_BOOTLOADER_DEVICE,    /* Isokinetic Sampling Meter Bootloader Device (PAMv3-C ) */
            PRO_NULL_DEVICE = 253,
            PRO_LAST_DEVICE_TYPE = 255

        };
    }

}
