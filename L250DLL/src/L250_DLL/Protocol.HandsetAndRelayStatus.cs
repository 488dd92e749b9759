/*
 * Decodes a binary status block from the breath-alcohol handset into typed fields, lists the
 * handset's active failures and dumps any status object's public properties as text.
 * HandsetStatus.ParseBlock walks pkt.block from offset 0 with one shared index, so each field is
 * read where the previous one stopped and the order of reads is the wire format. The preamble is
 * read first, and its layout number decides which trailing groups of fields are present.
 * GetFailureList then turns the failure flags filled by ParseBlock into enum values. RelayStatus
 * holds the relay's fields and allocates its reference-typed members and failure arrays in its
 * constructor.
 */
using System.Collections.Generic;
using System.Text;

namespace L250_DLL
{
    public partial class Protocol
    {
        #region Handset Status

    public partial class HandsetStatus
    {
        /// <summary>
        /// Decoded from the restriction byte in ParseBlock. The numeric values 0 to 4 come from
        /// member order, so reordering or inserting members changes how existing handset data
        /// decodes.
        /// </summary>
        public enum eRestriction
        {
            START_NO_START_ALLOWED,
            START_TEST_START_ALLOWED,
            START_OVERRIDE_NOT_ACTIVE,
            START_OVERRIDE_ACTIVE_TEST_START,
            START_OVERRIDE_ACTIVE_FREE_START
        }

        /// <summary>
        /// Decoded from the overrideActiveType byte. The values 0, 1 and 2 follow member order, so
        /// the order must match the handset's numbering.
        /// </summary>
        public enum Override
        {
            OVERRIDE_NOT_ACTIVE,
            OVERRIDE_FREE_START,
            OVERRIDE_WITH_TESTS
        }

        /// <summary>
        /// Read as one byte only when the preamble layout is 14 or higher. Member order gives the
        /// values, from WAIT_FOR_ACK = 0 up to FAIL = 9.
        /// </summary>
        public enum BluetoothInitState
        {
            WAIT_FOR_ACK,
            SEND_OPTIONS,
            SEND_TEST_CLR,
            SEND_TEST_1,
            SEND_TEST_2,
            SEND_TEST_3,
            SEND_TEST_4,
            CALC_NEXT_TEST,
            SUCCESS,
            FAIL
        }

        /// <summary>
        /// Decoded from the basicState byte. RESERVED takes value 0, so the real states start at 1.
        /// </summary>
        public enum HandsetBasicState
        {
            RESERVED,
            POWER_DOWN,
            IDLE,
            WAIT_FOR_PUFF,
            CLEARING,
            WAIT_FOR_BLOW,
            BLOWING,
            ANALYZING,
            ABORT,
            DIAGNOSTIC,
            USER_INPUT
        }

