using System;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;

using FTD2XX_NET;

using DeviceInfo = L250_DLL.L250.DeviceInfo;

namespace L250_DLL
{
    /// <summary>
    /// Interface class into the L250 device. Contains all the data and function calls necessary to communicate with
    /// the L250 host.
    /// </summary>
    public partial class L250
    {
        /// <summary>
        /// This function takes a device, version and then returns the layout and length for that specific device.
        /// </summary>
        void VersionToLayoutLength(Protocol.PacketType pktType, int version, ref byte layout, ref ushort length)
        {
            int versionLevel = version / 10;

            switch (pktType)
            {
                case Protocol.PacketType.PRO_PKT_TYPE_HANDSET_OPTIONS:
                    {
                        switch (versionLevel)
                        {
                            case  107: // Software Release 0.1, 1.0
                            {
                                layout = 18;
                                length = 655;
                                break;
                            }
                            case 108: // Software Release 1.2
                            {
                                layout = 19;
                                length = 673;
                                break;
                            }
                            case 109: /* Release 2.0.2
                                                Release 2.0.1
                                                Release 2.0.0 */
                            case 110: /* Release 2.0.2
                                                Release 2.0.1
                                                Release 2.0.0 */
                            {
                                layout = 20;
                                length = 709;
                                break;
                            }
                            case 111: // Software Release 2.1
                            {
                                layout = 21;
                                length = 791;
                                break;
                            }
                            case 1118: // Software Release 3.0
                            case 1119: // Software Release 3.4
                            {
                                layout = 22;
                                length = 823;
                                break;
                            }
                            default:
                            {
                                layout = 0;
                                length = 0;
                                break;
                            }
                        }
                        break;
                    }
                case Protocol.PacketType.PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS:
                    {
                        switch (versionLevel)
                        {
                            case 107: // Software Release 0.1, 1.0
                            case 108: // Software Release 1.2
                            {
                                layout = 10;
                                length = 289;
                                break;
                            }
                            case 109: /* Release 2.0.2
                                                Release 2.0.1
                                                Release 2.0.0 */
                            case 110: /* Release 2.0.2
                                                Release 2.0.1
                                                Release 2.0.0 */
                            case 111: // Software Release 2.1
                            case 1118: // Software Release 3.0
                            case 1119: // Software Release 3.4
                            {
                                layout = 11;
                                length = 321;
                                break;
                            }
                            default:
                            {
                                layout = 0;
                                length = 0;
                                break;
                            }
                        }
                        break;
                    }
                case Protocol.PacketType.PRO_PKT_TYPE_MMU_OPTIONS:
                    {
                        switch (versionLevel)
                        {
                            case  107: // Software Release 0.1, 1.0
                            case  108:// Software Release 1.2
                            {
                                layout = 7;
                                length = 607;
                                break;
                            }
                            case 109: /* Release 2.0.2
                                                    Release 2.0.1
                                                    Release 2.0.0 */
                            case 110: /* Release 2.0.2
                                                    Release 2.0.1
                                                    Release 2.0.0 */
                            case 111: // Software Release 2.1
                            case 1118: // Software Release 3.0
                            case 1119: // Software Release 3.0
                            {
                                layout = 8;
                                length = 639;
                                break;
                            }
                            case 100: // unreleased PAM2 (prototype pam)
                            {
                                layout = 1;
                                length = 839;
                                break;
                            }

                            default:
                            {
                                layout = 0;
                                length = 0;
                                break;
                            }
                        }
                        break;
                    }
                case Protocol.PacketType.PRO_PKT_TYPE_HANDSET_ENGINEERING:
                    {
                        switch (versionLevel)
                        {
                            case  107: // Software Release 0.1, 1.0
                            case  108:// Software Release 1.2
                            {
                                layout = 8;
                                length = 112;
                                break;
                            }
                            case 109: // Software Release 2.0
                            {
                                layout = 9;
                                length = 188;
                                break;
                            }
                            case 100: // Software Release Prototype
                            case 110: // Software Release 2.0.1
                            case 111: // Software Release 2.1
                            case 1118: // Software Release 3.0
                            case 1119: // Software Release 3.4
                            {
                                layout = 10;
                                length = 192;
                                break;
                            }
                            default: {
                                layout = 0;
                                length = 0;
                                break;
                            }
                        }
                        break;
                    }
                case Protocol.PacketType.PRO_PKT_TYPE_DATES:
                    {
                        switch (versionLevel)
                        {
                            case 107: // Software Release 0.1, 1.0
                            case 108:// Software Release 1.2
                            case 109: // Software Release 2.0
                            case 110: // Software Release 2.0.1
                            {
                                layout = 3;
                                length = 20;
                                break;
                            }
                            case 100: // Software Release Prototype
                            case 111: // Software Release 2.1
                            case 1118: // Software Release 3.0
                            case 1119: // Software Release 3.4
                            {
                                layout = 4;
                                length = 26;
                                break;
                            }
                            default: {
                                layout = 0;
                                length = 0;
                                break;
                            }
                        }
                        break;
                    }
                default:
                    {
                        layout = 0;
                        length = 0;
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets firmware revision associated with the bootloaders asssociated with the indicated device.
        /// </summary>
        /// <param name="device">device whose boot loader version nummber is sought</param>
        /// <returns>bootloaders firmware version or
        /// -1 if no valid version was found.</returns>
        int GetBootVersion(Protocol.DeviceType device)
        {
            var retval = -1;
            
            switch (device)
            {
                case Protocol.DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE:
                {
                    retval = m_HandsetBootStatus.bootFwVersion;
                    break;
                }
                case Protocol.DeviceType.PRO_RELAY_BOOTLOADER_DEVICE:
                {
                    retval = m_RelayBootStatus.bootFwVersion;
                    break;
                }
                case Protocol.DeviceType.PRO_CAMERA_BOOTLOADER_DEVICE:
                {
                    retval = m_CameraBootStatus.bootFwVersion;
                    break;
                }
                case Protocol.DeviceType.PRO_MMU_BOOTLOADER_DEVICE:
                {
                    retval = m_PamV3ControllerBootStatus.bootFwVersion;
                    break;
                }
                case Protocol.DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE:
                {
                    retval = m_PamV3SamplerBootStatus.bootFwVersion;
                    break;
                }
                case Protocol.DeviceType.PRO_VMSM_BOOTLOADER_DEVICE:
                {
                    retval = 123456;
                    break;
                }
                default:
                {
                    retval = -1;
                    break;
                }
            }

            return retval;
        }

        private bool CommandAckExpected (Protocol.DeviceType device)
        {
            if (GetDeviceVersion(device) >= MIN_VER_ACK_COMMANDS)
            {
                return true;
            }
            //  Acknowledgements are always expected for these devices
            else if (device == Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE ||
                     device == Protocol.DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_APPLICATION_DEVICE ||
                     device == Protocol.DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE ||
                     device == Protocol.DeviceType.PRO_MMU_BOOTLOADER_DEVICE ||
                     device == Protocol.DeviceType.PRO_MMU_BOOTLOADER_APPLICATION_DEVICE ||
                     device == Protocol.DeviceType.PRO_MMU_BASE_DEVICE ||
                     device == Protocol.DeviceType.PRO_VMSM_DEVICE ||
                     device == Protocol.DeviceType.PRO_VMSM_BOOTLOADER_DEVICE ||
                     device == Protocol.DeviceType.PRO_ISAM_DEVICE ||
                     device == Protocol.DeviceType.PRO_ISAM_BOOTLOADER_DEVICE)
            {
                return true;
            }
            else
                return false;
        }

        private bool IsIsaDevice(Protocol.DeviceType device)
        {
            if (device == Protocol.DeviceType.PRO_ISAM_DEVICE ||
                device == Protocol.DeviceType.PRO_ISAM_BOOTLOADER_DEVICE ||
                device == Protocol.DeviceType.PRO_VMSM_DEVICE ||
                device == Protocol.DeviceType.PRO_VMSM_BOOTLOADER_DEVICE)
            {
                return true;
            }
            else
                return false;
        }

        #region device info support

        /// <summary>
        /// Structure to store and report versioning information for L250 handset
        /// and remote devices.
        /// </summary>
        public class DeviceInfo
        {
            /// <summary>
            /// Indicates whether device is connected.
            /// </summary>
            public bool isConnected { get; set; }

            /// <summary>
            /// Getsets device serial number.
            /// </summary>
            public int serial { get; set; }

            /// <summary>
            /// Gets and sets device serial number as a string.
            /// </summary>
            public string serialString { get; set; }

            /// <summary>
            /// Gets and sets firmware version number for the indicated device.
            /// </summary>
            public int firmwareVersion { get; set; }

            /// <summary>
            /// Gets and sets firmware version number for the indicated device.
            /// </summary>
            public string firmwareVersionString { get; set; }

            /// <summary>
            /// Gets and sets boot loader state. True if in boot loader. False if not.
            /// </summary>
            public bool isBootloader { get; set; }

            /// <summary>
            /// Gets and sets boot updater state. True if in boot updatr (PAM serialport to CP2102) . False if not.
            /// </summary>
            public bool isBootUpdater { get; set; }
            /// <summary>
            /// Gets the DateTime the last packet was received from the handset.
            /// </summary>
            public DateTime lastPacketRx { get; set; }

            /// <summary>
            /// Class constructor. Initialized structure data.
            /// </summary>
            public DeviceInfo()
            {
                this.isConnected = false;
                this.serial = -1;
                this.serialString = "";
                this.firmwareVersion = 0;
                this.firmwareVersionString = "";
                this.isBootloader = false;
            }

            private PropertyInfo[]? _PropertyInfos = null;
            /// <summary>
            /// Formats the structure data as a string.
            /// </summary>
            /// <returns>A string</returns>
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }

                return sb.ToString();
            }

        }   // end class deviceinfo
        #endregion

        #region image250 upload

        /// <summary>
        /// This structure cantains the metada associated with a breath test. Metadata allows us
        /// keep track of events that support the capturing of the breath tests
        /// </summary>
        public class Image250
        {
            private const int TITLE_ID = 270;
            private const int MODEL_ID = 272;
            private const int FW_ID = 305;
            private const int EVENT_DATE_ID = 306;
            private const int ARTIST_ID = 315;
            private const int COPYRIGHT_ID = 33432;
            private const int GPS_LAT_REF_ID = 1;
            private const int GPS_LAT = 2;
            private const int GPS_LONG_REF = 3;
            private const int GPS_LONG = 4;
            private const int GPS_SAT_ID = 0x8;
            private const int GPS_FIX_ID = 0xa;
            private const int EVENT_ID = 27;
            private const int EVENT_REF_NUM_ID = 28;
            private const int IMAGE_CAPT_DATE_ID = 29;
            private const int IMAGE_CAPT_TIME_ID = 7;

            /// <summary>
            /// Gets and sets name of image.
            /// </summary>
            public string imageName { get; set; }

            /// <summary>
            /// Date and time that image was actually captured by camera.
            /// </summary>
            public Protocol.DateTime250 captureTime { get; set; }

            /// <summary>
            /// Date and time at the location where this event was captured (i.e. host's time is ignored).
            /// </summary>
            public Protocol.DateTime250 localTime { get; set; }

            /// <summary>
            /// Date, Time, and ID of event associated with
            /// this image.
            /// </summary>
            public Protocol.Event imageEvent { get; set; }

            /// <summary>
            /// GPS data captured at the same.
            /// </summary>
            public Protocol.GpsData gpsData { get; set; }

            /// <summary>
            /// Handset serial number .
            /// </summary>
            public uint handsetSerial { get; set; }

            /// <summary>
            /// Relay serial number.
            /// </summary>
            public uint relaySerial { get; set; }

            /// <summary>
            /// Camera serial number.
            /// </summary>
            public uint cameraSerial { get; set; }

            /// <summary>
            /// MMU serial number.
            /// </summary>
            public uint mmuSerial { get; set; }

            /// <summary>
            /// Camera firmware version.
            /// </summary>
            public string cameraFirmwareVersion { get; set; }

            /// <summary>
            /// Camera model name.
            /// </summary>
            public string modelName { get; set; }

            /// <summary>
            /// Copyright
            /// </summary>
            public string copyright { get; set; }

            /// <summary>
            /// Image data.
            /// </summary>
            public byte[] imageData { get; set; }


            /// <summary>
            /// Class constructor. Initializes structure data to zero or null...
            /// </summary>
            public Image250(int imageSize)
            {
                this.captureTime = new Protocol.DateTime250();
                this.localTime = new Protocol.DateTime250();
                this.imageEvent = new Protocol.Event();
                this.gpsData = new Protocol.GpsData();
                this.imageData = new byte[imageSize];
                this.handsetSerial = this.relaySerial = this.cameraSerial = this.mmuSerial = 0;
                this.cameraFirmwareVersion = "N/A";
                this.modelName = "N/A";
                this.copyright = "N/A";
                this.imageName = "Unknown";
            }

            private PropertyInfo[]? _PropertyInfos = null;
            /// <summary>
            /// Converts the structure data to a string.
            /// </summary>
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }

                return sb.ToString();
            }


