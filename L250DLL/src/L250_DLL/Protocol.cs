/*
 * Defines the in-memory shapes of the L250 protocol traffic and the byte-level helpers that read
 * and write them. A packet is a PacketPreamble plus a block buffer of LARGEST_BLOCK_SIZE bytes.
 * GenericPkt.ToByteArray joins the 21-byte preamble image with the used part of that block. The
 * static Parse helpers walk a received byte array with a shared ref index: each reads one value
 * and advances the index by that value's width. BlockPreamble.Parse calls them in a fixed order,
 * so the caller must position the index at the block start. HandsetStatus holds one decoded status
 * block and can be snapshotted with its copy constructor, and the ToString overrides produce
 * reflection dumps of public properties.
 */
using ClientLiteUtils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using static L250_DLL.Protocol;

namespace L250_DLL
{
    public partial class Protocol
    {
        /// <summary>
        /// Protocol version string this library targets. Because it is a compile-time constant,
        /// assemblies that reference it get the value baked in when they themselves are built.
        /// </summary>
        public const string TARGET_PROTOCOL_VERSION = "1.11X";
        /// <summary>
        /// Capacity of a packet's block buffer in bytes. GenericPkt allocates its block with this
        /// size, and GetByteAtIndex and SetByteAtIndex reject any index of 1200 or more.
        /// </summary>
        public const uint LARGEST_BLOCK_SIZE = 1200u;

        /// <summary>
        /// Pairs a 16-bit event code with a byte-sized limit, so maxOccurence can only hold 0–255.
        /// Both members are public fields, not properties, so reflection over properties does not
        /// list them.
        /// </summary>
        public class RepeatedEventRecallConfig
        {
            public UInt16 recallEvent;
            public byte maxOccurence;
        };
        public partial class HandsetStatus
        {
            /// <summary>
            /// Block header for this status. The default constructor stamps it with the
            /// handset-status magic number, while layout and length keep their initial 0.
            /// </summary>
            public BlockPreamble preamble { get; set; }
            /// <summary>
            /// One flag per HandsetFailures ordinal, sized by the default constructor, so index it
            /// with the cast enum value. failurePresent below is stored on its own; neither
            /// constructor derives it from this array.
            /// </summary>
            public Boolean[] failures { get; set; }
            public Boolean failurePresent { get; set; }

            public UInt32 testActive { get; set; }

            public HandsetState state { get; set; }

            public HandsetBasicState basicState { get; set; }

            public eHeaterState heaterState { get; set; }

            public eCellHeatLevel cellHeatLevel { get; set; }

            public eClstStatus clstStatus { get; set; }


            public float voltageIn { get; set; }
            public float lithBattVoltage { get; set; }
            public float hwRevision { get; set; }
            public float fcCaseTemp { get; set; }
            public float breathTemp { get; set; }
            public float unitCaseTemp { get; set; }
            public float cellTempSetPoint { get; set; }
            public float pressureTemp { get; set; }
            public int caseTemp { get; set; }

            public eRestriction restriction { get; set; }

            public Override overrideActiveType { get; set; }


