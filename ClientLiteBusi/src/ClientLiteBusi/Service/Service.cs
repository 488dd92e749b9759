/*
 * Runs one device service session (install, monitor, deinstall or test) for a VMS unit from start
 * to finish. The constructor connects the device, builds an ordered list of ServiceStep entries
 * for the service type and registers the hub reply handler; StartService then hands that list to
 * RunServiceStepsAsync. The runner looks up each step's method in stepMethods, awaits it, and
 * reads the result the step wrote into ServiceStepTracker to decide whether to move on, wait for a
 * retry or resume request, or stop. Steps talk to the device under _deviceLock, call the server
 * through the hub's "HandleActionAsync" method, and report to the UI through SendUiProgress and
 * SendStepProgress. Cancel requests, resume requests and the begin-calibration prompts reach
 * running steps through shared flags and TaskCompletionSource gates that outside callers set,
 * while server replies land in HandleClientAction, which fills DeviceOptions and
 * FirmwareRepository for later steps.
 */
using ClientLite;
using ClientLiteDevice;
using ClientLiteDR;
using static ClientLiteDR.cServerResponse;
using ClientLiteUtils;
using L250_DLL;
using static L250_DLL.Protocol;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;

namespace ClientLiteBusi.Service
{
    public class Service
    {
        /// <summary>
        /// Step identifiers, used as keys in stepMethods, _stepRetryCounters and both UI maps.
        /// Their ToString names also travel as text. RunServiceStepsAsync matches
        /// _resumeServiceStep against them with FindIndex, ResumeServiceStep compares its argument
        /// with "Open", and ResolveUiStep falls back to the name. Renaming a member therefore
        /// changes the strings the UI must send and receive.
        /// </summary>
        public enum eServiceStepMethod
        {
            DisconnectFromDevice,
            EmptyDeviceCheck,
            SetServiceDate,
            UpdateInstallInfo,
            SayHello,

            Open,
            Close,

            ISAConnect,
            ISAHealth,
            ISAFirmware,
            ISABrakeCal,
            ISAAccelCal,
            ISAVerifyCal,
            ISAOptions,
            ISAEmptyDevice,
            ISAClientInfo,
            ISASetServiceDate,
            ISAUpdateInstall,
        }

        /// <summary>
        /// The result a step records for itself in ServiceStepTracker; RunServiceStepsAsync reads
        /// it once the step's task finishes. Fail stops the run. FailWithContinue logs and moves
        /// on. FailWithRetry waits up to 60 seconds for a retry, resume or cancel request.
        /// CancelService resets the device and stops. Success, InProcess and Skip have no branch of
        /// their own, so the runner simply advances past them.
        /// </summary>
        public enum eServiceStepResult
        {
            Fail,
            FailWithContinue,
            InProcess,
            Success,
            Skip,
            FailWithRetry,
            CancelService,
        }

        /// <summary>
        /// ISAConnect casts these values to int and sends them as the ServiceType field of the
        /// PreServiceChecks request, so the numbers are part of what the server receives and must
        /// not be renumbered. SetServiceSteps builds steps only for the four VMS_* values. The
        /// IID_* values produce an empty step list, which StartService refuses to run.
        /// </summary>
        public enum eServiceType
        {
            /// <summary>
            /// VMS with built-in ISA and ISAm 
            /// </summary>
            VMS_Install = 396,
            /// <summary>
            /// VMS with built-in ISA and ISAm 
            /// </summary>
            VMS_Monitor = 398,
            /// <summary>
            /// VMS with built-in ISA and ISAm 
            /// </summary>
            VMS_Deinstall = 400,
            /// <summary>
            /// VMSm with external ISA
            /// </summary>
            IID_Install = 1,
            /// <summary>
            /// VMSm with external ISA
            /// </summary>
            IID_Monitor = 4,
            /// <summary>
            /// VMSm with external ISA
            /// </summary>
            IID_Deinstall = 52,
            /// <summary>
            /// VMS with built-in ISAm only - test mode - no calibration
            /// </summary>
            VMS_Test = 0
        }

        /// <summary>
        /// StartService raises ServiceStarted just before it creates the run task. The finally
        /// block of RunServiceStepsAsync raises ServiceEnded, so that event fires whether the run
        /// ends normally, stops on a failed step, is cancelled, or throws.
        /// </summary>
        public event Action? ServiceStarted;
        public event Action? ServiceEnded;

        public cUnitInstallRecordDR CurrentInstallRecord { get; set; }
        public cAuthenticatedUserDR CurrentWebUser { get; set; }

        public eServiceType ServiceType { get; }

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, which
        /// here is the thread running the constructor. The constructor starts it with a 60-second
        /// interval and attaches RefreshTimer_Tick.
        /// </summary>
        private DispatcherTimer m_oDataRefreshTimer;

        public Device? ConnectedDevice { get; set; }
        /// <summary>
        /// Snapshot of the device configuration that GetConfigurationPreServiceState takes during
        /// the local pre-service checks. ResetDeviceSettings writes it back when a test, monitor or
        /// deinstall service is cancelled. It is null when both read attempts returned nothing.
        /// </summary>
        private L250_DLL.Protocol.VmsConfiguration _preServiceConfiguration;
        private L250_DLL.Protocol.VmsOverrideLimits _preServiceOverrideLimits;
        private ClientLiteDevice.FC250Managed_CL.FlexField _preServiceFlexField;
        /// <summary>
        /// Each flag records whether its snapshot was read successfully. StartService clears all
        /// three. ResetDeviceSettings restores from the snapshots only when all three are true, so
        /// a partial capture never writes half of a pre-service state back to the device.
        /// </summary>
        private bool _gotPreServiceConfiguration = false;
        private bool _gotPreServiceOverrideLimits = false;
        private bool _gotPreServiceFlexField = false;
        /// <summary>
        /// Replaced by HandleClientAction when a GetFirmwareRepository reply arrives; the
        /// constructor seeds it from its argument.
        /// </summary>
        public cFirmwareRespositoryDR FirmwareRepository;
        public HubConnection Connection { get; set; }
        public string InstallStatus { get; set; }
        public string Serial { get; set; }
        public string ISAMSerial { get; set; }
        /// <summary>
        /// Ordered steps of the current service. RunServiceStepsAsync walks it by index, and the
        /// step methods record their results and progress in it through SetResult and SetProgress,
        /// keyed by step name.
        /// </summary>
        public List<ServiceStep> ServiceStepTracker { get; set; }
        public int ProgressBar { get; set; }
        /// <summary>
        /// Maps each step to its method and a flag. True means RunServiceStepsAsync starts the
        /// method without awaiting it and collects the task to await after the loop. False means
        /// the runner awaits the step before the next one starts. MapServiceSteps registers every
        /// entry with false.
        /// </summary>
        public Dictionary<eServiceStepMethod, System.ValueTuple<Func<Task>, bool>>? stepMethods { get; set; }
        /// <summary>
        /// Remaining retries per step. The constructor seeds it once from GetStepInitialRetries,
        /// and each accepted retry, or a resume to the step's own UI key, takes one away.
        /// StartService does not reset it, so a second run on the same instance starts with
        /// whatever retries the first run left.
        /// </summary>
        private Dictionary<eServiceStepMethod, int> _stepRetryCounters = new Dictionary<eServiceStepMethod, int>();

        /// <summary>
        /// A retry request sets this to true, which ends a FailWithRetry wait and reruns the same
        /// step. The runner clears it when it uses the request, and CancelServiceAsync clears it so
        /// a pending retry cannot outlive a cancel.
        /// </summary>
        private bool _retryStep = false;
        /// <summary>
        /// The main cancel flag. The runner checks it between steps and after each step returns,
        /// and most step methods check it at their await points. CancelServiceAsync and
        /// ResumeServiceStep("Open") set it; only StartService clears it.
        /// </summary>
        private bool _cancelService = false;
        /// <summary>
        /// UI step key requested through ResumeServiceStep, for example "ISABrakeCal". The runner
        /// clears it before each step and reads it only while waiting on a FailWithRetry, so a
        /// request arriving at any other time is dropped when the next step starts.
        /// </summary>
        private string _resumeServiceStep = "";


        /// <summary>
        /// Task of the current RunServiceStepsAsync call. CancelServiceAsync awaits it so that its
        /// caller resumes only after the runner has finished its cancel cleanup.
        /// </summary>
        private Task? _serviceRunTask;

        /// <summary>
        /// Async lock that lets one holder at a time use the device. ISAFirmware, the three
        /// calibration steps, ISAOptions, ISAClientInfo and ISASetServiceDate take it, and so does
        /// CancelServiceStepCleanupAsync, so the device reset on cancellation cannot overlap a step
        /// still using the device. SemaphoreSlim is not reentrant: code holding it must not call
        /// anything else that waits on it.
        /// </summary>
        private readonly SemaphoreSlim _deviceLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// UI callbacks passed to the constructor. Any of them may be null; the Update* wrappers
        /// below use ?.Invoke, so a missing callback silently drops the message.
        /// </summary>
        private readonly Action<string> _deviceStatusUpdate;
        private readonly Action<string> _serviceStatusUpdate;
        private readonly Action<string, bool, LogLevel> _serviceDetailsUpdate;
        private void UpdateDeviceStatus(string msg)
        {
            _deviceStatusUpdate?.Invoke(msg);
        }
        /// <summary>
        /// Forwards one line to the service-details callback. addToLLF and the log level pass
        /// through unchanged; by default the line is info level and not flagged for LLF.
        /// </summary>
        private void UpdateServiceDetails(string msg, bool addToLLF = false, LogLevel oLogLevel = LogLevel.Info)
        {
            _serviceDetailsUpdate?.Invoke(msg, addToLLF, oLogLevel);
        }
        private void UpdateServiceStatus(string msg)
        {
            _serviceStatusUpdate?.Invoke(msg);
        }
        public CLiteLogger Logger { get; set; }
        /// <summary>
        /// Options for the client. HandleClientAction fills this when the GetServiceOptions reply
        /// arrives, which happens after Open or ISAOptions has sent the request. ISAOptions builds
        /// the device configuration from it and treats null or empty as having no options.
        /// </summary>
        public SortedDictionary<string, object>? DeviceOptions { get; set; }
        /// <summary>
        /// The constructor sets this from bSkipCal together with m_SkipValidation. When it is true,
        /// the three calibration steps record Success without touching the device.
        /// </summary>
        public bool m_SkipCalibration { get; set; }= false;
        public bool m_SkipValidation { get; set; } = false;
        /// <summary>
        /// When true, RunServiceStepsAsync leaves the per-step loop right after logging the result.
        /// Every result, including Fail and FailWithRetry, then lets the service move to the next
        /// step.
        /// </summary>
        public bool m_SkipStepFailures { get; set; } = false;

        /// <summary>
        /// Only CancelServiceStep sets this. ISAOptions checks it on entry, while the other steps
        /// check _cancelService. StartService clears both.
        /// </summary>
        private volatile bool _cancelRequested;
        private readonly object _cancelLock = new object();
        /// <summary>
        /// Cancel gate that the calibration steps race against their waits. WaitForCancelAsync
        /// creates it on first use. After SignalCancel it stays completed until ResetCancelGate
        /// drops it, so every wait started after a cancel finishes at once.
        /// </summary>
        private TaskCompletionSource<bool>? _cancelTcs;

        /// <summary>
        /// Remembers a begin-accelerator signal that came before the step started waiting, so the
        /// signal is not lost. WaitForBeginAcceleratorCalibrationAsync then returns a completed
        /// task.
        /// </summary>
        private bool _beginAccelAlreadySignaled = false;
        private readonly object _beginAccelLock = new object();
        /// <summary>
        /// Pending wait source. It is null when nobody is waiting, and a signal or reset sets it
        /// back to null.
        /// </summary>
        private TaskCompletionSource<bool>? _beginAccelCalTcs;

        private bool _beginBrakeAlreadySignaled = false;
        private readonly object _beginBrakeLock = new object();
        private TaskCompletionSource<bool>? _beginBrakeCalTcs;