        /// <summary>
        /// Each value is also an index into the failures flag array, so the numbers must stay
        /// aligned with the order in which the handset sends its flags. The explicit assignments
        /// leave gaps (10, 33 to 35, 44 to 50). Flags at those positions are still read and can
        /// still be reported, but only as unnamed numeric values.
        /// </summary>
        public enum HandsetFailures
        {
            CLOCK,
            CLOCK_CRYSTAL,
            BREATH_PRESSURE,
            BREATH_THERMISTOR,
            UNIT_CASE_THERMISTOR,
            FC_THERMISTOR,
            FC_HEATER,
            FC_CONTROL,
            LITHIUM_BATTERY,
            VDIV_CIRCUIT,
            /// <summary>
            /// The assignment skips index 10, and FLASH continues at 12.
            /// </summary>
            SOLENOID = 11,
            FLASH,
            FLASH_FORMAT,
            OUT_OF_EVT_LOG_FLASH,
            ALC_BASELINE,
            HANDSET_STATUS_BLOCK,
            HANDSET_OPTIONS_BLOCK,
            HANDSET_ENGINEERING_BLOCK,
            EVT_LOG_MASTER_BLOCK,
            EVENT_LOG_DATA_BLOCK,
            FACTORY_BLOCK,
            DATES_BLOCK,
            SERVICE_PROVIDER_BLOCK,
            USER_BLOCK,
            CALIBRATION_BLOCK,
            CALIBRATION_FC,
            RELAY_FW_VERSION,
            SD_CARD,
            SD_CARD_90_PERCENT_FULL,
            APPLICATION_CHECKSUM,
            BOOTLDR_SOFTWR_VERSION,
            GAIN_POT,
            /// <summary>
            /// The assignment jumps past 33 to 35, so GAIN_POT is 32 and AMBIENT_PRESSURE is 36.
            /// </summary>
            AMBIENT_PRESSURE = 36,
            MMU_OPTIONS_BLOCK,
            CAMERA_OPTIONS_BLOCK,
            INCOMPATIBLE_HARDWARE_REVISIONS,
            MMU_FW_VERSION,
            RELAY_FW_UPDATE,
            CAMERA_FW_UPDATE,
            MMU_FW_UPDATE,
            /// <summary>
            /// The assignment jumps past 44 to 50, so MMU_FW_UPDATE is 43 and MMU is 51.
            /// </summary>
            MMU = 51,
            RELAY,
            CAMERA,
            /// <summary>
            /// This works out to 54 and acts as a count, not a failure. GetFailureList scans
            /// indices 0 to 53 against it, so failures must hold at least 54 entries.
            /// </summary>
            FAILED_NUMBER_HANDSET_ORDINALS
        }

        /// <summary>
        /// Decoded from a single byte, so every member's value is its position in this list. A new
        /// state has to go at the end, or every later state decodes wrongly.
        /// </summary>
        public enum HandsetState
        {
            POWER_ON_RESET,
            POWER_DOWN_GRAPHIC,
            POWER_DOWN,
            POWER_ON_HOLD_DOWN_BUTTON,
            SERVICE_CODE_43,
            SERVICE_NO_BLOW_POSSIBLE,
            ENTER_OVERRIDE_CODE,
            INVALID_OVERRIDE_CODE,
            POST_FC_CONTROL,
            POWER_ON_WELCOME,
            POWER_CHECK_LOW_CAR_BATTERY,
            FLUTTER_PUMP,
            SERVICE_DATE_REMINDER,
            OVERRIDE_REMINDER,
            MAIN_MENU,
            SETTINGS,
            HELP_CONTACT_INFO,
            SERVICE_INFO,
            WARMUP_SETTINGS,
            EDIT_WARMUP_TIME,
            WAIT_FOR_CALIBRATION_WARMUP,
            WAIT_FOR_TEST_INTERVAL_CAL,
            B4_CALIBRATION_BLOW_LOW_EMI,
            WAIT_FOR_CALIBRATION_BLOW,
            BLOWING_CALIBRATION,
            WAIT_FOR_SOLENOID_CAL,
            WAIT_FOR_CAL_PEAK,
            WAIT_FOR_CAL_RESULTS,
            LSA_CALIBRATION_COMPLETE,
            FIGURE_CAL_RESULTS,
            CALIBRATION_FAIL,
            ABORT_BLOWING_CAL,
            SELECT_USER,
            ENTER_USER_PASSKEY,
            INVALID_USER_PASSKEY,
            INIT_BLOW,
            INIT_TEST_CHECK_FAILS,
            INIT_TEST,
            WAIT_FOR_WARMUP,
            B4_BLOW_LOW_EMI,
            WAIT_FOR_BLOW,
            WAIT_FOR_TARGET_DETECT,
            LOW_CELL_SIGNAL,
            BLOWING,
            WAIT_FOR_SOLENOID,
            WAIT_FOR_PEAK,
            WAIT_FOR_RESULTS,
            WAIT_FOR_SOLENOID_RELEASE,
            PBT_RESULTS,
            INVALID_SAMPLE,
            PASS_DISP_WAIT,
            INIT_ABORT_DISP_WAIT,
            BLOWING_TIPS,
            ABORT_DISP_WAIT,
            RUN,
            SERVICE,
            SERIAL_NUMBER_MISMATCH,
            LSA_ALCOHOL_TEST_RESULTS,
            PBT_DISPLAY_DISCLAIMER,
            PBT_INIT_TEST_CHECK_FAILS,
            PBT_INIT_TEST,
            PBT_WAIT_FOR_WARMUP,
            PBT_B4_BLOW_LOW_EMI,
            PBT_WAIT_FOR_BLOW,
            PBT_BLOWING,
            PBT_WAIT_FOR_SOLENOID,
            PBT_WAIT_FOR_PEAK,
            PBT_WAIT_FOR_RESULTS,
            PBT_WAIT_FOR_SOLENOID_RELEASE,
            SOLENOID_TEST,
            PBT_ABORT_DISP_WAIT,
            PBT_PBT_RESULTS,
            CLST_PASSED,
            CLST_FAILED,
            CLST_LITHIUM_BATT,
            CLST_REAL_TIME_CLK,
            CLST_FC_GAIN,
            CLST_BREATH_TEMP,
            CLST_FUEL_CELL_TEMP,
            CLST_SOLENOID,
            CLST_FC_HEAT,
            CLST_OLED_DISPLAY,
            CLST_FLASH_MEMORY,
            CLST_BREATH_PRESS,
            CLST_KEYPAD,
            CLST_KEYPAD_LED,
            CLST_SPEAKER,
            CLST_VOLT_DIV,
            CLST_BREATH_PRESSURE_PART,
            CLST_BREATH_PRESSURE_TEMP,
            CLST_AMBIENT_PRESSURE_PART,
            CLST_AMBIENT_PRESSURE_TEMP,
            CLST_HUM_DETECT,
            NEXT_TEST,
            LOW_MMU_BATTERRY,
            IMG_NOT_ACCEPTED,
            CLST_FUEL_CELL_IMPEDANCE,
            DIAGNOSTIC_TEST,
            FIRMWARE_UPDATE,
            FIRMWARE_UPDATE_RESULTS,
            CLST_BELLOWS_LEAK,
            STA_CLST_VERIFY_WELCOME_SCREEN,
            STA_APPOINTMENT_REMINDER,
            STA_BIST_VIEW_GUI_IMAGES,
            STA_WAIT_FOR_LOCATION,
            STA_INSTALL_VERIFICATION,
            STA_SAFE_DISCONNECT,
            STA_INVALID_STATE_ID
        }