            public void ParseMetaData(int imgLength)
            {

                int imgNameLen = 21; // length defined in CDD
                int eventLen = 16;
                int gpsLen = 32;
                int dateLen = 6;

                int nameOffset = imgLength - (imgNameLen + eventLen + gpsLen + dateLen);
                imageName = Encoding.UTF8.GetString(imageData, nameOffset, imgNameLen).TrimEnd('\0');
                int start = nameOffset + imgNameLen;

                imageEvent.Parse(imageData, ref start);

                gpsData.Parse(imageData, ref start);

                localTime.Parse(imageData, ref start);
            }


            public void ParseExifData()
            {
                PropertyItem pItem;
                string strTemp;
                bool bLatSouth = false;
                bool bLongWest = false;
                try
                {
                    System.Drawing.Image image;
                    image = System.Drawing.Image.FromStream(new MemoryStream(imageData));
                    
                    //camera model
                    pItem = image.GetPropertyItem(MODEL_ID);
                    this.modelName = Encoding.UTF8.GetString(pItem.Value).TrimEnd('\0');
                    
                    //copyright
                    pItem = image.GetPropertyItem(COPYRIGHT_ID);
                    this.copyright = Encoding.UTF8.GetString(pItem.Value).TrimEnd('\0');
                    
                    //camera firmware version
                    pItem = image.GetPropertyItem(FW_ID);
                    this.cameraFirmwareVersion = Encoding.UTF8.GetString(pItem.Value).TrimEnd('\0');

                    pItem = image.GetPropertyItem(EVENT_DATE_ID);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    this.imageEvent.dateTime.year = Convert.ToByte(strTemp.Substring(2, 2));
                    this.imageEvent.dateTime.month = Convert.ToByte(strTemp.Substring(5, 2));
                    this.imageEvent.dateTime.day = Convert.ToByte(strTemp.Substring(8, 2));
                    this.imageEvent.dateTime.hour = Convert.ToByte(strTemp.Substring(11, 2));
                    this.imageEvent.dateTime.minute = Convert.ToByte(strTemp.Substring(14, 2));
                    this.imageEvent.dateTime.second = Convert.ToByte(strTemp.Substring(17, 2));

                    pItem = image.GetPropertyItem(EVENT_ID);
                    this.imageEvent.eventId = (Protocol.Events)BitConverter.ToUInt16(pItem.Value, 2);
                    this.imageEvent.details = BitConverter.ToUInt16(pItem.Value, 0);
                    imageEvent.sourceDevice = imageEvent.GetSourceDevice();
                    imageEvent.eventId = imageEvent.UnMaskEvent();
                    imageEvent.details = imageEvent.ExtractDetails();

                    pItem = image.GetPropertyItem(EVENT_REF_NUM_ID);
                    this.imageEvent.referenceNumber = BitConverter.ToUInt32(pItem.Value, 0);

                    this.handsetSerial = this.relaySerial = this.cameraSerial = this.mmuSerial = 0;

                    pItem = image.GetPropertyItem(ARTIST_ID);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    if (strTemp != null)
                    {
                        string[] temp = strTemp.Split(' ');
                        try
                        {
                            foreach (string x in temp)
                            {
                                string digits = Regex.Replace(x, "[A-Za-z]", "");
                                switch (x.Substring(0, 2))
                                {
                                    case "FK":
                                        this.handsetSerial = Convert.ToUInt32(digits);
                                        break;

                                    case "RE":
                                        this.relaySerial = Convert.ToUInt32(digits);
                                        break;

                                    case "CA":
                                        this.cameraSerial = Convert.ToUInt32(digits);
                                        break;

                                    case "MU":
                                        this.mmuSerial = Convert.ToUInt32(digits);
                                        break;

                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    pItem = image.GetPropertyItem(TITLE_ID);
                    this.imageName = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');

                    pItem = image.GetPropertyItem(IMAGE_CAPT_DATE_ID);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    this.captureTime.year = Convert.ToByte(strTemp.Substring(2, 2));
                    this.captureTime.month = Convert.ToByte(strTemp.Substring(5, 2));
                    this.captureTime.day = Convert.ToByte(strTemp.Substring(8, 2));

                    pItem = image.GetPropertyItem(IMAGE_CAPT_TIME_ID);
                    this.captureTime.hour = pItem.Value[0];
                    this.captureTime.minute = pItem.Value[8];
                    this.captureTime.second = pItem.Value[16];


                    pItem = image.GetPropertyItem(GPS_FIX_ID);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    this.gpsData.fix = Convert.ToByte(strTemp);

                    pItem = image.GetPropertyItem(GPS_SAT_ID);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    this.gpsData.numberOfSatellites = Convert.ToByte(strTemp.Substring(22,2));

                    pItem = image.GetPropertyItem(GPS_LAT_REF_ID);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    if (strTemp.Contains("S"))
                        bLatSouth = true;

                    pItem = image.GetPropertyItem(GPS_LAT);
                    uint dTemp1 = BitConverter.ToUInt32(pItem.Value, 0);
                    uint dTemp2 = BitConverter.ToUInt32(pItem.Value, 4);
                    double dWholeLat;
                    if (dTemp2 != 0)
                        dWholeLat = (double)dTemp1 / dTemp2;
                    else dWholeLat = 0;
                    //FractionalLat
                    dTemp1 = BitConverter.ToUInt32(pItem.Value, 8);
                    dTemp2 = BitConverter.ToUInt32(pItem.Value, 12);
                    double dMinLat;
                    if (dTemp2 != 0)
                        dMinLat = (double)dTemp1 / dTemp2;
                    else dMinLat = 0;
                    //Seconds Lat
                    dTemp1 = BitConverter.ToUInt32(pItem.Value, 16);
                    dTemp2 = BitConverter.ToUInt32(pItem.Value, 20);
                    double dSecLat;
                    if (dTemp2 != 0)
                        dSecLat = (double)dTemp1 / dTemp2;
                    else dSecLat = 0;

                    double convertedLat = (dMinLat / 60) + (dSecLat / 3600);
                    this.gpsData.latitude = dWholeLat + convertedLat;
                    this.gpsData.latitudeWhole = (short)dWholeLat;
                    double roundFrac = Math.Round(convertedLat, 5);
                    this.gpsData.latitudeFraction = (uint)(convertedLat * 100000);
                    if (bLatSouth)
                    {
                        this.gpsData.latitude *= -1;
                        this.gpsData.latitudeWhole *= -1;
                    }

                    pItem = image.GetPropertyItem(GPS_LONG_REF);
                    strTemp = System.Text.Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0');
                    if (strTemp.Contains("W"))
                        bLongWest = true;

                    pItem = image.GetPropertyItem(GPS_LONG);
                    dTemp1 = BitConverter.ToUInt32(pItem.Value, 0);
                    dTemp2 = BitConverter.ToUInt32(pItem.Value, 4);
                    if (dTemp2 != 0)
                        dWholeLat = (double)dTemp1 / dTemp2;
                    else dWholeLat = 0;
                    dTemp1 = BitConverter.ToUInt32(pItem.Value, 8);
                    dTemp2 = BitConverter.ToUInt32(pItem.Value, 12);
                    if (dTemp2 != 0)
                        dMinLat = (double)dTemp1 / dTemp2;
                    else dMinLat = 0;
                    dTemp1 = BitConverter.ToUInt32(pItem.Value, 16);
                    dTemp2 = BitConverter.ToUInt32(pItem.Value, 20);
                    if (dTemp2 != 0)
                        dSecLat = (double)dTemp1 / dTemp2;
                    else dSecLat = 0;

                    convertedLat = (dMinLat / 60) + (dSecLat / 3600);
                    this.gpsData.longitude = dWholeLat + convertedLat;
                    this.gpsData.longitudeWhole = (short)dWholeLat;
                    roundFrac = Math.Round(convertedLat, 5);
                    this.gpsData.longitudeFraction = (uint)(convertedLat * 100000);
                    if (bLongWest)
                    {
                        this.gpsData.longitude *= -1;
                        this.gpsData.longitudeWhole *= -1;
                    }
                }
                catch (Exception)
                {
                }
            }
        }   // end class Image250

        #endregion

        #region statistics reporting

        /// <summary>
        /// Structure for containing packet statistics. Counters are used to keep track of
        /// specific packet errors and events, such as bad STX or unsupported packets.
        /// </summary>
        public class PacketStats
        {
            public uint errorStx { get; set; }
            public uint errorCrc { get; set; }
            public uint errorMagNum { get; set; }
            public uint errorPktType { get; set; }
            public uint errorSourceDevice { get; set; }
            public uint errorDestDevice { get; set; }
            public uint errorEtx { get; set; }
            public uint goodPkts { get; set; }
            public uint errorFraming { get; set; }
            public uint errorParity { get; set; }
            public uint errorOverrun { get; set; }
            public uint breakInterrupt { get; set; }
            /// <summary>
            /// Constructor to initialize the counters to zero.
            /// </summary>
            public PacketStats()
            {
                this.errorStx = 0;
                this.errorCrc = 0;
                this.errorMagNum = 0;
                this.errorPktType = 0;
                this.errorSourceDevice = 0;
                this.errorDestDevice = 0;
                this.errorEtx = 0;
                this.goodPkts = 0;
            }

            private PropertyInfo[]? _PropertyInfos = null;
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }

                return sb.ToString();
            }

        }   // end class
        #endregion

        #region remote upload

        /// <summary>
        /// Structure for containing remote upgrade informaation.
        /// </summary>
        public class RemoteFirmwareInfo
        {
            /// <summary>
            /// Information about the firmware in the remote supporting devices.
            /// </summary>
            public L250.RemoteFirmwareInfo.FirmwareInfo relayA { get; set; }
            public L250.RemoteFirmwareInfo.FirmwareInfo relayB { get; set; }
            public L250.RemoteFirmwareInfo.FirmwareInfo cameraA { get; set; }
            public L250.RemoteFirmwareInfo.FirmwareInfo cameraB { get; set; }
            public L250.RemoteFirmwareInfo.FirmwareInfo mmuA { get; set; }
            public L250.RemoteFirmwareInfo.FirmwareInfo mmuB { get; set; }

            /// <summary>
            /// Constructor to create the firmware info entries.
            /// </summary>
            public RemoteFirmwareInfo()
            {
                this.relayA = new RemoteFirmwareInfo.FirmwareInfo();
                this.relayB = new RemoteFirmwareInfo.FirmwareInfo();
                this.cameraA = new RemoteFirmwareInfo.FirmwareInfo();
                this.cameraB = new RemoteFirmwareInfo.FirmwareInfo();
                this.mmuA = new RemoteFirmwareInfo.FirmwareInfo();
                this.mmuB = new RemoteFirmwareInfo.FirmwareInfo();
            }

            /// <summary>
            /// This enum indicates what info is contained in a remote update info packet
            /// </summary>
            public enum RemoteDevice:ushort
            {
                REMOTE_FIRMWARE_DEVICE_NONE = 0,
                REMOTE_FIRMWARE_DEVICE_RELAY_A = 1,
                REMOTE_FIRMWARE_DEVICE_RELAY_B = 2,
                REMOTE_FIRMWARE_DEVICE_CAMERA_A = 3,
                REMOTE_FIRMWARE_DEVICE_CAMERA_B = 4,
                REMOTE_FIRMWARE_DEVICE_MMU_A = 5,
                REMOTE_FIRMWARE_DEVICE_MMU_B = 6,
                REMOTE_FIRMWARE_NUM_DEVICES = 7
            } // end of enum RemoteDevice

            public class FirmwareInfo
            {
                public UInt16 version { get; set; }
                public RemoteFirmwareInfo.RemoteDevice device { get; set; }
                public UInt32 checksum { get; set; }

                private PropertyInfo[]? _PropertyInfos = null;
                public override string ToString()
                {
                    if (_PropertyInfos == null)
                        _PropertyInfos = this.GetType().GetProperties();

                    var sb = new StringBuilder();

                    foreach (var info in _PropertyInfos)
                    {
                        var value = info.GetValue(this, null) ?? "(null)";
                        sb.AppendLine(info.Name + ": " + value.ToString());
                        if (value is System.Collections.IEnumerable && !(value is string))
                        {
                            int counter = 0;
                            foreach (var val_j in ((System.Collections.IEnumerable)value))
                            {
                                sb.AppendLine((counter++).ToString() + ": " + val_j.ToString());
                            }
                        }
                    }
                    sb.AppendLine("----------------------------------------------------------------------");
                    return sb.ToString();
                }

            }   // end firmware info class

            private PropertyInfo[]? _PropertyInfos = null;
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        int counter = 0;
                        foreach (var val_j in ((System.Collections.IEnumerable)value))
                        {
                            sb.AppendLine((counter++).ToString() + ": " + val_j.ToString());
                        }
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }


        }   // end RemoteFirmwareInfo class
        #endregion

