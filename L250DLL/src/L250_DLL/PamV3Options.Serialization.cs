/*
 * Converts the device option block between packet bytes and the fields of PamV3Options, and
 * renders the options as text for comparison. ParseBlock walks pkt.block with one running offset.
 * It hands that offset by reference to every Parse helper and to nested objects such as the
 * preamble, test records, grace periods and DST dates, so each read starts where the previous one
 * ended. ToByteArray writes the same fields in the same order through a BinaryWriter, then a flags
 * byte and a zero-filled tail. Any field added, removed or retyped must therefore change both
 * methods at the same position. Equals compares two objects by the text ToString builds from their
 * public properties through reflection.
 */
using PlusDeviceHandler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace L250_DLL
{
    public partial class Protocol
    {
        /// <summary>
        /// Options that are uploaded to the PAM as part of the upload in the InitModule,
        /// </summary>
        public partial class PamV3Options
        {
            /// <summary>
            /// No values are assigned, so LOW, MEDIUM and HIGH are 0, 1 and 2. They travel as one
            /// byte through ParseByte and the (byte) cast in ToByteArray.
            /// </summary>
            public enum ImageSize
            {
                LOW,
                MEDIUM,
                HIGH
            }
            /// <summary>
            /// The explicit values 10, 25 and 75 are the raw bytes stored in the block. A parsed
            /// byte with any other value still casts into this enum as an unnamed value and is
            /// written back unchanged.
            /// </summary>
            public enum ImageCompression
            {
                LOW = 10,
                STANDARD = 25,
                HIGH = 75,
            }
            /// <summary>
            /// Parse the block from the given general response packet.
            /// Same as Options constrcutor, except we don't need to parse the command code.
            /// </summary>
            /// <param name="pkt">Input packet.</param>
            public void ParseBlock(ref GenericPkt pkt)
            {
                // Single cursor into pkt.block for the whole method. Every helper and nested Parse
                // call advances it, so reading one field with the wrong width shifts every field
                // after it.
                int offset = 0;
                // The preamble comes first because ToByteArray writes it first. Its Parse call
                // consumes its own bytes and leaves offset at the first image mask.
                preamble.Parse(ref pkt.block, ref offset);    // parse the preamble
                // Thirty-two image masks, each read with ParseUInt32, in numeric order.
                // ToByteArray writes the matching uint fields in the same order, so the two lists
                // must stay aligned one for one.
                eventImageMask1 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask2 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask3 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask4 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask5 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask6 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask7 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask8 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask9 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask10 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask11 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask12 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask13 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask14 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask15 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask16 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask17 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask18 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask19 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask20 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask21 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask22 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask23 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask24 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask25 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask26 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask27 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask28 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask29 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask30 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask31 = ParseUInt32(ref pkt.block, ref offset);
                eventImageMask32 = ParseUInt32(ref pkt.block, ref offset);
                // Thirty-two transmit masks follow immediately after the image masks, in the same
                // numeric order and with the same width.
                eventTransmitMask1 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask2 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask3 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask4 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask5 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask6 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask7 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask8 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask9 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask10 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask11 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask12 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask13 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask14 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask15 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask16 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask17 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask18 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask19 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask20 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask21 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask22 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask23 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask24 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask25 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask26 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask27 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask28 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask29 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask30 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask31 = ParseUInt32(ref pkt.block, ref offset);
                eventTransmitMask32 = ParseUInt32(ref pkt.block, ref offset);
                // Two minute counts and a second count, each read as a 32-bit value and matched by
                // uint writes in ToByteArray.
                dailyServerPingMinutes = ParseUInt32(ref pkt.block, ref offset);
                failedServerPingMinutes = ParseUInt32(ref pkt.block, ref offset);
                statusUpdateSeconds = ParseUInt32(ref pkt.block, ref offset);
                // The port is the only two-byte value in this group. It is read with ParseUInt16
                // so the following booleans start at the right byte.
                serverPort = ParseUInt16(ref pkt.block, ref offset);
                // Each ParseBool reads one flag, and ToByteArray writes it back with
                // BinaryWriter's bool overload, which emits one byte of 0 or 1.
                gpsEnabled = ParseBool(ref pkt.block, ref offset);
                cellularEnabled = ParseBool(ref pkt.block, ref offset);
                wdmsDebug = ParseBool(ref pkt.block, ref offset);
                filesysDebug = ParseBool(ref pkt.block, ref offset);
                serialDebug = ParseBool(ref pkt.block, ref offset);
                storeGps = ParseBool(ref pkt.block, ref offset);
                // Read as a raw byte and cast, with no check against the named ImageCompression
                // values.
                jpegCompressionRatio = (ImageCompression)ParseByte(ref pkt.block, ref offset);
                ledHeartbeatEnabled = ParseBool(ref pkt.block, ref offset);
                // The same single-byte cast applies to ImageSize. A byte of 1, for example,
                // becomes MEDIUM.
                imageSize = (ImageSize)ParseByte(ref pkt.block, ref offset);
                imageFooterEnabled = ParseBool(ref pkt.block, ref offset);
                systemLogEnabled = ParseBool(ref pkt.block, ref offset);
                roamingEnabled = ParseBool(ref pkt.block, ref offset);
                // The number of test records consumed is programTests.Length. The arrays must
                // already hold the same number of elements the device sends, since ToByteArray
                // loops over the same lengths.
                for (int i = 0; i < programTests.Length; i++)
                    programTests[i].Parse(ref pkt.block, ref offset);
                // Random test records follow all program test records, with the count taken from
                // randomTests.Length.
                for (int i = 0; i < randomTests.Length; i++)
                    randomTests[i].Parse(ref pkt.block, ref offset);
                // The face and image confirmation settings end the original layout. The attempt
                // count is one byte and the timeout two.
                humanFaceDetection = ParseBool(ref pkt.block, ref offset);
                clientFaceRecognition = ParseBool(ref pkt.block, ref offset);
                imageConfirmationAttempts = ParseByte(ref pkt.block, ref offset);
                enableManualAlcoholTest = ParseBool(ref pkt.block, ref offset);
                imageConfirmationTimeout = ParseUInt16(ref pkt.block, ref offset);

                // lab-5 updates
                warnLevel                 = ParseUInt32(ref pkt.block, ref offset);
                // The three levels are read as 32-bit values, matching the uint writes in
                // ToByteArray.
                failLevel                 = ParseUInt32(ref pkt.block, ref offset);
                highBacLevel              = ParseUInt32(ref pkt.block, ref offset);
                highBracEnabled           = ParseBool(ref pkt.block, ref offset);
                // Both abort and violation limits are single bytes, so each holds 0 to 255.
                maxAborts                 = ParseByte(ref pkt.block, ref offset);
                maxVio                    = ParseByte(ref pkt.block, ref offset);
                // Each grace period and reset or reminder setting parses itself from the shared
                // offset. Their order here must equal the order of their ToByteArray calls further
                // down.
                gracePeriodFailure.Parse(ref pkt.block, ref offset);
                gracePeriodServiceDate.Parse(ref pkt.block, ref offset);
                gracePeriodEventLogFull.Parse(ref pkt.block, ref offset);
                gracePeriodViolation.Parse(ref pkt.block, ref offset);
                maxAttemptsResetSetting.Parse(ref pkt.block, ref offset);
                periodServiceReminder.Parse(ref pkt.block, ref offset);
                // The HUM mode, language, date format and time format are each one byte cast to
                // its enum, with no range check.
                humEnabled                = (HumMethod) ParseByte(ref pkt.block, ref offset);
                audioLevel                = ParseByte(ref pkt.block, ref offset);
                languageSelect            = (LanguageSetting) ParseByte(ref pkt.block, ref offset);
                L250_dateFormat                  = (DateFormat)ParseByte(ref pkt.block, ref offset);
                L250_timeFormat                  = (TimeFormat)ParseByte(ref pkt.block, ref offset);
                // The hour-level time zone is a single byte here. A separate minutes byte,
                // timeZoneMinutes, appears much later in the block.
                timeZone                  = ParseByte(ref pkt.block, ref offset);
                // The run of breath, temperature and display flags below is one byte per flag, in
                // this exact order.
                enableBreathTempAbort     = ParseBool(ref pkt.block, ref offset);
                dstEnabled                = ParseBool(ref pkt.block, ref offset);
                highCellTempAbort         = ParseBool(ref pkt.block, ref offset);
                logBreathTempData         = ParseBool(ref pkt.block, ref offset);
                fcBreathSignatureAbortEnable            = ParseBool(ref pkt.block, ref offset);
                humOverrideBreathSignatureAbort      = ParseBool(ref pkt.block, ref offset);
                oneValidBreathSignatureAcceptsSample    = ParseBool(ref pkt.block, ref offset);
                dispPassBrac              = ParseBool(ref pkt.block, ref offset);
                dispWarnBrac              = ParseBool(ref pkt.block, ref offset);
                dispFailBrac              = ParseBool(ref pkt.block, ref offset);
                bracDisplayType           = (BracDisplayFormat) ParseByte(ref pkt.block, ref offset);
                // Two 32-bit second counts followed by two 16-bit ones. The mix of widths is why
                // each helper must match the field's write overload.
                mabtWaitAbortsTimeSec     = ParseUInt32(ref pkt.block, ref offset);
                blowWaitSec               = ParseUInt32(ref pkt.block, ref offset);
                initialFailWaitSec        = ParseUInt16(ref pkt.block, ref offset);
                abortIntervalSec          = ParseUInt16(ref pkt.block, ref offset);
                // A four-byte floating point value, written back with BinaryWriter's float
                // overload.
                minBreathSampleVolume     = ParseFloat(ref pkt.block, ref offset);
                overrideBypassSetting     = (OverrideSetting) ParseByte(ref pkt.block, ref offset);
                // The vehicle id is an eight-byte value, and the jurisdiction id that follows is
                // two bytes.
                vehicleId                 = ParseUInt64(ref pkt.block, ref offset);
                jurisdictionId            = ParseUInt16(ref pkt.block, ref offset);
                // Grace periods for failed and refused program and random tests, each parsed by
                // its own object.
                gracePeriodProgramTestFailed.Parse(ref pkt.block, ref offset);
                gracePeriodProgramTestRefused.Parse(ref pkt.block, ref offset);
                gracePeriodRandomTestFailed.Parse(ref pkt.block, ref offset);
                gracePeriodRandomTestRefused.Parse(ref pkt.block, ref offset);
                // These four flags select which test violations count toward the overall total,
                // followed by one-byte limits for each kind.
                vioProgramTestFailedCountToOverall     = ParseBool(ref pkt.block, ref offset);
                vioProgramTestRefusedCountToOverall    = ParseBool(ref pkt.block, ref offset);
                vioRandomTestFailedCountToOverall      = ParseBool(ref pkt.block, ref offset);
                vioRandomTestRefusedCountToOverall     = ParseBool(ref pkt.block, ref offset);
                maxVioProgramTestFailed   = ParseByte(ref pkt.block, ref offset);
                maxVioProgramTestRefused  = ParseByte(ref pkt.block, ref offset);
                maxVioRandomTestFailed    = ParseByte(ref pkt.block, ref offset);
                maxVioRandomTestRefused   = ParseByte(ref pkt.block, ref offset);
                // Alert flags per violation type, then the remaining single-byte behaviour
                // switches up to recallAfterBypass.
                alertRecordedViolation            = ParseBool(ref pkt.block, ref offset);
                alertRecordedProgramTestFailed    = ParseBool(ref pkt.block, ref offset);
                alertRecordedProgramTestRefused   = ParseBool(ref pkt.block, ref offset);
                alertRecordedRandomTestFailed     = ParseBool(ref pkt.block, ref offset);
                alertRecordedRandomTestRefused    = ParseBool(ref pkt.block, ref offset);
                quickTestEnabled                  = ParseBool(ref pkt.block, ref offset);
                bracCompensationEnabled           = ParseBool(ref pkt.block, ref offset);
                adjustInternalCalOnStability      = ParseBool(ref pkt.block, ref offset);
                abortIfSuckAfterTest              = ParseBool(ref pkt.block, ref offset);
                alwaysPlayVioAlert                = ParseBool(ref pkt.block, ref offset);
                emiCorrectionAbortEnabled         = ParseBool(ref pkt.block, ref offset);
                recallAfterBypass                 = ParseBool(ref pkt.block, ref offset);
                // The bypass grace period comes first, followed by current and next DST start and
                // end values, each parsing its own bytes.
                gracePeriodAfterBypass.Parse(ref pkt.block, ref offset);
                dstStartCurrent.Parse(ref pkt.block, ref offset);
                dstEndCurrent.Parse(ref pkt.block, ref offset);
                dstStartNext.Parse(ref pkt.block, ref offset);
                dstEndNext.Parse(ref pkt.block, ref offset);
                // The minutes part of the time zone is one byte, separate from the timeZone byte
                // read earlier.
                timeZoneMinutes                   = ParseByte(ref pkt.block, ref offset);
                // Ten pairs follow, each a two-byte event value then a one-byte per-minute count.
                // Each pair is three bytes, so the ten pairs take thirty bytes, assuming the
                // helpers read two and one bytes.
                repeatedEventRecallEvent1         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin1     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent2         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin2     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent3         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin3     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent4         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin4     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent5         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin5     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent6         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin6     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent7         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin7     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent8         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin8     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent9         = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin9     = ParseByte(ref pkt.block, ref offset);
                repeatedEventRecallEvent10        = ParseUInt16(ref pkt.block, ref offset);
                repeatedEventRecallNumPerMin10    = ParseByte(ref pkt.block, ref offset);
                // The last two plain flags come before the packed flags byte.
                networkTimeSync                   = ParseBool(ref pkt.block, ref offset);
                cellTriangulationEnabled          = ParseBool(ref pkt.block, ref offset);
                // Only bit 0 of this byte is used; all other bits are ignored. A byte of 0x03, for
                // example, gives warnAsFail true, and ToByteArray writes it back as 0x01.
                byte b = ParseByte(ref pkt.block, ref offset);
                warnAsFail = (b & 0x1) != 0;                                    // bit 0 is warn as fail
            }

            /// <summary>
            /// Option data stored as a byte array.
            /// </summary>
            /// <returns>Option as a byte array.</returns>
            public byte[] ToByteArray()
            {
                // The stream collects every write. Its full contents become the returned array.
                using (MemoryStream ms = new MemoryStream())
                {
                    // BinaryWriter picks the width from each field's C# type: bool is one byte,
                    // ushort two, uint and float four, ulong eight. Integers are little-endian.
                    BinaryWriter writer = new BinaryWriter(ms);
                    // The preamble supplies its own bytes first, mirroring ParseBlock.
                    writer.Write(preamble.ToByteArray());
                    // Image masks 1 to 32, then transmit masks 1 to 32, exactly as ParseBlock
                    // reads them.
                    writer.Write(eventImageMask1);
                    writer.Write(eventImageMask2);
                    writer.Write(eventImageMask3);
                    writer.Write(eventImageMask4);
                    writer.Write(eventImageMask5);
                    writer.Write(eventImageMask6);
                    writer.Write(eventImageMask7);
                    writer.Write(eventImageMask8);
                    writer.Write(eventImageMask9);
                    writer.Write(eventImageMask10);
                    writer.Write(eventImageMask11);
                    writer.Write(eventImageMask12);
                    writer.Write(eventImageMask13);
                    writer.Write(eventImageMask14);
                    writer.Write(eventImageMask15);
                    writer.Write(eventImageMask16);
                    writer.Write(eventImageMask17);
                    writer.Write(eventImageMask18);
                    writer.Write(eventImageMask19);
                    writer.Write(eventImageMask20);
                    writer.Write(eventImageMask21);
                    writer.Write(eventImageMask22);
                    writer.Write(eventImageMask23);
                    writer.Write(eventImageMask24);
                    writer.Write(eventImageMask25);
                    writer.Write(eventImageMask26);
                    writer.Write(eventImageMask27);
                    writer.Write(eventImageMask28);
                    writer.Write(eventImageMask29);
                    writer.Write(eventImageMask30);
                    writer.Write(eventImageMask31);
                    writer.Write(eventImageMask32);
                    writer.Write(eventTransmitMask1);
                    writer.Write(eventTransmitMask2);
                    writer.Write(eventTransmitMask3);
                    writer.Write(eventTransmitMask4);
                    writer.Write(eventTransmitMask5);
                    writer.Write(eventTransmitMask6);
                    writer.Write(eventTransmitMask7);
                    writer.Write(eventTransmitMask8);
                    writer.Write(eventTransmitMask9);
                    writer.Write(eventTransmitMask10);
                    writer.Write(eventTransmitMask11);
                    writer.Write(eventTransmitMask12);
                    writer.Write(eventTransmitMask13);
                    writer.Write(eventTransmitMask14);
                    writer.Write(eventTransmitMask15);
                    writer.Write(eventTransmitMask16);
                    writer.Write(eventTransmitMask17);
                    writer.Write(eventTransmitMask18);
                    writer.Write(eventTransmitMask19);
                    writer.Write(eventTransmitMask20);
                    writer.Write(eventTransmitMask21);
                    writer.Write(eventTransmitMask22);
                    writer.Write(eventTransmitMask23);
                    writer.Write(eventTransmitMask24);
                    writer.Write(eventTransmitMask25);
                    writer.Write(eventTransmitMask26);
                    writer.Write(eventTransmitMask27);
                    writer.Write(eventTransmitMask28);
                    writer.Write(eventTransmitMask29);
                    writer.Write(eventTransmitMask30);
                    writer.Write(eventTransmitMask31);
                    writer.Write(eventTransmitMask32);
                    // Timing and port values, then the one-byte flags, in ParseBlock order.
                    writer.Write(dailyServerPingMinutes);
                    writer.Write(failedServerPingMinutes);
                    writer.Write(statusUpdateSeconds);
                    writer.Write(serverPort);
                    writer.Write(gpsEnabled);
                    writer.Write(cellularEnabled);
                    writer.Write(wdmsDebug);
                    writer.Write(filesysDebug);
                    writer.Write(serialDebug);
                    writer.Write(storeGps);
                    // The cast is needed because BinaryWriter has no enum overload. It also keeps
                    // the value to one byte to match ParseByte.
                    writer.Write((byte)jpegCompressionRatio);
                    writer.Write(ledHeartbeatEnabled);
                    writer.Write((byte)imageSize);
                    writer.Write(imageFooterEnabled);
                    writer.Write(systemLogEnabled);
                    writer.Write(roamingEnabled);
                    // Each record writes its own byte array, looping over the same array lengths
                    // ParseBlock used.
                    for (int i = 0; i < programTests.Length; i++)
                        writer.Write(programTests[i].ToByteArray());
                    for (int i = 0; i < randomTests.Length; i++)
                        writer.Write(randomTests[i].ToByteArray());
                    writer.Write(humanFaceDetection);
                    writer.Write(clientFaceRecognition);
                    writer.Write(imageConfirmationAttempts);
                    writer.Write(enableManualAlcoholTest);
                    writer.Write(imageConfirmationTimeout);

                    // lab-5 settings
                    writer.Write(warnLevel);
                    // The levels are written as 32-bit values to match the ParseUInt32 reads.
                    writer.Write(failLevel);
                    writer.Write(highBacLevel);
                    writer.Write(highBracEnabled);
                    writer.Write(maxAborts);
                    writer.Write(maxVio);
                    // Nested settings contribute their own byte arrays, in the same order as their
                    // Parse calls.
                    writer.Write(gracePeriodFailure.ToByteArray());
                    writer.Write(gracePeriodServiceDate.ToByteArray());
                    writer.Write(gracePeriodEventLogFull.ToByteArray());
                    writer.Write(gracePeriodViolation.ToByteArray());
                    writer.Write(maxAttemptsResetSetting.ToByteArray());
                    writer.Write(periodServiceReminder.ToByteArray());
                    // Each enum is cast to byte for the same reason as the image settings above.
                    writer.Write((byte) humEnabled);
                    writer.Write(audioLevel);
                    writer.Write((byte)languageSelect);
                    writer.Write((byte) L250_dateFormat);
                    writer.Write((byte) L250_timeFormat);
                    writer.Write(timeZone);
                    writer.Write(enableBreathTempAbort);
                    writer.Write(dstEnabled);
                    writer.Write(highCellTempAbort);
                    writer.Write(logBreathTempData);
                    writer.Write(fcBreathSignatureAbortEnable);
                    writer.Write(humOverrideBreathSignatureAbort);
                    writer.Write(oneValidBreathSignatureAcceptsSample);
                    writer.Write(dispPassBrac);
                    writer.Write(dispWarnBrac);
                    writer.Write(dispFailBrac);
                    writer.Write((byte) bracDisplayType);
                    // Two four-byte second counts, then two two-byte ones. Changing a field's type
                    // here changes its width and shifts every later field.
                    writer.Write(mabtWaitAbortsTimeSec);
                    writer.Write(blowWaitSec);
                    writer.Write(initialFailWaitSec);
                    writer.Write(abortIntervalSec);
                    // The float is written as four bytes.
                    writer.Write(minBreathSampleVolume);
                    writer.Write((byte) overrideBypassSetting);
                    // The vehicle id takes eight bytes and the jurisdiction id two.
                    writer.Write(vehicleId);
                    writer.Write(jurisdictionId);
                    // The remaining grace periods, violation rules and alert flags follow
                    // ParseBlock's order one for one.
                    writer.Write(gracePeriodProgramTestFailed.ToByteArray());
                    writer.Write(gracePeriodProgramTestRefused.ToByteArray());
                    writer.Write(gracePeriodRandomTestFailed.ToByteArray());
                    writer.Write(gracePeriodRandomTestRefused.ToByteArray());
                    writer.Write(vioProgramTestFailedCountToOverall);
                    writer.Write(vioProgramTestRefusedCountToOverall);
                    writer.Write(vioRandomTestFailedCountToOverall);
                    writer.Write(vioRandomTestRefusedCountToOverall);
                    writer.Write(maxVioProgramTestFailed);
                    writer.Write(maxVioProgramTestRefused);
                    writer.Write(maxVioRandomTestFailed);
                    writer.Write(maxVioRandomTestRefused);
                    writer.Write(alertRecordedViolation);
                    writer.Write(alertRecordedProgramTestFailed);
                    writer.Write(alertRecordedProgramTestRefused);
                    writer.Write(alertRecordedRandomTestFailed);
                    writer.Write(alertRecordedRandomTestRefused);
                    writer.Write(quickTestEnabled);
                    writer.Write(bracCompensationEnabled);
                    writer.Write(adjustInternalCalOnStability);
                    writer.Write(abortIfSuckAfterTest);
                    writer.Write(alwaysPlayVioAlert);
                    writer.Write(emiCorrectionAbortEnabled);
                    writer.Write(recallAfterBypass);
                    writer.Write(gracePeriodAfterBypass.ToByteArray());
                    // The DST values are written in current start, current end, next start, next
                    // end order.
                    writer.Write(dstStartCurrent.ToByteArray());
                    writer.Write(dstEndCurrent.ToByteArray());
                    writer.Write(dstStartNext.ToByteArray());
                    writer.Write(dstEndNext.ToByteArray());
                    writer.Write(timeZoneMinutes);
                    // Ten event and per-minute pairs, event first in each pair, as ParseBlock
                    // expects.
                    writer.Write(repeatedEventRecallEvent1);
                    writer.Write(repeatedEventRecallNumPerMin1);
                    writer.Write(repeatedEventRecallEvent2);
                    writer.Write(repeatedEventRecallNumPerMin2);
                    writer.Write(repeatedEventRecallEvent3);
                    writer.Write(repeatedEventRecallNumPerMin3);
                    writer.Write(repeatedEventRecallEvent4);
                    writer.Write(repeatedEventRecallNumPerMin4);
                    writer.Write(repeatedEventRecallEvent5);
                    writer.Write(repeatedEventRecallNumPerMin5);
                    writer.Write(repeatedEventRecallEvent6);
                    writer.Write(repeatedEventRecallNumPerMin6);
                    writer.Write(repeatedEventRecallEvent7);
                    writer.Write(repeatedEventRecallNumPerMin7);
                    writer.Write(repeatedEventRecallEvent8);
                    writer.Write(repeatedEventRecallNumPerMin8);
                    writer.Write(repeatedEventRecallEvent9);
                    writer.Write(repeatedEventRecallNumPerMin9);
                    writer.Write(repeatedEventRecallEvent10);
                    writer.Write(repeatedEventRecallNumPerMin10);
                    writer.Write(networkTimeSync);
                    writer.Write(cellTriangulationEnabled);
                    // Packs the flags byte with warnAsFail in bit 0. Every other bit is written as
                    // zero, so no other value set in that byte survives a read and write.
                    byte b = 0;
                    b |= (byte)((warnAsFail ? 1 : 0) << 0);
                    writer.Write(b);
                    // A new byte array is all zeros, so this appends 29 zero bytes after the flags
                    // byte. ParseBlock stops at the flags byte and never reads them.
                    byte[] byteArray = new byte[29];
                    writer.Write(byteArray);
                    // ToArray copies only the bytes actually written, not the stream's spare
                    // capacity.
                    return ms.ToArray();
                }
            }
            /// <summary>
            /// This is an overload taking the other object by reference. It does not override
            /// object.Equals, so collections and the == operator do not use it.
            /// </summary>
            public bool Equals(ref PamV3Options opt)
            {
                // A null argument is unequal. Otherwise two objects match when their ToString
                // dumps are identical, so the result depends on every public property's text form.
                if (opt == null)
                    return false;
                else if (this.ToString() == opt.ToString())
                    return true;
                else return false;
            }



            /// <summary>
            /// Builds a multi-line dump of all public properties through reflection. Equals relies
            /// on it, so a change to the format changes what counts as equal.
            /// </summary>
            public override string ToString()
            {
                // The property list is fetched once and reused on later calls.
                if (_PropertyInfos == null)
                {
                    _PropertyInfos = this.GetType().GetProperties();
                }

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    // A null property value is printed as "(null)" instead of throwing.
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // Collections other than strings are expanded, because their own ToString
                    // usually shows only the type name.
                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        // Elements are listed from index 0. A two-element array, for example,
                        // prints its summary line, then lines starting "0: " and "1: ".
                        int index = 0;
                        foreach (var v in (value as System.Collections.IEnumerable))
                        {
                            sb.AppendLine(index++ + ": " + v.ToString());
                        }
                    }

                }
                // A dashed line ends each dump, so several dumps written one after another stay
                // apart.
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
    }
}