        /// <summary>
        /// Decoded from the heaterState byte, with FLOATING = 0 through KEEP_WARM = 5 by member
        /// order.
        /// </summary>
        public enum eHeaterState
        {
            FLOATING,
            DYNAMIC_WARMING,
            MIGRATION_REGULATION,
            STABLE_REGULATION,
            DIAGNOSTICS,
            KEEP_WARM
        }

        /// <summary>
        /// Decoded from the clstStatus byte, with NOP = 0, RUNNING = 1, PASSED = 2 and FAILED = 3.
        /// RelayStatus uses this enum for its own clstStatus property.
        /// </summary>
        public enum eClstStatus
        {
            NOP,
            RUNNING,
            PASSED,
            FAILED
        }

        /// <summary>
        /// Decoded from the cellHeatLevel byte, with OFF = 0, LOW = 1 and ON = 2.
        /// </summary>
        public enum eCellHeatLevel
        {
            OFF,
            LOW,
            ON
        }

        /// <summary>
        /// Fills this object from pkt.block in one strictly sequential pass. index is passed by ref
        /// to every Parse call, so each read picks up where the previous one finished, and moving,
        /// adding or removing a line shifts every field after it. The fields after
        /// newCameraOptionsCamera are read only when preamble.layout is high enough. Fields skipped
        /// for an older layout are not assigned here, so they keep whatever value the object
        /// already held.
        /// </summary>
        public virtual void ParseBlock(ref GenericPkt pkt)
        {
            // The preamble must be parsed first, because the layout checks further down read
            // preamble.layout from it.
            int index = 0;
            preamble.Parse(ref pkt.block, ref index);
            // The number of flags read equals failures.Length rather than a fixed count. The array
            // size therefore has to match the number of flags the handset sends, or every
            // following field is read at the wrong offset.
            for (int i = 0; i < failures.Length; i++)
            {
                failures[i] = ParseBool(ref pkt.block, ref index);
            }
            failurePresent = ParseBool(ref pkt.block, ref index);
            testActive = ParseUInt32(ref pkt.block, ref index);
            // The enum casts below do no range check. An unexpected byte becomes an unnamed enum
            // value instead of raising an error.
            state = (HandsetState)ParseByte(ref pkt.block, ref index);
            basicState = (HandsetBasicState)ParseByte(ref pkt.block, ref index);
            heaterState = (eHeaterState)ParseByte(ref pkt.block, ref index);
            cellHeatLevel = (eCellHeatLevel)ParseByte(ref pkt.block, ref index);
            clstStatus = (eClstStatus)ParseByte(ref pkt.block, ref index);
            voltageIn = ParseFloat(ref pkt.block, ref index);
            lithBattVoltage = ParseFloat(ref pkt.block, ref index);
            hwRevision = ParseFloat(ref pkt.block, ref index);
            fcCaseTemp = ParseFloat(ref pkt.block, ref index);
            breathTemp = ParseFloat(ref pkt.block, ref index);
            unitCaseTemp = ParseFloat(ref pkt.block, ref index);
            cellTempSetPoint = ParseFloat(ref pkt.block, ref index);
            pressureTemp = ParseFloat(ref pkt.block, ref index);
            // caseTemp is read as a signed 32-bit integer, while the temperatures above it are
            // floats. The width matters for the offset of every later field.
            caseTemp = ParseInt32(ref pkt.block, ref index);
            restriction = (eRestriction)ParseByte(ref pkt.block, ref index);
            overrideActiveType = (Override)ParseByte(ref pkt.block, ref index);
            numHighBacs = ParseByte(ref pkt.block, ref index);
            numAborts = ParseByte(ref pkt.block, ref index);
            numStartAttempts = ParseByte(ref pkt.block, ref index);
            numLockouts = ParseByte(ref pkt.block, ref index);
            numVio = ParseByte(ref pkt.block, ref index);
            numVioFails = ParseByte(ref pkt.block, ref index);
            numVio2ndAttempts = ParseByte(ref pkt.block, ref index);
            numVioStart = ParseByte(ref pkt.block, ref index);
            numVioStartRefused = ParseByte(ref pkt.block, ref index);
            numVioStartFailed = ParseByte(ref pkt.block, ref index);
            numVioRunningRetest = ParseByte(ref pkt.block, ref index);
            numVioRrtRefused = ParseByte(ref pkt.block, ref index);
            numVioRrtFailed = ParseByte(ref pkt.block, ref index);
            numVioRrtEngineOff = ParseByte(ref pkt.block, ref index);
            numVioHighBac = ParseByte(ref pkt.block, ref index);
            numVioLockout = ParseByte(ref pkt.block, ref index);
            numVioHsDisconnect = ParseByte(ref pkt.block, ref index);
            numVioRelayDisconnect = ParseByte(ref pkt.block, ref index);
            numVioCamDisconnect = ParseByte(ref pkt.block, ref index);
            numVioArrivalTest = ParseByte(ref pkt.block, ref index);
            numVioTimedFail = ParseByte(ref pkt.block, ref index);
            numVioTimedHighBacFail = ParseByte(ref pkt.block, ref index);
            // whichLockoutPeriod and bankedLockoutBits are kept as raw bytes, and nothing here
            // decodes their bits.
            whichLockoutPeriod = ParseByte(ref pkt.block, ref index);
            bankedLockoutBits = ParseByte(ref pkt.block, ref index);
            numRetestAttempts = ParseByte(ref pkt.block, ref index);
            // The lockout reasons arrive as separate booleans, so several can be set at once.
            lockoutForRelaySerialMate = ParseBool(ref pkt.block, ref index);
            lockoutForCamSerialMate = ParseBool(ref pkt.block, ref index);
            lockoutForService = ParseBool(ref pkt.block, ref index);
            lockoutForBypass = ParseBool(ref pkt.block, ref index);
            lockoutForVio = ParseBool(ref pkt.block, ref index);
            lockoutForEventLogFull = ParseBool(ref pkt.block, ref index);
            lockoutForFailure = ParseBool(ref pkt.block, ref index);
            lockoutTemporary = ParseBool(ref pkt.block, ref index);
            drivingRestricted = ParseBool(ref pkt.block, ref index);
            immobilized = ParseBool(ref pkt.block, ref index);
            dstActive = ParseBool(ref pkt.block, ref index);
            // The date fields are parsed in place by calling Parse on existing objects. Each of
            // them must therefore already be allocated, or this line throws a
            // NullReferenceException.
            currentDateTime.Parse(ref pkt.block, ref index);
            lastServiceDate.Parse(ref pkt.block, ref index);
            maxAttemptsResetDate.Parse(ref pkt.block, ref index);
            tempLockoutDate.Parse(ref pkt.block, ref index);
            bypassEndDate.Parse(ref pkt.block, ref index);
            lockoutForEventLogFullDate.Parse(ref pkt.block, ref index);
            lockoutForFailureDate.Parse(ref pkt.block, ref index);
            lockoutForBypassDate.Parse(ref pkt.block, ref index);
            lockoutForVioDate.Parse(ref pkt.block, ref index);
            lockoutForServiceDate.Parse(ref pkt.block, ref index);
            lastEventFromRelay.Parse(ref pkt.block, ref index);
            // The logged event arrives as a 16-bit code cast straight to Events, with no check
            // that the code is defined.
            lastEventLogged = (Events)ParseUInt16(ref pkt.block, ref index);
            fcBaseLatched = ParseFloat(ref pkt.block, ref index);
            fcBasePhysical = ParseFloat(ref pkt.block, ref index);
            testFinished = ParseBool(ref pkt.block, ref index);
            calFinished = ParseBool(ref pkt.block, ref index);
            brac = ParseFloat(ref pkt.block, ref index);
            // brac16 is a separate 16-bit field that follows the float brac. It takes two bytes of
            // the block regardless of its value.
            brac16 = ParseUInt16(ref pkt.block, ref index);
            humLevel = ParseUInt32(ref pkt.block, ref index);
            currentBreathPressure = ParseInt32(ref pkt.block, ref index);
            currentAmbientPressure = ParseInt32(ref pkt.block, ref index);
            initialDeviceFailure = (Events)ParseUInt16(ref pkt.block, ref index);
            keypadStatus = ParseByte(ref pkt.block, ref index);
            solenoidPulled = ParseBool(ref pkt.block, ref index);
            // The commStat counters are thirteen consecutive 32-bit values, 52 bytes in all, taken
            // as sent by the handset.
            commStatAddrMatch = ParseUInt32(ref pkt.block, ref index);
            commStatErrorMagicNum = ParseUInt32(ref pkt.block, ref index);
            commStatErrorPktType = ParseUInt32(ref pkt.block, ref index);
            commStatMainCycleCount = ParseUInt32(ref pkt.block, ref index);
            commStatTxPackets = ParseUInt32(ref pkt.block, ref index);
            commStatErrorStx = ParseUInt32(ref pkt.block, ref index);
            commStatErrorBlockLen = ParseUInt32(ref pkt.block, ref index);
            commStatErrorEtx = ParseUInt32(ref pkt.block, ref index);
            commStatErrorCrc = ParseUInt32(ref pkt.block, ref index);
            commStatNumPacketsOk = ParseUInt32(ref pkt.block, ref index);
            commStatErrorSrcDevice = ParseUInt32(ref pkt.block, ref index);
            commStatErrorDestDevice = ParseUInt32(ref pkt.block, ref index);
            commStatSizeofLastTx = ParseUInt32(ref pkt.block, ref index);
            acsmTimer = ParseUInt32(ref pkt.block, ref index);
            currentDynamicWarmPerSec = ParseUInt32(ref pkt.block, ref index);
            battSaverCount = ParseByte(ref pkt.block, ref index);
            firmwareReset = ParseBool(ref pkt.block, ref index);
            fcGainSetting = ParseUInt16(ref pkt.block, ref index);
            fcAlcRespIdx = ParseByte(ref pkt.block, ref index);
            fcSensorValue = ParseUInt16(ref pkt.block, ref index);
            seq = ParseByte(ref pkt.block, ref index);
            inverseSeq = ParseByte(ref pkt.block, ref index);
            blockRead = ParseByte(ref pkt.block, ref index);
            numImages = ParseUInt16(ref pkt.block, ref index);
            numEvents = ParseUInt32(ref pkt.block, ref index);
            // These four event records are parsed in place like the dates, so they too must be
            // allocated before ParseBlock runs.
            newEventForRelay.Parse(ref pkt.block, ref index);
            ackEventForRelay.Parse(ref pkt.block, ref index);
            newEventForCamera.Parse(ref pkt.block, ref index);
            ackEventForCamera.Parse(ref pkt.block, ref index);
            newHandsetOptionsRelay = ParseBool(ref pkt.block, ref index);
            newHandsetOptionsCamera = ParseBool(ref pkt.block, ref index);
            newCameraOptionsRelay = ParseBool(ref pkt.block, ref index);
            newCameraOptionsCamera = ParseBool(ref pkt.block, ref index);
            // Extension groups are cumulative, and every group whose threshold is at or below the
            // layout is read in order. For example, layout 11 reads the layout 10 and layout 11
            // groups, then stops before bootVersion.
            if (preamble.layout >= 10)
            {
                numVtcStartAttempts = ParseByte(ref pkt.block, ref index);
                numVtcRetestAttmpts = ParseByte(ref pkt.block, ref index);
                numImages32 = ParseUInt32(ref pkt.block, ref index);
            }
            if (preamble.layout >= 11)
            {
                numVioProgramTestFailed = ParseByte(ref pkt.block, ref index);
                numVioProgramTestRefused = ParseByte(ref pkt.block, ref index);
                numVioRandomTestFailed = ParseByte(ref pkt.block, ref index);
                numVioRandomTestRefused = ParseByte(ref pkt.block, ref index);
            }
            // No group is gated on layout 13, so a layout 13 block parses exactly like layout 12.
            if (preamble.layout >= 12)
                bootVersion = ParseUInt32(ref pkt.block, ref index);
            // Layout 14 appends mixed-width fields totalling 19 bytes: 2+2+1+1+2+1+4+4+1+1.
            if (preamble.layout >= 14)
            {
                lastBlowTime = ParseUInt16(ref pkt.block, ref index);
                pumpDetectionValuye = ParseUInt16(ref pkt.block, ref index);
                btAppInitState = (BluetoothInitState)ParseByte(ref pkt.block, ref index);
                cellAppConnected = ParseBool(ref pkt.block, ref index);
                bluetoothVersion = ParseUInt16(ref pkt.block, ref index);
                powerBoardVersion = ParseByte(ref pkt.block, ref index);
                pamV2BatteryVolt = ParseFloat(ref pkt.block, ref index);
                blowWaitTime = ParseUInt32(ref pkt.block, ref index);
                numVioConsecutiveFails = ParseByte(ref pkt.block, ref index);
                numConsecutiveFails = ParseByte(ref pkt.block, ref index);
            }
            // localDateTime is parsed in place like the other date fields, so it must already
            // exist when layout is 15 or higher.
            if (preamble.layout >= 15)
            {
                localDateTime.Parse(ref pkt.block, ref index);
                numVtcArrivalAtempts = ParseByte(ref pkt.block, ref index);
                numVioWarnRetest = ParseByte(ref pkt.block, ref index);
                lastKnownRelayFirmwareVersion = ParseUInt16(ref pkt.block, ref index);
                lastKnownCameraFirmwareVersion = ParseUInt16(ref pkt.block, ref index);
                lastKnownRelaySerialNumber = ParseUInt32(ref pkt.block, ref index);
                lastKnownCameraSerialNumber = ParseUInt32(ref pkt.block, ref index);
            }
            // cameraPhotoCount is the last field read. Any bytes after it in the block are
            // ignored.
            if (preamble.layout >= 16)
            {
                cameraPhotoCount = ParseUInt32(ref pkt.block, ref index);
            }
        }

