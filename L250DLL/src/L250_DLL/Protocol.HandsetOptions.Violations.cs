/*
 * Declares a flat settings holder, nested in the partial Protocol class, with no logic of its own:
 * every public property carries a UnifiedOption tag giving a text label, a value type and, for
 * periods and times, a storage unit. Nothing here reads, checks or converts a value, so the label
 * and unit arguments are the only link the type gives between a property and its stored setting.
 * Counters are bytes, switches are bools, and every period or time of day is a DateTime250. The
 * properties are independent, so they can be set in any order.
 */
using System;
using System.Collections.Generic;

using PlusDeviceHandler;


namespace L250_DLL
{
    public partial class Protocol
    {
        /// <summary>
        /// The class-level UnifiedOptions tag marks the whole type, and each property below has its
        /// own tag. Bool and byte properties start at false and zero. DateTime250 properties start
        /// at that type's default, because nothing here initialises them.
        /// </summary>
        public partial class HandsetOptions
        {
            /// <summary>
            /// The label strings do not always echo the property names. For example,
            /// maxLockoutHighBacs is labelled "Max High Brac Temp Lockout" and maxStartupAttempts
            /// is labelled "Max Attempts". Search by label as well as by name when tracing a
            /// setting.
            /// </summary>
            [UnifiedOption("High Brac Enabled", typeof(bool))]
            public bool highBracEnabled { get; set; }

            [UnifiedOption("Lockout Violation Enabled", typeof(bool))]
            public bool lockoutViolationEnabled { get; set; }

            [UnifiedOption("Lockout After Retest Enabled", typeof(bool))]
            public bool lockoutAfterRetestEnabled { get; set; }

            [UnifiedOption("High Brac Lockout Enabled", typeof(bool))]
            public bool highBracLockoutEnabled { get; set; }

            [UnifiedOption("Count Aborts As Attempts Enabled", typeof(bool))]
            public bool countAbortsAsAttempts { get; set; }


            /// <summary>
            /// These counters are tagged as int but held in a byte, so each value must lie between
            /// 0 and 255. An unchecked cast from a larger int wraps rather than clamps: (byte)300
            /// stores 44.
            /// </summary>
            [UnifiedOption("Max High Brac Temp Lockout", typeof(int))]
            public byte maxLockoutHighBacs { get; set; } 

            [UnifiedOption("Max Aborts", typeof(int))]
            public byte maxAborts { get; set; } 

            [UnifiedOption("Max Attempts", typeof(int))]
            public byte maxStartupAttempts { get; set; } 

            [UnifiedOption("Max Retest Attempts", typeof(int))]
            public byte maxRetestAttempts { get; set; } 

            [UnifiedOption("Max Lockouts", typeof(int))]
            public byte maxLockouts { get; set; } 

            [UnifiedOption("Fail Brac Count", typeof(int))]
            public byte maxTimedFails { get; set; } 

            [UnifiedOption("High Brac Count IL", typeof(int))]
            public byte maxTimedHighBracFails { get; set; } 

            /// <summary>
            /// maxVio carries no suffix. Each maxVioX below shares its suffix with a
            /// vioXCountToOverall flag and a gracePeriodX period. For example, RrtFailed pairs
            /// maxVioRrtFailed with vioRrtFailedCountToOverall and gracePeriodRrtFailed, so adding
            /// or renaming a violation kind touches all three groups.
            /// </summary>
            [UnifiedOption("Max Violations", typeof(int))]
            public byte maxVio { get; set; } 

            [UnifiedOption("Too Many Fails", typeof(int))]
            public byte maxVioFails { get; set; } 

            /// <summary>
            /// The label says "Max Subsequent Lockouts" while the name says 2ndAttempts. Its flag
            /// and grace period further down use the same label stem, which is what links the
            /// three.
            /// </summary>
            [UnifiedOption("Max Subsequent Lockouts", typeof(int))]
            public byte maxVio2ndAttempts { get; set; } 

