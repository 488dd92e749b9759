/*
 * Defines PamV3Options, a nested partial class of Protocol that holds one device setting per
 * public auto-property. It has no methods or logic, so values are read and written only through
 * property accessors, in any order. Most properties carry a UnifiedOption attribute whose name
 * string, declared type, storage unit and default describe the option apart from the property's
 * own C# type, so code that walks these attributes sees, for example, a double threshold where the
 * property stores a uint. The per-outcome violation maximums and the four DST boundary times have
 * no attribute, so anything that enumerates options by that attribute leaves them out. Each test
 * outcome (program or random test, failed or refused) appears in the grace, violation, maximum and
 * alert groups, so a new outcome kind needs a property in each group.
 */
using System;
using PlusDeviceHandler;
using PlusDomain;

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class PamV3Options
        {
            #region Await test Options
            /// <summary>
            /// The first five options use camelCase name strings that match their property names,
            /// while most options further down use spaced display names such as "Brac Warn Level";
            /// the name string and the property name are independent, so renaming one leaves the
            /// other unchanged.
            /// </summary>
            [UnifiedOption("humanFaceDetection", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool humanFaceDetection { set; get; }

            [UnifiedOption("clientFaceRecognition", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool clientFaceRecognition { set; get; }

            /// <summary>
            /// A byte, so the attempt count ranges from 0 to 255, and nothing in this class narrows
            /// that range further.
            /// </summary>
            [UnifiedOption("imageConfirmationAttempts", typeof(byte), DbStorageUnitType.Default, 1)]
            public byte imageConfirmationAttempts { set; get; }

            [UnifiedOption("enableManualAlcoholTest", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool enableManualAlcoholTest { set; get; }

            /// <summary>
            /// Declared as a TimeSpan in seconds but stored as a UInt16 count, so the longest
            /// timeout it can hold is 65535 seconds, about 18 hours 12 minutes.
            /// </summary>
            [UnifiedOption("imageConfirmationTimeout", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public UInt16 imageConfirmationTimeout { set; get; }
            #endregion
            /// <summary>
            /// All three BrAC levels are declared as double with the Mult1000 storage unit, while
            /// the properties hold uint, so the stored whole number and the option's declared
            /// double differ and are related only through that unit.
            /// </summary>
            [UnifiedOption("Brac Warn Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint warnLevel { set; get; }

            [UnifiedOption("Brac Fail Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint failLevel { set; get; }

            /// <summary>
            /// Has a separate on/off flag, highBracEnabled, declared right after it.
            /// </summary>
            [UnifiedOption("High Brac Level", typeof(double), DbStorageUnitType.Mult1000, 10000)]
            public uint highBacLevel { set; get; }

            [UnifiedOption("High Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool highBracEnabled { set; get; }

            /// <summary>
            /// Declared as int while the property is a byte, so the abort and violation limits
            /// range from 0 to 255.
            /// </summary>
            [UnifiedOption("Max Aborts", typeof(int), DbStorageUnitType.Default, 1)]
            public byte maxAborts { set; get; }

            [UnifiedOption("Max Violations", typeof(int), DbStorageUnitType.Default, 1)]
            public byte maxVio { set; get; }

            /// <summary>
            /// Each grace period is declared as a TimeSpan measured in days but stored as a
            /// DateTime250; the program, random and bypass grace periods further down use the same
            /// pairing.
            /// </summary>
            [UnifiedOption("Grace Failure Period", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodFailure { set; get; }

            [UnifiedOption("Grace Service Period", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodServiceDate { set; get; }//Grace Service Date. set by website based on test type selection.

            [UnifiedOption("Grace Log Full Period", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodEventLogFull { set; get; }

            [UnifiedOption("Grace After Violation Period", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodViolation { set; get; }

            /// <summary>
            /// Unlike the other DateTime250 periods, this one is declared in seconds rather than
            /// days.
            /// </summary>
            [UnifiedOption("Max Attempts Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public DateTime250 maxAttemptsResetSetting { set; get; }

            [UnifiedOption("Service Reminder Period", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 periodServiceReminder { set; get; }

            /// <summary>
            /// Declared with type Fc250HumID while the property is a HumMethod, so the option's
            /// declared type and the property type are two different types.
            /// </summary>
            [UnifiedOption("Hum List", typeof(Fc250HumID), DbStorageUnitType.Default, 1)]
            public HumMethod humEnabled { set; get; }

            /// <summary>
            /// The option name says Enabled, but the property is a byte named audioLevel and is
            /// declared as int, so it holds any value from 0 to 255 rather than only on or off.
            /// </summary>
            [UnifiedOption("Speaker Enabled", typeof(int), DbStorageUnitType.Default, 1)]
            public byte audioLevel { set; get; }

            /// <summary>
            /// Language, date format and time format are enum-typed properties whose options are
            /// declared as int.
            /// </summary>
            [UnifiedOption("Language", typeof(int), DbStorageUnitType.Default, 1)]
            public LanguageSetting languageSelect { set; get; }

            [UnifiedOption("Date Format", typeof(int), DbStorageUnitType.Default, 1)]
            public DateFormat L250_dateFormat { set; get; }

            [UnifiedOption("Time Format", typeof(int), DbStorageUnitType.Default, 1)]
            public TimeFormat L250_timeFormat { set; get; }

            /// <summary>
            /// Declared as int with a default of -1 while the property is a byte; the rest of the
            /// zone offset is kept in timeZoneMinutes.
            /// </summary>
            [UnifiedOption("Time Zone Base Offset", typeof(int), DbStorageUnitType.Default, -1)]
            public byte timeZone { set; get; }

            [UnifiedOption("Breath Temperature Abort Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool enableBreathTempAbort { set; get; }

            /// <summary>
            /// Works together with dstStartCurrent, dstEndCurrent, dstStartNext and dstEndNext,
            /// none of which carries an option attribute.
            /// </summary>
            [UnifiedOption("DST Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dstEnabled { set; get; }

            [UnifiedOption("High Temperature Cell Abort Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool highCellTempAbort { set; get; }

            [UnifiedOption("Log Breath Temperatures Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool logBreathTempData { set; get; }

            /// <summary>
            /// This flag, the hum-override flag and the one-valid-signature flag are three separate
            /// booleans that all concern the breath signature abort.
            /// </summary>
            [UnifiedOption("Breath Signature Abort Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool fcBreathSignatureAbortEnable { set; get; }

            [UnifiedOption("Hum Overrides Signature Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool humOverrideBreathSignatureAbort { set; get; }
            [UnifiedOption("One Valid Signature Accepts Sample Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool oneValidBreathSignatureAcceptsSample { set; get; }

            /// <summary>
            /// The three show flags pick which result bands display a BrAC value, and
            /// bracDisplayType sets its format.
            /// </summary>
            [UnifiedOption("Show Passed Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dispPassBrac { set; get; }

            [UnifiedOption("Show Warn Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dispWarnBrac { set; get; }

            [UnifiedOption("Show Fail Brac Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool dispFailBrac { set; get; }

            [UnifiedOption("Brac Display Type", typeof(int), DbStorageUnitType.Default, 1)]
            public BracDisplayFormat bracDisplayType { set; get; }

            /// <summary>
            /// The four wait periods are declared as TimeSpan in seconds and stored as plain
            /// counts: the two uint ones reach about 4.29 billion seconds, while the two ushort
            /// ones stop at 65535 seconds.
            /// </summary>
            [UnifiedOption("Wait Period After Max Aborts", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint mabtWaitAbortsTimeSec { set; get; } //Max Abort Wait Abort Time (sec)
            [UnifiedOption("Blow Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint blowWaitSec { set; get; }//Blow Wait Time (sec) | used as wait after a sample delivered. set by website 
            /// <summary>
            /// Stored as a ushort, so a retest wait of 20 hours (72000 seconds) cannot be held; the
            /// largest value is 65535 seconds.
            /// </summary>
            [UnifiedOption("Retest Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort initialFailWaitSec { set; get; }//Fail to Retest Wait Time
            [UnifiedOption("Startup Test Abort Retest Wait Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public ushort abortIntervalSec { set; get; }
            /// <summary>
            /// Declared as double with the Mult10 storage unit while the property is a float in
            /// litres, so the two values are related through that unit.
            /// </summary>
            [UnifiedOption("Breath Volume (L)", typeof(double), DbStorageUnitType.Mult10, 1)]
            public float minBreathSampleVolume { set; get; }

            [UnifiedOption("Emergency Bypass List", typeof(int), DbStorageUnitType.Default, 1)]
            public OverrideSetting overrideBypassSetting { set; get; }

            /// <summary>
            /// Declared as long while the property is an unsigned 64-bit integer, so values above
            /// 9,223,372,036,854,775,807 have no long counterpart.
            /// </summary>
            [UnifiedOption("Vehicle ID", typeof(long), DbStorageUnitType.Default, 1)]
            public UInt64 vehicleId { set; get; }

            /// <summary>
            /// A UInt16 declared as int, so jurisdiction IDs range from 0 to 65535.
            /// </summary>
            [UnifiedOption("Jurisdiction ID", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 jurisdictionId { set; get; }

                        #region Grace Periods and Recalls
            /// <summary>
            /// The four grace periods cover program failed, program refused, random failed and
            /// random refused; the same four outcomes appear again in the violation and alert
            /// groups.
            /// </summary>
            [UnifiedOption("gracePeriodProgramTestFailed", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodProgramTestFailed { set; get; }      // Grace period when a program test has been failed

            [UnifiedOption("gracePeriodProgramTestRefused", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodProgramTestRefused { set; get; }     // Grace period when a program test has been refused

            [UnifiedOption("gracePeriodRandomTestFailed", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodRandomTestFailed { set; get; }       // Grace period when a random test has been failed

            [UnifiedOption("gracePeriodRandomTestRefused", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodRandomTestRefused { set; get; }      // Grace period when a random test has been refused
            #endregion

            #region Violations
            /// <summary>
            /// Each CountToOverall flag belongs to one of the four outcomes and is kept separate
            /// from the overall maxVio limit above.
            /// </summary>
            [UnifiedOption("vioProgramTestFailedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioProgramTestFailedCountToOverall { set; get; }

            [UnifiedOption("vioProgramTestRefusedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioProgramTestRefusedCountToOverall { set; get; }

            [UnifiedOption("vioRandomTestFailedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioRandomTestFailedCountToOverall { set; get; }

            [UnifiedOption("vioRandomTestRefusedCountToOverall", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool vioRandomTestRefusedCountToOverall { set; get; }

            /// <summary>
            /// These four per-outcome maximums carry no UnifiedOption attribute, unlike their
            /// neighbours, so anything that finds options through that attribute does not see them;
            /// each is a byte from 0 to 255.
            /// </summary>
            public byte maxVioProgramTestFailed { set; get; }

            public byte maxVioProgramTestRefused { set; get; }

            public byte maxVioRandomTestFailed { set; get; }

            public byte maxVioRandomTestRefused { set; get; }
            #endregion

            #region Alerts
            /// <summary>
            /// alertRecordedViolation covers violations in general, and the next four flags follow
            /// the same four test outcomes as the grace and violation groups.
            /// </summary>
            [UnifiedOption("alertRecordedViolation", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedViolation { set; get; }

            [UnifiedOption("alertRecordedProgramTestFailed", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedProgramTestFailed { set; get; }

            [UnifiedOption("alertRecordedProgramTestRefused", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedProgramTestRefused { set; get; }

            [UnifiedOption("alertRecordedRandomTestFailed", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRandomTestFailed { set; get; }

            [UnifiedOption("alertRecordedRandomTestRefused", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alertRecordedRandomTestRefused { set; get; }
            #endregion

            /// <summary>
            /// Each of these standalone flags is a bool declared with default 1.
            /// </summary>
            [UnifiedOption("quickTestEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool quickTestEnabled { set; get; }
            [UnifiedOption("bracCompensationEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool bracCompensationEnabled { set; get; }

            [UnifiedOption("adjustInternalCalOnStability", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool adjustInternalCalOnStability { set; get; }

            [UnifiedOption("abortIfSuckAfterTest", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool abortIfSuckAfterTest { set; get; }
            
            [UnifiedOption("alwaysPlayVioAlert", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool alwaysPlayVioAlert { set; get; }

            [UnifiedOption("emiCorrectionAbortEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool emiCorrectionAbortEnabled { set; get; }

            /// <summary>
            /// Works with gracePeriodAfterBypass, declared next, which sets how long that recall
            /// runs.
            /// </summary>
            [UnifiedOption("recallAfterBypass", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool recallAfterBypass { set; get; }               // If TRUE a recall shall be created that expires after the grace period when a car is bypassed (meaning a random start) 

            [UnifiedOption("gracePeriodAfterBypass", typeof(TimeSpan), DbStorageUnitType.Days, 1)]
            public DateTime250 gracePeriodAfterBypass { set; get; }    // Grace period that starts from bypass time

            /// <summary>
            /// None of the four DST boundaries carries an option attribute; holding both this
            /// year's and next year's start and end lets the change-over into the next year be
            /// described without new values.
            /// </summary>
            public DateTime250 dstStartCurrent { set; get; }           // Start time of dst for this year (2 words in packed format)
            public DateTime250 dstEndCurrent { set; get; }             // End time of dst for this year (2 words in packed format)
            public DateTime250 dstStartNext { set; get; }              // Start time of dst for next year (2 words in packed format)
            public DateTime250 dstEndNext { set; get; }                // End time of dst for next year (2 words in packed format)

            /// <summary>
            /// Paired with timeZone, which holds the base offset; this byte holds 0 to 255.
            /// </summary>
            [UnifiedOption("timeZoneMinutes", typeof(int), DbStorageUnitType.Default, 1)]
            public byte timeZoneMinutes { set; get; }                 // Remaining minutes in our timezone (EST etc. -300)

            /// <summary>
            /// The ten recall pairs run from Event1 with NumPerMin1 to Event10 with NumPerMin10;
            /// each event is a UInt16 and each rate a byte, both declared as int, so rates range
            /// from 0 to 255 per minute, and pairs 1 to 5 and 6 to 10 map to the two batches named
            /// in the comments.
            /// </summary>
            [UnifiedOption("repeatedEventRecallEvent1", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent1 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Event 1
            [UnifiedOption("repeatedEventRecallNumPerMin1", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin1 { set; get; }  //  : The parameters NEEDS to be defined in pairs. SM 250 Get & Set Recall Repeated Parameters Batch part 1 Number per Minute 1
            [UnifiedOption("repeatedEventRecallEvent2", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent2 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Event 2
            [UnifiedOption("repeatedEventRecallNumPerMin2", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin2 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Number per Minute 2
            [UnifiedOption("repeatedEventRecallEvent3", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent3 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Event 3
            [UnifiedOption("repeatedEventRecallNumPerMin3", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin3 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Number per Minute 3
            [UnifiedOption("repeatedEventRecallEvent4", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent4 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Event 4
            [UnifiedOption("repeatedEventRecallNumPerMin4", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin4 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Number per Minute 4
            [UnifiedOption("repeatedEventRecallEvent5", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent5 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Event 5
            [UnifiedOption("repeatedEventRecallNumPerMin5", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin5 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 1 Number per Minute 5
            [UnifiedOption("repeatedEventRecallEvent6", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent6 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Event 6
            [UnifiedOption("repeatedEventRecallNumPerMin6", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin6 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Number per Minute 6
            [UnifiedOption("repeatedEventRecallEvent7", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent7 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Event 7
            [UnifiedOption("repeatedEventRecallNumPerMin7", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin7 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Number per Minute 7
            [UnifiedOption("repeatedEventRecallEvent8", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent8 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Event 8
            [UnifiedOption("repeatedEventRecallNumPerMin8", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin8 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Number per Minute 8
            [UnifiedOption("repeatedEventRecallEvent9", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent9 { set; get; }    // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Event 9
            [UnifiedOption("repeatedEventRecallNumPerMin9", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin9 { set; get; }  // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Number per Minute 9
            [UnifiedOption("repeatedEventRecallEvent10", typeof(int), DbStorageUnitType.Default, 1)]
            public UInt16 repeatedEventRecallEvent10 { set; get; }   // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Event 10
            [UnifiedOption("repeatedEventRecallNumPerMin10", typeof(int), DbStorageUnitType.Default, 1)]
            public byte repeatedEventRecallNumPerMin10 { set; get; } // SM 250 Get & Set Recall Repeated Parameters Batch part 2 Number per Minute 10

            /// <summary>
            /// This sync flag and the triangulation flag below are independent booleans, so either
            /// can be on without the other.
            /// </summary>
            [UnifiedOption("networkTimeSync", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool networkTimeSync { set; get; }               // TRUE enables Network time to Sync with BAIID
          
            [UnifiedOption("cellTriangulationEnabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool cellTriangulationEnabled { set; get; }	// TRUE enables Cell triangulation to Sync with BAIID

            /// <summary>
            /// A boolean with a declared default of 1, like every other flag in this class.
            /// </summary>
            [UnifiedOption("warnAsFail", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool warnAsFail { set; get; }
        }
    }
}