        #region event handling

        /// <summary>
        /// Event args class for containing printable trace messages.
        /// </summary>
        public class WriteLLFArgs : System.EventArgs
        {
            public string sMessage = string.Empty;
            /// <summary>
            /// Constructor to remember a trace message.
            /// </summary>
            /// <param name="msg"></param>
            public WriteLLFArgs(string msg)
            {
                this.sMessage = msg;
            }
        }

        #region PLC Log Download handling

        /// <summary>
        /// Event args class for reporting log download result.
        /// </summary>
        public class LogDownloadArgs : EventArgs
        {
            /// <summary>
            /// Value contains result of log file download.
            /// </summary>
            public LogDownloadResults result;

            /// <summary>
            /// Constructor for use at completion of log download.
            /// </summary>
            /// <param name="res"></param>
            public LogDownloadArgs(LogDownloadResults res)
            {
                result = res;
            }
        }

        /// <summary>
        /// Delegate for posting log download status.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void LogDownloadProgressUpdate(object sender, System.ComponentModel.ProgressChangedEventArgs e);

        /// <summary>
        /// This delegate defines the function to call on completion of a log file download.
        /// </summary>
        public delegate void LogDownloadResultHandler(object sender, LogDownloadArgs e);
        #endregion

        #region L250 plc firmware download support

