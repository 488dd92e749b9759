/*
 * Gives every new HandsetOptions its full default configuration through one parameterless
 * constructor; no device, file or other call is involved. The constructor first creates the block
 * preamble and stamps its magic number, layout and length. It then assigns each option a literal
 * in one long flat sequence. Thresholds and counters are plain numbers, while every period or time
 * is a fresh DateTime250 built from six numeric parts; the commented defaults show that the third
 * part counts days and the fourth counts hours. Each violation category gets a matching group of
 * settings: a maximum count, a flag for counting toward the overall total, an alert flag and a
 * grace period.
 */
using System.Reflection;

namespace L250_DLL
{
    public partial class Protocol
    {
        #region Unified (Library) Options
        public partial class HandsetOptions
        {
            #region Backing Variables and Keys
            /// <summary>
            /// Holds the same six parts that the constructor passes for warmupTime1 to warmupTime3,
            /// where the existing comment marks 99 in the hours position as disabled. The
            /// constructor builds those three values itself instead of reading this field, so
            /// changing this field alone does not change the defaults.
            /// </summary>
            private DateTime250 WARMUP_DISABLED = new DateTime250(0, 0, 0, 99, 0, 0);
            /// <summary>
            /// This is the only member here that needs System.Reflection. The constructor never
            /// assigns it, so it stays null until other code fills it, and anything that reads it
            /// must handle null.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;
            #endregion
            #region Constructors and Destructors