        /// <summary>
        /// Returns the task the accelerator step awaits before calibrating. Under the lock there
        /// are three cases: if already signaled, it returns Task.CompletedTask; if a wait is
        /// pending, it returns that same task; otherwise it creates a new source.
        /// RunContinuationsAsynchronously keeps the awaiting step from resuming inline on the
        /// signalling thread while that thread still holds the lock.
        /// </summary>
        public Task WaitForBeginAcceleratorCalibrationAsync()
        {
            lock (_beginAccelLock)
            {
                if(_beginAccelAlreadySignaled) return Task.CompletedTask;
                if (_beginAccelCalTcs == null)
                {
                    _beginAccelCalTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                return _beginAccelCalTcs.Task;
            }
        }

        /// <summary>
        /// Sets the flag, completes any pending wait and drops the source. Until
        /// ResetBeginAccelGate clears the flag, later waits return a completed task because of the
        /// flag rather than the old source.
        /// </summary>
        public void SignalBeginAcceleratorCalibration()
        {
            lock (_beginAccelLock)
            {
                _beginAccelAlreadySignaled = true;
                _beginAccelCalTcs?.TrySetResult(true);
                _beginAccelCalTcs = null;
            }
        }
        /// <summary>
        /// StartService calls this, and so does ISAAccelCal right after its wait ends. A rerun of
        /// the accelerator step therefore needs a new signal before it proceeds.
        /// </summary>
        private void ResetBeginAccelGate()
        {
            lock (_beginAccelLock)
            {
                _beginAccelAlreadySignaled = false;
                _beginAccelCalTcs = null;
            }
        }

        /// <summary>
        /// Works like the accelerator gate. An early SignalBeginBrakeCalibration sets the flag and
        /// this returns a completed task; otherwise every waiter shares one source, created on
        /// first use, until the signal or a reset.
        /// </summary>
        public Task WaitForBeginBrakeCalibrationAsync()
        {
            lock (_beginBrakeLock)
            {
                if (_beginBrakeAlreadySignaled) return Task.CompletedTask;
                if (_beginBrakeCalTcs == null)
                {
                    _beginBrakeCalTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                return _beginBrakeCalTcs.Task;
            }
        }
        /// <summary>
        /// Sets the flag first, so a wait that starts after this call also sees the signal, then
        /// completes and drops any pending source.
        /// </summary>
        public void SignalBeginBrakeCalibration()
        {
            lock (_beginBrakeLock)
            {
                _beginBrakeAlreadySignaled = true;
                _beginBrakeCalTcs?.TrySetResult(true);
                _beginBrakeCalTcs = null;
            }
        }
        /// <summary>
        /// Public, unlike the accelerator reset. ISABrakeCal calls it as soon as its wait ends, and
        /// StartService calls it before each run.
        /// </summary>
        public void ResetBeginBrakeCalibrationGate()
        {
            lock (_beginBrakeLock)
            {
                _beginBrakeAlreadySignaled = false;
                _beginBrakeCalTcs = null;
            }
        }

        /// <summary>
        /// Unlike the begin gates, there is no flag here. A SignalCancel made while no source
        /// exists completes nothing, so the steps also test _cancelService after the wait to cover
        /// that case.
        /// </summary>
        public Task WaitForCancelAsync()
        {
            lock (_cancelLock)
            {
                if (_cancelTcs == null)
                {
                    _cancelTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                return _cancelTcs.Task;
            }
        }
        /// <summary>
        /// Completes the cancel source if one exists and leaves it in place, so later waits get the
        /// completed task.
        /// </summary>
        public void SignalCancel()
        {
            lock (_cancelLock)
            {
                _cancelTcs?.TrySetResult(true);
            }
        }
        /// <summary>
        /// Dropping the source re-arms cancellation: the next WaitForCancelAsync creates a fresh
        /// incomplete task.
        /// </summary>
        private void ResetCancelGate()
        {
            lock (_cancelLock)
            {
                _cancelTcs = null;
            }
        }

        /// <summary>
        /// True from StartService until the finally block of RunServiceStepsAsync. StartService
        /// uses it to ignore a second start while a run is active.
        /// </summary>
        public bool _isServiceRunning { get; set; } = false;
        
        /// <summary>
        /// Prepares a run without starting it. The order matters. MapServiceSteps must fill
        /// stepMethods before any step can run. The device must be connected before its serial
        /// numbers are read and before SetServiceSteps checks ISAMConnected. The hub handler must
        /// be replaced before any request that expects a reply is sent. A wrong device type makes
        /// SetServiceSteps throw; that is logged here, and ServiceStepTracker stays the empty list
        /// created earlier.
        /// </summary>
        public Service(cUnitInstallRecordDR currentInstallRecord_in, VMSManaged connectedDevice_in, HubConnection connection_in, cAuthenticatedUserDR currentWebUser_in, eServiceType serviceType_in, CLiteLogger logInstance_in, cFirmwareRespositoryDR firmwareRespositoryDR_in, Action<string>? deviceStatusUpdate = null, Action<string, bool, LogLevel>? serviceDetailsUpdate = null, Action<string>? serviceStatusUpdate = null, bool bSkipCal = false, bool bSkipStepFailures = false)
        {
            ResetCancelGate();
            _deviceStatusUpdate = deviceStatusUpdate;
            _serviceDetailsUpdate = serviceDetailsUpdate;
            _serviceStatusUpdate = serviceStatusUpdate;
            
            // Skipping calibration also skips validation, because both flags come from bSkipCal.
            if(bSkipCal == true)
            {
                m_SkipCalibration = true;
                m_SkipValidation = true;
            }
            if(bSkipStepFailures == true)
            {
                m_SkipStepFailures = true;
            }

            MapServiceSteps();
            ServiceStepTracker = new List<ServiceStep>();
            CurrentInstallRecord = currentInstallRecord_in;
            Connection = connection_in;
            CurrentWebUser = currentWebUser_in;
            ServiceType = serviceType_in;

            Logger = logInstance_in;
            // Tags log output with the client being serviced; Close sets it back to null.
            Logger.SetClientId(CurrentInstallRecord.ClientID);
            FirmwareRepository = firmwareRespositoryDR_in;
            ConnectedDevice = connectedDevice_in;
            // A device passed in disconnected is connected here, before anything reads its serial
            // numbers or ISAM state.
            if (!ConnectedDevice.isConnected)
            {
                ConnectedDevice.Connect();
            }

            // Reads the serial numbers that later become the Serial and ISAMSerial fields of
            // server requests and flex-field writes. ISAMWakeup runs before ISAMConnected is read.
            // When no ISAM answers, ISAMSerial stays null, and ISAConnect and ISAUpdateInstall
            // then send nothing for an ISAM.
            if (ConnectedDevice is VMSManaged device)
            {

                Serial = device.serialNumber;
                device.ISAMWakeup();
                if (device.ISAMConnected)
                {
                    ISAMSerial = device.serialNumberISAM;
                }
            }

            // HubConnection.Remove drops every handler registered under this name, including those
            // left by earlier Service instances on the same connection. Replies are then delivered
            // only to this instance's HandleClientAction.
            Connection.Remove("HandleClientActionAsync");
            Connection.On<cServerResponse.ServerResponse>("HandleClientActionAsync", HandleClientAction);

            try
            {
                // Builds the ordered step list and one retry counter per step. Dictionary.Add
                // throws on a repeated step name; the lists built by SetServiceSteps have no
                // repeats, and any exception here is logged rather than rethrown.
                ServiceStepTracker = SetServiceSteps(ServiceType, connectedDevice_in);
                if(ServiceStepTracker != null)
                {
                    foreach(var oStep in ServiceStepTracker)
                    {
                        this._stepRetryCounters.Add(oStep.stepName, GetStepInitialRetries(oStep.stepName));
                    }
                }
            }
            catch(Exception e)
            {
                UpdateServiceDetails(e.Message, true, LogLevel.Error);
            }
            // Both lines use the enum name of the service type, for example "Running VMS_Install".
            UpdateServiceStatus("Running " + ServiceType.ToString());
            UpdateServiceDetails("Running: " + ServiceType.ToString(), true);

            // The cast always succeeds because the parameter is typed VMSManaged. The text of
            // VMSInfo is logged with the LLF flag set.
            UpdateServiceDetails("VMSM Connected: " + Environment.NewLine + (((VMSManaged)ConnectedDevice).VMSInfo).ToString() + Environment.NewLine , true,  LogLevel.Info);

            // Ticks every 60 seconds on the constructing thread's dispatcher once Start is called.
            m_oDataRefreshTimer = new DispatcherTimer()
            {
               Interval = TimeSpan.FromSeconds(60)
            };
            m_oDataRefreshTimer.Tick += RefreshTimer_Tick;
            m_oDataRefreshTimer.Start();
        }

        /// <summary>
        /// Starts the step list in the background and returns without awaiting it; the run task is
        /// kept in _serviceRunTask. Each start clears the cancel flags, the pre-service capture
        /// flags and all three gates, so nothing from a cancelled or finished run leaks into the
        /// next.
        /// </summary>
        public void StartService()
        {
            if (_isServiceRunning)
            {
                // Returning early leaves the running task and all of its flags as they are.
                UpdateServiceDetails("StartService ignored: service is already running.", true);
                return;
            }
            _cancelService = false;
            _cancelRequested = false;
            _gotPreServiceOverrideLimits = false;
            _gotPreServiceFlexField = false;
            _gotPreServiceConfiguration = false;

            ResetCancelGate();
            ResetBeginBrakeCalibrationGate();
            ResetBeginAccelGate();

            _isServiceRunning = true;
            ServiceStarted?.Invoke();
            // An empty list means either the constructor's step build threw or the service type
            // has no steps (the IID_* values). The running flag is cleared again so a later start
            // is not blocked.
            if (ServiceStepTracker.Count > 0)
            {
                // Not awaited, so StartService returns while the steps run. An exception that
                // escapes the runner reaches only code that awaits _serviceRunTask, such as
                // CancelServiceAsync.
                _serviceRunTask = RunServiceStepsAsync(ServiceStepTracker);
            }
            else
            {
                UpdateServiceDetails("Attempted to start service without steps. Please ensure service is properly constructed.", true);
                _isServiceRunning = false;
            }
        }
        /// <summary>
        /// Reads the three snapshots in a fixed order. An exception in one getter skips the later
        /// ones, whose flags keep the false value StartService gave them, so the result is true
        /// only when all three reads succeeded.
        /// </summary>
        private bool GetDevicePreServiceState(VMSManaged vms)
        {
            try
            {
                GetConfigurationPreServiceState(vms);
                GetOverrideLimitsPreServiceState(vms);
                GetFlexFieldPreServiceState(vms);
            }
            catch (Exception e)
            {
                UpdateServiceDetails("Exception getting pre-service variables. :\r\n" + e.Message);
            }

            // Example: the configuration and override limits read fine, but the flex field
            // deserializes to null twice. The result is false, and for an install
            // CL_PreServiceChecks turns that into an issue that fails ISAConnect.
            return _gotPreServiceConfiguration && _gotPreServiceFlexField && _gotPreServiceOverrideLimits;
        }

        /// <summary>
        /// Reads the configuration. If the device returns null, it waits 500 ms and reads once
        /// more. Example: the first read is null and the second returns an object, so the flag
        /// becomes true and the snapshot is logged; two nulls leave the flag false and log a
        /// warning.
        /// </summary>
        private bool GetConfigurationPreServiceState(VMSManaged vms)
        {
            _preServiceConfiguration = vms.VmsGetConfiguration();
            if (_preServiceConfiguration == null)
            {
                Thread.Sleep(500);
                _preServiceConfiguration = vms.VmsGetConfiguration();
                if (_preServiceConfiguration == null)
                {
                    UpdateServiceDetails("Failed to get device configuration pre-service state.", true, LogLevel.Warning);
                    _gotPreServiceConfiguration = false;
                }
                else
                {
                    UpdateServiceDetails("Successfully got the device's configuration pre-service state.", true);
                    _gotPreServiceConfiguration = true;
                }
            }
            else
            {
                UpdateServiceDetails("Successfully got the device's configuration pre-service state.", true);
                _gotPreServiceConfiguration = true;
            }
            // The snapshot text is logged only after a successful read, so the log shows exactly
            // what a later restore would write back.
            if (_gotPreServiceConfiguration && _preServiceConfiguration != null)
            {
                UpdateServiceDetails(_preServiceConfiguration.ToString(), true);
            }

            return _gotPreServiceConfiguration;
        }
        /// <summary>
        /// The same two-attempt read for the override limits: one 500 ms pause between attempts,
        /// with the flag true only when a non-null value came back.
        /// </summary>
        private bool GetOverrideLimitsPreServiceState(VMSManaged vms)
        {
            _preServiceOverrideLimits = vms.VmsGetOverrideLimits();
            if (_preServiceOverrideLimits == null)
            {
                Thread.Sleep(500);
                _preServiceOverrideLimits = vms.VmsGetOverrideLimits();
                if (_preServiceOverrideLimits == null)
                {
                    UpdateServiceDetails("Failed to get device's override limits pre-service state.", true, LogLevel.Warning);
                    _gotPreServiceOverrideLimits = false;
                }
                else
                {
                    UpdateServiceDetails("Successfully got the device's override limits pre-service state.", true);
                    _gotPreServiceOverrideLimits = true;
                }
            }
            else
            {
                UpdateServiceDetails("Successfully got the device's override limits pre-service state.", true);
                _gotPreServiceOverrideLimits = true;
            }

            if (_gotPreServiceOverrideLimits && _preServiceOverrideLimits != null)
            {
                UpdateServiceDetails(_preServiceOverrideLimits.ToString(), true);
            }
            return _gotPreServiceOverrideLimits;
        }

        /// <summary>
        /// The flex field arrives as a JSON string property and is deserialized into the FlexField
        /// type. A null result triggers one re-read after 500 ms. Text that is not valid JSON makes
        /// Json.NET throw, and GetDevicePreServiceState's catch logs it.
        /// </summary>
        private bool GetFlexFieldPreServiceState(VMSManaged vms)
        {
            _preServiceFlexField = JsonConvert.DeserializeObject<ClientLiteDevice.FC250Managed_CL.FlexField>(vms.flexField);
            if (_preServiceFlexField == null)
            {
                Thread.Sleep(500);

                _preServiceFlexField = JsonConvert.DeserializeObject<ClientLiteDevice.FC250Managed_CL.FlexField>(vms.flexField);
                if (_preServiceFlexField == null)
                {
                    UpdateServiceDetails("Failed to get the device's flex field pre-service state.", true, LogLevel.Warning);
                    _gotPreServiceFlexField = false;
                }
                else
                {
                    UpdateServiceDetails("Successfully got the device's flex field pre-service state.", true);
                    _gotPreServiceFlexField = true;
                }
            }
            else
            {
                UpdateServiceDetails("Successfully got the device's flex field pre-service state.", true);
                _gotPreServiceFlexField = true;
            }

            if (_gotPreServiceFlexField && _preServiceFlexField != null)
            {
                UpdateServiceDetails(JsonConvert.SerializeObject(_preServiceFlexField), true);
            }
            return _gotPreServiceFlexField;
        }
        /// <summary>
        /// Sets the cancel flag, wakes any calibration step waiting on the cancel gate, optionally
        /// tells the UI, then awaits the running task, so the caller resumes only after the
        /// runner's cleanup. Clearing _retryStep and _resumeServiceStep means a FailWithRetry wait
        /// in progress ends through its cancel condition rather than with a rerun.
        /// </summary>
        public async Task CancelServiceAsync(bool bSendUIMessage = false, string sUIMessage = "Service was cancelled by ClientLite.")
        {
            UpdateServiceDetails("CancelService() called from Connections.", true);
            _cancelService = true;
            _retryStep = false;
            _resumeServiceStep = string.Empty;
            
            SignalCancel();

            if (bSendUIMessage)
            {
                // The UI message is tagged with the Open step, which resolves to the "ISAConnect"
                // UI key for the mapped service types. Like the other abort messages, it uses
                // ResumeStep "ServiceTimeOut".
                await SendUiProgress(eServiceStepMethod.Open,"0", null, new ErrorInfoModel()
                {
                    Error = "Service cancelled.",
                    ErrorMessage = sUIMessage,
                    Status = "Abort",
                    ResumeStep = "ServiceTimeOut"
                });
            }

            // Copied to a local so that the runner's finally block, which may clear the field,
            // cannot change what is awaited here.
            Task? runTask = _serviceRunTask;
            if(runTask != null)
            {
                try
                {
                    await runTask;
                }
                catch (OperationCanceledException)
                {
                    // Expected when RunServiceStepsAsync honors your CancellationToken
                }
                catch (Exception ex)
                {
                    UpdateServiceDetails("Exception while awaiting cancelled service run: " + ex.Message, true, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Marks a step cancelled and sets its progress to 0 without touching the device. The
        /// device reset happens separately in CancelServiceStepCleanupAsync, which the runner calls
        /// after the step returns.
        /// </summary>
        private Task CancelServiceStep(eServiceStepMethod stepMethod)
        {
            _cancelRequested = true;
            UpdateServiceDetails("Service cancellation requested, stopping service.");
            ServiceStepTracker.SetResult(stepMethod, eServiceStepResult.CancelService);
            ServiceStepTracker.SetProgress(stepMethod, 0);
            return Task.CompletedTask;

        }
        /// <summary>
        /// Resets the device while holding _deviceLock, so it waits for any step that still holds
        /// the device. The runner calls it when it finds _cancelService set, either between steps
        /// or after a step returns, and when a step returns CancelService.
        /// </summary>
        private async Task CancelServiceStepCleanupAsync()
        {
            UpdateServiceStatus("User Cancelled Service");
            UpdateServiceDetails("Service has been cancelled. Attempting to reset device state.", true);

            await _deviceLock.WaitAsync();
            try
            {
                ResetDeviceSettings();
            }
            finally
            {
                _deviceLock.Release();
            }
        }

        /// <summary>
        /// Chooses the cancellation reset by service type. An install goes back to defaults. Test,
        /// monitor and deinstall restore the snapshots, but only when all three were captured.
        /// CL_PreServiceChecks never captures for VMS_Monitor, so a cancelled monitor always takes
        /// the "not modified" branch. IID_* types take the default branch.
        /// </summary>
        private void ResetDeviceSettings()
        {
            if (ConnectedDevice is VMSManaged vms)
            {
                switch (ServiceType)
                {
                    case eServiceType.VMS_Install:
                        ResetDeviceToDefaults();
                        UpdateServiceDetails("Device reset to default configuration due to service cancellation.", true);
                        break;
                    case eServiceType.VMS_Test:
                    case eServiceType.VMS_Monitor:
                    case eServiceType.VMS_Deinstall:
                        if (_gotPreServiceConfiguration && _gotPreServiceFlexField && _gotPreServiceOverrideLimits)
                        {
                            SetDevicePreServiceState(vms);
                            UpdateServiceDetails("Device configuration restored to pre-service state due to service cancellation.", true);
                        }
                        else
                        {
                            UpdateServiceDetails("Service canceled before pre-service state was saved. Configuration was not modified.", true);
                        }
                        break;
                    default:
                        UpdateServiceDetails("No device configuration changes required for this service type on cancellation.", true);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the configuration, override limits and flex field in that order. An exception in
        /// one skips the rest and is only logged.
        /// </summary>
        private void SetDevicePreServiceState(VMSManaged vms)
        {
            try
            {
                SetConfigurationPreServiceState(vms);
                SetOverrideLimitsPreServiceState(vms);
                SetFlexFieldPreServiceState(vms);
            }
            catch (Exception e)
            {
                UpdateServiceDetails("Exception getting pre-service variables. :\r\n" + e.Message);
            }

            
        }
        /// <summary>
        /// Writes the snapshot, waits 500 ms and reads it back; if the read returns null, it waits
        /// another 500 ms and reads again. It then compares the JSON text of the read-back with the
        /// snapshot, so matching serialized text is what counts as a successful restore.
        /// </summary>
        private void SetConfigurationPreServiceState(VMSManaged vms)
        {

            UpdateServiceDetails("Setting configuration to pre-service state.", true, LogLevel.Warning);
            UpdateServiceDetails("Pre-Service Configuration: " + _preServiceConfiguration?.ToString(), true);
            vms.VmsSetConfiguration(_preServiceConfiguration);
            Thread.Sleep(500);
            var configCheck = vms.VmsGetConfiguration();
            if(configCheck == null)
            {
                Thread.Sleep(500);
                configCheck = vms.VmsGetConfiguration();
                if (configCheck == null)
                {
                    UpdateServiceDetails("Failed to get device configuration while verifying setting pre-service state.", true, LogLevel.Warning);
                }
                else
                {
                    // Equal JSON text is treated as equal configurations; field order and values
                    // must match exactly.
                    if ( JsonConvert.SerializeObject(configCheck) != JsonConvert.SerializeObject(_preServiceConfiguration))
                    {
                        UpdateServiceDetails("Failed to set the device's configuration to the pre-service state.", true);
                    }
                    else
                    {
                        UpdateServiceDetails("Successfully set the device's configuration to the pre-service state.", true);
                    }
                }
            }
            else
            {
                if (JsonConvert.SerializeObject(configCheck) != JsonConvert.SerializeObject(_preServiceConfiguration))
                {
                    UpdateServiceDetails("Failed to set the device's configuration to the pre-service state.", true);
                }
                else
                {
                    UpdateServiceDetails("Successfully got the device's configuration pre-service state.", true);
                }
            }
        }
        /// <summary>
        /// The same write, wait, read-back and JSON comparison as the configuration restore,
        /// applied to the override limits.
        /// </summary>
        private void SetOverrideLimitsPreServiceState(VMSManaged vms)
        {
            UpdateServiceDetails("Setting override to pre-service state.", true, LogLevel.Warning);
            UpdateServiceDetails("Pre-Service override configuration: " + _preServiceOverrideLimits?.ToString(), true);
            vms.VmsSetOverrideLimits(_preServiceOverrideLimits);
            Thread.Sleep(500);
            var overrideCheck = vms.VmsGetOverrideLimits();
            if(overrideCheck == null)
            {
                Thread.Sleep(500);
                overrideCheck = vms.VmsGetOverrideLimits();
                if (overrideCheck == null)
                {
                    UpdateServiceDetails("Failed to get device's override limits when verifying setting to pre-service state.", true, LogLevel.Warning);
                }
                else
                {
                    if (JsonConvert.SerializeObject(overrideCheck) != JsonConvert.SerializeObject(_preServiceOverrideLimits))
                    {
                        UpdateServiceDetails("Failed to set the device's override limits to the pre-service state.", true);
                    }
                }
            }
            else
            {
                if (JsonConvert.SerializeObject(overrideCheck) != JsonConvert.SerializeObject(_preServiceOverrideLimits))
                {
                    UpdateServiceDetails("Failed to set the device's override limits to the pre-service state.", true);
                }
                else
                {
                    UpdateServiceDetails("Successfully set the device's override limits to the pre-service state.", true);
                }
            }
        }

        /// <summary>
        /// Writes the snapshot as JSON into the flexField property, then reads it back as
        /// L250_DLL.Protocol.FlexField. The comparison is between the JSON of two different
        /// FlexField types, so it succeeds only when both serialize to identical text. A mismatch
        /// gets one more write and read before the failure is logged.
        /// </summary>
        private void SetFlexFieldPreServiceState(VMSManaged vms)
        {
            UpdateServiceDetails("Setting flexfield to pre-service state.", true, LogLevel.Warning);
            UpdateServiceDetails("Pre-Service flexfield configuration: " + _preServiceFlexField?.ToString(), true);
            vms.flexField = JsonConvert.SerializeObject(_preServiceFlexField);
            Thread.Sleep(500);
            var flexCheck = JsonConvert.DeserializeObject<L250_DLL.Protocol.FlexField>(vms.flexField);
            if (flexCheck != null)
            {
                if (JsonConvert.SerializeObject(flexCheck) != JsonConvert.SerializeObject(_preServiceFlexField))
                {
                    //once retry
                    vms.flexField = JsonConvert.SerializeObject(_preServiceFlexField);
                    Thread.Sleep(500);
                    flexCheck = JsonConvert.DeserializeObject<L250_DLL.Protocol.FlexField>(vms.flexField);

                }

                if (JsonConvert.SerializeObject(flexCheck) != JsonConvert.SerializeObject(_preServiceFlexField))
                {
                    UpdateServiceDetails("Failed to set the device's flex field to the pre-service state.", true, LogLevel.Warning);
                }
                else
                {
                    UpdateServiceDetails("Successfully set the device's flex field to the pre-service state.", true);
                }
            }
            else
            {
                UpdateServiceDetails("Successfully set the device's flex field to the pre-service state.", true);
            }
        }

        /// <summary>
        /// Only logs the call. Resuming at a particular step goes through ResumeServiceStep.
        /// </summary>
        public void ResumeService()
        {
            UpdateServiceDetails("ResumeService() called from Connections.", true);
        }
        /// <summary>
        /// Requests a resume at a UI step key. "Open" cannot be resumed in place: it cancels the
        /// current run, through both the flag and the cancel gate, so a new run can start from the
        /// top. Any other key is stored for the runner, which acts on it only while waiting on a
        /// FailWithRetry.
        /// </summary>
        public void ResumeServiceStep(string sServiceStep)
        {
            UpdateServiceDetails("ResumeServiceStep() endpoint called from Connections with service step of \"" + sServiceStep + "\".", true);
            if (sServiceStep == eServiceStepMethod.Open.ToString())
            {
                UpdateServiceDetails("ResumeServiceStep requested Open; signaling service cancellation for restart.", true);
                _cancelService = true;
                SignalCancel();
            }
            else
            {
                _resumeServiceStep = sServiceStep;
            }

            
        }

        public void PromptResumeServiceStepYesNo(string stepName)
        {
        }
        private void RefreshTimer_Tick(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes all three snapshots back without checking what the device then reports. An
        /// exception from one write is logged and the later writes are skipped.
        /// </summary>
        private void ResetDeviceToPreServiceState()
        {
            if (ConnectedDevice is VMSManaged vms)
            {
                try
                {
                    // Reset device config and override limits to their pre-service states
                    vms.VmsSetConfiguration(_preServiceConfiguration);
                    // Called in the same order as the verified restore: configuration, then
                    // override limits, then flex field.
                    vms.VmsSetOverrideLimits(_preServiceOverrideLimits);
                    vms.flexField = JsonConvert.SerializeObject(_preServiceFlexField);
                }
                catch (Exception e)
                {
                    UpdateServiceDetails("Exception when setting device config, override limits or flex field to their pre service state.\r\n" + e.ToString(), true, LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Writes freshly constructed default objects: a new VmsConfiguration, a new
        /// VmsOverrideLimits and an empty FlexField serialized to JSON. A positive return from the
        /// set calls counts as success. The flex field is checked by reading the device value back
        /// and comparing its JSON text with the written text. A failure shows only as the missing
        /// success line.
        /// </summary>
        private void ResetDeviceToDefaults()
        {
            if (ConnectedDevice is VMSManaged vms)
            {
                try
                {
                    L250_DLL.Protocol.VmsConfiguration oDefaultConfiguration = new L250_DLL.Protocol.VmsConfiguration();
                    if (vms.VmsSetConfiguration(oDefaultConfiguration) > 0) UpdateServiceDetails("Success setting default configuration.", true);
                    L250_DLL.Protocol.VmsOverrideLimits oBaselineOverrideData = new L250_DLL.Protocol.VmsOverrideLimits();
                    if (vms.VmsSetOverrideLimits(oBaselineOverrideData) > 0) UpdateServiceDetails("Success setting default override limits.", true);

                    L250_DLL.Protocol.FlexField oFlexField = new L250_DLL.Protocol.FlexField();
                    vms.flexField = JsonConvert.SerializeObject(oFlexField);
                    if (JsonConvert.SerializeObject(oFlexField) == JsonConvert.SerializeObject(JsonConvert.DeserializeObject<L250_DLL.Protocol.FlexField>(vms.flexField))) UpdateServiceDetails("Success setting default flex field.", true);
                }
                catch (Exception e)
                {
                    UpdateServiceDetails("Exception when setting device config, override limits or flex field to their default state.\r\n" + e.ToString(), true, LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Restores only the configuration snapshot. A null snapshot logs a failure instead of
        /// writing.
        /// </summary>
        private void ResetDeviceConfigurationToPreServiceState()
        {
            if (ConnectedDevice is VMSManaged vms)
            {
                try
                {
                    if (_preServiceConfiguration != null)
                    {
                        // Reset device to pre service config
                        if (vms.VmsSetConfiguration(_preServiceConfiguration) > 0)
                        {
                            UpdateServiceDetails("Successfully set the device configuration to its pre-service state.", true);
                        }
                        else
                        {
                            UpdateServiceDetails("Failed to set device configuration to its pre-service state.", true, LogLevel.Warning);
                        }
                    }
                    else
                    {
                        UpdateServiceDetails("Failed to set device configuration to its pre-service state.", true, LogLevel.Warning);
                    }
                }
                catch (Exception e)
                {
                    UpdateServiceDetails("Exception when setting device configuration to the pre service state." + e.ToString(), true, LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Restores only the override-limit snapshot. A null snapshot is logged as a missing
        /// pre-service state.
        /// </summary>
        private void ResetDeviceOverrideLimitsToPreServiceState()
        {
            if (ConnectedDevice is VMSManaged vms)
            {
                try
                {
                    if (_preServiceOverrideLimits != null)
                    {
                        // Reset device to pre service override limits
                        if (vms.VmsSetOverrideLimits(_preServiceOverrideLimits) > 0)
                        {
                            UpdateServiceDetails("Successfully set the device override limits to their pre-service state.", true);
                        }
                        else
                        {
                            UpdateServiceDetails("Failed to set device override limits to their pre-service state.", true, LogLevel.Warning);
                        }
                    }
                    else
                    {
                        UpdateServiceDetails("Failed to get pre-service state.\r\n", true, LogLevel.Warning);
                    }

                }
                catch (Exception e)
                {
                    UpdateServiceDetails("Exception when setting device override limits to their pre-service state." + e.ToString(), true, LogLevel.Warning);
                }
            }
        }

        private void ResetDeviceFlexFieldToPreServiceState()
        {
            if (ConnectedDevice is VMSManaged vms)
            {
                try
                {
                }
                catch (Exception e)
                {
                    UpdateServiceDetails("Exception when setting device options to their pre service state." + e.ToString(), true, LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Local checks that ISAConnect runs once the server checks pass. It returns the list of
        /// problems, and an empty list means pass. A test-service device skips every check. Install
        /// and test capture the pre-service state and then reset the device to defaults. Deinstall
        /// captures but only warns on failure. Monitor checks the force-recall flag and that the
        /// device's client ID matches the install record.
        /// </summary>
        private List<string> CL_PreServiceChecks(eServiceType servicetype_in)
        {
            var issues = new List<string>();
            if (ConnectedDevice is VMSManaged vms && vms.isTestService)
            {
                return issues;
            }

            // Install and test share one branch, so a test service on real hardware also captures
            // the device state and then resets it to defaults.
            if (servicetype_in == eServiceType.VMS_Install || servicetype_in == eServiceType.VMS_Test)
            {
                try
                {
                    if (ConnectedDevice is not VMSManaged) issues.Add("Wrong device type connected for selected service.");
                    if (ConnectedDevice is VMSManaged)
                    {
                        var device = ((VMSManaged)ConnectedDevice);
                        // For install and test, a failed capture is an issue, so ISAConnect fails.
                        // Deinstall treats the same failure only as a warning.
                        if (!GetDevicePreServiceState(device)) issues.Add("Failed to retrieve pre-service configuration from device. Consult LLF or service details for more info.");
                        if (device.ForceRecall) issues.Add("Device has force recall flag set.");
                        // If the device already carries a client, its current flex field is
                        // written to the device log before the reset below wipes it.
                        if (ConnectedDevice.ClientID != 0)
                        {
                            var flexField = device.flexField;
                            if (flexField != null && flexField != string.Empty) ConnectedDevice.WriteLLF("PreService_FlexField: " + flexField + "\r\n" + "Service Type: " + ServiceType, true);

                        }
                        // Runs even when issues were found above, so a failed check still leaves
                        // the device reset to defaults.
                        ResetDeviceToDefaults();
                        UpdateServiceDetails("Device reset to defaults.", true);

                    }
                }
                catch (Exception e)
                {
                    issues.Add("Unhandled exception during pre-service checks.\r\n" + e.ToString());
                }
            }
            else if (servicetype_in == eServiceType.VMS_Deinstall)
            {
                try
                {
                    if (ConnectedDevice is not VMSManaged) issues.Add("Wrong device type connected for selected service.");
                    // For a device that is not a VMS, the cast throws InvalidCastException, and
                    // the catch adds a second issue after the wrong-device line above.
                    if (!GetDevicePreServiceState((VMSManaged)ConnectedDevice)) UpdateServiceDetails("Warning - failed to retrieve pre-service variables. Proceeding with service", false);

                }
                catch (Exception e)
                {
                    issues.Add("Unhandled exception during pre-service checks. " + e.Message);
                }

            }
            else if (servicetype_in == eServiceType.VMS_Monitor)
            {
                try
                {

                    if (ConnectedDevice is not VMSManaged) issues.Add("Wrong device type connected for selected service.");
                    if (ConnectedDevice is VMSManaged)
                    {
                        var device = (VMSManaged)ConnectedDevice;
                        if (device.ForceRecall) issues.Add("Device has force recall flag set.");
                        // Monitor needs the device to belong to the record's client. Example:
                        // device client 0 against record client 512 adds the halting issue.
                        if (ConnectedDevice.ClientID != CurrentInstallRecord.ClientID) issues.Add("Halting service - client ID on device does not match ClientID being serviced.");
                    }
                }
                catch (Exception e)
                {
                    issues.Add("Unhandled exception during pre-service checks. " + e.Message);
                }
            }

            // Every issue is logged as a warning before the list is returned, so the log shows
            // each one even though ISAConnect joins them into one message.
            foreach (string issue in issues) UpdateServiceDetails(issue, true, LogLevel.Warning);
            return issues;
        }

        /// <summary>
        /// Requests a new repository only while the hub is connected. A missing web user id is sent
        /// as 0 because of GetValueOrDefault.
        /// </summary>
        private void RefreshFirmwareRepository()
        {
            if (Connection.State == HubConnectionState.Connected)
            {
                GetFirmwareRepository(CurrentWebUser.User.PlusWebUserId.GetValueOrDefault(), CurrentInstallRecord.JurisdictionID);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The repository arrives later in
        /// HandleClientAction's GetFirmwareRepository case. The "received" line is logged once
        /// SendAsync has sent the request, not when the repository arrives.
        /// </summary>
        private async void GetFirmwareRepository(int iWebUserID, int iJurisdictionID)
        {
            UpdateServiceDetails("Getting Firmware Repository");
            if (Connection.State == HubConnectionState.Connected)
            {
                await Connection.SendAsync("HandleActionAsync", new RequestPayload
                {

                    ActionType = ActionType.GetFirmwareRepository,
                    Data = new
                    {
                        WebUserID = iWebUserID,
                        JurisdictionID = iJurisdictionID
                    }
                });
                UpdateServiceDetails("Firmware Repository Received");
            }
            else
            {
                UpdateServiceDetails("Not connected to hub, unable to retrieve firmware repository.");
            }
        }
        /// <summary>
        /// Registers each runnable step with the awaited flag false. DisconnectFromDevice,
        /// EmptyDeviceCheck, SetServiceDate and UpdateInstallInfo have no entry. The runner logs a
        /// step with no entry, marks it Fail and still moves on to the next step.
        /// </summary>
        private void MapServiceSteps()
        {
            stepMethods = new Dictionary<eServiceStepMethod, System.ValueTuple<Func<Task>, bool>>
            {
                { eServiceStepMethod.SayHello, (SayHello, false) },
                { eServiceStepMethod.Open, (Open, false) },
                { eServiceStepMethod.Close, (Close, false) },
                { eServiceStepMethod.ISAConnect, (ISAConnect, false) },
                { eServiceStepMethod.ISAHealth, (ISAHealth, false) },
                { eServiceStepMethod.ISAFirmware, (ISAFirmware, false) },
                { eServiceStepMethod.ISABrakeCal, (ISABrakeCal, false) },
                { eServiceStepMethod.ISAAccelCal, (ISAAccelCal, false) },
                { eServiceStepMethod.ISAVerifyCal, (ISAVerifyCal, false) },
                { eServiceStepMethod.ISAOptions, (ISAOptions, false) },
                { eServiceStepMethod.ISAEmptyDevice, (ISAEmptyDevice, false) },
                { eServiceStepMethod.ISAClientInfo, (ISAClientInfo, false) },
                { eServiceStepMethod.ISASetServiceDate, (ISASetServiceDate, false) },
                { eServiceStepMethod.ISAUpdateInstall, (ISAUpdateInstall, false) }
            };
        }

        /// <summary>
        /// Returns the ordered steps for a service type. Every VMS_* type needs a VMSManaged device
        /// and throws otherwise. Install builds the same 13 steps whether or not an ISAM is
        /// connected. A test service with an ISAM gets only Open, ISAConnect, ISAFirmware and
        /// Close; without one it gets the full 13-step install list. Any other type returns an
        /// empty list.
        /// </summary>
        private static List<ServiceStep> SetServiceSteps(eServiceType serviceType, Device connectedDevice)
        {

            List<ServiceStep> serviceTracker = new List<ServiceStep>();
            switch (serviceType)
            {
                //VMS with built-in ISA and ISAm
                case eServiceType.VMS_Install:
                    if (connectedDevice is VMSManaged DeviceInstall)
                    {
                        if(DeviceInstall.ISAMConnected == true)
                        {
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Open, 100));//0
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAConnect, 100));//1
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAEmptyDevice, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAHealth, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAFirmware, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAClientInfo, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISABrakeCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAAccelCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAVerifyCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAOptions, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISASetServiceDate, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAUpdateInstall, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Close, 100));    
                        }
                        else
                        {  
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Open, 100));//0
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAConnect, 100));//1
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAEmptyDevice, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAHealth, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAFirmware, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAClientInfo, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISABrakeCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAAccelCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAVerifyCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAOptions, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISASetServiceDate, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAUpdateInstall, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Close, 100));
                        }
                    }
                    else throw new Exception("Wrong device for service");
                    break;
                //VMS with built-in ISA and ISAm
                case eServiceType.VMS_Deinstall:
                    // Deinstall gets 7 steps: no empty-device, health, firmware or calibration
                    // steps.
                    if (connectedDevice is VMSManaged DeviceDeinstall)
                    {
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.Open, 100));//0
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAConnect, 100));//1
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAOptions, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAClientInfo, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISASetServiceDate, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAUpdateInstall, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.Close, 100));
                    }
                    else throw new Exception("Wrong device for service");
                    break;
                //VMS with built-in ISA and ISAm
                case eServiceType.VMS_Monitor:
                    // Monitor gets 8 steps, with firmware before health and no calibration or
                    // client-info write.
                    if (connectedDevice is VMSManaged DeviceMonitor)
                    {
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.Open, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAConnect, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAFirmware, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAHealth, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAOptions, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISASetServiceDate, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAUpdateInstall, 100));
                        serviceTracker.Add(new ServiceStep(eServiceStepMethod.Close, 100));
                    }
                    else throw new Exception("Wrong device for service");
                    break;
                case eServiceType.VMS_Test:
                    if (connectedDevice is VMSManaged DeviceTest)
                    {
                        if(DeviceTest.ISAMConnected == true)
                        {
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Open, 100));//0
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAConnect, 100));//1
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAFirmware, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Close, 100));
                        }
                        else
                        {
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Open, 100));//0
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAConnect, 100));//1
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAEmptyDevice, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAHealth, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAFirmware, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAClientInfo, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISABrakeCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAAccelCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAVerifyCal, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAOptions, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISASetServiceDate, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.ISAUpdateInstall, 100));
                            serviceTracker.Add(new ServiceStep(eServiceStepMethod.Close, 100));
                        }
                    }
                    else throw new Exception("Wrong device for service");
                    break;
            }
            // For IID_* types no case matches and the list comes back empty.
            return serviceTracker;
        }


		/// <summary>
		/// UI step key for each step, per service type. Several steps share a key, so the UI shows
		/// them as one stage. In an install, ISAFirmware and ISAClientInfo both report under
		/// "ISAFirmware", which is why ISAFirmware sends 50 and ISAClientInfo carries the stage to
		/// 80 and then 100. VMS_Test and the IID_* types have no entry.
		/// </summary>
		private static readonly Dictionary<eServiceType, Dictionary<eServiceStepMethod, string>> ServiceStepUiMap = new()
        {
            [eServiceType.VMS_Deinstall] = new Dictionary<eServiceStepMethod, string>
            {
                [eServiceStepMethod.Open] = "ISAConnect",
                [eServiceStepMethod.ISAConnect] = "ISAConnect",
                [eServiceStepMethod.ISAOptions] = "ISAOptions",
                [eServiceStepMethod.ISAClientInfo] = "ISACompleteService",
                [eServiceStepMethod.ISASetServiceDate] = "ISACompleteService",
                [eServiceStepMethod.ISAUpdateInstall] = "ISACompleteService",
                [eServiceStepMethod.Close] = "Close"
            },

            [eServiceType.VMS_Install] = new Dictionary<eServiceStepMethod, string>
            {
                [eServiceStepMethod.Open] = "ISAConnect",
                [eServiceStepMethod.ISAConnect] = "ISAConnect",
                [eServiceStepMethod.ISAEmptyDevice] = "ISAHealth",
                [eServiceStepMethod.ISAHealth] = "ISAHealth",
                [eServiceStepMethod.ISAFirmware] = "ISAFirmware",
                [eServiceStepMethod.ISAClientInfo] = "ISAFirmware",

                [eServiceStepMethod.ISABrakeCal] = "ISABrakeCal",
                [eServiceStepMethod.ISAAccelCal] = "ISAAccelCal",
                [eServiceStepMethod.ISAVerifyCal] = "ISAVerifyCal",

                [eServiceStepMethod.ISAOptions] = "ISAOptions",
                [eServiceStepMethod.ISASetServiceDate] = "ISACompleteService",
                [eServiceStepMethod.ISAUpdateInstall] = "ISACompleteService",
                [eServiceStepMethod.Close] = "Close"
            },

            [eServiceType.VMS_Monitor] = new Dictionary<eServiceStepMethod, string>
            {
                [eServiceStepMethod.Open] = "ISAConnect",
                [eServiceStepMethod.ISAConnect] = "ISAConnect",
                [eServiceStepMethod.ISAFirmware] = "ISAFirmware",
                [eServiceStepMethod.ISAHealth] = "ISAHealth",
                [eServiceStepMethod.ISAOptions] = "ISAOptions",
                [eServiceStepMethod.ISASetServiceDate] = "ISACompleteService",
                [eServiceStepMethod.ISAUpdateInstall] = "ISACompleteService",
                [eServiceStepMethod.Close] = "Close"
            }
        };

        /// <summary>
        /// Display names that parallel ServiceStepUiMap; GetServiceStepsUI uses them. Steps grouped
        /// under one key also share one name.
        /// </summary>
        private static readonly Dictionary<eServiceType, Dictionary<eServiceStepMethod, string>> ServiceStepUiMapDescription = new()
        {
            [eServiceType.VMS_Deinstall] = new Dictionary<eServiceStepMethod, string>
            {
                [eServiceStepMethod.Open] = "Verify Connected Device",
                [eServiceStepMethod.ISAConnect] = "Verify Connected Device",
                [eServiceStepMethod.ISAOptions] = "Remove Configuration",
                [eServiceStepMethod.ISAClientInfo] = "Remove Client",
                [eServiceStepMethod.ISASetServiceDate] = "Remove Client",
                [eServiceStepMethod.ISAUpdateInstall] = "Remove Client",
                [eServiceStepMethod.Close] = "Close Communication"
            },

            [eServiceType.VMS_Install] = new Dictionary<eServiceStepMethod, string>
            {
                [eServiceStepMethod.Open] = "Verify Connected Device",
                [eServiceStepMethod.ISAConnect] = "Verify Connected Device",
                [eServiceStepMethod.ISAEmptyDevice] = "Device Health Check",
                [eServiceStepMethod.ISAHealth] = "Device Health Check",
                [eServiceStepMethod.ISAFirmware] = "Adding Client",
                [eServiceStepMethod.ISAClientInfo] = "Adding Client",

                [eServiceStepMethod.ISABrakeCal] = "Brake Calibration",
                [eServiceStepMethod.ISAAccelCal] = "Accel Calibration",
                [eServiceStepMethod.ISAVerifyCal] = "Verify Calibration",

                [eServiceStepMethod.ISAOptions] = "Option Configuration",
                [eServiceStepMethod.ISASetServiceDate] = "Update Records",
                [eServiceStepMethod.ISAUpdateInstall] = "Update Records",
                [eServiceStepMethod.Close] = "Close Communication"
            },

            [eServiceType.VMS_Monitor] = new Dictionary<eServiceStepMethod, string>
            {
                [eServiceStepMethod.Open] = "Verify Connected Device",
                [eServiceStepMethod.ISAConnect] = "Verify Connected Device",
                [eServiceStepMethod.ISAFirmware] = "Firmware Check",
                [eServiceStepMethod.ISAHealth] = "Device Health Check",
                [eServiceStepMethod.ISAOptions] = "Option Configuration",
                [eServiceStepMethod.ISASetServiceDate] = "Update Records",
                [eServiceStepMethod.ISAUpdateInstall] = "Update Records",
                [eServiceStepMethod.Close] = "Close Communication"
            }
        };

        /// <summary>
        /// Looks up the step's UI key for the current service type and falls back to the enum name
        /// when the type or the step is missing. Example: VMS_Test has no map, so ISABrakeCal is
        /// sent as "ISABrakeCal" and Open as "Open", whereas an install sends Open as "ISAConnect".
        /// </summary>
        private string ResolveUiStep(eServiceStepMethod method)
        {
            if (ServiceStepUiMap.TryGetValue(ServiceType, out var map) && map.TryGetValue(method, out var key))
            {
                return key;
            }

            return method.ToString(); // fallback
        }


        /// <summary>
        /// The same lookup against the description map; with no entry, the enum name becomes the
        /// displayed step name.
        /// </summary>
        private string ResolveUiStepDescription(eServiceStepMethod method)
        {
            if (ServiceStepUiMapDescription.TryGetValue(ServiceType, out var map) && map.TryGetValue(method, out var key))
            {
                return key;
            }

            return method.ToString(); // fallback
        }

        /// <summary>
        /// Wraps a completion value, a percentage string such as "50", and an optional error into
        /// an SSE notification under the step's UI key. configure lets a caller fill extra
        /// StepInfoModel fields before sending. The result is whatever SendStepProgress returns,
        /// including its own "Not connected." failure response.
        /// </summary>
        private async Task<cServerResponse.ServerResponse> SendUiProgress(eServiceStepMethod method, string completion, Action<StepInfoModel>? configure = null, ErrorInfoModel? error = null)
        {
            var stepInfo = new StepInfoModel
            {
                Completion = completion

            };

            configure?.Invoke(stepInfo);

            var sse = new cSSENotificationModelDR
            {
                CurrentStep = ResolveUiStep(method),
                StepInfo = stepInfo,
                ErrorInfo = error
            };

            // Logged without the LLF flag, so these UI messages appear only in service details.
            UpdateServiceDetails("SSE Sent - " + sse.ToString(), false);
            return await SendStepProgress(sse);
        }




        /// <summary>
        /// Runs the steps one at a time. After each step returns, the result it recorded decides
        /// what happens next. Two 2-second pauses separate normal steps, so consecutive steps start
        /// at least 4 seconds apart. The finally block always clears the running flag and raises
        /// ServiceEnded. If ct is cancelled, Task.Delay throws: a throw inside a step's try marks
        /// that step Fail, and the next delay outside the try ends the run.
        /// </summary>
        public async Task RunServiceStepsAsync(List<ServiceStep> steps, CancellationToken ct = default)
        {
            try
            {
                // Tasks of steps started without awaiting. It stays empty with the steps
                // MapServiceSteps registers.
                List<Task> asyncSteps = new List<Task>();
                int i = 0;

                // i is an index rather than a foreach variable so that a resume can move it
                // backwards. The loop ends when i passes the last step or a stop is requested.
                while (i < steps.Count)
                {
                    // Checked before each step, so a cancel that arrives between steps resets the
                    // device and ends the run without starting another step.
                    if (_cancelService)
                    {
                        UpdateServiceDetails("User canceled service.");
                        await CancelServiceStepCleanupAsync();
                        break;
                    }
                    
                    // Drops any resume request left over from an earlier step; only requests made
                    // during this step's retry wait are honoured.
                    _resumeServiceStep = "";
                    var step = steps[i];
                    bool bStopService = false;
                    bool bResumeService = false;
                    try
                    {
                        if (stepMethods.TryGetValue(step.stepName, out var stepInfo))
                        {

                            // A flagged step starts without being awaited. Its continuation marks
                            // a faulted step Fail and logs the outcome, and its task is awaited
                            // with the others after the loop.
                            if (stepInfo.Item2)
                            {
                                // Fire and forget
                                var task = stepInfo.Item1.Invoke();
                                // Attach continuation for logging on fault
                                task = task.ContinueWith(t =>
                                {
                                    // The continuation always runs, because it is given
                                    // CancellationToken.None and no continuation condition. The
                                    // lambda itself never throws, so the collected task does not
                                    // fault, and errors show up through step.result and the log
                                    // rather than through WhenAll.
                                    if (t.IsFaulted)
                                    {
                                        step.result = eServiceStepResult.Fail;
                                        UpdateServiceDetails($"Async step {step.stepName} failed: {t.Exception?.GetBaseException().Message}", true, LogLevel.Warning);
                                    }
                                    else
                                    {
                                        UpdateServiceDetails($"Async step {step.stepName} finished with result: {step.result}", true);
                                    }
                                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

                                asyncSteps.Add(task); // Store for later await
                            }
                            else
                            {
                                // Await synchronously
                                while (true)
                                {
                                    // The while(true) loop exists for retries: continue reruns the
                                    // same step, and every other outcome reaches the break at the
                                    // end.
                                    await stepInfo.Item1.Invoke();

                                    //will return with a bypass if user Cancelled from ClientLite
                                    if (_cancelService)
                                    {
                                        await CancelServiceStep(step.stepName);
                                        await CancelServiceStepCleanupAsync();
                                        bStopService = true;
                                        break;
                                    }
                                    UpdateServiceDetails($"Step {step.stepName} finished with result: {step.result}", true);


                                    // With failures skipped, the step's result is never examined,
                                    // and the pauses below still apply.
                                    if (m_SkipStepFailures)
                                    {
                                        break;
                                    }
                                    // Waits up to 60 seconds, checking every 100 ms, for a retry,
                                    // resume or cancel request. If this step's counter is already
                                    // 0, the wait is skipped and the run stops at once. With
                                    // ISABrakeCal's 3 retries, three reruns are allowed, and the
                                    // fourth FailWithRetry in a row stops the service.
                                    if (step.result == eServiceStepResult.FailWithRetry)
                                    {
                                        int iMaxWait = 60;
                                        Stopwatch oStopWatch = new Stopwatch();
                                        oStopWatch.Start();

                                        // System.Timers.Timer raises Elapsed on a thread-pool
                                        // thread every 5 seconds, so SendTestConnection runs
                                        // alongside the wait loop. The timer is stopped as soon as
                                        // the wait ends.
                                        var oTimer = new System.Timers.Timer(5000);
                                        oTimer.Elapsed += (object? s, ElapsedEventArgs e) =>
                                        {
                                            HubConnectionManager.SendTestConnection(Connection);
                                        };
                                        oTimer.AutoReset = true;
                                        oTimer.Enabled = true;

                                        UpdateServiceDetails("Step failed, awaiting " + iMaxWait + "seconds for retry/cancel request");
                                        // Besides the three requests and the 60-second limit, the
                                        // wait also ends when this step's counter is not above
                                        // zero, which is the case when it started at 0, as for
                                        // ISAConnect and ISAFirmware, or was used up by earlier
                                        // retries.
                                        while (_retryStep == false && _cancelService == false && _resumeServiceStep == "" && oStopWatch.Elapsed.TotalSeconds < iMaxWait && _stepRetryCounters[step.stepName] > 0)
                                        {
                                            await Task.Delay(100, ct);
                                        }
                                        oStopWatch.Stop();
                                        oTimer.Stop();

                                        // Checked before looking at which request ended the wait,
                                        // so a step with no retries left stops even if a resume
                                        // was requested.
                                        if (_stepRetryCounters[step.stepName] < 1)
                                        {
                                            UpdateServiceDetails("Cannot retry, stopping service.");
                                            await SendUiProgress(step.stepName,"0", null, new ErrorInfoModel()
                                            {
                                                Error = step.stepName.ToString() + " step out of retries.",
                                                ErrorMessage = "Out of retries, stopping service.",
                                                Status = "Abort",
                                                ResumeStep = "ServiceTimeOut"
                                            });
                                            bStopService = true;
                                            break;
                                        }
                                        // A retry clears the flag, uses up one retry and reruns
                                        // the same step with no pause in between.
                                        if (_retryStep)
                                        {
                                            UpdateServiceDetails($"Retrying step {step.stepName}.", true);
                                            _retryStep = false;
                                            _stepRetryCounters[step.stepName]--;
                                            continue;
                                        }
                                        else if (_resumeServiceStep != "")
                                        {
                                            //move to step in question
                                            //reset results of step in question and steps following
                                            //check mapping of upper steps - if ui step == resumeServiceStep, retry service lower also
                                            if (_resumeServiceStep == ServiceStepUiMap[ServiceType][step.stepName])
                                            {
                                                UpdateServiceDetails("Retrying step " + _resumeServiceStep + ".", true);
                                                _stepRetryCounters[step.stepName]--;
                                            }


                                            // The resume key is matched against step enum names,
                                            // not UI keys, so it works only when the key equals
                                            // the name of a step in this run. Example in an
                                            // install: "ISABrakeCal" is at index 6, i becomes 5,
                                            // and the i++ at the bottom of the loop makes 6 the
                                            // next step. A key such as "ISACompleteService" names
                                            // no step, gives -1 and stops the service.
                                            int iStepIndex = steps.FindIndex(s => s.stepName.ToString() == _resumeServiceStep);
                                            if (iStepIndex >= 0)
                                            {
                                                // Collects every step whose UI key equals the resume
                                                // key, so that their results and progress can be
                                                // reset to InProcess and 0 before they run again.
                                                var eServiceSteps = ServiceStepUiMap[ServiceType].Where(x => x.Value == _resumeServiceStep).Select(x => x.Key).ToList();
                                                UpdateServiceDetails("Resuming service at " + _resumeServiceStep + ".", false);
                                                i = iStepIndex - 1;

                                                //if custom clean up is needed for a step when botched and resuming, need to do it.
                                                if (_resumeServiceStep == eServiceStepMethod.ISABrakeCal.ToString())
                                                {
                                                    eServiceSteps.Add(eServiceStepMethod.ISABrakeCal);
                                                    eServiceSteps.Add(eServiceStepMethod.ISAAccelCal);
                                                    eServiceSteps.Add(eServiceStepMethod.ISAVerifyCal);
                                                }
                                                else eServiceSteps = ServiceStepUiMap[ServiceType].Where(x => x.Value == _resumeServiceStep).Select(x => x.Key).ToList();

                                                foreach (var eStep in eServiceSteps)
                                                {
                                                    ServiceStepTracker.SetResult(eStep, eServiceStepResult.InProcess);
                                                    ServiceStepTracker.SetProgress(eStep, 0);
                                                }

                                                // Sends completion "0" under the UI key of the step
                                                // that failed, not of the resume target.
                                                await SendUiProgress(step.stepName, "0", null, null);

                                                // Setting bResumeService skips both pauses, so the
                                                // resume target starts right away.
                                                bResumeService = true;
                                            }
                                            else
                                            {
                                                UpdateServiceDetails("Resume Step does not exist. Stopping service.");

                                                bStopService = true;
                                            }
                                        }
                                        else if (oStopWatch.Elapsed.TotalSeconds >= iMaxWait)
                                        {
                                            // Reached when 60 seconds passed with no request. If a
                                            // cancel ended the wait instead, none of these
                                            // branches match, the loop falls through to the break,
                                            // and the cancel check at the top of the next
                                            // iteration does the cleanup.
                                            UpdateServiceDetails("Timer elapsed, stopping service.");
                                            await SendUiProgress(step.stepName, "0", null, new ErrorInfoModel()
                                            {
                                                Error = "Timer to retry step timed out.",
                                                ErrorMessage = "Retry timer elapsed, stopping service.",
                                                Status = "Abort",
                                                ResumeStep = "ServiceTimeOut"
                                            });
                                            bStopService = true;
                                        }
                                    }
                                    else if (step.result == eServiceStepResult.FailWithContinue)
                                    {
                                        // FailWithContinue keeps the run going; the step has
                                        // already sent the UI its own failure message.
                                        UpdateServiceDetails($"{step.stepName} step failed. Continuing service.");
                                    }
                                    else if (step.result == eServiceStepResult.Fail)
                                    {
                                        // Fail stops at once and leaves the device as the step
                                        // left it, unlike a cancel.
                                        UpdateServiceDetails($"{step.stepName} step failed. Stopping service.");
                                        bStopService = true;
                                    }
                                    else if (step.result == eServiceStepResult.CancelService)
                                    {
                                        // A step that reported CancelService itself, through
                                        // CancelServiceStep, gets the device reset and an abort
                                        // message here.
                                        UpdateServiceDetails($"{step.stepName} step cancelled. Stopping service.");
                                        await CancelServiceStepCleanupAsync();
                                        await SendUiProgress(step.stepName, "0", null, new ErrorInfoModel()
                                        {
                                            Error = step.stepName.ToString() + " step cancelled.",
                                            ErrorMessage = "Cancel requested, stopping service.",
                                            Status = "Abort",
                                            ResumeStep = "ServiceTimeOut"
                                        });
                                        bStopService = true;
                                    }
                                    break;
                                }

                                // The first of the two 2-second pauses after a step that neither
                                // stopped nor resumed; the second comes after the try block.
                                if (!bStopService && !bResumeService)
                                {
                                    await Task.Delay(2000, ct);
                                }
                            }
                        }
                        else
                        {
                            // An unmapped step is marked Fail but does not set bStopService, so
                            // the loop carries on to the next step.
                            UpdateServiceDetails($"No method found for step: {step.stepName}", true);
                            step.result = eServiceStepResult.Fail;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions a step lets escape, including OperationCanceledException from
                        // the delays inside this try, are logged and mark the step Fail.
                        // bStopService stays false, so the loop goes on.
                        UpdateServiceDetails($"Error executing service step {step.stepName}: {ex.Message}", true, LogLevel.Warning);
                        step.result = eServiceStepResult.Fail;
                    }
                    // A stop skips the second pause and leaves the loop.
                    if (bStopService)
                    {
                        break;
                    }
                    // After a resume the pause is skipped and the next iteration starts at the
                    // resume target.
                    if (!bResumeService)
                    {
                        await Task.Delay(2000, ct);
                    }
                    i++;
                }

                // Awaits any steps started without awaiting. WhenAll over an empty list completes
                // at once. On a fault, the catch logs every inner exception rather than only the
                // first one await rethrows.
                var all = Task.WhenAll(asyncSteps);
                try
                {
                    await all;
                }
                catch
                {
                    foreach (var ex in all.Exception.Flatten().InnerExceptions)
                    {
                        UpdateServiceDetails("Async step error: " + ex.Message, true, LogLevel.Warning);
                    }
                }

                // Reached only when no exception escaped. An exception leaving the loop skips this
                // status line but still runs the finally block.
                UpdateServiceStatus("No Service Running");
            }
            finally
            {
                _isServiceRunning = false;

                // Clears the stored task only if it has already finished; otherwise the field is
                // left for CancelServiceAsync to await.
                if (_serviceRunTask != null && _serviceRunTask.IsCompleted)
                {
                    _serviceRunTask = null;
                }

                ServiceEnded?.Invoke();
            }
        }


        /// <summary>
        /// Initial retry allowance per step, read once when the constructor fills
        /// _stepRetryCounters. Steps not listed, such as ISAHealth, ISAEmptyDevice,
        /// ISASetServiceDate and ISAUpdateInstall, get 1. A value of 0, as for ISAConnect and
        /// ISAFirmware, means a FailWithRetry result stops the service without waiting. The
        /// calibration steps get 3, and Open gets 2.
        /// </summary>
        private int GetStepInitialRetries(eServiceStepMethod stepMethod)
        {
            //Defines retries for each step.
            int iRetries = 1;
            switch(stepMethod)
            {
                case eServiceStepMethod.Open:
                    iRetries = 2;
                    break;
                case eServiceStepMethod.ISAConnect:
                    iRetries = 0;
                    break;
                case eServiceStepMethod.EmptyDeviceCheck:
                    iRetries = 1;
                    break;
                case eServiceStepMethod.ISAFirmware:
                    iRetries = 0;
                    break;
                case eServiceStepMethod.ISAClientInfo:
                    iRetries = 1;
                    break;
                case eServiceStepMethod.ISABrakeCal:
                    iRetries = 3;
                    break;
                case eServiceStepMethod.ISAAccelCal:
                    iRetries = 3;
                    break;
                case eServiceStepMethod.ISAVerifyCal:
                    iRetries = 3;
                    break;
                case eServiceStepMethod.ISAOptions:
                    iRetries = 1;
                    break;
                case eServiceStepMethod.SetServiceDate:
                    iRetries = 1;
                    break;
                case eServiceStepMethod.UpdateInstallInfo:
                    iRetries = 1;
                    break;
                default:
                    break;
            }

            return iRetries;
        }



        /// <summary>
        /// Disconnects if connected, then checks isConnected again to record Success or Fail for
        /// the DisconnectFromDevice step. It runs synchronously. An exception is recorded as Fail
        /// and returned as a faulted task instead of being thrown.
        /// </summary>
        public Task DisconnectDevice()
        {
            try
            {
                UpdateDeviceStatus("Disconnecting...");
                if (ConnectedDevice.isConnected)
                {
                    UpdateServiceDetails("Disconnecting...", true);
                    ConnectedDevice.Disconnect();
                }
                else
                {
                    UpdateServiceDetails("Device was already disconnected during disconnect attempt.", false);
                }

                // Checked again after Disconnect, so the recorded result reflects the device's
                // state rather than the fact that the call was made.
                if (!ConnectedDevice.isConnected)
                {
                    UpdateServiceDetails("Device successfully disconnected.", false);
                    ServiceStepTracker.SetResult(eServiceStepMethod.DisconnectFromDevice, eServiceStepResult.Success);
                    UpdateDeviceStatus("Disconnected");
                }
                else
                {
                    UpdateServiceDetails("Failed to disconnect.", false);
                    ServiceStepTracker.SetResult(eServiceStepMethod.DisconnectFromDevice, eServiceStepResult.Fail);
                }
                ServiceStepTracker.SetProgress(eServiceStepMethod.DisconnectFromDevice, 100);

                return Task.CompletedTask;

            }
            catch (Exception ex)
            {
                ServiceStepTracker.SetResult(eServiceStepMethod.DisconnectFromDevice, eServiceStepResult.Fail);
                ServiceStepTracker.SetProgress(eServiceStepMethod.DisconnectFromDevice, 100);

                UpdateServiceDetails("Exception during disconnect: " + ex.Message, true);
                return Task.FromException(ex);
            }
        }

        /// <summary>
        /// Pings the device with HelloDevice and records the outcome. An exception comes back as a
        /// faulted task, which the runner's await rethrows into its catch.
        /// </summary>
        public Task SayHello()
        {
            try
            {
                bool res = ConnectedDevice.HelloDevice();
                if (res)
                {
                    UpdateServiceDetails("Device responded to Hello", true);
                    ConnectedDevice.WriteLLF("Say Hello", true);

                    ServiceStepTracker.SetResult(eServiceStepMethod.SayHello, eServiceStepResult.Success);
                }
                else
                {
                    UpdateServiceDetails("Device failed to respond to Hello", true);
                    ServiceStepTracker.SetResult(eServiceStepMethod.SayHello, eServiceStepResult.Fail);
                }
                ServiceStepTracker.SetProgress(eServiceStepMethod.SayHello, 100);

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        /// <summary>
        /// Asks the server for the client's options and marks the step Success once the request is
        /// handed to SendAsync. The options arrive later through HandleClientAction and end up in
        /// DeviceOptions for ISAOptions. With the hub disconnected, the step records FailWithRetry,
        /// which Open's counter of 2 allows twice.
        /// </summary>
        public Task Open()
        {
            if (Connection.State == HubConnectionState.Connected)
            {
                // The SendAsync task is not awaited; the options come from the later reply, not
                // from this call.
                Connection.SendAsync("HandleActionAsync", new RequestPayload
                {
                    ActionType = ActionType.GetServiceOptions,
                    Data = new
                    {
                        ClientID = this.CurrentInstallRecord.ClientID,
                        JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                    }
                });
                // A second serialization of the same payload, used only for the log line.
                string debugJson = JsonConvert.SerializeObject(new RequestPayload
                {
                    ActionType = ActionType.GetServiceOptions,
                    Data = new
                    {
                        ClientID = this.CurrentInstallRecord.ClientID,
                        JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                    }
                });
                UpdateServiceDetails("Open sent request for options - payload sent - " + debugJson, true);
                ServiceStepTracker.SetResult(eServiceStepMethod.Open, eServiceStepResult.Success);
                ServiceStepTracker.SetProgress(eServiceStepMethod.Open, 100);


                // The progress send is started without being awaited, so the step returns while it
                // is still in flight.
                SendUiProgress(eServiceStepMethod.Open, "100");
            }
            else
            {
                ServiceStepTracker.SetResult(eServiceStepMethod.Open, eServiceStepResult.FailWithRetry);
                ServiceStepTracker.SetProgress(eServiceStepMethod.Open, 0);

                SendUiProgress(eServiceStepMethod.Open, "0");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disconnects the device, clears the logger's client id and marks Close as Success
        /// whatever DisconnectDevice reported. The disconnect's own outcome is recorded on the
        /// DisconnectFromDevice step.
        /// </summary>
        public Task Close()
        {
            // DisconnectDevice finishes synchronously, and the task it returns, which carries any
            // failure, is not inspected here.
            DisconnectDevice();
            Logger.SetClientId(null);
            ServiceStepTracker.SetResult(eServiceStepMethod.Close, eServiceStepResult.Success);
            ServiceStepTracker.SetProgress(eServiceStepMethod.Close, 100);


            SendUiProgress(eServiceStepMethod.Close, "100");
            return Task.CompletedTask;

        }

        //eServiceStepMethod.ISAConnect
        public async Task ISAConnect()
        {

            // Checks with the server, then locally, that the service may go ahead. A dropped
            // non-test device is reconnected first. PreServiceChecks is sent for the VMS serial
            // and, when an ISAM serial is known, once more for the ISAM; any server failure fails
            // the step. Only when every server check passes does CL_PreServiceChecks run, which
            // for install and test also snapshots and resets the device. If the device is still
            // disconnected, nothing is recorded and the runner reads whatever result the step
            // already held.
            if ( ConnectedDevice != null && !ConnectedDevice.isConnected && !((VMSManaged)ConnectedDevice).isTestService)
            {
                UpdateServiceDetails("ISA Connect - Attempting to reconnect to device...", true);
                this.UpdateDeviceStatus("Connected");
                ConnectedDevice.Connect();

                
                // Reports 50 to the UI once a reconnect has been attempted; the final 0 or 100
                // follows after the checks.
                await SendUiProgress(eServiceStepMethod.ISAConnect, "50");
            }
            
            if (ConnectedDevice != null && ConnectedDevice.isConnected)
            {
                // InvokeAsync waits for the server's reply, unlike the SendAsync calls in Open and
                // ISAOptions, so the result of the check is available on the following lines.
                var response = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", new cServerResponse.RequestPayload
                {
                    ActionType = cServerResponse.ActionType.PreServiceChecks,
                    Data = new
                    {
                        SerialNumber = this.CurrentInstallRecord.SerialNumber,
                        ClientID = CurrentInstallRecord.ClientID,
                        JurisdictionID = CurrentInstallRecord.JurisdictionID,
                        VehicleID = CurrentInstallRecord.VehicleID,
                        UnitTypeID = CurrentInstallRecord.UnitTypeID,
                        ServiceType = (int)this.ServiceType
                    }
                });

                string debugJson = JsonConvert.SerializeObject(new RequestPayload
                {
                    ActionType = ActionType.PreServiceChecks,
                    Data = new
                    {
                        SerialNumber = this.CurrentInstallRecord.SerialNumber,
                        ClientID = CurrentInstallRecord.ClientID,
                        JurisdictionID = CurrentInstallRecord.JurisdictionID,
                        VehicleID = CurrentInstallRecord.VehicleID,
                        UnitTypeID = CurrentInstallRecord.UnitTypeID,
                        ServiceType = (int)this.ServiceType
                    }
                });
                UpdateServiceDetails("ISAConnect - Sent request to PreServiceChecks", true);
                UpdateServiceDetails("Connections PreServiceChecks payload: " + debugJson, true);
                UpdateServiceDetails("Connections PreServiceChecks response: " + response.Message, true);
                UpdateServiceDetails("Connections PreServiceChecks response: " + response.Data.ToString(), true);

                // The reply's Data is turned back into JSON text and parsed as
                // PreServiceChecksResponseDR to reach its Errors list and message.
                var preServiceResponse = JsonConvert.DeserializeObject<PreServiceChecksResponseDR>(response.Data.ToString());

                cServerResponse.ServerResponse response2 = null;
                PreServiceChecksResponseDR? preServiceResponse2 = null;
                // "Not Connected" as a serial is treated like null, meaning no ISAM, and any other
                // value gets its own check. The ISAM request sends a fixed UnitTypeID of 74
                // instead of the install record's value.
                if (ISAMSerial != null && ISAMSerial != "Not Connected")
                {   
                    response2 = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", new cServerResponse.RequestPayload
                    {
                        ActionType = cServerResponse.ActionType.PreServiceChecks,
                        Data = new
                        {
                            SerialNumber = this.ISAMSerial,
                            ClientID = CurrentInstallRecord.ClientID,
                            JurisdictionID = CurrentInstallRecord.JurisdictionID,
                            VehicleID = CurrentInstallRecord.VehicleID,
                            UnitTypeID = 74,
                            ServiceType = (int)this.ServiceType
                        }
                    });

                    string debugJson2 = JsonConvert.SerializeObject(new RequestPayload
                    {
                        ActionType = ActionType.PreServiceChecks,
                        Data = new
                        {
                            SerialNumber = this.ISAMSerial,
                            ClientID = CurrentInstallRecord.ClientID,
                            JurisdictionID = CurrentInstallRecord.JurisdictionID,
                            VehicleID = CurrentInstallRecord.VehicleID,
                            UnitTypeID = 74,
                            ServiceType = (int)this.ServiceType
                        }
                    });
                    UpdateServiceDetails("ISAConnect - Sent request to PreServiceChecks", true);
                    UpdateServiceDetails("Connections PreServiceChecks payload: " + debugJson2, true);
                    UpdateServiceDetails("Connections PreServiceChecks response: " + response2.Message, true);
                    UpdateServiceDetails("Connections PreServiceChecks response: " + response2.Data.ToString(), true);


                    preServiceResponse2 = JsonConvert.DeserializeObject<PreServiceChecksResponseDR>(response2.Data.ToString());

                }

                var serverChecksFailures = new List<string>();
                // The failure text prefers the parsed Errors joined with " | ", then the parsed
                // Message, then the raw reply message. Example: Errors ["A", "B"] for serial 123
                // gives "VMS device (Serial: 123): A | B".
                if (!response.Success)
                {
                    var oFailure = "VMS device (Serial: " + this.CurrentInstallRecord.SerialNumber + "): " +
                        (preServiceResponse?.Errors?.Any() == true
                            ? string.Join(" | ", preServiceResponse.Errors)
                            : preServiceResponse?.Message ?? response.Message);

                    serverChecksFailures.Add(oFailure);
                }
                if (response2 != null && !response2.Success)
                {
                    var oFailure = "ISAM device (Serial: " + this.ISAMSerial + "): " +
                        (preServiceResponse2?.Errors?.Any() == true
                            ? string.Join(" | ", preServiceResponse2.Errors)
                            : preServiceResponse2?.Message ?? response2.Message);

                   serverChecksFailures.Add(oFailure);
                }

                // Failures for both devices are joined with "; " into one abort message, so the UI
                // sees every failing serial at once.
                if (serverChecksFailures.Count > 0) { 
                    string issues = "Connections PreServiceChecks failed for: " + string.Join("; ", serverChecksFailures);
                    UpdateServiceDetails(issues, true, LogLevel.Warning);
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAConnect, eServiceStepResult.Fail);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAConnect, 0);
                    await SendUiProgress(eServiceStepMethod.ISAConnect, "0", null, new ErrorInfoModel()
                    {
                        Error = "Connections PreServiceCheckFail",
                        ErrorMessage = issues,
                        Status = "Abort",
                        ResumeStep = "ServiceTimeOut"
                    });
                }
                else
                {
                    UpdateServiceDetails("Connections PreServiceChecks - passed");

                    // Runs only after the server accepted every device, so the device is not reset
                    // to defaults for a service the server rejected.
                    List<string> ClientLiteCheckFailures = CL_PreServiceChecks(this.ServiceType);
                    if (ClientLiteCheckFailures.Count > 0)
                    {
                        string issues = "ClientLite PreServiceChecks failed: " + string.Join("; ", ClientLiteCheckFailures);
                        UpdateServiceDetails(issues, true, LogLevel.Warning);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAConnect, eServiceStepResult.Fail);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAConnect, 0);
                        await SendUiProgress(eServiceStepMethod.ISAConnect, "0", null, new ErrorInfoModel()
                        {
                            Error = "ClientLite PreServiceCheckFail",
                            ErrorMessage = issues,
                            Status = "Abort",
                            ResumeStep = "ServiceTimeOut"
                        });
                    }
                    else
                    {
                        if(ConnectedDevice == null)
                        {
                            UpdateServiceDetails("Device became null.", true, LogLevel.Warning);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAConnect, eServiceStepResult.Fail);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAConnect, 0);
                            await SendUiProgress(eServiceStepMethod.ISAConnect, "0", null, new ErrorInfoModel()
                            {
                                Error = "LostConnection",
                                ErrorMessage = "Device became null during service. ",
                                Status = "Abort",
                                ResumeStep = "ServiceTimeOut"
                            });
                        }
                        else
                        {
                            // Success here means the server checks passed, the local checks passed
                            // and, for install and test, the device has been reset to defaults.
                            UpdateServiceDetails("ISA Connect - Device is connected");
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAConnect, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAConnect, 100);
                            await SendUiProgress(eServiceStepMethod.ISAConnect, "100");
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Passes whenever the device is connected or reconnects; no health data is read. A device
        /// that stays disconnected fails the step with an abort message.
        /// </summary>
        public async Task ISAHealth()
        {
            // Test-service devices are never reconnected, here or in the other steps that use the
            // same guard.
            if (!ConnectedDevice.isConnected &&  !((VMSManaged)ConnectedDevice).isTestService)ConnectedDevice.Connect();
            if(ConnectedDevice.isConnected)
            {
                UpdateServiceDetails("TO DO Device Health Check for VMS - Currently unimplemented", false);

                ServiceStepTracker.SetResult(eServiceStepMethod.ISAHealth, eServiceStepResult.Success);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAHealth, 100);

                await SendUiProgress(eServiceStepMethod.ISAHealth, "100");
            }
            else
            {
                UpdateServiceDetails("Device lost connection during device health check", true, LogLevel.Warning);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAHealth, eServiceStepResult.Fail);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAHealth, 0);
                await SendUiProgress(eServiceStepMethod.ISAHealth, "0", null, new ErrorInfoModel()
                {
                    Error = "LostConnection",
                    ErrorMessage = "Device lost connection during device health check.",
                    Status = "Abort",
                    ResumeStep = "ServiceTimeOut"
                });
                return;
            }
        }

        //eServiceStepMethod.ISAFirmware

        public async Task ISAFirmware()
        {
            // Reports the firmware on the VMS, and on the ISAM when one is connected, to the
            // server through UpdateFirmwareForUnit. A database update the server refuses does not
            // stop the service. _cancelService is checked before taking _deviceLock and again
            // after reconnecting, and the finally block releases the lock on every return path.
            if (_cancelService)
            {
                await CancelServiceStep(eServiceStepMethod.ISAFirmware);
                return;
            }
            await _deviceLock.WaitAsync();
            try
            {
                try
                {
                    if (!ConnectedDevice.isConnected && !((VMSManaged)ConnectedDevice).isTestService) ConnectedDevice.Connect();

                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAFirmware);
                        return;
                    }

                    // The pattern match also binds vms. A device that is missing, disconnected or
                    // not a VMS takes the lost-connection branch.
                    if (ConnectedDevice != null && ConnectedDevice.isConnected && ConnectedDevice is VMSManaged vms)
                    {
                        UpdateServiceDetails("ISA Firmware - Verifying firmware version for VMSM...");

                        string sFirmware = vms.firmwareRevisionString;
                        int iFirmware = vms.firmwareVersion;

                        UpdateServiceDetails("Found firmware on connected VMSM: " + sFirmware + " - " + iFirmware.ToString(), true);

                        // WebUserID falls back to 1 when the user has no id.
                        ServerResponse response = await Connection.InvokeAsync<ServerResponse>("HandleActionAsync", new RequestPayload
                            {
                                ActionType = ActionType.UpdateFirmwareForUnit,
                                Data = new
                                {
                                    SerialNumberVMSM = ((VMSManaged)ConnectedDevice).serialNumber,
                                    JurisdictionID = this.CurrentInstallRecord.JurisdictionID,
                                    UnitTypeID = this.CurrentInstallRecord.UnitTypeID,
                                    NewFirmwareRevision = sFirmware.ToString(),
                                    WebUserID = this.CurrentWebUser.User.PlusWebUserId ?? 1
                                }
                            }
                        );

                        string debugJson = JsonConvert.SerializeObject(new RequestPayload
                        {
                            ActionType = ActionType.UpdateFirmwareForUnit,
                            Data = new
                            {
                                SerialNumberVMSM = ((VMSManaged)ConnectedDevice).serialNumber,
                                JurisdictionID = this.CurrentInstallRecord.JurisdictionID,
                                UnitTypeID = this.CurrentInstallRecord.UnitTypeID,
                                NewFirmwareRevision = sFirmware.ToString(),
                                WebUserID = this.CurrentWebUser.User.PlusWebUserId
                            }
                        });
                        UpdateServiceDetails("UpdateFirmwareForUnit - payload sent - " + debugJson, true);
                        UpdateServiceDetails("Server response - " + response.Message, true);

                        // A refused update is recorded as FailWithContinue with ResumeStep
                        // "ISAFirmware"; the step continues to the ISAM part either way.
                        if (response.Success)
                        {
                            UpdateServiceDetails("Database successfully updated with current VMSM firmware version.");
                        }
                        else
                        {
                            UpdateServiceDetails("Failed to update database with current firmware version. Continuing service...");

                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAFirmware, eServiceStepResult.FailWithContinue);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAFirmware, 100);
                            await SendUiProgress(eServiceStepMethod.ISAFirmware, "0", null, new ErrorInfoModel()
                            {
                                Error = "FailedDBUpdate",
                                ErrorMessage = "Failed to update database with current firmware version. Continuing service...",
                                Status = "Failed",
                                ResumeStep = "ISAFirmware"
                            });
                        }

                        // ISAM firmware goes through the same server action, with the ISAM serial
                        // in the SerialNumberVMSM field and UnitTypeID 74.
                        if(vms.ISAMConnected)
                        {
                            UpdateServiceDetails("ISA Firmware - Verifying firmware version...");

                            string sFirmwareISAM = vms.firmwareRevisionStringISAM;
                            int iFirmwareISAM = vms.firmwareVersionISAM;

                            UpdateServiceDetails("Found firmware on connected ISAM: " + sFirmwareISAM + " - " + iFirmwareISAM.ToString(), true);

                            response = await Connection.InvokeAsync<ServerResponse>("HandleActionAsync", new RequestPayload
                                {
                                    ActionType = ActionType.UpdateFirmwareForUnit,
                                    Data = new
                                    {
                                        SerialNumberVMSM = vms.serialNumberISAM,
                                        JurisdictionID = this.CurrentInstallRecord.JurisdictionID,
                                        UnitTypeID = 74,
                                        NewFirmwareRevision = sFirmwareISAM.ToString(),
                                        WebUserID = this.CurrentWebUser.User.PlusWebUserId ?? 1
                                    }
                                }
                            );

                            debugJson = JsonConvert.SerializeObject(new RequestPayload
                            {
                                ActionType = ActionType.UpdateFirmwareForUnit,
                                Data = new
                                {
                                    SerialNumberVMSM = vms.serialNumberISAM,
                                    JurisdictionID = this.CurrentInstallRecord.JurisdictionID,
                                    UnitTypeID = 74,
                                    NewFirmwareRevision = iFirmwareISAM.ToString(),
                                    WebUserID = this.CurrentWebUser.User.PlusWebUserId
                                }
                            });
                            UpdateServiceDetails("UpdateFirmwareForUnit - ISAM - payload sent - " + debugJson, true);
                            UpdateServiceDetails("Server response - " + response.Message, true);

                            if (response.Success)
                            {
                                UpdateServiceDetails("Database successfully updated with current ISAM firmware version.");
                            }
                            else
                            {
                                UpdateServiceDetails("Failed to update database with current ISAM firmware version. Continuing service...");

                                ServiceStepTracker.SetResult(eServiceStepMethod.ISAFirmware, eServiceStepResult.FailWithContinue);
                                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAFirmware, 100);
                                await SendUiProgress(eServiceStepMethod.ISAFirmware, "0", null, new ErrorInfoModel()
                                {
                                    Error = "FailedDBUpdate",
                                    ErrorMessage = "Failed to update database with current ISAM firmware version. Continuing service...",
                                    Status = "Failed",
                                    ResumeStep = "ISAFirmware"
                                });
                            }
                        }

                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAFirmware, eServiceStepResult.Success);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAFirmware, 100);
                        // In an install, the UI groups ISAFirmware with ISAClientInfo under the
                        // "ISAFirmware" key, so this step reports 50 and ISAClientInfo carries the
                        // stage to 100. Other types show firmware as a stage of its own and get
                        // 100.
                        if (this.ServiceType == eServiceType.VMS_Install)
                        {
                            await SendUiProgress(eServiceStepMethod.ISAFirmware, "50");
                        }
                        else
                        {
                            await SendUiProgress(eServiceStepMethod.ISAFirmware, "100");
                        }
                        return;
                    }
                    else
                    {
                        // A lost connection aborts the service; it is recorded as Fail, which the
                        // runner does not retry.
                        UpdateServiceDetails("Device lost connection during firmware check", true, LogLevel.Warning);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAFirmware, eServiceStepResult.Fail);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAFirmware, 100);
                        await SendUiProgress(eServiceStepMethod.ISAFirmware, "0", null, new ErrorInfoModel()
                        {
                            Error = "LostConnection",
                            ErrorMessage = "Device lost connection during device firmware check.",
                            Status = "Abort",
                            ResumeStep = "ServiceTimeOut"
                        });
                        return;
                    }

                }
                catch (Exception ex)
                {
                    // An exception fails the step and aborts the service, unlike a refused
                    // database update.
                    UpdateServiceDetails("Exception checking firmware on device: " + ex.Message, true, LogLevel.Warning);
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAFirmware, eServiceStepResult.Fail);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAFirmware, 0);
                    await SendUiProgress(eServiceStepMethod.ISAFirmware, "0", null, new ErrorInfoModel()
                    {
                        Error = "Exception",
                        ErrorMessage = "Exception checking firmware on device.",
                        Status = "Abort",
                        ResumeStep = "ServiceTimeOut"
                    });
                    return;
                }
            }
            finally
            {
                _deviceLock.Release(); // Always release the lock
            }
        }

        //eServiceStepMethod.ISABrakeCal
        public async Task<Task> ISABrakeCal()
        {
            // Runs brake-pedal calibration. After an initial popup message it waits for the
            // begin-brake signal or a cancel, then 30 more seconds. It then either simulates
            // progress for a test service or starts the device's brake calibration and polls it.
            // The method is async Task<Task>: the runner awaits the outer task and ignores the
            // inner Task.CompletedTask. A device error code or an exception records FailWithRetry,
            // so the runner can wait for a retry or resume. m_SkipCalibration records Success
            // before any device access.
            if(m_SkipCalibration)
            {
                ServiceStepTracker.SetResult(eServiceStepMethod.ISABrakeCal, eServiceStepResult.Success);
                return Task.CompletedTask;
            }

            if (_cancelService)
            {
                await CancelServiceStep(eServiceStepMethod.ISABrakeCal);
                return Task.CompletedTask;
            }
            // The lock is held through the operator wait and the 30-second pause, so no other
            // device step can run during calibration.
            await _deviceLock.WaitAsync();
            try
            {
                cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                {
                    CurrentStep = "ISABrakeCal",
                    StepInfo = new StepInfoModel
                    {
                        Completion = "0",
                        PedalPosition = "0",
                        EngineRPM = "0",
                        PopupStep = "ISABrakeCal"
                    },
                    ErrorInfo = null
                };

                // Sent without being awaited, so SendStepProgress's own 2-second pause does not
                // hold up the step.
                SendStepProgress(oSSE);
                UpdateServiceDetails("SSE Sent - " + oSSE.ToString(),false);

                var beginTask = WaitForBeginBrakeCalibrationAsync();
                var cancelTask = WaitForCancelAsync();
                // Whichever task finishes first wins. Resetting the brake gate right away means a
                // rerun of this step waits for a new signal instead of passing straight through on
                // the old one.
                var completedTask = await Task.WhenAny(beginTask, cancelTask);
                ResetBeginBrakeCalibrationGate();

                // The flag is tested too, because a cancel signaled before the cancel source
                // existed never completes cancelTask.
                if (completedTask == cancelTask || _cancelService)
                {
                    await CancelServiceStep(eServiceStepMethod.ISABrakeCal);
                    return Task.CompletedTask;
                }

                // A fixed 30-second pause after the begin signal, cut short only by a cancel.
                var delayOrCancel = await Task.WhenAny(Task.Delay(30000), cancelTask);
                if (delayOrCancel == cancelTask || _cancelService)
                {
                    await CancelServiceStep(eServiceStepMethod.ISABrakeCal);
                    return Task.CompletedTask;
                }
                // Test service: six progress messages, 0 to 100 in steps of 20, 2 seconds apart
                // (about 12 seconds), then Success.
                if (((VMSManaged)ConnectedDevice).isTestService)
                {
                    //loop through testing
                    for (int percent = 0; percent <= 100; percent += 20)
                    {
                        if (_cancelService)
                        {
                            await CancelServiceStep(eServiceStepMethod.ISABrakeCal);
                            return Task.CompletedTask;
                        }
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISABrakeCal, percent);
                        oSSE = new cSSENotificationModelDR()
                        {
                            CurrentStep = "ISABrakeCal",
                            StepInfo = new StepInfoModel
                            {
                                Completion = percent.ToString(),
                                PedalPosition = "0",
                                EngineRPM = "0",
                                PopupStep = "ISABrakeCal"
                            },
                            ErrorInfo = null
                        };

                        SendStepProgress(oSSE);
                        await Task.Delay(2000);

                    }
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISABrakeCal, eServiceStepResult.Success);
                    return Task.CompletedTask;
                }
                //Trigger device brake cal
                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.CAL_BRAKE_PEDAL);
                // Device sequence: CAL_BRAKE_PEDAL is requested, then NOT_ACTIVE, each followed by
                // 500 ms, before the first status read.
                await Task.Delay(500);

                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.NOT_ACTIVE);
                await Task.Delay(500);


                L250_DLL.Protocol.VmsCalibrationStatus oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                L250_DLL.Protocol.VmsStatus oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();

                // Polls every 2 seconds until the device reports 100 percent or a nonzero error
                // code. There is no time limit: completion, an error code, a cancel or an
                // exception from the device calls are the only ways out.
                while (oCalStatus.calibrationStepPercent < 100 && oCalStatus.calibrationErrorCode == 0)
                {
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISABrakeCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISABrakeCal, oCalStatus.calibrationStepPercent);
                    // Each poll feeds the device's percentage into the tracker and the popup. An
                    // accelerator position of 0 is shown as "calibrating" rather than as a number.
                    oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISABrakeCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = oCalStatus.calibrationStepPercent.ToString(),
                            PedalPosition = (oStatus.accelPedalPosition == 0) ? "calibrating" : oStatus.accelPedalPosition.ToString(),
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "ISABrakeCal"
                        },
                        ErrorInfo = null
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                }
                // A device error ends the step with FailWithRetry and a UI error whose ResumeStep
                // points back to ISABrakeCal.
                if (oCalStatus.calibrationErrorCode > 0)
                {
                    oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISABrakeCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0",
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "ISABrakeCal"
                        },
                        ErrorInfo = new ErrorInfoModel
                        {
                            Error = "CalibrationError",
                            ErrorMessage = oCalStatus.errorMessage,
                            Status = "Failed",
                            ResumeStep = "ISABrakeCal"
                        }
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                    this.ServiceStepTracker.SetResult(eServiceStepMethod.ISABrakeCal, eServiceStepResult.FailWithRetry);
                    this.ServiceStepTracker.SetProgress(eServiceStepMethod.ISABrakeCal, 0);
                    return Task.CompletedTask;
                }
                ServiceStepTracker.SetResult(eServiceStepMethod.ISABrakeCal, eServiceStepResult.Success);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // An exception records FailWithRetry rather than Fail, so the runner still offers
                // a retry.
                UpdateServiceDetails("Exception during brake cal - " + ex.ToString(), true);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISABrakeCal, eServiceStepResult.FailWithRetry);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISABrakeCal, 0);
                return Task.CompletedTask;
            }
            finally
            {
                _deviceLock.Release(); // Always release the lock
            }

        }
        /// <summary>
        /// Accelerator-pedal calibration, built like the brake step: skip and cancel checks, the
        /// lock, an initial popup, the begin-accelerator gate or a cancel, 30 seconds, then
        /// simulated or real calibration polling. On a real device the popup first shows live pedal
        /// position and RPM read after a 2-second pause. Errors record FailWithRetry with
        /// ResumeStep "ISABrakeCal".
        /// </summary>
        public async Task<Task> ISAAccelCal()
        {
            if(m_SkipCalibration)
            {
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAAccelCal, eServiceStepResult.Success);
                return Task.CompletedTask;
            }
            if (_cancelService)
            {
                await CancelServiceStep(eServiceStepMethod.ISAAccelCal);
                return Task.CompletedTask;
            }
            await _deviceLock.WaitAsync();
            try
            {
                // A test service gets a popup with fixed zero values and never reads the device.
                if (((VMSManaged)ConnectedDevice).isTestService)
                {
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAAccelCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0",
                            PedalPosition = "0",
                            EngineRPM = "0",
                            PopupStep = "ISAAccelCal"
                        },
                        ErrorInfo = null
                    };
                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(),false);
                }
                else
                {
                    // Reads the status, waits 2 seconds and reads again; only the second reading
                    // feeds the popup.
                    L250_DLL.Protocol.VmsCalibrationStatus oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    L250_DLL.Protocol.VmsStatus oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();

                    await Task.Delay(2000);

                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAAccelCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0",
                            PedalPosition = oStatus.accelPedalPosition.ToString(),
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "ISAAccelCal"
                        },
                        ErrorInfo = null
                    };
                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                }
                var beginTask = WaitForBeginAcceleratorCalibrationAsync();
                var cancelTask = WaitForCancelAsync();
                var completedTask = await Task.WhenAny(beginTask, cancelTask);
                // Cleared right after the wait, so a rerun of the accelerator step needs a new
                // begin signal.
                ResetBeginAccelGate();

                if (completedTask == cancelTask || _cancelService)
                {
                    await CancelServiceStep(eServiceStepMethod.ISAAccelCal);
                    return Task.CompletedTask;

                }

                // The same 30-second pause after the signal as the brake step, cut short by a
                // cancel.
                var delayOrCancel = await Task.WhenAny(Task.Delay(30000), cancelTask);
                if (delayOrCancel == cancelTask || _cancelService)
                {
                    await CancelServiceStep(eServiceStepMethod.ISAAccelCal);
                    return Task.CompletedTask;
                }
                // Test service: eleven messages, 0 to 100 in steps of 10, 2 seconds apart, with a
                // fixed pedal value of "100", then Success.
                if (((VMSManaged)ConnectedDevice).isTestService)
                {
                    //loop through testing
                    for (int percent = 0; percent <= 100; percent += 10)
                    {

                        if (_cancelService)
                        {
                            await CancelServiceStep(eServiceStepMethod.ISAAccelCal);
                            return Task.CompletedTask;
                        }
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAAccelCal, percent);
                        cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                        {
                            CurrentStep = "ISAAccelCal",
                            StepInfo = new StepInfoModel
                            {
                                Completion = percent.ToString(),
                                PedalPosition = "100",
                                EngineRPM = "0",
                                PopupStep = "ISAAccelCal"
                            },
                            ErrorInfo = null
                        };

                        SendStepProgress(oSSE);
                        await Task.Delay(2000);

                    }

                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAAccelCal, eServiceStepResult.Success);
                    return Task.CompletedTask;
                }

                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.CAL_ACCEL_PEDAL);
                // Only CAL_ACCEL_PEDAL is sent here, with no NOT_ACTIVE step afterwards; polling
                // starts 500 ms later.
                await Task.Delay(500);

                L250_DLL.Protocol.VmsCalibrationStatus oCalStatus2 = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                L250_DLL.Protocol.VmsStatus oStatus2 = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                // The same open-ended 2-second poll as the brake step, ending at 100 percent, an
                // error code, a cancel or an exception.
                while (oCalStatus2.calibrationStepPercent < 100 && oCalStatus2.calibrationErrorCode == 0)
                {
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAAccelCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus2 = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus2 = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAAccelCal, oCalStatus2.calibrationStepPercent);
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAAccelCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = oCalStatus2.calibrationStepPercent.ToString(),
                            PedalPosition = oStatus2.accelPedalPosition.ToString(),
                            EngineRPM = oStatus2.engineSpeed.ToString(),
                            PopupStep = "ISAAccelCal"
                        },
                        ErrorInfo = null
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                }
                // The error's ResumeStep is "ISABrakeCal", so a resume from the UI restarts
                // calibration at the brake step, and the runner resets all three calibration
                // steps.
                if (oCalStatus2.calibrationErrorCode > 0)
                {
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAAccelCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0",
                            EngineRPM = oStatus2.engineSpeed.ToString(),
                            PopupStep = "ISAAccelCal"
                        },
                        ErrorInfo = new ErrorInfoModel
                        {
                            Error = "CalibrationError",
                            ErrorMessage = oCalStatus2.errorMessage,
                            Status = "Failed",
                            ResumeStep = "ISABrakeCal"
                        }
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                    this.ServiceStepTracker.SetResult(eServiceStepMethod.ISAAccelCal, eServiceStepResult.FailWithRetry);
                    this.ServiceStepTracker.SetProgress(eServiceStepMethod.ISAAccelCal, 0);
                    return Task.CompletedTask;
                }

                this.ServiceStepTracker.SetResult(eServiceStepMethod.ISAAccelCal, eServiceStepResult.Success);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // As in the brake step, an exception records FailWithRetry so the run can be
                // retried.
                UpdateServiceDetails("Exception during accel cal - " + ex.ToString(), true);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAAccelCal, eServiceStepResult.FailWithRetry);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAAccelCal, 0);
                return Task.CompletedTask;
            }
            finally
            {
                _deviceLock.Release(); // Always release the lock
            }

        }

        /// <summary>
        /// Validates the calibration in three device phases, VALIDATE_IDLE_RPM,
        /// VALIDATE_PEDAL_GOVERNING and VALIDATE_NO_PEDAL_GOVERNING, which the UI sees as 25, 50
        /// and 75 percent under popups Verify1 to Verify3; it then finalizes. A calibration error
        /// records FailWithRetry with ResumeStep "ISABrakeCal". m_SkipCalibration returns before
        /// any device access, and m_SkipValidation sends SKIP_VALIDATION to the device without
        /// taking _deviceLock.
        /// </summary>
        public async Task<Task> ISAVerifyCal()
        {
            if (m_SkipCalibration)
            {
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.Success);
                return Task.CompletedTask;
            }
            // Checked before the cancel flag and the lock, so a skip-validation run writes to the
            // device even when cancelled.
            if (m_SkipValidation)
            {
                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.SKIP_VALIDATION);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.Success);
                return Task.CompletedTask;
            }
            if (_cancelService)
            {
                await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                return Task.CompletedTask;
            }
            await _deviceLock.WaitAsync();
            try
            {
                // Test service: five messages at 0, 25, 50, 75 and 100 percent, 2 seconds apart.
                // The RPM is i*500+700, giving 700, 1200, 1700, 2200 and 2700.
                if (((VMSManaged)ConnectedDevice).isTestService)
                {
                    //loop through testing
                    int[] progressPoints = new int[] { 0, 25, 50, 75, 100 };
                    // Popups follow the progress points one for one: the first two show Verify1,
                    // and the last two show Verify3.
                    string[] popupSteps = new string[] { "Verify1", "Verify1", "Verify2", "Verify3" , "Verify3" };

                    for (int i = 0; i < progressPoints.Length; i++)
                    {

                        if (_cancelService)
                        {
                            await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                            return Task.CompletedTask;
                        }
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, progressPoints[i]);
                        cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                        {
                            CurrentStep = "ISAVerifyCal",
                            StepInfo = new StepInfoModel
                            {
                                Completion = progressPoints[i].ToString(),
                                EngineRPM = (i * 500 + 700).ToString(),
                                PopupStep = popupSteps[i],
                            },
                            ErrorInfo = null
                        };

                        SendStepProgress(oSSE);
                        UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                        await Task.Delay(2000);

                    }
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.Success);
                    return Task.CompletedTask;
                }
                L250_DLL.Protocol.VmsCalibrationStatus oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                L250_DLL.Protocol.VmsStatus oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();

                // Polls every 2 seconds until the engine is running (speed above 0) and the
                // accelerator is released (position 0). There is no time limit; only a cancel or
                // an exception ends it early.
                while (oStatus.engineSpeed <= 0 || oStatus.accelPedalPosition > 0)
                {

                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0",
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "Verify1"
                        },
                        ErrorInfo = null
                    };
                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                }

                // Uses the calibration status from the last poll, or the one read before the loop
                // if no poll happened.
                if (oCalStatus.calibrationErrorCode > 0)
                {
                    // A failed validation is recorded with progress 100 and FailWithRetry, and it
                    // resumes at the brake step.
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.FailWithRetry);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 100);
                    cSSENotificationModelDR oSSE0 = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0"
                        },
                        ErrorInfo = new ErrorInfoModel
                        {
                            Error = "CalibrationError",
                            ErrorMessage = oCalStatus.errorMessage,
                            Status = "Failed",
                            ResumeStep = "ISABrakeCal"
                        }
                    };

                    SendStepProgress(oSSE0);
                    UpdateServiceDetails("SSE Sent - " + oSSE0.ToString(), false);
                    return Task.CompletedTask;
                }

                // A 2-second pause before idle-RPM validation starts.
                await Task.Delay(2000);

                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.VALIDATE_IDLE_RPM);
                // Each phase is started with one calibration-step write followed by a 500 ms
                // settle before the first read.
                await Task.Delay(500);
                oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                // Idle-RPM phase: polls every 2 seconds until 100 percent or an error code,
                // showing 25 percent throughout.
                while (oCalStatus.calibrationStepPercent < 100 && oCalStatus.calibrationErrorCode == 0)
                {
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "25",
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "Verify1"
                        },
                        ErrorInfo = null
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 25);
                }

                if (oCalStatus.calibrationErrorCode > 0)
                {
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.FailWithRetry);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 100);
                    cSSENotificationModelDR oSSE0 = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0"
                        },
                        ErrorInfo = new ErrorInfoModel
                        {
                            Error = "CalibrationError",
                            ErrorMessage = oCalStatus.errorMessage,
                            Status = "Failed",
                            ResumeStep = "ISABrakeCal"
                        }
                    };

                    SendStepProgress(oSSE0);
                    UpdateServiceDetails("SSE Sent - " + oSSE0.ToString(), false);
                    return Task.CompletedTask;
                }

                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.VALIDATE_PEDAL_GOVERNING);
                await Task.Delay(500);
                oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();

                // The pedal-governing phase also ends when the pedal reaches 95 or more, even
                // before the device reports 100 percent.
                while (oCalStatus.calibrationStepPercent < 100 && oStatus.accelPedalPosition < 95 && oCalStatus.calibrationErrorCode == 0)
                {
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "50",
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "Verify2"
                        },
                        ErrorInfo = null
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 50);

                }
                if (oCalStatus.calibrationErrorCode > 0)
                {
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.FailWithRetry);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 100);
                    cSSENotificationModelDR oSSE0 = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "0"
                        },
                        ErrorInfo = new ErrorInfoModel
                        {
                            Error = "CalibrationError",
                            ErrorMessage = oCalStatus.errorMessage,
                            Status = "Failed",
                            ResumeStep = "ISABrakeCal"
                        }
                    };

                    SendStepProgress(oSSE0);
                    UpdateServiceDetails("SSE Sent - " + oSSE0.ToString(), false);
                    return Task.CompletedTask;
                }

                // Waits for the pedal to be released before the last phase. This wait has no time
                // limit and sends no UI updates.
                oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                while (oStatus.accelPedalPosition > 0)
                {
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                }
                ((VMSManaged)ConnectedDevice).VmsSetCalibrationStep(VmsCalibrationStep.VALIDATE_NO_PEDAL_GOVERNING);
                // No-pedal-governing phase: ends at 100 percent or a pedal position of 95 or more.
                // An error code is checked inside the loop, after the progress message, and ends
                // it with FailWithRetry.
                await Task.Delay(500);
                oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();

                while (oCalStatus.calibrationStepPercent < 100 && oStatus.accelPedalPosition < 95)
                {
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAVerifyCal);
                        return Task.CompletedTask;
                    }
                    await Task.Delay(2000);
                    oCalStatus = ((VMSManaged)ConnectedDevice).VmsGetCalibration();
                    oStatus = ((VMSManaged)ConnectedDevice).VmsGetStatus();
                    cSSENotificationModelDR oSSE = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "75",
                            EngineRPM = oStatus.engineSpeed.ToString(),
                            PopupStep = "Verify3"
                        },
                        ErrorInfo = null
                    };

                    SendStepProgress(oSSE);
                    UpdateServiceDetails("SSE Sent - " + oSSE.ToString(), false);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 75);
                    if (oCalStatus.calibrationErrorCode > 0)
                    {
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.FailWithRetry);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 100);
                        cSSENotificationModelDR oSSE1 = new cSSENotificationModelDR()
                        {
                            CurrentStep = "ISAVerifyCal",
                            StepInfo = new StepInfoModel
                            {
                                Completion = "0"
                            },
                            ErrorInfo = new ErrorInfoModel
                            {
                                Error = "CalibrationError",
                                ErrorMessage = oCalStatus.errorMessage,
                                Status = "Failed",
                                ResumeStep = "ISABrakeCal"
                            }
                        };

                        SendStepProgress(oSSE1);
                        UpdateServiceDetails("SSE Sent - " + oSSE1.ToString(), false);
                        break;
                    }
                }

                // Finalizing is attempted even after an error in the last phase, and a failure
                // there is only logged.
                try
                {
                    ((VMSManaged)ConnectedDevice).VmsFinalizeCalibration();
                }
                catch (Exception ex)
                {
                    UpdateServiceDetails("Failed to finalize calibration - " + ex.ToString() + " - continuing service.", true);
                }

                // Success is recorded only when there is no error code. When the last phase
                // failed, the FailWithRetry set inside the loop stands.
                if (oCalStatus.calibrationErrorCode == 0)
                {

                    cSSENotificationModelDR oSSE3 = new cSSENotificationModelDR()
                    {
                        CurrentStep = "ISAVerifyCal",
                        StepInfo = new StepInfoModel
                        {
                            Completion = "100",
                            PopupStep = "Verify3",
                            EngineRPM = oStatus.engineSpeed.ToString()
                        },
                        ErrorInfo = null
                    };

                    SendStepProgress(oSSE3);
                    UpdateServiceDetails("SSE Sent - " + oSSE3.ToString(), false);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 100);

                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.Success);

                }


                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // An exception records FailWithRetry; no UI message is sent from this path.
                UpdateServiceDetails("Exception during verify cal - " + ex.ToString(), true);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAVerifyCal, eServiceStepResult.FailWithRetry);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAVerifyCal, 0);
                return Task.CompletedTask;
            }
            finally
            {
                _deviceLock.Release(); // Always release the lock
            }
        }


    

    /// <summary>
    /// Writes the device configuration. A deinstall writes a default configuration and always
    /// continues. Other types build the configuration from DeviceOptions, asking the server again
    /// and sleeping 2 seconds if the options have not arrived. Missing options or a rejected write
    /// record FailWithRetry with ResumeStep "ISAOptions". This entry check reads _cancelRequested,
    /// while the check after the options request reads _cancelService.
    /// </summary>
    public async Task ISAOptions()
    {
            if (_cancelRequested)
            {
                await CancelServiceStep(eServiceStepMethod.ISAOptions);
                return;
            }
            await _deviceLock.WaitAsync();
            // The lock is taken before the try, and the finally block releases it on every return
            // inside the try.
            UpdateServiceDetails("ISAOptions - Setting options: ", true);

            try
            {
                // Deinstall clears the device's options by writing a freshly constructed
                // VmsConfiguration.
                if (ServiceType == eServiceType.VMS_Deinstall)
                {
                    L250_DLL.Protocol.VmsConfiguration oDefaultConfiguration = new L250_DLL.Protocol.VmsConfiguration();
                    try
                    {
                        if (((VMSManaged)ConnectedDevice).isTestService)
                        {
                            UpdateServiceDetails("ISAOptions - Test service only, step complete: ", true);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 100);

                            await SendUiProgress(eServiceStepMethod.ISAOptions, "100");
                            return;
                        }
                        UpdateServiceDetails("Options: " + oDefaultConfiguration.ToString(), true);
                        // A non-positive return from VmsSetConfiguration counts as a rejected
                        // write.
                        if (((VMSManaged)ConnectedDevice).VmsSetConfiguration(oDefaultConfiguration) <= 0)
                        {
                            UpdateServiceDetails("ISAOptions - Configuration failed to set: ", true);
                            UpdateServiceDetails("ISAOptions - Continuing Deinstall: ", true);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.FailWithContinue);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 0);

                            // A deinstall reports 100 to the UI even when the write failed,
                            // because the step continues either way.
                            await SendUiProgress(eServiceStepMethod.ISAOptions, "100");
                            return;
                        }
                        else
                        {
                            UpdateServiceDetails("ISAOptions - Default Configuration successfully set: ", true);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 100);
                            await SendUiProgress(eServiceStepMethod.ISAOptions, "100");
                            return;
                        }

                    }
                    catch (Exception ex)
                    {

                        UpdateServiceDetails("Exception during ISAOptions: " + ex.Message, true, LogLevel.Warning);
                        UpdateServiceDetails("ISAOptions - Continuing Deinstall: ", true);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.FailWithContinue);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 0);
                        await SendUiProgress(eServiceStepMethod.ISAOptions, "100");
                        return;
                    }
                }
                if (DeviceOptions == null)
                {
                    // Sends GetServiceOptions again without awaiting it, then blocks this thread
                    // for 2 seconds to give HandleClientAction time to fill DeviceOptions. If the
                    // reply has still not come, the step falls into the no-options branch.
                    UpdateServiceDetails("Options not received at start of service. Retrying request. JurID: ClientID: ", false);

                    Connection.SendAsync("HandleActionAsync", new RequestPayload
                    {
                        ActionType = ActionType.GetServiceOptions,
                        Data = new
                        {
                            ClientID = this.CurrentInstallRecord.ClientID,
                            JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                        }
                    });
                    System.Threading.Thread.Sleep(2000);

                }

                if (_cancelService)
                {
                    await CancelServiceStep(eServiceStepMethod.ISAOptions);
                    return;
                }
                if (DeviceOptions != null && DeviceOptions.Count > 0)
                {

                    try
                    {
                        // The test-service shortcut sits inside the options check, so a test
                        // service with no options still ends in FailWithRetry.
                        if (((VMSManaged)ConnectedDevice).isTestService)
                        {
                            UpdateServiceDetails("ISAOptions - Test service only, step complete: ", true);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 100);

                            await SendUiProgress(eServiceStepMethod.ISAOptions, "100");
                            return;
                        }
                        // VmsBuildUnifiedOptionConfiguration turns the options dictionary into one
                        // configuration object, which is written in a single call.
                        L250_DLL.Protocol.VmsConfiguration oNewConfiguration = ((VMSManaged)ConnectedDevice).VmsBuildUnifiedOptionConfiguration(DeviceOptions);

                        UpdateServiceDetails("Options: " + oNewConfiguration.ToString(), true);
                        if (((VMSManaged)ConnectedDevice).VmsSetConfiguration(oNewConfiguration) <= 0)
                        {
                            UpdateServiceDetails("ISAOptions - Configuration failed to set: ", true);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.FailWithRetry);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 0);

                            // The UI error names ISAOptions as the resume step, so a resume from
                            // the UI reruns this step and uses up one retry.
                            await SendUiProgress(eServiceStepMethod.ISAOptions, "0", null, new ErrorInfoModel()
                            {
                                Error = "ISAOptions Exception",
                                ErrorMessage = "Failed to set device configuration. ",
                                Status = "Failed",
                                ResumeStep = "ISAOptions"
                            });
                            return;
                        }
                        else
                        {
                            UpdateServiceDetails("ISAOptions - Configuration successfully set: ", true);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 100);
                            await SendUiProgress(eServiceStepMethod.ISAOptions, "100");
                            return;
                        }

                    }
                    catch (Exception ex)
                    {

                        UpdateServiceDetails("Exception during ISAOptions: " + ex.Message, true, LogLevel.Warning);
                        // An exception here records Fail, not FailWithRetry, so the run stops.
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.Fail);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 0);
                        await SendUiProgress(eServiceStepMethod.ISAOptions, "0", null, new ErrorInfoModel()
                        {
                            Error = "ISAOptions Exception",
                            ErrorMessage = "Failed to set device configuration: " + ex.Message,
                            Status = "Abort",
                            ResumeStep = "ServiceTimeOut"
                        });
                        return;
                    }

                }
                else
                {
                    // With no options, the step records FailWithRetry with ResumeStep
                    // "ISAOptions", which by default allows one retry.
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.FailWithRetry);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 0);
                    await SendUiProgress(eServiceStepMethod.ISAOptions, "0", null, new ErrorInfoModel()
                    {
                        Error = "NoDeviceOptions",
                        ErrorMessage = "No device options found. Please ensure options are available for this client.",
                        Status = "Failed",
                        ResumeStep = "ISAOptions"
                    });
                    return;
                }
            }
            catch (Exception ex)
            {

                // This outer catch records Fail without any UI message.
                UpdateServiceDetails("Exception during ISAOptions: " + ex.Message, true, LogLevel.Warning);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAOptions, eServiceStepResult.Fail);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAOptions, 0);
                return;
            }
            finally
            {
                _deviceLock.Release(); // Always release the lock
            }
        }

        //eServiceStepMethod.ISAEmptyDevice

        public async Task ISAEmptyDevice()
        {
            // Checks that the device has no client yet. Client ID 0 passes; any other ID fails the
            // step with an abort message naming that ID. The step runs without _deviceLock. A
            // device that stays disconnected records FailWithRetry with ResumeStep
            // "ISAEmptyDevice", which allows one retry by default.
            try
            {

                if (!ConnectedDevice.isConnected && !((VMSManaged)ConnectedDevice).isTestService) ConnectedDevice.Connect();
                if (_cancelService)
                {
                    await CancelServiceStep(eServiceStepMethod.ISAEmptyDevice);
                    return;
                }
                if (ConnectedDevice.isConnected)
                {
                    _ = ConnectedDevice.ClientID;
                    if (ConnectedDevice.ClientID != 0)
                    {
                        UpdateServiceDetails("Empty device check FAILED - device contains Client ID: " + ConnectedDevice.ClientID.ToString(), true, LogLevel.Warning);

                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAEmptyDevice, eServiceStepResult.Fail);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAEmptyDevice, 0);
                        await SendUiProgress(eServiceStepMethod.ISAEmptyDevice, "0", null, new ErrorInfoModel()
                        {
                            Error = "DeviceNotEmpty",
                            ErrorMessage = "Device contains Client ID: " + ConnectedDevice.ClientID.ToString() + " - Please connect an empty device.",
                            Status = "Abort",
                            ResumeStep = "ServiceTimeOut"
                        });
                        return;
                    }
                    else
                    {
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAEmptyDevice, eServiceStepResult.Success);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAEmptyDevice, 100);
                        UpdateServiceDetails("ISAEmptyDevice - success", true);
                        // Sends 50 because, in an install, this step shares the "ISAHealth" UI key
                        // with ISAHealth, which sends 100 next.
                        await SendUiProgress(eServiceStepMethod.ISAEmptyDevice, "50");
                    }
                    return;
                }
                else
                {
                    UpdateServiceDetails("Device lost connection during empty device check", true, LogLevel.Warning);
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAEmptyDevice, eServiceStepResult.FailWithRetry);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAEmptyDevice, 100);
                    await SendUiProgress(eServiceStepMethod.ISAEmptyDevice, "0", null, new ErrorInfoModel()
                    {
                        Error = "LostConnection",
                        ErrorMessage = "Device lost connection during empty device check.",
                        Status = "Failed",
                        ResumeStep = "ISAEmptyDevice"
                    });
                    return;
                }

            }
            catch (Exception ex)
            {
                // Unexpected exceptions abort the service, including the stack trace in the log.
                UpdateServiceDetails("Unhandled exception during empty device check - " + ex.Message + "  " + ex.StackTrace, true, LogLevel.Warning);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAEmptyDevice, eServiceStepResult.Fail);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAEmptyDevice, 100);
                await SendUiProgress(eServiceStepMethod.ISAEmptyDevice, "0", null, new ErrorInfoModel()
                {
                    Error = "Exception",
                    ErrorMessage = "Unhandled exception during empty device check - check logs for details.",
                    Status = "Abort",
                    ResumeStep = "ServiceTimeOut"
                });
                return;

            }
        }

        /// <summary>
        /// Writes client details into the device's flex field through updateClientInfo; a non-null
        /// return counts as success. A deinstall writes empty names with client and location 0 and
        /// treats every failure as FailWithContinue. Other types retry a failed write and abort on
        /// a lost connection or an exception.
        /// </summary>
        public async Task ISAClientInfo()
        {
            if (_cancelService)
            {
                await CancelServiceStep(eServiceStepMethod.ISAClientInfo);
                return;
            }

            await _deviceLock.WaitAsync();
            try
            {
                try
                {
                    if (!ConnectedDevice.isConnected && !((VMSManaged)ConnectedDevice).isTestService) ConnectedDevice.Connect();
                    if (_cancelService)
                    {
                        await CancelServiceStep(eServiceStepMethod.ISAClientInfo);
                        return;
                    }

                    if (ConnectedDevice.isConnected)
                    {
                        UpdateServiceDetails("Getting flexfield ...");
                        // The flex field is read once before the write so that its current value
                        // appears in the log.
                        _ = ((VMSManaged)ConnectedDevice).flexField;
                        UpdateServiceDetails(((VMSManaged)ConnectedDevice).flexField);

                        // An interim Success at 50 percent is recorded before the write; the
                        // outcome of the write replaces it.
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.Success);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 50);
                        UpdateServiceDetails("Attempting to update flex field...");
                        // A deinstall reports 15 and then 33 under the shared "ISACompleteService"
                        // key, leaving room for ISASetServiceDate's 50 and ISAUpdateInstall's 75
                        // and 100. An install reports 80 and then 100 under "ISAFirmware".
                        if (ServiceType == eServiceType.VMS_Deinstall)
                        {
                            await SendUiProgress(eServiceStepMethod.ISAClientInfo, "15");
                        }
                        else
                        {
                            await SendUiProgress(eServiceStepMethod.ISAClientInfo, "80");
                        }
                        string flex = null;
                        // For a deinstall, a null ISAM serial is passed as "0"; the install branch
                        // passes ISAMSerial as it is.
                        if (ServiceType == eServiceType.VMS_Deinstall)
                            flex = ((VMSManaged)ConnectedDevice).updateClientInfo("", "", "", "", 0, 0, Serial, ISAMSerial ?? "0");
                        else
                        {
                            flex = ((VMSManaged)ConnectedDevice).updateClientInfo(CurrentInstallRecord.ClientFirstName, CurrentInstallRecord.ClientLastName, CurrentInstallRecord.ClientMiddleName, CurrentInstallRecord.ClientSuffixName, CurrentInstallRecord.ClientID, CurrentInstallRecord.LocationID, Serial, ISAMSerial);
                        }
                        // After a successful write, the device's new flex field is read again for
                        // the log.
                        if (flex != null)
                        {
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 100);
                            UpdateServiceDetails("New flex field - ", true);
                            UpdateServiceDetails(((VMSManaged)ConnectedDevice).flexField, true);
                            UpdateServiceDetails("Update Client Info - success", true);
                            if (ServiceType == eServiceType.VMS_Deinstall)
                            {

                                await SendUiProgress(eServiceStepMethod.ISAClientInfo, "33");
                            }
                            else
                            {
                                await SendUiProgress(eServiceStepMethod.ISAClientInfo, "100");
                            }
                        }
                        else
                        {
                            UpdateServiceDetails("Failed to update flex field with client info.", true, LogLevel.Warning);
                            if (ServiceType == eServiceType.VMS_Deinstall)
                            {
                                ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.FailWithContinue);
                                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 100);

                                await SendUiProgress(eServiceStepMethod.ISAClientInfo, "100");
                                return;

                            }
                            else
                            {
                                // Outside a deinstall, a failed write records FailWithRetry with
                                // ResumeStep "ISAClientInfo", one retry by default.
                                ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.FailWithRetry);
                                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 0);
                                await SendUiProgress(eServiceStepMethod.ISAClientInfo, "0", null, new ErrorInfoModel()
                                {
                                    Error = "LostConnection",
                                    ErrorMessage = "Failed to write device during update client information.",
                                    Status = "Failed",
                                    ResumeStep = "ISAClientInfo"
                                });
                                return;
                            }
                        }


                    }
                    else
                    {
                        // A lost connection lets a deinstall continue, but aborts any other
                        // service.
                        if (ServiceType == eServiceType.VMS_Deinstall)
                        {
                            UpdateServiceDetails("Device lost connection during update client information - continuing deinstall", true, LogLevel.Warning);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.FailWithContinue);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 100);
                            await SendUiProgress(eServiceStepMethod.ISAClientInfo, "100");
                        }
                        else
                        {
                            UpdateServiceDetails("Device lost connection during update client information", true, LogLevel.Warning);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.Fail);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 100);
                            await SendUiProgress(eServiceStepMethod.ISAClientInfo, "0", null, new ErrorInfoModel()
                            {
                                Error = "LostConnection",
                                ErrorMessage = "Device lost connection during update client information.",
                                Status = "Abort",
                                ResumeStep = "ServiceTimeOut"
                            });
                            return;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions follow the same split: a deinstall continues with
                    // FailWithContinue, while other types abort.
                    if (ServiceType == eServiceType.VMS_Deinstall)
                    {
                        UpdateServiceDetails("Unhandled exception during update client information - " + ex.Message + "  " + ex.StackTrace, true, LogLevel.Warning);
                        UpdateServiceDetails("Continuing deinstall", true);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.FailWithContinue);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 100);
                        await SendUiProgress(eServiceStepMethod.ISAClientInfo, "100");
                    }
                    else
                    {
                        UpdateServiceDetails("Unhandled exception during update client information - " + ex.Message + "  " + ex.StackTrace, true, LogLevel.Warning);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAClientInfo, eServiceStepResult.Fail);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAClientInfo, 100);
                        await SendUiProgress(eServiceStepMethod.ISAClientInfo, "0", null, new ErrorInfoModel()
                        {
                            Error = "Exception",
                            ErrorMessage = "Unhandled exception during update client information - check logs for details.",
                            Status = "Abort",
                            ResumeStep = "ServiceTimeOut"
                        });
                        return;

                    }

                }
            }
            finally
            {
                _deviceLock.Release(); // Always release the lock
            }
        }

        /// <summary>
        /// Writes NextServiceDate to the device, using today for a deinstall and the install
        /// record's next date otherwise, then reads the property back to confirm. It reconnects
        /// without the test-service guard the other steps use. Deinstall failures continue. For
        /// other types a mismatch records Fail without a ResumeStep, and a lost connection aborts.
        /// </summary>
        public async Task ISASetServiceDate()
        {
            if (_cancelService)
            {
                await CancelServiceStep(eServiceStepMethod.ISASetServiceDate);
                return;
            }
            await _deviceLock.WaitAsync();
            try
            
            {   
                try
                {
                    if (!ConnectedDevice.isConnected) ConnectedDevice.Connect();

                    if (ConnectedDevice.isConnected)
                    {
                        if (ServiceType == eServiceType.VMS_Deinstall)
                        {
                            // Only the date part is written, so the comparison below ignores the
                            // time of day.
                            ConnectedDevice.NextServiceDate = DateTime.Now.Date;
                        }
                        else
                        {
                            ConnectedDevice.NextServiceDate = (CurrentInstallRecord.NextServiceDate).Date;
                        }

                        if (!((VMSManaged)ConnectedDevice).isTestService)
                        {
                            _ = ((VMSManaged)ConnectedDevice).flexField;
                            bool bDateWritten = false;
                            if (ServiceType == eServiceType.VMS_Deinstall)
                            {
                                // The property is read back from the device and compared with the
                                // value that was just written; equality counts as written.
                                bDateWritten = ConnectedDevice.NextServiceDate.Date == DateTime.Now.Date;
                            }
                            else
                            {
                                bDateWritten = ConnectedDevice.NextServiceDate == (CurrentInstallRecord.NextServiceDate).Date;
                            }
                            if (bDateWritten)
                            {
                                ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.Success);
                                ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 100);
                                UpdateServiceDetails("Send Next Service Date to device - success", true);
                                await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "50");
                            }
                            else
                            {
                                if (ServiceType == eServiceType.VMS_Deinstall)
                                {
                                    ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.FailWithContinue);
                                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 100);
                                    UpdateServiceDetails("Failed to set service date to device during deinstall - continuing with service", true);
                                    await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "50");
                                }
                                else
                                {
                                    ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.Fail);
                                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 0);
                                    UpdateServiceDetails("Set Service Date to device - failed", true);

                                    await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "0", null, new ErrorInfoModel()
                                    {
                                        Error = "ServiceDateFailedToSet",
                                        ErrorMessage = "Service Date failed to set in device.",
                                        Status = "Failed"
                                    });
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // A test service skips the read-back and reports success.
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.Success);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 100);
                            UpdateServiceDetails("Test mode only - no device - Send Next Service Date to device - success", true);
                            await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "50");
                        }

                        return;
                    }
                    else
                    {
                        if (ServiceType == eServiceType.VMS_Deinstall)
                        {
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.FailWithContinue);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 100);
                            UpdateServiceDetails("Device lost connection during set service date - continuing deinstall", true);
                            await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "50");
                        }
                        else
                        {
                            UpdateServiceDetails("Device lost connection during set service date", true, LogLevel.Warning);
                            ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.Fail);
                            ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 100);
                            await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "0", null, new ErrorInfoModel()
                            {
                                Error = "LostConnection",
                                ErrorMessage = "Device lost connection during set service date.",
                                Status = "Abort",
                                ResumeStep = "ServiceTimeOut"
                            });
                            return;
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (ServiceType == eServiceType.VMS_Deinstall)
                    {
                        UpdateServiceDetails("Unhandled exception during set service date - " + ex.Message + "  " + ex.StackTrace, true, LogLevel.Warning);
                        UpdateServiceDetails("ISASetServiceDate - Continuing deinstall", true);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.FailWithContinue);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 100);
                        // Deinstall exceptions still report 50, matching this step's share of the
                        // "ISACompleteService" stage.
                        await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "50");
                    }
                    else
                    {
                        UpdateServiceDetails("Unhandled exception during set service date - " + ex.Message + "  " + ex.StackTrace, true, LogLevel.Warning);
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISASetServiceDate, eServiceStepResult.Fail);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISASetServiceDate, 0);
                        await SendUiProgress(eServiceStepMethod.ISASetServiceDate, "0", null, new ErrorInfoModel()
                        {
                            Error = "Exception",
                            ErrorMessage = "Unhandled exception during update client information - check logs for details.",
                            Status = "Abort",
                            ResumeStep = "ServiceTimeOut"
                        });
                        return;
                    }
                }
            }
            finally
            {
                    _deviceLock.Release(); // Always release the lock
            }
        }
        /// <summary>
        /// Records the service on the server. One ProcessInstallChanges request goes out for the
        /// VMS serial, a second one for the ISAM when a serial is known and the ISAM is connected,
        /// then SetInvoiceCompleted and SetServiceCompleted. The VMS reply decides success, but it
        /// is checked only after the ISAM request, so the ISAM change is sent even when the VMS
        /// change was refused. Failures of the two completion calls are only logged. No device lock
        /// is taken.
        /// </summary>
        public async Task ISAUpdateInstall()
        {
            try
            {
                var oInstallChanges = new List<cInstallChangeDR>();
                eInstallChangeType oAction;
                // Action by service type: install and test are INSTALL_ONLY, deinstall is REMOVE,
                // and monitor is NO_CHANGE.
                if (ServiceType == eServiceType.VMS_Install || ServiceType == eServiceType.VMS_Test)
                {
                    oAction = eInstallChangeType.INSTALL_ONLY;
                }
                else if (ServiceType == eServiceType.VMS_Deinstall)
                {
                    oAction = eInstallChangeType.REMOVE;
                }
                else
                {
                    oAction = eInstallChangeType.NO_CHANGE;
                }
                // WebUserID falls back to 1, as in the firmware step; the change date is the local
                // time of this call.
                var oInstallChange = new cInstallChangeDR()
                {
                    Action = oAction,
                    dtChangeDate = DateTime.Now,
                    dtNextServiceDate = CurrentInstallRecord.NextServiceDate,
                    LocationID = CurrentInstallRecord.LocationID,
                    Serial = ((VMSManaged)ConnectedDevice).serialNumber,
                    VehicleID = CurrentInstallRecord.VehicleID.ToString(),
                    WebUserID = CurrentWebUser.User.PlusWebUserId ?? 1,
                    JurisdictionID = CurrentInstallRecord.JurisdictionID,
                    ClientID = CurrentInstallRecord.ClientID
                };

                oInstallChanges.Add(oInstallChange);

                // The change list is sent as a JSON string in the postjsoninstallchanges field,
                // not as an object.
                string installChangesJson = JsonConvert.SerializeObject(oInstallChanges);
                var response = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", new RequestPayload
                {
                    ActionType = cServerResponse.ActionType.ProcessInstallChanges,
                    Data = new
                    {
                        postjsoninstallchanges = installChangesJson,
                        JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                    }
                });

                string debugJson = JsonConvert.SerializeObject(new RequestPayload
                {
                    ActionType = ActionType.ProcessInstallChanges,
                    Data = new
                    {
                        postjsoninstallchanges = installChangesJson,
                        JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                    }
                });
                UpdateServiceDetails("ISAUpdateInstall - Sent request to ProcessInstallChanges", true);
                UpdateServiceDetails("ProcessInstallChanges payload: " + debugJson, true);
                UpdateServiceDetails("ProcessInstallChanges response: " + response.Message, true);

                // "0000000" and "Not Connected" are treated like a null serial, so no ISAM request
                // is sent.
                if (ISAMSerial != null && ISAMSerial != "0000000" && ISAMSerial != "Not Connected")
                { 
                    oInstallChanges = new List<cInstallChangeDR>();
                    if (ConnectedDevice is VMSManaged VMS)
                    {
                        if (VMS.ISAMConnected == true)
                        {
                            oInstallChange = new cInstallChangeDR()
                            {
                                Action = oAction,
                                dtChangeDate = DateTime.Now,
                                dtNextServiceDate = CurrentInstallRecord.NextServiceDate,
                                LocationID = CurrentInstallRecord.LocationID,
                                Serial = ((VMSManaged)ConnectedDevice).serialNumberISAM,
                                VehicleID = CurrentInstallRecord.VehicleID.ToString(),
                                WebUserID = CurrentWebUser.User.PlusWebUserId ?? 1,
                                JurisdictionID = CurrentInstallRecord.JurisdictionID,
                                ClientID = CurrentInstallRecord.ClientID
                            };

                            oInstallChanges.Add(oInstallChange);
                            installChangesJson = JsonConvert.SerializeObject(oInstallChanges);
                            var responseISAM = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", new RequestPayload
                            {
                                ActionType = cServerResponse.ActionType.ProcessInstallChanges,
                                Data = new
                                {
                                    postjsoninstallchanges = installChangesJson,
                                    JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                                }
                            });

                            debugJson = JsonConvert.SerializeObject(new RequestPayload
                            {
                                ActionType = ActionType.ProcessInstallChanges,
                                Data = new
                                {
                                    postjsoninstallchanges = installChangesJson,
                                    JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                                }
                            });
                            UpdateServiceDetails("ISAUpdateInstall - Sent request with ISAM to ProcessInstallChanges", true);
                            UpdateServiceDetails("ProcessInstallChanges w ISAM payload: " + debugJson, true);
                            UpdateServiceDetails("ProcessInstallChanges w ISAM response: " + responseISAM.Message, true);

                            // A refused ISAM change aborts the service before the VMS reply is
                            // examined.
                            if (!responseISAM.Success)
                            {
                                UpdateServiceDetails("ISAUpdateInstall - ISAM ProcessInstallChanges Failed", true);
                                ServiceStepTracker.SetResult(eServiceStepMethod.ISAUpdateInstall, eServiceStepResult.Fail);
                                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAUpdateInstall, 0);
 
                                await SendUiProgress(eServiceStepMethod.ISAUpdateInstall, "0", null, new ErrorInfoModel()
                                {
                                    Error = "ServiceFailed",
                                    ErrorMessage = "ISAM install table update failed.",
                                    Status = "Abort",
                                    ResumeStep = "ServiceTimeOut"
                                });
                                return;

                            }
                        }
                        else
                        {
                            // An ISAM serial known at construction but no longer connected fails
                            // every service type except deinstall.
                            if (ServiceType == eServiceType.VMS_Deinstall)
                            {
                                UpdateServiceDetails("Service should include an ISAM but connected ISAM was not found during install table update, continuing deinstall.", true);
                            }
                            else
                            {
                                UpdateServiceDetails("Service should include an ISAM but connected ISAM was not found during install table update, failing service.", true);
                                ServiceStepTracker.SetResult(eServiceStepMethod.ISAUpdateInstall, eServiceStepResult.Fail);
                                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAUpdateInstall, 0);

                                await SendUiProgress(eServiceStepMethod.ISAUpdateInstall, "0", null, new ErrorInfoModel()
                                {
                                    Error = "ServiceFailed",
                                    ErrorMessage = "ISAM lost connection during service.",
                                    Status = "Abort",
                                    ResumeStep = "ServiceTimeOut"
                                });
                                return;
                            }
                        }
                    }
                }


                    // An interim InProcess at 50 percent, with 75 sent to the UI, before the
                    // completion calls.
                    ServiceStepTracker.SetResult(eServiceStepMethod.ISAUpdateInstall, eServiceStepResult.InProcess);
                    ServiceStepTracker.SetProgress(eServiceStepMethod.ISAUpdateInstall, 50);
                    await SendUiProgress(eServiceStepMethod.ISAUpdateInstall, "75");
                    // Only the VMS reply decides whether the completion calls are made.
                    if (response.Success)
                    {
                        response = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", new RequestPayload
                        {
                            ActionType = cServerResponse.ActionType.SetInvoiceCompleted,
                            Data = new
                            {
                                AppointmentID = this.CurrentInstallRecord.AppointmentID,
                                ClientID = this.CurrentInstallRecord.ClientID,
                                JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                            }
                        });

                        debugJson = JsonConvert.SerializeObject(new RequestPayload
                        {
                            ActionType = ActionType.SetInvoiceCompleted,
                            Data = new
                            {
                                AppointmentID = this.CurrentInstallRecord.AppointmentID,
                                ClientID = this.CurrentInstallRecord.ClientID,
                                JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                            }
                        });
                        UpdateServiceDetails("ISAUpdateInstall - Sent request to SetInvoiceCompleted", true);
                        UpdateServiceDetails("SetInvoiceCompleted payload: " + debugJson, true);
                        UpdateServiceDetails("SetInvoiceCompleted response: " + response.ToString(), true);

                        // Invoice and service completion results are logged but never change the
                        // step's result.
                        if (!response.Success)
                        {
                            UpdateServiceDetails("WARNING: SetInvoiceCompleted response unsuccessful...proceeding with service", true);
                        }

                        response = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", new RequestPayload
                        {
                            ActionType = cServerResponse.ActionType.SetServiceCompleted,
                            Data = new
                            {
                                VehicleID = this.CurrentInstallRecord.VehicleID,
                                LocationID = this.CurrentInstallRecord.LocationID,
                                JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                            }
                        });

                        debugJson = JsonConvert.SerializeObject(new RequestPayload
                        {
                            ActionType = ActionType.SetServiceCompleted,
                            Data = new
                            {
                                VehicleID = this.CurrentInstallRecord.VehicleID,
                                LocationID = this.CurrentInstallRecord.LocationID,
                                JurisdictionID = this.CurrentInstallRecord.JurisdictionID
                            }
                        });
                        UpdateServiceDetails("ISAUpdateInstall - Sent request to SetServiceCompleted", true);
                        UpdateServiceDetails("SetServiceCompleted payload: " + debugJson, true);
                        UpdateServiceDetails("SetServiceCompleted response: " + response.ToString(), true);

                        if (!response.Success)
                        {
                            UpdateServiceDetails("WARNING: SetServiceCompleted response unsuccessful...proceeding with service", true);
                        }

                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAUpdateInstall, eServiceStepResult.Success);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAUpdateInstall, 100);
                        await SendUiProgress(eServiceStepMethod.ISAUpdateInstall, "100");
                    }
                    else
                    {
                        // A refused VMS change records FailWithRetry. The rerun sends both install
                        // changes again, including the ISAM one.
                        ServiceStepTracker.SetResult(eServiceStepMethod.ISAUpdateInstall, eServiceStepResult.FailWithRetry);
                        ServiceStepTracker.SetProgress(eServiceStepMethod.ISAUpdateInstall, 0);
                        await SendUiProgress(eServiceStepMethod.ISAUpdateInstall, "0", null, new ErrorInfoModel()
                        {
                            Error = "ServiceFailed",
                            ErrorMessage = "Unable to confirm service completed.",
                            Status = "Failed"
                        });
                        return;
                    }
                }

            catch (Exception ex)
            {
                // Exceptions abort the service, with progress left at 100.
                UpdateServiceDetails("Unhandled exception during ISA Update Install Info - " + ex.Message + "  " + ex.StackTrace, true, LogLevel.Warning);
                ServiceStepTracker.SetResult(eServiceStepMethod.ISAUpdateInstall, eServiceStepResult.Fail);
                ServiceStepTracker.SetProgress(eServiceStepMethod.ISAUpdateInstall, 100);
                await SendUiProgress(eServiceStepMethod.ISAUpdateInstall, "0", null, new ErrorInfoModel()
                {
                    Error = "Exception",
                    ErrorMessage = "Unhandled exception during update install info - check logs for details.",
                    Status = "Abort",
                    ResumeStep = "ServiceTimeOut"
                });
                return;
            }
        }

        /// <summary>
        /// Builds the step list shown in the UI. It uses the live tracker when there is one, so
        /// eServiceTypeID matters only when ServiceStepTracker is null; names and keys always come
        /// from this.ServiceType. Grouped steps appear once per step, so an install lists "Verify
        /// Connected Device" twice, for Open and ISAConnect.
        /// </summary>
        public List<ClientLiteDR.ServiceStepModel> GetServiceStepsUI(eServiceType eServiceTypeID)
        {
            List<ServiceStep> steps;
            if (ServiceStepTracker != null) 
            { 
                steps = ServiceStepTracker; 
            }
            else
            {
                steps = SetServiceSteps(eServiceTypeID, this.ConnectedDevice);
            }
            var DRSteps = new List<ClientLiteDR.ServiceStepModel>();
            foreach (ServiceStep step in steps)
            {
                ClientLiteDR.ServiceStepModel oStep = new ClientLiteDR.ServiceStepModel();
                oStep.StepName = this.ResolveUiStepDescription(step.stepName);
                oStep.StepAbbreviation = this.ResolveUiStep(step.stepName);
                // The status type tells the UI how to display the step: Message for Open, Close
                // and ISAConnect, Popup for the three calibration steps, and Progress for the
                // rest. Unlisted steps keep the model's default.
                switch (step.stepName)
                {
                    case eServiceStepMethod.Open:
                        oStep.StepStatusType = "Message";
                        break;
                    case eServiceStepMethod.Close:
                        oStep.StepStatusType = "Message";
                        break;
                    case eServiceStepMethod.ISAConnect:
                        oStep.StepStatusType = "Message";
                        break;
                    case eServiceStepMethod.ISAHealth:
                        oStep.StepStatusType = "Progress";
                        break;
                    case eServiceStepMethod.ISAFirmware:
                        oStep.StepStatusType = "Progress";
                        break;
                    case eServiceStepMethod.ISABrakeCal:
                        oStep.StepStatusType = "Popup";
                        break;
                    case eServiceStepMethod.ISAAccelCal:
                        oStep.StepStatusType = "Popup";
                        break;
                    case eServiceStepMethod.ISAVerifyCal:
                        oStep.StepStatusType = "Popup";
                        break;
                    case eServiceStepMethod.ISAOptions:
                        oStep.StepStatusType = "Progress";
                        break;
                    case eServiceStepMethod.ISAEmptyDevice:
                        oStep.StepStatusType = "Progress";
                        break;
                    case eServiceStepMethod.ISAClientInfo:
                        oStep.StepStatusType = "Progress";
                        break;
                    case eServiceStepMethod.ISASetServiceDate:
                        oStep.StepStatusType = "Progress";
                        break;
                    case eServiceStepMethod.ISAUpdateInstall:
                        oStep.StepStatusType = "Progress";
                        break;
                    default:
                        break;
                } 
                
                DRSteps.Add(oStep);
            }
            return DRSteps;
        }

        /// <summary>
        /// Sends an SSE notification through the hub's sendToTechSSE action and waits 2 seconds
        /// after the reply, so each awaited progress message costs at least 2 seconds. With the hub
        /// disconnected, it sends nothing and returns a failed response with "Not connected."
        /// instead of throwing.
        /// </summary>
        private async Task<ServerResponse> SendStepProgress(cSSENotificationModelDR oSSENotification, CancellationToken ct = default)
        {
            if (Connection.State == HubConnectionState.Connected)
            {
                var payload = new RequestPayload
                {

                    ActionType = cServerResponse.ActionType.sendToTechSSE,
                    Data = oSSENotification
                };
                // ct is passed to both the invoke and the pause, so cancelling it ends either wait
                // with an exception.
                var response = await Connection.InvokeAsync<cServerResponse.ServerResponse>("HandleActionAsync", payload, ct);
                UpdateServiceDetails("Send step progress: " + payload?.ToString() + " - Got reply: " + response.Message, false);

                await Task.Delay(2000, ct);

                return response;
            }
            else
            {
                return new cServerResponse.ServerResponse
                {
                    CurrentAction = cServerResponse.ActionType.sendToTechSSE,
                    Success = false,
                    Message = "Not connected."
                };
            }

        }
        /// <summary>
        /// Receives the server messages registered in the constructor under
        /// "HandleClientActionAsync". Only GetServiceOptions, GetFirmwareRepository,
        /// ProcessInstallChanges and Command change state or write to the log. The other listed
        /// actions are accepted and ignored, and action types not listed fall through the switch.
        /// </summary>
        private async Task HandleClientAction(cServerResponse.ServerResponse response)
        {

            switch (response.CurrentAction)
            {
                case cServerResponse.ActionType.GetServiceOptions:
                    if (response.Success)
                    {
                        try
                        {
                            if (response.Data != null)
                            {
                                // Overwrites DeviceOptions with the reply. A parse error is
                                // swallowed and leaves the previous value in place, and a failed
                                // reply leaves DeviceOptions untouched.
                                this.DeviceOptions = JsonConvert.DeserializeObject<SortedDictionary<string, object>?>(response.Data.ToString());
                                if (this.DeviceOptions != null && this.DeviceOptions.Count > 0)
                                {
                                    UpdateServiceDetails("Received options for client.");
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                    else break;
                    break;
                case cServerResponse.ActionType.GetFirmwareRepository:
                    if (response.Success)
                    {
                        // Replaces the repository with the reply's contents. The refresh line is
                        // logged only when the repository holds at least one firmware revision.
                        this.FirmwareRepository = JsonConvert.DeserializeObject<cFirmwareRespositoryDR?>(response.Data.ToString());
                        if (this.FirmwareRepository != null && this.FirmwareRepository.FirmwareRevisionItems.Count > 0)
                        {
                            UpdateServiceDetails("Firmware Repository Refreshed");
                        }
                    }
                    else
                    {
                        UpdateServiceDetails("Firmware Repository failed to Refresh");
                    }
                    break;
                case cServerResponse.ActionType.ProcessInstallChanges:
                    // The result of an install-table update is logged, with the reply's Data when
                    // it is present.
                    if (response.Success) UpdateServiceDetails("Install table updated successfully. " + response.Data?.ToString());
                    else UpdateServiceDetails("Install table update failed. " + response.Data?.ToString());
                    break;
                case cServerResponse.ActionType.UpdateFirmwareForUnit:
                    if (response.Success)
                    {
                        break;
                    }
                    break;
                case cServerResponse.ActionType.SetPreVehicleCheckData:
                    break;
                case cServerResponse.ActionType.SetInvoiceCompleted:
                    break;
                case cServerResponse.ActionType.SetServiceCompleted:
                    break;
                case cServerResponse.ActionType.sendToTechSSE:
                    break;
                // Command replies are logged as the outcome of a test connection.
                case cServerResponse.ActionType.Command:
                    if (response.Success) UpdateServiceDetails("Test Connection to Connections - Successful", true);
                    else UpdateServiceDetails("Test Connection to Connections - Failed", true);
                    break;

            }
        }
    }
}
