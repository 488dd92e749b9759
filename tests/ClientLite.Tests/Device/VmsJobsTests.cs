/*
 * Runs the service's VMS, ISAM, handset and PAM jobs through the managed classes against played
 * devices, checking both the results and what the played unit received. Each test builds a
 * PlayedVms or PlayedHandset, holds its Device in a using block, then pairs. The played unit keeps
 * each block the host writes and answers later requests with it, so a write then a read proves a
 * round trip; Refuse makes reads return the unit's own data instead. HostPackets counts packets
 * the unit received, and tests compare counts taken before and after a call because pairing
 * already sends packets.
 */
using ClientLiteDevice;
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    /// <summary>
    /// The VMS/ISAM jobs the service steps call on VMSManaged, each run through L250 and the FTDI stand-in
    /// against a played VMS unit (PlayedVms) or, for the handset/PAM managed classes, a played FC250 family.
    /// </summary>
    public class VmsJobsTests
    {
        /// <summary>
        /// When no logger is given, a fresh one is used. The assert makes a failed pairing stop the
        /// test here rather than at a later, less clear check.
        /// </summary>
        private static VMSManaged Connected(TestLogger logger_in = null)
        {
            var oVms = new VMSManaged(logger_in ?? new TestLogger());
            Assert.True(oVms.Connect());
            return oVms;
        }

        /// <summary>
        /// Counts every packet of the type that the played device received for one destination,
        /// over the whole session, so callers compare two counts rather than test an absolute
        /// value.
        /// </summary>
        private static int HostPackets(PlayedVms vms_in, PacketType type_in, DeviceType dest_in)
        {
            return vms_in.Device.Received(type_in).Count(p => p.pktPreamble.destDevice == dest_in);
        }

        [Fact]
        public void Pair_ReportsUnitAndIsamDetails_AndHelloAndWakeupReachTheUnit()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                // The factory is expected to hand back a VMSManaged; IsType fails the test
                // otherwise and returns the typed instance.
                var oVms = Assert.IsType<VMSManaged>(cDeviceFactory.GetVMS(new TestLogger()));
                Assert.True(oVms.Connect());
                // 215 is AppVersion {2, 1, 5} as one number. "3.2.1" is the fifth text of the
                // played ISAM unit info, giving 321.
                Assert.Equal(215, oVms.firmwareVersion);
                Assert.Equal("3.2.1", oVms.firmwareRevisionStringISAM);
                Assert.Equal(321, oVms.firmwareVersionISAM);
                Assert.Equal("PN-100", oVms.VMSInfo.partNumber);
                Assert.Equal("MAP-7", oVms.ISAMInfo.mapVersion);
                Assert.True(oVms.ISAMConnected);
                Assert.True(oVms.DeviceIsConnected(DeviceType.PRO_ISAM_DEVICE));

                // Hellos sent during pairing are counted first, so the check after HelloDevice
                // looks for exactly one more. WaitFor covers the delay before the unit has seen
                // it.
                int hellos = HostPackets(vms, PacketType.PRO_PKT_TYPE_VMS_HELLO, DeviceType.PRO_VMSM_DEVICE);
                Assert.True(oVms.HelloDevice());
                PlayedDevice.WaitFor(() => HostPackets(vms, PacketType.PRO_PKT_TYPE_VMS_HELLO, DeviceType.PRO_VMSM_DEVICE) > hellos);
                Assert.Equal(hellos + 1, HostPackets(vms, PacketType.PRO_PKT_TYPE_VMS_HELLO, DeviceType.PRO_VMSM_DEVICE));

                // Only an increase is checked, since the test does not fix how many commands a
                // wakeup sends to the ISAM.
                int isamRequests = HostPackets(vms, PacketType.PRO_PKT_TYPE_COMMAND, DeviceType.PRO_ISAM_DEVICE);
                Assert.True(oVms.ISAMWakeup());
                Assert.True(HostPackets(vms, PacketType.PRO_PKT_TYPE_COMMAND, DeviceType.PRO_ISAM_DEVICE) > isamRequests);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void Pair_VmsOnly_IsamAnswersNothing_ReportsIsamNotConnected()
        {
            // the one test that waits out a library timeout: Connect asks the silent ISAM for its unit info
            var vms = new PlayedVms { WithIsam = false };
            using (vms.Device)
            {
                // Pairing still succeeds, because the VMSM answers even though every packet to the
                // ISAM goes unanswered.
                var oVms = Connected();
                Assert.True(oVms.isConnected);
                Assert.Equal("1234567", oVms.serialNumber);
                Assert.False(oVms.ISAMConnected);
                Assert.False(oVms.DeviceIsConnected(DeviceType.PRO_ISAM_DEVICE));
                // With no ISAM info, each ISAM field falls back to the placeholder text or zero
                // checked below.
                Assert.Null(oVms.ISAMInfo);
                Assert.Equal("Not Connected", oVms.serialNumberISAM);
                Assert.Equal("Not Connected", oVms.firmwareRevisionStringISAM);
                Assert.Equal(0, oVms.firmwareVersionISAM);
                Assert.Equal("ISAM not connected", oVms.ICCIDnumber_ISAM);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void ClientRecord_WrittenToTheFlexField_IsReadBackFromTheUnit()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oVms = Connected();
                // Passing serialNumberISAM here puts the ISAM serial into the record, which is
                // read back after re-pairing.
                string sJson = oVms.updateClientInfo("Ann", "Lee", "Bea", "Jr", 4242, 7, oVms.serialNumber, oVms.serialNumberISAM);
                Assert.Contains("\"ClientLastName\":\"Lee\"", sJson);
                oVms.ForceRecall = true;
                oVms.NextServiceDate = new DateTime(2031, 5, 6);
                oVms.LocationID = 9;
                // The count being over one shows that the property setters after updateClientInfo
                // each wrote the flex field again, not just the first call.
                Assert.True(vms.Device.Kept[(DeviceType.PRO_VMSM_DEVICE, PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD)].Count > 1);
                oVms.Disconnect();

                // a new pairing reads the record the unit kept
                var oAgain = Connected();
                Assert.Equal(4242, oAgain.ClientID);
                Assert.Equal(9, oAgain.LocationID);
                Assert.Equal("Ann", oAgain.ClientFirstName);
                Assert.Equal("Bea", oAgain.ClientMiddleName);
                Assert.Equal("Lee", oAgain.ClientLastName);
                Assert.Equal("Jr", oAgain.ClientSuffixName);
                Assert.True(oAgain.ForceRecall);
                Assert.Equal(new DateTime(2031, 5, 6), oAgain.NextServiceDate);
                Assert.Contains("\"ISAMSerial\":\"7654321\"", oAgain.refreshFlexField());
                oAgain.Disconnect();
            }
        }

        [Fact]
        public void ClientRecord_EmptyFlexFieldFromTheUnit_ResetsTheCache()
        {
            var vms = new PlayedVms();
            // The flex field is refused before pairing, so every read returns the unit's empty
            // flex field, however many writes the host makes.
            vms.Refuse.Add(PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD);
            using (vms.Device)
            {
                var logger = new TestLogger();
                var oVms = Connected(logger);
                oVms.ClientID = 4242;
                // The order matters: this first read returns the cached value, and the flexField
                // read below sees the empty block and resets the cache, so ClientID then reads 0.
                Assert.Equal(4242, oVms.ClientID);
                Assert.Equal(string.Empty, oVms.flexField);
                Assert.Equal(0, oVms.ClientID);
                Assert.Contains(logger.Lines, l => l.Contains("resetting cache"));
                oVms.Disconnect();
            }
        }

        [Fact]
        public void Configuration_ReadFromTheUnit_WrittenFromUnifiedOptions_AndSetToDefaults()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oVms = Connected();
                var oConfig = oVms.VmsGetConfiguration();
                // These values match the played unit's default Config, so the read returns the
                // unit's own data.
                Assert.Equal(3600, oConfig.engineSpeedLimit);
                Assert.Equal(55.25f, oConfig.roadSpeedLimit);
                Assert.Equal(4.5f, oConfig.roadSpeedPoles);
                Assert.Equal(VmsVehicleClass.BUSES_COACHES, oConfig.vehicleClassification);
                Assert.Equal(VmsInputSwitch1Function.SPEED_HOLD, oConfig.inputSwitch1Function);
                Assert.Equal(VmsInputSwitchPolarity.ACTIVE_HIGH, oConfig.inputSwitch1Polarity);
                Assert.Equal(-3, oConfig.speedBias);

                // vehicleClassification 5 is expected to map to GOODS_GREATER_7_5_TONNES and
                // inputSwitch2Function 1 to HW_OVERRIDE. noSuchOption must not make the write
                // fail, and doubles like 62.75 come back as the float 62.75f.
                var oOptions = new SortedDictionary<string, object>
                {
                    { "engineSpeedLimit", 4200 }, { "vehicleClassification", 5 }, { "isaControlEnabled", true },
                    { "inputSwitch2Function", 1 }, { "inputSwitch2Polarity", 1 }, { "speedBias", -2 }, { "noSuchOption", "x" },
                    { "roadSpeedLimit", 62.75 }, { "roadSpeedPoles", 12.5 },
                };
                Assert.Equal(1, oVms.VmsSetConfiguration(oVms.VmsBuildUnifiedOptionConfiguration(oOptions)));
                oConfig = oVms.VmsGetConfiguration();
                Assert.Equal(4200, oConfig.engineSpeedLimit);
                Assert.Equal(VmsVehicleClass.GOODS_GREATER_7_5_TONNES, oConfig.vehicleClassification);
                Assert.True(oConfig.isaControlEnabled);
                Assert.Equal(VmsInputSwitch2Function.HW_OVERRIDE, oConfig.inputSwitch2Function);
                Assert.Equal(VmsInputSwitchPolarity.ACTIVE_HIGH, oConfig.inputSwitch2Polarity);
                Assert.Equal(-2, oConfig.speedBias);
                Assert.Equal(62.75f, oConfig.roadSpeedLimit);
                Assert.Equal(12.5f, oConfig.roadSpeedPoles);
                // inputSwitch1Function was left out of the options and is expected as DISABLED,
                // not the unit's earlier SPEED_HOLD, so the built configuration does not start
                // from the unit's values.
                Assert.Equal(VmsInputSwitch1Function.DISABLED, oConfig.inputSwitch1Function);

                // The default set is checked by its values: engine 4000, road 50, poles 8,
                // alternator pulse 20, and the HMI override button on.
                Assert.Equal(1, oVms.VmsSetDefaultConfiguration());
                oConfig = oVms.VmsGetConfiguration();
                Assert.Equal(4000, oConfig.engineSpeedLimit);
                Assert.Equal(50.0f, oConfig.roadSpeedLimit);
                Assert.Equal(8.0f, oConfig.roadSpeedPoles);
                Assert.Equal(20.0f, oConfig.engineAlternatorPulse);
                Assert.True(oConfig.hmiOverrideButton);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void OverrideLimits_ReadFromTheUnit_Written_AndDefaultOptionsSet()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oVms = Connected();
                var oLimits = oVms.VmsGetOverrideLimits();
                Assert.Equal(500u, oLimits.flooredPedalCountLimit);
                Assert.Equal(720u, oLimits.pedalPumpDurationLimit);
                Assert.Equal(12u, oLimits.flooredPedalCountValue);
                Assert.Equal(95u, oLimits.pedalPumpDurationValue);

                oLimits.hmiInvokeCountLimit = 77;
                Assert.Equal(1, oVms.VmsSetOverrideLimits(oLimits));
                // The read returns the block just written because the played unit keeps it.
                Assert.Equal(77u, oVms.VmsGetOverrideLimits().hmiInvokeCountLimit);

                // Default options write both packets: limits 10000 and 10080 and engine speed 4000
                // are checked together.
                Assert.True(oVms.VmsSetDefaultOptions());
                oLimits = oVms.VmsGetOverrideLimits();
                Assert.Equal(10000u, oLimits.flooredPedalCountLimit);
                Assert.Equal(10080u, oLimits.pedalPumpDurationLimit);
                Assert.Equal(4000, oVms.VmsGetConfiguration().engineSpeedLimit);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void DefaultOptions_UnitRefusesAWrite_ReportsFailure()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oVms = Connected();
                // The refusal is added after pairing, so reads return the unit's own limits
                // (floored pedal count 500) and the default write is expected to report -1.
                vms.Refuse.Add(PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS);
                Assert.Equal(-1, oVms.VmsSetDefaultOverrideLimits());
                Assert.False(oVms.VmsSetDefaultOptions());
                Assert.Equal(500u, oVms.VmsGetOverrideLimits().flooredPedalCountLimit);

                // After Clear, only the configuration is refused and limit writes succeed again,
                // so this failure comes from the configuration write alone.
                vms.Refuse.Clear();
                vms.Refuse.Add(PacketType.PRO_PKT_TYPE_VMS_CONFIG);
                Assert.False(oVms.VmsSetDefaultOptions());
                Assert.Equal(3600, oVms.VmsGetConfiguration().engineSpeedLimit);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void Calibration_StepsAndFinalize_MoveTheUnitsCalibrationStatus()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oVms = Connected();
                // The played unit sets CalPercent to 100 × step / END in integer division; for
                // this step the test expects 28. WaitFor waits until the unit has handled the
                // command.
                Assert.True(oVms.VmsSetCalibrationStep(VmsCalibrationStep.CAL_ACCEL_PEDAL));
                PlayedDevice.WaitFor(() => vms.CalStatus == VmsCalStatus.CALIBRATING_PEDAL);
                // A non-empty CalError makes the unit report error code 1, then the message length
                // and text, all checked below.
                vms.CalError = "Pedal not moved";
                var oStatus = oVms.VmsGetCalibration();
                Assert.Equal(VmsCalStatus.CALIBRATING_PEDAL, oStatus.calibrationStatus);
                Assert.Equal(28, oStatus.calibrationStepPercent);
                Assert.Equal(1, oStatus.calibrationErrorCode);
                Assert.Equal("Pedal not moved", oStatus.errorMessage);

                vms.CalError = "";
                // Finalizing only moves the unit to CALIBRATED_AND_VERIFIED when it is already
                // CALIBRATED, so the END step must come first and be awaited.
                Assert.True(oVms.VmsSetCalibrationStep(VmsCalibrationStep.END));
                PlayedDevice.WaitFor(() => vms.CalStatus == VmsCalStatus.CALIBRATED);
                Assert.True(oVms.VmsFinalizeCalibration());
                PlayedDevice.WaitFor(() => vms.CalStatus == VmsCalStatus.CALIBRATED_AND_VERIFIED);
                oStatus = oVms.VmsGetCalibration();
                Assert.Equal(VmsCalStatus.CALIBRATED_AND_VERIFIED, oStatus.calibrationStatus);
                // CalError was cleared before finalizing, so the message is empty.
                Assert.Equal(string.Empty, oStatus.errorMessage);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void Status_ReportsSpeedRpmAndPedalTheUnitSent()
        {
            var vms = new PlayedVms { EngineRpm = 2350, PedalPercent = 64, RoadSpeed = 3125 };
            // The played unit only answers status requests when a test adds StatusBlock to Blocks,
            // so this test adds it.
            vms.Blocks[PacketType.PRO_PKT_TYPE_VMS_STATUS] = vms.StatusBlock;
            using (vms.Device)
            {
                var oVms = Connected();
                var oStatus = oVms.VmsGetStatus();
                Assert.Equal(2350, oStatus.engineSpeed);
                Assert.Equal(64, oStatus.accelPedalPosition);
                // RoadSpeed 3125 is in hundredths, so it reads back as 31.25. The flag byte
                // 0b00001000 gives GPS valid and ISA off.
                Assert.Equal(31.25f, oStatus.roadSpeed);
                Assert.Equal(VmsVehicleCommProtocol.COM_PROTOCOL_J1939, oStatus.vehicleComProtocol);
                Assert.Equal(VmsCanMode.MODE_29_BIT, oStatus.canMode);
                Assert.Equal(VmsCanBaudRate.BAUD_500, oStatus.canBaud);
                Assert.True(oStatus.gpsValid);
                Assert.False(oStatus.isaEnabled);

                var oInfo = oVms.VMSGetUnitInfo();
                // The unit info comes from the played default: "VMS" plus the serial, AppVersion
                // "2.1.5" and boot bytes {1, 0, 0}.
                Assert.Equal("VMS1234567", oInfo.serialNumber);
                Assert.Equal("2.1.5", oInfo.appVersion);
                Assert.Equal("1.0.0", oInfo.bootVersion);
                oVms.Disconnect();
            }
        }

        [Fact]
        public void SpoofDevice_WithNoDeviceAttached_AnswersAsATestService()
        {
            // Clearing FTDI_STANDIN leaves no played unit, so every job below must be answered by
            // the spoofed test service.
            Environment.SetEnvironmentVariable("FTDI_STANDIN", null);
            var oVms = new VMSManaged(new TestLogger());
            oVms.SpoofDevice("1112223", "4445556", 310, 220, "3.1.0", "2.2.0", "8901260");
            Assert.True(oVms.isTestService);
            Assert.True(oVms.isConnected);
            Assert.True(oVms.ISAMConnected);
            Assert.True(oVms.DeviceIsConnected(DeviceType.PRO_ISAM_DEVICE));
            Assert.Equal("1112223", oVms.serialNumber);
            Assert.Equal("4445556", oVms.serialNumberISAM);
            Assert.Equal(310, oVms.firmwareVersion);
            Assert.Equal("2.2.0", oVms.firmwareRevisionStringISAM);
            Assert.Equal("8901260", oVms.ISAMInfo.cellICCID);
            Assert.Equal("1112223", oVms.VMSInfo.serialNumber);
            Assert.True(oVms.VmsSetDefaultOptions());
            // An empty VmsConfiguration is accepted and read back, so the engine speed limit reads
            // 0.
            Assert.Equal(1, oVms.VmsSetConfiguration(new VmsConfiguration()));
            Assert.Equal(0, oVms.VmsGetConfiguration().engineSpeedLimit);
            Assert.Equal(VmsCalStatus.NOT_CALIBRATED, oVms.VmsGetCalibration().calibrationStatus);
            // A null ISAM serial still yields the spoofed "4445556" in the JSON, so the record
            // takes the serial from the spoofed device.
            string sJson = oVms.updateClientInfo("Ann", "Lee", "", "", 4242, 7, oVms.serialNumber, null);
            Assert.Contains("\"VMSRelaySerial\":\"1112223\"", sJson);
            Assert.Contains("\"ISAMSerial\":\"4445556\"", sJson);
            Assert.Equal(4242, oVms.ClientID);
            oVms.Disconnect();
            // Disconnect leaves a test service reporting connected.
            Assert.True(oVms.isConnected);

            var oNoIsam = new VMSManaged(new TestLogger());
            // An all-zero ISAM serial with empty ISAM strings is expected to spoof a unit without
            // an ISAM.
            oNoIsam.SpoofDevice("1112223", "0000000", 310, 0, "3.1.0", "", "");
            Assert.True(oNoIsam.isTestService);
            Assert.False(oNoIsam.ISAMConnected);
            Assert.False(oNoIsam.DeviceIsConnected(DeviceType.PRO_ISAM_DEVICE));
        }

        [Fact]
        public void Factory_IidAndPamConnect_ToTheHandsetAndPamControllerTheyDrive()
        {
            // A default PlayedHandset has only the handset present. It answers broadcast
            // keep-alives with handset status, so the IID job connects.
            var handset = new PlayedHandset();
            using (handset.Device)
            {
                var oIid = cDeviceFactory.GetIID(new TestLogger());
                Assert.True(oIid.Connect());
                Assert.True(oIid.isConnected);
                oIid.Disconnect();
            }

            var pam = new PlayedHandset();
            // Only the PAM controller base is left present, so this connection relies on its MMU
            // status answers alone.
            pam.Present.Clear();
            pam.Present.Add(DeviceType.PRO_MMU_BASE_DEVICE);
            using (pam.Device)
            {
                var oPam = new PAM_250Managed();
                Assert.True(oPam.Connect());
                Assert.True(oPam.isConnected);
                oPam.Disconnect();
            }
        }
    }
}