            [UnifiedOption("Max Violations Start", typeof(int))]
            public byte maxVioStart { get; set; } 

            [UnifiedOption("Startup Test Refused List", typeof(int))]
            public byte maxVioStartRefused { get; set; } 

            [UnifiedOption("Startup Test Failed List", typeof(int))]
            public byte maxVioStartFailed { get; set; } 

            [UnifiedOption("Max Violations Running Retest", typeof(int))]
            public byte maxVioRunningRetest { get; set; } 

            [UnifiedOption("Max Violations Retest Refused", typeof(int))]
            public byte maxVioRrtRefused { get; set; } 

            [UnifiedOption("Max Violations Retest Failed", typeof(int))]
            public byte maxVioRrtFailed { get; set; } 

            [UnifiedOption("Retest Engine Off Violations", typeof(int))]
            public byte maxVioRrtEngineOff { get; set; } 

            [UnifiedOption("Max Violations High Brac", typeof(int))]
            public byte maxVioHighBac { get; set; } 

            [UnifiedOption("Max Violations Lockout", typeof(int))]
            public byte maxVioLockout { get; set; } 

            [UnifiedOption("Max Violations Handset Disconnect", typeof(int))]
            public byte maxVioHandsetDisconnect { get; set; } 

            /// <summary>
            /// This is labelled "Max Disconnects" but named for the relay. It sits next to the
            /// handset and camera disconnect counts, which are separate settings with their own
            /// labels.
            /// </summary>
            [UnifiedOption("Max Disconnects", typeof(int))]
            public byte maxVioRelayDisconnect { get; set; } 

            [UnifiedOption("Max Camera Disconnect Violations", typeof(int))]
            public byte maxVioCameraDisconnect { get; set; } 

            [UnifiedOption("Max Violations Arrival Test", typeof(int))]
            public byte maxVioArrivalTest { get; set; } 

            [UnifiedOption("Timed Fail Violations", typeof(int))]
            public byte maxVioTimedFail { get; set; } 

            [UnifiedOption("Timed High Brac Violations", typeof(int))]
            public byte maxVioTimedHighBracFail { get; set; } 

            /// <summary>
            /// Each flag here matches a maxVioX counter by suffix and is stored separately from it.
            /// Turning a flag off leaves its counter value unchanged.
            /// </summary>
            [UnifiedOption("Too Many Fails Applied Enabled", typeof(bool))]
            public bool vioFailsCountToOverall { get; set; }

            [UnifiedOption("Max Subsequent Lockouts Applied Enabled", typeof(bool))]
            public bool vio2ndAttemptsCountToOverall { get; set; }

            [UnifiedOption("Max Startup Enabled", typeof(bool))]
            public bool vioStartCountToOverall { get; set; }

            [UnifiedOption("Startup Test Refused Applied Enabled", typeof(bool))]
            public bool vioStartRefusedCountToOverall { get; set; }

            [UnifiedOption("Startup Test Failed Applied Enabled", typeof(bool))]
            public bool vioStartFailedCountToOverall { get; set; }

            [UnifiedOption("Max Retest Enabled", typeof(bool))]
            public bool vioRunningRetestCountToOverall { get; set; }

            [UnifiedOption("Retest Refused Enabled", typeof(bool))]
            public bool vioRrtRefusedCountToOverall { get; set; }

            [UnifiedOption("Retest Failed Enabled", typeof(bool))]
            public bool vioRrtFailedCountToOverall { get; set; }

            [UnifiedOption("Retest Engine Off Applied Enabled", typeof(bool))]
            public bool vioRrtEngineOffCountToOverall { get; set; }

            [UnifiedOption("Max High Brac Applied Enabled", typeof(bool))]
            public bool vioHighBacCountToOverall { get; set; }

            [UnifiedOption("Max Lockout Enabled", typeof(bool))]
            public bool vioLockoutCountToOverall { get; set; }