        /// <summary>
        /// Event args class for reporting upload result
        /// </summary>
        public class FwUploadArgs : EventArgs
        {
            /// <summary>
            /// Value contains result of firmware upload.
            /// </summary>
            public FwUploadResults result;

            /// <summary>
            /// Constructor for use at completion of fw download
            /// </summary>
            /// <param name="res"></param>
            public FwUploadArgs(FwUploadResults res)
            {
                result = res;
            }
        }

        /// <summary>
        /// Event args class for reporting upload result
        /// </summary>
        public class WaveFileUploadArgs : EventArgs
        {
            /// <summary>
            /// Value contains result of wave file upload.
            /// </summary>
            public WaveFileUploadResults result;

            /// <summary>
            /// Constructor for use at completion of wave file upload
            /// </summary>
            /// <param name="res"></param>
            public WaveFileUploadArgs(WaveFileUploadResults res)
            {
                result = res;
            }
        }

        /// <summary>
        /// Delegate for posting fw download status.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e"></param>
        public delegate void FwUpdateProgressUpdate(object sender, System.ComponentModel.ProgressChangedEventArgs e);

        /// <summary>
        /// This delegate defines the function to call on completion of a fw file download.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e"></param>
        public delegate void FwUploadResultHandler(object sender, FwUploadArgs e);

