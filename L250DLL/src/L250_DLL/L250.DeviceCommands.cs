/*
 * Wraps single protocol commands to the relay, handset, PAMv3 sampler, camera and MMU boards in
 * methods that choose the target device and pack the arguments for SendCommand. Most handset
 * commands go to the PAMv3 sampler instead whenever pamV3SamplerInfo reports it connected. The
 * test starters send a command, poll HandsetIsTesting for up to 1.5 s, retry up to three times,
 * and start StartCalWorker once testing is seen. SetServiceVariables and ClearServiceVariables
 * share the saved pre-service pages and the m_ServiceVarsSet flag. Photo download keeps its
 * progress in fields that StartPhotoDownload, ContinuePhotoDownload, GetPhotoProgress and
 * GetPhotos all read.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static L250_DLL.Protocol;
using System.Text.RegularExpressions;

/*
 * Device must be successfully ID'd/connected before calling methods that require access to a comms port.
 * 
 * Warnings that will cause failures:
 * - Do not call one of these functions immediately (< 3 seconds) after the command received event.
 *   - Wait in a loop checking the PC to see the command returned to NO_COMMAND while monitoring for success/failures
 * - In cases of failure, the command may be ignored or not reported so it will effectively timeout
 *   - Secondary issue is that the device may actually apply the command LATER so stacking commands may lead to 
 *     unpredictable behavior
 *   - Timeout length must be at least 3 seconds from the time the command is sent
 *   - Command monitor event can also update the GUI when it happens so the actual timeout window can be 1.5-2 seconds
 */

namespace L250_DLL
{
    public partial class L250
    {
        /// HYBRID RELAY TESTING FUNCTIONS /////////////////////////////////////////
        public int HybridRelay(bool setting)
        {
            // true closes the hybrid relay and false opens it; both go to the relay board with the
            // default arguments.
            Commands cmd = (setting == true) ? Commands.PRO_REL_CMD_CLOSE_HYBRID_RELAY : Commands.PRO_REL_CMD_OPEN_HYBRID_RELAY;
            return SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, cmd);
        }

