/*
 * Decodes the fixed binary status blocks sent by the handset, the boot loader and the phone app,
 * declares metadata for four handset alcohol thresholds, and defines the enums for the controller
 * status. Each decoder walks one byte array from offset zero and passes a shared index by
 * reference into the Protocol read helpers and into the nested objects' own Parse methods, so each
 * read resumes where the last one stopped and the order of the calls is the wire layout. The
 * nested objects such as the preamble, the dates and the events have to exist before parsing,
 * because they are filled in place. That is why each constructor allocates them. CellAppStatus can
 * also write itself back out, in the same field order, with ToByteArray. Every status class prints
 * its public properties through reflection for diagnostics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using PlusDeviceHandler;
using static L250_DLL.Protocol.HandsetStatus;

namespace L250_DLL
{
    public partial class Protocol
    {
        #region HandsetOptions

        [UnifiedOptions]
        public partial class HandsetOptions
        {
            public BlockPreamble preamble { get; set; }

            /// <summary>
            /// Held as an unsigned integer, but the attribute describes it to the unified options
            /// layer as a double with the Mult1000 storage unit type. The same attribute pattern
            /// repeats for the three other alcohol levels below.
            /// </summary>
            [UnifiedOption("Brac Warn Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint warnLevel { get; set; }

            [UnifiedOption("Brac Fail Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint failLevel { get; set; }

            [UnifiedOption("Running Test Fail Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint failLevelRrt { get; set; }

            [UnifiedOption("High Brac Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint highBacLevel { get; set; }

            private const byte MAX_REPEATED_RECALL_EVENTS = 10;
            private const int NUMBER_RESTRICTED_TIMES = 8;
            private const int NUMBER_RESTRICTED_DAYS = 14;
            private const int NUM_WARMUP_TIMES = 3;
            private const byte VIO_DISABLED = 0xFF;
            /// <summary>
            /// The two bank flags occupy different bits, bit 0 and bit 4, so both can be set in one
            /// byte at the same time.
            /// </summary>
            private const byte BANK_HIGH_BAC_LOCKOUT = 0x01;
            private const byte BANK_NORMAL_LOCKOUT = 0x10;
        }

        #endregion

        #region HandsetGeneric

        /// <summary>
        /// Decodes a short status block that has no preamble: a state byte, a basic-state byte and
        /// a lockout flag, followed by a fixed run of bytes kept only as raw values.
        /// </summary>
        public class HandsetBluetoothStatus
        {
            /// <summary>
            /// Sets both the size of the unused array and the number of trailing bytes that Parse
            /// consumes. Changing it moves the point where Parse stops reading.
            /// </summary>
            private const byte UNUSED_COUNT = 13;

            public HandsetState state { get; set; }
            public HandsetBasicState basicState { get; set; }
            public bool inLockout { get; set; }

            /// <summary>
            /// Reads in order from offset zero, and each helper advances index, so the order of the
            /// statements is the byte layout. The casts to the enum types do no checking, so a byte
            /// with no matching member is stored as a bare number.
            /// </summary>
            public void Parse(Byte[] arr)
            {
                int index = 0;

                state = (HandsetState)ParseByte(ref arr, ref index);
                basicState = (HandsetBasicState)ParseByte(ref arr, ref index);
                inLockout = ParseBool(ref arr, ref index);
                // Fills the existing unused array in place instead of allocating a new one, so
                // that array must hold at least UNUSED_COUNT entries.
                for (int x = 0; x < UNUSED_COUNT; x++)
                {
                    unused[x] = ParseByte(ref arr, ref index);
                }
            }

            /// <summary>
            /// This is a public field, not a property, so the reflection-based ToString below never
            /// lists it.
            /// </summary>
            public Byte[] unused = new Byte[UNUSED_COUNT];
            /// <summary>
            /// Filled on the first ToString call and reused afterwards, so the reflection lookup
            /// runs once per instance.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    // A null property prints as the text (null) instead of throwing when ToString
                    // is called on it.
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // A collection other than a string gets its type-name line followed by one
                    // indexed line per element. For example, a three-element array prints a header
                    // line and then lines starting 0:, 1: and 2:.
                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        #endregion

        #region PamV2/PamV3 Controller Status

        public partial class PamV3ControllerStatus : EmbeddedClientLite.IControllerStatus
        {
            /// <summary>
            /// These enums take implicit values counting up from zero in declaration order.
            /// Inserting or reordering a member therefore changes the number that every later name
            /// maps to.
            /// </summary>
            public enum eClientStatus
            {
                UNINITIALIZED,
                CONNECTED
            };

            /// <summary>
            /// There are 24 members, numbered 0 to 23. For example, CONNECT is 8, FAILED is 18 and
            /// FAILED_TO_CONNECT is 23. The trailing comma adds no member.
            /// </summary>
            public enum eClientState
            {
                POWER_OFF,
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
                FAILED_TO_CONNECT,
            };

            public enum eIrLedState
            {
                OFF,
                ON
            };

            public enum eClstStatus
            {
                NOP,
                RUNNING,
                PASSED,
                FAILED,
            };

            public enum eChargeStatus
            {
                NOT_CHARGING,
                TRICKLE_CHARGE,
                PRE_CHARGE,
                FAST_CHARGE,
                TAPER_CHARGE,
                TOP_OFF_TIMER_CHARGE,
                CHARGE_DONE,
                /// <summary>
                /// The read-failure value is pinned to 0xFF, apart from the sequential charge
                /// states 0 through 6, so it keeps its number if more states are added.
                /// </summary>
                CHARGE_FAILED_READ = 0xFF,
            }

            public enum eHwIdentifier
            {
                HW_ID_PAMV3_REV_A,
                HW_ID_PAMV3_REV_B,
                HW_ID_PAMV3_REV_C,
                HW_ID_PAMV3_REV_D
            }

            public enum eGpsState
            {
                OFF,
                POWER_UP,
                INIT,
                RUNNING,
                FAILED,
                COMPLETE,
            };

            public enum eGpsAssist
            {
                OFF,
                ON,
            };

            /// <summary>
            /// Here WAIT_FOR_START sits at 1, so IN_PROGRESS is 2. In eProgramTestState,
            /// IN_PROGRESS is 1. Values of the two enums are not interchangeable even where the
            /// names match.
            /// </summary>
            public enum eRandomTestState
            {
                FIND_NEXT_TEST,
                WAIT_FOR_START,
                IN_PROGRESS,
                SERVER_CONFIRMATION,
                FINISH,
                IDLE,
                COMPLETE,
                FAILED
            };

            public enum eProgramTestState
            {
                FIND_NEXT_TEST,
                IN_PROGRESS,
                SERVER_CONFIRMATION,
                FINISHED,
                IDLE,
                COMPLETE
            };
        }

        #endregion

        #region PamV3

        /// <summary>
        /// Adds to the inherited HandsetStatus properties a constructor that prepares every nested
        /// object the decoder fills, a copy constructor, the block decoder and a conversion from
        /// failure flags to a list.
        /// </summary>
        public class PamV3SamplerStatus : HandsetStatus
        {
            /// <summary>
            /// Per-instance cache for the reflection data that ToString uses, filled on first use.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;
            /// <summary>
            /// Allocates every nested object that ParseBlock fills through its own Parse method.
            /// Leaving any of them out would leave it null, and ParseBlock would throw when it
            /// reached that field. The preamble starts with the handset-status magic number, and
            /// ParseBlock later reads the received preamble into this same object.
            /// </summary>
            public PamV3SamplerStatus()
            {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_HANDSET_STATUS;
                // The length 54 matches the literal loop bound in GetFailureList. Because
                // ParseBlock reads one flag per entry, this length also fixes how many flags that
                // section of the block holds.
                failures = new bool[(int)HandsetFailures.FAILED_NUMBER_HANDSET_ORDINALS];
                currentDateTime = new DateTime250();
                lastServiceDate = new DateTime250();
                maxAttemptsResetDate = new DateTime250();
                tempLockoutDate = new DateTime250();
                bypassEndDate = new DateTime250();
                lockoutForEventLogFullDate = new DateTime250();
                lockoutForFailureDate = new DateTime250();
                lockoutForBypassDate = new DateTime250();
                lockoutForVioDate = new DateTime250();
                lockoutForServiceDate = new DateTime250();
                lastEventFromRelay = new Event();
                newEventForRelay = new Event();
                ackEventForRelay = new Event();
                newEventForCamera = new Event();
                ackEventForCamera = new Event();
                localDateTime = new DateTime250();
            }

            /// <summary>
            /// Copies every property by plain assignment, except the failures array, the dates and
            /// the events, which are duplicated so a later ParseBlock on either object leaves the
            /// other's alone. It
            /// also carries over values that
            /// ParseBlock never reads, such as the start-attempt, lockout, retest and relay event
            /// fields.
            /// </summary>
            public PamV3SamplerStatus(PamV3SamplerStatus stat)
            {
                this.preamble = stat.preamble;
                this.failures = (bool[])stat.failures.Clone();
                this.failurePresent = stat.failurePresent;
                this.testActive = stat.testActive;
                this.state = stat.state;
                this.basicState = stat.basicState;
                this.heaterState = stat.heaterState;
                this.cellHeatLevel = stat.cellHeatLevel;
                this.clstStatus = stat.clstStatus;
                this.voltageIn = stat.voltageIn;
                this.lithBattVoltage = stat.lithBattVoltage;
                this.hwRevision = stat.hwRevision;
                this.fcCaseTemp = stat.fcCaseTemp;
                this.breathTemp = stat.breathTemp;
                this.unitCaseTemp = stat.unitCaseTemp;
                this.cellTempSetPoint = stat.cellTempSetPoint;
                this.pressureTemp = stat.pressureTemp;
                this.caseTemp = stat.caseTemp;
                this.restriction = stat.restriction;
                this.overrideActiveType = stat.overrideActiveType;
                this.numHighBacs = stat.numHighBacs;
                this.numAborts = stat.numAborts;
                this.numStartAttempts = stat.numStartAttempts;
                this.numLockouts = stat.numLockouts;
                this.numVio = stat.numVio;
                this.numVioFails = stat.numVioFails;
                this.numVio2ndAttempts = stat.numVio2ndAttempts;
                this.numVioStart = stat.numVioStart;
                this.numVioStartRefused = stat.numVioStartRefused;
                this.numVioStartFailed = stat.numVioStartFailed;
                this.numVioRunningRetest = stat.numVioRunningRetest;
                this.numVioRrtRefused = stat.numVioRrtRefused;
                this.numVioRrtFailed = stat.numVioRrtFailed;
                this.numVioRrtEngineOff = stat.numVioRrtEngineOff;
                this.numVioHighBac = stat.numVioHighBac;
                this.numVioLockout = stat.numVioLockout;
                this.numVioHsDisconnect = stat.numVioHsDisconnect;
                this.numVioRelayDisconnect = stat.numVioRelayDisconnect;
                this.numVioCamDisconnect = stat.numVioCamDisconnect;
                this.numVioArrivalTest = stat.numVioArrivalTest;
                this.numVioTimedFail = stat.numVioTimedFail;
                this.numVioTimedHighBacFail = stat.numVioTimedHighBacFail;
                this.whichLockoutPeriod = stat.whichLockoutPeriod;
                this.bankedLockoutBits = stat.bankedLockoutBits;
                this.numRetestAttempts = stat.numRetestAttempts;
                this.lockoutForRelaySerialMate = stat.lockoutForRelaySerialMate;
                this.lockoutForCamSerialMate = stat.lockoutForCamSerialMate;
                this.lockoutForService = stat.lockoutForService;
                this.lockoutForBypass = stat.lockoutForBypass;
                this.lockoutForVio = stat.lockoutForVio;
                this.lockoutForEventLogFull = stat.lockoutForEventLogFull;
                this.lockoutForFailure = stat.lockoutForFailure;
                this.lockoutTemporary = stat.lockoutTemporary;
                this.drivingRestricted = stat.drivingRestricted;
                this.immobilized = stat.immobilized;
                this.dstActive = stat.dstActive;
                this.currentDateTime = new DateTime250(stat.currentDateTime);
                this.lastServiceDate = new DateTime250(stat.lastServiceDate);
                this.maxAttemptsResetDate = new DateTime250(stat.maxAttemptsResetDate);
                this.tempLockoutDate = new DateTime250(stat.tempLockoutDate);
                this.bypassEndDate = new DateTime250(stat.bypassEndDate);
                this.lockoutForEventLogFullDate = new DateTime250(stat.lockoutForEventLogFullDate);
                this.lockoutForFailureDate = new DateTime250(stat.lockoutForFailureDate);
                this.lockoutForBypassDate = new DateTime250(stat.lockoutForBypassDate);
                this.lockoutForVioDate = new DateTime250(stat.lockoutForVioDate);
                this.lockoutForServiceDate = new DateTime250(stat.lockoutForServiceDate);
                this.lastEventFromRelay = new Event(stat.lastEventFromRelay);
                this.lastEventLogged = stat.lastEventLogged;
                this.fcBaseLatched = stat.fcBaseLatched;
                this.fcBasePhysical = stat.fcBasePhysical;
                this.testFinished = stat.testFinished;
                this.calFinished = stat.calFinished;
                this.brac = stat.brac;
                this.brac16 = stat.brac16;
                this.humLevel = stat.humLevel;
                this.currentBreathPressure = stat.currentBreathPressure;
                this.currentAmbientPressure = stat.currentAmbientPressure;
                this.initialDeviceFailure = stat.initialDeviceFailure;
                this.keypadStatus = stat.keypadStatus;
                this.solenoidPulled = stat.solenoidPulled;
                this.commStatAddrMatch = stat.commStatAddrMatch;
                this.commStatErrorMagicNum = stat.commStatErrorMagicNum;
                this.commStatErrorPktType = stat.commStatErrorPktType;
                this.commStatMainCycleCount = stat.commStatMainCycleCount;
                this.commStatTxPackets = stat.commStatTxPackets;
                this.commStatErrorStx = stat.commStatErrorStx;
                this.commStatErrorBlockLen = stat.commStatErrorBlockLen;
                this.commStatErrorEtx = stat.commStatErrorEtx;
                this.commStatErrorCrc = stat.commStatErrorCrc;
                this.commStatNumPacketsOk = stat.commStatNumPacketsOk;
                this.commStatErrorSrcDevice = stat.commStatErrorSrcDevice;
                this.commStatErrorDestDevice = stat.commStatErrorDestDevice;
                this.commStatSizeofLastTx = stat.commStatSizeofLastTx;
                this.acsmTimer = stat.acsmTimer;
                this.currentDynamicWarmPerSec = stat.currentDynamicWarmPerSec;
                this.battSaverCount = stat.battSaverCount;
                this.firmwareReset = stat.firmwareReset;
                this.fcGainSetting = stat.fcGainSetting;
                this.fcAlcRespIdx = stat.fcAlcRespIdx;
                this.fcSensorValue = stat.fcSensorValue;
                this.seq = stat.seq;
                this.inverseSeq = stat.inverseSeq;
                this.blockRead = stat.blockRead;
                this.numImages = stat.numImages;
                this.numEvents = stat.numEvents;
                this.newEventForRelay = new Event(stat.newEventForRelay);
                this.ackEventForRelay = new Event(stat.ackEventForRelay);
                this.newEventForCamera = new Event(stat.newEventForCamera);
                this.ackEventForCamera = new Event(stat.ackEventForCamera);
                this.newHandsetOptionsRelay = stat.newHandsetOptionsRelay;
                this.newHandsetOptionsCamera = stat.newHandsetOptionsCamera;
                this.newCameraOptionsRelay = stat.newCameraOptionsRelay;
                this.newCameraOptionsCamera = stat.newCameraOptionsCamera;
                this.numVtcStartAttempts = stat.numVtcStartAttempts;
                this.numVtcRetestAttmpts = stat.numVtcRetestAttmpts;
                this.numImages32 = stat.numImages32;
                this.numVioProgramTestFailed = stat.numVioProgramTestFailed;
                this.numVioProgramTestRefused = stat.numVioProgramTestRefused;
                this.numVioRandomTestFailed = stat.numVioRandomTestFailed;
                this.numVioRandomTestRefused = stat.numVioRandomTestRefused;
                this.bootVersion = stat.bootVersion;
                this.lastBlowTime = stat.lastBlowTime;
                this.pumpDetectionValuye = stat.pumpDetectionValuye;
                this.btAppInitState = stat.btAppInitState;
                this.cellAppConnected = stat.cellAppConnected;
                this.bluetoothVersion = stat.bluetoothVersion;
                this.powerBoardVersion = stat.powerBoardVersion;
                this.pamV2BatteryVolt = stat.pamV2BatteryVolt;
                this.blowWaitTime = stat.blowWaitTime;
                this.numVioConsecutiveFails = stat.numVioConsecutiveFails;
                this.numConsecutiveFails = stat.numConsecutiveFails;
                this.localDateTime = new DateTime250(stat.localDateTime);
                this.numVtcArrivalAtempts = stat.numVtcArrivalAtempts;
                this.numVioWarnRetest = stat.numVioWarnRetest;
            }

            /// <summary>
            /// Decodes the block strictly in wire order from offset zero. Every helper and every
            /// nested Parse call advances the index passed by reference, so moving, adding or
            /// removing one line shifts every field after it. Only the fields read here are
            /// refreshed. Properties such as numStartAttempts, numLockouts, numRetestAttempts, the
            /// VTC counters and the relay event pair keep whatever they held before.
            /// </summary>
            public override void ParseBlock(ref GenericPkt pkt)
            {
                int index = 0;

                preamble.Parse(ref pkt.block, ref index);
                // The loop count comes from the array created by the constructor, so this section
                // reads 54 flags in index order.
                for (int x = 0; x < failures.Length; x++)
                {
                    failures[x] = ParseBool(ref pkt.block, ref index);
                }
                failurePresent = ParseBool(ref pkt.block, ref index);
                testActive = ParseUInt32(ref pkt.block, ref index);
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
                // Unlike the float temperatures just before it, this one is read as a signed
                // 32-bit integer, so its field width and format differ from its neighbours.
                caseTemp = ParseInt32(ref pkt.block, ref index);
                restriction = (eRestriction)ParseByte(ref pkt.block, ref index);
                overrideActiveType = (Override)ParseByte(ref pkt.block, ref index);
                numHighBacs = ParseByte(ref pkt.block, ref index);
                numAborts = ParseByte(ref pkt.block, ref index);
                numVio = ParseByte(ref pkt.block, ref index);
                lockoutForService = ParseBool(ref pkt.block, ref index);
                lockoutForBypass = ParseBool(ref pkt.block, ref index);
                lockoutForVio = ParseBool(ref pkt.block, ref index);
                lockoutForEventLogFull = ParseBool(ref pkt.block, ref index);
                lockoutForFailure = ParseBool(ref pkt.block, ref index);
                dstActive = ParseBool(ref pkt.block, ref index);
                // The ten date fields are parsed into the objects the constructor created, in this
                // fixed sequence, so they must not be null here.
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
                // The 16-bit value is cast to Events without any range check, and the same holds
                // for initialDeviceFailure below.
                lastEventLogged = (Events)ParseUInt16(ref pkt.block, ref index);
                fcBaseLatched = ParseFloat(ref pkt.block, ref index);
                fcBasePhysical = ParseFloat(ref pkt.block, ref index);
                testFinished = ParseBool(ref pkt.block, ref index);
                calFinished = ParseBool(ref pkt.block, ref index);
                brac = ParseFloat(ref pkt.block, ref index);
                brac16 = ParseUInt16(ref pkt.block, ref index);
                humLevel = ParseUInt32(ref pkt.block, ref index);
                currentBreathPressure = ParseInt32(ref pkt.block, ref index);
                currentAmbientPressure = ParseInt32(ref pkt.block, ref index);
                initialDeviceFailure = (Events)ParseUInt16(ref pkt.block, ref index);
                keypadStatus = ParseByte(ref pkt.block, ref index);
                solenoidPulled = ParseBool(ref pkt.block, ref index);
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
                commStatSizeofLastTx = ParseUInt32(ref pkt.block, ref index); ;
                acsmTimer = ParseUInt32(ref pkt.block, ref index);
                currentDynamicWarmPerSec = ParseUInt32(ref pkt.block, ref index);
                firmwareReset = ParseBool(ref pkt.block, ref index);
                fcGainSetting = ParseUInt16(ref pkt.block, ref index);
                fcAlcRespIdx = ParseByte(ref pkt.block, ref index);
                fcSensorValue = ParseUInt16(ref pkt.block, ref index);
                seq = ParseByte(ref pkt.block, ref index);
                inverseSeq = ParseByte(ref pkt.block, ref index);
                blockRead = ParseByte(ref pkt.block, ref index);
                numImages = ParseUInt16(ref pkt.block, ref index);
                numEvents = ParseUInt32(ref pkt.block, ref index);
                // From the event section, only the camera event pair and the camera-options flag
                // come from this block. The relay event pair and the other new-options flags are
                // left untouched.
                newEventForCamera.Parse(ref pkt.block, ref index);
                ackEventForCamera.Parse(ref pkt.block, ref index);
                newCameraOptionsCamera = ParseBool(ref pkt.block, ref index);
                numImages32 = ParseUInt32(ref pkt.block, ref index);
                numVioProgramTestFailed = ParseByte(ref pkt.block, ref index);
                numVioProgramTestRefused = ParseByte(ref pkt.block, ref index);
                numVioRandomTestFailed = ParseByte(ref pkt.block, ref index);
                numVioRandomTestRefused = ParseByte(ref pkt.block, ref index);
                bootVersion = ParseUInt32(ref pkt.block, ref index);
                lastBlowTime = ParseUInt16(ref pkt.block, ref index);
                pumpDetectionValuye = ParseUInt16(ref pkt.block, ref index);
                blowWaitTime = ParseUInt32(ref pkt.block, ref index);

                // The local date-time is the last field read, after blowWaitTime, rather than
                // sitting with the other dates near the top of the block.
                localDateTime.Parse(ref pkt.block, ref index);
            }

            /// <summary>
            /// Turns each set flag into a HandsetFailures value whose number is the flag's index,
            /// in ascending order. With flags 3 and 10 set, the list holds (HandsetFailures)3 and
            /// then (HandsetFailures)10. With no flags set, it is empty. The bound is the literal
            /// 54, so failures needs at least 54 entries or the loop throws.
            /// </summary>
            public override List<HandsetFailures> GetFailureList()
            {
                List<HandsetFailures> lst = new List<HandsetFailures>();

                for (int i = 0; i < (int)HandsetFailures.FAILED_NUMBER_HANDSET_ORDINALS; i++)
                {
                    if (failures[i])
                        lst.Add((HandsetFailures)i);
                }

                return lst;
            }
            /// <summary>
            /// GetProperties on the runtime type also returns the inherited HandsetStatus
            /// properties, so the dump covers them. For example, failures prints its type name
            /// followed by one indexed line per flag.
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

                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Status block reported by the boot loader: firmware version, a fixed set of failure
        /// flags, remaining boot time and packet-error counters. This class only decodes it.
        /// </summary>
        public class BootStatus
        {
            /// <summary>
            /// APPLICATION_CHECKSUM_A and APPLICATION_CHECKSUM_B take indices 0 and 1.
            /// FAILED_NUMBER_BOOT_ORDINALS is pinned to 58 and serves as the length of the flag
            /// array. It is one past the last index, 57, so it never names a flag.
            /// </summary>
            public enum BootFailures
            {
                APPLICATION_CHECKSUM_A,
                APPLICATION_CHECKSUM_B,
                FAILED_NUMBER_BOOT_ORDINALS = 58,
            };

            public BlockPreamble preamble { get; set; }
            public UInt16 bootFwVersion { get; set; }
            public bool[] failures { get; set; }
            public UInt32 bootTimeReamining { get; set; }
            public UInt32 statErrorMagNum { get; set; }
            public UInt32 statErrorPktType { get; set; }
            public UInt32 statErrorDestDev { get; set; }
            public UInt32 statErrorSrcDev { get; set; }
            public UInt32 statErrorEtx { get; set; }
            public UInt32 statErrorStx { get; set; }
            public UInt32 statErrorCrc { get; set; }
            public UInt32 statNumPktOk { get; set; }
            public bool firmwareReset { get; set; }

            /// <summary>
            /// Unlike the other status constructors, this one sets no magic number on the preamble.
            /// ParseBlock fills the preamble from the received block. The 58-entry failures array
            /// must exist before parsing, because the decoder loops over its length.
            /// </summary>
            public BootStatus()
            {
                preamble = new BlockPreamble();
                bootFwVersion = 0;
                failures = new bool[(int)BootFailures.FAILED_NUMBER_BOOT_ORDINALS];
            }

            /// <summary>
            /// Reads in wire order from offset zero. The counters arrive in a different order from
            /// the property declarations: statNumPktOk comes right after statErrorEtx and ahead of
            /// statErrorStx and statErrorCrc. Match this sequence, not the declaration list, when
            /// changing the layout.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt)
            {
                int index = 0;

                preamble.Parse(ref pkt.block, ref index);
                bootFwVersion = ParseUInt16(ref pkt.block, ref index);
                // Reads one flag per entry of the 58-element array. Each index matches a
                // BootFailures value, so index 1 is APPLICATION_CHECKSUM_B.
                for (int x = 0; x < failures.Length; x++) failures[x] = ParseBool(ref pkt.block, ref index);
                bootTimeReamining = ParseUInt32(ref pkt.block, ref index);
                statErrorMagNum = ParseUInt32(ref pkt.block, ref index);
                statErrorPktType = ParseUInt32(ref pkt.block, ref index);
                statErrorDestDev = ParseUInt32(ref pkt.block, ref index);
                statErrorSrcDev = ParseUInt32(ref pkt.block, ref index);
                statErrorEtx = ParseUInt32(ref pkt.block, ref index);
                statNumPktOk = ParseUInt32(ref pkt.block, ref index);
                statErrorStx = ParseUInt32(ref pkt.block, ref index);
                statErrorCrc = ParseUInt32(ref pkt.block, ref index);
                firmwareReset = ParseBool(ref pkt.block, ref index);
            }

            /// <summary>
            /// Per-instance cache for the reflection data that ToString uses, filled on first use.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;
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
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Status block exchanged with the phone app. Unlike the other classes, it can be both
        /// decoded and encoded. ParseBlock and ToByteArray walk the same fields in the same order,
        /// so a block written by one reads back into the same values through the other.
        /// </summary>
        public class CellAppStatus
        {
            public Protocol.BlockPreamble preamble { get; set; }
            /// <summary>
            /// Explicitly starts at 0 and then counts up, giving the same names and numbers, 0
            /// through 4, as eRandomTestState.
            /// </summary>
            public enum CellAppTestState { FIND_NEXT_TEST = 0, WAIT_FOR_START, IN_PROGRESS, SERVER_CONFIRMATION, FINISH };
            public Protocol.CellAppStatus.CellAppTestState testState { get; set; }
            public byte batteryLevel { get; set; }
            public bool charging { get; set; }
            public Protocol.DateTime250 nextTestStart { get; set; }
            public Protocol.DateTime250 nextTestEnd { get; set; }
            public byte nextTestDayOfWeek { get; set; }
            public Protocol.Event newEventForHs { get; set; }
            public Protocol.Event ackEventForHs { get; set; }
            public Protocol.GpsData gps { get; set; }
            public Protocol.DateTime250 currentTime { get; set; }
            public byte[] macAddress { get; set; }
            public bool cameraReady { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Prepares an object for sending. It fixes the preamble's magic number, layout and
            /// length as constants instead of computing them from the fields that ToByteArray
            /// writes. It also allocates every nested object that ParseBlock fills in place, plus a
            /// six-byte MAC address array whose length sets how many address bytes are written and
            /// read.
            /// </summary>
            public CellAppStatus()
            {
                this.preamble = new Protocol.BlockPreamble();
                this.preamble.magicNumber = Protocol.MagicNumber.PRO_MAGIC_NUMBER_HANDSET_ENGINEERING;
                this.preamble.layout = 1;
                this.preamble.length = 93;
                this.testState = Protocol.CellAppStatus.CellAppTestState.FIND_NEXT_TEST;
                this.nextTestStart = new Protocol.DateTime250();
                this.nextTestEnd = new Protocol.DateTime250();
                this.newEventForHs = new Protocol.Event();
                this.ackEventForHs = new Protocol.Event();
                this.gps = new Protocol.GpsData();
                this.currentTime = new Protocol.DateTime250();
                this.macAddress = new Byte[6];
            }
            /// <summary>
            /// Copies by plain assignment; the macAddress array, the dates, events and GPS fix are
            /// duplicated, so writing into one object's values, or parsing into it, leaves the
            /// other's alone.
            /// </summary>
            public CellAppStatus(Protocol.CellAppStatus stat)
            {
                this.preamble = stat.preamble;
                this.testState = stat.testState;
                this.batteryLevel = stat.batteryLevel;
                this.charging = stat.charging;
                this.nextTestStart = new Protocol.DateTime250(stat.nextTestStart);
                this.nextTestEnd = new Protocol.DateTime250(stat.nextTestEnd);
                this.nextTestDayOfWeek = stat.nextTestDayOfWeek;
                this.newEventForHs = new Protocol.Event(stat.newEventForHs);
                this.ackEventForHs = new Protocol.Event(stat.ackEventForHs);
                this.gps = new Protocol.GpsData(stat.gps);
                this.currentTime = new Protocol.DateTime250(stat.currentTime);
                this.macAddress = (byte[])stat.macAddress.Clone();
                this.cameraReady = stat.cameraReady;
            }
            /// <summary>
            /// Serialises field by field into a MemoryStream. BinaryWriter writes a byte as one
            /// byte, a bool as one byte holding 0 or 1, and a byte array as its raw bytes with no
            /// length prefix. The output is therefore a plain concatenation of the nested
            /// ToByteArray results and the single-byte fields.
            /// </summary>
            public Byte[] ToByteArray()
            {
                MemoryStream m = new MemoryStream();
                BinaryWriter b = new BinaryWriter(m);

                b.Write(this.preamble.ToByteArray());  // L250_DLL.Protocol.BlockPreamble
                // The enum is narrowed to a byte, so only its low eight bits reach the output.
                // That is enough for the values 0 through 4.
                b.Write((byte)this.testState);  // L250_DLL.Protocol.CellAppStatus.CellAppTestState
                b.Write(this.batteryLevel);  // System.Byte
                b.Write(this.charging);  // System.Boolean
                b.Write(this.nextTestStart.ToByteArray());  // L250_DLL.Protocol.DateTime250
                b.Write(this.nextTestEnd.ToByteArray());  // L250_DLL.Protocol.DateTime250
                b.Write(this.nextTestDayOfWeek);  // System.Byte
                b.Write(this.newEventForHs.ToByteArray());  // L250_DLL.Protocol.Event
                b.Write(this.ackEventForHs.ToByteArray());  // L250_DLL.Protocol.Event
                b.Write(this.gps.ToByteArray());  // L250_DLL.Protocol.GpsData
                b.Write(this.currentTime.ToByteArray());  // L250_DLL.Protocol.DateTime250
                // Writes macAddress.Length bytes, which is six for an object built by the default
                // constructor.
                for (int i = 0; i < this.macAddress.Length; ++i)
                {
                    b.Write(this.macAddress[i]);
                }
                // cameraReady is the final byte, mirroring the last read in ParseBlock.
                b.Write(this.cameraReady);

                // ToArray copies the whole contents of the stream regardless of the current
                // position, so no rewind is needed before returning.
                return m.ToArray();
            }
            /// <summary>
            /// Mirror of ToByteArray: it reads the same fields in the same order from offset zero
            /// and overwrites the preamble values set by the constructor with the received ones.
            /// The nested objects are filled in place, so they must be non-null, which the default
            /// constructor ensures.
            /// </summary>
            public void ParseBlock(ref Protocol.GenericPkt pkt)
            {
                int index = 0;

                this.preamble.Parse(ref pkt.block, ref index);
                this.testState = (Protocol.CellAppStatus.CellAppTestState)Protocol.ParseByte(ref pkt.block, ref index);
                this.batteryLevel = Protocol.ParseByte(ref pkt.block, ref index);
                this.charging = Protocol.ParseBool(ref pkt.block, ref index);
                this.nextTestStart.Parse(ref pkt.block, ref index);
                this.nextTestEnd.Parse(ref pkt.block, ref index);
                this.nextTestDayOfWeek = Protocol.ParseByte(ref pkt.block, ref index);
                this.newEventForHs.Parse(ref pkt.block, ref index);
                this.ackEventForHs.Parse(ref pkt.block, ref index);
                this.gps.Parse(ref pkt.block, ref index);
                this.currentTime.Parse(ref pkt.block, ref index);
                // The number of MAC bytes read equals the current array length. Replacing the
                // array with one of another size moves where cameraReady is read from.
                for (int i = 0; i < this.macAddress.Length; ++i)
                {
                    this.macAddress[i] = Protocol.ParseByte(ref pkt.block, ref index);
                }
                this.cameraReady = Protocol.ParseBool(ref pkt.block, ref index);
            }

            /// <summary>
            /// Prints every public property through reflection. Array properties such as macAddress
            /// get a type-name line and then one indexed line per byte, in decimal.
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

                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        #endregion
    }
}