        /// <summary>
        /// Builds a fresh list each call, holding the failure flags that are set, in ascending
        /// index order. For example, if failures[3] and failures[52] are true, the result is
        /// BREATH_THERMISTOR followed by RELAY. A set flag at a gap index such as 10 is returned as
        /// the unnamed value 10.
        /// </summary>
        public virtual List<HandsetFailures> GetFailureList()
        {
            List<HandsetFailures> retList = new List<HandsetFailures>();
            // The upper bound comes from the enum, not from failures.Length. If the array held
            // fewer than 54 entries, indexing it would throw.
            for (int i = 0; i < (int)HandsetFailures.FAILED_NUMBER_HANDSET_ORDINALS; i++)
            {
                if (failures[i])
                    retList.Add((HandsetFailures)i);
            }
            return retList;
        }

        /// <summary>
        /// Produces a name-and-value line for every public property, found by reflection, followed
        /// by a separator. Collection properties also get one indexed line per element, so a bool
        /// array prints its type name and then lines such as "0: False".
        /// </summary>
        public override string ToString()
        {
            // Reflection runs only on the first call. Later calls reuse the cached property list.
            if (_PropertyInfos == null)
            {
                _PropertyInfos = GetType().GetProperties();
            }
            StringBuilder sb = new StringBuilder();
            foreach (System.Reflection.PropertyInfo info in _PropertyInfos)
            {
                // A null property prints as "(null)", so the ToString call on the next line never
                // runs against null.
                object value = info.GetValue(this, null) ?? "(null)";
                sb.AppendLine(info.Name + ": " + value.ToString());
                // string is excluded because it is enumerable as characters and would otherwise be
                // printed one character per line.
                if (value is System.Collections.IEnumerable && !(value is string))
                {
                    int i = 0;
                    foreach (object item in (System.Collections.IEnumerable)value)
                        sb.AppendLine((i++).ToString() + ": " + item.ToString());
                }
            }
            // The closing separator marks where one object's dump ends when several are written
            // one after another.
            sb.AppendLine("----------------------------------------------------------------------");
            return sb.ToString();
        }
    }

