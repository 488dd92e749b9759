namespace L250_DLL
{
    public partial class Protocol
    {
        /// <summary>
        /// Event codes as they travel in an event record: the low 14 bits are the code and the top
        /// two bits the source device (see Event.DeviceMask / EventDeviceMask).
        /// The firmware's own numbering is not in these files: the codes are numbered here, in this
        /// one place, and only the members the library names are listed.
        /// </summary>
        public enum Events : ushort
        {
            EVENT_HS_HIGH_BAC_VIOLATION = 1,
            EVENT_HS_BAC_FAILED = 2,
            EVENT_HS_BAC_WARN = 3,
            EVENT_HS_BAC_PASS = 4,
            EVENT_HS_CALIBRATION = 5,
            EVENT_HS_BRAC = 6,
            EVENT_HS_BRAC_CALIBRATION_STABILITY = 7,
            EVENT_HS_BRAC_CALIBRATION_VERIFICATION = 8,
            EVENT_HS_PERSONAL_BREATH_TEST = 9,
            BAC_MMU_EVENT = 10,
            EVENT_HS_CAR_BATT_VOLTAGE_LOW = 11,
            EVENT_HS_INPUT_VOLTAGE_LOW = 12,
            EVENT_HS_CAR_BATTERY_VOLTAGE = 13,
            EVENT_HS_FAILED_LITHIUM_BATTERY = 14,
            EVENT_HS_WORKING_LITHIUM_BATTERY = 15,
            EVENT_HS_BREATH_TEMP_DATA = 16
        }
    }
}