        /// <summary>
        /// This delegate defines the function to post wave file uploads.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void WaveFileUploadProgressUpdate(object sender, System.ComponentModel.ProgressChangedEventArgs e);

        /// <summary>
        /// This delegate defines the function to call on completion of wave file upload.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void WaveFileUploadResultHandler(object sender, WaveFileUploadArgs e);

        /// <summary>
        /// Delegate for posting device firmware download status. 
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e"></param>
        public delegate void RemoteFwUploadProgressUpdate(object sender, System.ComponentModel.ProgressChangedEventArgs e);

        /// <summary>
        /// This delegate defines the function to call upon completion of a remote firmware upload.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e">result of the upload</param>
        public delegate void RemoteFwUploadResultHandler(object sender, FwUploadArgs e);
        #endregion

        #region L250 boot loader download support

        /// <summary>
        /// Delegates for posting boot loader upload status.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e"></param>
        public delegate void BootUpdateProgressUpdate(object sender, System.ComponentModel.ProgressChangedEventArgs e);

        /// <summary>
        /// This delegate defines the function to call on completion of a boot loader file download.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e"></param>
        public delegate void BootUploadResultHandler(object sender, BootUploadArgs e);

        /// <summary>
        /// Event arguments for boot loader upload.
        /// </summary>
        public class BootUploadArgs : EventArgs
        {
            /// <summary>
            /// Value contains result of boot loader upload.
            /// </summary>
            public BootUploadResults result;