        #endregion


        #region Relay Status

    public partial class RelayStatus
    {
        /// <summary>
        /// These two counts set the sizes of the relay's failures and failures2 arrays, 13 and 8
        /// flags.
        /// </summary>
        private const byte FAILED_NUMBER_RELAY_ORDINALS_1 = 13;
        private const byte FAILED_NUMBER_RELAY_ORDINALS_2 = 8;

        /// <summary>
        /// Allocated in the constructor, so it is non-null for a newly constructed RelayStatus.
        /// </summary>
        public BlockPreamble preamble { get; set; }
        public InterlockState interlockState { get; set; }
        public uint statsAddrMatch { get; set; }
        public uint statsErrorMagicNumber { get; set; }
        public uint statsErrorPacketType { get; set; }
        public uint statsMainCycleCount { get; set; }
        public uint statsTxPackets { get; set; }
        public uint statsErrorStx { get; set; }
        public uint statsErrorBlockLength { get; set; }
        public uint statsErrorEtx { get; set; }
        public uint statsErrorCrc { get; set; }
        public uint statsNumPacketsOk { get; set; }
        public uint statsErrorSrcDeviceType { get; set; }
        public uint statsErrorDestDeviceType { get; set; }
        public uint statsSizeofLastTxPacket { get; set; }
        public DateTime250 currentDateTime { get; set; }
        public EngineRunCondition engineRunCondition { get; set; }
        public RelayState starterRelayState { get; set; }
        public RelayState hornRelayState { get; set; }
        public float carBatteryVoltage { get; set; }
        public float hwRevision { get; set; }
        public float lithBatteryVoltage { get; set; }
        public bool wakeButtonActive { get; set; }
        /// <summary>
        /// Sized to FAILED_NUMBER_RELAY_ORDINALS_1 (13) in the constructor, with every flag
        /// starting false.
        /// </summary>
        public bool[] failures { get; set; }
        public bool failurePresent { get; set; }
        public bool ignitionSwitch { get; set; }
        public float pcbTemp { get; set; }
        public bool requestHandsetOptions { get; set; }
        /// <summary>
        /// lastEventLogged is an Events code, while lastEventFromHandset below is a full Event
        /// record.
        /// </summary>
        public Events lastEventLogged { get; set; }
        public Event lastEventFromHandset { get; set; }
        public uint tachFrequency { get; set; }
        public bool tachLevel { get; set; }
        public RelayPowerMode relayPowerMode { get; set; }
        public byte retestNumber { get; set; }
        public eClstStatus clstStatus { get; set; }
        public DateTime250 lockoutForEventLogFullDate { get; set; }
        public uint vtcTimer { get; set; }
        public uint handsetSerialNumber { get; set; }
        public uint cameraSerialNumber { get; set; }
        public bool cameraConnected { get; set; }
        public bool handsetConnected { get; set; }
        public bool requestCameraOptions { get; set; }
        public bool hornMonitorState { get; set; }
        public bool lightMonitorState { get; set; }
        public bool doorSwitchState { get; set; }
        public bool cameraPowerOn { get; set; }
        public bool handsetPowerOn { get; set; }
        public ushort numImages { get; set; }
        public uint numEvents { get; set; }
        public bool falseStartup { get; set; }
        public bool eventsToClear { get; set; }
        public Event newEventForHandset { get; set; }
        public Event ackEventForHandset { get; set; }
        public Event newEventForCamera { get; set; }
        public Event ackEventForCamera { get; set; }
        public RelayState lightRelayState { get; set; }
        public RelayState hearingImpairedState { get; set; }
        public uint baseAddress { get; set; }
        public uint bootVersion { get; set; }
        public byte noAttemptsCounter { get; set; }
        public byte noAttemptsRefusalCounter { get; set; }
        public uint noAttemptsTimer { get; set; }
        public byte noAttemptsAbortCounter { get; set; }
        public uint retestTimer { get; set; }
        public uint vtcWaitTimer { get; set; }
        /// <summary>
        /// Sized to FAILED_NUMBER_RELAY_ORDINALS_2 (8) in the constructor, separately from the
        /// 13-entry failures array.
        /// </summary>
        public bool[] failures2 { get; set; }
        public ushort repeatedRecallEvent { get; set; }
        public uint toneTimer { get; set; }
        public uint hornTimer { get; set; }
        public uint violationTimer { get; set; }
        public uint warnRetestTimer { get; set; }
        public uint stallProtectTimer { get; set; }
        public uint startupTimer { get; set; }
        public RelayState hybridRelayState { get; set; }
        public AccelerometerState accelerometerState { get; set; }
        public short accelX { get; set; }
        public short accelY { get; set; }
        public short accelZ { get; set; }

        /// <summary>
        /// Holds reflected property metadata for this type. It starts null.
        /// </summary>
        private System.Reflection.PropertyInfo[] _PropertyInfos = null;

        /// <summary>
        /// Allocates every reference-typed member that is a date, an event record, a preamble or a
        /// failure array, so these are never null on a new instance. Enum, numeric and boolean
        /// properties keep their defaults of zero or false.
        /// </summary>
        public RelayStatus()
        {
            preamble = new BlockPreamble();
            failures = new bool[FAILED_NUMBER_RELAY_ORDINALS_1];
            currentDateTime = new DateTime250();
            lockoutForEventLogFullDate = new DateTime250();
            lastEventFromHandset = new Event();
            newEventForHandset = new Event();
            ackEventForHandset = new Event();
            newEventForCamera = new Event();
            ackEventForCamera = new Event();
            failures2 = new bool[FAILED_NUMBER_RELAY_ORDINALS_2];
        }
    }
    #endregion
    }
}
