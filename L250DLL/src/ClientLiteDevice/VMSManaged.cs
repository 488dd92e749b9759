/*
 * Wraps an L250 device object so one VMSM unit, plus an optional ISAM unit, can be driven through
 * the FC250Managed_CL base, and keeps a local copy of the VMSM's JSON flex field. Connect resets
 * and reconnects the L250, copies serial and firmware data into private fields, then loads the
 * flex cache through refreshFlexField. The typed flex properties read only that cache, and each
 * setter pushes the whole cache back through writeFlexField. SpoofDevice turns on test flags that
 * make many calls return defaults or success without touching hardware. All log text, including
 * messages the L250 raises, goes to the injected ILogger.
 */
using ClientLiteDevice;
using ClientLiteUtils;
using L250_DLL;
using static L250_DLL.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ClientLiteDevice
{
    // ReSharper disable once InconsistentNaming
    public class VMSManaged: FC250Managed_CL
    {
        /// <summary>
        /// Every hardware call goes through this single L250 instance; it is created once in the
        /// constructor and reused across Disconnect and Connect.
        /// </summary>
        private L250 m_oDevice;
        /// <summary>
        /// Spoof flags set by SpoofDevice and cleared by a successful Connect; while set, many
        /// methods below skip the device and return a default or success value.
        /// </summary>
        bool _bTestVMSM = false;
        bool _bTestISAM = false;
        /// <summary>
        /// Holds the last parsed flex field; code reads it through FlexCache_safe, which puts an
        /// empty FlexField in place of null.
        /// </summary>
        private FlexField? m_oFlexFieldCache;
        private readonly ILogger _logger;

        /// <summary>
        /// These backing fields stay null or 0 until Connect succeeds or SpoofDevice runs; nothing
        /// else assigns them.
        /// </summary>
        private string _serialNumber;
        private string _serialNumberISAM;
        private string _firmwareString;
        private string _firmwareStringISAM;
        private int _firmwareVersion;
        private int _firmwareVersionISAM;
        private string _ICCIDnumber_ISAM;

        /// <summary>
        /// Filled from the device by Connect or built by hand in SpoofDevice; ISAMInfo may be null
        /// when no ISAM answered.
        /// </summary>
        private VmsUnitInfo _vmsInfo = null;
        private IsamUnitInfo? _isamUnitInfo = null;

        private System.Threading.ReaderWriterLock writeLock = new System.Threading.ReaderWriterLock();
        private int writeTimeouts = 0;


        /// <summary>
        /// Throws ArgumentNullException for a null logger; subscribing here routes the L250's own
        /// log messages into the same logger as this class.
        /// </summary>
        public VMSManaged(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_oDevice = new L250();
            m_oFlexFieldCache = new FlexField();
            m_oDevice.WriteLLF += WriteLLFHandler;
        }

        /// <summary>
        /// Any exception from logging is swallowed so it cannot propagate back into the L250 code
        /// that raised the event.
        /// </summary>
        private void WriteLLFHandler(object? sender, L250.WriteLLFArgs e)
        {
            try
            {
                this.WriteLLF(e.sMessage);
            }
            catch (Exception){}
        }


        /// <summary>
        /// bFormat is ignored; every message is logged at Info level.
        /// </summary>
        public override void WriteLLF(string sMessage, bool bFormat = true)
        {
            _logger.Log(sMessage, LogLevel.Info);
        }

        /// <summary>
        /// Reports true in spoof mode even with no hardware attached, so callers cannot use it to
        /// tell a real VMSM from a spoofed one.
        /// </summary>
        public override bool isConnected
        {
            get
            {
                if (m_oDevice.vmsInfo.isConnected || _bTestVMSM)
                {
                    return true;
                }
                return false;   // default
            }
        }

        /// <summary>
        /// True when either the VMSM or the ISAM is spoofed.
        /// </summary>
        public bool isTestService
        {
            get
            {
                return _bTestVMSM || _bTestISAM;
            }
        }

        /// <summary>
        /// Same pattern as isConnected, but uses the ISAM connection flag and the ISAM spoof flag.
        /// </summary>
        public bool ISAMConnected
        {
            get
            {
                if (m_oDevice.isamInfo.isConnected || _bTestISAM)
                {
                    return true;
                }
                return false;   // default
            }
        }

        /// <summary>
        /// After Connect this is the VMSM serial zero-padded to seven digits (serial 1234 gives
        /// "0001234"), or "Not Connected".
        /// </summary>
        public string serialNumber
        {
            get { return _serialNumber; }
            private set { _serialNumber = value; }
        }

        /// <summary>
        /// Same seven-digit format as serialNumber, or "Not Connected" when no ISAM answered.
        /// </summary>
        public string serialNumberISAM
        {
            get { return _serialNumberISAM; }
            private set { _serialNumberISAM = value; }
        }

        public string firmwareRevisionString
        {
            get { return _firmwareString; }
            private set { _firmwareString = value; }
        }

        public string firmwareRevisionStringISAM
        {
            get { return _firmwareStringISAM; }
            private set { _firmwareStringISAM = value; }
        }

        public int firmwareVersion
        {
            get { return _firmwareVersion; }
            private set { _firmwareVersion = value; }
        }

        public int firmwareVersionISAM
        {
            get { return _firmwareVersionISAM; }
            private set { _firmwareVersionISAM = value; }
        }

        /// <summary>
        /// The ISAM cell ICCID from ISAMInfo, or "ISAM not connected".
        /// </summary>
        public string ICCIDnumber_ISAM
        {
            get { return _ICCIDnumber_ISAM; }
            private set { _ICCIDnumber_ISAM = value; }
        }

        /// <summary>
        /// Gets the basic VMS device unit information.
        /// </summary>
        public VmsUnitInfo VMSInfo
        {
            get { return _vmsInfo; }
            private set { _vmsInfo = value; }
        }

        /// <summary>
        /// Gets the basic ISAM device unit information.
        /// </summary>
        public IsamUnitInfo ISAMInfo
        {
            get { return _isamUnitInfo; }
            private set { _isamUnitInfo = value; }
        }

        /// <summary>
        /// The setter replaces null with an empty FlexField. The getter's warning only fires if the
        /// field became null some other way, such as a null deserialization stored directly.
        /// </summary>
        private FlexField FlexCache_safe
        {
            get
            {
                if (m_oFlexFieldCache == null)
                {
                    m_oFlexFieldCache = new FlexField();
                    WriteLLF("WARNING - flex field cache was null (likely null or empty from the device)", true);
                }
                return m_oFlexFieldCache;
            }
            // Because of this substitution, assigning the result of a failed or null
            // deserialization leaves an empty cache rather than null.
            set { m_oFlexFieldCache = value ?? new FlexField(); }
        }

        /// <summary>
        /// Force-recall flag on the VMS flex field.
        /// Every change is written to the device flexfield.
        /// </summary>
        public override bool ForceRecall
        {
            // Reads the cache only; the device is not queried, so the value is as fresh as the
            // last refresh.
            get { return this.FlexCache_safe.ForceRecall; }
            set
            {
                this.FlexCache_safe.ForceRecall = value;
                // Each set rewrites the entire flex field on the device and re-stamps TimeStamp,
                // so toggling this alone still sends every cached field.
                this.writeFlexField();
            }
        }

        /// <summary>
        /// Gets or sets the flex field. This is a user settable field that can be used to store whatever you want.
        /// </summary>
        /// <value>
        /// The flex field.
        /// </value>
        public string flexField
        {
            // Unlike the typed properties, each get reads the device again and replaces the cache
            // as a side effect.
            get
            {
                string sJson = m_oDevice.GetFlexField(DeviceType.PRO_VMSM_DEVICE);
                // Whitespace-only text counts as empty: the cache is reset and string.Empty is
                // returned.
                if (!string.IsNullOrWhiteSpace(sJson))
                {
                    try
                    {
                        var deser = JsonConvert.DeserializeObject<FlexField>(sJson);
                        if (deser == null)
                        {
                            WriteLLF("FlexField deserialized to null; resetting cache.");
                            FlexCache_safe = new FlexField();
                        }
                        else
                        {
                            FlexCache_safe = deser;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On a parse failure the cache is emptied but the raw device text is still
                        // returned below, so the returned string and the cache can disagree.
                        WriteLLF("Exception deserializing FlexField in getter: " + ex.ToString());
                        // anti-crash:
                        FlexCache_safe = new FlexField();
                    }
                }
                else
                {
                    WriteLLF("FlexField read from device is null/empty; resetting cache.");
                    FlexCache_safe = new FlexField();
                    return string.Empty;
                }

                // Returns the device's raw JSON, not a re-serialization of the cache.
                return sJson;
            }
            set
            {

                try
                {
                    // A null value makes JsonConvert throw, which the catch logs; the cache and
                    // device are then left as they were.
                    var deser = JsonConvert.DeserializeObject<FlexField>(value);
                    if (deser == null)
                    {
                        WriteLLF("FlexField setter: deserialized value is null; resetting cache.");
                        FlexCache_safe = new FlexField();
                    }
                    else
                    {
                        FlexCache_safe = deser;
                    }

                    // The device receives the cache re-serialized from FlexField, not the caller's
                    // string, so JSON members FlexField does not map are dropped. Unlike
                    // writeFlexField, TimeStamp is not updated here.
                    string sJson = JsonConvert.SerializeObject(this.FlexCache_safe);
                    m_oDevice.SetFlexField(ref sJson, DeviceType.PRO_VMSM_DEVICE);
                }
                catch (Exception ex)
                {
                    WriteLLF("WARNING - failed to set flexfield: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the flexfield from the device and stores it in the cache
        /// </summary>
        /// <returns></returns>
        public string refreshFlexField()
        {
            // In spoof mode the cache is reset to an empty FlexField and its JSON is returned; the
            // device is not read.
            if (_bTestVMSM)
            {
                this.FlexCache_safe = new FlexField();
                return JsonConvert.SerializeObject(this.FlexCache_safe);
            }

            try
            {
                var s = m_oDevice.GetFlexField(DeviceType.PRO_VMSM_DEVICE);

                // An empty read is only logged; execution continues, and whatever the deserializer
                // yields, including null, goes through the FlexCache_safe setter.
                if (s == null || s == "" || s == string.Empty)
                {
                    WriteLLF("Attempted to read flexfield - returned empty");
                }
                // If parsing throws, the catch returns string.Empty and the previous cache stays
                // in place.
                this.FlexCache_safe = JsonConvert.DeserializeObject<FlexField>(s);
                return s;
            }
            catch (Exception ex)
            {
                WriteLLF("Exception refreshing flexfield - " + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Causes the flexfield in the VMSM/Relay to be updated from the local cached field
        /// The app must have modified at least one of the fields in the cached flexfield
        /// </summary>
        /// <returns></returns>
        public string writeFlexField()
        {
            // In spoof mode nothing is sent, and TimeStamp is not updated either.
            if (_bTestVMSM)
            {
                return JsonConvert.SerializeObject(this.FlexCache_safe);
            }

            try
            {
                // TimeStamp records local send time and is set before serializing, so the written
                // JSON carries it.
                this.FlexCache_safe.TimeStamp = DateTime.Now;  // SET TO TIME SENT
                string sJson = JsonConvert.SerializeObject(this.FlexCache_safe);
                // A result of 0 or less is only logged; the method still reads back and returns
                // what the device now holds, so callers must compare that readback to detect a
                // failed write.
                int bytesWritten = m_oDevice.SetFlexField(ref sJson, DeviceType.PRO_VMSM_DEVICE);
                if (bytesWritten <= 0)
                {
                    WriteLLF($"Failed to write flexfield to device, SetFlexField returned {bytesWritten}");
                }
                return m_oDevice.GetFlexField(DeviceType.PRO_VMSM_DEVICE);
            }
            catch (Exception ex)
            {
                WriteLLF("Failed to write flexfield to device - " + ex.ToString());
                // On an exception the string "-1" is returned instead of JSON; callers must check
                // for it before parsing.
                return "-1";
            }
        }


        //------------------------------------------------
        /// <summary>
        /// Helper function to quickly verify the ability to transfer data to/from the device
        /// </summary>
        /// <returns>
        /// True if connected otherwise false
        /// </returns>
        public override bool HelloDevice()
        {
            // Sends a hello and waits for the reply, passing 2000 as the wait argument; any
            // non-null reply counts as success. Spoof mode is not checked here, so a spoofed
            // instance still goes to the device.
            m_oDevice.VmsSendHello();

            VmsHello oHello = m_oDevice.VmsGetHello(false, 2000);

            if (oHello != null)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        /// <value>
        /// The client ID.
        /// </value>
        public override long ClientID
        {
            get
            {
                // FlexCache_safe is never null, so 0 is returned only when the cached ClientId
                // itself is null.
                return this.FlexCache_safe?.ClientId ?? 0;
            }
            set
            {
                this.FlexCache_safe.ClientId = value;
                // Each set writes the whole cache; setting several fields this way costs one
                // device write per field, which updateClientInfo avoids.
                this.writeFlexField();
            }
        }

        /// <summary>
        /// Gets or sets the location ID.  This is referencing the location ID of the server database.  This must
        /// be synchronized with the server so that it may associate a VMSM with the true location, since the device
        /// has no more information than that.
        /// </summary>
        /// <value>
        /// The location ID.
        /// </value>
        public int LocationID
        {
            get
            {
                // Cache-only read like ClientID; refreshFlexField or Connect must have run for
                // this to reflect the device.
                return this.FlexCache_safe?.LocationId ?? 0;
            }
            set
            {
                this.FlexCache_safe.LocationId = value;
                this.writeFlexField();
            }
        }

        public string ClientFirstName
        {
            get
            {
                // The "0" fallback applies only when the cached name is null; an empty string is
                // returned as is.
                return this.FlexCache_safe?.ClientFirstName ?? "0";
            }
            set
            {
                this.FlexCache_safe.ClientFirstName = value;
                this.writeFlexField();
            }
        }

        public string ClientMiddleName
        {
            get
            {
                return this.FlexCache_safe?.ClientMiddleName ?? "0";
            }
            set
            {
                this.FlexCache_safe.ClientMiddleName = value;
                this.writeFlexField();
            }
        }

        public string ClientLastName
        {
            get
            {
                return this.FlexCache_safe?.ClientLastName ?? "0";
            }
            set
            {
                this.FlexCache_safe.ClientLastName = value;
                this.writeFlexField();
            }
        }

        public string ClientSuffixName
        {
            get
            {
                return this.FlexCache_safe?.ClientSuffixName ?? "0";
            }
            set
            {
                this.FlexCache_safe.ClientSuffixName = value;
                this.writeFlexField();
            }
        }

        /// <summary>
        /// Gets or sets the next service date.  This is the date from the server that the VMSM should be at the specified location for service
        /// within the appropriate window.
        /// </summary>
        /// <value>
        /// The next service date.
        /// </value>
        public override DateTime NextServiceDate
        {
            get
            {
                // The fixed fallback date applies only when the cached value is null.
                return this.FlexCache_safe?.NextServiceDate ?? new DateTime(2000, 1, 1);
            }
            set
            {
                this.FlexCache_safe.NextServiceDate = value;
                this.writeFlexField();
            }
        }

        /// <summary>
        /// Updates the client information in the cached flexfield and writes it to the VMSM.
        /// </summary>
        /// <returns>The flexfield read back from the device</returns>
        public string updateClientInfo(string ClientFirstName_in, string ClientLastName_in, string ClientMiddleName_in, string ClientSuffixName_in, long ClientID_in, int locationID_in, string VMSSerial_in, string ISAMSerial_in)
        {
            // Sets every client field in the cache first, then does a single device write at the
            // end.
            this.FlexCache_safe.ClientFirstName = ClientFirstName_in;
            this.FlexCache_safe.ClientMiddleName = ClientMiddleName_in;
            this.FlexCache_safe.ClientLastName = ClientLastName_in;
            this.FlexCache_safe.ClientSuffixName = ClientSuffixName_in;
            this.FlexCache_safe.ClientId = ClientID_in;
            this.FlexCache_safe.LocationId = locationID_in;
            // VMSRelaySerial is overwritten even with null, while ISAMSerial below keeps its
            // previous value when null is passed.
            this.FlexCache_safe.VMSRelaySerial = VMSSerial_in;

            if (ISAMSerial_in != null)
            {
                this.FlexCache_safe.ISAMSerial = ISAMSerial_in;
            }

            // Returns writeFlexField's result: the device readback, or "-1" on an exception.
            return this.writeFlexField();
        }

        /// <summary>
        /// Connects this instance to a VMSM.  When connected, use the serialNumber to uniquely identify the VMSM.
        /// </summary>
        /// <returns>
        /// True if the device was connected
        /// </returns>
        public override bool Connect()
        {


            // lets give it a shot to see if there is any leftover device still present in the object
            m_oDevice.Disconnect();
            // Disconnecting first clears any session left from an earlier Connect on the same L250
            // object.
            m_oDevice.Connect("", true, false);

            // Success depends only on the VMSM; a missing ISAM still lets Connect return true,
            // with the ISAM fields set to placeholder text.
            if (m_oDevice.vmsInfo.isConnected)
            {
                // A real connection always ends spoof mode, even if SpoofDevice was called
                // earlier.
                _bTestVMSM = false;
                _bTestISAM = false;

                this.VMSInfo = m_oDevice.VmsGetUnitInfo();
                this.ISAMInfo = m_oDevice.IsamGetUnitInfo();

                // The isConnected check repeats the outer condition, so the "Not Connected" branch
                // cannot be taken here.
                this._serialNumber = m_oDevice.vmsInfo.isConnected ? m_oDevice.vmsInfo.serial.ToString("D7") : "Not Connected";
                this._firmwareString = m_oDevice.vmsInfo.isConnected ? m_oDevice.vmsInfo.firmwareVersionString : "Not Connected";
                this._firmwareVersion = m_oDevice.vmsInfo.isConnected ? m_oDevice.vmsInfo.firmwareVersion : 0;
                // The ISAM fields need both the L250's ISAM connection flag and a non-null
                // ISAMInfo, so an ISAM that connects but does not return unit info is treated as
                // absent.
                this._serialNumberISAM = (m_oDevice.isamInfo.isConnected && this.ISAMInfo != null) ? m_oDevice.isamInfo.serial.ToString("D7") : "Not Connected";
                this._firmwareStringISAM = (m_oDevice.isamInfo.isConnected && this.ISAMInfo != null) ? m_oDevice.isamInfo.firmwareVersionString : "Not Connected";
                this._firmwareVersionISAM = (m_oDevice.isamInfo.isConnected && this.ISAMInfo != null) ? m_oDevice.isamInfo.firmwareVersion : 0;
                this._ICCIDnumber_ISAM = (m_oDevice.isamInfo.isConnected && this.ISAMInfo != null) ? this.ISAMInfo.cellICCID : "ISAM not connected";

                // The flex result is ignored; true is returned even when the flex field could not
                // be read, leaving an empty cache.
                this.refreshFlexField();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disconnects this instance from a VMSM if connected.
        /// </summary>
        public override void Disconnect()
        {
            // In spoof mode there is no session to close, so the device is left untouched.
            if (this._bTestVMSM)
            {
                return;
            }
            m_oDevice.Disconnect();
        }

        public void SpoofDevice(string sSerial, string sISAM, int iFirmware, int iFirmwareISAM, string sFirmware, string sFirmwareISAM, string sICCID)
        {
            // The ISAM counts as spoofed only when its serial is neither "0000000" nor empty;
            // otherwise ISAM calls still go to the real device.
            _bTestVMSM = true;
            // Config files maybe not spoofing ISAM, only ignoring it if 0, so I'll do that here
            if (sISAM == "0000000" || sISAM == "") _bTestISAM = false; else _bTestISAM = true;

            this.serialNumber = sSerial;
            this.serialNumberISAM = sISAM;
            this.firmwareVersion = iFirmware;
            this.firmwareVersionISAM = iFirmwareISAM;
            this.firmwareRevisionString = sFirmware;
            this.firmwareRevisionStringISAM = sFirmwareISAM;
            this.ICCIDnumber_ISAM = sICCID;

            // Fresh info objects hold only the spoofed serials and ICCID; all other members keep
            // their defaults.
            this.VMSInfo = new VmsUnitInfo();
            this.VMSInfo.serialNumber = sSerial;

            this.ISAMInfo = new IsamUnitInfo();
            this.ISAMInfo.plusSerialNumber = sISAM;
            this.ISAMInfo.cellICCID = sICCID;

            // Order matters: in spoof mode refreshFlexField resets the cache to empty, so the
            // serial and firmware values must be written to the cache afterwards.
            this.refreshFlexField();

            // These values live only in the cache; writeFlexField does not send them to a device
            // in spoof mode.
            this.FlexCache_safe.VMSRelaySerial = sSerial;
            this.FlexCache_safe.ISAMSerial = sISAM;
            this.FlexCache_safe.FirmwareRevisionID = iFirmware;
        }

        /// <summary>
        /// Determines if a device is connected
        /// </summary>
        /// <param name="oDeviceType">Type of the o device.</param>
        /// <returns></returns>
        public bool DeviceIsConnected(DeviceType oDeviceType)
        {
            // Short-circuits only when both units are spoofed; with only the VMSM spoofed, the
            // call still goes to the real device.
            if (_bTestVMSM && _bTestISAM)
            {
                return true;
            }
            return m_oDevice.DeviceIsConnected(oDeviceType);
        }

        //get VMSMConfig file
        public VmsConfiguration VmsGetConfiguration()
        {
            // Spoof mode returns a default-constructed configuration, not the values
            // VmsSetDefaultConfiguration uses.
            if (_bTestVMSM)
            {
                return new L250_DLL.Protocol.VmsConfiguration();
            }
            return m_oDevice.VmsGetConfiguration();
        }

        public bool VmsSetCalibrationStep(VmsCalibrationStep oStep)
        {
            if (_bTestVMSM)
            {
                return true;
            }
            // The device result is treated as success only when above zero.
            return m_oDevice.VmsSetCalibrationStep(oStep) > 0;
        }

        public VmsCalibrationStatus VmsGetCalibration()
        {
            if (_bTestVMSM)
            {
                return new L250_DLL.Protocol.VmsCalibrationStatus();
            }
            return m_oDevice.VmsGetCalibrationStatus();
        }

        public bool VmsFinalizeCalibration()
        {
            if (_bTestVMSM)
            {
                return true;
            }
            // Finalizing sends an install command with FULL_GOVERNING and an argument of 1; as
            // elsewhere, a result above zero means success.
            return m_oDevice.VmsInstall(VmsInstallCommand.FULL_GOVERNING, 1) > 0;
        }

        public VmsStatus VmsGetStatus()
        {
            if (_bTestVMSM)
            {
                return new L250_DLL.Protocol.VmsStatus();
            }
            // Passes true to VmsGetStatus; spoof mode returns a default-constructed status.
            return m_oDevice.VmsGetStatus(true);
        }

        /// <summary>
        /// Reads fresh unit info from the device; this does not update the VMSInfo property.
        /// </summary>
        public VmsUnitInfo VMSGetUnitInfo()
        {
            if (_bTestVMSM)
            {
                return new L250_DLL.Protocol.VmsUnitInfo();
            }
            return m_oDevice.VmsGetUnitInfo();
        }

        /// <summary>
        /// Returns the device's raw int result, where 1 stands in for success in spoof mode;
        /// callers treat values of 0 or less as failure.
        /// </summary>
        public int VmsSetConfiguration(VmsConfiguration oVMSConfiguration)
        {
            if (_bTestVMSM)
            {
                return 1;
            }
            return m_oDevice.VmsSetConfiguration(ref oVMSConfiguration);
        }

        public VmsOverrideLimits VmsGetOverrideLimits()
        {
            if (_bTestVMSM)
            {
                return new L250_DLL.Protocol.VmsOverrideLimits();
            }
            return m_oDevice.VmsGetOverrideLimits();
        }

        public int VmsSetOverrideLimits(VmsOverrideLimits oVMSLimits)
        {
            if (_bTestVMSM)
            {
                return 1;
            }
            // Passed by ref as the L250 method requires.
            return m_oDevice.VmsSetOverrideLimits(ref oVMSLimits);
        }

        public bool VmsSetDefaultOptions()
        {
            if (_bTestVMSM)
            {
                return true;
            }
            // Configuration is sent before override limits; a failure stops early, so limits are
            // not sent when the configuration fails. A limits failure does not roll back the
            // configuration already written.
            int iConfigFileResult = this.VmsSetDefaultConfiguration();
            if (iConfigFileResult <= 0)
            {
                return false;
            }
            int iLimitsResult = this.VmsSetDefaultOverrideLimits();
            if (iLimitsResult <= 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Builds a complete baseline configuration and sends it through VmsSetConfiguration, so
        /// the same result rules apply.
        /// </summary>
        public int VmsSetDefaultConfiguration()
        {
            if (_bTestVMSM)
            {
                return 1;
            }

            // Every member is set explicitly so nothing depends on the struct's own defaults.
            VmsConfiguration oVMSConfiguration = new L250_DLL.Protocol.VmsConfiguration();
            oVMSConfiguration.accelerationRampCurve = 0;
            oVMSConfiguration.engineAlternatorPulse = 20.0f;
            oVMSConfiguration.engineSpeedLimit = 4000;
            oVMSConfiguration.floorPedalOverrideDelaySec = 1;
            oVMSConfiguration.floorPedalOverrideEnabled = false;
            oVMSConfiguration.floorPedalTimeout = 0;
            oVMSConfiguration.hmiConfigItemsEnabled = true;
            oVMSConfiguration.hmiOverride = 0;
            oVMSConfiguration.hmiOverrideButton = true;
            oVMSConfiguration.hmiSpeedHoldButton = false;
            oVMSConfiguration.inputSwitch1Function = VmsInputSwitch1Function.DISABLED;
            oVMSConfiguration.inputSwitch1Polarity = VmsInputSwitchPolarity.ACTIVE_LOW;
            oVMSConfiguration.inputSwitch2Function = VmsInputSwitch2Function.DISABLED;
            oVMSConfiguration.inputSwitch2Polarity = VmsInputSwitchPolarity.ACTIVE_LOW;
            oVMSConfiguration.isaControlEnabled = false;
            oVMSConfiguration.isaDisplayStyle = VmsDisplayStyle.USA;
            oVMSConfiguration.isaDistanceUnits = VmsDistanceUnits.FEET;
            oVMSConfiguration.isaForwardPredictAssistEnabled = false;
            oVMSConfiguration.isaSpeedUnits = VmsSpeedUnits.MPH;
            oVMSConfiguration.limitedOverrideSpeedAdder = 0;
            oVMSConfiguration.limitState = VmsLimitState.NONE;
            oVMSConfiguration.maxSpeedOffset = 0;
            oVMSConfiguration.msoValuesinMph0_9 = 0;
            oVMSConfiguration.msoValuesinMph10_19 = 0;
            oVMSConfiguration.msoValuesinMph20_29 = 0;
            oVMSConfiguration.msoValuesinMph30_39 = 0;
            oVMSConfiguration.msoValuesinMph40_49 = 0;
            oVMSConfiguration.msoValuesinMph50_59 = 0;
            oVMSConfiguration.msoValuesinMph60_69 = 0;
            oVMSConfiguration.msoValuesinMph70_79 = 0;
            oVMSConfiguration.msoValuesinMph80 = 0;
            oVMSConfiguration.pedalPumpTimeout = 1;
            oVMSConfiguration.pwmIdleLimit = 100;
            oVMSConfiguration.range1RpmAdder = 0;
            oVMSConfiguration.range1SpeedLimit = 0;
            oVMSConfiguration.range2RpmAdder = 0;
            oVMSConfiguration.range2SpeedLimit = 0;
            oVMSConfiguration.roadSpeedLimit = 50.0f;
            oVMSConfiguration.roadSpeedLossThrottlePercent = 30;
            oVMSConfiguration.roadSpeedPoles = 8.0f;
            oVMSConfiguration.speedBias = 0;
            oVMSConfiguration.speedLimitLostSpeedLimit = 20;
            oVMSConfiguration.trailerHitchSpeed = 0;
            oVMSConfiguration.vehicleClassification = VmsVehicleClass.CARS_MOTORCYCLES;

            // Returns the device result, where a value above zero means success.
            return this.VmsSetConfiguration(oVMSConfiguration);
        }

        /// <summary>
        /// Sets every count limit to 10000 and every duration limit to 10080, and zeroes all
        /// current count and duration values, so sending this also resets the counters.
        /// </summary>
        public int VmsSetDefaultOverrideLimits()
        {
            if (_bTestVMSM)
            {
                return 1;
            }
            VmsOverrideLimits oOverrideLimits = new L250_DLL.Protocol.VmsOverrideLimits();
            oOverrideLimits.flooredPedalCountLimit = 10000;
            oOverrideLimits.flooredPedalCountValue = 0;
            oOverrideLimits.flooredPedalDurationLimit = 10080;
            oOverrideLimits.flooredPedalDurationValue = 0;
            oOverrideLimits.hmiInvokeCountLimit = 10000;
            oOverrideLimits.hmiInvokeCountValue = 0;
            oOverrideLimits.hmiInvokeDurationLimit = 10080;
            oOverrideLimits.hmiInvokeDurationValue = 0;
            oOverrideLimits.inputSw1CountLimit = 10000;
            oOverrideLimits.inputSw1CountValue = 0;
            oOverrideLimits.inputSw1DurationLimit = 10080;
            oOverrideLimits.inputSw1DurationValue = 0;
            oOverrideLimits.inputSw2CountLimit = 10000;
            oOverrideLimits.inputSw2CountValue = 0;
            oOverrideLimits.inputSw2DurationLimit = 10080;
            oOverrideLimits.inputSw2DurationValue = 0;
            oOverrideLimits.pedalPumpCountLimit = 10000;
            oOverrideLimits.pedalPumpCountValue = 0;
            oOverrideLimits.pedalPumpDurationLimit = 10080;
            oOverrideLimits.pedalPumpDurationValue = 0;

            // Goes through VmsSetOverrideLimits, so spoof mode and the result rules match.
            return this.VmsSetOverrideLimits(oOverrideLimits);
        }

        public bool ISAMWakeup()
        {
            // Either spoof flag reports success, unlike DeviceIsConnected, which needs both.
            if (this._bTestISAM || this._bTestVMSM) return true;
            // Success is judged only by the unit-info request returning non-null; the returned
            // info is not stored in ISAMInfo.
            L250_DLL.Protocol.IsamUnitInfo oUnitInfo = this.m_oDevice.IsamGetUnitInfo();
            if (oUnitInfo != null)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Starts from a default-constructed configuration rather than the
        /// VmsSetDefaultConfiguration baseline, so members whose keys are absent keep the struct's
        /// defaults. Nothing is sent; the caller passes the result to VmsSetConfiguration. A null
        /// dictionary throws.
        /// </summary>
        public VmsConfiguration VmsBuildUnifiedOptionConfiguration(SortedDictionary<string, object> oUnifiedOptions)
        {
            VmsConfiguration oVMSConfiguration = new L250_DLL.Protocol.VmsConfiguration();
            foreach (string sKeyItem in oUnifiedOptions.Keys)
            {
                // Keys are matched case-sensitively, and unknown keys fall to default and are
                // ignored without logging.
                switch (sKeyItem)
                {
                    case "accelerationRampCurve":
                        // Convert throws when a value does not fit; a value of 300 for a byte
                        // member raises OverflowException and aborts the whole build.
                        oVMSConfiguration.accelerationRampCurve = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "engineAlternatorPulse":
                        oVMSConfiguration.engineAlternatorPulse = Convert.ToSingle(oUnifiedOptions[sKeyItem]);
                        break;
                    case "engineSpeedLimit":
                        oVMSConfiguration.engineSpeedLimit = Convert.ToUInt16(oUnifiedOptions[sKeyItem]);
                        break;
                    case "floorPedalOverrideDelaySec":
                        oVMSConfiguration.floorPedalOverrideDelaySec = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "floorPedalOverrideEnabled":
                        oVMSConfiguration.floorPedalOverrideEnabled = Convert.ToBoolean(oUnifiedOptions[sKeyItem]);
                        break;
                    case "floorPedalTimeout":
                        oVMSConfiguration.floorPedalTimeout = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "hmiConfigItemsEnabled":
                        oVMSConfiguration.hmiConfigItemsEnabled = Convert.ToBoolean(oUnifiedOptions[sKeyItem]);
                        break;
                    case "hmiOverride":
                        oVMSConfiguration.hmiOverride = Convert.ToUInt16(oUnifiedOptions[sKeyItem]);
                        break;
                    case "hmiOverrideButton":
                        oVMSConfiguration.hmiOverrideButton = Convert.ToBoolean(oUnifiedOptions[sKeyItem]);
                        break;
                    case "hmiSpeedHoldButton":
                        oVMSConfiguration.hmiSpeedHoldButton = Convert.ToBoolean(oUnifiedOptions[sKeyItem]);
                        break;
                    case "inputSwitch1Function":
                        // Enum values go through int and then a byte cast; in the default
                        // unchecked context that cast keeps only the low byte, so 257 becomes 1
                        // instead of failing.
                        oVMSConfiguration.inputSwitch1Function = (VmsInputSwitch1Function)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "inputSwitch1Polarity":
                        oVMSConfiguration.inputSwitch1Polarity = (VmsInputSwitchPolarity)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "inputSwitch2Function":
                        oVMSConfiguration.inputSwitch2Function = (VmsInputSwitch2Function)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "inputSwitch2Polarity":
                        oVMSConfiguration.inputSwitch2Polarity = (VmsInputSwitchPolarity)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "isaControlEnabled":
                        oVMSConfiguration.isaControlEnabled = Convert.ToBoolean(oUnifiedOptions[sKeyItem]);
                        break;
                    case "isaDisplayStyle":
                        oVMSConfiguration.isaDisplayStyle = (VmsDisplayStyle)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "isaDistanceUnits":
                        oVMSConfiguration.isaDistanceUnits = (VmsDistanceUnits)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "isaForwardPredictAssistEnabled":
                        oVMSConfiguration.isaForwardPredictAssistEnabled = Convert.ToBoolean(oUnifiedOptions[sKeyItem]);
                        break;
                    case "isaSpeedUnits":
                        oVMSConfiguration.isaSpeedUnits = (VmsSpeedUnits)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "limitedOverrideSpeedAdder":
                        oVMSConfiguration.limitedOverrideSpeedAdder = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "limitState":
                        oVMSConfiguration.limitState = (VmsLimitState)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    case "maxSpeedOffset":
                        // Signed byte, so values from -128 to 127 convert and anything else
                        // throws.
                        oVMSConfiguration.maxSpeedOffset = Convert.ToSByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph0_9":
                        oVMSConfiguration.msoValuesinMph0_9 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph10_19":
                        oVMSConfiguration.msoValuesinMph10_19 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph20_29":
                        oVMSConfiguration.msoValuesinMph20_29 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph30_39":
                        oVMSConfiguration.msoValuesinMph30_39 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph40_49":
                        oVMSConfiguration.msoValuesinMph40_49 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph50_59":
                        oVMSConfiguration.msoValuesinMph50_59 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph60_69":
                        oVMSConfiguration.msoValuesinMph60_69 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph70_79":
                        oVMSConfiguration.msoValuesinMph70_79 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "msoValuesinMph80":
                        oVMSConfiguration.msoValuesinMph80 = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "pedalPumpTimeout":
                        oVMSConfiguration.pedalPumpTimeout = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "pwmIdleLimit":
                        oVMSConfiguration.pwmIdleLimit = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "range1RpmAdder":
                        oVMSConfiguration.range1RpmAdder = Convert.ToUInt16(oUnifiedOptions[sKeyItem]);
                        break;
                    case "range1SpeedLimit":
                        oVMSConfiguration.range1SpeedLimit = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "range2RpmAdder":
                        oVMSConfiguration.range2RpmAdder = Convert.ToUInt16(oUnifiedOptions[sKeyItem]);
                        break;
                    case "range2SpeedLimit":
                        oVMSConfiguration.range2SpeedLimit = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "roadSpeedLimit":
                        oVMSConfiguration.roadSpeedLimit = Convert.ToSingle(oUnifiedOptions[sKeyItem]);
                        break;
                    case "roadSpeedLossThrottlePercent":
                        oVMSConfiguration.roadSpeedLossThrottlePercent = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "roadSpeedPoles":
                        oVMSConfiguration.roadSpeedPoles = Convert.ToSingle(oUnifiedOptions[sKeyItem]);
                        break;
                    case "speedBias":
                        oVMSConfiguration.speedBias = Convert.ToSByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "speedLimitLostSpeedLimit":
                        oVMSConfiguration.speedLimitLostSpeedLimit = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "trailerHitchSpeed":
                        oVMSConfiguration.trailerHitchSpeed = Convert.ToByte(oUnifiedOptions[sKeyItem]);
                        break;
                    case "vehicleClassification":
                        oVMSConfiguration.vehicleClassification = (VmsVehicleClass)(byte)Convert.ToInt32(oUnifiedOptions[sKeyItem]);
                        break;
                    default:
                        break;
                }
            }
            return oVMSConfiguration;
        }

        /// <summary>
        /// Overwrites the L250's own VMSM connection flag, which isConnected and Connect both read;
        /// this does not open or close a connection.
        /// </summary>
        public void IsConnected(bool bState)
        {
            this.m_oDevice.vmsInfo.isConnected = bState;
        }

        public void SetSerial(string sSerial)
        {
            // Text that does not parse as an int stores 0. Only the L250's serial changes;
            // serialNumber is refreshed only by the next Connect.
            this.m_oDevice.vmsInfo.serial = int.TryParse(sSerial, out int iVal) ? iVal : 0;
        }

        public void SetFirmwareRevision(string sFirmwareString)
        {
            // Like SetSerial, this changes only the L250's copy; firmwareRevisionString keeps its
            // old value until Connect runs.
            this.m_oDevice.vmsInfo.firmwareVersionString = sFirmwareString;
        }
    }//end of class
}