            /// <summary>
            /// Constructor for use at completion of boot loader upload
            /// </summary>
            public BootUploadArgs(BootUploadResults res)
            {
                result = res;
            }
        }
        #endregion

        #region calibration support

        /// <summary>
        /// Event args class for reporting blow completion. It holds FC analysis and other data thats useful when testing FC threshold.
        /// </summary>
        public class CalBlowCompleteArgs : EventArgs
        {
            /// <summary>
            /// Each member contains analysis of surresponding type of blow.
            /// </summary>
            public Protocol.Blow blow;
            public Protocol.FcAnalysis fc;
            /// <summary>
            /// Gain setting used during this blow. Valid values: 0-3.
            /// </summary>
            public int fcGainSetting;
            /// <summary>
            /// If this flag is set to true, it means the current test/calibration was cancelled by the user and all following are true:
            /// - this blow is incomplete (status is unknown - it could be anything, but it was aborted before entire blow was analyzed).
            /// - lastEvent is BLOW_ABORTED.
            /// This is false in all other cases, including successful tests as well as cases when the test fails for some other reason, not because it was cancelled by the user.
            /// </summary>
            public bool testAborted;
            /// <summary>
            /// A last event received before the this report arrived (such as last event like "blow fail too short", or "gas bad").
            /// Can be invalid if and only if it is a last blow in a successful test, because the reason why the blow failed is already provided as CalibrationResult (e.g. CALIBRATION_FAIL_UNKNOWN or CALIBRATION_FAIL_GAS_BAD).
            /// </summary>
            public Protocol.Events lastEvent;
            /// <summary>
            /// Constructor taking all members
            /// </summary>
            /// <param name="bl"></param>
            /// <param name="f"></param>
            /// <param name="gain"></param>
            public CalBlowCompleteArgs(Protocol.Blow bl, Protocol.FcAnalysis f, int gain, bool aborted, Protocol.Events evt)
            {
                this.blow = bl;
                this.fc = f;
                this.fcGainSetting = gain;
                this.testAborted = aborted;
                this.lastEvent = evt;
            }

            public override string ToString()
            {
                return "Gain: " + this.fcGainSetting + Environment.NewLine + this.blow.ToString() + Environment.NewLine + this.fc.ToString();
            }
        }

        /// <summary>
        /// Event args class for reporting calibration completion result
        /// </summary>
        public class CalibrationCompleteArgs : EventArgs
        {
            /// <summary>
            /// CalibrationResults enum for result. OK if calibration passed. If FAIL, result includes multiple possible failure causes
            /// </summary>
            public CalibrationResults result;
            /// <summary>
            ///  the Simulator or Human result = true means the cals was good, but a confirmation (gas) is needed
            /// </summary>
            public float confirmationBrac;

            /// <summary>
            /// Constructor for use at completion of calibration
            /// </summary>
            /// <param name="res"></param>
            public CalibrationCompleteArgs(CalibrationResults res)
            {
                result = res;
            }
        }

        /// <summary>
        /// These delegate define the function to call when the backend DLL determines that
        /// it is an a good time to notify the user that the test is about to begin.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void CalTimeUntilTestHandler(object sender, CalTimeUntilTestArgs e);

        /// <summary>
        /// These delegate define the function to call when the backend DLL determines that
        /// it needs to ask the user to deliver a calibration dry gas blow.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void CalBlowGasHandler(object sender, CalBlowDryGasArgs e);

        /// <summary>
        /// This delegate defines the function to call when the backend DLL determines a blow is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void CalBlowCompleteHandler(object sender, CalBlowCompleteArgs e);

        /// <summary>
        /// This delegate defines the function to call on completion of calibration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void CalibrationCompleteHandler(object sender, CalibrationCompleteArgs e);

        /// <summary>
        /// This delegate defines the function to call on completion of raw data packet.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ClientImageReadyHandler(object sender, EventArgs e);

        /// <summary>
        /// This delegate defines the function to call with a copy of the RxTxData for logging/testing
        /// </summary>
        public delegate void RawDataReceivedHandler(object sender, byte[] data, int length, bool rx);
        

