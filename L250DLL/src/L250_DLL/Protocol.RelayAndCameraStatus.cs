/*
 * Decodes the status blocks that a relay unit and a camera unit send, turning the byte array of a
 * GenericPkt into typed fields on RelayStatus or CameraStatus. Each ParseBlock walks the block
 * with a single cursor: the preamble comes first, then fixed fields in wire order, then optional
 * tails that are read only when preamble.layout is high enough. The copy constructors build
 * independent snapshots by cloning arrays and wrapping nested Event, DateTime250 and GpsData
 * objects in new instances. GetFailureList converts the per-ordinal boolean failure arrays into
 * lists of enum values.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace L250_DLL;
public partial class Protocol
{
	//-------------------------------- RELAY -----------------------------------------    
	public partial class RelayStatus
    {

        /// <summary>
        /// Values are read from a single status byte. The named members other than ENGINE_OFF use
        /// separate bits (1, 2, 4, 8). A byte such as 5 therefore casts to an unnamed value that
        /// carries both the ENGINE_ON_VOLT and ENGINE_ON_ALTERNATOR bits, so comparing with ==
        /// against a single member can miss it.
        /// </summary>
        public enum EngineRunCondition
        { ENGINE_OFF = 0,
            ENGINE_ON_VOLT = 1, 
            ENGINE_ON_TACH_SIGNAL = 2, 
            ENGINE_ON_ALTERNATOR = 4, 
            ENGINE_ON_VOLT_RISE = 8,
        };

        /// <summary>
        /// Also cast from a single byte, in both RelayStatus.ParseBlock and
        /// CameraStatus.ParseBlock, so numbering changes here affect both decoders. Numbers run
        /// contiguously from 0 to 27, then jump to 250; any other byte casts to an unnamed value
        /// without throwing.
        /// </summary>
        public enum InterlockState
        {OFF = 0,
            INIT_STANDBY = 1, 
            RUN_WAIT_FOR_ENGINE = 2, 
            RUN_ENGINE_RUNNING = 3,
            RUN_RETESTING = 4, RUN_RETEST_FAILED = 5, RUN_RETEST_REFUSED = 6,
            RUN_STALL_PROTECT = 7, RUN_UNAUTHORIZED_STARTUP = 8, RUN_STARTUP_VIOLATION = 9,
            RUN_RETEST_STALL_PROTECT = 10, RUN_RETEST_STALL_PROTECT_TONE_SANCTION = 11, RUN_RETEST_STALL_PROTECT_HORN_SANCTION = 12,
            RUN_RETEST_TONE_SANCTION = 13, RUN_RETEST_HORN_SANCTION = 14,
            STARTUP_TONE_SANCTION = 15, STARTUP_HORN_SANCTION = 16, RUN_ARRIVAL_TEST = 17, RUN_ARRIVAL_TONE_SANCTION = 18,
            RUN_ARRIVAL_HORN_SANCTION = 19, RUN_ARRIVAL_REFUSED = 20, RUN_ENGINE_RUNNING_VIOLATED = 21,
            RUN_WAIT_FOR_PICTURE = 22,
            PRO_INTERLOCK_RUN_RETEST_VTC = 23, 
            PRO_INTERLOCK_RUN_RETEST_STALL_PROTECT_WAIT_VTC = 24, 
            PRO_INTERLOCK_RUN_RETEST_STALL_PROTECT_RETEST_VTC = 25, 
            PRO_INTERLOCK_RUN_RETEST_STALL_PROTECT_WAIT_FOR_RESTART = 26, 
            PRO_INTERLOCK_WAIT_FOR_PHOTO = 27,
            /// <summary>
            /// Sits far outside the 0 to 27 run, so a range check such as value &lt;= 27 would not
            /// cover it.
            /// </summary>
            PRO_INTERLOCK_DIAGNOSTIC_TEST = 250,
        };

        /// <summary>
        /// Read from one byte for the starter, horn, light, hearing-impaired and hybrid relays.
        /// </summary>
        public enum RelayState
        {OPEN = 0,
            CLOSED = 1,
            TOGGLE = 2,
        };

        /// <summary>
        /// Cast from one byte in ParseBlock; bytes above 4 become unnamed values rather than
        /// errors.
        /// </summary>
        public enum RelayPowerMode
        {
            BATT_BACKUP = 0,
            POWER_SAVER = 1,
            RUN = 2,
            BIST = 3,
            PTT = 4
        };


        /// <summary>
        /// Shared with CameraStatus, which casts its clstStatus byte to this same type.
        /// </summary>
        public enum eClstStatus
        {
            NOP = 0,
            RUNNING = 1,
            PASSED = 2,
            FAILED = 3
        };

        /// <summary>
        /// No explicit values, so the members number from 0: INITIALIZE is 0 and OFF is 4.
        /// Inserting a member in the middle renumbers every member after it and changes how
        /// incoming bytes decode.
        /// </summary>
        public enum AccelerometerState
        {
            INITIALIZE,
            RUNNING,
            FAULT,
            LOW_POWER,
            OFF
        };

        //Desription of the RELAY failure codes
        public enum RelayFailures
        {
            /// <summary>
            /// Each member's value is the index of a failure flag. GetFailureList casts array
            /// positions directly to this enum, so entries must stay in wire order with no gaps.
            /// </summary>
            FAILED_ORD_RELAY_CLOCK_CRYSTAL = 0,
            FAILED_ORD_RELAY_EVENT_LOG_FULL = 1,
            FAILED_ORD_RELAY_EVENT_LOG_FLASH_PART = 2,
            FAILED_ORD_RELAY_RT_CLOCK_PART = 3,

            FAILED_ORD_RELAY_LITHIUM_BATTERY = 4,
            FAILED_ORD_RELAY_FACTORY_BLOCK = 5,
            FAILED_ORD_RELAY_FLASH = 6,
            FAILED_ORD_RELAY_EVT_LOG_MASTER_BLOCK = 7,

            FAILED_ORD_RELAY_HS_OPTIONS_BLOCK = 8,
            FAILED_ORD_RELAY_DATES_BLOCK = 9,
            FAILED_ORD_RELAY_CAMERA_PWR = 10,
            FAILED_ORD_RELAY_HANDSET_PWR = 11,

            FAILED_ORD_RELAY_PCB_THERMISTOR = 12,
            FAILED_ORD_RELAY_REPEATING_EVENT = 13,
            FAILED_ORD_RELAY_ACCELEROMETER = 14,
            FAILED_ORD_RELAY_VDIV = 15,

            /// <summary>
            /// Placeholder ordinals keep the numbering contiguous up to 20, so the positions of the
            /// flags that follow still line up.
            /// </summary>
            FAILED_ORD_RELAY_UNUSED_3 = 16,
            FAILED_ORD_RELAY_UNUSED_4 = 17,
            FAILED_ORD_RELAY_UNUSED_5 = 18,
            FAILED_ORD_RELAY_UNUSED_6 = 19,

            FAILED_ORD_RELAY_UNUSED_7 = 20,

            /// <summary>
            /// Takes the next implicit value after 20, which makes it 21, one past the last real
            /// ordinal.
            /// </summary>
            FAILED_NUMBER_RELAY_ORDINALS_MAX
        };

        /// <summary>
        /// Snapshot copy. Value-type fields are assigned directly, while arrays and nested
        /// DateTime250 and Event objects get new instances, so later parsing into the source does
        /// not alter this copy. A null array or nested object in the source makes this constructor
        /// throw.
        /// </summary>
        public RelayStatus(RelayStatus stat) {
            this.preamble = stat.preamble;
            this.interlockState = stat.interlockState;
            this.statsAddrMatch = stat.statsAddrMatch;
            this.statsErrorMagicNumber = stat.statsErrorMagicNumber;

            this.statsErrorPacketType = stat.statsErrorPacketType;
            this.statsMainCycleCount = stat.statsMainCycleCount;
            this.statsTxPackets = stat.statsTxPackets;
            this.statsErrorStx = stat.statsErrorStx;

            this.statsErrorBlockLength = stat.statsErrorBlockLength;
            this.statsErrorEtx = stat.statsErrorEtx;
            this.statsErrorCrc = stat.statsErrorCrc;
            this.statsNumPacketsOk = stat.statsNumPacketsOk;

            this.statsErrorSrcDeviceType = stat.statsErrorSrcDeviceType;
            this.statsErrorDestDeviceType = stat.statsErrorDestDeviceType;
            this.statsSizeofLastTxPacket = stat.statsSizeofLastTxPacket;
            // A fresh DateTime250 is built because ParseBlock fills currentDateTime in place;
            // sharing the object would let the next parse overwrite the copy's timestamp.
            this.currentDateTime = new DateTime250(stat.currentDateTime);

            this.engineRunCondition = stat.engineRunCondition;
            this.starterRelayState = stat.starterRelayState;
            this.hornRelayState = stat.hornRelayState;
            this.carBatteryVoltage = stat.carBatteryVoltage;

            this.hwRevision = stat.hwRevision;
            this.lithBatteryVoltage = stat.lithBatteryVoltage;
            this.wakeButtonActive = stat.wakeButtonActive;
            // Clone gives a new array of the same length, so ParseBlock's in-place loop over
            // failures cannot change the copy.
            this.failures = (bool[])stat.failures.Clone();

            this.failurePresent = stat.failurePresent;
            this.ignitionSwitch = stat.ignitionSwitch;
            this.pcbTemp = stat.pcbTemp;
            this.requestHandsetOptions = stat.requestHandsetOptions;

            this.lastEventLogged = stat.lastEventLogged;
            // Events are likewise filled in place by Parse, so each Event field gets its own
            // instance.
            this.lastEventFromHandset = new Event(stat.lastEventFromHandset);
            this.tachFrequency = stat.tachFrequency;
            this.tachLevel = stat.tachLevel;

            this.relayPowerMode = stat.relayPowerMode;
            this.retestNumber = stat.retestNumber;
            this.clstStatus = stat.clstStatus;
            this.lockoutForEventLogFullDate = new DateTime250(stat.lockoutForEventLogFullDate);

            this.vtcTimer = stat.vtcTimer;
            this.handsetSerialNumber = stat.handsetSerialNumber;
            this.cameraSerialNumber = stat.cameraSerialNumber;
            this.cameraConnected = stat.cameraConnected;

            this.handsetConnected = stat.handsetConnected;
            this.requestCameraOptions = stat.requestCameraOptions;
            this.hornMonitorState = stat.hornMonitorState;
            this.lightMonitorState = stat.lightMonitorState;

            this.doorSwitchState = stat.doorSwitchState;
            this.cameraPowerOn = stat.cameraPowerOn;
            this.handsetPowerOn = stat.handsetPowerOn;
            this.numImages = stat.numImages;

            this.numEvents = stat.numEvents;
            this.falseStartup = stat.falseStartup;
            this.eventsToClear = stat.eventsToClear;
            this.newEventForHandset = new Event(stat.newEventForHandset);

            this.ackEventForHandset = new Event(stat.ackEventForHandset);
            this.newEventForCamera = new Event(stat.newEventForCamera);
            this.ackEventForCamera = new Event(stat.ackEventForCamera);
            this.lightRelayState = stat.lightRelayState;

            this.hearingImpairedState = stat.hearingImpairedState;
            this.baseAddress = stat.baseAddress;
            this.bootVersion = stat.bootVersion;
            this.noAttemptsCounter = stat.noAttemptsCounter;

            this.noAttemptsRefusalCounter = stat.noAttemptsRefusalCounter;
            this.noAttemptsTimer = stat.noAttemptsTimer;
            this.noAttemptsAbortCounter = stat.noAttemptsAbortCounter;
            this.retestTimer = stat.retestTimer;

            this.vtcWaitTimer = stat.vtcWaitTimer;
            // failures2 is cloned for the same reason as failures; it is filled only when layout
            // is 12 or higher.
            this.failures2 = (bool[])stat.failures2.Clone();
            this.repeatedRecallEvent = stat.repeatedRecallEvent;
            this.toneTimer = stat.toneTimer;
            this.hornTimer = stat.hornTimer;
            this.violationTimer = stat.violationTimer;

            this.warnRetestTimer = stat.warnRetestTimer;
            this.stallProtectTimer = stat.stallProtectTimer;
            this.startupTimer = stat.startupTimer;
            this.hybridRelayState = stat.hybridRelayState;
            this.accelerometerState = stat.accelerometerState;
            this.accelX = stat.accelX;
            this.accelY = stat.accelY;
            this.accelZ = stat.accelZ;
        }

        //----------------------------------------------------------------

        public void ParseBlock(ref GenericPkt pkt)
        {
            // Single read cursor shared by every Parse call below. Each call reads at i and
            // advances it by the size of its field, so statement order must match the byte order
            // of the block exactly.
            int i = 0;
            // The preamble is read first because its layout number decides which optional tails
            // are present at the end of the block.
            preamble.Parse(ref pkt.block, ref i);
            // A one-byte state is read directly after the preamble; it is cast without range
            // checking.
            interlockState = (InterlockState)ParseByte(ref pkt.block, ref i);
            statsAddrMatch = ParseUInt32(ref pkt.block, ref i);
            statsErrorMagicNumber = ParseUInt32(ref pkt.block, ref i);

            statsErrorPacketType = ParseUInt32(ref pkt.block, ref i);
            statsMainCycleCount = ParseUInt32(ref pkt.block, ref i);
            statsTxPackets = ParseUInt32(ref pkt.block, ref i);
            statsErrorStx = ParseUInt32(ref pkt.block, ref i);

            statsErrorBlockLength = ParseUInt32(ref pkt.block, ref i);
            statsErrorEtx = ParseUInt32(ref pkt.block, ref i);
            statsErrorCrc = ParseUInt32(ref pkt.block, ref i);
            statsNumPacketsOk = ParseUInt32(ref pkt.block, ref i);

            statsErrorSrcDeviceType = ParseUInt32(ref pkt.block, ref i);
            statsErrorDestDeviceType = ParseUInt32(ref pkt.block, ref i);
            statsSizeofLastTxPacket = ParseUInt32(ref pkt.block, ref i);
            // DateTime250.Parse fills the existing object and moves the same cursor forward by
            // however many bytes it consumes.
            currentDateTime.Parse(ref pkt.block, ref i);

            engineRunCondition = (EngineRunCondition)ParseByte(ref pkt.block, ref i);
            starterRelayState = (RelayState)ParseByte(ref pkt.block, ref i);
            hornRelayState = (RelayState)ParseByte(ref pkt.block, ref i);
            carBatteryVoltage = ParseFloat(ref pkt.block, ref i);

            hwRevision = ParseFloat(ref pkt.block, ref i);
            lithBatteryVoltage = ParseFloat(ref pkt.block, ref i);
            wakeButtonActive = ParseBool(ref pkt.block, ref i);

            // The number of flags consumed equals failures.Length, which is set outside this
            // method. Changing the array size shifts every field that follows.
            for (int x = 0; x < failures.Length; x++) {
                failures[x] = ParseBool(ref pkt.block, ref i);
            }
            failurePresent = ParseBool(ref pkt.block, ref i);
            ignitionSwitch = ParseBool(ref pkt.block, ref i);
            pcbTemp = ParseFloat(ref pkt.block, ref i);
            requestHandsetOptions = ParseBool(ref pkt.block, ref i);

            // The event code is read as 16 bits and cast to Events without validation.
            lastEventLogged = (Events)ParseUInt16(ref pkt.block, ref i);
            lastEventFromHandset.Parse(ref pkt.block, ref i);
            tachFrequency = ParseUInt32(ref pkt.block, ref i);
            tachLevel = ParseBool(ref pkt.block, ref i);

            relayPowerMode = (RelayPowerMode)ParseByte(ref pkt.block, ref i);
            retestNumber = ParseByte(ref pkt.block, ref i);
            clstStatus = (eClstStatus)ParseByte(ref pkt.block, ref i);
            lockoutForEventLogFullDate.Parse(ref pkt.block, ref i);

            vtcTimer = ParseUInt32(ref pkt.block, ref i);
            handsetSerialNumber = ParseUInt32(ref pkt.block, ref i);
            cameraSerialNumber = ParseUInt32(ref pkt.block, ref i);
            cameraConnected = ParseBool(ref pkt.block, ref i);

            handsetConnected = ParseBool(ref pkt.block, ref i);
            requestCameraOptions = ParseBool(ref pkt.block, ref i);
            hornMonitorState = ParseBool(ref pkt.block, ref i);
            lightMonitorState = ParseBool(ref pkt.block, ref i);

            doorSwitchState = ParseBool(ref pkt.block, ref i);
            cameraPowerOn = ParseBool(ref pkt.block, ref i);
            handsetPowerOn = ParseBool(ref pkt.block, ref i);
            numImages = ParseUInt16(ref pkt.block, ref i);

            numEvents = ParseUInt32(ref pkt.block, ref i);
            falseStartup = ParseBool(ref pkt.block, ref i);
            eventsToClear = ParseBool(ref pkt.block, ref i);
            newEventForHandset.Parse(ref pkt.block, ref i);

            ackEventForHandset.Parse(ref pkt.block, ref i);
            newEventForCamera.Parse(ref pkt.block, ref i);
            ackEventForCamera.Parse(ref pkt.block, ref i);

            // Layout-gated tails. Each threshold adds fields on top of all earlier ones. For
            // example, with layout 9 the light and hearing-impaired relay bytes, baseAddress and
            // bootVersion are read, and everything from noAttemptsCounter onward is skipped.
            // Skipped fields are not reset, so they keep whatever value they held before this
            // call.
            if (preamble.layout >= 7)
            {
                lightRelayState = (RelayState)ParseByte(ref pkt.block, ref i);
                hearingImpairedState = (RelayState)ParseByte(ref pkt.block, ref i);
            }

            if (preamble.layout >= 8)
            {
                baseAddress = ParseUInt32(ref pkt.block, ref i);
            }

            if (preamble.layout >= 9)
            {
                bootVersion = ParseUInt32(ref pkt.block, ref i);
            }
            // Layout 10 adds five fields in this order: three single-byte values mixed with two
            // 32-bit timers, 11 bytes in all if ParseByte reads one byte and ParseUInt32 reads
            // four.
            if (preamble.layout >= 10)
            {
                noAttemptsCounter = ParseByte(ref pkt.block, ref i);
                noAttemptsRefusalCounter = ParseByte(ref pkt.block, ref i);
                noAttemptsTimer = ParseUInt32(ref pkt.block, ref i);
                noAttemptsAbortCounter = ParseByte(ref pkt.block, ref i);

                retestTimer = ParseUInt32(ref pkt.block, ref i);
            }

            if (preamble.layout >= 11) {
                vtcWaitTimer = ParseUInt32(ref pkt.block, ref i);
            }

            // Like failures, the flag count here comes from failures2.Length, and the timers that
            // follow depend on that length to stay aligned.
            if (preamble.layout >= 12) {
                for (int x = 0; x < failures2.Length; x++) {
                    failures2[x] = ParseBool(ref pkt.block, ref i);
                }
                repeatedRecallEvent = ParseUInt16(ref pkt.block, ref i);

                toneTimer = ParseUInt32(ref pkt.block, ref i);
                hornTimer = ParseUInt32(ref pkt.block, ref i);
                violationTimer = ParseUInt32(ref pkt.block, ref i);
                warnRetestTimer = ParseUInt32(ref pkt.block, ref i);
                stallProtectTimer = ParseUInt32(ref pkt.block, ref i);
                startupTimer = ParseUInt32(ref pkt.block, ref i);
            }

            // Accelerometer axes are read as signed 16-bit values, so negative readings come
            // through as they are.
            if (preamble.layout >= 13) {
                hybridRelayState = (RelayState)ParseByte(ref pkt.block, ref i);
                accelerometerState = (AccelerometerState)ParseByte(ref pkt.block, ref i);
                accelX = ParseInt16(ref pkt.block, ref i);
                accelY = ParseInt16(ref pkt.block, ref i);
                accelZ = ParseInt16(ref pkt.block, ref i);
            }

        }

        /// <summary>
        /// Combines both flag arrays into one list of RelayFailures. Positions in failures map
        /// straight to ordinals. Positions in failures2 are offset by
        /// FAILED_NUMBER_RELAY_ORDINALS_1, so flag 2 in failures2 is reported as ordinal 2 +
        /// FAILED_NUMBER_RELAY_ORDINALS_1. The loops are bounded by those constants rather than by
        /// the array lengths, so each array must have at least that many entries or indexing
        /// throws. An empty list means no flag is set.
        /// </summary>
        public List<RelayFailures> GetFailureList()
        {
            List<RelayFailures> fList = new List<RelayFailures>();
            for (int i = 0; i < FAILED_NUMBER_RELAY_ORDINALS_1; i++)
            {
                if (failures[i]) fList.Add((RelayFailures)i);
            }
            for (int i = 0; i < FAILED_NUMBER_RELAY_ORDINALS_2; i++)
            {
                // The offset places second-array failures after the first block of ordinals, in
                // the same enum.
                if (failures2[i]) fList.Add((RelayFailures)(i+FAILED_NUMBER_RELAY_ORDINALS_1));
            }
            return fList;
        }

        /// <summary>
        /// Builds a multi-line dump by reflection, with one "Name: value" line per property.
        /// Enumerable values other than strings are followed by one indexed line per element, and
        /// the dump ends with a dashed separator.
        /// </summary>
        public override string ToString() {
            // Reflection results are cached on first use. GetType returns the runtime type, so a
            // derived instance caches that type's properties.
            if (_PropertyInfos == null)
                _PropertyInfos = this.GetType().GetProperties();
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo info in _PropertyInfos)
            {
                // A null property value prints as "(null)" instead of throwing.
                object value = info.GetValue(this, null) ?? "(null)";
                sb.AppendLine(info.Name + ": " + value.ToString());
                // Strings are excluded because they are enumerable too and would otherwise be
                // listed one character per line. Arrays such as failures print element by element,
                // e.g. "0: False".
                if (value is System.Collections.IEnumerable && !(value is string))
                {
                    int i = 0;
                    foreach (var item in value as System.Collections.IEnumerable)
                        sb.AppendLine((i++).ToString() + ": " + item.ToString());
                };
            }
            // The dashed line separates consecutive dumps when several snapshots are written to
            // the same log.
            sb.AppendLine("----------------------------------------------------------------------");
            return sb.ToString();
        }

    };  // end of RelayStatus
    

//-------------------------------- CAMERA -----------------------------------------  
    public partial class CameraStatus
    {


        //-----------------------------------------------
        public BlockPreamble preamble{ get; set; }
        /// <summary>
        /// Link statistics are each read as 32-bit values in declaration order, immediately after
        /// the preamble.
        /// </summary>
        public uint statsAddrMatch{ get; set; }
        public uint statsErrorMagicNumber{ get; set; }
        public uint statsErrorPacketType{ get; set; }
        public uint statsMainCycleCount{ get; set; }
        public uint statsTxPackets{ get; set; }
        public uint statsErrorStx{ get; set; }
        public uint statsErrorBlockLength{ get; set; }
        public uint statsErrorEtx{ get; set; }
        public uint statsErrorCrc{ get; set; }
        public uint statsNumPacketsOk{ get; set; }
        public uint statsErrorSrcDeviceType{ get; set; }
        public uint statsErrorDestDeviceType{ get; set; }
        public uint statsSizeofLastTxPacket{ get; set; }
        public DateTime250 currentDateTime{ get; set; }
        public ushort numImages{ get; set; }
        public bool requestHandsetOptions{ get; set; }
        /// <summary>
        /// The client, cell, GPS and LED enums are each cast from a single byte in ParseBlock with
        /// no validation.
        /// </summary>
        public eClientState clientState{ get; set; }
        public eClientStatus clientStatus{ get; set; }
        /// <summary>
        /// The array length drives how many bytes ParseBlock reads for the address. The constructor
        /// allocates four bytes, stored in received order.
        /// </summary>
        public byte[] ipAddress{ get; set; }

        public eCellState cellState{ get; set; }
        public eCellStatus cellStatus{ get; set; }
        public eCellMode cellMode{ get; set; }
        public eGpsState gpsState{ get; set; }
        public eGpsAssist gpsAssist{ get; set; }
        public GpsData gpsData { get; set; }
        public byte cellSignal{ get; set; }
        public ushort wdmsFailCount{ get; set; }
        public ushort lowCellSignalCount{ get; set; }
        /// <summary>
        /// Reuses the relay's interlock enum, so the camera reports the interlock state with the
        /// same numbering.
        /// </summary>
        public RelayStatus.InterlockState interlockState{ get; set; }
        public LedState greenLedState{ get; set; }
        public LedState redLedState{ get; set; }
        public LedState blueLedState{ get; set; }
        public eIrLedState irLedState{ get; set; }
        public ushort currentGain{ get; set; }
        public ushort currentExposure{ get; set; }
        public ushort currentBin{ get; set; }
        /// <summary>
        /// Sized from CameraFailures.FAILED_NUMBER_CAMERA_ORDINALS in the constructor. ParseBlock
        /// reads one flag per element, and GetFailureList indexes up to that same count.
        /// </summary>
        public bool[] failures{ get; set; }
        public bool failurePresent{ get; set; }
        public bool audioPlaying{ get; set; }

        public RelayStatus.eClstStatus clstStatus { get; set; }

        public uint meidPrefix{ get; set; }
        public uint meidSuffix{ get; set; }

        public bool savingImage{ get; set; }
        public bool handsetConnected{ get; set; }
        public ushort nextUnsentImageToHandset{ get; set; }
        public bool readyForPowerDown{ get; set; }
        public uint currentReferenceNumber{ get; set; }
        public Event newEventForRelay{ get; set; }
        public Event ackEventForRelay{ get; set; }
        public Event newEventForHandset{ get; set; }
        public Event ackEventForHandset{ get; set; }
        public uint numEvents{ get; set; }

        public bool requestCameraOptions{ get; set; }

        public eHwIdentifier hwIdentifier{ get; set; }
        public float temperature{ get; set; }

        public uint baseAddress{ get; set; }
        public uint bootVersion{ get; set; }

        /// <summary>
        /// Kept as a plain field rather than a property. It is filled only when layout is 7 or
        /// higher, alongside the 16-bit numImages.
        /// </summary>
        private uint numImages32;

        /// <summary>
        /// Raw 20-byte buffer for the cell identifier text. cellIdentifier is decoded from it.
        /// </summary>
        private byte[] cellIdArray { get; set; }

        /// <summary>
        /// Starts empty and is replaced only when a layout 10 or later block is parsed.
        /// </summary>
        public string cellIdentifier { get; set; }

        /// <summary>
        /// Cache slot for reflected property information, filled lazily on first use.
        /// </summary>
        private PropertyInfo[] _PropertyInfos = null;

        /// <summary>
        /// Allocates every nested object and buffer that ParseBlock fills in place. The array sizes
        /// set here fix how many bytes the parser consumes for the failures, the IP address and the
        /// cell identifier.
        /// </summary>
        public CameraStatus()
        {
            preamble = new BlockPreamble();
            failures = new bool[(int)CameraFailures.FAILED_NUMBER_CAMERA_ORDINALS];
            ipAddress = new byte[4];
            currentDateTime = new DateTime250();
            newEventForRelay = new Event();
            ackEventForRelay = new Event();
            newEventForHandset = new Event();
            ackEventForHandset = new Event();
            gpsData = new GpsData();
            // Twenty bytes are read for the cell identifier whenever layout is 10 or higher, so
            // this size is part of the wire format.
            cellIdArray = new byte[20];
            cellIdentifier = "";
        }

        /// <summary>
        /// Snapshot copy. Arrays are cloned, and DateTime250, GpsData and Event values are copied
        /// into new instances so later in-place parsing of the source leaves this object unchanged.
        /// The source's arrays and nested objects must be non-null.
        /// </summary>
        public CameraStatus(CameraStatus stat) {
            // preamble is assigned rather than copied into a new object, unlike the other nested
            // values.
            preamble = stat.preamble;
            statsAddrMatch = stat.statsAddrMatch;
            statsErrorMagicNumber = stat.statsErrorMagicNumber;
            statsErrorPacketType = stat.statsErrorPacketType;
            statsMainCycleCount = stat.statsMainCycleCount;
            statsTxPackets = stat.statsTxPackets;
            statsErrorStx = stat.statsErrorStx;
            statsErrorBlockLength = stat.statsErrorBlockLength;
            statsErrorEtx = stat.statsErrorEtx;
            statsErrorCrc = stat.statsErrorCrc;
            statsNumPacketsOk = stat.statsNumPacketsOk;
            statsErrorSrcDeviceType = stat.statsErrorSrcDeviceType;
            statsErrorDestDeviceType = stat.statsErrorDestDeviceType;
            statsSizeofLastTxPacket = stat.statsSizeofLastTxPacket;
            currentDateTime = new DateTime250(stat.currentDateTime);
            numImages = stat.numImages;
            requestHandsetOptions = stat.requestHandsetOptions;
            clientState = stat.clientState;
            clientStatus = stat.clientStatus;
            // Cloned because ParseBlock overwrites ipAddress byte by byte.
            ipAddress = (byte[])stat.ipAddress.Clone();
            cellState = stat.cellState;
            cellStatus = stat.cellStatus;
            cellMode = stat.cellMode;
            gpsState = stat.gpsState;
            gpsAssist = stat.gpsAssist;
            gpsData = new GpsData(stat.gpsData);
            cellSignal = stat.cellSignal;
            wdmsFailCount = stat.wdmsFailCount;
            lowCellSignalCount = stat.lowCellSignalCount;
            interlockState = stat.interlockState;
            greenLedState = stat.greenLedState;
            redLedState = stat.redLedState;
            blueLedState = stat.blueLedState;
            irLedState = stat.irLedState;
            currentGain = stat.currentGain;
            currentExposure = stat.currentExposure;
            currentBin = stat.currentBin;
            failures = (bool[])stat.failures.Clone();
            failurePresent = stat.failurePresent;
            audioPlaying = stat.audioPlaying;
            clstStatus = stat.clstStatus;
            meidPrefix = stat.meidPrefix;
            meidSuffix = stat.meidSuffix;
            savingImage = stat.savingImage;
            handsetConnected = stat.handsetConnected;
            nextUnsentImageToHandset = stat.nextUnsentImageToHandset;
            readyForPowerDown = stat.readyForPowerDown;
            currentReferenceNumber = stat.currentReferenceNumber;
            newEventForRelay = new Event(stat.newEventForRelay);
            ackEventForRelay = new Event(stat.ackEventForRelay);
            newEventForHandset = new Event(stat.newEventForHandset);
            ackEventForHandset = new Event(stat.ackEventForHandset);
            numEvents = stat.numEvents;
            requestCameraOptions = stat.requestCameraOptions;
            hwIdentifier = stat.hwIdentifier;
            temperature = stat.temperature;
            // The private field is reachable here because the source is the same class.
            numImages32 = stat.numImages32;
            baseAddress = stat.baseAddress;
            bootVersion = stat.bootVersion;
            // Assigning the string is enough because .NET strings are immutable.
            cellIdentifier = stat.cellIdentifier;
            cellIdArray = (byte[])stat.cellIdArray.Clone();
        }

        /// <summary>
        /// Same single-cursor scheme as the relay parser: every Parse call reads at i and advances
        /// it. The field order here must mirror the camera's block byte for byte.
        /// </summary>
        public void ParseBlock(ref GenericPkt pkt)
        {
            int i = 0;

            // Parsed first so the layout checks at the end can see the sender's format number.
            preamble.Parse(ref pkt.block, ref i);
            statsAddrMatch = ParseUInt32(ref pkt.block, ref i);
            statsErrorMagicNumber = ParseUInt32(ref pkt.block, ref i);
            statsErrorPacketType = ParseUInt32(ref pkt.block, ref i);
            statsMainCycleCount = ParseUInt32(ref pkt.block, ref i);
            statsTxPackets = ParseUInt32(ref pkt.block, ref i);
            statsErrorStx = ParseUInt32(ref pkt.block, ref i);
            statsErrorBlockLength = ParseUInt32(ref pkt.block, ref i);
            statsErrorEtx = ParseUInt32(ref pkt.block, ref i);
            statsErrorCrc = ParseUInt32(ref pkt.block, ref i);
            statsNumPacketsOk = ParseUInt32(ref pkt.block, ref i);
            statsErrorSrcDeviceType = ParseUInt32(ref pkt.block, ref i);
            statsErrorDestDeviceType = ParseUInt32(ref pkt.block, ref i);
            statsSizeofLastTxPacket = ParseUInt32(ref pkt.block, ref i);
            currentDateTime.Parse(ref pkt.block, ref i);
            numImages = ParseUInt16(ref pkt.block, ref i);

            requestHandsetOptions = ParseBool(ref pkt.block, ref i);
            clientState = (eClientState)ParseByte(ref pkt.block, ref i);
            clientStatus = (eClientStatus)ParseByte(ref pkt.block, ref i);
            // Reads exactly ipAddress.Length bytes, which is four with the default constructor.
            for (int j = 0; j < ipAddress.Length; j++)
                ipAddress[j] = ParseByte(ref pkt.block, ref i);
            cellState = (eCellState)ParseByte(ref pkt.block, ref i);
            cellStatus = (eCellStatus)ParseByte(ref pkt.block, ref i);
            cellMode = (eCellMode)ParseByte(ref pkt.block, ref i);

            gpsState = (eGpsState)ParseByte(ref pkt.block, ref i);
            gpsAssist = (eGpsAssist)ParseByte(ref pkt.block, ref i);
            // GpsData.Parse fills the existing object and advances the shared cursor by its own
            // size.
            gpsData.Parse(ref pkt.block, ref i);

            cellSignal = ParseByte(ref pkt.block, ref i);
            wdmsFailCount = ParseUInt16(ref pkt.block, ref i);
            lowCellSignalCount = ParseUInt16(ref pkt.block, ref i);

            // The camera's copy of the interlock state uses the relay enum's byte numbering.
            interlockState = (RelayStatus.InterlockState)ParseByte(ref pkt.block, ref i);
            greenLedState = (LedState)ParseByte(ref pkt.block, ref i);
            redLedState = (LedState)ParseByte(ref pkt.block, ref i);
            blueLedState = (LedState)ParseByte(ref pkt.block, ref i);
            irLedState = (eIrLedState)ParseByte(ref pkt.block, ref i);

            currentGain = ParseUInt16(ref pkt.block, ref i);
            currentExposure = ParseUInt16(ref pkt.block, ref i);
            currentBin = ParseUInt16(ref pkt.block, ref i);

            // Consumes one flag per element of failures, so the array length fixes where
            // failurePresent begins.
            for (int j = 0; j < failures.Length; j++)
                failures[j] = ParseBool(ref pkt.block, ref i);
            failurePresent = ParseBool(ref pkt.block, ref i);
            audioPlaying = ParseBool(ref pkt.block, ref i);
            clstStatus = (RelayStatus.eClstStatus)ParseByte(ref pkt.block, ref i);
            meidPrefix = ParseUInt32(ref pkt.block, ref i);
            meidSuffix = ParseUInt32(ref pkt.block, ref i);

            savingImage = ParseBool(ref pkt.block, ref i);
            handsetConnected = ParseBool(ref pkt.block, ref i);
            nextUnsentImageToHandset = ParseUInt16(ref pkt.block, ref i);
            readyForPowerDown = ParseBool(ref pkt.block, ref i);
            currentReferenceNumber = ParseUInt32(ref pkt.block, ref i);
            newEventForRelay.Parse(ref pkt.block, ref i);
            ackEventForRelay.Parse(ref pkt.block, ref i);
            newEventForHandset.Parse(ref pkt.block, ref i);
            ackEventForHandset.Parse(ref pkt.block, ref i);
            numEvents = ParseUInt32(ref pkt.block, ref i);

            // Optional tails are added cumulatively from layout 5 up to layout 10. Fields for a
            // higher layout keep their previous values when an older block arrives; for example, a
            // layout 6 block leaves numImages32, baseAddress, bootVersion and cellIdentifier
            // untouched.
            if (preamble.layout >= 5)
                requestCameraOptions = ParseBool(ref pkt.block, ref i);

            if (preamble.layout >= 6)
            {
                hwIdentifier = (eHwIdentifier)ParseByte(ref pkt.block, ref i);
                temperature = ParseFloat(ref pkt.block, ref i);
            }

            // The 32-bit image count is added alongside the existing 16-bit numImages, which is
            // still read earlier in every layout.
            if (preamble.layout >= 7)
                numImages32 = ParseUInt32(ref pkt.block, ref i);

            if (preamble.layout >= 8)
                baseAddress = ParseUInt32(ref pkt.block, ref i);
            if (preamble.layout >= 9)
            {
                bootVersion = ParseUInt32(ref pkt.block, ref i);
            }
            // Reads the full 20-byte buffer even when the identifier is shorter.
            if (preamble.layout >= 10)
            {
                for (int j = 0; j < cellIdArray.Length; j++)
                    cellIdArray[j] = ParseByte(ref pkt.block, ref i);
                // ASCII decoding of all 20 bytes keeps any NUL padding as characters in the
                // string.
                cellIdentifier = Encoding.ASCII.GetString(cellIdArray, 0, cellIdArray.Length);
                // Removes every NUL character, not only trailing ones. For example, bytes "AB"
                // followed by eighteen zeros become "AB", and "A\0B" would also become "AB".
                cellIdentifier = cellIdentifier.Replace("\0", string.Empty);

            }

        }

        /// <summary>
        /// Returns, in ascending ordinal order, every CameraFailures value whose flag is set,
        /// casting each index directly to the enum. Returns an empty list when no flag is set, and
        /// failures must hold at least FAILED_NUMBER_CAMERA_ORDINALS entries.
        /// </summary>
        public List<CameraFailures> GetFailureList()
        {
            List<CameraFailures> fList = new List<CameraFailures>();
            for (int i = 0; i < (int)CameraFailures.FAILED_NUMBER_CAMERA_ORDINALS; i++)
            {
                if (failures[i]) fList.Add((CameraFailures)i);
            }
            return fList;
        }
    }; // end CameraStatus

} //end Protocol