        public int ClearTestMode()
        {
            // Relay-board command with no arguments beyond the defaults.
            return SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_CLEAR_TEST_MODE_TIMER);
        }

        public int ClearRelayFailures()
        {
            return SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_CLEAR_FAILURE_FLAGS);
        }

        public int CameraPowerOn(bool enable = true)
        {
            // Switching on goes straight to the relay command; switching off first gives the
            // camera board time to prepare.
            ushort value = (ushort)(enable == true ? 1 : 0);
            if (value == 0)
            {
                // Five polls of 250 ms cap the wait at about 1.25 s. The relay command below is
                // sent whether or not readyForPowerDown was ever seen.
                int attempts = 5;
                SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_REL_CMD_CAMERA_POWER);

                do
                {
                    Thread.Sleep(250);
                    attempts--;

                } while (attempts > 0 && m_CameraStatus.readyForPowerDown == false);
            }

            // The on/off value travels as the first argument of the relay's camera power command.
            return SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_CAMERA_POWER, false, value, 0, 0, true);
        }

        public int HandsetPowerOn(bool enable = true)
        {
            // true maps to 1 and false to 0 in the first argument, the same as the camera power
            // command.
            ushort power = (ushort)(enable == true ? 1 : 0);
            return SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_HANDSET_POWER, false, power, 0, 0, true);
        }

        public void CycleHandsetCameraPower()
        {
            // power down camera and wait for it to indicate readyForPowerDown
            int attempts = 5;
            // The order matters: the power commands go out first, the camera gets up to 1.25 s to
            // report readyForPowerDown, the camera relay opens, and only after a pause do both
            // relays close again.
            SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_HANDSET_POWER);
            SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_REL_CMD_CAMERA_POWER);

            do
            {
                Thread.Sleep(250);
                attempts--;

            } while (attempts > 0 && m_CameraStatus.readyForPowerDown == false);

            // disconnect camera relay and wait a bit
            SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_CAMERA_POWER, false, 0, 0, 0, true);
            // The camera relay stays open for 2.5 s before power returns.
            Thread.Sleep(2500);

            // reconnet power
            SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_HANDSET_POWER, false, 1, 0, 0, true);
            SendCommand(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_CAMERA_POWER, false, 1, 0, 0, true);
        }


        /// HANDSET TESTING FUNCTIONS ///////////////////////////////////////////

        public int ResetGracePeriodsAndViolations()
        {
            // The retargeting rule most handset methods below share: the PAMv3 sampler takes the
            // command when connected, and the FC250 handset otherwise.
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            int ret = SendCommand(device, Commands.PRO_CMD_RESET_GRACE_PERIODS);
            // The 500 ms pause runs after the send, so the caller gets the result only after it.
            Thread.Sleep(500);
            return ret;
        }

        public int HandsetPowerDown()
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            return SendCommand(device, Commands.PRO_CMD_SLEEP);
        }

        public int HandsetClearPhotos()
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;

            // Always goes to the FC250 handset, even when a PAMv3 sampler is connected.
            return SendCommand(device, Commands.PRO_CMD_FORMAT_HS_SD_CARD);
        }

        public void ClearHandsetFailures()
    {
        DeviceType deviceType = DeviceType.PRO_FC250_HANDSET_DEVICE;
        // The failure flags are read from the status that matches the target device, so the
        // sampler's flags are cleared on the sampler.
        HandsetStatus status = m_HandsetStatus;
        if (pamV3SamplerInfo.isConnected == true)
        {
          deviceType = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
          status = m_PamV3SamplerStatus;
        }
        bool bFirst = false;
        // One clear command is sent for each set flag, with the flag's index as its first
        // argument. For flags [false, true, true], indexes 1 and 2 are cleared, followed by a NOP.
        for (ushort i = 0; i < status.failures.Length; i++)
        {
            if (status.failures[i] == true)
            {
                // bFirst goes in as the third argument. It stays false until WaitForTxPacket
                // confirms a clear within 2 s, so only sends before the first confirmation carry
                // false.
                SendCommand(deviceType, Commands.PRO_CMD_CLR_FAILED, bFirst, i, 0, 0, sendImmediately: true);
                // An unconfirmed send leaves bFirst unchanged and skips the 50 ms gap.
                if (true == WaitForTxPacket(2000))
                {
                    bFirst = true;
                    Thread.Sleep(50);
                }
            }
        }
        // The closing NOP is sent only after at least one confirmed clear. With no flags set,
        // nothing is sent.
        if (bFirst == true)
            SendCommand(deviceType, Commands.PRO_CMD_NOP, sendImmediately: true);
    }

    /// <summary>
    /// Same pattern as ClearHandsetFailures, over the PAMv3 controller's flags, and always sent to
    /// the MMU base device.
    /// </summary>
    public void ClearMmuFailures()
    {
        bool first = false;
        for (ushort i = 0; i < m_PamV3ControllerStatus.failures.Length; i++)
        {
            if (m_PamV3ControllerStatus.failures[i] == true)
            {
                SendCommand(DeviceType.PRO_MMU_BASE_DEVICE, Commands.PRO_CMD_CLR_FAILED, first, i, 0, 0, sendImmediately: true);
                if (true == WaitForTxPacket(2000))
                {
                    first = true;
                    Thread.Sleep(50);
                }
            }
        }
        if (first == true)
            SendCommand(DeviceType.PRO_MMU_BASE_DEVICE, Commands.PRO_CMD_NOP, sendImmediately: true);
    }

    /// <summary>
    /// Same pattern again, over the camera board's failure flags.
    /// </summary>
    public void ClearCameraFailures()
    {
        bool first = false;
        for (ushort i = 0; i < m_CameraStatus.failures.Length; i++)
        {
            if (m_CameraStatus.failures[i] == true)
            {
                SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CMD_CLR_FAILED, first, i, 0, 0, sendImmediately: true);
                if (true == WaitForTxPacket(2000))
                {
                    first = true;
                    Thread.Sleep(50);
                }
            }
        }
        if (first == true)
            SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CMD_NOP, sendImmediately: true);
    }

        public int SetTestInterval(ushort interval = 0)
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            // The engineering-test command carries 3 as its first argument and the interval as its
            // second; the interval defaults to 0.
            return SendCommand(device, Commands.PRO_CMD_ENGINEERING_TEST, false, 3, interval, 0, false);
        }

        public int MateDevices()
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            return SendCommand(device, Commands.PRO_CMD_MATE_SERIAL_NUMBERS);
        }

        public int HandsetRunClst(HandsetClst testToRun)
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            // The CLST enum value is the command's first argument.
            return SendCommand(device, Commands.PRO_CMD_DO_CLST_FUNCTION, false, (ushort)testToRun, 0, 0, false);
        }

        public int ClearLastKnownDeviceInfo()
        {
            // Always sent to the FC250 handset.
            return SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_CLEAR_LAST_KNOWN_DEVICES);
        }


        /// HANDSET MANUFACTURING TEST FUNCTIONS ///////////////////////////////////
        public int StartCalibration(AlcoholType alcType, double solutionValue, ushort calIntervalDays = 0, bool warmupOnly = false)
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            int ret = 0;
            // tries starts at 3 and is decremented before the check, so the loop makes at most
            // three attempts: after the first and second attempts it is 2 and 1, and after the
            // third it is 0.
            int tries = 3;
            do
            {
                // The solution value is scaled by 10000 into a ushort, so 0.05 becomes 500; it
                // must stay below 6.5536 to be carried as given. The alcohol type and interval
                // days are the second and third arguments.
                if (0 < SendCommand(device, Commands.PRO_CMD_DO_WET_BATH_CALIBRATION, false, (ushort)(solutionValue * 10000), (ushort)alcType, calIntervalDays))
                {
                    // After an accepted send, HandsetIsTesting is polled every 10 ms for up to
                    // 1500 ms, about 150 checks.
                    int timeout = 1500;
                    do
                    {
                        if (HandsetIsTesting())
                        {
                            ret = 1;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(10);
                            timeout -= 10;
                        }
                    } while (timeout > 0);
                }
                else
                {
                    // A refused send sets ret to -1, and the loop still uses any tries that
                    // remain. A later accepted attempt that never sees testing leaves ret at -1.
                    ret = -1;
                }
            } while (--tries > 0 && ret < 1);


            if (ret > 0)
            {
                // With warmupOnly, the device is left testing and no calibration worker starts.
                // StartWarmup uses this path.
                if(warmupOnly==true)
                {
                   Log(LogLevel.DEBUG, "Warmup Started");
                }
                else
                {                        
                   StartCalWorker(alcType, TestType.CALIBRATION);
                   Log(LogLevel.DEBUG, "Calibration started");
                }
                return ret;
            }

            // On failure, the state logged is that of the device that was targeted: the sampler's
            // when it is connected.
            HandsetStatus.HandsetBasicState eBasicState = m_HandsetStatus.basicState;
            HandsetStatus.HandsetState state = m_HandsetStatus.state;
            if (pamV3SamplerInfo.isConnected == true)
            {
                eBasicState = m_PamV3SamplerStatus.basicState;
                state = m_PamV3SamplerStatus.state;
            }

            // ret is -1 if any attempt's send was refused, and 0 if every send was accepted but
            // testing never began.
            return LogReturn(ret, "Failed to start calibration, device did not begin testing. Handset state: " + state.ToString() + " / " + eBasicState.ToString());
        }

        public int StartConfirmation(AlcoholType alcType)
        {
            int ret = 0;
            int tries = 3;
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            do
            {
                // Unlike StartCalibration, a refused send returns -2 at once and does not use the
                // remaining tries. The first argument here is 3 and the alcohol type is the
                // second.
                if (0 >= SendCommand(device, Commands.PRO_CMD_DO_WET_BATH_SIMULATOR_TEST, false, 3, (ushort)alcType))
                    return LogReturn(-2, "Failed to start calibration, command not sent");

                int timeout = 1500;
                do
                {
                    if (HandsetIsTesting())
                    {
                        ret = 1;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(10);
                        timeout -= 10;
                    }
                } while (timeout > 0);
            } while (--tries > 0 && ret < 1);

            // If all three sends were accepted but testing was never seen, ret is still 0 here and
            // the failure branch below runs.
            if (ret > 0)
            {
                StartCalWorker(alcType, TestType.CONFIRMATION);
                return LogReturn(ret, "Confirmation started");
            }

            HandsetStatus.HandsetBasicState eBasicState = m_HandsetStatus.basicState;
            HandsetStatus.HandsetState state = m_HandsetStatus.state;
            if (pamV3SamplerInfo.isConnected == true)
            {
                eBasicState = m_PamV3SamplerStatus.basicState;
                state = m_PamV3SamplerStatus.state;
            }

            return LogReturn(ret, "Failed to start confirmation, device did not begin testing. Handset state: " + state.ToString() + " / " + eBasicState.ToString());
        }

        public int StartStability(AlcoholType alcType)
        {
            int ret = 0;
            int tries = 3;
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            do
            {
                // Same simulator-test command as StartConfirmation, but with 2 as the first
                // argument, and the worker is started as STABILITY.
                if (0 >= SendCommand(device, Commands.PRO_CMD_DO_WET_BATH_SIMULATOR_TEST, false, 2, (ushort)alcType))
                    return LogReturn(-2, "Failed to start calibration, command not sent");

                int timeout = 1500;
                do
                {
                    if (HandsetIsTesting())
                    {
                        ret = 1;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(10);
                        timeout -= 10;
                    }
                } while (timeout > 0);
            } while (--tries > 0 && ret < 1);

            if (ret > 0)
            {
                StartCalWorker(alcType, TestType.STABILITY);
                return LogReturn(ret, "Stability started");
            }

            HandsetStatus.HandsetBasicState eBasicState = m_HandsetStatus.basicState;
            HandsetStatus.HandsetState state = m_HandsetStatus.state;
            if (pamV3SamplerInfo.isConnected == true)
            {
                eBasicState = m_PamV3SamplerStatus.basicState;
                state = m_PamV3SamplerStatus.state;
            }

            return LogReturn(ret, "Failed to start stability, device did not begin testing. Handset state: " + state.ToString() + " / " + eBasicState.ToString());
        }

        public int StartSimulatorTest(AlcoholType alcType)
        {
            int ret = 0;
            int tries = 3;
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            do
            {
                // First argument 0 and a third argument of 1, where confirmation uses 3 and
                // stability 2; the worker runs as SIMULATOR.
                if (0 >= SendCommand(device, Commands.PRO_CMD_DO_WET_BATH_SIMULATOR_TEST, false, 0, (ushort)alcType, 1))
                    return LogReturn(-2, "Failed to start calibration, command not sent");

                int timeout = 1500;
                do
                {
                    if (HandsetIsTesting())
                    {
                        ret = 1;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(10);
                        timeout -= 10;
                    }
                } while (timeout > 0);
            } while (--tries > 0 && ret < 1);

            if (ret > 0)
            {
                StartCalWorker(alcType, TestType.SIMULATOR);
                return LogReturn(ret, "Simulator test started");
            }

            HandsetStatus.HandsetBasicState eBasicState = m_HandsetStatus.basicState;
            HandsetStatus.HandsetState state = m_HandsetStatus.state;
            if (pamV3SamplerInfo.isConnected == true)
            {
                eBasicState = m_PamV3SamplerStatus.basicState;
                state = m_PamV3SamplerStatus.state;
            }

            return LogReturn(ret, "Failed to start simulator test, device did not begin testing. Handset state: " + state.ToString() + " / " + eBasicState.ToString());
        }

        public int StartHumanAlcoholTest()
        {
            int ret = 0;
            int tries = 3;
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            do
            {
                // A refused send is only logged before the next try, so ret cannot go negative
                // here and a failed start always returns 0.
                if (0 < SendCommand(device, Commands.PRO_CMD_DO_HUMAN_ALCOHOL_TEST))
                {
                    int timeout = 1500;
                    do
                    {
                        if (HandsetIsTesting())
                        {
                            ret = 1;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(10);
                            timeout -= 10;
                        }
                    } while (timeout > 0);
                }

                else
                    Log(LogLevel.DEBUG, "Failed to send command to start Alc Test");

            } while (--tries > 0 && ret < 1);

            if (ret > 0)
            {
                // The worker is started with WET_BATH as the alcohol type for a human test.
                StartCalWorker(AlcoholType.WET_BATH, TestType.HUMAN);
                return LogReturn(ret, "Alcohol Test started");
            }

            HandsetStatus.HandsetBasicState eBasicState = m_HandsetStatus.basicState;
            HandsetStatus.HandsetState state = m_HandsetStatus.state;
            if (pamV3SamplerInfo.isConnected == true)
            {
                eBasicState = m_PamV3SamplerStatus.basicState;
                state = m_PamV3SamplerStatus.state;
            }

            return LogReturn(ret, "Failed to start alcohol test, device did not begin testing. Handset state: " + state.ToString() + " / " + eBasicState.ToString());
        }


        public int SetServiceVariables(uint blowWaitSec = 600, uint testInterval = 90, bool breathTempAbortEnabled = false, float maxBrac = 5000, bool isPamV3 = false)
        {
            // m_ServiceVarsSet makes a second call return 2 without touching the device, until a
            // successful ClearServiceVariables resets it.
            if (m_ServiceVarsSet == true)
                return LogReturn(2, "SetServiceVariables() already set variables");

            if (isPamV3 == false)
            {
                // read in handset options and save copy of initial settings
                HandsetOptions opts = GetHandsetOptions();
                // Both pages must be read. A null for either returns -1 before anything is saved
                // or written.
                Engineering engineering = GetHandsetEngineering();
                if (opts == null || engineering == null)
                    return LogReturn(-1, "SetServiceVariables() failed to get initial settings");
            
            // Copies of the pages as they were read are kept before any field changes, so
            // ClearServiceVariables can write back the original values.
            m_PreServiceHsOptions = new HandsetOptions(opts);
            m_PreServiceEngineering = new Engineering(engineering);

                // adjust desired options
                engineering.testIntervalSec = testInterval;
                // Only the test interval and maximum BrAC change on the engineering page; on the
                // options page, breath-temperature abort, blow wait and maxVioCameraDisconnect
                // change.
                engineering.maxBrac = maxBrac;
                opts.enableBreathTempAbort = breathTempAbortEnabled;
                opts.blowWaitSec = blowWaitSec;
                opts.maxVioCameraDisconnect = 0xFF;


                // apply the desired changes to the handset --- message goes immediately after hs opt page is read
                if (0 < SetHandsetOptions(ref opts))
                {
                    // message goes immediately after engineering page write
                    if (0 < SetHandsetEngineering(ref engineering, false))
                    {
                        // The flag is set only after both writes are accepted. A refusal of either
                        // write falls through to the -2 return at the end.
                        m_ServiceVarsSet = true;
                        return LogReturn(1, "SetServiceVariables() success, device set for cal");
                    }
                }
            }
            else
            {
                // The PAMv3 branch reads and writes its options on the MMU base device but still
                // uses the handset engineering page, and it does not change
                // maxVioCameraDisconnect.
                DeviceType device = DeviceType.PRO_MMU_BASE_DEVICE;

                // read in handset options and save copy of initial settings
                PamV3Options opts = GetPAMV3Options(device);
                Engineering engineering = GetHandsetEngineering();

                if (opts == null || engineering == null)
                {
                    return LogReturn(-1, "SetServiceVariables() failed to get initial settings");
                }

                // The PAMv3 options copy goes into a separate field, which is how
                // ClearServiceVariables knows which branch to restore.
                m_PreServicePAMV3Options = new PamV3Options(opts);
                m_PreServiceEngineering = new Engineering(engineering);

                engineering.testIntervalSec = testInterval;
                engineering.maxBrac = maxBrac;
                opts.enableBreathTempAbort = breathTempAbortEnabled;
                opts.blowWaitSec = blowWaitSec;

                if (0 < SetPAMV3Options(ref opts, device))
                {
                    if (0 < SetHandsetEngineering(ref engineering, false))
                    {
                        m_ServiceVarsSet = true;
                        return LogReturn(1, "SetServiceVariables() success, PAMv3 device set for cal");
                    }
                }
            }
            

            // Both branches reach this -2 return when either of their writes is refused.
            return LogReturn(-2, "SetServiceVariables() failed to set desired PAMv3 settings");
        }

        public int ClearServiceVariables()
        {
            // The saved handset options are tried first. The PAMv3 branch runs only when no
            // handset copy is saved or writing it is refused.
            if (m_PreServiceHsOptions != null && 0 < SetHandsetOptions(ref m_PreServiceHsOptions))
            {
                // A 500 ms gap separates the options write from the engineering write.
                Thread.Sleep(500);

                if (m_PreServiceEngineering != null && 0 < SetHandsetEngineering(ref m_PreServiceEngineering, false))
                {
                    // Success clears the flag and the saved copies, which lets SetServiceVariables
                    // save and apply again.
                    m_ServiceVarsSet = false;
                    m_PreServiceHsOptions = null;
                    m_PreServiceEngineering = null;
                    return LogReturn(1, "ClearServiceVariables() success, device set to pre-Service state");
                }
            }
            else if (m_PreServicePAMV3Options != null && 0 < SetPAMV3Options(ref m_PreServicePAMV3Options, DeviceType.PRO_MMU_BASE_DEVICE))
            {
                // The PAMv3 restore writes its options back to the MMU base device, where
                // SetServiceVariables read them.
                Log(LogLevel.DEBUG, "DBG - Enter Clear service variables for PAM");
                Thread.Sleep(500);
                if (m_PreServiceEngineering != null && 0 < SetHandsetEngineering(ref m_PreServiceEngineering, false))
                {
                    m_ServiceVarsSet = false;
                    m_PreServicePAMV3Options = null;
                    m_PreServiceEngineering = null;
                    return LogReturn(1, "ClearServiceVariables() success, PAMv3 device set to pre-Service state");
                }
                Log(LogLevel.DEBUG, "DBG - Exit Clear service variables for PAM");
            }


            // Returned when nothing is saved or a write is refused. The flag and whatever copies
            // remain are left as they were, so another call can retry.
            return LogReturn(-1, "ClearServiceVariables() failed to set options to pre-service state");
            
        }

        public int StartWarmup()
        {
            // If no sampler is connected and there is no connected handset with a FLOATING heater,
            // 1 is returned and nothing is sent.
            int retVal = 1;

            if (pamV3SamplerInfo.isConnected == true)
            {
                retVal = SendCommand(DeviceType.PRO_PAMV3_SAMPLER_DEVICE, Commands.PRO_CMD_BEGIN_WARMUP);
            }
            else if (handsetInfo.isConnected == true && m_HandsetStatus.heaterState == HandsetStatus.eHeaterState.FLOATING)
            {
                // Handsets at or above MIN_VER_HS_WARMUP_COMMAND get the warmup command directly;
                // older ones take the workaround below.
                if (GetDeviceVersion(DeviceType.PRO_FC250_HANDSET_DEVICE) >= MIN_VER_HS_WARMUP_COMMAND)
                {
                    // 715p01 handset can start warmup while the handset is powered down -- leave it at 1110 because of more fw changes
                    retVal = SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_BEGIN_WARMUP);
                }
                else
                {
                    // hack the older FW to start the warmup
                    retVal = StartCalibration(AlcoholType.WET_BATH, 0.05, 0, true);
                    // The workaround starts a warmup-only calibration with a 0.05 solution and no
                    // interval, so the handset begins testing without a calibration worker. A
                    // failure to start returns that result unchanged.
                    if (retVal <= 0)
                        return retVal;

                    // The check count-- > 0 starting from 3 allows up to four passes of 200 ms.
                    // The loop stops early once HandsetIsTesting turns false, and any refused
                    // power-down makes the result -1 without ending the loop.
                    int count = 3;
                    do
                    {
                        // wait for simulator to engage and send power down command
                        if (0 >= HandsetPowerDown())
                            retVal = -1;

                        Thread.Sleep(200);
                    } while (count-- > 0 && HandsetIsTesting() == true);
                }
            }

            return retVal;
        }

        public int StartHandsetDryGasBlow()
        {
            DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected == true)
            {
                device = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            }

            return SendCommand(device, Commands.PRO_CMD_BLOW_DRY_GAS);
        }

        public int StartPamV2OptionsTransfer()
        {
            // Always sent to the FC250 handset, with no sampler retargeting.
            return SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_START_BT_OPT_TRANSFER);
        }

        public int StartWdmsConnection(DeviceType device = DeviceType.PRO_FC250_CAMERA_DEVICE)
        {
            // Defaults to the camera board, but the caller may name any device.
            return SendCommand(device, Commands.PRO_CAM_CMD_START_WDMS_CLIENT);
        }

        /// CAMERA TEST FUNCTIONS ///////////////////////////////////////////////
        public int StoreClientImage(DeviceType device = DeviceType.PRO_FC250_CAMERA_DEVICE, bool streamImage = false, ushort bIsPlusM = 0)
        {
            // for mms, device = DeviceType.PRO_CELL_APP_DEVICE
            if (device == DeviceType.PRO_CELL_APP_DEVICE)
            {
                // For the cell-app device, the PlusM value is the only argument and no download
                // state is prepared; 1 is returned when the send is accepted.
                if (0 < SendCommand(device, Commands.PRO_CAM_CMD_STORE_CLIENT_IMAGE, false, bIsPlusM))
                {
                    return 1;
                }
            }
            else
            {
                // Other devices clear the image list and set up a one-image client-image download
                // before sending, so the receive state is ready when the first packet arrives.
                m_imageList.Clear();

                //Change the way this is being sent so it works for ackless device
                PreparePhotoDownload(1, true);
                // setup receive variables -- start at 0 by default

                if (0 < SendCommand(device, Commands.PRO_CAM_CMD_STORE_CLIENT_IMAGE, false, 0, 0, 0, false, true))
                {
                    // The target device and the stream flag are recorded only after the send is
                    // accepted. PreparePhotoDownload has already set streaming to false.
                    m_logTargetDevice = device;
                    m_streamClientImage = streamImage;
                    return 1;
                }
            }
            // 0 means the command was refused, for either kind of device.
            return 0;
        }

        public void StopClientStream()
        {
            // Only clears the stream flag; no command is sent to the device.
            m_streamClientImage = false;
        }

        public int ClearClientImage(DeviceType device = DeviceType.PRO_FC250_CAMERA_DEVICE)
        {
            // Defaults to the camera board, but the caller may name another device.
            return SendCommand(device, Commands.PRO_CAM_CMD_CLEAR_CLIENT_IMAGE);
        }

        public int CameraRunClst(CameraClst testToRun, DeviceType device = DeviceType.PRO_FC250_CAMERA_DEVICE)
        {
            // The CLST enum value is the first argument.
            return SendCommand(device, Commands.PRO_CAM_CMD_BEGIN_CLST, false, (ushort)testToRun);
        }

        public int CameraPlayTone(ushort duration = 1000, ushort tone = 2500, ushort volume = 10)
        {
            // A volume of 0 or above 10 is replaced by 10. The tone is sent before the duration:
            // the defaults give 2500, 1000, 10.
            if ((volume > 10) || (volume <= 0))
                volume = 10;

            return SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CMD_PLAY_TUNE, false, tone, duration, volume);
        }

        public int CameraPlayWave(CameraAudioPhrases audioPhrase)
        {
            // The phrase goes in the second argument, with 0 as the first.
            return SendCommand(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CAM_CMD_PLAY_PHRASE, false, 0, (ushort)audioPhrase);
        }

        public  int SetCameraLed(CameraLedType led, bool setting, IrLedLevel irLevel = IrLedLevel.HIGH, DeviceType device = DeviceType.PRO_FC250_CAMERA_DEVICE)
        {
            // For the IR LED, irLevel supplies the level and setting is ignored. For other LEDs,
            // setting maps to 1 or 0.
            ushort level = (setting == true) ? (ushort)1 : (ushort)0;
            if (led == CameraLedType.IR)
                level = (ushort)irLevel;

            return SendCommand(device, Commands.PRO_CAM_CMD_SET_LED, false, (ushort)led, level, 0, false);
        }

        /// MMU TEST FUNCTIONS /////////////////////////////////////////////////////
        public int MmuPlayTone(ushort duration = 1000, ushort tone = 2500, ushort volume = 10)
        {
            if ((volume > 10) || (volume <= 0))
                volume = 10;

            // Same volume clamp and argument order as CameraPlayTone, sent to the MMU base device.
            return SendCommand(DeviceType.PRO_MMU_BASE_DEVICE, Commands.PRO_CMD_PLAY_TUNE, false, tone, duration, volume);
        }

        public int HandsetPlayTune(HandsetTunes tune)
        {
            // Tune values of 25 or more return -2 without sending anything.
            if ((int)tune < 25)
            {
                return SendCommand(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_PLAY_TUNE, false, (ushort)tune);
            }
            else 
                return -2; // tune is invalid constant for a handset
        }

        /// PHOTO DOWNLOAD FUNCTIONS ///////////////////////////////////////////////

        public int StartPhotoDownload(DeviceType device = DeviceType.PRO_FC250_HANDSET_DEVICE, ushort index = 0, ushort numPhotos = 0, bool ackEachPacket = false)
        {
            // retry starts at 0 and is checked with retry++ < 3, which allows four send attempts.
            int retry = 0;

            m_imageList.Clear();
            Commands downloadCmd = Commands.PRO_CMD_NOP;

            // force ackEveryPacket until FW includes bit to mark that capability is supported
            m_ackEachPacket = ackEachPacket;
            m_lastPhotoDevice = device;
            if (m_lastPhotoDevice == DeviceType.PRO_FC250_HANDSET_DEVICE)
            {
                // A device that reports no images returns -1 before anything is sent or cleared
                // beyond the image list.
                if (m_HandsetStatus.numImages == 0) return -1;
                // The requested count is the device's image count minus the start index: 10 images
                // from index 4 gives 6. A result of 0 is raised to 1 below.
                m_numImagesRequested = m_HandsetStatus.numImages - index;
                downloadCmd = Commands.PRO_CMD_HS_DOWNLOAD_IMAGES;

                // If the handset is older than fw 1056 it doesnt support packet ack's for download images
                if (handsetInfo.firmwareVersion < MIN_HS_VERSION_NO_IMAGE_ACK) m_ackEachPacket = true;
            }
            else if (m_lastPhotoDevice == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                if (m_CameraStatus.numImages == 0) return -1;
                m_numImagesRequested = m_CameraStatus.numImages - index;
                downloadCmd = Commands.PRO_CAM_CMD_DOWNLOAD_IMAGES;
            }
            else if (m_lastPhotoDevice == DeviceType.PRO_MMU_BASE_DEVICE)
            {
                if (m_PamV3ControllerStatus.numImages == 0) return -1;
                m_numImagesRequested = (int)m_PamV3ControllerStatus.numImages - index;
                downloadCmd = Commands.PRO_CAM_CMD_DOWNLOAD_IMAGES;
            }
            else
            {
                // Any device other than handset, camera or MMU returns 0 without sending.
                return 0;
            }
            if (m_numImagesRequested == 0)
            {
                m_numImagesRequested = 1;
            }


            // start logMonitorWorker almost immediately so we don't miss any event logs after we download
            StartLogMonitorWorker();

            // try to send the command multiple times
            do
            {
                // Index, count and the ack choice (1 or 0) are the first three numeric arguments.
                if (0 < SendCommand(m_lastPhotoDevice, downloadCmd, false, index, numPhotos, (uint)(m_ackEachPacket ? 1 : 0), false, true))
                {
                    m_photoStartIndex = index;

                    // A non-zero numPhotos replaces the computed count: asking for 3 from index 4
                    // requests 3, not 6.
                    if (numPhotos != 0)
                        m_numImagesRequested = numPhotos;

                    // The counters are reset only after an accepted send, using the final
                    // requested count.
                    PreparePhotoDownload(m_numImagesRequested);
                    return LogReturn(1, "Photo Download Started. Requesting " + m_numImagesRequested + " images.");
                }
            } while (retry++ < 3);

            return LogReturn(-2, "Photo Download failed to start");
        }

        /// <summary>
        /// Resets the shared download state: nothing received yet, the requested count, and flags
        /// marking a photo-log download as in progress with event-log download, streaming and
        /// cancel all off.
        /// </summary>
        private void PreparePhotoDownload(int numPhotosRequested, bool clientImage = false)
        {
            m_numImageRx = 0;
            m_numImagesRequested = numPhotosRequested;
            m_downloadingClientImage = clientImage;
            m_downloadingPhotoLog = true;
            m_downloadingEventLog = false;
            m_streamClientImage = false;
            m_cancelPhotoDownload = false;
        }

        public int GetPhotoProgress()
        {
            // A request of 0 or less reads as complete (100). Otherwise the result is received
            // over requested, truncated to a percentage: 3 of 8 gives 37.
            if (m_numImagesRequested <= 0) return 100;
            float progress = (float)m_numImageRx / (float)m_numImagesRequested;
            return (int)(progress * 100);
        }

        public void CancelPhotoDownload()
        {
            // Only sets a flag; ContinuePhotoDownload clears it again.
            m_cancelPhotoDownload = true;
        }

        public int ContinuePhotoDownload(bool sendImmediately = false)
        {
            // A device other than handset, camera or MMU keeps NOP as the command.
            Commands download = Commands.PRO_CMD_NOP;
            if (m_lastPhotoDevice == DeviceType.PRO_FC250_HANDSET_DEVICE)
            {
                download = Commands.PRO_CMD_HS_DOWNLOAD_IMAGES;

                // If the handset is older than fw 1056 it doesnt support packet ack's for download images
                if (handsetInfo.firmwareVersion < MIN_HS_VERSION_NO_IMAGE_ACK) m_ackEachPacket = true;
            }
            else if (m_lastPhotoDevice == DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                download = Commands.PRO_CAM_CMD_DOWNLOAD_IMAGES;
            }
            else if(m_lastPhotoDevice == DeviceType.PRO_MMU_BASE_DEVICE)
            {
                download = Commands.PRO_CAM_CMD_DOWNLOAD_IMAGES;
            }

            m_cancelPhotoDownload = false;
            ushort nextIndex = 0;
            if (m_imageList != null && m_imageList.Count != 0)
            {
                Image250 lastImage = m_imageList.Last();
                // The next index is the number left in the last image's name once letters, dots
                // and commas are removed, plus one: a name like IMG41.JPG gives 41, then 42.
                // Convert.ToUInt16 throws if what is left is empty, not a number, or above 65535.
                string numString = Regex.Replace(lastImage.imageName, "[A-Za-z.,]", "");
                nextIndex = Convert.ToUInt16(numString);
                nextIndex++;
            }
            else
                nextIndex = m_photoStartIndex;

            return SendCommand(m_lastPhotoDevice, download, sendImmediately, nextIndex, 0, (uint)(m_ackEachPacket ? 1 : 0), false, true);
        }

        public List<Image250> GetPhotos()
        {
            Log(LogLevel.DEBUG, string.Format("GetPhotos called, returning {0} images", m_imageList != null ? m_imageList.Count : 0));
            // Returns a new list, so images added later to m_imageList do not appear in it.
            return new List<Image250>(m_imageList);
        }
    }
}