            /// <summary>
            /// Event counters are bytes, so each one holds only 0–255.
            /// </summary>
            public byte numHighBacs { get; set; }
            public byte numAborts { get; set; }
            public byte numStartAttempts { get; set; }
            public byte numLockouts { get; set; }
            public byte numVio { get; set; }
            public byte numVioFails { get; set; }
            public byte numVio2ndAttempts { get; set; }
            public byte numVioStart { get; set; }
            public byte numVioStartRefused { get; set; }
            public byte numVioStartFailed { get; set; }
            public byte numVioRunningRetest { get; set; }
            public byte numVioRrtRefused { get; set; }
            public byte numVioRrtFailed { get; set; }
            public byte numVioRrtEngineOff { get; set; }
            public byte numVioHighBac { get; set; }
            public byte numVioLockout { get; set; }
            public byte numVioHsDisconnect { get; set; }
            public byte numVioRelayDisconnect { get; set; }
            public byte numVioCamDisconnect { get; set; }
            public byte numVioArrivalTest { get; set; }
            public byte numVioTimedFail { get; set; }
            public byte numVioTimedHighBacFail { get; set; }
            public byte whichLockoutPeriod { get; set; }
            public byte bankedLockoutBits { get; set; }
            public byte numRetestAttempts { get; set; }
            public Boolean lockoutForRelaySerialMate { get; set; }
            public Boolean lockoutForCamSerialMate { get; set; }
            public Boolean lockoutForService { get; set; }
            public Boolean lockoutForBypass { get; set; }
            public Boolean lockoutForVio { get; set; }
            public Boolean lockoutForEventLogFull { get; set; }
            public Boolean lockoutForFailure { get; set; }
            public Boolean lockoutTemporary { get; set; }
            public Boolean drivingRestricted { get; set; }
            public Boolean immobilized { get; set; }
            public Boolean dstActive { get; set; }
            /// <summary>
            /// Both constructors give each DateTime250 member its own new instance, so after
            /// construction no two HandsetStatus objects share one of these.
            /// </summary>
            public DateTime250 currentDateTime { get; set; }
            public DateTime250 lastServiceDate { get; set; }
            public DateTime250 maxAttemptsResetDate { get; set; }
            public DateTime250 tempLockoutDate { get; set; }
            public DateTime250 bypassEndDate { get; set; }
            public DateTime250 lockoutForEventLogFullDate { get; set; }
            public DateTime250 lockoutForFailureDate { get; set; }
            public DateTime250 lockoutForBypassDate { get; set; }
            public DateTime250 lockoutForVioDate { get; set; }
            public DateTime250 lockoutForServiceDate { get; set; }
            /// <summary>
            /// This Event and the four relay/camera Event members further down are rebuilt with new
            /// Event(...) by the copy constructor. lastEventLogged and initialDeviceFailure are of
            /// type Events and are copied by plain assignment.
            /// </summary>
            public Event lastEventFromRelay { get; set; }
            public Events lastEventLogged { get; set; }
            public float fcBaseLatched { get; set; }
            public float fcBasePhysical { get; set; }
            public Boolean testFinished { get; set; }
            public Boolean calFinished { get; set; }
            /// <summary>
            /// The BAC result is held twice, once as a float and once as a 16-bit value; nothing in
            /// this class keeps the two in step.
            /// </summary>
            public float brac { get; set; }
            public UInt16 brac16 { get; set; }
            public uint humLevel { get; set; }
            public int currentBreathPressure { get; set; }
            public int currentAmbientPressure { get; set; }
            public Events initialDeviceFailure { get; set; }
            public byte keypadStatus { get; set; }
            public Boolean solenoidPulled { get; set; }
            /// <summary>
            /// Communication statistics are 32-bit counters, so each can reach 4,294,967,295.
            /// </summary>
            public uint commStatAddrMatch { get; set; }
            public uint commStatErrorMagicNum { get; set; }
            public uint commStatErrorPktType { get; set; }
            public uint commStatMainCycleCount { get; set; }
            public uint commStatTxPackets { get; set; }
            public uint commStatErrorStx { get; set; }
            public uint commStatErrorBlockLen { get; set; }
            public uint commStatErrorEtx { get; set; }
            public uint commStatErrorCrc { get; set; }
            public uint commStatNumPacketsOk { get; set; }
            public uint commStatErrorSrcDevice { get; set; }
            public uint commStatErrorDestDevice { get; set; }
            public uint commStatSizeofLastTx { get; set; }
            public uint acsmTimer { get; set; }
            public uint currentDynamicWarmPerSec { get; set; }
            public byte battSaverCount { get; set; }
            public Boolean firmwareReset { get; set; }
            public UInt16 fcGainSetting { get; set; }
            public byte fcAlcRespIdx { get; set; }
            public UInt16 fcSensorValue { get; set; }
            public byte seq { get; set; }
            public byte inverseSeq { get; set; }
            public byte blockRead { get; set; }
            /// <summary>
            /// 16-bit image count. numImages32 further down is a separate 32-bit field, and neither
            /// is computed from the other here.
            /// </summary>
            public UInt16 numImages { get; set; }
            public uint numEvents { get; set; }
            public Event newEventForRelay { get; set; }
            public Event ackEventForRelay { get; set; }
            public Event newEventForCamera { get; set; }
            public Event ackEventForCamera { get; set; }
            public Boolean newHandsetOptionsRelay { get; set; }
            public Boolean newHandsetOptionsCamera { get; set; }
            public Boolean newCameraOptionsRelay { get; set; }
            public Boolean newCameraOptionsCamera { get; set; }
            public byte numVtcStartAttempts { get; set; }
            public byte numVtcRetestAttmpts { get; set; }