        /// <summary>
        /// This class is for passing the time left until the real test begins.
        /// The receveiving class can use the value as needed.
        /// </summary>
        public class CalTimeUntilTestArgs : EventArgs
        {
            /// <summary>
            /// time until test in secons
            /// </summary>
            public uint timeUntilTest;
            /// <summary>
            /// The constructor converts from the device time to absolute time
            /// </summary>
            /// <param name="time"></param>
            public CalTimeUntilTestArgs(uint time)
            {
                timeUntilTest = time;
            }

        }

        /// <summary>
        /// This class is to capture whether a Dry Gas Blow should be administred by the user
        /// </summary>
        public class CalBlowDryGasArgs: EventArgs
        {
            /// <summary>
            /// True = manual; a manual blow is required, normally for Simulator testing.
            /// False = Handset will administer the blow.
            /// </summary>
            public bool manualBlowRequired;

            public CalBlowDryGasArgs(bool manualBlow = false)
            {
                manualBlowRequired = manualBlow;
            }
        }

        /// <summary>
        /// Return codes for communication operations.
        /// </summary>
        public enum ReturnCode:int
        {
            FAIL = -2,
            NO_RESPONSE = -1,
            UNSUPPORTED_DEVICE = 0,
            OK = 1,
        }; // end ReturnCode

        /// <summary>
        /// Results values for calibration 
        /// </summary>
        public enum CalibrationResults:int
        {
            FAIL = 0,
            SUCCESS,
            CANCELLED,
        }; // calibration results

        /// <summary>
        /// Results values for log download. Cancel is for user interruption!
        /// </summary>
        public enum LogDownloadResults:int
        {
            FAIL = 0,
            SUCCESS,
            PARTIAL,
            CANCEL
        };   // end log download results

        /// <summary>
        /// Values for log level.
        /// </summary>
        public enum LogLevel:int
        {
            OFF = 0,                   // no logging of any kind
            DEBUG,                     // some logging, mostly event reports
            DETAILED,                  // more detail, normally used for debugging
            DETAILED_W_DOWNLOADS,      // enables logging during log file downloads, etc
            VERBOSE                    // all the logging, use carefully
        }; // end log level

        /// <summary>
        /// Results values for firmware upload 
        /// </summary>
        public enum FwUploadResults:int
        {
            FAIL = 0, 
            SUCCESS 
        }; // firmware upload results enum

        /// <summary>
        /// Results values for wave file upload 
        /// </summary>
        public enum WaveFileUploadResults : int
        {
            FAIL = 0, 
            SUCCESS 
        }; // device Wav File upload results enum

        /// <summary>
        /// Results values for Boot loader upload 
        /// </summary>
        public enum BootUploadResults:int
        {
            FAIL = 0, 
            SUCCESS 
        }; // boot loader upload results enum

        /// <summary>
        /// These enums are used to pass information to the handset/test start algorithm.
        /// </summary>
        public enum TestType:ushort
        {
            CALIBRATION = 0,
            LOW_SENSITIVITY = 1,
            STABILITY = 2,
            CONFIRMATION = 3,
            SIMULATOR = 4,
            HUMAN = 5,
        } // end test type

        /// <summary>
        /// Enums define set of codes for alcohol dry gas/wet bath
        /// calibration test request.
        /// </summary>
        public enum AlcoholType:ushort
        {
            WET_BATH = 0,
            DRY_GAS = 1,
        } // end alcohol type

        /// <summary>
        /// Represents the status value from the telemetry packet, indicating if the cellular modem is connected.
        /// </summary>
        /// <remarks>
        /// Must be in sync with the enum in: CLD Firmware\Code\modem.h
        /// </remarks>
        public enum WirelessConnectionState : int
        {
            OFF = 0,            // modem is off, wants off, and transition back to off is completed
            CONNECTING,         // modem wants on but has not yet connected 
            CONNECTED,          // modem wants on and is connected
            FAILED,             // modem wants on, failure to connect
            NOT_APPLICABLE      // modem not available in this hardware release
        }; // end wirelessConnection state

        /// <summary>
        /// Masks identifying the device that is the source of an event.
        /// </summary>
        public enum EventDeviceMask:int
        {
            HANDSET = 0x0000,
            RELAY = 0x4000,
            CAMERA = 0x8000,
            HOST = 0xC000,
        }

        /// <summary>
        /// This enum keeps track of the device replying to the Camera LED lamp test.
        /// </summary>
        public enum CameraLedType : ushort
        {
            GREEN = 0,                               // Green LED type.
            IR,                                      // IR LED type.
            RED,                                     // Red LED type.
            BLUE                                     // Blue LED type.
        } // end CameraLedType

        public enum IrLedLevel : ushort
        {
            OFF = 0,
            LOW,
            MEDIUM,
            HIGH
        }
        #endregion
        #endregion

        #region event synchronization 


        /// <summary>
        /// Class that can monitor PRO_PKT_TYPES that are expected and signal when they occur.
        /// Usage:
        /// SetDesiredPacket - called when this event is to be tracked for. Call this (or the below instead) BEFORE sending the corresponding request/command.
        /// WaitForDesiredPacket - sets desired packet (if not set) and waits for the corresponding packet to be received.
        /// SetPacketReceived - called when a PRO_PKT_TYPE is received.
        /// OnDesiredPacketRecived - Event that is triggered when a packet that is being waited for is received.
        /// </summary>
        class RecievePacketMonitor
        {
            // Constructor, initializes arrays and matchign mutex/events.
            public RecievePacketMonitor()
            {
                _typeCount = (int)Protocol.PacketType.PRO_LAST_PKT_TYPE;
                rxPackets      =  new bool[this._typeCount];
                desiredPackets = new bool[this._typeCount];
                desiredDevice  = new Protocol.DeviceType[this._typeCount];
                desiredPkts    = new Protocol.GenericPkt[this._typeCount];
                _typeEvents  = new System.Threading.AutoResetEvent[this._typeCount];
                
                for (int k=0; k< this._typeCount; k++)
                    _typeEvents[k] = new System.Threading.AutoResetEvent(false);
            }

