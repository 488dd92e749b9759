/*
 * Declares part of the handset options as plain auto-properties with no logic of their own. Each
 * tagged property carries a UnifiedOption attribute that gives its key in the shared options
 * store, the value type the store uses and, for durations, the stored unit. The four
 * daylight-saving dates carry no tag and so lie outside any set of options gathered by that
 * attribute. Many tags declare a wider or different type than the property itself, so the property
 * type is what limits the range a handset value can hold.
 */
using System;
using PlusDeviceHandler;

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class HandsetOptions
        {

            /// <summary>
            /// Every key string here spells out its property name exactly, so a rename has to
            /// change both the property and its key to keep them matching.
            /// </summary>
            [UnifiedOption("retestForEngineOnStallProtect", typeof(bool))]
            public bool retestForEngineOnStallProtect { get; set; }

            [UnifiedOption("noAttemptsForStartup", typeof(bool))]
            public bool noAttemptsForStartup { get; set; }

            [UnifiedOption("stallProtectEnabledWithNoAttempts", typeof(bool))]
            public bool stallProtectEnabledWithNoAttempts { get; set; }

            /// <summary>
            /// The tag declares a TimeSpan stored in minutes, but the property keeps a whole-minute
            /// count in a byte, so values run from 0 to 255; a stored value of 90, for example,
            /// stands for ninety minutes.
            /// </summary>
            [UnifiedOption("powerDisconnectMinutes", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public byte powerDisconnectMinutes { get; set; }

            [UnifiedOption("lockoutAfterRetestRefused", typeof(bool))]
            public bool lockoutAfterRetestRefused { get; set; }

            /// <summary>
            /// Same whole-minute byte form as powerDisconnectMinutes, so it also runs from 0 to 255
            /// minutes.
            /// </summary>
            [UnifiedOption("temporaryLockoutRetestMinutes", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public byte temporaryLockoutRetestMinutes { get; set; }

            [UnifiedOption("abortIfSuckAfterTest", typeof(bool))]
            public bool abortIfSuckAfterTest { get; set; }

            [UnifiedOption("alwaysPlayVioAlert", typeof(bool))]
            public bool alwaysPlayVioAlert { get; set; }

            [UnifiedOption("endStallProtectOnHandsetDisconnect", typeof(bool))]
            public bool endStallProtectOnHandsetDisconnect { get; set; }

            [UnifiedOption("playNyAlertOnRetestFail", typeof(bool))]
            public bool playNyAlertOnRetestFail { get; set; }

            [UnifiedOption("emiCorrectionAbortEnabled", typeof(bool))]
            public bool emiCorrectionAbortEnabled { get; set; }

            [UnifiedOption("vtcHornDelay", typeof(bool))]
            public bool vtcHornDelay { get; set; }

            /// <summary>
            /// The property is an unsigned 16-bit value, 0 to 65535, whose name marks seconds,
            /// while the tag names short as the store type.
            /// </summary>
            [UnifiedOption("vtcHoldoffSec", typeof(short))]
            public ushort vtcHoldoffSec { get; set; }

            [UnifiedOption("noBlowWaitRefresh", typeof(bool))]
            public bool noBlowWaitRefresh { get; set; }

            [UnifiedOption("logStallProtectDisallowed", typeof(bool))]
            public bool logStallProtectDisallowed { get; set; }

            /// <summary>
            /// The tag declares int but the property is a byte, so only 0 to 255 fits here; the
            /// same holds for every other byte count tagged int below.
            /// </summary>
            [UnifiedOption("maxVioConsecutiveFails", typeof(int))]
            public byte maxVioConsecutiveFails { get; set; }

            [UnifiedOption("vioConsecutiveFailsCountToOverall", typeof(bool))]
            public bool vioConsecutiveFailsCountToOverall { get; set; }

            [UnifiedOption("alertRecordedConsecutiveFails", typeof(bool))]
            public bool alertRecordedConsecutiveFails { get; set; }

            /// <summary>
            /// The tag records this grace period as a TimeSpan counted in days, while the property
            /// is typed DateTime250, so the unit in the tag and the value held here have to be
            /// changed together.
            /// </summary>
            [UnifiedOption("gracePeriodConsecutiveFails", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodConsecutiveFails { get; set; }

            [UnifiedOption("maxConsecutiveFails", typeof(int))]
            public byte maxConsecutiveFails { get; set; }

            [UnifiedOption("recallAfterBypass", typeof(bool))]
            public bool recallAfterBypass { get; set; }

            /// <summary>
            /// Uses the same day-based tag as gracePeriodConsecutiveFails.
            /// </summary>
            [UnifiedOption("gracePeriodAfterBypass", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodAfterBypass { get; set; }

            [UnifiedOption("overrideStartsHoursLimit", typeof(int))]
            public byte overrideStartsHoursLimit { get; set; }

            //dstStartCurrent
            public DateTime250 dstStartCurrent { get; set; }
            //dstEndCurrent
            public DateTime250 dstEndCurrent { get; set; }
            //dstStartNext
            public DateTime250 dstStartNext { get; set; }
            //dstEndNext
            public DateTime250 dstEndNext { get; set; }

            /// <summary>
            /// Held as a byte, so this count of minutes can only range over 0 to 255, although the
            /// tag declares int.
            /// </summary>
            [UnifiedOption("timeZoneMinutes", typeof(int))]
            public byte timeZoneMinutes { get; set; }

            /// <summary>
            /// Ten slots follow this pattern: slot N pairs repeatedEventRecallEventN, an unsigned
            /// 16-bit event number, with repeatedEventRecallNumPerMinN, a byte count. The number
            /// suffix is the only link between the two halves of a slot, so a slot is added or
            /// removed as a pair.
            /// </summary>
            [UnifiedOption("repeatedEventRecallEvent1", typeof(int))]
            public ushort repeatedEventRecallEvent1 { get; set; }

            /// <summary>
            /// Byte, so each slot's count runs from 0 to 255.
            /// </summary>
            [UnifiedOption("repeatedEventRecallNumPerMin1", typeof(int))]
            public byte repeatedEventRecallNumPerMin1 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent2", typeof(int))]
            public ushort repeatedEventRecallEvent2 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin2", typeof(int))]
            public byte repeatedEventRecallNumPerMin2 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent3", typeof(int))]
            public ushort repeatedEventRecallEvent3 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin3", typeof(int))]
            public byte repeatedEventRecallNumPerMin3 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent4", typeof(int))]
            public ushort repeatedEventRecallEvent4 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin4", typeof(int))]
            public byte repeatedEventRecallNumPerMin4 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent5", typeof(int))]
            public ushort repeatedEventRecallEvent5 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin5", typeof(int))]
            public byte repeatedEventRecallNumPerMin5 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent6", typeof(int))]
            public ushort repeatedEventRecallEvent6 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin6", typeof(int))]
            public byte repeatedEventRecallNumPerMin6 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent7", typeof(int))]
            public ushort repeatedEventRecallEvent7 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin7", typeof(int))]
            public byte repeatedEventRecallNumPerMin7 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent8", typeof(int))]
            public ushort repeatedEventRecallEvent8 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin8", typeof(int))]
            public byte repeatedEventRecallNumPerMin8 { get; set; }

            [UnifiedOption("repeatedEventRecallEvent9", typeof(int))]
            public ushort repeatedEventRecallEvent9 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin9", typeof(int))]
            public byte repeatedEventRecallNumPerMin9 { get; set; }

            /// <summary>
            /// Slot 10 is the last one; the list is fixed at these ten pairs, each with its own
            /// key.
            /// </summary>
            [UnifiedOption("repeatedEventRecallEvent10", typeof(int))]
            public ushort repeatedEventRecallEvent10 { get; set; }

            [UnifiedOption("repeatedEventRecallNumPerMin10", typeof(int))]
            public byte repeatedEventRecallNumPerMin10 { get; set; }

            [UnifiedOption("logIgnitionSwitchChange", typeof(bool))]
            public bool logIgnitionSwitchChange { get; set; }

            [UnifiedOption("logAlertStateRetest", typeof(bool))]
            public bool logAlertStateRetest { get; set; }

            [UnifiedOption("logVoltageOnEngineStateChange", typeof(bool))]
            public bool logVoltageOnEngineStateChange { get; set; }

            [UnifiedOption("vtcArrivalEnabled", typeof(bool))]
            public bool vtcArrivalEnabled { get; set; }

            /// <summary>
            /// Both arrival sanction times are unsigned 32-bit values whose names mark seconds,
            /// while their tags declare int.
            /// </summary>
            [UnifiedOption("arrivalSanctionToneSec", typeof(int))]
            public uint arrivalSanctionToneSec { get; set; }

            [UnifiedOption("arrivalSanctionHornViolationSec", typeof(int))]
            public uint arrivalSanctionHornViolationSec { get; set; }

            /// <summary>
            /// Unlike the two arrival sanction fields above, this wait time is a ushort, 0 to
            /// 65535, and neither its name nor its tag gives a unit.
            /// </summary>
            [UnifiedOption("arrivalVtcWaitTime", typeof(int))]
            public ushort arrivalVtcWaitTime { get; set; }

            /// <summary>
            /// Byte, so at most 255 attempts can be set.
            /// </summary>
            [UnifiedOption("maxVtcArrivalAttempts", typeof(int))]
            public byte maxVtcArrivalAttempts { get; set; }

            [UnifiedOption("noLockoutForVtcRefusal", typeof(bool))]
            public bool noLockoutForVtcRefusal { get; set; }

            [UnifiedOption("logWaitAfterStartArrivalFail", typeof(bool))]
            public bool logWaitAfterStartArrivalFail { get; set; }

            [UnifiedOption("warnRetestRequiresRetest", typeof(bool))]
            public bool warnRetestRequiresRetest { get; set; }

            [UnifiedOption("warnStartupRequiresRetest", typeof(bool))]
            public bool warnStartupRequiresRetest { get; set; }

            /// <summary>
            /// Byte, so this timer tops out at 255. Only its name marks minutes, because unlike
            /// powerDisconnectMinutes its tag gives no storage unit.
            /// </summary>
            [UnifiedOption("warnAdditionalTestTimerMinutes", typeof(int))]
            public byte warnAdditionalTestTimerMinutes { get; set; }

            [UnifiedOption("maxVioWarnRetest", typeof(int))]
            public byte maxVioWarnRetest { get; set; }

            [UnifiedOption("vioWarnRetestCountToOverall", typeof(bool))]
            public bool vioWarnRetestCountToOverall { get; set; }

            [UnifiedOption("alertRecordedWarnRetest", typeof(bool))]
            public bool alertRecordedWarnRetest { get; set; }

            /// <summary>
            /// The third day-based grace period, tagged the same way as gracePeriodConsecutiveFails
            /// and gracePeriodAfterBypass.
            /// </summary>
            [UnifiedOption("gracePeriodWarnRetest", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodWarnRetest { get; set; }

            /// <summary>
            /// Unlike powerDisconnectMinutes, this minute count is tagged int with no storage unit
            /// and is held in a ushort, so it reaches 65535 rather than 255.
            /// </summary>
            [UnifiedOption("powerDisconnectedVioTimeMinutes", typeof(int))]
            public ushort powerDisconnectedVioTimeMinutes { get; set; }

            [UnifiedOption("soundHornOnOverrideExpire", typeof(bool))]
            public bool soundHornOnOverrideExpire { get; set; }

        }
    }
}