            /// <summary>
            /// This label and the arrival-test label below are written in the property-name style
            /// rather than as spaced words like their neighbours. They are kept exactly as written,
            /// because the label is the text the attribute carries.
            /// </summary>
            [UnifiedOption("ViolationsHandsetDisconnectCountToOverall Enabled", typeof(bool))]
            public bool vioHandsetDisconnectCountToOverall { get; set; }

            [UnifiedOption("Max Disconnects Applied Enabled", typeof(bool))]
            public bool vioRelayDisconnectCountToOverall { get; set; }

            [UnifiedOption("Camera Power Disconnect Enabled", typeof(bool))]
            public bool vioCameraDisconnectCountToOverall { get; set; }

            [UnifiedOption("ViolationsArrivalTestCountToOverall Enabled", typeof(bool))]
            public bool vioArrivalTestCountToOverall { get; set; }

            [UnifiedOption("Timed Fail Applied Enabled", typeof(bool))]
            public bool vioTimedFailCountToOverall { get; set; }

            [UnifiedOption("Timed High Brac Applied Enabled", typeof(bool))]
            public bool vioTimedHighBracFailCountToOverall { get; set; }

            /// <summary>
            /// This is a single byte used as a mask, so it holds up to eight on/off bits. The
            /// explicit zero matches the default, and no bits are set until the mask is assigned.
            /// </summary>
            [UnifiedOption("Banked Lockout Mask", typeof(int))]
            public byte bankedLockoutMask { get; set; } = 0;

            /// <summary>
            /// From here on, labels are camelCase copies of the property names. Renaming a property
            /// in this block does not change its label, so the two can drift apart.
            /// </summary>
            [UnifiedOption("displayStallProtectTime", typeof(bool))]
            public bool displayStallProtectTime { get; set; } 

            [UnifiedOption("clearRelayLog", typeof(bool))]
            public bool clearRelayLog { get; set; }  

            [UnifiedOption("hornPulsOnBracFail", typeof(bool))]
            public bool hornPulsOnBracFail { get; set; }  

            /// <summary>
            /// A byte, tagged as int, so the duration is limited to 0 through 255 in whatever unit
            /// the consumer applies. The shown code gives no unit.
            /// </summary>
            [UnifiedOption("hornPulsOnBracFailDuration", typeof(int))]
            public byte hornPulsOnBracFailDuration { get; set; } 

            [UnifiedOption("retestStopDrivingPrompt", typeof(bool))]
            public bool retestStopDrivingPrompt { get; set; }  

            /// <summary>
            /// The label states seconds, but the byte type caps the value at 255.
            /// </summary>
            [UnifiedOption("waitForLocationSeconds", typeof(int))]
            public byte waitForLocationSeconds { get; set; } 

            [UnifiedOption("accelerometerEnabled", typeof(bool))]
            public bool accelerometerEnabled { get; set; }  

            [UnifiedOption("displayViolationTimer", typeof(bool))]
            public bool displayViolationTimer { get; set; }  

            [UnifiedOption("overrideActiveAfterLockout", typeof(bool))]
            public bool overrideActiveAfterLockout { get; set; }  

            [UnifiedOption("startupWaitForPhoto", typeof(bool))]
            public bool startupWaitForPhoto { get; set; }  

            [UnifiedOption("safeDisconnectMenu", typeof(bool))]
            public bool safeDisconnectMenu { get; set; }  
            /// <summary>
            /// These three b-prefixed switches follow the same camelCase labelling as the block
            /// above them.
            /// </summary>
            [UnifiedOption("bVtcLimitOneTempLockout", typeof(bool))]
            public bool bVtcLimitOneTempLockout { get; set; }  

            [UnifiedOption("bVtcFollowUpTest", typeof(bool))]
            public bool bVtcFollowUpTest { get; set; }  

            [UnifiedOption("bStartupFailLogTempLockout", typeof(bool))]
            public bool bStartupFailLogTempLockout { get; set; }  

            private byte unused1 { get; set; }
            private byte unused2 { get; set; }
            private byte unused3 { get; set; }
            private byte unused4 { get; set; }
            private byte unused5 { get; set; }

