/*
 * Clears device event logs, downloads event logs, and starts firmware, bootloader, remote-firmware
 * and wave-file uploads to the handset, relay, camera and PAMv3 devices. Each Start method checks
 * the target and the image, sets shared fields such as the target device, start address and a
 * private copy of the image, and then starts a background worker. Callers poll the matching
 * Get...Progress method for that worker's progress. The packet helpers at the end stamp and queue
 * outgoing packets and pair a command with the reply it should produce, retrying a fixed number of
 * times.
 */
using FTD2XX_NET;
using static L250_DLL.Protocol;
using ClientLiteUtils;
using Newtonsoft.Json;

namespace L250_DLL
{
    public partial class L250
    {
        /// <summary>
        /// Passing PRO_NULL_DEVICE clears every connected device; any other value clears only that
        /// device. WaitForDevices runs at the end in both cases.
        /// </summary>
        public void ClearLog(DeviceType device = DeviceType.PRO_NULL_DEVICE, bool clearHandsetImages = true)
        {
            bool relay = false;

            // The PAMv3 sampler takes priority: when it is connected, the handset, relay and
            // camera commands are not sent at all.
            if (device == DeviceType.PRO_NULL_DEVICE)
            {
                // The controller's images are cleared only when the sampler is also connected,
                // because this check is nested inside the sampler branch.
                if (pamV3SamplerInfo.isConnected)
                {
                    SendCommand(DeviceType.PRO_PAMV3_SAMPLER_DEVICE, Commands.PRO_CMD_CLEAR_EVENT_LOG_DATA, relay);
                    if (pamV3ControllerInfo.isConnected)
                        SendCommand(DeviceType.PRO_MMU_BASE_DEVICE, Commands.PRO_CAM_CMD_CLEAR_EVENT_IMAGES, relay);
                }
                else
                {
                    // The handset clear goes out with relay false. The flag then switches to true
                    // for the relay, camera and SD-format commands that follow.
                    SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_CLEAR_EVENT_LOG_DATA, relay);
                    relay = true;
                    if (relayInfo.isConnected)
                        SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_CLEAR_EVENT_LOG_DATA, relay);
                    if (cameraInfo.isConnected)
                        SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CAM_CMD_CLEAR_EVENT_IMAGES, relay);
                    // A short gap separates the clear commands from the handset SD-card format.
                    Thread.Sleep(25);
                    SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_FORMAT_HS_SD_CARD, relay);
                }
            }
            else
            {
                Commands cmd = 0;
                // Handset and sampler share the generic clear command and the relay has its own.
                // Every other device, including the camera and the MMU base, gets the camera
                // image-clear command.
                if (device == DeviceType.PRO_FC250_HANDSET_DEVICE || device == DeviceType.PRO_PAMV3_SAMPLER_DEVICE)
                    cmd = Commands.PRO_CMD_CLEAR_EVENT_LOG_DATA;
                else if (device == DeviceType.PRO_FC250_RELAY_DEVICE)
                    cmd = Commands.PRO_REL_CMD_CLEAR_EVENT_LOG_DATA;
                else
                    cmd = Commands.PRO_CAM_CMD_CLEAR_EVENT_IMAGES;

                // In this branch relay stays false for every command.
                SendCommand(device, cmd, relay, 0, 0, 0, false, true);
                // The non-short-circuit & is used here, but both operands are plain bools, so the
                // result is the same as with &&.
                if ((device == DeviceType.PRO_FC250_HANDSET_DEVICE) & clearHandsetImages)
                {

                    // The format command is sent only after the clear packet has been transmitted,
                    // with a 50 ms gap. If the transmit wait fails, the SD card is not formatted.
                    if (WaitForTxPacket())
                    {
                        Thread.Sleep(50);
                        SendCommand(device, Commands.PRO_CMD_FORMAT_HS_SD_CARD, relay, 0, 0, 0, false, true);
                    }
                }
            }
            // Blocks until the devices respond after the clear commands.
            WaitForDevices();
        }

        //Will return a Log event to the caller.
        public int StartEventLogDownload(DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE, ushort index = 0, int numEvents = 0)
        {
            // m_eventList is replaced before any checks, so even an early return of 0 or -2
            // discards the previously downloaded events.
            int tries = 0;
            m_eventList = new List<Event>();
            Commands cmd = new Commands();
            if (device == DeviceType.PRO_FC250_HANDSET_DEVICE)
            {
                cmd = Commands.PRO_CMD_READ_EVENT_LOG_DATA_PKT;
                // The expected count is the device's reported total minus the start index. For
                // example, 100 logged events with index 20 gives 80. Progress is measured against
                // this figure, not against the numEvents argument.
                m_numEventsRequested = (int)m_HandsetStatus.numEvents - index;
            }
            else if (device == DeviceType.PRO_FC250_RELAY_DEVICE)
            {
                cmd = Commands.PRO_REL_CMD_READ_EVENT_LOG_DATA_PKT;
                m_numEventsRequested = (int)m_RelayStatus.numEvents - index;
            }
            else if (device == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                cmd = Commands.PRO_CAM_CMD_DOWNLOAD_EVENT_LOG_DATA;
                m_numEventsRequested = (int)m_CameraStatus.numEvents - index;
            }
            else if (device == DeviceType.PRO_MMU_BASE_DEVICE)
            {
                cmd = Commands.PRO_CAM_CMD_DOWNLOAD_EVENT_LOG_DATA;
                m_numEventsRequested = (int)m_PamV3ControllerStatus.numEvents - index;
            }
            else if (device == DeviceType.PRO_PAMV3_SAMPLER_DEVICE)
            {
                cmd = Commands.PRO_CMD_READ_EVENT_LOG_DATA_PKT;
                m_numEventsRequested = (int)m_PamV3SamplerStatus.numEvents - index;
            }
            else
                return 0;

            // Integer division gives the number of whole blocks beyond the first. Counts from 1 up
            // to EVENTS_PER_BLOCK give 0, and the next EVENTS_PER_BLOCK counts give 1.
            if (numEvents != 0) //number of events requested from device (0 = all)
            {
                //divide by the max # of events per packet
                numEvents = (numEvents - 1) / EventLogData.EVENTS_PER_BLOCK;
            }
            else //otherwise get all events
            {
                // 65535 is the largest value the ushort argument of SendCommand can carry.
                numEvents = 65535;
            }

            // Returns -2 when the status reports no events at or after index. Zero is returned
            // only for an unsupported device.
            if (m_numEventsRequested <= 0)
            {
                return -2;
            }
            // The condition tries++ < 3 allows up to four send attempts before the final failure
            // is returned.
            do
            {
                if (0 < SendCommand(device, cmd, false, index, (ushort)numEvents, 0, false, true))
                {
                    // These fields tell the log monitor worker which device is sending and reset
                    // its counters. They are set only after the command was accepted, before the
                    // worker starts.
                    m_logTargetDevice = device;
                    m_numEventsRx = 0;
                    m_downloadingEventLog = true;
                    m_downloadingPhotoLog = false;
                    StartLogMonitorWorker();
                    return LogReturn(1, "Event Download Started.");
                }
            }
            while (tries++ < 3);
            return LogReturn(0, "Event log download failed to start.");
        }

        public int GetEventLogProgress()
        {
            if (m_numEventsRequested <= 0)
            {
                return 100;
            }
            else
            {
                // Example: 30 events received of 120 requested gives 0.25, which returns 25. When
                // nothing was requested, 100 is returned so callers see the download as complete.
                float percent = (float)m_numEventsRx / (float)m_numEventsRequested;
                return (int)(percent * 100);
            }
        }

        /// <summary>
        /// The cancel command is chosen from the device recorded by the last download start. The
        /// relay, or no prior download, returns 0 without sending anything.
        /// </summary>
        public int CancelEventLogDownload()
        {
            Commands cancelCmd = new Commands();
            if (m_logTargetDevice == DeviceType.PRO_FC250_HANDSET_DEVICE || m_logTargetDevice == DeviceType.PRO_PAMV3_SAMPLER_DEVICE)
                cancelCmd = Commands.PRO_CMD_STOP_SENDING_EVENT_DATA;
            else if (m_logTargetDevice == DeviceType.PRO_FC250_CAMERA_DEVICE || m_logTargetDevice == DeviceType.PRO_MMU_BASE_DEVICE)
                cancelCmd = Commands.PRO_CAM_CMD_CANCEL_DOWNLOAD;
            else
                return 0;

            // The --tries > 0 condition gives exactly three attempts. Each waits 200 ms for an
            // event-log data packet from any device before returning 1; otherwise -1 is returned.
            int tries = 3;
            do
            {
                SendCommand(m_logTargetDevice, cancelCmd, true, 0, 0, 0, false, true);
                if (WaitForRxPacket(PacketType.PRO_PKT_TYPE_EVT_LOG_DATA, DeviceType.PRO_NULL_DEVICE, 200))
                    return 1;
            } while (--tries > 0);

            return -1;
        }

        public List<Event> GetEventLog()
        {
            Log(LogLevel.DEBUG, "GetEventLog called, returning " + m_eventList.Count + " events");
            // Returns a shallow copy, so callers can't add to or remove from the list that the
            // download fills.
            return new List<Event>(m_eventList);
        }



        #region Start Firmware Upload
        /// <summary>
        /// Returns 1 when started, -1 for an unsupported device or an unrecognised image, -2 if the
        /// bootloader never answered, -3 if an update is already running, -4 if the erase failed,
        /// and -5 for a disallowed version combination.
        /// </summary>
        public int StartFirmwareUpload(DeviceType device, ref byte[] binaryImage, bool overrideFileCheck = false)
        {
            string FileSearchString = "";
            string BootAppFileSearchString = "";          
            bool isBootloader = false;                          //Is bootloader for this device already running?
            Commands startCmd;

            //determine the target device
            if (device == DeviceType.PRO_FC250_HANDSET_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Handset FW";
                BootAppFileSearchString = "***** GARNOREN FC250 Handset Bootloader Application FW";
                startCmd = Commands.PRO_CMD_RESET;

                m_fwUpdateDevice = DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE;   
                m_binaryStartAddress = HANDSET_START_APPLICATION;

                if (handsetInfo.isBootloader)
                    isBootloader = true;
            }
            else if (device == DeviceType.PRO_FC250_RELAY_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Relay FW";
                BootAppFileSearchString = "***** GARNOREN FC250 Relay Bootloader Application FW";
                startCmd = Commands.PRO_CMD_TEST_WDT; //on purpose

                m_fwUpdateDevice = DeviceType.PRO_RELAY_BOOTLOADER_DEVICE;
                m_binaryStartAddress = RELAY_START_APPLICATION_A;

                if (relayInfo.isBootloader)
                    isBootloader = true;
            }
            else if (device == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Camera FW";
                BootAppFileSearchString = "***** GARNOREN FC250 Camera Bootloader Application FW";
                startCmd = Commands.PRO_CAM_CMD_RESET;

                m_fwUpdateDevice = DeviceType.PRO_CAMERA_BOOTLOADER_DEVICE;
                m_binaryStartAddress = CAMERA_START_APPLICATION_A;

                if (cameraInfo.isBootloader)
                    isBootloader = true;
            }
            else if (device == DeviceType.PRO_MMU_BASE_DEVICE)
            {
                FileSearchString = "***** GARNOREN PAMv3 Controller FW";
                BootAppFileSearchString = "***** GARNOREN PAMv3 Controller Bootloader Application FW";
                startCmd = Commands.PRO_CAM_CMD_RESET;

                m_fwUpdateDevice = DeviceType.PRO_MMU_BOOTLOADER_DEVICE;
                m_binaryStartAddress = MMU_START_APPLICATION_A;

                if (pamV3ControllerInfo.isBootloader)
                    isBootloader = true;
            }
            else if (device == DeviceType.PRO_PAMV3_SAMPLER_DEVICE)
            {
                FileSearchString = "***** GARNOREN PAMv3 Sampler FW";
                BootAppFileSearchString = "***** GARNOREN PAMv3 Sampler Bootloader Application FW";
                startCmd = Commands.PRO_CMD_RESET;

                m_fwUpdateDevice = DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE;
                m_binaryStartAddress = 0x10000;

                if (pamV3SamplerInfo.isBootloader)
                    isBootloader = true;
            }
            else
                return -1; //invalid target

            //Check the binary image meta data for the correct string
            if (!SearchBinaryHeader(ref binaryImage, FileSearchString))
            {
                // The image is accepted if it carries either the application marker or the
                // bootloader-application marker. Setting overrideFileCheck accepts it with
                // neither.
                if (!SearchBinaryHeader(ref binaryImage, BootAppFileSearchString))
                {
                    if (!overrideFileCheck)
                        return -1; //no identfier, close out
                }
            }

            //Check BW for running status
            if (bwFwUpdate != null)
            {
                // Refuses to start a second update while the firmware worker is still running.
                if (bwFwUpdate.IsBusy)
                    return -3;
            }

            //start device bootloader if needed
            if (!isBootloader)
            {
                // With sendTries at 3 and the post-decrement test, the start command is sent up to
                // four times. Only a fourth failure leaves sendTries at -1.
                int sendTries = 3;
                do
                {
                    SendCommand(device, startCmd, false, 0, 0, 0, false, true);
                    // The reply is expected from the bootloader device type chosen above, not from
                    // the application device the command was sent to.
                    if (WaitForRxPacket(PacketType.PRO_PKT_TYPE_BOOT_STATUS, m_fwUpdateDevice,1500))
                    {
                        break;
                    }
                }
                while (sendTries-- != 0);

                // sendTries is negative only when the loop ran out. A break on any attempt, even
                // the fourth, leaves it at 0 or more.
                if (sendTries < 0)
                {
                    return -2;
                }
            }
            // Pauses half a second before querying the boot version, on both the restart and the
            // already-in-bootloader paths.
            Thread.Sleep(500);

            //Get device version to determine error states
            int fwVersion = BinaryFirmwareVersion(ref binaryImage);

            // Both versions are compared on the same scale, where an image version of 1.09 becomes
            // 1090.
            int bootVersion = GetBootVersion(m_fwUpdateDevice);

            //Handle the case where a user is attempting to update beyond 1.07 on hardware v1
            if (!IsBootApplicationBinary(ref binaryImage) && (device != DeviceType.PRO_PAMV3_SAMPLER_DEVICE
                && device != DeviceType.PRO_MMU_BASE_DEVICE))
            {
                // Example: a boot version of 2100 with a 1.05 image (1050) returns -5, and so does
                // a boot version of 1500 with a 1.09 image (1090). Boot-application images, the
                // sampler and the MMU base skip this check.
                if ((bootVersion >= 2000 && fwVersion < 1070) || (bootVersion < 2000 && fwVersion >= 1070))
                {
                    //targets the case where the user is attempting to skip an update
                    return -5;
                }
            }


            //Send Erase Command to Device
            if (0 > SendBootloaderCommand(m_fwUpdateDevice, Commands.PRO_CMD_ERASE_APPLICATION, true, 0, 0, 0, false))
            {
                // A negative erase result stops the update before the image is stored or the
                // worker starts.
                return -4; //error
            }
            // ToArray takes a private copy, so later changes to the caller's array do not reach
            // the worker.
            m_binaryImage = binaryImage.ToArray();

            StartFwUpdateWorker();


            // need to start mstr rad task for the current device override
            if (handsetInfo.isConnected && !relayInfo.isConnected && !pamV3ControllerInfo.isConnected)
            {
                // Mastering is started only when the handset is the only one of the three checked
                // devices that is connected.
                StartMastering();
            }

            Log(LogLevel.DEBUG, "Firmware update started. Target " + device);
            return 1;
        }

        /// <summary>
        /// Decodes the whole image as UTF-8 and does an ordinal substring search, so the marker
        /// text can sit anywhere in the binary. The ref array is only read, never changed.
        /// </summary>
        private bool SearchBinaryHeader(ref byte[] binaryImage, string targetString)
        {
            char[] fileHeader = System.Text.Encoding.UTF8.GetChars(binaryImage, 0, binaryImage.Length);
            string headerString = new string(fileHeader);
            if (headerString.Contains(targetString))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Takes the four characters after the first "Version" and its following space. "1090"
        /// parses directly, while " Version 1.09 Compiled " yields "1.09", which becomes 1090. Text
        /// that is neither form leaves 0.
        /// </summary>
        private int BinaryFirmwareVersion(ref byte[] binaryImage)
        {
            //"Version 13.1 Compiled " is version
            //" Version 1.09 Compiled "

            char[] fileHeader = System.Text.Encoding.UTF8.GetChars(binaryImage, 0, binaryImage.Length);
            string headerString = new string(fileHeader);
            // The +8 skips the seven letters of "Version" plus the separating space.
            string versionText = headerString.Substring(headerString.IndexOf("Version") + 8, 4);   

            int intVersion = 0;
            // A dotted version such as 1.07 stands for 1070, the form the version limits use.
            if (!int.TryParse(versionText, out intVersion) && decimal.TryParse(versionText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimal dottedVersion))
                intVersion = (int)(dottedVersion * 1000);
            return intVersion;
        }

        /// <summary>
        /// Any occurrence of the marker text marks the image as a bootloader application. The
        /// firmware path uses this to skip its version check.
        /// </summary>
        private bool IsBootApplicationBinary(ref byte[] binaryImage)
        {
            char[] fileHeader = System.Text.Encoding.UTF8.GetChars(binaryImage, 0, binaryImage.Length);
            string headerString = new string(fileHeader);
            if (headerString.Contains("Bootloader Application"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns whatever the firmware worker last stored; nothing in this method updates it.
        /// </summary>
        public int GetFwUploadProgress()
        {
            return m_fwUpdateProgress;
        }

        /// <summary>
        /// Returns 1 when started, -1 for an unsupported device, -2 for an unrecognised image, -3
        /// while a boot update runs, -5 if the target is not in boot-updater mode, and -4 if the
        /// erase failed.
        /// </summary>
        public int StartBootloaderUpload(DeviceType device, ref byte[] binaryImage, bool overrideFileCheck = false)
        {
            string FileSearchString = "";
            DeviceInfo targetInfo = new DeviceInfo();

            if (device == DeviceType.PRO_FC250_HANDSET_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Handset Bootloader";
                m_bootUpdateDevice = DeviceType.PRO_HANDSET_BOOTLOADER_APPLICATION_DEVICE;
                m_bootBinaryStartAddress = HANDSET_START_BOOTLOADER;
                targetInfo = handsetInfo;
            }
            else if (device == DeviceType.PRO_FC250_RELAY_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Relay Bootloader";
                m_bootUpdateDevice = DeviceType.PRO_RELAY_BOOTLOADER_APPLICATION_DEVICE;
                m_bootBinaryStartAddress = RELAY_START_BOOTLOADER;
                targetInfo = relayInfo;
            }
            else if (device == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Camera Bootloader";
                m_bootUpdateDevice = DeviceType.PRO_CAMERA_BOOTLOADER_APPLICATION_DEVICE;
                m_bootBinaryStartAddress = CAMERA_START_BOOTLOADER;
                targetInfo = cameraInfo;
            }
            else if (device == DeviceType.PRO_MMU_BASE_DEVICE)
            {
                FileSearchString = "***** GARNOREN PAMv3 Controller Bootloader";
                m_bootUpdateDevice = DeviceType.PRO_MMU_BOOTLOADER_APPLICATION_DEVICE;
                m_bootBinaryStartAddress = MMU_START_BOOTLOADER;
                targetInfo = pamV3ControllerInfo;
            }
            else if (device == DeviceType.PRO_PAMV3_SAMPLER_DEVICE)
            {
                FileSearchString = "***** GARNOREN PAMv3 Sampler Bootloader";
                m_bootUpdateDevice = DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_APPLICATION_DEVICE;
                m_bootBinaryStartAddress = 0x00000000;
                targetInfo = pamV3SamplerInfo;
            }
            else
                return -1; //invalid target

            //Check the binary image meta data for the correct string
            if (!SearchBinaryHeader(ref binaryImage, FileSearchString))
            {
                // The fallback accepts an image that merely names the matching device anywhere in
                // its text. For the handset target, for example, any occurrence of "Handset"
                // passes.
                if (!(m_bootUpdateDevice == DeviceType.PRO_HANDSET_BOOTLOADER_APPLICATION_DEVICE && SearchBinaryHeader(ref binaryImage, "Handset")) &&
                    !(m_bootUpdateDevice == DeviceType.PRO_RELAY_BOOTLOADER_APPLICATION_DEVICE && SearchBinaryHeader(ref binaryImage, "Relay")) &&
                    !(m_bootUpdateDevice == DeviceType.PRO_CAMERA_BOOTLOADER_APPLICATION_DEVICE && SearchBinaryHeader(ref binaryImage, "Camera")) &&
                    !(m_bootUpdateDevice == DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_APPLICATION_DEVICE && SearchBinaryHeader(ref binaryImage, "PAMv3 Sampler")) &&
                    !(m_bootUpdateDevice == DeviceType.PRO_MMU_BOOTLOADER_APPLICATION_DEVICE && SearchBinaryHeader(ref binaryImage, "PAMv3 Controller")))

                    {
                        if (!overrideFileCheck)
                            return LogReturn(-2, "Failed to confirm bootloader is for target device."); //no identfier, close out
                    }
            }

            //Check BW for running status
            if (bwBootUpdate != null)
            {
                if (bwBootUpdate.IsBusy)
                    return -3;
            }

            // The device must already report boot-updater mode; this method does not switch it
            // there.
            if(!targetInfo.isBootUpdater)
                return -5;

            //Send Erase Command to Device
            if (0 > SendCommand(m_bootUpdateDevice, Commands.PRO_CMD_ERASE_APPLICATION, true, 0, 0, 0, false, true))
            {
                return -4; //error
            }

            // A private copy is stored for the boot update worker, which starts next.
            m_bootBinaryImage = binaryImage.ToArray();

            StartBootUpdateWorker();

            // need to start mstr rad task for the current device override
            if (!relayInfo.isConnected && !pamV3ControllerInfo.isConnected)
            {
                // Unlike the firmware path, this check does not require the handset to be
                // connected.
                StartMastering();
            }

            Log(LogLevel.DEBUG, "Bootloader update started. Target " + device);
            return 1;
        }

        public int GetBootUploadProgress()
        {
            return m_bootUpdateProgress;
        }

        #endregion
        #region Remote Firmware Update
        /// <summary>
        /// Only the relay, camera and MMU base can be updated this way. The image is routed through
        /// the handset, which must be running an application version at least MIN_HS_VER_REMOTE_FW.
        /// </summary>
        public int StartRemoteFirmwareUpload(DeviceType remoteDevice, ref byte[] binaryImage, bool overrideFileCheck = false)
        {
            string FileSearchString = "";
            DeviceInfo targetInfo = new DeviceInfo();
           
            // 0xFFFFFFFF marks "no address found" until the image's text names one of the device's
            // two application start addresses.
            m_remoteBinaryStartAddress = 0xFFFFFFFF;

            //determine the target device
            if (remoteDevice == DeviceType.PRO_FC250_RELAY_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Relay";
                m_remoteFwUploadDevice = DeviceType.PRO_FC250_RELAY_DEVICE;
                targetInfo = relayInfo;
            }
            else if (remoteDevice == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 Camera";
                m_remoteFwUploadDevice = DeviceType.PRO_FC250_CAMERA_DEVICE;
                targetInfo = cameraInfo;
            }
            else if (remoteDevice == DeviceType.PRO_MMU_BASE_DEVICE)
            {
                FileSearchString = "***** GARNOREN FC250 MMU";
                m_remoteFwUploadDevice = DeviceType.PRO_MMU_BASE_DEVICE;
                targetInfo = pamV3ControllerInfo;
            }
            else
            {
                return LogReturn(-1, "Invalid device specified for remote FW: " + remoteDevice.ToString());
            }
           

            //Check the binary image meta data for the correct string
            if (!SearchBinaryHeader(ref binaryImage, FileSearchString))
            {
                if (!overrideFileCheck)
                    return LogReturn(-1, "Failed to verify binary data is for remote device: " + remoteDevice.ToString()); //no identfier, close out
            }


            if (remoteDevice == DeviceType.PRO_FC250_RELAY_DEVICE)
            {
                // "X8" formats the address as eight upper-case hex digits with leading zeros, so
                // the image must contain that exact text. Address A is checked before address B.
                if (SearchBinaryHeader(ref binaryImage, "Address 0x" + RELAY_START_APPLICATION_A.ToString("X8")))
                {
                    m_remoteBinaryStartAddress = RELAY_START_APPLICATION_A;
                }
                else if (SearchBinaryHeader(ref binaryImage, "Address 0x" + RELAY_START_APPLICATION_B.ToString("X8")))
                {
                    m_remoteBinaryStartAddress = RELAY_START_APPLICATION_B;
                }
            }
            else if (remoteDevice == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                
                if (SearchBinaryHeader(ref binaryImage, "Address 0x" + CAMERA_START_APPLICATION_A.ToString("X8")))
                {
                    m_remoteBinaryStartAddress = CAMERA_START_APPLICATION_A;
                }
                else if (SearchBinaryHeader(ref binaryImage, "Address 0x" + CAMERA_START_APPLICATION_B.ToString("X8")))
                {
                    m_remoteBinaryStartAddress = CAMERA_START_APPLICATION_B;
                }
            }
            else
            {
                
                // Only the MMU base reaches this branch, because every other device already
                // returned.
                if (SearchBinaryHeader(ref binaryImage, "Address 0x" + MMU_START_APPLICATION_A.ToString("X8")))
                {
                    m_remoteBinaryStartAddress = MMU_START_APPLICATION_A;
                }
                else if (SearchBinaryHeader(ref binaryImage, "Address 0x" + MMU_START_APPLICATION_B.ToString("X8")))
                {
                    m_remoteBinaryStartAddress = MMU_START_APPLICATION_B;
                }
            }
            // Returns -4 when the image names neither application address.
            if(m_remoteBinaryStartAddress == 0xFFFFFFFF)
                return LogReturn(-4, "Could not identify the application space for provided binary.");

            // The handset must be connected, out of its bootloader, and at or above the minimum
            // version. These checks come after the image checks, so an unsuitable image reports
            // its own error first.
            if (!(handsetInfo.isConnected && !handsetInfo.isBootloader) || handsetInfo.firmwareVersion < MIN_HS_VER_REMOTE_FW)
            {
                return LogReturn(-2, "Handset version " + handsetInfo.firmwareVersion + " does not support remote firmware updates!");
            }
            // A private copy is stored before the remote upload worker starts.
            m_remoteBinaryImage = binaryImage.ToArray();
            StartRemoteFwUploadWorker();
            return LogReturn(1, "Remote firmware upload started to " + m_remoteFwUploadDevice.ToString() + " address: " + m_remoteBinaryStartAddress.ToString("X8"));
        }

        public int GetRemoteFwUploadProgress()
        {
            return m_RemotefwUploadProgress;
        }

        /// <summary>
        /// Queries the handset once for each stored image slot, from RELAY_A up to the count. A
        /// single failed query returns null rather than a partial report.
        /// </summary>
        public RemoteFirmwareInfo GetRemoteFileInformation()
        {
            AppDescriptor info = new AppDescriptor();
            RemoteFirmwareInfo report = new RemoteFirmwareInfo();
            //Loop from RELAY_A to MMU_B
            for(RemoteFirmwareInfo.RemoteDevice device = RemoteFirmwareInfo.RemoteDevice.REMOTE_FIRMWARE_DEVICE_RELAY_A; device < RemoteFirmwareInfo.RemoteDevice.REMOTE_FIRMWARE_NUM_DEVICES; device++)
            {
                // The slot number travels as detail1. The reply is read from m_AppDescriptor,
                // which the receive path fills.
                if (0 < GetCommandedPacketAsMaster(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_GET_SD_FIRMARE_IMAGE_INFO, PacketType.PRO_PKT_TYPE_APP_DESCRIPTOR, (ushort)device, 0, 0))
                {
                    //Bootloader version used for alternative purpose - upper 16 bits is "device" lower 16 bits is version
                    switch ((m_AppDescriptor.bootloaderVersion & 0x0FFF0000) >> 16)
                    {
                        // Bits 16 to 27 select the report entry and the low 16 bits are the
                        // version. For example, 0x00031234 selects camera A with version 0x1234.
                        // The slot recorded is the one queried, and unknown codes are ignored.
                        case 0x1:   //relay a
                            report.relayA.device = device;
                            report.relayA.version = (ushort)(m_AppDescriptor.bootloaderVersion & 0x0000FFFF);
                            report.relayA.checksum = m_AppDescriptor.targetChecksum;
                            break;
                        case 0x2:   //relay b
                            report.relayB.device = device;
                            report.relayB.version = (ushort)(m_AppDescriptor.bootloaderVersion & 0x0000FFFF);
                            report.relayB.checksum = m_AppDescriptor.targetChecksum;
                            break;
                        case 0x3:   //camera a
                            report.cameraA.device = device;
                            report.cameraA.version = (ushort)(m_AppDescriptor.bootloaderVersion & 0x0000FFFF);
                            report.cameraA.checksum = m_AppDescriptor.targetChecksum;
                            break;
                        case 0x4:   //camera b
                            report.cameraB.device = device;
                            report.cameraB.version = (ushort)(m_AppDescriptor.bootloaderVersion & 0x0000FFFF);
                            report.cameraB.checksum = m_AppDescriptor.targetChecksum;
                            break;
                        case 0x5:   //mmu a
                            report.mmuA.device = device;
                            report.mmuA.version = (ushort)(m_AppDescriptor.bootloaderVersion & 0x0000FFFF);
                            report.mmuA.checksum = m_AppDescriptor.targetChecksum;
                            break;
                        case 0x6:   //mmu b
                            report.mmuB.device = device;
                            report.mmuB.version = (ushort)(m_AppDescriptor.bootloaderVersion & 0x0000FFFF);
                            report.mmuB.checksum = m_AppDescriptor.targetChecksum;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Log(LogLevel.DEBUG, "Failed to get remote file info for " + device.ToString());
                    return null;
                }
            }
            Log(LogLevel.DEBUG, "Remote Firmware File succeeded");
            return report;
        }

        /// <summary>
        /// Returns 0 for a slot outside the valid range, 1 when the handset accepts the delete, and
        /// -1 otherwise.
        /// </summary>
        public int DeleteRemoteFirmwareFile(RemoteFirmwareInfo.RemoteDevice device)
        {
            // Both bounds are excluded, so NONE and the count value are rejected.
            if(device >= RemoteFirmwareInfo.RemoteDevice.REMOTE_FIRMWARE_NUM_DEVICES || device <= RemoteFirmwareInfo.RemoteDevice.REMOTE_FIRMWARE_DEVICE_NONE)
            {
                return LogReturn(0, "Failed to delete remote firmware file " + device.ToString() + " is invalid.");
            }
            else if (0 < SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_DELETE_SD_FIRMARE_IMAGE, false, (ushort)device, 0, 0, false, true))
                return LogReturn(1, "Successfully deleted remote file " + device.ToString());
            else
                return LogReturn(-1, "Failed to delete remote firmware file " + device.ToString() + ". Device did not take command.");
        }
        #endregion
        #region Wave File Upload
        public int StartWaveFileUpload(ref byte[] waveFile, string fileName)
        {
            // The limit counts characters, so at most 19 characters are accepted, leaving room for
            // the terminator within 20.
            if(fileName.Length > 19)
            {
                return LogReturn(-1, "Filename must be 20 char or less (including null): " + fileName + " is " + fileName.Length + "bytes!");
            }
            // The camera must be connected, running its application, and at least
            // MIN_VER_CAM_WAVE_UPLOAD. Otherwise -2 is returned.
            if (!(cameraInfo.isConnected && !cameraInfo.isBootloader) || cameraInfo.firmwareVersion < MIN_VER_CAM_WAVE_UPLOAD)
            {
                return LogReturn(-2, "Camera version " + cameraInfo.firmwareVersion + " does not support wave file uploads!");
            }

            // Copies of the file and its name are stored for the wave upload worker.
            m_waveFile = waveFile.ToArray();
            m_waveFileName = fileName;
            StartWaveUploadWorker();

            return LogReturn(1, "Wave file uploade started: " + fileName);
        }
        public int GetWaveFileUploadProgress()
        {
            return m_waveFileUploadProgress;
        }

        /////////////////////////////////////////////////////////////////////////
        #endregion
        #region Packet and message handling
        private void SendPacket(ref GenericPkt pkt, bool immediate = false)
        {
            //Stamp Preamble data
            pkt.pktPreamble.stx = 2;
            // The preamble fields get fixed values. Because pkt is passed by ref, the caller's
            // packet carries the stamped preamble afterwards.
            pkt.pktPreamble.magicNumber = 50707;

            pkt.pktPreamble.sourceDevice = DeviceType.PRO_PC_DEVICE;
            pkt.pktPreamble.sourceSerial = 789;

            // Pre-increment means every packet, the first included, gets a new number one above
            // the previous counter value.
            pkt.pktPreamble.pktNumber = ++pktNum;
            pkt.pktPreamble.fwVersion = 555;

            // Immediate packets are written at once and skip the queue.
            if (immediate)
            {
                WritePacket(ref pkt);
            }
            else
            {
                m_outBoundPackets.Enqueue(pkt);
                if (IsIsaDevice(pkt.pktPreamble.destDevice))
                {
                    // For ISA destinations, the event is signalled after queuing so that whatever
                    // waits on it can pick up the packet.
                    m_vmsPacketQueuedEvent.Set();
                }
                Log(LogLevel.DETAILED, "Queued " + pkt.pktPreamble.pktType + " for " + pkt.pktPreamble.destDevice + " : " + pkt.pktPreamble.destSerial);
            }
        }


        /// <summary>
        /// Sends a command and waits for the expected packet in reply, retrying on failure.
        /// </summary>
        private int GetCommandedPacket(DeviceType device, Commands cmd, PacketType pktType, ushort detail1 = 0, ushort detail2 = 0, ushort detail3 = 0)
        {
            // With tries at 2 and the post-decrement loop test, the command is tried three times.
            // continue jumps to that test, so a retry still uses up one count.
            int tries = 2;
            int timeout = 2000;
            do
            {
                bool allowRouting = true;
                bool relay = false;
                // Routing is turned off for the relay, the MMU base and ISA devices. For every
                // other device, a master packet follows the command.
                if (device == DeviceType.PRO_FC250_RELAY_DEVICE || device == DeviceType.PRO_MMU_BASE_DEVICE)
                    allowRouting = false;
                if (device == DeviceType.PRO_ISAM_DEVICE)
                    timeout = 5000;

                if (IsIsaDevice(device))
                {
                    allowRouting = false;
                }
                // The expected type is registered before sending. CheckDesiredPacketRx then
                // catches a reply that arrives before WaitForRxPacket begins.
                SetDesiredPacket(pktType);

                // relay is always false here. Any SendCommand result of 0 or less counts as a
                // failed send.
                if (0 < SendCommand(device, cmd, relay, detail1, detail2, detail3, allowRouting, true))
                {
                    WaitForTxPacket();
                    // The master packet goes out only after the command itself has been
                    // transmitted.
                    if (allowRouting)
                        SendMasterPacket(device, true);


                    if (CheckDesiredPacketRx(pktType) || WaitForRxPacket(pktType, device, timeout))
                    {
                        if (IsIsaDevice(device))
                        {
                            // After a successful ISA exchange, the end of mastering is held off.
                            HoldOffMasteringEnd();
                        }
                        return LogReturn(1, "Received packet expected from " + device + " after sending " + cmd);
                    }
                    else
                    {
                        Log(LogLevel.DEBUG, "Failed to receive commanded packet, command sent: " + cmd + " to " + device);
                        // On the last attempt tries is 0, so the failure is logged and the loop
                        // ends with the -3 return.
                        if (tries > 0)
                            continue;
                        else
                            Log(LogLevel.DEBUG, "Failed to receive commanded packet, max attempts reached");
                    }
                }
                else
                {
                    Log(LogLevel.DEBUG, "Failed to send " + cmd + " to " + device);
                    if (tries > 0)
                        continue;
                    else
                        Log(LogLevel.DEBUG, "Failed sending command, max attempts reached");
                }
            } while (tries-- > 0);

            // Reached only after all three attempts failed to send or to receive.
            return LogReturn(-3, ("GetCommandedPacket failed max attempts"));
        }

        /// <summary>
        /// Always sends a master packet after the command and waits with WaitForRxPacket's default
        /// timeout. After three attempts it returns -1 if the last send failed or -2 if the last
        /// reply was missing.
        /// </summary>
        private int GetCommandedPacketAsMaster(DeviceType device, Commands cmd, PacketType pktType, ushort detail1 = 0, ushort detail2 = 0, ushort detail3 = 0)
        {
            int tries = 2;
            do
            {
                if (0 < SendCommand(device, cmd, false, detail1, detail2, detail3))
                {
                    WaitForTxPacket();
                    SendMasterPacket(device);
                    if (WaitForRxPacket(pktType, device))
                        return LogReturn(1, "Received packet expected from " + device + " after sending " + cmd);
                    else
                    {
                        Log(LogLevel.DEBUG, "Failed to receive commanded packet, command sent: " + cmd + " to " + device);
                        // tries is 0 only on the third attempt, which returns directly instead of
                        // looping again.
                        if (tries > 0)
                            continue;
                        else
                            return LogReturn(-2, "Failed to receive commanded packet, max attempts reached");
                    }
                }
                else
                {
                    Log(LogLevel.DEBUG, "Failed to send " + cmd + " to " + device);
                    if (tries > 0)
                        continue;
                    else
                        return LogReturn(-1, "Failed sending command, max attempts reached");
                }
            } while (tries-- > 0);

            return LogReturn(-3, ("GetCommandedPacket reached unreachable code"));
        }
        #endregion
    }
}