            public uint numImages32 { get; set; }
            public byte numVioProgramTestFailed { get; set; }
            public byte numVioProgramTestRefused { get; set; }
            public byte numVioRandomTestFailed { get; set; }
            public byte numVioRandomTestRefused { get; set; }
            public uint bootVersion { get; set; }
            public UInt16 lastBlowTime { get; set; }
            public UInt16 pumpDetectionValuye { get; set; }
            public BluetoothInitState btAppInitState { get; set; }
            public Boolean cellAppConnected { get; set; }
            public UInt16 bluetoothVersion { get; set; }

            public byte powerBoardVersion { get; set; }
            public float pamV2BatteryVolt { get; set; }

            public uint blowWaitTime { get; set; }

            public byte numVioConsecutiveFails { get; set; }
            public byte numConsecutiveFails { get; set; }
            public DateTime250 localDateTime { get; set; }

            public byte numVtcArrivalAtempts { get; set; }
            public byte numVioWarnRetest { get; set; }

            public UInt16 lastKnownRelayFirmwareVersion { get; set; }
            public UInt16 lastKnownCameraFirmwareVersion { get; set; }
            public uint lastKnownRelaySerialNumber { get; set; }
            public uint lastKnownCameraSerialNumber { get; set; }
            public uint cameraPhotoCount { get; set; }


            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Gives preamble, failures and every DateTime250 and Event member a fresh object, so
            /// none of them is null after construction. Numeric and flag members keep their default
            /// zero or false.
            /// </summary>
            public HandsetStatus()
            {
                preamble = new BlockPreamble();
                // Marks the block as a handset-status block; this is the only preamble field set
                // here.
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_HANDSET_STATUS;
                // The length is the integer value of the enum's count member, so valid indexes run
                // from 0 to that value minus one, and all flags start false.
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
            /// Builds a snapshot of stat. Value members are copied, failures is cloned, and each
            /// DateTime250 and Event member goes through its own copy constructor, so later changes
            /// to those members in stat do not show up here. Throws NullReferenceException if stat
            /// or stat.failures is null.
            /// </summary>
            public HandsetStatus(HandsetStatus stat)
            {
                // Reference copy: both objects now hold the same BlockPreamble. Changing its magic
                // number, layout or length through either object is seen by both, unlike the date
                // and event members, which are copied into new objects.
                preamble = stat.preamble;
                // Clone gives a new array holding the same flags; a bool array needs no deeper
                // copy.
                failures = (bool[])stat.failures.Clone();
                failurePresent = stat.failurePresent;
                testActive = stat.testActive;
                state = stat.state;
                basicState = stat.basicState;
                heaterState = stat.heaterState;
                cellHeatLevel = stat.cellHeatLevel;
                clstStatus = stat.clstStatus;
                voltageIn = stat.voltageIn;
                lithBattVoltage = stat.lithBattVoltage;
                hwRevision = stat.hwRevision;
                fcCaseTemp = stat.fcCaseTemp;
                breathTemp = stat.breathTemp;
                unitCaseTemp = stat.unitCaseTemp;
                cellTempSetPoint = stat.cellTempSetPoint;
                pressureTemp = stat.pressureTemp;
                caseTemp = stat.caseTemp;
                restriction = stat.restriction;
                overrideActiveType = stat.overrideActiveType;
                numHighBacs = stat.numHighBacs;
                numAborts = stat.numAborts;
                numStartAttempts = stat.numStartAttempts;
                numLockouts = stat.numLockouts;
                numVio = stat.numVio;
                numVioFails = stat.numVioFails;
                numVio2ndAttempts = stat.numVio2ndAttempts;
                numVioStart = stat.numVioStart;
                numVioStartRefused = stat.numVioStartRefused;
                numVioStartFailed = stat.numVioStartFailed;
                numVioRunningRetest = stat.numVioRunningRetest;
                numVioRrtRefused = stat.numVioRrtRefused;
                numVioRrtFailed = stat.numVioRrtFailed;
                numVioRrtEngineOff = stat.numVioRrtEngineOff;
                numVioHighBac = stat.numVioHighBac;
                numVioLockout = stat.numVioLockout;
                numVioHsDisconnect = stat.numVioHsDisconnect;
                numVioRelayDisconnect = stat.numVioRelayDisconnect;
                numVioCamDisconnect = stat.numVioCamDisconnect;
                numVioArrivalTest = stat.numVioArrivalTest;
                numVioTimedFail = stat.numVioTimedFail;
                numVioTimedHighBacFail = stat.numVioTimedHighBacFail;
                whichLockoutPeriod = stat.whichLockoutPeriod;
                bankedLockoutBits = stat.bankedLockoutBits;
                numRetestAttempts = stat.numRetestAttempts;
                lockoutForRelaySerialMate = stat.lockoutForRelaySerialMate;
                lockoutForCamSerialMate = stat.lockoutForCamSerialMate;
                lockoutForService = stat.lockoutForService;
                lockoutForBypass = stat.lockoutForBypass;
                lockoutForVio = stat.lockoutForVio;
                lockoutForEventLogFull = stat.lockoutForEventLogFull;
                lockoutForFailure = stat.lockoutForFailure;
                lockoutTemporary = stat.lockoutTemporary;
                drivingRestricted = stat.drivingRestricted;
                immobilized = stat.immobilized;
                dstActive = stat.dstActive;
                currentDateTime = new DateTime250(stat.currentDateTime);
                lastServiceDate = new DateTime250(stat.lastServiceDate);
                maxAttemptsResetDate = new DateTime250(stat.maxAttemptsResetDate);
                tempLockoutDate = new DateTime250(stat.tempLockoutDate);
                bypassEndDate = new DateTime250(stat.bypassEndDate);
                lockoutForEventLogFullDate = new DateTime250(stat.lockoutForEventLogFullDate);
                lockoutForFailureDate = new DateTime250(stat.lockoutForFailureDate);
                lockoutForBypassDate = new DateTime250(stat.lockoutForBypassDate);
                lockoutForVioDate = new DateTime250(stat.lockoutForVioDate);
                lockoutForServiceDate = new DateTime250(stat.lockoutForServiceDate);
                lastEventFromRelay = new Event(stat.lastEventFromRelay);
                // Plain assignment, unlike the Event members around it, which are rebuilt with new
                // Event(...).
                lastEventLogged = stat.lastEventLogged;
                fcBaseLatched = stat.fcBaseLatched;
                fcBasePhysical = stat.fcBasePhysical;
                testFinished = stat.testFinished;
                calFinished = stat.calFinished;
                brac = stat.brac;
                brac16 = stat.brac16;
                humLevel = stat.humLevel;
                currentBreathPressure = stat.currentBreathPressure;
                currentAmbientPressure = stat.currentAmbientPressure;
                initialDeviceFailure = stat.initialDeviceFailure;
                keypadStatus = stat.keypadStatus;
                solenoidPulled = stat.solenoidPulled;
                commStatAddrMatch = stat.commStatAddrMatch;
                commStatErrorMagicNum = stat.commStatErrorMagicNum;
                commStatErrorPktType = stat.commStatErrorPktType;
                commStatMainCycleCount = stat.commStatMainCycleCount;
                commStatTxPackets = stat.commStatTxPackets;
                commStatErrorStx = stat.commStatErrorStx;
                commStatErrorBlockLen = stat.commStatErrorBlockLen;
                commStatErrorEtx = stat.commStatErrorEtx;
                commStatErrorCrc = stat.commStatErrorCrc;
                commStatNumPacketsOk = stat.commStatNumPacketsOk;
                commStatErrorSrcDevice = stat.commStatErrorSrcDevice;
                commStatErrorDestDevice = stat.commStatErrorDestDevice;
                commStatSizeofLastTx = stat.commStatSizeofLastTx;
                acsmTimer = stat.acsmTimer;
                currentDynamicWarmPerSec = stat.currentDynamicWarmPerSec;
                battSaverCount = stat.battSaverCount;
                firmwareReset = stat.firmwareReset;
                fcGainSetting = stat.fcGainSetting;
                fcAlcRespIdx = stat.fcAlcRespIdx;
                fcSensorValue = stat.fcSensorValue;
                seq = stat.seq;
                inverseSeq = stat.inverseSeq;
                blockRead = stat.blockRead;
                numImages = stat.numImages;
                numEvents = stat.numEvents;
                newEventForRelay = new Event(stat.newEventForRelay);
                ackEventForRelay = new Event(stat.ackEventForRelay);
                newEventForCamera = new Event(stat.newEventForCamera);
                ackEventForCamera = new Event(stat.ackEventForCamera);
                newHandsetOptionsRelay = stat.newHandsetOptionsRelay;
                newHandsetOptionsCamera = stat.newHandsetOptionsCamera;
                newCameraOptionsRelay = stat.newCameraOptionsRelay;
                newCameraOptionsCamera = stat.newCameraOptionsCamera;
                numVtcStartAttempts = stat.numVtcStartAttempts;
                numVtcRetestAttmpts = stat.numVtcRetestAttmpts;

                numImages32 = stat.numImages32;
                numVioProgramTestFailed = stat.numVioProgramTestFailed;
                numVioProgramTestRefused = stat.numVioProgramTestRefused;
                numVioRandomTestFailed = stat.numVioRandomTestFailed;
                numVioRandomTestRefused = stat.numVioRandomTestRefused;
                bootVersion = stat.bootVersion;
                lastBlowTime = stat.lastBlowTime;
                pumpDetectionValuye = stat.pumpDetectionValuye;
                btAppInitState = stat.btAppInitState;
                cellAppConnected = stat.cellAppConnected;
                bluetoothVersion = stat.bluetoothVersion;
                powerBoardVersion = stat.powerBoardVersion;
                pamV2BatteryVolt = stat.pamV2BatteryVolt;
                blowWaitTime = stat.blowWaitTime;
                numVioConsecutiveFails = stat.numVioConsecutiveFails;
                numConsecutiveFails = stat.numConsecutiveFails;
                localDateTime = new DateTime250(stat.localDateTime);
                numVtcArrivalAtempts = stat.numVtcArrivalAtempts;
                numVioWarnRetest = stat.numVioWarnRetest;
                lastKnownRelayFirmwareVersion = stat.lastKnownRelayFirmwareVersion;
                lastKnownCameraFirmwareVersion = stat.lastKnownCameraFirmwareVersion;
                lastKnownRelaySerialNumber = stat.lastKnownRelaySerialNumber;
                lastKnownCameraSerialNumber = stat.lastKnownCameraSerialNumber;
                cameraPhotoCount = stat.cameraPhotoCount;
            }
        }