            /// <summary>
            /// Each period here is a DateTime250, but the tag declares a TimeSpan. The third
            /// argument names the unit used for storage, so changing that argument changes how the
            /// same value is stored.
            /// </summary>
            [UnifiedOption("Grace Failure Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodFailure { get; set; }

            [UnifiedOption("Grace Service Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodServiceDate { get; set; }

            [UnifiedOption("Grace Log Full Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodEventLogFull { get; set; }

            /// <summary>
            /// Unlike the day-based grace periods around it, this period is stored in seconds and
            /// the next one in minutes. Copying a neighbouring line without changing the unit would
            /// store the value in the wrong scale.
            /// </summary>
            [UnifiedOption("Max Attempts Period", typeof(TimeSpan), DbStorageUnitType.Seconds)]
            public DateTime250 maxAttemptsResetSetting { get; set; }

            [UnifiedOption("High Brac Lockout Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public DateTime250 highBacLockoutDateSetting { get; set; }

            [UnifiedOption("Grace After Violation Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodViolation { get; set; }

            /// <summary>
            /// The grace periods from here down match the maxVioX counters and CountToOverall flags
            /// by suffix, in the same order. For example, gracePeriodRrtEngineOff goes with
            /// maxVioRrtEngineOff and vioRrtEngineOffCountToOverall.
            /// </summary>
            [UnifiedOption("Too Many Fails Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodFails { get; set; }

            [UnifiedOption("Max Subsequent Lockouts Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodViolation2ndAttempts { get; set; }

            [UnifiedOption("Max Startup Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodStart { get; set; }

            [UnifiedOption("Startup Test Refused Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodStartRefused { get; set; }

            [UnifiedOption("Startup Test Failed Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodStartFailed { get; set; }

            [UnifiedOption("Max Retest Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodRunningRetest { get; set; }

            [UnifiedOption("Retest Refused Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodRrtRefused { get; set; }

            [UnifiedOption("Retest Failed Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodRrtFailed { get; set; }

            [UnifiedOption("Retest Engine Off Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodRrtEngineOff { get; set; }

            [UnifiedOption("Max High Brac Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodHighBac { get; set; }

            [UnifiedOption("Max Lockout Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodLockout { get; set; }

            [UnifiedOption("GracePeriodHandsetDisconnect", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodHandsetDisconnect { get; set; }

            [UnifiedOption("Max Disconnects Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodRelayDisconnect { get; set; }

            [UnifiedOption("Camera Power Disconnect Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodCameraDisconnect { get; set; }

            [UnifiedOption("GracePeriodArrivalTest", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodArrivalTest { get; set; }

            [UnifiedOption("Timed Fail Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodTimedFail { get; set; }

            [UnifiedOption("Timed High Brac Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 gracePeriodTimedHighBracFail { get; set; } 

            /// <summary>
            /// The four lockout periods are numbered 1 to 4 and stored in minutes, unlike the
            /// day-based grace periods above. They are separate fields, not an array, so code that
            /// loops over them must name each one.
            /// </summary>
            [UnifiedOption("Lockout 1 Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public DateTime250 periodLockout1 { get; set; }

            [UnifiedOption("Lockout 2 Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public DateTime250 periodLockout2 { get; set; }

            [UnifiedOption("Lockout 3 Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public DateTime250 periodLockout3 { get; set; }

            [UnifiedOption("Lockout 4 Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public DateTime250 periodLockout4 { get; set; }

            /// <summary>
            /// The service reminder is stored in days, like the grace periods, although it is
            /// grouped with the lockout periods.
            /// </summary>
            [UnifiedOption("Service Reminder Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 periodServiceReminder { get; set; }

            [UnifiedOption("Immobilize Enabled", typeof(bool))]
            public bool immobilizationEnabled { get; set; }

            /// <summary>
            /// This is the only DateTime250 tagged as a DateTime with no unit argument. It holds a
            /// point in time, while the TimeSpan-tagged fields hold periods.
            /// </summary>
            [UnifiedOption("Immobilize End Date", typeof(DateTime))]
            public DateTime250 immobilizationEndTime { get; set; }

            /// <summary>
            /// Despite the restricted prefix shared with the drive-time fields, this is a day-based
            /// period like the grace periods. The switch for the time windows is restrictedEnabled,
            /// just below.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Grace Period", typeof(TimeSpan), DbStorageUnitType.Days)]
            public DateTime250 restrictedServiceSetting { get; set; }

            [UnifiedOption("Allowed Drive Times Enabled", typeof(bool))]
            public bool restrictedEnabled { get; set; }

            /// <summary>
            /// Start times 1 to 4 belong to Set A and 5 to 8 to Set B. Each start pairs with the
            /// end time of the same number, so restrictedOnTime6 (Set B, start 2) closes at
            /// restrictedOffTime6. These use the DateTime1900Rule unit rather than a plain duration
            /// unit.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set A - Start Time 1", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Start Time 2", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Start Time 3", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime3 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Start Time 4", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime4 { get; set; }

            /// <summary>
            /// The Set B starts continue the numbering at 5, not 1. The label's "Start Time 1"
            /// therefore corresponds to restrictedOnTime5.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set B - Start Time 1", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime5 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Start Time 2", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime6 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Start Time 3", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime7 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Start Time 4", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOnTime8 { get; set; }

            /// <summary>
            /// End times follow the same numbering as the starts. Off1 to Off4 close Set A's
            /// windows 1 to 4.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set A - End Time 1", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - End Time 2", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - End Time 3", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime3 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - End Time 4", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime4 { get; set; }

            /// <summary>
            /// Set B ends are numbered 5 to 8, each matching the restrictedOnTime with the same
            /// number.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set B - End Time 1", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime5 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - End Time 2", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime6 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - End Time 3", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime7 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - End Time 4", typeof(TimeSpan), DbStorageUnitType.DateTime1900Rule)]
            public DateTime250 restrictedOffTime8 { get; set; }

            /// <summary>
            /// The weekday switches are bytes tagged as bool options, one per day and per set.
            /// Suffix 1 is Set A and suffix 2 is Set B, a different numbering from the time fields
            /// above, which use 1 to 8.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set A - Sunday Enabled", typeof(bool))]
            public byte restrictedDaysSun1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Monday Enabled", typeof(bool))]
            public byte restrictedDaysMon1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Tuesday Enabled", typeof(bool))]
            public byte restrictedDaysTue1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Wednesday Enabled", typeof(bool))]
            public byte restrictedDaysWed1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Thursday Enabled", typeof(bool))]
            public byte restrictedDaysThu1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Friday Enabled", typeof(bool))]
            public byte restrictedDaysFri1 { get; set; }

            [UnifiedOption("Allowed Drive Times Set A - Saturday Enabled", typeof(bool))]
            public byte restrictedDaysSat1 { get; set; }

            /// <summary>
            /// The Set B weekday switches start here, one byte per weekday.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set B - Sunday Enabled", typeof(bool))]
            public byte restrictedDaysSun2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Monday Enabled", typeof(bool))]
            public byte restrictedDaysMon2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Tuesday Enabled", typeof(bool))]
            public byte restrictedDaysTue2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Wednesday Enabled", typeof(bool))]
            public byte restrictedDaysWed2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Thursday Enabled", typeof(bool))]
            public byte restrictedDaysThu2 { get; set; }

            [UnifiedOption("Allowed Drive Times Set B - Friday Enabled", typeof(bool))]
            public byte restrictedDaysFri2 { get; set; }

            /// <summary>
            /// The last Set B weekday switch ends the class. Each of the two sets has exactly seven
            /// day switches, running Sunday through Saturday.
            /// </summary>
            [UnifiedOption("Allowed Drive Times Set B - Saturday Enabled", typeof(bool))]
            public byte restrictedDaysSat2 { get; set; } 
        }
    }
}
