/*
 * Defines the status records reported by the interlock's camera unit and controller, and decodes a
 * received controller status packet into typed fields. ParseBlock reads the packet's block with
 * one shared byte cursor, taking each field in a fixed order into arrays and sub-objects that the
 * default constructor must allocate first. The array lengths set there are part of the layout the
 * parser expects. The copy constructor duplicates a parsed record field by field, and
 * GetFailureList and the GetCell accessors turn raw arrays into failure ordinals and text. Both
 * ToString overrides list every public property by reflection and cache the property list after
 * the first call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace L250_DLL
{
    /// <summary>
    /// This class stores the Protocol definitions from the CTD
    /// and includes functions for Parsing, Serializing and Comparing these complex objects
    /// </summary>
    public partial class Protocol
    {

        /// <summary>
        /// This is the PAM Status.
        /// </summary>
        /// 
        public partial class CameraStatus
        {
            /// <summary>
            /// Values are numbered by position from 0, so FAILED_NUMBER_CAMERA_ORDINALS gets 14,
            /// the count of names before it; inserting a name anywhere above it renumbers every
            /// later entry and raises that count.
            /// </summary>
            public enum CameraFailures
            {
                I2C,
                DEBUG_PORT,
                PROTOCOL_PORT,
                CELL_GPS_PORT,
                FACTORY_BLOCK,
                SD_FAILURE,
                SENSOR,
                CELL_COVERAGE,
                GPS_BATTERY,
                SD_NINETY_PCT_FULL,
                SD_FULL,
                STATUS_BLOCK,
                EXT_SRAM,
                OPTIONS_BLOCK,
                FAILED_NUMBER_CAMERA_ORDINALS,
            }

            /// <summary>
            /// Codes are explicit and not contiguous: 0x00 to 0x16 are named, then DIAGNOSTIC_TEST
            /// jumps to 0xFA, so a cast from any byte in 0x17 to 0xF9 yields an unnamed value that
            /// prints as a plain number.
            /// </summary>
            public enum InterlockState
            {
                OFF                                = 0x00,
                INIT_STANDBY                       = 0x01,
                RUN_WAIT_FOR_ENGINE                = 0x02,
                RUN_ENGINE_RUNNING                 = 0x03,
                RUN_RETESTING                      = 0x04,
                RUN_RETEST_FAILED                  = 0x05,
                RUN_RETEST_REFUSED                 = 0x06,
                RUN_STALL_PROTECT                  = 0x07,
                RUN_UNAUTHORIZED_STARTUP           = 0x08,
                RUN_STARTUP_VIOLATION              = 0x09,
                RUN_RETEST_STALL_PROTECT           = 0x0A,
                RUN_RETEST_STALL_PROTECT_TONE_SANCTION = 0x0B,
                RUN_RETEST_STALL_PROTECT_HORN_SANCTION = 0x0C,
                RUN_RETEST_TONE_SANCTION                = 0x0D,
                RUN_RETEST_HORN_SANCTION                = 0x0E,
                STARTUP_TONE_SANCTION                   = 0x0F,
                STARTUP_HORN_SANCTION                   = 0x10,
                RUN_ARRIVAL_TEST                        = 0x11,
                RUN_ARRIVAL_TONE_SANCTION               = 0x12,
                RUN_ARRIVAL_HORN_SANCTION               = 0x13,
                RUN_ARRIVAL_REFUSED                     = 0x14,
                RUN_ENGINE_RUNNING_VIOLATED             = 0x15,
                RUN_WAIT_FOR_PICTURE                    = 0x16,
                DIAGNOSTIC_TEST                         = 0xFA,
            }

            /// <summary>
            /// Four brightness levels, 0 to 3, unlike the two-state LedState nested in
            /// PamV3ControllerStatus; the controller parser casts to its own LedState, not this
            /// one.
            /// </summary>
            public enum LedState
            {
                OFF = 0,
                LOW,
                MEDIUM,
                HIGH,
            }

           
            /// <summary>
            /// eCellMode - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 02
            /// csp_for_retrieve	        = m1, n0, s02
            /// default_value		        = 0 (COMMAND)
            /// Describes the cell modem's status
            /// </summary>
            public enum eCellMode
            {
                /// <summary>
                /// Only 0 and 1 are named; any other received byte casts to an unnamed value.
                /// </summary>
                COMMAND = 0,
                DATA,
            }

            /// <summary>
            /// eCellState - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 12
            /// csp_for_retrieve	        = m1, n0, s03
            /// default_value		        = 0 (OFF)
            /// Describes the cell's initialization state
            /// </summary>
            public enum eCellState
            {
                /// <summary>
                /// Numbered by position, OFF = 0 through FAILED = 10, so reordering or inserting a
                /// name changes which received byte maps to which state.
                /// </summary>
                OFF = 0,
                POWER_UP,
                INIT,
                ENABLE_GPS,
                WAIT_FOR_GPS,
                NETWORK_REG,
                CONNECT,
                CONNECTED,
                GPS_ONLY_MODE,
                COMPLETE,
                FAILED,
            }

            /// <summary>
            /// eCellStatus - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 8
            /// csp_for_retrieve	        = m1, n0, s04
            /// default_value		        = 0 (OFF)
            /// Describes the cell modem's status
            /// </summary>
            public enum eCellStatus
            {
                /// <summary>
                /// Positional values 0 to 7, with CONNECTED = 7.
                /// </summary>
                OFF = 0,
                ON,
                UNINITIALIZED,
                INITIALIZED,
                RESPONDING,
                NOT_RESPONDING,
                REGISTERED,
                CONNECTED,
            }
          
            /// <summary>
            ///  eClientState - UINT Enumeration
            ///  type_range			        = 0 to 255
            ///  type_validation	        = Modulo 17
            ///  csp_for_retrieve	        = m1, n0, s05
            ///  default_value		        = 0 (POWER_OFF)
            ///  status of the core client execution state machine
            /// </summary>
            public enum eClientState
            {
                /// <summary>
                /// Positional values from POWER_OFF = 0 to WAIT = 22; FAILED is 18, so appending
                /// new states after WAIT keeps existing codes stable while inserting earlier shifts
                /// them.
                /// </summary>
                POWER_OFF = 0,
                OFF,
                CELL_INITIALIZE,
                GET_MEID,
                NETWORK_REGISTRATION,
                ENABLE_GPS,
                GET_SIGNAL_STRENGTH,
                GET_LOCATION,
                CONNECT,
                SEND_STATUS,
                WAIT_FOR_STATUS_ACK,
                SEND_UNSENT_ITEMS,
                SEND_EVENT,
                WAIT_FOR_EVENT_ACK,
                SEND_IMAGE,
                SEND_IMAGE_DATA,
                WAIT_FOR_IMAGE_DATA_ACK,
                ENTER_COMMAND_MODE_WAIT,
                FAILED,
                PREPARE_TO_POWER_DOWN,
                WAIT_FOR_FIX,
                WAIT_FOR_CELLULAR,
                WAIT,
            }

            /// <summary>
            ///  eClientStatus - UINT Enumeration
            ///  type_range			        = 0 to 255
            ///  type_validation	        = Modulo 3
            ///  csp_for_retrieve	        = m1, n0, s06
            ///  default_value		        = 0 (UNINITIALIZED)
            ///  status of the core client execution state machine
            /// </summary>
            public enum eClientStatus
            {
                /// <summary>
                /// Only two names, 0 and 1; a received 2 keeps its number when cast.
                /// </summary>
                UNINITIALIZED = 0,
                CONNECTED,
            }

            /// <summary>
            /// eClstStatus - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 5
            /// csp_for_retrieve	        = m1, n0, s07
            /// default_value		        = 0 (NOP)
            /// </summary>
            public enum eClstStatus
            {
                /// <summary>
                /// Positional values 0 to 3.
                /// </summary>
                NOP = 0,
                RUNNING,
                PASSED,
                FAILED,
            }

            /// <summary>
            /// eGpsAssist - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 03
            /// csp_for_retrieve	        = m1, n0, s08
            /// default_value		        = 0 (OFF)
            /// </summary>
          
            public enum eGpsAssist
            {
                /// <summary>
                /// OFF = 0 and ON = 1 only.
                /// </summary>
                OFF = 0,
                ON,
            }

            public enum eGpsState
            {
                /// <summary>
                /// FAILED is 4 and COMPLETE is 5, so the order of these names is not a progression
                /// that allows comparisons such as "greater than RUNNING means success".
                /// </summary>
                OFF = 0,
                POWER_UP,
                INIT,
                RUNNING,
                FAILED,
                COMPLETE,
            }

            /// <summary>
            /// eHwIdentifier - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 4, Modulo 128
            /// csp_for_retrieve	        = m0, n1, s01
            /// default_value		        = 0 (HW_ID_STD_CAM_REV_A)
            /// </summary>
            public enum eHwIdentifier
            {
                /// <summary>
                /// Revisions A to D take 0 to 3; 4 to 126 have no name.
                /// </summary>
                HW_ID_STD_CAM_REV_A = 0,
                HW_ID_STD_CAM_REV_B,
                HW_ID_STD_CAM_REV_C,
                HW_ID_STD_CAM_REV_D,
                /*						The following value will be used in the minicam 
                                        so that L250-CTDs can tell the difference for 
                                        normal base station types.*/
                HW_ID_MINIMUM_MINI_CAM_ID = 127,
                /// <summary>
                /// Shares 127 with HW_ID_MINIMUM_MINI_CAM_ID, so Enum.ToString on 127 may return
                /// either name; compare numeric values rather than printed names.
                /// </summary>
                HW_ID_MINI_CAM_REV_A = 127,
            }

            /// <summary>
            /// eIrLedState - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 02
            /// csp_for_retrieve	        = m1, n0, s09
            /// default_value		        = 0 (OFF)
            /// </summary>
            public enum eIrLedState
            {
                /// <summary>
                /// OFF = 0 and ON = 1 only.
                /// </summary>
                OFF = 0,
                ON,
            }

            /// <summary>
            /// Builds a text dump by reflection: one "Name: value" line per public property,
            /// followed for collections by one indexed line per element, and a dashed separator at
            /// the end.
            /// </summary>
            public override string ToString()
            {
                // The property list is fetched once per instance and reused, since reflection
                // lookup is the costly part of repeated dumps.
                if (this._PropertyInfos == null)
                    this._PropertyInfos = this.GetType().GetProperties();
                var sb = new StringBuilder();
                foreach (var info in this._PropertyInfos)
                {
                    // A null property prints as "(null)" instead of throwing on ToString.
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // Strings are IEnumerable of chars, so they are excluded to avoid listing them
                    // one character per line; arrays such as byte[] print their type name first
                    // and then each element.
                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        var list = value as System.Collections.IEnumerable;
                        int i = 0;
                        foreach (var item in list)
                        {
                            // Numbering starts at 0 for each collection, e.g. a four-byte array
                            // gives lines "0:" to "3:".
                            sb.AppendLine(i++ + ": " + item.ToString());
                        }
                    }
                }
                // The separator marks the end of one record when several dumps are written one
                // after another.
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// This is the PAM Controller Status.
        /// </summary>
        /// 
        public partial class PamV3ControllerStatus 
        {
            /// <summary>
            /// This is the mmu status block.  It contains over all the status for the MMU.
            /// </summary>
            public BlockPreamble preamble { get; set; }
            /// <summary>
            /// First of thirteen uint values that ParseBlock reads back to back, straight after the
            /// preamble, in the order they are declared here.
            /// </summary>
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
            /// <summary>
            /// One flag per MmuFailures ordinal, indexed by that ordinal; the default constructor
            /// sizes it to 25 and ParseBlock reads one bool per element.
            /// </summary>
            public bool[] failures { get; set; }
            /// <summary>
            /// Read from its own byte after the failures array; nothing here derives it from the
            /// array's contents.
            /// </summary>
            public bool failurePresent { get; set; }
            public uint bootVersion { get; set; }
            /// <summary>
            /// Cast from one received byte without a range check.
            /// </summary>
            public eHwIdentifier hwIdentifier { get; set; }
            public uint baseAddress { get; set; }
            public eClstStatus clstStatus { get; set; }
            public bool handsetConnected { get; set; }
            public bool requestHandsetOptions { get; set; }
            public uint handsetSerialNumber { get; set; }
            /// <summary>
            /// These DateTime250 objects are filled in place by ParseBlock, so they must already be
            /// allocated, which the default constructor does.
            /// </summary>
            public DateTime250 currentDateTime { get; set; }
            public DateTime250 localTime { get; set; }
            public DateTime250 nextTestStartTime { get; set; }
            public DateTime250 nextTestEndTime { get; set; }
            public DateTime250 lastTestFinishTime { get; set; }
            public bool dstActive { get; set; }
            public byte nextTestHour { get; set; }
            public byte nextTestMin { get; set; }
            public byte nextTestEndHour { get; set; }
            public byte nextTestEndMin { get; set; }
            /// <summary>
            /// Example: 0x41 sets bits 0 and 6, meaning Sunday and Saturday; 0x7F selects all seven
            /// days.
            /// </summary>
            public byte nextTestDayOfWeek { get; set; }   // This is a binary mask - bit 0 is Sun, bit 1 Mon, etc
            public eClientState clientState { get; set; }
            public eClientStatus clientStatus { get; set; }
            /// <summary>
            /// Four bytes in received order, allocated by the default constructor.
            /// </summary>
            public byte[] ipAddress { get; set; }
            public eCellState cellState { get; set; }
            public eCellStatus cellStatus { get; set; }
            public eCellMode cellMode { get; set; }
            public eGpsState gpsState { get; set; }
            public eGpsAssist gpsAssist { get; set; }
            public GpsData gpsData { get; set; }
            /// <summary>
            /// Raw byte as received; no scaling is applied here.
            /// </summary>
            public byte cellSignal { get; set; }
            public ushort wdmsFailCount { get; set; }
            public ushort lowCellSignalCount { get; set; }
            /// <summary>
            /// Private, so Type.GetProperties() leaves these out of ToString; GetCellICCID and
            /// GetCellIMEI give them as text instead.
            /// </summary>
            private byte[] cellICCID { get; set; }
            private byte[] cellIMEI { get; set; }
            /// <summary>
            /// This LedState resolves to the two-state enum nested in this class, not the
            /// four-level camera one.
            /// </summary>
            public LedState greenLedState { get; set; }
            public LedState redLedState { get; set; }
            public LedState blueLedState { get; set; }
            public eIrLedState irLedState { get; set; }
            public bool audioPlaying { get; set; }
            public bool buttonPressed { get; set; }
            public bool cameraReady { get; set; }
            public bool savingImage { get; set; }
            /// <summary>
            /// Event objects are parsed in place and so must be allocated before ParseBlock runs.
            /// </summary>
            public Event lastEventSaved { get; set; }
            public uint nextUnsentImageToHandset { get; set; }
            public uint currentReferenceNumber { get; set; }
            public Event newEventForHandset { get; set; }
            public Event ackEventForHandset { get; set; }
            public uint numEvents { get; set; }
            public uint numImages { get; set; }
            public eProgramTestState programTestState { get; set; }
            public eRandomTestState randomTestState { get; set; }
            /// <summary>
            /// Both test results are cast from single bytes into BracTestStatus.
            /// </summary>
            public BracTestStatus programTestStatus { get; set; }
            public BracTestStatus randomTestStatus { get; set; }

            /// <summary>
            /// Nine float readings parsed consecutively in the order declared here, from
            /// rtcBatteryVoltage to busCurrent.
            /// </summary>
            public float rtcBatteryVoltage { get; set; }
            public float cpuTemperature { get; set; }
            public float chargerTemperature { get; set; }
            public float battTempPercentRegN { get; set; }
            public float batteryVoltage { get; set; }
            public float busVoltage { get; set; }
            public float systemVoltage { get; set; }
            public float chargingCurrent { get; set; }
            public float busCurrent { get; set; }

            /// <summary>
            /// Cast from one byte, read right after busCurrent.
            /// </summary>
            public eChargeStatus chargeStatus { get; set; }

            /// <summary>
            /// Six power-rail flags, one byte each, read in this order.
            /// </summary>
            public bool sdPower { get; set; }
            public bool samplerPower { get; set; }
            public bool cameraPower { get; set; }
            public bool power10v { get; set; }
            public bool power3v8 { get; set; }
            public bool cellPowerStat { get; set; }

            public bool powerControlDisabled { get; set; }
            public bool wdmsDisabled { get; set; }
            public bool busTrafficDisabled { get; set; }

            /// <summary>
            /// Cast from one byte into CellCertMode.
            /// </summary>
            public CellCertMode cellCertMode { get; set; }
            public bool handsetPowerFault { get; set; }
            public bool cameraPowerFault { get; set; }

            public bool cellSwReady { get; set; }

            /// <summary>
            /// Private like the ICCID and IMEI arrays, so it appears only through GetCellFWVersion.
            /// </summary>
            private byte[] cellFwVersion { get; set; }

            /// <summary>
            /// Two-byte value read after the firmware version bytes.
            /// </summary>
            public ushort initialFailureCode { get; set; }

            /// <summary>
            /// Kept as a raw byte instead of ChargerType; cast it for a name, e.g. 3 gives
            /// CHARGER_ADAPTER_3A.
            /// </summary>
            public byte chargerType { get; set; }

            /// <summary>
            /// Final field of the block layout.
            /// </summary>
            public ushort inputCurrentLimit { get; set; }


            /// <summary>
            /// Positional values 0 to 3; UNDEFINED = 0 is also the value a new instance holds
            /// before parsing.
            /// </summary>
            public enum BracTestStatus
            {
                UNDEFINED = 0,
                FAILED,
                PASSED,
                REFUSED
            }

            /// <summary>
            /// Positional values 0 to 3.
            /// </summary>
            public enum CellCertMode
            {
                CERT_MODE_OFF = 0,
                CERT_MODE_IDLE,
                CERT_MODE_STANDBY,
                CERT_MODE_ACTIVE
            }

            /// <summary>
            /// Positional values from CHARGER_NO_INPUT = 0 to CHARGER_OTG = 7; nothing in this
            /// class casts to it.
            /// </summary>
            public enum ChargerType
            {
                CHARGER_NO_INPUT = 0,
                CHARGER_USB_SDP,
                CHARGER_USB_CDP,
                CHARGER_ADAPTER_3A,
                CHARGER_POORSRC,
                CHARGER_UNKNOWN_500,
                CHARGER_NONSTD_1_2_4A,
                CHARGER_OTG
            }
            
            /// <summary>
            /// A separate type from CameraStatus.InterlockState with the same codes; converting
            /// between them needs an explicit cast through the numeric value.
            /// </summary>
            public enum InterlockState
            {
                OFF                                = 0x00,
                INIT_STANDBY                       = 0x01,
                RUN_WAIT_FOR_ENGINE                = 0x02,
                RUN_ENGINE_RUNNING                 = 0x03,
                RUN_RETESTING                      = 0x04,
                RUN_RETEST_FAILED                  = 0x05,
                RUN_RETEST_REFUSED                 = 0x06,
                RUN_STALL_PROTECT                  = 0x07,
                RUN_UNAUTHORIZED_STARTUP           = 0x08,
                RUN_STARTUP_VIOLATION              = 0x09,
                RUN_RETEST_STALL_PROTECT           = 0x0A,
                RUN_RETEST_STALL_PROTECT_TONE_SANCTION = 0x0B,
                RUN_RETEST_STALL_PROTECT_HORN_SANCTION = 0x0C,
                RUN_RETEST_TONE_SANCTION                = 0x0D,
                RUN_RETEST_HORN_SANCTION                = 0x0E,
                STARTUP_TONE_SANCTION                   = 0x0F,
                STARTUP_HORN_SANCTION                   = 0x10,
                RUN_ARRIVAL_TEST                        = 0x11,
                RUN_ARRIVAL_TONE_SANCTION               = 0x12,
                RUN_ARRIVAL_HORN_SANCTION               = 0x13,
                RUN_ARRIVAL_REFUSED                     = 0x14,
                RUN_ENGINE_RUNNING_VIOLATED             = 0x15,
                RUN_WAIT_FOR_PICTURE                    = 0x16,
                DIAGNOSTIC_TEST                         = 0xFA,
            }

            /// <summary>
            /// Two states only, so a received byte of 2 or 3 becomes an unnamed LedState when
            /// ParseBlock casts it.
            /// </summary>
            public enum LedState
            {
                OFF = 0,
                ON,
            }

            /// <summary>
            /// MMU_FAILURES - eMmuFailures Failure codes (Failure codes are ALWAYS in ascending ORDER with no GAPS(L250-CTD SPEC 3.0.1, Section 10)
            /// </summary>
            public enum MmuFailures
            {
                /* 00 */  I2C,
                /* 01 */  RTC,
                /* 02 */  RTC_BATT,            
                /* 03 */  CHARGER,
                /* 04 */  FACTORY_BLOCK,
                /* 05 */  SD_FAILURE,
                /* 06 */  IMAGER,
                /* 07 */  HS_POWER,
                /* 08 */  MAX_CONNECTION_FAILS,
                /* 09 */  SD_NINETY_PCT_FULL,
                /* 10 */  SD_FULL,
                /* 11 */  STATUS_BLOCK,
                /* 12 */  UNUSED2,
                /* 13 */  OPTIONS_BLOCK,
                /* 14 */  CELL_COM,
                /* 15 */  HSE,
                /* 16 */  LSE,
                /* 17 */  DATES_BLOCK, 
                /// <summary>
                /// Sets both the failures array length and the GetFailureList loop bound to 25,
                /// while names exist only for ordinals 0 to 17; flags 18 to 24 are still read and
                /// reported, as unnamed values.
                /// </summary>
                FAILED_NUMBER_MMU_ORDINALS = 25,
            }

            /// <summary>
            /// eCellMode - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 02
            /// csp_for_retrieve	        = m1, n0, s02
            /// default_value		        = 0 (COMMAND)
            /// Describes the cell modem's status
            /// </summary>
            public enum eCellMode
            {
                /// <summary>
                /// Same values as CameraStatus.eCellMode but a distinct type.
                /// </summary>
                COMMAND = 0,
                DATA,
            }


            /// <summary>
            /// eCellState - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 12
            /// csp_for_retrieve	        = m1, n0, s03
            /// default_value		        = 0 (OFF)
            /// Describes the cell's initialization state
            /// </summary>
            public enum eCellState
            {
                /// <summary>
                /// Positional values OFF = 0 through FAILED = 10.
                /// </summary>
                OFF = 0,
                POWER_UP,
                INIT,
                ENABLE_GPS,
                WAIT_FOR_GPS,
                NETWORK_REG,
                CONNECT,
                CONNECTED,
                GPS_ONLY_MODE,
                COMPLETE,
                FAILED,
            }

            /// <summary>
            /// eCellStatus - UINT Enumeration
            /// type_range			        = 0 to 255
            /// type_validation	            = Modulo 8
            /// csp_for_retrieve	        = m1, n0, s04
            /// default_value		        = 0 (OFF)
            /// Describes the cell modem's status
            /// </summary>
            public enum eCellStatus
            {
                /// <summary>
                /// Positional values OFF = 0 through CONNECTED = 7.
                /// </summary>
                OFF = 0,
                ON,
                UNINITIALIZED,
                INITIALIZED,
                RESPONDING,
                NOT_RESPONDING,
                REGISTERED,
                CONNECTED,
            }

           
            /// <summary>
            /// Constructor
            /// </summary>
            public PamV3ControllerStatus()
            {
                // Allocates every array and sub-object ParseBlock writes into; ParseBlock reads as
                // many bytes as each array holds, so these lengths (25 failure flags, 4 address
                // bytes, 22 ICCID, 16 IMEI, 16 firmware bytes) set the block layout.
                preamble = new BlockPreamble();
                // 25 entries, taken from the enum's count constant.
                failures = new bool[(int)MmuFailures.FAILED_NUMBER_MMU_ORDINALS];
                ipAddress = new byte[4];
                // 22 and 16 bytes for ICCID and IMEI, consumed in that order during parsing.
                cellICCID = new byte[22];
                cellIMEI = new byte[16];
                lastEventSaved = new Event();
                currentDateTime = new DateTime250();
                newEventForHandset = new Event();
                ackEventForHandset = new Event();
                gpsData = new GpsData();
                localTime = new DateTime250();
                nextTestStartTime = new DateTime250();
                nextTestEndTime = new DateTime250();
                lastTestFinishTime = new DateTime250();
                // Sixteen bytes read last among the arrays, just before initialFailureCode.
                cellFwVersion = new byte[16];
            }

            /// <summary>
            /// This is the copy constructor
            /// </summary>
            /// <param name="stat"></param>
            public PamV3ControllerStatus(PamV3ControllerStatus stat)
            {
                // Assigns each property from the source; failures, ipAddress, the cell byte
                // arrays, the dates, events and GPS fix are duplicated, so the new instance does not
                // share them with stat.
                preamble                    = stat.preamble;
                statsAddrMatch              = stat.statsAddrMatch;
                statsErrorMagicNumber       = stat.statsErrorMagicNumber;
                statsErrorPacketType        = stat.statsErrorPacketType;
                statsMainCycleCount         = stat.statsMainCycleCount;
                statsTxPackets              = stat.statsTxPackets;
                statsErrorStx               = stat.statsErrorStx;
                statsErrorBlockLength       = stat.statsErrorBlockLength;
                statsErrorEtx               = stat.statsErrorEtx;
                statsErrorCrc               = stat.statsErrorCrc;
                statsNumPacketsOk           = stat.statsNumPacketsOk;
                statsErrorSrcDeviceType     = stat.statsErrorSrcDeviceType;
                statsErrorDestDeviceType    = stat.statsErrorDestDeviceType;
                statsSizeofLastTxPacket     = stat.statsSizeofLastTxPacket;
                failures                    = (bool[])stat.failures.Clone();
                failurePresent              = stat.failurePresent;
                bootVersion                 = stat.bootVersion;
                hwIdentifier                = stat.hwIdentifier;
                baseAddress                 = stat.baseAddress; 
                clstStatus                  = stat.clstStatus;
                handsetConnected            = stat.handsetConnected;
                requestHandsetOptions       = stat.requestHandsetOptions;
                handsetSerialNumber         = stat.handsetSerialNumber;
                currentDateTime             = new DateTime250(stat.currentDateTime);
                localTime                   = new DateTime250(stat.localTime);
                nextTestStartTime           = new DateTime250(stat.nextTestStartTime);
                nextTestEndTime             = new DateTime250(stat.nextTestEndTime);
                lastTestFinishTime          = new DateTime250(stat.lastTestFinishTime);
                dstActive                   = stat.dstActive;
                nextTestHour                = stat.nextTestHour;
                nextTestMin                 = stat.nextTestMin;
                nextTestEndHour             = stat.nextTestEndHour;
                nextTestEndMin              = stat.nextTestEndMin;
                nextTestDayOfWeek           = stat.nextTestDayOfWeek;
                clientState                 = stat.clientState;
                clientStatus                = stat.clientStatus;
                ipAddress                   = (byte[])stat.ipAddress.Clone();
                cellState                   = stat.cellState;
                cellStatus                  = stat.cellStatus;
                cellMode                    = stat.cellMode;
                gpsState                    = stat.gpsState;
                gpsAssist                   = stat.gpsAssist;
                gpsData                     = new GpsData(stat.gpsData);
                cellSignal                  = stat.cellSignal;
                wdmsFailCount               = stat.wdmsFailCount;
                lowCellSignalCount          = stat.lowCellSignalCount;
                // Private members of another instance of the same class are accessible here, which
                // is how the hidden cell arrays are carried over.
                cellICCID                   = (byte[])stat.cellICCID.Clone();
                cellIMEI                    = (byte[])stat.cellIMEI.Clone();
                greenLedState               = stat.greenLedState;
                redLedState                 = stat.redLedState;
                blueLedState                = stat.blueLedState;
                irLedState                  = stat.irLedState;
                audioPlaying                = stat.audioPlaying;
                buttonPressed               = stat.buttonPressed;
                cameraReady                 = stat.cameraReady;
                savingImage                 = stat.savingImage;
                lastEventSaved              = new Event(stat.lastEventSaved);
                nextUnsentImageToHandset    = stat.nextUnsentImageToHandset;
                currentReferenceNumber      = stat.currentReferenceNumber;
                newEventForHandset          = new Event(stat.newEventForHandset);
                ackEventForHandset          = new Event(stat.ackEventForHandset);
                numEvents                   = stat.numEvents;
                numImages                   = stat.numImages;
                programTestState            = stat.programTestState;
                randomTestState             = stat.randomTestState;         
                programTestStatus           = stat.programTestStatus;
                randomTestStatus            = stat.randomTestStatus;
                /*		HANDSET Power Data				*/	
                rtcBatteryVoltage           = stat.rtcBatteryVoltage;
                cpuTemperature              = stat.cpuTemperature;
                chargerTemperature          = stat.chargerTemperature;
                battTempPercentRegN         = stat.battTempPercentRegN;
                batteryVoltage              = stat.batteryVoltage;
                busVoltage                  = stat.busVoltage;
                systemVoltage               = stat.systemVoltage;
                chargingCurrent             = stat.chargingCurrent;
                busCurrent                  = stat.busCurrent;
                chargeStatus                = stat.chargeStatus;
                /*		Power Control Subsystem Status	*/	
                sdPower                     = stat.sdPower;
                samplerPower                = stat.samplerPower;
                cameraPower                 = stat.cameraPower;
                power10v                    = stat.power10v;
                power3v8                    = stat.power3v8;
                cellPowerStat              = stat.cellPowerStat;

                powerControlDisabled        = stat.powerControlDisabled;
                wdmsDisabled                = stat.wdmsDisabled;
                busTrafficDisabled          = stat.busTrafficDisabled;

                cellCertMode                = stat.cellCertMode;
                handsetPowerFault           = stat.handsetPowerFault;
                cameraPowerFault            = stat.cameraPowerFault;

                cellSwReady                 = stat.cellSwReady;

                cellFwVersion               = (byte[])stat.cellFwVersion.Clone();

                initialFailureCode          = stat.initialFailureCode;


                // Last two fields, matching the end of the block layout.
                chargerType                 = stat.chargerType;
                inputCurrentLimit           = stat.inputCurrentLimit;
            }

            /// <summary>
            /// Parses the MMU Status block from the 
            /// block of the packet pkt
            /// </summary>
            /// <param name="pkt">packet whose block is parsed from its start</param>
            public virtual void ParseBlock(ref GenericPkt pkt)
            {
                // Cursor into pkt.block starting at its first byte; each Parse helper reads at i
                // and advances it by the size of what it read, so the statement order below must
                // match the received layout exactly.
                int i = 0;
                // The preamble occupies the start of the block, so all later fields are read from
                // where its parsing leaves the cursor.
                this.preamble.Parse(ref pkt.block, ref i);
                this.statsAddrMatch = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorMagicNumber = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorPacketType = ParseUInt32(ref pkt.block, ref i);
                this.statsMainCycleCount = ParseUInt32(ref pkt.block, ref i);
                this.statsTxPackets = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorStx = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorBlockLength = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorEtx = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorCrc = ParseUInt32(ref pkt.block, ref i);
                this.statsNumPacketsOk = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorSrcDeviceType = ParseUInt32(ref pkt.block, ref i);
                this.statsErrorDestDeviceType = ParseUInt32(ref pkt.block, ref i);
                this.statsSizeofLastTxPacket = ParseUInt32(ref pkt.block, ref i);
                // Reads one bool per failures element, 25 with the default constructor, so the
                // array length sets how many bytes this step consumes.
                for (int j = 0; j < this.failures.Length; ++j)
                    this.failures[j] = ParseBool(ref pkt.block, ref i);
                this.failurePresent = ParseBool(ref pkt.block, ref i);
                this.bootVersion = ParseUInt32(ref pkt.block, ref i);
                // Enum fields are read as single bytes and cast without validation; an unknown
                // code stays in the field as a number.
                this.hwIdentifier = (eHwIdentifier)ParseByte(ref pkt.block, ref i);
                this.baseAddress = ParseUInt32(ref pkt.block, ref i);
                this.clstStatus = (eClstStatus)ParseByte(ref pkt.block, ref i);
                this.handsetConnected = ParseBool(ref pkt.block, ref i);
                // The serial number comes before requestHandsetOptions in the block, the reverse
                // of their declaration order; only the order of these calls matters.
                this.handsetSerialNumber = ParseUInt32(ref pkt.block, ref i);
                this.requestHandsetOptions = ParseBool(ref pkt.block, ref i);
                // Five DateTime250 values are parsed in place, each advancing the shared cursor.
                this.currentDateTime.Parse(ref pkt.block, ref i);
                this.localTime.Parse(ref pkt.block, ref i);
                this.nextTestStartTime.Parse(ref pkt.block, ref i);
                this.nextTestEndTime.Parse(ref pkt.block, ref i);
                this.lastTestFinishTime.Parse(ref pkt.block, ref i);
                this.dstActive = ParseBool(ref pkt.block, ref i);
                this.nextTestHour = ParseByte(ref pkt.block, ref i);
                this.nextTestMin = ParseByte(ref pkt.block, ref i);
                this.nextTestEndHour = ParseByte(ref pkt.block, ref i);
                this.nextTestEndMin = ParseByte(ref pkt.block, ref i);
                // The day-of-week bit mask is one byte.
                this.nextTestDayOfWeek = ParseByte(ref pkt.block, ref i);
                this.clientState = (eClientState)ParseByte(ref pkt.block, ref i);
                this.clientStatus = (eClientStatus)ParseByte(ref pkt.block, ref i);
                // Four address bytes, one per element.
                for (int j = 0; j < this.ipAddress.Length; ++j)
                    this.ipAddress[j] = ParseByte(ref pkt.block, ref i);
                this.cellState = (eCellState)ParseByte(ref pkt.block, ref i);
                this.cellStatus = (eCellStatus)ParseByte(ref pkt.block, ref i);
                this.cellMode = (eCellMode)ParseByte(ref pkt.block, ref i);
                this.gpsState = (eGpsState)ParseByte(ref pkt.block, ref i);
                this.gpsAssist = (eGpsAssist)ParseByte(ref pkt.block, ref i);
                // GPS data is parsed by its own object at the current cursor.
                this.gpsData.Parse(ref pkt.block, ref i);
                this.cellSignal = ParseByte(ref pkt.block, ref i);
                this.wdmsFailCount = ParseUInt16(ref pkt.block, ref i);
                this.lowCellSignalCount = ParseUInt16(ref pkt.block, ref i);
                // 22 ICCID bytes then 16 IMEI bytes, raw and undecoded.
                for (int j = 0; j < this.cellICCID.Length; ++j)
                    this.cellICCID[j] = ParseByte(ref pkt.block, ref i);
                for (int j = 0; j < this.cellIMEI.Length; ++j)
                    this.cellIMEI[j] = ParseByte(ref pkt.block, ref i);
                // Casts to this class's two-state LedState.
                this.greenLedState = (LedState)ParseByte(ref pkt.block, ref i);
                this.redLedState = (LedState)ParseByte(ref pkt.block, ref i);
                this.blueLedState = (LedState)ParseByte(ref pkt.block, ref i);
                this.irLedState = (eIrLedState)ParseByte(ref pkt.block, ref i);
                this.audioPlaying = ParseBool(ref pkt.block, ref i);
                this.buttonPressed = ParseBool(ref pkt.block, ref i);
                this.cameraReady = ParseBool(ref pkt.block, ref i);
                this.savingImage = ParseBool(ref pkt.block, ref i);
                // Event records are parsed in place, with two uint values read between the first
                // and second.
                this.lastEventSaved.Parse(ref pkt.block, ref i);
                this.nextUnsentImageToHandset = ParseUInt32(ref pkt.block, ref i);
                this.currentReferenceNumber = ParseUInt32(ref pkt.block, ref i);
                this.newEventForHandset.Parse(ref pkt.block, ref i);
                this.ackEventForHandset.Parse(ref pkt.block, ref i);
                this.numEvents = ParseUInt32(ref pkt.block, ref i);
                this.numImages = ParseUInt32(ref pkt.block, ref i);
                this.programTestState = (eProgramTestState)ParseByte(ref pkt.block, ref i);
                this.randomTestState = (eRandomTestState)ParseByte(ref pkt.block, ref i);
                this.programTestStatus = (BracTestStatus)ParseByte(ref pkt.block, ref i);
                this.randomTestStatus = (BracTestStatus)ParseByte(ref pkt.block, ref i);
                // Nine floats in a row; moving any one of these calls changes which reading lands
                // in which property.
                this.rtcBatteryVoltage = ParseFloat(ref pkt.block, ref i);
                this.cpuTemperature = ParseFloat(ref pkt.block, ref i);
                this.chargerTemperature = ParseFloat(ref pkt.block, ref i);
                this.battTempPercentRegN = ParseFloat(ref pkt.block, ref i);
                this.batteryVoltage = ParseFloat(ref pkt.block, ref i);
                this.busVoltage = ParseFloat(ref pkt.block, ref i);
                this.systemVoltage = ParseFloat(ref pkt.block, ref i);
                this.chargingCurrent = ParseFloat(ref pkt.block, ref i);
                this.busCurrent = ParseFloat(ref pkt.block, ref i);
                // After the floats: one charge status byte, then a run of one-byte flags.
                this.chargeStatus = (eChargeStatus)ParseByte(ref pkt.block, ref i);
                this.sdPower = ParseBool(ref pkt.block, ref i);
                this.samplerPower = ParseBool(ref pkt.block, ref i);
                this.cameraPower = ParseBool(ref pkt.block, ref i);
                this.power10v = ParseBool(ref pkt.block, ref i);
                this.power3v8 = ParseBool(ref pkt.block, ref i);
                this.cellPowerStat = ParseBool(ref pkt.block, ref i);
                this.powerControlDisabled = ParseBool(ref pkt.block, ref i); 
                this.wdmsDisabled = ParseBool(ref pkt.block, ref i);
                this.busTrafficDisabled = ParseBool(ref pkt.block, ref i);
                // Certification mode is a single byte between the disable flags and the power
                // fault flags.
                this.cellCertMode = (CellCertMode)ParseByte(ref pkt.block, ref i);
                this.handsetPowerFault = ParseBool(ref pkt.block, ref i);
                this.cameraPowerFault = ParseBool(ref pkt.block, ref i);
                this.cellSwReady = ParseBool(ref pkt.block, ref i);
                // Sixteen firmware bytes, following the cellSwReady flag.
                for (int j = 0; j < this.cellFwVersion.Length; ++j)
                    this.cellFwVersion[j] = ParseByte(ref pkt.block, ref i);
                this.initialFailureCode = ParseUInt16(ref pkt.block, ref i);
                this.chargerType = ParseByte(ref pkt.block, ref i);
                // Last read; any bytes after this point in the block are not examined.
                this.inputCurrentLimit = ParseUInt16(ref pkt.block, ref i);
            }

            /// <summary>
            /// Maps each set flag to its MmuFailures ordinal in ascending order, e.g. flags 1 and 5
            /// set give [RTC, SD_FAILURE]; an empty list means no flag is set.
            /// </summary>
            public List<MmuFailures> GetFailureList()
            {
                var retValue = new List<MmuFailures>();
                // The loop bound comes from the enum constant, not failures.Length, so the array
                // must hold at least 25 entries.
                for (int i = 0; i < (int)MmuFailures.FAILED_NUMBER_MMU_ORDINALS; ++i)
                {
                    // Index 20 set yields (MmuFailures)20, which has no name and prints as 20.
                    if (failures[i])
                        retValue.Add((MmuFailures)i);
                }

                return retValue;
            }

            public string GetCellIMEI()
            {
                // Decodes all 16 bytes as ASCII with no trimming, so zero padding shows up as '\0'
                // characters at the end of the string.
                return Encoding.ASCII.GetString(cellIMEI);
            }

            public string GetCellICCID()
            {
                // Decodes all 22 bytes the same way; trailing zero bytes remain in the result.
                return Encoding.ASCII.GetString(cellICCID);
            }

            public string GetCellFWVersion()
            {
                // All 16 firmware bytes are decoded, including any trailing zero bytes.
                return Encoding.ASCII.GetString(cellFwVersion);
            }

            /// <summary>
            /// Filled on the first ToString call and reused after that; per instance, so a copy
            /// made by the copy constructor builds its own.
            /// </summary>
            private System.Reflection.PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Same dump format as the camera status: "Name: value" for each public property,
            /// indexed lines for array elements, and a closing separator; the private cell arrays
            /// never appear.
            /// </summary>
            public override string ToString()
            {
                if (this._PropertyInfos == null)
                    this._PropertyInfos = this.GetType().GetProperties();
                var sb = new StringBuilder();
                foreach (var info in this._PropertyInfos)
                {
                    // Null values print as "(null)".
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // Strings are excluded from the element listing because they enumerate as
                    // characters; arrays such as failures list each flag with its index.
                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        var list = value as System.Collections.IEnumerable;
                        int i = 0;
                        foreach (var item in list)
                        {
                            sb.AppendLine(i++ + ": " + item.ToString());
                        }
                    }
                }
                // The dashed line ends each record so consecutive dumps can be told apart.
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
    }
}