        /// <summary>
        /// Reads 4 bytes at index as a single-precision float in the host's byte order
        /// (BitConverter), then moves index past them. Like all the Parse helpers, it updates index
        /// only after a successful read. If fewer than 4 bytes remain, BitConverter throws and
        /// index stays where it was.
        /// </summary>
        private static float ParseFloat(ref byte[] block, ref int index)
        {
            float toRet = BitConverter.ToSingle(block, index);
            index += 4;
            return toRet;
        }

        /// <summary>
        /// Reads one byte with no conversion. An index at or past the end throws
        /// IndexOutOfRangeException before index is advanced.
        /// </summary>
        private static byte ParseByte(ref byte[] block, ref int index)
        {
            byte toRet = block[index];
            index += 1;
            return toRet;
        }

        /// <summary>
        /// Example: bytes 0x34 0x12 at index 10 give 0x1234 on a little-endian host and leave index
        /// at 12.
        /// </summary>
        private static UInt16 ParseUInt16(ref byte[] block, ref int index)
        {
            UInt16 toRet = BitConverter.ToUInt16(block, index);
            index += 2;
            return toRet;
        }

        /// <summary>
        /// Advances index by exactly 4, whatever the value read.
        /// </summary>
        private static UInt32 ParseUInt32(ref byte[] block, ref int index)
        {
            UInt32 toRet = BitConverter.ToUInt32(block, index);
            index += 4;
            return toRet;
        }

