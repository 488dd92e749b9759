/*
 * Declares the handset options as one flat set of auto-properties, most tagged with a
 * UnifiedOption attribute that gives a display label, a declared value type, a storage unit and a
 * trailing number. The property's own type and the declared type often differ. Durations held as
 * uint, ushort, byte or DateTime250 are declared as TimeSpan, with a unit of seconds, minutes,
 * hours or days. Enums and small integers are declared as int, floats as double, and the vehicle
 * id as long. The class has no logic and checks nothing, so every range or pairing limit comes
 * only from the property types. A few properties carry no attribute and stand outside the
 * attributed set.
 */
using System;
using PlusDomain;
using PlusDeviceHandler;

namespace L250_DLL
{
    public partial class Protocol
    {
        #region Device Data

        #region Options
        public partial class HandsetOptions
        {
            /// <summary>
            /// The three warm-up times are DateTime250 values declared as TimeSpan in hours, so
            /// here DateTime250 carries a duration. The same type is declared as DateTime for
            /// eventClearStart and eventClearEnd, where it carries a point in time.
            /// </summary>
            [UnifiedOption("Warmup 1 Time", typeof(TimeSpan), DbStorageUnitType.Hours, 1)]
            public DateTime250 warmupTime1 { get; set; }

            [UnifiedOption("Warmup 2 Time", typeof(TimeSpan), DbStorageUnitType.Hours, 1)]
            public DateTime250 warmupTime2 { get; set; }

            [UnifiedOption("Warmup 3 Time", typeof(TimeSpan), DbStorageUnitType.Hours, 1)]
            public DateTime250 warmupTime3 { get; set; }

