/*
 * Builds PamV3Options objects in one of two ways: the parameterless constructor sets every option
 * to a fixed default, and the copy constructor takes every option from an existing instance. The
 * 32 event image masks and 32 event transmit masks get their defaults from two 32-entry arrays,
 * where array index 0 feeds the field numbered 1 and index 31 feeds the field numbered 32. The
 * program and random test arrays are sized from NUM_PROGRAM_TESTS and NUM_RANDOM_TESTS, and each
 * slot gets its own object. In the copy, DateTime250 values and test-time entries are rebuilt
 * through their own constructors, while numeric, boolean and enum fields are assigned directly.
 * Both constructors list every field by hand, so a new option has to be added to each of them.
 */
using PlusDeviceHandler;
using System.Reflection;
using static L250_DLL.Protocol;

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class PamV3Options
        {
            #region DefaultFields
            /// <summary>
            /// Defaults for eventImageMask1 through eventImageMask32, read by position in the
            /// parameterless constructor: entry 0 goes to eventImageMask1 and entry 31 to
            /// eventImageMask32. The array must keep at least 32 entries, or that constructor
            /// throws IndexOutOfRangeException. readonly only stops the field from being
            /// reassigned; the elements can still be changed. These are instance fields, so every
            /// PamV3Options allocates its own copy of both tables.
            /// </summary>
            readonly uint[] DEFAULT_IMAGE_MASK = [
                0x54a3f000,
                0x7101100d,
                0x00000120,
                0x00024800,
                0x00000000,
                0x00000000,
                0x00000080,
                0x08000000,
                0x00002200,
                0x0020004c,
                0x02520000,
                0x00000034,
                0x80000000,
                0x2a000007,
                0x00000002,
                0xb4000000,
                0x00000001,
                0x08000000,
                0x00400200,
                0x00000000,
                0x00000000,
                0x08000000,
                0x00000000,
                0x00000000,
                0x00000000,
                0x08000000,
                0x00000000,
                0x00000000,
                0x00000000,
                0x08000000,
                0x00000000,
                0x00000000
            ];
            /// <summary>
            /// Defaults for eventTransmitMask1 through eventTransmitMask32, with the same
            /// index-to-field mapping as the image mask table. Every entry has all 32 bits set, so
            /// by default no bit in any transmit mask is cleared.
            /// </summary>
            readonly uint[] DEFAULT_TRANSMIT_MASK = [
                0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff,
                0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff,
                0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff,
                0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff,
                0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff,
                0xffffffff, 0xffffffff
            ];

            #endregion

            #region PropertyInfos
            /// <summary>
            /// Reflection metadata cache, declared as an array of PropertyInfo. It starts as null,
            /// and neither constructor here assigns it, so any code that reads it has to handle
            /// null or fill it first.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;
            #endregion

            /// <summary>
            /// Sets every option to a fixed default value. The preamble is set first, then the two
            /// mask groups from the default tables, then the scalar, enum and DateTime250 options.
            /// The test-time arrays are created with one fresh object in each slot.
            /// </summary>
            public PamV3Options() {
                // A new BlockPreamble is created for each instance and given the magic number,
                // length and layout values shown. The copy constructor reuses the source's
                // preamble value instead of building a new one.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_CAMERA_ENGINEERING;
                preamble.length = 839;
                preamble.layout = 1;
                // Each image mask field takes the entry one below its own number, so
                // eventImageMask1 reads index 0. Changing the table order changes which field gets
                // which bits.
                eventImageMask1 = DEFAULT_IMAGE_MASK[0];
                eventImageMask2 = DEFAULT_IMAGE_MASK[1];
                eventImageMask3 = DEFAULT_IMAGE_MASK[2];
                eventImageMask4 = DEFAULT_IMAGE_MASK[3];
                eventImageMask5 = DEFAULT_IMAGE_MASK[4];
                eventImageMask6 = DEFAULT_IMAGE_MASK[5];
                eventImageMask7 = DEFAULT_IMAGE_MASK[6];
                eventImageMask8 = DEFAULT_IMAGE_MASK[7];
                eventImageMask9 = DEFAULT_IMAGE_MASK[8];
                eventImageMask10 = DEFAULT_IMAGE_MASK[9];
                eventImageMask11 = DEFAULT_IMAGE_MASK[10];
                eventImageMask12 = DEFAULT_IMAGE_MASK[11];
                eventImageMask13 = DEFAULT_IMAGE_MASK[12];
                eventImageMask14 = DEFAULT_IMAGE_MASK[13];
                eventImageMask15 = DEFAULT_IMAGE_MASK[14];
                eventImageMask16 = DEFAULT_IMAGE_MASK[15];
                eventImageMask17 = DEFAULT_IMAGE_MASK[16];
                eventImageMask18 = DEFAULT_IMAGE_MASK[17];
                eventImageMask19 = DEFAULT_IMAGE_MASK[18];
                eventImageMask20 = DEFAULT_IMAGE_MASK[19];
                eventImageMask21 = DEFAULT_IMAGE_MASK[20];
                eventImageMask22 = DEFAULT_IMAGE_MASK[21];
                eventImageMask23 = DEFAULT_IMAGE_MASK[22];
                eventImageMask24 = DEFAULT_IMAGE_MASK[23];
                eventImageMask25 = DEFAULT_IMAGE_MASK[24];
                eventImageMask26 = DEFAULT_IMAGE_MASK[25];
                eventImageMask27 = DEFAULT_IMAGE_MASK[26];
                eventImageMask28 = DEFAULT_IMAGE_MASK[27];
                eventImageMask29 = DEFAULT_IMAGE_MASK[28];
                eventImageMask30 = DEFAULT_IMAGE_MASK[29];
                eventImageMask31 = DEFAULT_IMAGE_MASK[30];
                eventImageMask32 = DEFAULT_IMAGE_MASK[31];
                // Same index-to-field pattern as the image masks. Because every default transmit
                // entry is identical, a misordered assignment here would not show up in the
                // results, although one would in the image masks.
                eventTransmitMask1 = DEFAULT_TRANSMIT_MASK[0];
                eventTransmitMask2 = DEFAULT_TRANSMIT_MASK[1];
                eventTransmitMask3 = DEFAULT_TRANSMIT_MASK[2];
                eventTransmitMask4 = DEFAULT_TRANSMIT_MASK[3];
                eventTransmitMask5 = DEFAULT_TRANSMIT_MASK[4];
                eventTransmitMask6 = DEFAULT_TRANSMIT_MASK[5];
                eventTransmitMask7 = DEFAULT_TRANSMIT_MASK[6];
                eventTransmitMask8 = DEFAULT_TRANSMIT_MASK[7];
                eventTransmitMask9 = DEFAULT_TRANSMIT_MASK[8];
                eventTransmitMask10 = DEFAULT_TRANSMIT_MASK[9];
                eventTransmitMask11 = DEFAULT_TRANSMIT_MASK[10];
                eventTransmitMask12 = DEFAULT_TRANSMIT_MASK[11];
                eventTransmitMask13 = DEFAULT_TRANSMIT_MASK[12];
                eventTransmitMask14 = DEFAULT_TRANSMIT_MASK[13];
                eventTransmitMask15 = DEFAULT_TRANSMIT_MASK[14];
                eventTransmitMask16 = DEFAULT_TRANSMIT_MASK[15];
                eventTransmitMask17 = DEFAULT_TRANSMIT_MASK[16];
                eventTransmitMask18 = DEFAULT_TRANSMIT_MASK[17];
                eventTransmitMask19 = DEFAULT_TRANSMIT_MASK[18];
                eventTransmitMask20 = DEFAULT_TRANSMIT_MASK[19];
                eventTransmitMask21 = DEFAULT_TRANSMIT_MASK[20];
                eventTransmitMask22 = DEFAULT_TRANSMIT_MASK[21];
                eventTransmitMask23 = DEFAULT_TRANSMIT_MASK[22];
                eventTransmitMask24 = DEFAULT_TRANSMIT_MASK[23];
                eventTransmitMask25 = DEFAULT_TRANSMIT_MASK[24];
                eventTransmitMask26 = DEFAULT_TRANSMIT_MASK[25];
                eventTransmitMask27 = DEFAULT_TRANSMIT_MASK[26];
                eventTransmitMask28 = DEFAULT_TRANSMIT_MASK[27];
                eventTransmitMask29 = DEFAULT_TRANSMIT_MASK[28];
                eventTransmitMask30 = DEFAULT_TRANSMIT_MASK[29];
                eventTransmitMask31 = DEFAULT_TRANSMIT_MASK[30];
                eventTransmitMask32 = DEFAULT_TRANSMIT_MASK[31];
                // The interval names carry their unit, so 1440 minutes is 24 hours.
                // failedServerPingMinutes at 4320 is three times that, which is 72 hours.
                // statusUpdateSeconds at 60 is one minute.
                dailyServerPingMinutes = 1440u;
                failedServerPingMinutes = 4320u;
                statusUpdateSeconds = 60u;
                gpsEnabled = true;
                cellularEnabled = true;
                serverPort = 8585;
                wdmsDebug = false;
                filesysDebug = false;
                serialDebug = false;
                storeGps = false;
                // Some enum values are fully qualified through Protocol.PamV3Options, while others
                // further down, such as OverrideSetting, are named bare. The using static
                // directive at the top makes both forms resolve to the same types.
                jpegCompressionRatio = Protocol.PamV3Options.ImageCompression.STANDARD;
                ledHeartbeatEnabled = true;
                imageSize = Protocol.PamV3Options.ImageSize.LOW;
                imageFooterEnabled = true;
                systemLogEnabled = false;
                roamingEnabled = true;
                // The array length comes from NUM_PROGRAM_TESTS, and the loop puts a
                // default-constructed ProgramTestTime into every index from 0 to NUM_PROGRAM_TESTS
                // - 1. Callers can therefore index any slot without first creating an entry.
                programTests = new ProgramTestTime[NUM_PROGRAM_TESTS];
                for (int i = 0; i < programTests.Length; i++) programTests[i] = new ProgramTestTime();
                // Same treatment as the program tests, sized by NUM_RANDOM_TESTS and filled with
                // default RandomTestTime objects.
                randomTests = new RandomTestTime[NUM_RANDOM_TESTS];
                for (int i = 0; i < randomTests.Length; i++) randomTests[i] = new RandomTestTime();
                humanFaceDetection = false;
                clientFaceRecognition = false;
                // imageConfirmationAttempts defaults to 2 and imageConfirmationTimeout to 60. The
                // manual alcohol test is on by default, while face detection and face recognition
                // are off.
                imageConfirmationAttempts = 2;
                enableManualAlcoholTest = true;
                imageConfirmationTimeout = 60;
                // The defaults keep warnLevel at 200, below failLevel at 250, which is below
                // highBacLevel at 800. Neither constructor checks this ordering, so values set
                // later, or copied from another instance, can break it. highBracEnabled starts
                // false, so highBacLevel has a value even when that option is off.
                warnLevel = 200;
                failLevel = 250;
                highBacLevel = 800;
                highBracEnabled = false;
                // maxAborts and the overall maxVio both default to 5. The four per-category
                // violation limits below default to 255, which is much higher than the overall
                // limit.
                maxAborts = 5;
                maxVio = 5;
                maxVioProgramTestFailed = 255;
                maxVioProgramTestRefused = 255;
                maxVioRandomTestFailed = 255;
                maxVioRandomTestRefused = 255;
                // All four test-category flags start true. Together with maxVio at 5 and the
                // per-category limits at 255, this means the overall limit is the one reached
                // first under the defaults.
                vioProgramTestFailedCountToOverall = true;
                vioProgramTestRefusedCountToOverall = true;
                vioRandomTestFailedCountToOverall = true;
                vioRandomTestRefusedCountToOverall = true;
                // Each grace period here is a DateTime250 built from six integer arguments, and
                // the defaults differ only in which argument is nonzero. gracePeriodFailure and
                // gracePeriodEventLogFull put 3 in the third position, and gracePeriodServiceDate
                // and periodServiceReminder put 7 there. The five violation and test ones put 5
                // there. maxAttemptsResetSetting is the exception, with 4 in the fourth position
                // instead.
                gracePeriodFailure = new DateTime250(0, 0, 3, 0, 0, 0);
                gracePeriodServiceDate = new DateTime250(0, 0, 7, 0, 0, 0);
                gracePeriodEventLogFull = new DateTime250(0, 0, 3, 0, 0, 0);
                maxAttemptsResetSetting = new DateTime250(0, 0, 0, 4, 0, 0);
                gracePeriodViolation = new DateTime250(0, 0, 5, 0, 0, 0);
                gracePeriodProgramTestFailed = new DateTime250(0, 0, 5, 0, 0, 0);
                gracePeriodProgramTestRefused = new DateTime250(0, 0, 5, 0, 0, 0);
                gracePeriodRandomTestFailed = new DateTime250(0, 0, 5, 0, 0, 0);
                gracePeriodRandomTestRefused = new DateTime250(0, 0, 5, 0, 0, 0);
                periodServiceReminder = new DateTime250(0, 0, 7, 0, 0, 0);
                // Display and audio defaults are set from enum members and small integers. The
                // date and time format fields keep their L250_ prefix, which the copy constructor
                // repeats exactly.
                humEnabled = Protocol.HumMethod.CONTINUOUS;
                audioLevel = 7;
                languageSelect = Protocol.LanguageSetting.ENGLISH;
                L250_dateFormat = Protocol.DateFormat.MM_DD_YY;
                L250_timeFormat = Protocol.TimeFormat.AM_PM;
                // timeZone and timeZoneMinutes are set at separate points, and neither constructor
                // cross-checks them. dstEnabled is true by default even though the DST boundary
                // dates set further down are all identical.
                timeZone = 5;
                enableBreathTempAbort = false;
                dstEnabled = true;
                highCellTempAbort = true;
                logBreathTempData = false;
                fcBreathSignatureAbortEnable = true;
                humOverrideBreathSignatureAbort = true;
                oneValidBreathSignatureAcceptsSample = true;
                dispPassBrac = false;
                dispWarnBrac = false;
                dispFailBrac = false;
                bracDisplayType = Protocol.BracDisplayFormat.G_PER_210L;
                // The wait and interval names carry seconds as their unit, so 300 seconds is five
                // minutes. blowWaitSec is one minute, initialFailWaitSec is 45 seconds and
                // abortIntervalSec is 30 seconds.
                mabtWaitAbortsTimeSec = 300;
                blowWaitSec = 60;
                initialFailWaitSec = 45;
                abortIntervalSec = 30;
                // A float literal with the f suffix, set to 1.5. The copy constructor assigns it
                // directly, so no rounding happens between instances.
                minBreathSampleVolume = 1.5f;
                // OverrideSetting is named without a qualifier and resolves through the using
                // static directive on Protocol.
                overrideBypassSetting = OverrideSetting.BOTH_ENABLED;
                // vehicleId and jurisdictionId both start at 0, and nothing in the constructor
                // assigns them any other value.
                vehicleId = 0;
                jurisdictionId = 0;
                // Every alert-recorded flag, and most of the feature flags that follow, start
                // false.
                alertRecordedViolation = false;
                alertRecordedProgramTestFailed = false;
                alertRecordedProgramTestRefused = false;
                alertRecordedRandomTestFailed = false;
                alertRecordedRandomTestRefused = false;
                quickTestEnabled = false;
                bracCompensationEnabled = false;
                adjustInternalCalOnStability = false;
                abortIfSuckAfterTest = false;
                alwaysPlayVioAlert = false;
                emiCorrectionAbortEnabled = false;
                recallAfterBypass = false;
                // gracePeriodAfterBypass follows the same argument pattern as the grace periods
                // above, with 1 in the third position.
                gracePeriodAfterBypass = new DateTime250(0, 0, 1, 0, 0, 0);
                // All four DST boundary values default to the same DateTime250(0, 1, 1, 0, 0, 0).
                // The current and next start and end therefore coincide until other values are
                // assigned.
                dstStartCurrent = new DateTime250(0, 1, 1, 0, 0, 0);
                dstEndCurrent = new DateTime250(0, 1, 1, 0, 0, 0);
                dstStartNext = new DateTime250(0, 1, 1, 0, 0, 0);
                dstEndNext = new DateTime250(0, 1, 1, 0, 0, 0);
                timeZoneMinutes = 0;
                // Ten numbered pairs, each with an event value of 0 and a per-minute count of 255.
                // The pair number links an Event field to its NumPerMin field, so both halves of a
                // pair have to change together.
                repeatedEventRecallEvent1 = 0;
                repeatedEventRecallNumPerMin1 = 255;
                repeatedEventRecallEvent2 = 0;
                repeatedEventRecallNumPerMin2 = 255;
                repeatedEventRecallEvent3 = 0;
                repeatedEventRecallNumPerMin3 = 255;
                repeatedEventRecallEvent4 = 0;
                repeatedEventRecallNumPerMin4 = 255;
                repeatedEventRecallEvent5 = 0;
                repeatedEventRecallNumPerMin5 = 255;
                repeatedEventRecallEvent6 = 0;
                repeatedEventRecallNumPerMin6 = 255;
                repeatedEventRecallEvent7 = 0;
                repeatedEventRecallNumPerMin7 = 255;
                repeatedEventRecallEvent8 = 0;
                repeatedEventRecallNumPerMin8 = 255;
                repeatedEventRecallEvent9 = 0;
                repeatedEventRecallNumPerMin9 = 255;
                repeatedEventRecallEvent10 = 0;
                repeatedEventRecallNumPerMin10 = 255;
                // The last three flags default to false. warnAsFail is the final field set, and it
                // is also the final field copied in the copy constructor.
                networkTimeSync = false;
                cellTriangulationEnabled = false;
                warnAsFail = false;
            }
            /// <summary>
            /// Builds a field-by-field copy of opt. opt must not be null, since the first line
            /// reads opt.preamble and would throw NullReferenceException. The source's test arrays
            /// must also hold at least NUM_PROGRAM_TESTS and NUM_RANDOM_TESTS entries, or the copy
            /// loops below throw IndexOutOfRangeException.
            /// </summary>
            public PamV3Options(PamV3Options opt)
            {
                // The preamble is assigned directly from opt rather than rebuilt, unlike the
                // DateTime250 and test-time members further down.
                preamble = opt.preamble;
                // The arrays are sized from the constants, not from opt's array lengths. The
                // defaults placed here are replaced by copies of opt's entries in the loops
                // further down, which only need these arrays to exist with the right length.
                programTests = new ProgramTestTime[NUM_PROGRAM_TESTS];
                for (int i = 0; i < programTests.Length; i++) programTests[i] = new ProgramTestTime();
                randomTests = new RandomTestTime[NUM_RANDOM_TESTS];
                for (int i = 0; i < randomTests.Length; i++) randomTests[i] = new RandomTestTime();
                // The masks come from opt and not from the DEFAULT tables, so the copy keeps any
                // mask bits changed after opt was constructed. Each field keeps its own number,
                // with eventImageMask1 copied from eventImageMask1.
                eventImageMask1 = opt.eventImageMask1;
                eventImageMask2 = opt.eventImageMask2;
                eventImageMask3 = opt.eventImageMask3;
                eventImageMask4 = opt.eventImageMask4;
                eventImageMask5 = opt.eventImageMask5;
                eventImageMask6 = opt.eventImageMask6;
                eventImageMask7 = opt.eventImageMask7;
                eventImageMask8 = opt.eventImageMask8;
                eventImageMask9 = opt.eventImageMask9;
                eventImageMask10 = opt.eventImageMask10;
                eventImageMask11 = opt.eventImageMask11;
                eventImageMask12 = opt.eventImageMask12;
                eventImageMask13 = opt.eventImageMask13;
                eventImageMask14 = opt.eventImageMask14;
                eventImageMask15 = opt.eventImageMask15;
                eventImageMask16 = opt.eventImageMask16;
                eventImageMask17 = opt.eventImageMask17;
                eventImageMask18 = opt.eventImageMask18;
                eventImageMask19 = opt.eventImageMask19;
                eventImageMask20 = opt.eventImageMask20;
                eventImageMask21 = opt.eventImageMask21;
                eventImageMask22 = opt.eventImageMask22;
                eventImageMask23 = opt.eventImageMask23;
                eventImageMask24 = opt.eventImageMask24;
                eventImageMask25 = opt.eventImageMask25;
                eventImageMask26 = opt.eventImageMask26;
                eventImageMask27 = opt.eventImageMask27;
                eventImageMask28 = opt.eventImageMask28;
                eventImageMask29 = opt.eventImageMask29;
                eventImageMask30 = opt.eventImageMask30;
                eventImageMask31 = opt.eventImageMask31;
                eventImageMask32 = opt.eventImageMask32;
                // The transmit masks are copied the same way as the image masks, one field at a
                // time.
                eventTransmitMask1 = opt.eventTransmitMask1;
                eventTransmitMask2 = opt.eventTransmitMask2;
                eventTransmitMask3 = opt.eventTransmitMask3;
                eventTransmitMask4 = opt.eventTransmitMask4;
                eventTransmitMask5 = opt.eventTransmitMask5;
                eventTransmitMask6 = opt.eventTransmitMask6;
                eventTransmitMask7 = opt.eventTransmitMask7;
                eventTransmitMask8 = opt.eventTransmitMask8;
                eventTransmitMask9 = opt.eventTransmitMask9;
                eventTransmitMask10 = opt.eventTransmitMask10;
                eventTransmitMask11 = opt.eventTransmitMask11;
                eventTransmitMask12 = opt.eventTransmitMask12;
                eventTransmitMask13 = opt.eventTransmitMask13;
                eventTransmitMask14 = opt.eventTransmitMask14;
                eventTransmitMask15 = opt.eventTransmitMask15;
                eventTransmitMask16 = opt.eventTransmitMask16;
                eventTransmitMask17 = opt.eventTransmitMask17;
                eventTransmitMask18 = opt.eventTransmitMask18;
                eventTransmitMask19 = opt.eventTransmitMask19;
                eventTransmitMask20 = opt.eventTransmitMask20;
                eventTransmitMask21 = opt.eventTransmitMask21;
                eventTransmitMask22 = opt.eventTransmitMask22;
                eventTransmitMask23 = opt.eventTransmitMask23;
                eventTransmitMask24 = opt.eventTransmitMask24;
                eventTransmitMask25 = opt.eventTransmitMask25;
                eventTransmitMask26 = opt.eventTransmitMask26;
                eventTransmitMask27 = opt.eventTransmitMask27;
                eventTransmitMask28 = opt.eventTransmitMask28;
                eventTransmitMask29 = opt.eventTransmitMask29;
                eventTransmitMask30 = opt.eventTransmitMask30;
                eventTransmitMask31 = opt.eventTransmitMask31;
                eventTransmitMask32 = opt.eventTransmitMask32;
                // Numeric, boolean and enum options are copied by plain assignment and keep opt's
                // values unchanged, with no range checks.
                dailyServerPingMinutes = opt.dailyServerPingMinutes;
                failedServerPingMinutes = opt.failedServerPingMinutes;
                statusUpdateSeconds = opt.statusUpdateSeconds;
                gpsEnabled = opt.gpsEnabled;
                cellularEnabled = opt.cellularEnabled;
                serverPort = opt.serverPort;
                wdmsDebug = opt.wdmsDebug;
                filesysDebug = opt.filesysDebug;
                serialDebug = opt.serialDebug;
                storeGps = opt.storeGps;
                jpegCompressionRatio = opt.jpegCompressionRatio;
                ledHeartbeatEnabled = opt.ledHeartbeatEnabled;
                imageSize = opt.imageSize;
                imageFooterEnabled = opt.imageFooterEnabled;
                systemLogEnabled = opt.systemLogEnabled;
                roamingEnabled = opt.roamingEnabled;
                // Each slot gets a new ProgramTestTime built from opt's entry at the same index,
                // and RandomTestTime is handled the same way on the next line. The copy's arrays
                // therefore hold their own objects, not opt's instances. The loop bound is the
                // copy's array length, which is NUM_PROGRAM_TESTS.
                for (int i = 0; i < programTests.Length; i++) programTests[i] = new ProgramTestTime(opt.programTests[i]);
                for (int i = 0; i < randomTests.Length; i++) randomTests[i] = new RandomTestTime(opt.randomTests[i]);
                humanFaceDetection = opt.humanFaceDetection;
                clientFaceRecognition = opt.clientFaceRecognition;
                imageConfirmationAttempts = opt.imageConfirmationAttempts;
                enableManualAlcoholTest = opt.enableManualAlcoholTest;
                imageConfirmationTimeout = opt.imageConfirmationTimeout;
                // The thresholds are copied as they are, so an ordering other than warn below fail
                // below high in opt carries over unchanged.
                warnLevel = opt.warnLevel;
                failLevel = opt.failLevel;
                highBacLevel = opt.highBacLevel;
                highBracEnabled = opt.highBracEnabled;
                maxAborts = opt.maxAborts;
                maxVio = opt.maxVio;
                maxVioProgramTestFailed = opt.maxVioProgramTestFailed;
                maxVioProgramTestRefused = opt.maxVioProgramTestRefused;
                maxVioRandomTestFailed = opt.maxVioRandomTestFailed;
                maxVioRandomTestRefused = opt.maxVioRandomTestRefused;
                vioProgramTestFailedCountToOverall = opt.vioProgramTestFailedCountToOverall;
                vioProgramTestRefusedCountToOverall = opt.vioProgramTestRefusedCountToOverall;
                vioRandomTestFailedCountToOverall = opt.vioRandomTestFailedCountToOverall;
                vioRandomTestRefusedCountToOverall = opt.vioRandomTestRefusedCountToOverall;
                // Each DateTime250 is created fresh from opt's value through the DateTime250 copy
                // constructor, not assigned directly. This covers the grace periods, the service
                // reminder, gracePeriodAfterBypass and the four DST boundaries.
                gracePeriodFailure = new DateTime250(opt.gracePeriodFailure);
                gracePeriodServiceDate = new DateTime250(opt.gracePeriodServiceDate);
                gracePeriodEventLogFull = new DateTime250(opt.gracePeriodEventLogFull);
                maxAttemptsResetSetting = new DateTime250(opt.maxAttemptsResetSetting);
                gracePeriodViolation = new DateTime250(opt.gracePeriodViolation);
                gracePeriodProgramTestFailed = new DateTime250(opt.gracePeriodProgramTestFailed);
                gracePeriodProgramTestRefused = new DateTime250(opt.gracePeriodProgramTestRefused);
                gracePeriodRandomTestFailed = new DateTime250(opt.gracePeriodRandomTestFailed);
                gracePeriodRandomTestRefused = new DateTime250(opt.gracePeriodRandomTestRefused);
                periodServiceReminder = new DateTime250(opt.periodServiceReminder);
                // Enum selections, audio level and time zone settings are copied by assignment.
                // The date and time format fields use the same L250_ names as in the parameterless
                // constructor.
                humEnabled = opt.humEnabled;
                audioLevel = opt.audioLevel;
                languageSelect = opt.languageSelect;
                L250_dateFormat = opt.L250_dateFormat;
                L250_timeFormat = opt.L250_timeFormat;
                timeZone = opt.timeZone;
                enableBreathTempAbort = opt.enableBreathTempAbort;
                dstEnabled = opt.dstEnabled;
                highCellTempAbort = opt.highCellTempAbort;
                logBreathTempData = opt.logBreathTempData;
                fcBreathSignatureAbortEnable = opt.fcBreathSignatureAbortEnable;
                humOverrideBreathSignatureAbort = opt.humOverrideBreathSignatureAbort;
                oneValidBreathSignatureAcceptsSample = opt.oneValidBreathSignatureAcceptsSample;
                dispPassBrac = opt.dispPassBrac;
                dispWarnBrac = opt.dispWarnBrac;
                dispFailBrac = opt.dispFailBrac;
                bracDisplayType = opt.bracDisplayType;
                mabtWaitAbortsTimeSec = opt.mabtWaitAbortsTimeSec;
                blowWaitSec = opt.blowWaitSec;
                initialFailWaitSec = opt.initialFailWaitSec;
                abortIntervalSec = opt.abortIntervalSec;
                minBreathSampleVolume = opt.minBreathSampleVolume;
                overrideBypassSetting = opt.overrideBypassSetting;
                vehicleId = opt.vehicleId;
                jurisdictionId = opt.jurisdictionId;
                alertRecordedViolation = opt.alertRecordedViolation;
                alertRecordedProgramTestFailed = opt.alertRecordedProgramTestFailed;
                alertRecordedProgramTestRefused = opt.alertRecordedProgramTestRefused;
                alertRecordedRandomTestFailed = opt.alertRecordedRandomTestFailed;
                alertRecordedRandomTestRefused = opt.alertRecordedRandomTestRefused;
                quickTestEnabled = opt.quickTestEnabled;
                bracCompensationEnabled = opt.bracCompensationEnabled;
                adjustInternalCalOnStability = opt.adjustInternalCalOnStability;
                abortIfSuckAfterTest = opt.abortIfSuckAfterTest;
                alwaysPlayVioAlert = opt.alwaysPlayVioAlert;
                emiCorrectionAbortEnabled = opt.emiCorrectionAbortEnabled;
                recallAfterBypass = opt.recallAfterBypass;
                gracePeriodAfterBypass = new DateTime250(opt.gracePeriodAfterBypass);
                // The four DST boundaries are rebuilt individually, so the current and next start
                // and end values in the copy match opt's without being the same objects.
                dstStartCurrent = new DateTime250(opt.dstStartCurrent);
                dstEndCurrent = new DateTime250(opt.dstEndCurrent);
                dstStartNext = new DateTime250(opt.dstStartNext);
                dstEndNext = new DateTime250(opt.dstEndNext);
                timeZoneMinutes = opt.timeZoneMinutes;
                // Each Event field and its NumPerMin partner are copied from the same-numbered
                // fields of opt. The ten pairs stay aligned exactly as they were in the source.
                repeatedEventRecallEvent1 = opt.repeatedEventRecallEvent1;
                repeatedEventRecallNumPerMin1 = opt.repeatedEventRecallNumPerMin1;
                repeatedEventRecallEvent2 = opt.repeatedEventRecallEvent2;
                repeatedEventRecallNumPerMin2 = opt.repeatedEventRecallNumPerMin2;
                repeatedEventRecallEvent3 = opt.repeatedEventRecallEvent3;
                repeatedEventRecallNumPerMin3 = opt.repeatedEventRecallNumPerMin3;
                repeatedEventRecallEvent4 = opt.repeatedEventRecallEvent4;
                repeatedEventRecallNumPerMin4 = opt.repeatedEventRecallNumPerMin4;
                repeatedEventRecallEvent5 = opt.repeatedEventRecallEvent5;
                repeatedEventRecallNumPerMin5 = opt.repeatedEventRecallNumPerMin5;
                repeatedEventRecallEvent6 = opt.repeatedEventRecallEvent6;
                repeatedEventRecallNumPerMin6 = opt.repeatedEventRecallNumPerMin6;
                repeatedEventRecallEvent7 = opt.repeatedEventRecallEvent7;
                repeatedEventRecallNumPerMin7 = opt.repeatedEventRecallNumPerMin7;
                repeatedEventRecallEvent8 = opt.repeatedEventRecallEvent8;
                repeatedEventRecallNumPerMin8 = opt.repeatedEventRecallNumPerMin8;
                repeatedEventRecallEvent9 = opt.repeatedEventRecallEvent9;
                repeatedEventRecallNumPerMin9 = opt.repeatedEventRecallNumPerMin9;
                repeatedEventRecallEvent10 = opt.repeatedEventRecallEvent10;
                repeatedEventRecallNumPerMin10 = opt.repeatedEventRecallNumPerMin10;
                // These are the final three copied fields. Any option added to the class has to be
                // assigned in this constructor as well as in the parameterless one, or copies will
                // leave it at its type's default.
                networkTimeSync = opt.networkTimeSync;
                cellTriangulationEnabled = opt.cellTriangulationEnabled;
                warnAsFail = opt.warnAsFail;
            }
        }
    }
}