        /// <summary>
        /// Consumes 8 bytes. Widths are fixed by the type and never taken from any length field in
        /// the data.
        /// </summary>
        private static UInt64 ParseUInt64(ref byte[] block, ref int index)
        {
            UInt64 toRet = BitConverter.ToUInt64(block, index);
            index += 8;
            return toRet;
        }

        /// <summary>
        /// Any nonzero byte reads as true and only 0x00 reads as false, so 0x01 and 0xFF both
        /// decode to true. One byte is consumed.
        /// </summary>
        private static Boolean ParseBool(ref byte[] block, ref int index)
        {
            Boolean toRet = BitConverter.ToBoolean(block, index);
            index += 1;
            return toRet;
        }

        /// <summary>
        /// Reinterprets the byte as signed, so 0xFF becomes -1 and 0x80 becomes -128.
        /// </summary>
        private static sbyte ParseSByte(ref byte[] block, ref int index)
        {
            sbyte toRet = (sbyte)block[index];
            index += 1;
            return toRet;
        }

        /// <summary>
        /// Signed 16-bit read: bytes 0xFF 0xFF decode to -1, where ParseUInt16 would give 65535.
        /// </summary>
        private static Int16 ParseInt16(ref byte[] block, ref int index)
        {
            Int16 toRet = BitConverter.ToInt16(block, index);
            index += 2;
            return toRet;
        }