            /// <summary>
            /// Every assignment writes a literal, so two instances built here start equal field by
            /// field. They still share no DateTime250 value, because each time-type option gets its
            /// own new DateTime250 call.
            /// </summary>
            public HandsetOptions()
            {
                // The preamble is created first so that the next three lines have an instance to
                // write into.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_HANDSET_OPTIONS;
                preamble.layout = 22; // pro version 22
                // Length is a fixed literal and is not computed from the options below. It stays
                // 823 whatever defaults are changed or added in this constructor.
                preamble.length = 823;
                // Levels are stored as whole thousandths, as the existing comments show: 200 /
                // 1000 gives 0.200, so a level of 0.080 would be written as 80.
                warnLevel = 200; // 0.200 - 0 = disable
                failLevel = 250; // 0.250 - 0 = disable
                // failLevelRrt defaults to the same 250 as failLevel. Unlike the levels around it,
                // it carries no note that 0 disables it.
                failLevelRrt = 250; // 0.250
                // The three level defaults ascend: 200 for warn, 250 for fail and 800 here.
                highBacLevel = 800; // 0.800 - 0 = disable
                // The high level is set above, but both highBracEnabled and highBracLockoutEnabled
                // default to false. Of the lockout switches in this group, only
                // lockoutAfterRetestEnabled starts true.
                highBracEnabled = false;
                lockoutViolationEnabled = false;
                lockoutAfterRetestEnabled = true;
                highBracLockoutEnabled = false;
                countAbortsAsAttempts = false;
                maxLockoutHighBacs = 3;
                maxAborts = 5;
                maxStartupAttempts = 1;
                maxRetestAttempts = 1;
                maxLockouts = 3;
                maxTimedFails = 3;
                maxTimedHighBracFails = 3;
                maxVio = 5;
                // Every per-category violation maximum from here through maxVioRandomTestRefused
                // is 0xFF, except maxVioStart and maxVioRunningRetest, which are 1. maxVio itself,
                // set just above, is 5.
                maxVioFails = 0xFF; // 255
                maxVio2ndAttempts = 0xFF; // 255
                maxVioStart = 0x01; // 1
                maxVioStartRefused = 0xFF; // 255
                maxVioStartFailed = 0xFF; // 255
                maxVioRunningRetest = 0x01; // 1
                maxVioRrtRefused = 0xFF; // 255
                maxVioRrtFailed = 0xFF; // 255
                maxVioRrtEngineOff = 0xFF; // 255
                maxVioHighBac = 0xFF; // 255
                maxVioLockout = 0xFF; // 255
                maxVioHandsetDisconnect = 0xFF; // 255
                maxVioRelayDisconnect = 0xFF; // 255
                maxVioCameraDisconnect = 0xFF; // 255
                maxVioArrivalTest = 0xFF; // 255
                maxVioTimedFail = 0xFF; // 255
                maxVioTimedHighBracFail = 0xFF; // 255
                maxVioProgramTestFailed = 0xFF; // 255
                maxVioProgramTestRefused = 0xFF; // 255
                maxVioRandomTestFailed = 0xFF; // 255
                maxVioRandomTestRefused = 0xFF; // 255
                // Counting toward the overall total is switched on for every category except
                // fails, second attempts and camera disconnects.
                vioFailsCountToOverall = false;
                vio2ndAttemptsCountToOverall = false;
                vioStartCountToOverall = true;
                vioStartRefusedCountToOverall = true;
                vioStartFailedCountToOverall = true;
                vioRunningRetestCountToOverall = true;
                vioRrtRefusedCountToOverall = true;
                vioRrtFailedCountToOverall = true;
                vioRrtEngineOffCountToOverall = true;
                vioHighBacCountToOverall = true;
                vioLockoutCountToOverall = true;
                vioHandsetDisconnectCountToOverall = true;
                vioRelayDisconnectCountToOverall = true;
                vioCameraDisconnectCountToOverall = false;
                vioArrivalTestCountToOverall = true;
                vioTimedFailCountToOverall = true;
                vioTimedHighBracFailCountToOverall = true;
                vioProgramTestFailedCountToOverall = true;
                vioProgramTestRefusedCountToOverall = true;
                vioRandomTestFailedCountToOverall = true;
                vioRandomTestRefusedCountToOverall = true;
                bankedLockoutMask = BANK_HIGH_BAC_LOCKOUT | BANK_NORMAL_LOCKOUT; // high bac and post test lockout
                displayStallProtectTime = false;
                clearRelayLog = false;
                hornPulsOnBracFail = false;
                // The duration is set to 30 even though hornPulsOnBracFail, just above, defaults
                // to false.
                hornPulsOnBracFailDuration = 30;
                retestStopDrivingPrompt = false; // By default the instruction to stop driving prompt at start of running retest is disabled
                waitForLocationSeconds = 0;      // By default we don't wait for GPS coordinates or a timeout before starting the arrival test
                accelerometerEnabled = false;     // Accelerometer is off by default
                displayViolationTimer = false;   // Disabled for backwards compatibility
                overrideActiveAfterLockout = false;
                startupWaitForPhoto = false;
                safeDisconnectMenu = false;
                bVtcLimitOneTempLockout = false;
                bVtcFollowUpTest = false;
                bStartupFailLogTempLockout = false;
                unused1 = 0;
                unused2 = 0;
                unused3 = 0;
                unused4 = 0;
                unused5 = 0;
                gracePeriodFailure = new DateTime250(0, 0, 3, 0, 0, 0); // 3 days
                gracePeriodServiceDate = new DateTime250(0, 0, 7, 0, 0, 0); // 7 days
                gracePeriodEventLogFull = new DateTime250(0, 0, 3, 0, 0, 0); // 3 days
                maxAttemptsResetSetting = new DateTime250(0, 0, 0, 4, 0, 0); // 4 hours
                highBacLockoutDateSetting = new DateTime250(0, 0, 0, 8, 0, 0); // 8 hours
                // Every per-category grace period from here to gracePeriodRandomTestRefused is
                // five days. That is longer than the three days given to gracePeriodFailure and
                // gracePeriodEventLogFull. Each line builds its own DateTime250, so one period can
                // be edited without touching the others.
                gracePeriodViolation = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodFails = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodViolation2ndAttempts = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodStart = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodStartRefused = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodStartFailed = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRunningRetest = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRrtRefused = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRrtFailed = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRrtEngineOff = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodHighBac = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodLockout = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodHandsetDisconnect = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRelayDisconnect = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodCameraDisconnect = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodArrivalTest = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodTimedFail = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodTimedHighBracFail = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodProgramTestFailed = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodProgramTestRefused = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRandomTestFailed = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                gracePeriodRandomTestRefused = new DateTime250(0, 0, 5, 0, 0, 0); // 5 days
                // The lockout periods put their value in the fifth DateTime250 part, one position
                // below the hours used by the settings above. The second period is 15, while the
                // first, third and fourth are 5.
                periodLockout1 = new DateTime250(0, 0, 0, 0, 5, 0);
                periodLockout2 = new DateTime250(0, 0, 0, 0, 15, 0);
                periodLockout3 = new DateTime250(0, 0, 0, 0, 5, 0);
                periodLockout4 = new DateTime250(0, 0, 0, 0, 5, 0);
                periodServiceReminder = new DateTime250(0, 0, 7, 0, 0, 0);	// 7 days
                immobilizationEnabled = false;
                // The parameterless DateTime250 is used for every time that starts unset here: the
                // immobilization end, the sixteen restricted on and off times, and the event-clear
                // start and end.
                immobilizationEndTime = new DateTime250();
                // As its comment says, this is one hour, written as 1 in the fourth part. It is
                // set even though restrictedEnabled defaults to false.
                restrictedServiceSetting = new DateTime250(0, 0, 0, 1, 0, 0); // 1 hours
                restrictedEnabled = false;
                restrictedOnTime1 = new DateTime250();
                restrictedOnTime2 = new DateTime250();
                restrictedOnTime3 = new DateTime250();
                restrictedOnTime4 = new DateTime250();
                restrictedOnTime5 = new DateTime250();
                restrictedOnTime6 = new DateTime250();
                restrictedOnTime7 = new DateTime250();
                restrictedOnTime8 = new DateTime250();
                restrictedOffTime1 = new DateTime250();
                restrictedOffTime2 = new DateTime250();
                restrictedOffTime3 = new DateTime250();
                restrictedOffTime4 = new DateTime250();
                restrictedOffTime5 = new DateTime250();
                restrictedOffTime6 = new DateTime250();
                restrictedOffTime7 = new DateTime250();
                restrictedOffTime8 = new DateTime250();
                // There are eight on and off times but only two sets of weekday values, numbered 1
                // and 2. All fourteen weekday values start at 0.
                restrictedDaysSun1 = 0;
                restrictedDaysMon1 = 0;
                restrictedDaysTue1 = 0;
                restrictedDaysWed1 = 0;
                restrictedDaysThu1 = 0;
                restrictedDaysFri1 = 0;
                restrictedDaysSat1 = 0;
                restrictedDaysSun2 = 0;
                restrictedDaysMon2 = 0;
                restrictedDaysTue2 = 0;
                restrictedDaysWed2 = 0;
                restrictedDaysThu2 = 0;
                restrictedDaysFri2 = 0;
                restrictedDaysSat2 = 0;
                // Disable warmup timers
                warmupTime1 = new DateTime250(0, 0, 0, 99, 0, 0);
                // All three warmup timers repeat the six parts held in WARMUP_DISABLED. A new
                // warmup slot would need the same 99 in the hours position to start disabled like
                // these.
                warmupTime2 = new DateTime250(0, 0, 0, 99, 0, 0);
                warmupTime3 = new DateTime250(0, 0, 0, 99, 0, 0);
                // The running-retest sanction timings ascend, with the tone at 30, horn blows at
                // 300 and horn violation at 360. The startup sanction lines further down repeat
                // the same three numbers.
                rrtSanctionToneSec = 30;
                rrtSanctionHornBlowsSec = 300;
                rrtSanctionHornViolationSec = 360;
                // Each of the three running-retest pairs has a low of 5 and a high of 30 in the
                // fifth part, so the low bound stays under the high bound in all three pairs.
                firstRunningRetestLow = new DateTime250(0, 0, 0, 0, 5, 0);
                firstRunningRetestHigh = new DateTime250(0, 0, 0, 0, 30, 0);
                secondRunningRetestLow = new DateTime250(0, 0, 0, 0, 5, 0);
                secondRunningRetestHigh = new DateTime250(0, 0, 0, 0, 30, 0);
                thirdRunningRetestLow = new DateTime250(0, 0, 0, 0, 5, 0);
                thirdRunningRetestHigh = new DateTime250(0, 0, 0, 0, 30, 0);
                humEnabled = HumMethod.CONTINUOUS;
                audioLevel = 7;
                languageSelect = LanguageSetting.ENGLISH;
                L250_dateFormat = DateFormat.MM_DD_YY;
                L250_timeFormat = TimeFormat.AM_PM;
                timeZone = 5;
                clearCameraLog = false;
                postTestPhoto = false;
                recallToneRetest = false;
                runningRetestEnabled = true;
                hornEnabled = true;
                enableBreathTempAbort = false;
                bracFailEngineOffHornOff = false;
                rrtImmobilizeWarning = false;
                repeatedRetest = false;
                dstEnabled = true;
                canOperateWithoutRelay = false;
                highCellTempAbort = true;
                logBreathTempData = false;
                fcBreathSignatureAbortEnable = true;
                humOverrideBreathSignatureAbort = true;
                oneValidBreathSignatureAcceptsSample = true;
                bracFailHornEnable = true;
                rrtEngineOffViolation = false;
                targetDetectEnabled = false;
                targetTrackEnabled = false;
                dispPassBrac = false;
                dispWarnBrac = false;
                dispFailBrac = false;
                bracDisplayType = BracDisplayFormat.G_PER_210L;
                vtcStartEnable = false;
                vtcRetestEnable = false;
                // The startup and retest wait defaults differ, 360 against 240. The arrival wait
                // set near the end is 600, which its own comment gives in minutes.
                vtcStartWaitTime = 360;
                vtcRetestWaitTime = 240;
                mabtWaitAbortsTimeSec = 300;
                blowWaitSec = 60;
                startupWaitSec = 60;
                stallProtectSec = 120;
                startSanctionToneSec = 30;
                startSanctionHornBlowsSec = 300;
                startSanctionHornViolationSec = 360;
                timedFailsMin = 0;
                timedHighBracFailsMin = 0;
                initialFailWaitSec = 45;
                retestFailWaitSec = 45;
                abortIntervalSec = 30;
                abortIntervalRunningSec = 30;
                minBreathSampleVolume = 1.5f;
                run12VoltAltLevel = 13.2f;
                minTachFreq = 27;
                L250_runMethod = RunMethod.VOLT;
                maxHandsetDisconnectTime = 30;		// L250.DLL sets to a default of 30 seconds
                maxCameraDisconnectTime = 30;		// L250.DLL sets to a default of 30 seconds
                relaySerialNumberMate = 0;
                cameraSerialNumberMate = 0;
                lowPowerIdleMinutes = 5;
                powerManagementEnabled = PowerManagementSetting.OFF;
                minMaintainVolt = 5.0f;
                eventClearStart = new DateTime250();
                eventClearEnd = new DateTime250();
                overrideBypassSetting = OverrideSetting.BOTH_ENABLED;
                L250_systemType = SystemType.WIRELESS_CAMERA;
                handsetDisconnectViolationHornTime = 30; // 30 sec
                handsetDisconnectHornEnable = false;
                rrtEngineOffHornOff = false;
                timedFailStartupOnly = false;
                timedHighBracFailStartupOnly = false;
                testRefusedEngineOffHornOff = false;
                engineRunRiseVolt = 0.35f;  // 0.35V just a starting point - tune in field
                engineRunMaxVolt = 13.8f;   // 13.8V just a starting point - tune in field
                runningRetestEngineOffGrace = 5;  // 5 seconds
                noReattemptsUntilRetest = false;

                // ///////////////////////////////////
                // Per Jurisdiction Options
                // ///////////////////////////////////
                maxVtcStartupAttempts = 1;
                maxVtcRetestAttempts = 1;

                displayVtcAttemptsRemaining = false;
                // The L suffix makes this a long literal, while jurisdictionId uses a plain int
                // literal.
                vehicleId = 0x0L;
                jurisdictionId = 0x0000;

                // Alert flags that correspond with I2R alert types
                alertRecordedViolation = false;
                // Every alert flag, one per violation category, starts false. The ConsecutiveFails
                // and WarnRetest alert flags are set further down along with the rest of their
                // categories.
                alertRecordedFails = false;
                alertRecordedViolation2ndAttempts = false;
                alertRecordedStart = false;
                alertRecordedStartRefused = false;
                alertRecordedStartFailed = false;
                alertRecordedRunningRetest = false;
                alertRecordedRrtRefused = false;
                alertRecordedRrtFailed = false;
                alertRecordedRrtEngineOff = false;
                alertRecordedHighBac = false;
                alertRecordedLockout = false;
                alertRecordedHandsetDisconnect = false;
                alertRecordedRelayDisconnect = false;
                alertRecordedCameraDisconnect = false;
                alertRecordedArrivalTest = false;
                alertRecordedTimedFail = false;
                alertRecordedTimedHighBracFail = false;
                alertRecordedProgramTestFailed = false;
                alertRecordedProgramTestRefused = false;
                alertRecordedRandomTestFailed = false;
                alertRecordedRandomTestRefused = false;

                countStartAbortAsAttempt = false;
                noAttempts = false;
                // noAttemptsTimer and the two counters below are given values even though
                // noAttempts defaults to false.
                noAttemptsTimer = 100;
                noAttemptsHornandLightActive = false;
                noAttemptsCounter = 3;
                noAttemptsRefusalCounter = 3;

                quickTestEnabled = false;
                bracCompensationEnabled = false;
                adjustInternalCalOnStability = false;
                countAbortsTowardNoAttempts = false;
                retestForEngineOnStallProtect = false;
                noAttemptsForStartup = false;
                stallProtectEnabledWithNoAttempts = false;
                powerDisconnectMinutes = 5;
                lockoutAfterRetestRefused = false;
                temporaryLockoutRetestMinutes = 0;
                abortIfSuckAfterTest = false;
                alwaysPlayVioAlert = false;
                endStallProtectOnHandsetDisconnect = false;
                playNyAlertOnRetestFail = false;
                emiCorrectionAbortEnabled = false;
                vtcHornDelay = false;
                vtcHoldoffSec = 0;
                noBlowWaitRefresh = false;
                logStallProtectDisallowed = false;
                // This group and the WarnRetest group further down follow the same four-setting
                // pattern as the earlier categories: a 0xFF maximum, counted toward the overall
                // total, alert off and a five-day grace period. A new category added here needs
                // all four settings.
                maxVioConsecutiveFails = 0xFF;
                vioConsecutiveFailsCountToOverall = true;
                alertRecordedConsecutiveFails = false;
                gracePeriodConsecutiveFails = new DateTime250(0, 0, 5, 0, 0, 0);
                // maxConsecutiveFails is 0, which is separate from the 0xFF set for
                // maxVioConsecutiveFails above.
                maxConsecutiveFails = 0;
                recallAfterBypass = false;
                // By the same part positions as the other grace periods this is one day, shorter
                // than their five days.
                gracePeriodAfterBypass = new DateTime250(0, 0, 1, 0, 0, 0);
                overrideStartsHoursLimit = 0;
                // All four DST dates get the same six parts, 0, 1, 1, 0, 0, 0, so the current and
                // next start and end dates begin equal to each other while dstEnabled is true.
                dstStartCurrent = new DateTime250(0, 1, 1, 0, 0, 0);
                dstEndCurrent = new DateTime250(0, 1, 1, 0, 0, 0);
                dstStartNext = new DateTime250(0, 1, 1, 0, 0, 0);
                dstEndNext = new DateTime250(0, 1, 1, 0, 0, 0);
                timeZoneMinutes = 0;
                repeatedEventRecallEvent1 = 0;
                // The ten recall slots are pairs of an event value and a per-minute value. Every
                // slot gets 0 for the event and 0xFF for the count, so all slots begin identical.
                repeatedEventRecallNumPerMin1 = 0xFF;
                repeatedEventRecallEvent2 = 0;
                repeatedEventRecallNumPerMin2 = 0xFF;
                repeatedEventRecallEvent3 = 0;
                repeatedEventRecallNumPerMin3 = 0xFF;
                repeatedEventRecallEvent4 = 0;
                repeatedEventRecallNumPerMin4 = 0xFF;
                repeatedEventRecallEvent5 = 0;
                repeatedEventRecallNumPerMin5 = 0xFF;
                repeatedEventRecallEvent6 = 0;
                repeatedEventRecallNumPerMin6 = 0xFF;
                repeatedEventRecallEvent7 = 0;
                repeatedEventRecallNumPerMin7 = 0xFF;
                repeatedEventRecallEvent8 = 0;
                repeatedEventRecallNumPerMin8 = 0xFF;
                repeatedEventRecallEvent9 = 0;
                repeatedEventRecallNumPerMin9 = 0xFF;
                repeatedEventRecallEvent10 = 0;
                repeatedEventRecallNumPerMin10 = 0xFF;
                logIgnitionSwitchChange = false;
                logAlertStateRetest = false;
                logVoltageOnEngineStateChange = false;
                vtcArrivalEnabled = false;
                // The arrival sanction reuses 30 and 360 from the startup and running-retest
                // sanctions but sets no horn-blows value.
                arrivalSanctionToneSec = 30;
                arrivalSanctionHornViolationSec = 360;
                arrivalVtcWaitTime = 600;		// VTC wait time before or after arrival test (n - minutes)
                // maxVtcArrivalAttempts is 3, while the startup and retest attempt limits set
                // earlier are 1.
                maxVtcArrivalAttempts = 3;
                noLockoutForVtcRefusal = false;
                logWaitAfterStartArrivalFail = false;
                warnRetestRequiresRetest = false;
                warnStartupRequiresRetest = false;
                warnAdditionalTestTimerMinutes = 15;
                maxVioWarnRetest = 0xFF;
                vioWarnRetestCountToOverall = true;
                alertRecordedWarnRetest = false;
                gracePeriodWarnRetest = new DateTime250(0, 0, 5, 0, 0, 0);
                // powerDisconnectedVioTimeMinutes and powerDisconnectMinutes, set earlier, both
                // default to 5.
                powerDisconnectedVioTimeMinutes = 5;
                soundHornOnOverrideExpire = false;
            }

            /// <summary>
            /// Copy constructor, as the other options classes have: every settable property is
            /// taken from opt, and each DateTime250 is copied so the two instances share none.
            /// </summary>
            public HandsetOptions(HandsetOptions opt) : this()
            {
                foreach (var info in GetType().GetProperties())
                {
                    if (!info.CanWrite || info.GetIndexParameters().Length != 0)
                        continue;
                    var value = info.GetValue(opt, null);
                    info.SetValue(this, value is DateTime250 date ? new DateTime250(date) : value, null);
                }
            }
            #endregion
        }
        #endregion
    }
}