            /// <summary>
            /// The label differs from the property name, and the start-side counterpart
            /// startSanctionToneSec is labelled Violation Recorded After Period. Searches by label
            /// and by name therefore lead to different members. The uint holds whole seconds, from
            /// 0 to 4,294,967,295.
            /// </summary>
            [UnifiedOption("Tone Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint rrtSanctionToneSec { get; set; }

            [UnifiedOption("Retest Sanction Horn Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint rrtSanctionHornBlowsSec { get; set; }

            [UnifiedOption("Retest Sanction Violation Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint rrtSanctionHornViolationSec { get; set; }

            /// <summary>
            /// Each of the three running retests has a low and a high period in minutes, held as
            /// DateTime250. Nothing in this class requires the low value to be at most the high
            /// one, so any such ordering has to be kept by whoever sets them.
            /// </summary>
            [UnifiedOption("First Running Retest Low Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public DateTime250 firstRunningRetestLow { get; set; }

            [UnifiedOption("First Running Retest High Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public DateTime250 firstRunningRetestHigh { get; set; }

            [UnifiedOption("Second Running Retest Low Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public DateTime250 secondRunningRetestLow { get; set; }

            [UnifiedOption("Second Running Retest High Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public DateTime250 secondRunningRetestHigh { get; set; }

            [UnifiedOption("Third Running Retest Low Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public DateTime250 thirdRunningRetestLow { get; set; }

            [UnifiedOption("Third Running Retest High Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public DateTime250 thirdRunningRetestHigh { get; set; }

            /// <summary>
            /// The property type HumMethod differs from the declared type Fc250HumID. RunMethod
            /// against EngineRunTypeID further down is the same, so keep both types in mind when
            /// changing either side.
            /// </summary>
            [UnifiedOption("Hum List", typeof(Fc250HumID), DbStorageUnitType.Default, 1)]
            public HumMethod humEnabled { get; set; }

            /// <summary>
            /// Despite the Enabled label, this is a byte declared as int, so it carries a value
            /// from 0 to 255 rather than a true or false flag.
            /// </summary>
            [UnifiedOption("Speaker Enabled", typeof(int), DbStorageUnitType.Default, 1)]
            public byte audioLevel { get; set; }

            /// <summary>
            /// Language, date format and time format are enum properties declared as int, so the
            /// declared type does not name the enum at all.
            /// </summary>
            [UnifiedOption("Language", typeof(int), DbStorageUnitType.Default, 1)]
            public LanguageSetting languageSelect { get; set; }

            [UnifiedOption("Date Format", typeof(int), DbStorageUnitType.Default, 1)]
            public DateFormat L250_dateFormat { get; set; }

            [UnifiedOption("Time Format", typeof(int), DbStorageUnitType.Default, 1)]
            public TimeFormat L250_timeFormat { get; set; }

            /// <summary>
            /// This is the only option whose fourth attribute argument is -1 instead of 1. The
            /// initializer of 0 equals the byte default, so a new instance starts at 0 either way.
            /// </summary>
            [UnifiedOption("Time Zone Base Offset", typeof(int), DbStorageUnitType.Default, -1)]
            public byte timeZone { get; set; } = 0;

            /// <summary>
            /// This property has no UnifiedOption attribute, so it has no label, declared type or
            /// unit, and any lookup that selects properties by that attribute passes over it.
            /// </summary>
            public bool clearCameraLog { get; set; }

            [UnifiedOption("Post Test Photo", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool postTestPhoto { get; set; }

            /// <summary>
            /// The label is the property name itself in camelCase, as with the violation and alert
            /// options further down, so a lookup by label needs that exact spelling.
            /// </summary>
            [UnifiedOption("recallToneRetest", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool recallToneRetest { get; set; }

            [UnifiedOption("Running Retest Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool runningRetestEnabled { get; set; }

            [UnifiedOption("Horn Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool hornEnabled { get; set; }

            [UnifiedOption("Breath Temperature Abort Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool enableBreathTempAbort { get; set; }

            [UnifiedOption("Brac Fail Horn Until Engine Off Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool bracFailEngineOffHornOff { get; set; }

            [UnifiedOption("Immobilize Message Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool rrtImmobilizeWarning { get; set; }

            [UnifiedOption("Repeat Retest Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool repeatedRetest { get; set; }

            [UnifiedOption("DST Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dstEnabled { get; set; }

            [UnifiedOption("Operate Without Relay Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool canOperateWithoutRelay { get; set; }

            [UnifiedOption("High Temperature Cell Abort Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool highCellTempAbort { get; set; }

            [UnifiedOption("Log Breath Temperatures Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool logBreathTempData { get; set; }

            /// <summary>
            /// These three flags shape breath signature aborts: the abort itself, whether hum
            /// overrides it, and whether one valid signature accepts the sample. Each is an
            /// independent bool, so this class allows any combination.
            /// </summary>
            [UnifiedOption("Breath Signature Abort Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool fcBreathSignatureAbortEnable { get; set; }

            [UnifiedOption("Hum Overrides Signature Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool humOverrideBreathSignatureAbort { get; set; }

            [UnifiedOption("One Valid Signature Accepts Sample Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool oneValidBreathSignatureAcceptsSample { get; set; }

            [UnifiedOption("Brac Fail Horn Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool bracFailHornEnable { get; set; }

            [UnifiedOption("Retest Engine Off Violation Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool rrtEngineOffViolation { get; set; }

            [UnifiedOption("Target Detect Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool targetDetectEnabled { get; set; }

            [UnifiedOption("Target Track Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool targetTrackEnabled { get; set; }

            /// <summary>
            /// Three independent flags cover showing passed, warned and failed BrAC results. The
            /// format comes from bracDisplayType just below, which is an enum declared as int.
            /// </summary>
            [UnifiedOption("Show Passed Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dispPassBrac { get; set; }

            [UnifiedOption("Show Warn Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dispWarnBrac { get; set; }

            [UnifiedOption("Show Fail Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dispFailBrac { get; set; }

            [UnifiedOption("Brac Display Type", typeof(int), DbStorageUnitType.Default, 1)]
            public BracDisplayFormat bracDisplayType { get; set; }

            /// <summary>
            /// The start and retest VTC enables pair with wait periods in seconds held as ushort.
            /// The longest possible wait is therefore 65,535 s, which is 18 h 12 min 15 s.
            /// </summary>
            [UnifiedOption("Valid Test Confirmation Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vtcStartEnable { get; set; }

            [UnifiedOption("Valid Retest Confirmation Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vtcRetestEnable { get; set; }

            [UnifiedOption("Valid Test Confirmation Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort vtcStartWaitTime { get; set; }

            [UnifiedOption("Valid Retest Confirmation Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort vtcRetestWaitTime { get; set; }

            /// <summary>
            /// From here to startSanctionHornViolationSec the values are uint seconds declared as
            /// TimeSpan. The start tone, horn and violation periods mirror the retest sanction
            /// periods above.
            /// </summary>
            [UnifiedOption("Wait Period After Max Aborts", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint mabtWaitAbortsTimeSec { get; set; }

            [UnifiedOption("Blow Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint blowWaitSec { get; set; }

            [UnifiedOption("Startup Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint startupWaitSec { get; set; }

            [UnifiedOption("Stall Protect Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint stallProtectSec { get; set; }

            [UnifiedOption("Violation Recorded After Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint startSanctionToneSec { get; set; }

            [UnifiedOption("Start Sanction Horn Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint startSanctionHornBlowsSec { get; set; }

            [UnifiedOption("Start Sanction Violation Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint startSanctionHornViolationSec { get; set; }

            /// <summary>
            /// Minutes are held as ushort, so the cap is 65,535 min, about 1,092 hours or 45.5
            /// days. The matching startup-only flags are timedFailStartupOnly and
            /// timedHighBracFailStartupOnly further down.
            /// </summary>
            [UnifiedOption("Fail Brac Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public ushort timedFailsMin { get; set; }

            [UnifiedOption("High Brac Period IL", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public ushort timedHighBracFailsMin { get; set; }

            /// <summary>
            /// From here to abortIntervalRunningSec, each wait period is ushort seconds and tops
            /// out at 18 h 12 min 15 s. Startup and running abort intervals are kept as separate
            /// values.
            /// </summary>
            [UnifiedOption("Retest Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort initialFailWaitSec { get; set; }

            [UnifiedOption("Wait Period After Retest Fail Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort retestFailWaitSec { get; set; }

            [UnifiedOption("Startup Test Abort Retest Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort abortIntervalSec { get; set; }

            [UnifiedOption("Retest Abort Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort abortIntervalRunningSec { get; set; }

            /// <summary>
            /// A float declared as double, and the only option here whose storage unit is Mult10.
            /// </summary>
            [UnifiedOption("Breath Volume (L)", typeof(double), DbStorageUnitType.Mult10, 1)]
            public float minBreathSampleVolume { get; set; }

            /// <summary>
            /// This voltage, like minMaintainVolt, engineRunRiseVolt and engineRunMaxVolt, is a
            /// float declared as double with the Default unit, so the attribute applies no time or
            /// scale unit to it.
            /// </summary>
            [UnifiedOption("Battery Run Voltage", typeof(double), DbStorageUnitType.Default, 1)]
            public float run12VoltAltLevel { get; set; }

            /// <summary>
            /// A uint declared as int, as are the relay and camera serial number mates below.
            /// </summary>
            [UnifiedOption("Minimum Tach Frequency", typeof(int), DbStorageUnitType.Default, 1)]
            public uint minTachFreq { get; set; }

            [UnifiedOption("Run Method List", typeof(EngineRunTypeID), DbStorageUnitType.Default, 1)]
            public RunMethod L250_runMethod { get; set; }

            /// <summary>
            /// The handset and camera disconnect limits are uint seconds. The horn response to a
            /// handset disconnect is set separately by handsetDisconnectViolationHornTime and
            /// handsetDisconnectHornEnable further down.
            /// </summary>
            [UnifiedOption("Max Handset Disconnect Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint maxHandsetDisconnectTime { get; set; }

            [UnifiedOption("Max Camera Disconnect Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint maxCameraDisconnectTime { get; set; }

            [UnifiedOption("RelaySerialNumberMate", typeof(int), DbStorageUnitType.Default, 1)]
            public uint relaySerialNumberMate { get; set; }

            [UnifiedOption("CameraSerialNumberMate", typeof(int), DbStorageUnitType.Default, 1)]
            public uint cameraSerialNumberMate { get; set; }

            /// <summary>
            /// A byte of minutes declared as TimeSpan, so the idle period runs from 0 up to 255
            /// min, which is 4 h 15 min.
            /// </summary>
            [UnifiedOption("Low Power Idle Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public byte lowPowerIdleMinutes { get; set; }

            /// <summary>
            /// An enum declared as int, in the same way as the bypass and system type settings
            /// further down.
            /// </summary>
            [UnifiedOption("Power Management List", typeof(int), DbStorageUnitType.Default, 1)]
            public PowerManagementSetting powerManagementEnabled { get; set; }

            [UnifiedOption("Minimum Maintain Voltage", typeof(double), DbStorageUnitType.Default, 1)]
            public float minMaintainVolt { get; set; }

            /// <summary>
            /// DateTime250 here is declared as DateTime with the Default unit, unlike the duration
            /// options of the same type. Start and end are separate values, and nothing in this
            /// class checks that start comes before end.
            /// </summary>
            [UnifiedOption("EventClearStart Date", typeof(DateTime), DbStorageUnitType.Default, 1)]
            public DateTime250 eventClearStart { get; set; }

            [UnifiedOption("EventClearEnd Date", typeof(DateTime), DbStorageUnitType.Default, 1)]
            public DateTime250 eventClearEnd { get; set; }

            [UnifiedOption("Emergency Bypass List", typeof(int), DbStorageUnitType.Default, 1)]
            public OverrideSetting overrideBypassSetting { get; set; }

            [UnifiedOption("System Type", typeof(int), DbStorageUnitType.Default, 1)]
            public SystemType L250_systemType { get; set; }

            [UnifiedOption("Handset Disconnect Violations Horn Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint handsetDisconnectViolationHornTime { get; set; }

            [UnifiedOption("Handset Disconnect Horn Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool handsetDisconnectHornEnable { get; set; }

            [UnifiedOption("Retest Engine Off No Horn Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool rrtEngineOffHornOff { get; set; }

            [UnifiedOption("Timed Fail Startup Only", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool timedFailStartupOnly { get; set; }

            [UnifiedOption("Timed High Brac Fail Startup Only", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool timedHighBracFailStartupOnly { get; set; }

            [UnifiedOption("Test Refused Engine Off Horn Off", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool testRefusedEngineOffHornOff { get; set; }

            [UnifiedOption("Engine Run Rise Voltage", typeof(double), DbStorageUnitType.Default, 1)]
            public float engineRunRiseVolt { get; set; }

            [UnifiedOption("Engine Run Max Voltage", typeof(double), DbStorageUnitType.Default, 1)]
            public float engineRunMaxVolt { get; set; }

            /// <summary>
            /// A grace period in uint seconds, declared as TimeSpan like the other second-based
            /// periods.
            /// </summary>
            [UnifiedOption("Running Retest Engine Off Grace", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint runningRetestEngineOffGrace { get; set; }

            [UnifiedOption("No Attempts Until Retest", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool noReattemptsUntilRetest { get; set; }

            /// <summary>
            /// The two VTC attempt limits are bytes declared as int, so each allows 0 to 255
            /// attempts. Whether the remaining count is shown is set by
            /// displayVtcAttemptsRemaining.
            /// </summary>
            [UnifiedOption("Max Vtc Start Attempts", typeof(int), DbStorageUnitType.Default, 1)]
            public byte maxVtcStartupAttempts { get; set; }

            [UnifiedOption("Max Vtc Retest Attempts", typeof(int), DbStorageUnitType.Default, 1)]
            public byte maxVtcRetestAttempts { get; set; }

            [UnifiedOption("Display Vtc Attempts Remaining", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool displayVtcAttemptsRemaining { get; set; }

            /// <summary>
            /// A ulong declared as long. The ushort jurisdictionId just below is declared as int.
            /// </summary>
            [UnifiedOption("Vehicle ID", typeof(long), DbStorageUnitType.Default, 1)]
            public ulong vehicleId { get; set; }

            [UnifiedOption("Jurisdiction ID", typeof(int), DbStorageUnitType.Default, 1)]
            public ushort jurisdictionId { get; set; }

            /// <summary>
            /// The four grace periods are DateTime250 values declared as TimeSpan in days, one for
            /// each pairing of program or random test with failed or refused. The four
            /// CountToOverall flags and the four max counters that follow use the same split.
            /// </summary>
            [UnifiedOption("gracePeriodProgramTestFailed", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodProgramTestFailed { get; set; }

            [UnifiedOption("gracePeriodProgramTestRefused", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodProgramTestRefused { get; set; }

            [UnifiedOption("gracePeriodRandomTestFailed", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodRandomTestFailed { get; set; }

            [UnifiedOption("gracePeriodRandomTestRefused", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodRandomTestRefused { get; set; }

            [UnifiedOption("vioProgramTestFailedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioProgramTestFailedCountToOverall { get; set; }

            [UnifiedOption("vioProgramTestRefusedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioProgramTestRefusedCountToOverall { get; set; }

            [UnifiedOption("vioRandomTestFailedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioRandomTestFailedCountToOverall { get; set; }

            [UnifiedOption("vioRandomTestRefusedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioRandomTestRefusedCountToOverall { get; set; }

            /// <summary>
            /// These four byte limits carry no attribute, unlike the grace periods and count flags
            /// for the same four cases. They have no label, declared type or unit, and lookups
            /// driven by the attribute pass over them; each holds 0 to 255.
            /// </summary>
            public byte maxVioProgramTestFailed { get; set; }
            public byte maxVioProgramTestRefused { get; set; }
            public byte maxVioRandomTestFailed { get; set; }
            public byte maxVioRandomTestRefused { get; set; }

            /// <summary>
            /// The alertRecorded options are independent bools, one per event kind, and each is
            /// labelled with its own property name.
            /// </summary>
            [UnifiedOption("alertRecordedViolation", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedViolation { get; set; }

            [UnifiedOption("alertRecordedFails", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedFails { get; set; }

            [UnifiedOption("alertRecordedViolation2ndAttempts", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedViolation2ndAttempts { get; set; }

            [UnifiedOption("alertRecordedStart", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedStart { get; set; }

            [UnifiedOption("alertRecordedStartRefused", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedStartRefused { get; set; }

            [UnifiedOption("alertRecordedStartFailed", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedStartFailed { get; set; }

            [UnifiedOption("alertRecordedRunningRetest", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRunningRetest { get; set; }

            [UnifiedOption("alertRecordedRrtRefused", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRrtRefused { get; set; }

            [UnifiedOption("alertRecordedRrtFailed", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRrtFailed { get; set; }

            [UnifiedOption("alertRecordedRrtEngineOff", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRrtEngineOff { get; set; }

            [UnifiedOption("alertRecordedHighBac", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedHighBac { get; set; }

            [UnifiedOption("alertRecordedLockout", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedLockout { get; set; }

            [UnifiedOption("alertRecordedHandsetDisconnect", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedHandsetDisconnect { get; set; }

            [UnifiedOption("alertRecordedRelayDisconnect", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRelayDisconnect { get; set; }

            [UnifiedOption("alertRecordedCameraDisconnect", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedCameraDisconnect { get; set; }

            [UnifiedOption("alertRecordedArrivalTest", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedArrivalTest { get; set; }

            [UnifiedOption("alertRecordedTimedFail", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedTimedFail { get; set; }

            [UnifiedOption("alertRecordedTimedHighBracFail", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedTimedHighBracFail { get; set; }

            [UnifiedOption("alertRecordedProgramTestFailed", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedProgramTestFailed { get; set; }

            [UnifiedOption("alertRecordedProgramTestRefused", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedProgramTestRefused { get; set; }

            [UnifiedOption("alertRecordedRandomTestFailed", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRandomTestFailed { get; set; }

            [UnifiedOption("alertRecordedRandomTestRefused", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRandomTestRefused { get; set; }

            /// <summary>
            /// The attempt options run from here to the end of the class. They are this flag, the
            /// no-attempts flag, its timer, a horn-and-light flag, two byte counters and
            /// countAbortsTowardNoAttempts.
            /// </summary>
            [UnifiedOption("countStartAbortAsAttempt", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool countStartAbortAsAttempt { get; set; }

            [UnifiedOption("noAttempts", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool noAttempts { get; set; }

            /// <summary>
            /// Declared as int with the Default unit rather than as TimeSpan, so the attribute
            /// gives this timer no time unit.
            /// </summary>
            [UnifiedOption("noAttemptsTimer", typeof(int), DbStorageUnitType.Default, 1)]
            public uint noAttemptsTimer { get; set; }

            [UnifiedOption("noAttemptsHornandLightActive", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool noAttemptsHornandLightActive { get; set; }

            /// <summary>
            /// Both counters are bytes declared as int, so each ranges from 0 to 255.
            /// </summary>
            [UnifiedOption("noAttemptsCounter", typeof(int), DbStorageUnitType.Default, 1)]
            public byte noAttemptsCounter { get; set; }

            [UnifiedOption("noAttemptsRefusalCounter", typeof(int), DbStorageUnitType.Default, 1)]
            public byte noAttemptsRefusalCounter { get; set; }

            /// <summary>
            /// High BrAC VTC is enabled separately for the start test and the retest, matching the
            /// split of vtcStartEnable and vtcRetestEnable above.
            /// </summary>
            [UnifiedOption("highBracVtcStartEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool highBracVtcStartEnabled { get; set; }

            [UnifiedOption("highBracVtcRetestEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool highBracVtcRetestEnabled { get; set; }

            /// <summary>
            /// Plain flags with camelCase labels. Like every auto-property here, they hold their
            /// type's default value, false, until set.
            /// </summary>
            [UnifiedOption("quickTestEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool quickTestEnabled { get; set; }

            [UnifiedOption("bracCompensationEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool bracCompensationEnabled { get; set; }

            [UnifiedOption("adjustInternalCalOnStability", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool adjustInternalCalOnStability { get; set; }

            [UnifiedOption("countAbortsTowardNoAttempts", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool countAbortsTowardNoAttempts { get; set; }
        }
        #endregion
        #endregion
    }
}