        /// <summary>
        /// BlockPreamble.Parse uses this for the magic number. The 4 bytes are read as a signed
        /// value and then cast to MagicNumber.
        /// </summary>
        private static int ParseInt32(ref byte[] block, ref int index)
        {
            int toRet = BitConverter.ToInt32(block, index);
            index += 4;
            return toRet;
        }

        /// <summary>
        /// Consumes 8 bytes as a signed value.
        /// </summary>
        private static Int64 ParseInt64(ref byte[] block, ref int index)
        {
            Int64 toRet = BitConverter.ToInt64(block, index);
            index += 8;
            return toRet;
        }

        /// <summary>
        /// Decodes a NUL-terminated ASCII field. It counts bytes up to the first 0x00, or to the
        /// end if there is none, and decodes only those. Example: 41 42 00 43 gives "AB", and the
        /// 43 after the terminator is ignored. Bytes above 0x7F decode as '?'.
        /// </summary>
        private static string ByteArrayToString(byte[] bytes)
        {
            int length = 0;
            // The length test comes first, so an array with no zero byte stops at its end instead
            // of reading past it.
            while (length < bytes.Length && bytes[length] != 0x00)
            {
                length++;
            }
            return System.Text.Encoding.ASCII.GetString(bytes, 0, length);
        }

        /// <summary>
        /// Builds a field of exactly length bytes: characters are copied as ASCII and the rest is
        /// zero-filled, so "ABC" with length 5 gives 41 42 43 00 00. A string as long as length or
        /// longer is cut to length bytes and has no terminating zero; ByteArrayToString still
        /// handles that by stopping at the array end. Non-ASCII characters become '?', and a null
        /// str throws ArgumentNullException from GetBytes.
        /// </summary>
        private static byte[] StringToByteArray(string str, int length)
        {
            byte[] tempArray = System.Text.Encoding.ASCII.GetBytes(str);
            byte[] stringArray = new byte[length];
            for (int i = 0; i < length; i++)
            {
                if (i < tempArray.Length)
                    stringArray[i] = tempArray[i];
                else
                    stringArray[i] = 0;
            }

            return stringArray;
        }