            /// <summary>
            /// Call this when an event is expected by not yet received. This is reset to false when packet it received.
            /// </summary>
            /// <param name="pktType">packet type expected</param>
            /// <param name="device">device to be received</param>
            public void SetDesiredPacket(Protocol.PacketType pktType, Protocol.DeviceType device=Protocol.DeviceType.PRO_NULL_DEVICE)
                {
                int type = (int)pktType;
                
                lock (_lock)
                {
                        rxPackets[type] = false;
                    desiredPackets[type] = true;
                     desiredDevice[type] = device;
                       desiredPkts[type] = null; // not ready yet
                    _typeEvents[type].Reset();
                }
            }

            /// <summary>
            /// Return a (copy of) the packet of specified type from desiredPkts list; returns null if packet had not yet arrived.
            /// </summary>
            /// <param name="timeoutMs">Timout in msec</param>
            /// <returns></returns>
            public Protocol.GenericPkt? WaitForDesiredPacket(Protocol.PacketType pktType, Protocol.DeviceType device, int timeoutMs)
            {
                SetDesiredPacket(pktType, device);
                bool success = _typeEvents[(int)pktType].WaitOne(timeoutMs);

                return ( success ) ?
                    RetrieveDesiredPacket(pktType) :
                    null;
            }

            /// <summary>
            /// Call this when when any PRO_PKT_TYPE is received. OnDesiredPacketReceived event is fired when the packet matches one the packets set as desired.
            /// </summary>
            /// <param name="pkt">received packet</param>
            /// <returns>true if event has been received that we have been waiting for.</returns>
            public bool SetPacketReceived(ref Protocol.GenericPkt pkt)
            {
                int type = (int)pkt.pktPreamble.pktType;
                Protocol.PacketPreamble preamble = pkt.pktPreamble;
                bool gotDesiredPacket = false;

                lock (_lock)
                {
                        rxPackets[type] = true;
                    // it is desired and either from the expected device or any device is ok
                    if (desiredPackets[type] &&
                        (preamble.sourceDevice == desiredDevice[type] ||
                        desiredDevice[type] == Protocol.DeviceType.PRO_NULL_DEVICE))
                    {
                        desiredPackets[type] = false;
                        desiredPkts[type] = new Protocol.GenericPkt(pkt);
                        gotDesiredPacket = true;
                    }
                    // the source is kept once no wait for another device's packet is pending
                    if (!desiredPackets[type])
                        desiredDevice[type] = preamble.sourceDevice;
                }

                if (gotDesiredPacket)
                {
                    // raise events
                    _typeEvents[type].Set();
                    OnDesiredPacketRecieved(new PacketRxArgs(preamble));
                }
                    return gotDesiredPacket;
            }

            /// <summary>
            /// Called in place of waiting for event. Use events where possible.
            /// </summary>
            /// <param name="pktType"></param>
            /// <param name="device"></param>
            /// <returns></returns>
            public  bool DesiredPacketRecieved(Protocol.PacketType pktType, Protocol.DeviceType device=Protocol.DeviceType.PRO_NULL_DEVICE)
            {
                int type = (int)pktType;
                lock (_lock)
                    return (rxPackets[type] && (device == desiredDevice[type] || device == Protocol.DeviceType.PRO_NULL_DEVICE));
            }

            /// <summary>
            /// Returns a copy of a desired packet, and sets saved copy back to null.
            /// </summary>
            /// <param name="pktType"></param>
            /// <returns>A copy of desired packets, or null if no packet of given type is saved</returns>
            public Protocol.GenericPkt? RetrieveDesiredPacket(Protocol.PacketType pktType)
            {
                int type = (int)pktType;
                Protocol.GenericPkt? desiredPacket;
                lock (_lock)
                {
                    desiredPacket = desiredPkts[type];
                    if (desiredPacket == null)
                        return null;
                    desiredPkts[type] = null;       // Don't have it any more
                }
                return new Protocol.GenericPkt(desiredPacket);
            }

            public void Dispose()
            {
                for (int i = 0; i < this._typeCount; ++i)
                    _typeEvents[i]?.Dispose();
            }

        #region private members

            private          readonly int           _typeCount;             //of packet types, in sync with Protocol.PacketType
            // indicates whether a type has been received (used for unexpected, but relevant packets)
            private bool[] rxPackets;
            //indicates whether a packet is currently being waited-on (expected)
            private bool[] desiredPackets;
            // if packets is set, this indicates whether we are waiting for packet from a particular device, or any device
            private Protocol.DeviceType[] desiredDevice;
            // Contains a (copy of) desired packets, for desired packets that have been received; these are set to null when retrieved.
            private Protocol.GenericPkt[] desiredPkts;
            private readonly object      _lock = new object();
            // maps PktType to event
            private readonly System.Threading.AutoResetEvent[] _typeEvents;

            #endregion

        #region event handling
            /// <summary>
            /// Declare a class for event args to contain information about the packet that was received.
            /// </summary>
            public class PacketRxArgs : EventArgs
                {
                   public Protocol.PacketPreamble preamble; 
                   public PacketRxArgs(Protocol.PacketPreamble prmbl)
                    {
                        this.preamble = prmbl;
                    }
                }

            public delegate void DesiredPacketRecievedHandler(object sender, PacketRxArgs e);
            
            public event  DesiredPacketRecievedHandler? DesiredPacketRx;

            protected void OnDesiredPacketRecieved(PacketRxArgs e)
            {
                DesiredPacketRecievedHandler? handler = DesiredPacketRx;
                handler?.Invoke(this, e);
            }
            #endregion
        }

        #endregion
    } // end class L250

} // end namespace