        /// <summary>
        /// Writes one "Name: value" line for each public property of this Protocol object's runtime
        /// type. The property array is passed by ref, so the caller's slot is filled on the first
        /// call and reused after that. For that reason a given slot should only ever be used with
        /// one type.
        /// </summary>
        private string PropertiesToString(ref PropertyInfo[] _PropertyInfos)
        {
            if (_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();

            var sb = new StringBuilder();

            foreach (var info in _PropertyInfos)
            {
                // The ?? puts text in place of a null value, so ToString is never called on null.
                var value = info.GetValue(this, null) ?? "(null)";
                sb.AppendLine(info.Name + ": " + value.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// A packet in memory: a preamble, a block buffer and a CRC value. The block is 1200 bytes
        /// unless it was copied from a packet whose block had another length. ToByteArray
        /// serializes only the first blockSize bytes, so the buffer's size is capacity, not content
        /// length.
        /// </summary>
        public class GenericPkt
        {
            public GenericPkt()
            {
                pktPreamble = new PacketPreamble();
                block = new byte[LARGEST_BLOCK_SIZE];
                crc = 0;
            }

            /// <summary>
            /// Deep copy. The preamble goes through its own copy constructor, and the block gets a
            /// new array of the source block's length with its bytes copied. A null source block is
            /// replaced by a fresh zeroed 1200-byte buffer.
            /// </summary>
            public GenericPkt(GenericPkt pkt)
            {
                pktPreamble = new PacketPreamble(pkt.pktPreamble);
                if(pkt.block != null)
                {
                    block = new byte[pkt.block.Length];
                    Array.Copy(pkt.block, block, pkt.block.Length);
                }
                else
                {
                    block = new byte[LARGEST_BLOCK_SIZE];
                }
                crc = pkt.crc;
            }

            public PacketPreamble pktPreamble;
            public byte[] block;

            public UInt16 crc { get; set; }
            

            private PropertyInfo[] _PropertyInfos = null;
            /// <summary>
            /// index is unsigned, so only the upper bound is checked. An index of 1200 or more
            /// returns 0, which looks the same as a stored zero byte.
            /// </summary>
            public byte GetByteAtIndex(uint index)
            {
                if(index < LARGEST_BLOCK_SIZE)
                {
                    return block[index];
                }
                return 0;
            }

            /// <summary>
            /// Returns 1 after storing c. For an index of 1200 or more it returns -1 and leaves
            /// block unchanged.
            /// </summary>
            public int SetByteAtIndex(byte c, uint index)
            {
                if (index < LARGEST_BLOCK_SIZE)
                {
                    block[index] = c;
                    return 1;
                }
                return -1;
            }
            /// <summary>
            /// Places the preamble image at offset 0 and the first blockSize bytes of block right
            /// after it, in an array with 3 extra trailing bytes that this method leaves zero; crc
            /// is not written here. Example: blockSize 100 gives 21 + 100 + 3 = 124 bytes, with
            /// block data at offsets 21–120 and zeros at 121–123. A blockSize larger than block
            /// makes Buffer.BlockCopy throw ArgumentException.
            /// </summary>
            public byte[] ToByteArray(int blockSize)
            {
                byte[] tempArray = new byte[(int)pktPreamble.Size() + blockSize + 3];

                // Copies Size() bytes, which has to equal the length of the array
                // PacketPreamble.ToByteArray returns.
                Buffer.BlockCopy(pktPreamble.ToByteArray(), 0, tempArray, 0, (int)pktPreamble.Size());
                Buffer.BlockCopy(block, 0, tempArray, (int)pktPreamble.Size(), blockSize);
                return tempArray;
            }
            /// <summary>
            /// Lists only public properties. pktPreamble and block are fields, so the dump shows
            /// just crc and then a separator line. The reflection lookup is cached in
            /// _PropertyInfos on the first call.
            /// </summary>
            public override string ToString()
            {
                if (_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }
                sb.AppendLine("----------------------------------------------------------------------");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Header of every packet, 21 bytes when serialized. The defaults describe an unset header:
        /// stx and magic number are zero, pktType is PRO_LAST_PKT_TYPE, and both devices are
        /// PRO_NULL_DEVICE.
        /// </summary>
        public class PacketPreamble
        {
            public PacketPreamble()
            {
                stx = 0x00;
                magicNumber = 0x0000;
                pktType = PacketType.PRO_LAST_PKT_TYPE;
                sourceDevice = DeviceType.PRO_NULL_DEVICE;
                sourceSerial = 0;
                destDevice = DeviceType.PRO_NULL_DEVICE;
                destSerial = 0;
                pktNumber = 0;
                fwVersion = 0;
                expectMorePackets = 0;
                blockLength = 0;
            }

            /// <summary>
            /// Copies each header field one by one from pkt.
            /// </summary>
            public PacketPreamble(PacketPreamble pkt)
            {
                stx = pkt.stx;
                magicNumber = pkt.magicNumber;
                pktType = pkt.pktType;
                sourceDevice = pkt.sourceDevice;
                sourceSerial = pkt.sourceSerial;
                destDevice = pkt.destDevice;
                destSerial = pkt.destSerial;
                pktNumber = pkt.pktNumber;
                fwVersion = pkt.fwVersion;
                expectMorePackets = pkt.expectMorePackets;
                blockLength = pkt.blockLength;
            }
            public byte stx { get; set; }
            public UInt16 magicNumber { get; set; }
            public PacketType pktType { get; set; }
            public DeviceType sourceDevice { get; set; }
            public UInt32 sourceSerial { get; set; }
            public DeviceType destDevice { get; set; }
            public UInt32 destSerial { get; set; }
            public byte pktNumber { get; set; }
            public UInt16 fwVersion { get; set; }
            public UInt16 expectMorePackets { get; set; }
            public UInt16 blockLength { get; set; }

            /// <summary>
            /// Serialized length, kept by hand: 1 stx + 2 magic + 1 type + 1 source + 4 source
            /// serial + 1 dest + 4 dest serial + 1 number + 2 version + 2 more-packets + 2 block
            /// length = 21. If a field is added or resized in ToByteArray without changing this,
            /// GenericPkt.ToByteArray allocates and copies the wrong number of header bytes.
            /// </summary>
            private UInt16 size = 21;

            private PropertyInfo[] _PropertyInfos = null;
            public UInt16 Size()
            {
                return size;
            }

            /// <summary>
            /// Writes the fields in this fixed order with BinaryWriter, which stores multi-byte
            /// values little-endian. pktType and both device types are narrowed to one byte each.
            /// Example: a magicNumber of 0x1234 is written as 34 12 at offsets 1–2.
            /// </summary>
            public byte[] ToByteArray()
            {

                MemoryStream mem = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(mem);

                writer.Write(stx);
                writer.Write(magicNumber);
                writer.Write((byte)pktType);
                writer.Write((byte)sourceDevice);
                writer.Write(sourceSerial);
                writer.Write((byte)destDevice);
                writer.Write(destSerial);
                writer.Write(pktNumber);
                writer.Write(fwVersion);
                writer.Write(expectMorePackets);
                writer.Write(blockLength);


                // ToArray returns only the bytes written, not the stream's spare capacity.
                return mem.ToArray();
            }

            /// <summary>
            /// Lists the eleven public header properties in the order reflection returns them, then
            /// a separator line. size and the cache are private fields, so they are skipped.
            /// </summary>
            public override string ToString()
            {
                if (_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }
                sb.AppendLine("----------------------------------------------------------------------");

                return sb.ToString();
            }
        }

        /// <summary>
        /// 7-byte header at the start of a block: a 4-byte magic number, a 1-byte layout and a
        /// 2-byte length. Parse and ToByteArray use the same widths and order. On a little-endian
        /// host, parsing ToByteArray's output from index 0 restores the same values and leaves
        /// index at 7.
        /// </summary>
        public class BlockPreamble
        {
            public BlockPreamble()
            {
                magicNumber = 0;
                layout = 0x00;
                length = 0x0000;
            }

            /// <summary>
            /// Reads the three fields at index and leaves index on the first byte after the header,
            /// ready for the block's body. If the array is too short, one of the helpers throws,
            /// and any fields read before that keep their new values.
            /// </summary>
            public void Parse(ref byte[] block, ref int index)
            {
                // Read as a signed Int32 and cast here, while ToByteArray writes it as UInt32.
                // Both use 4 bytes, so the bit pattern survives the round trip.
                magicNumber = (MagicNumber)ParseInt32(ref block, ref index);
                layout = ParseByte(ref block, ref index);
                length = ParseUInt16(ref block, ref index);
            }

            public MagicNumber magicNumber { get; set; }
            public byte layout { get; set; }
            public UInt16 length { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            public byte[] ToByteArray()
            {
                MemoryStream mem = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(mem);

                writer.Write((UInt32)magicNumber);
                writer.Write(layout);
                writer.Write(length);

                return mem.ToArray();
            }

            /// <summary>
            /// Same dump as the other ToString overrides, except that each line ends with an extra
            /// space.
            /// </summary>
            public override string ToString()
            {
                if (_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString() + " ");
                }
                sb.AppendLine("----------------------------------------------------------------------");

                return sb.ToString();
            }

        }
    }
}
