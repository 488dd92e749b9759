/*
 * Connects SignalR hub calls to one shared CLContext, so the hub can pair a device, prepare a
 * service, start it, cancel it, resume it and trigger calibrations. RegisterHubMethods binds each
 * hub method name to a lambda that captures ctx and hands off to a static method here. Those
 * methods read and replace ctx.m_oDevice, ctx.m_oService and ctx.m_oUnitInstallRecord. The
 * expected order is GetConnectedSerial, which connects and checks the device, then
 * GetServiceSteps, which builds a new Service, then BeginService, which checks the serial,
 * attaches lifecycle handlers and starts it. Most handlers catch their exceptions and write them
 * to the service-details log, so they do not reach the hub.
 */
using ClientLiteUtils;
using ClientLiteDevice;
using ClientLite;
using ClientLiteDR;
using static ClientLiteDR.cServerResponse;
using Microsoft.AspNetCore.SignalR.Client;
using System.Text.Json;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using ClientLiteBusi.Service;
using System.Configuration;
using CLUtils = ClientLiteUtils.Utils;
namespace ClientLiteBusi
{
    /// <summary>Registers hub methods and brokers messages between SignalR and the shared CLContext.</summary>
    public static class HubConnectionManager
    {
        /// <summary>
        /// Each handler is removed and then added again, so calling this more than once on the same
        /// connection leaves one handler per name. The lambdas read ctx fields when they run, so
        /// they act on the device and service ctx holds at that moment, not the ones it held at
        /// registration.
        /// </summary>
        public static void RegisterHubMethods(CLContext ctx)
        {
            // Remove works by method name, so it clears every handler registered under that name,
            // including any added outside this method.
            ctx.m_oConnection.Remove("GetConnectedSerial");
            ctx.m_oConnection.Remove("GetServiceSteps");
            ctx.m_oConnection.Remove("HandleClientActionAsync");
            ctx.m_oConnection.Remove("BeginService");
            ctx.m_oConnection.Remove("CancelService");
            ctx.m_oConnection.Remove("BeginBrakeCalibration");
            ctx.m_oConnection.Remove("BeginAcceleratorCalibration");
            ctx.m_oConnection.Remove("ResumeService");
            ctx.m_oConnection.Remove("ResumeServiceStep");

            // Because this On overload declares a result type, the hub invokes it as a client
            // result and waits for the returned device detail.
            ctx.m_oConnection.On<cDeviceDetailModel>("GetConnectedSerial", async () =>
            {
                return await GetConnectedSerialAsync(ctx);
            });


            // The hub gets a trimmed copy of the service's steps, not the Service's own step
            // objects.
            ctx.m_oConnection.On<ServiceStepsRequestModel, List<ServiceStepModel>>("GetServiceSteps", async (model) =>
            {
                List<ServiceStepModel> steps = await GetServiceStepsAsync(ctx, model);

                // Only StepName, StepAbbreviation and StepStatusType are copied into new objects,
                // so no other data on the service's steps is sent back.
                List<ServiceStepModel> serviceResults = steps
                   .Select(x => new ServiceStepModel
                   {
                       StepName = x.StepName,
                       StepAbbreviation = x.StepAbbreviation,
                       StepStatusType = x.StepStatusType
                   })
                   .ToList();
                // HashSet.Add returns false for an abbreviation it already holds, so Where keeps
                // the first step for each abbreviation, ignoring case, in the original order. For
                // example, abbreviations A, b, a, B give A, b.
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                List<ServiceStepModel> orderedDistinct = serviceResults
                    .Where(s => seen.Add(s.StepAbbreviation))
                    .ToList();

                // The header count is taken before duplicates are dropped, so it can be larger
                // than the number of step lines logged after it.
                ctx.UpdateServiceDetailsUI(
                    $"UI Service Steps ({serviceResults.Count}):", addToLLF: false);
                foreach (ServiceStepModel s in orderedDistinct)
                {
                    ctx.UpdateServiceDetailsUI(
                        $"  • {s.StepName} [{s.StepAbbreviation}]  type={s.StepStatusType}", addToLLF: false);
                }

                return orderedDistinct;
            });

            // This is a plain notification with no reply. HandleClientAction reads the response
            // and chooses what to log from its action type.
            ctx.m_oConnection.On<ServerResponse>("HandleClientActionAsync", (response) =>
            {
                HandleClientAction(ctx, response);
            });


            // The serial that comes with the start request is compared with the connected device
            // in BeginService before the service is started.
            ctx.m_oConnection.On<ServerResponse, string>("BeginService", async (response, serial) =>
            {
                await BeginService(ctx, response, serial);
            }
            );

            ctx.m_oConnection.On("CancelService", async () =>
            {
                await CancelService(ctx);
            }
            );

            // ResumeService and ResumeServiceStep run synchronously on the hub callback.
            // ResumeServiceStep acts only while a service is running.
            ctx.m_oConnection.On("ResumeService", () =>
            {
                ResumeService(ctx);
            });

            ctx.m_oConnection.On<string>("ResumeServiceStep", (stepName) =>
            {
                ResumeServiceStep(ctx, stepName);
            });

            // Each calibration request reconnects the device if needed and then signals the
            // current service, if there is one.
            ctx.m_oConnection.On("BeginBrakeCalibration", () =>
            {
                BeginBrakeCalibration(ctx);
            });

            ctx.m_oConnection.On("BeginAcceleratorCalibration", () =>
            {
                BeginAcceleratorCalibration(ctx);
            });
        }

        /// <summary>The answer to the hub's serial request when no device can be paired.</summary>
        private static cDeviceDetailModel NotConnectedDetail() => new cDeviceDetailModel
        {
            Serial = "Not Connected",
            FirmwareRevionID = "Not Connected",
            NextServiceDate = null,
            ClientID = null
        };

        /// <summary>
        /// Answers the hub's pairing request. If a service is running, it waits once and then
        /// returns a zeroed detail if the service is still busy. Otherwise, when no device is
        /// connected, it creates a new VMSManaged, either spoofed in dev mode or really connected.
        /// It checks the VMSM serial and any ISAM serial, then returns the device's serial,
        /// firmware string and client ID.
        /// </summary>
        private static async Task<cDeviceDetailModel> GetConnectedSerialAsync(CLContext ctx)
        {
            ctx.UpdateServiceDetailsUI("Received request for serial", true);

            if (ctx.m_oService != null)
            {
                if (ctx.m_oService._isServiceRunning)
                {
                    ctx.UpdateServiceDetailsUI("Received request for serial while another service is still running. Sleeping for 10 seconds.", true);
                    // This is one fixed wait of 10000 ms, not a poll. A service that ends 11
                    // seconds after the request still gets the busy reply.
                    await Task.Delay(10000);
                    if (ctx.m_oService._isServiceRunning)
                    {
                        ctx.UpdateServiceDetailsUI("Another service is still running. Not responding to serial/new service request.", true);
                        // ClientID is 0 here, while NotConnectedDetail uses null. Serial and
                        // firmware are zero strings, not the Not Connected text.
                        return new cDeviceDetailModel
                        {
                            Serial = "0000000",  // return not connected as the serial, so pairing success is not shown
                            FirmwareRevionID = "0",
                            NextServiceDate = null,
                            ClientID = 0
                        };
                    }
                }

            }
            cDeviceDetailModel? oDeviceDetailModel;

            // ***** if not yet connected to VMSm and IsAM, connect and read the serial
            if (ctx.m_oDevice == null || !ctx.m_oDevice.isConnected)
            {
                // If the ConfigMode app setting is missing, DefaultEnv is used as the environment
                // name in the log file path.
                string envName = ConfigurationManager.AppSettings["ConfigMode"] ?? "DefaultEnv";
                string llfPath = CLUtils.BuildLlfFilePath(envName, "CL_");
                // A new device object replaces whatever ctx held before, including a disconnected
                // one.
                ctx.m_oDevice = new VMSManaged(ctx.m_oLogger);

                // Dev mode fills the device from the ctx test values and skips Connect, serial
                // validation and ConfigureLlf. It then falls through, so the reply is built from
                // the spoofed values.
                if (ctx.bDevMode)
                {
                    //returns immediately - for testing without a device connected
                    ctx.m_oDevice.SpoofDevice(ctx.sDevVMSM, ctx.sDevISAM, 542, 553, "4.0.1", "1.0.1", ctx.sDevICCID);
                    ctx.UpdateServiceDetailsUI("TEST MODE - New device connected - serial: " + ctx.m_oDevice.serialNumber, true);
                    ctx.UpdateDeviceUI("Connected - TEST");
                }
                else
                {
                    ctx.m_oDevice.Connect();

                    // isConnected is read again after Connect, and pairing continues only when it
                    // is true.
                    if (!ctx.m_oDevice.isConnected)
                    {
                        ctx.UpdateServiceDetailsUI("Device not connected.", true);
                        return NotConnectedDetail();
                    }

                    // ****** VMSM + ISAM getting firmware & serial logic for main serial pairing
                    try
                    {
                        VMSManaged? vms = ctx.m_oDevice;

                        if (vms != null && vms.isConnected)
                        {
                            // VMSManaged has its own serial functions
                            // An update to a device may cause the serial number register to not be set
                            // property is not set without exception, so check for nulls also.
                            if (vms.serialNumber == "0000000" || vms.serialNumber == "Not Connected" || vms.serialNumber == null)
                            {
                                // 0000000, Not Connected and null all count as an unread serial.
                                // The user is told in the log and again in a modal dialog, which
                                // blocks this handler until it is closed, before the not-connected
                                // reply is returned.
                                ctx.UpdateServiceDetailsUI("FAILED to read serial from connected device. Check FW version and that device has been properly serialized by manufacturing team.", true);
                                oDeviceDetailModel = NotConnectedDetail();

                                MessageBox.Show("FAILED to read serial from connected device. Check FW version and that device has been properly serialized by manufacturing team.");

                                return oDeviceDetailModel;
                            }

                            else // also check ISAM value if we've got this far
                            {
                                // The ISAM serial is checked only when an ISAM reports itself
                                // connected and has info. A device with a VMSM alone passes.
                                if (vms.ISAMConnected && vms.ISAMInfo != null)
                                {
                                    if (vms.serialNumberISAM == "0000000" || vms.serialNumberISAM == "Not Connected" || vms.serialNumberISAM == null)
                                    {
                                        ctx.UpdateServiceDetailsUI("FAILED to read serial from connected ISAM. Check FW version and that device has been properly serialized by manufacturing team.", true);
                                        oDeviceDetailModel = NotConnectedDetail();

                                        MessageBox.Show("FAILED to read serial from connected ISAM. Check FW version and that device has been properly serialized by manufacturing team.");

                                        return oDeviceDetailModel;
                                    }
                                }
                            }


                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while reading the serials ends pairing with the
                        // not-connected reply. The exception text is logged only after the dialog
                        // is dismissed.
                        ctx.UpdateServiceDetailsUI("Unable to read serial from device. Please ensure that device has been properly updated and built. Contact QUADETIA for further support with this device.", true);
                        MessageBox.Show("Unable to read serial from device. Please ensure that device has been properly updated and built. Contact QUADETIA for further support with this device.");
                        ctx.UpdateServiceDetailsUI(e.ToString(), true);
                        return NotConnectedDetail();

                    }

                    // The logger is pointed at this environment's log file only after the serials
                    // pass. The serial is given as a delegate, so the logger reads it from
                    // whatever device ctx holds when it calls the delegate. Logged text goes
                    // through LLFEncode with the given key.
                    ctx.m_oLogger.ConfigureLlf(llfPath, () => ctx.m_oDevice?.serialNumber, s => CLUtils.LLFEncode.Encode(s, "LLF_ENCODE_KEY_PLACEHOLDER"));

                    ctx.UpdateServiceDetailsUI("New device connected - serial: " + ctx.m_oDevice.serialNumber, true);
                    ctx.UpdateServiceDetailsUI("VMS Connected - serial " + ctx.m_oDevice.serialNumber, true);

                    // Check for ISAM info as well
                    if (ctx.m_oDevice.ISAMConnected && ctx.m_oDevice.ISAMInfo != null)
                    {
                        // The device status text shows whether an ISAM was found next to the VMSM,
                        // or that only the VMSM is connected.
                        ctx.UpdateServiceDetailsUI("ISAM Connected - serial - " + ctx.m_oDevice.serialNumberISAM, true);
                        ctx.UpdateDeviceUI("VMSM + ISAM Connected");

                    }
                    else // update UI to amber to show just VMSM
                    {
                        ctx.UpdateDeviceUI("VMSM Only Connected");
                        ctx.UpdateServiceDetailsUI("ISAM Not Connected", true);
                    }

                    // ***** END VMSM + ISAM getting firmware & serial logic for main serial pairing

                }
            }
            // ***** END if not yet connected to VMSm and IsAM

            // serial can also be 0000000 - acts like a null - bad serial number
            if (ctx.m_oDevice != null)
                oDeviceDetailModel = new cDeviceDetailModel
                {
                    Serial = ctx.m_oDevice.serialNumber,
                    FirmwareRevionID = ctx.m_oDevice.firmwareRevisionString,
                    NextServiceDate = null,
                    ClientID = ctx.m_oDevice.ClientID
                };
            else
                oDeviceDetailModel = NotConnectedDetail();

            // Serialize with property names
            string json = System.Text.Json.JsonSerializer.Serialize(
                oDeviceDetailModel,
                new JsonSerializerOptions { WriteIndented = true }
            );

            // The reply is also written to the log as indented JSON, using its property names.
            ctx.UpdateServiceDetailsUI("Returning DeviceDetailModel: " + json, true);

            return oDeviceDetailModel;
        }

        /// <summary>
        /// Copies the client and appointment fields from the request into the shared install
        /// record. It then replaces any existing service with a new Service built from ctx state
        /// and returns that service's steps for the requested appointment type. A null model, a
        /// missing or disconnected device, or an exception all give an empty list.
        /// </summary>
        private static async Task<List<ServiceStepModel>> GetServiceStepsAsync(CLContext ctx, ServiceStepsRequestModel model)
        {
            List<ServiceStepModel> olServiceSteps = new List<ServiceStepModel>();
            try
            {
                ctx.UpdateServiceDetailsUI("Received request for service steps.", true);

                ctx.UpdateServiceDetailsUI("Received these fields : ", true);
                // The whole request is logged, and null is written when no request was sent.
                ctx.UpdateServiceDetailsUI(model?.ToString() ?? "null", true);

                if (model != null && ctx.m_oDevice != null)
                {
                    // If the device object exists but is disconnected, the method falls through
                    // with no log message and returns an empty list.
                    if (ctx.m_oDevice.isConnected)
                    {


                        ctx.m_oUnitInstallRecord.ClientFirstName = model.ClientFirstName;
                        ctx.m_oUnitInstallRecord.ClientMiddleName = model.ClientMidName;
                        ctx.m_oUnitInstallRecord.ClientLastName = model.ClientLastName;
                        ctx.m_oUnitInstallRecord.SerialNumber = model.SerialNumber;
                        ctx.m_oUnitInstallRecord.ClientID = model.ClientId;
                        ctx.m_oUnitInstallRecord.VehicleID = model.VehicleId;
                        ctx.m_oUnitInstallRecord.JurisdictionID = model.JurisdictionId;
                        ctx.m_oUnitInstallRecord.LocationID = model.LocationId;
                        // A missing next service date defaults to the current time, and missing
                        // unit and unit type IDs default to 0.
                        ctx.m_oUnitInstallRecord.NextServiceDate = model.NextServiceDate ?? DateTime.Now;
                        ctx.m_oUnitInstallRecord.UnitID = model.UnitId ?? 0;
                        ctx.m_oUnitInstallRecord.UnitTypeID = model.UnitTypeId ?? 0;
                        ctx.m_oUnitInstallRecord.AppointmentID = model.AppointmentId;

                        // there should only ever be one service running if cloud app is sending commands correctly, but if a service is already in progress we need to cancel it before preparing a new one
                        if (ctx.m_oService != null)
                        {
                            if (ctx.m_oService._isServiceRunning)
                            {
                                ctx.UpdateServiceDetailsUI("A service is still running. Waiting for cancellation before creating a new service.", true);
                                // The running service's cancellation is awaited, so it has stopped
                                // before the new instance takes its place.
                                await ctx.m_oService.CancelServiceAsync(bSendUIMessage: true, sUIMessage: "Cancelling current service before preparing a new one.");
                            }
                            // always new service prep / connection
                            ctx.UpdateServiceDetailsUI("Discarding previous service instance and preparing a new service.", true);
                            // The previous instance is dropped even when it was not running.
                            ctx.m_oService = null;
                        }

                        // The new service shares the install record, device, hub connection,
                        // logger and UI callbacks held by ctx. The appointment type ID is cast
                        // directly to the service type enum.
                        ctx.m_oService = new Service.Service(
                            ctx.m_oUnitInstallRecord,
                            ctx.m_oDevice,
                            ctx.m_oConnection,
                            ctx.m_oCurrentUser,
                            (Service.Service.eServiceType)model.AppointmentTypeId!,
                            ctx.m_oLogger,
                            ctx.m_oFirmwareRevisionRepository,
                            ctx.UiDeviceUpdate,
                            ctx.UiServiceDetailsUpdate,
                            ctx.UiServiceUpdate,
                            ctx.bSkipCalibration,
                            ctx.bSkipStepFailures
                        );

                        // The step list comes from the newly built service, for the same
                        // appointment type it was built with.
                        olServiceSteps = ctx.m_oService.GetServiceStepsUI((Service.Service.eServiceType)model.AppointmentTypeId!);

                    }
                }
                else
                {
                    if (ctx.m_oDevice == null)
                    {
                        ctx.UpdateServiceDetailsUI("Lost device connection. Please restart ClientLite.", true);
                    }
                    if (model == null)
                    {
                        ctx.UpdateServiceDetailsUI("Error getting info from Connections - model was null. Please restart ClientLite and retry service.", true);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception returns the empty list. ctx.m_oService may already hold the new
                // instance if GetServiceStepsUI was the call that failed.
                ctx.UpdateServiceDetailsUI("Exception during request for service steps. Please restart ClientLite and try again:    " + e.ToString(), true);
            }


            return olServiceSteps;
        }

        /// <summary>
        /// Starts the service prepared by GetServiceSteps only when one exists, it is not already
        /// running, the device is connected or can be reconnected, and the device serial equals the
        /// serial from the hub. Each failed check is logged. The device and serial failures also
        /// cancel the prepared service, with a UI message.
        /// </summary>
        public static async Task BeginService(CLContext ctx, ServerResponse response, string serial_in)
        {
            try
            {
                ctx.UpdateServiceDetailsUI("Received request to begin service.", true);

                // With no prepared service there is nothing to cancel, so the method only logs and
                // returns.
                if (ctx?.m_oService == null)
                {
                    ctx?.UpdateServiceDetailsUI("BeginService received, but no prepared service exists.", true);
                    return;
                }

                // A second start request for a running service is ignored, so the service is not
                // restarted.
                if (ctx.m_oService._isServiceRunning)
                {
                    ctx.UpdateServiceDetailsUI("BeginService ignored: service is already running.", true);
                    return;
                }

                if (ctx.m_oDevice == null)
                {
                    ctx.UpdateServiceDetailsUI("Lost device connection. Please restart ClientLite.", true);
                    await ctx.m_oService.CancelServiceAsync(
                        true, "ERROR - Could not start service - device is disconnected.");
                    return;
                }

                if (!ctx.m_oDevice.isConnected)
                {
                    // One reconnect attempt is made before the start is abandoned.
                    ctx.m_oDevice.Connect();

                    ctx.UpdateServiceDetailsUI(
                        "Attempted to start service but device was disconnected: " + ctx.m_oDevice.serialNumber, true);

                    if (!ctx.m_oDevice.isConnected)
                    {
                        ctx.UpdateServiceDetailsUI(
                            "ERROR - Could not start service - device is disconnected.", true);

                        await ctx.m_oService.CancelServiceAsync(
                            true, "ERROR - Could not start service - device is disconnected.");
                        return;
                    }
                }

                var vms = ctx.m_oDevice;

                // String equality here is ordinal and case-sensitive. A hub serial that differs
                // only in case or spacing still counts as a mismatch and cancels the service.
                if (vms != null && vms.serialNumber == serial_in)
                {
                    ctx.UpdateServiceDetailsUI("Starting service.", true);

                    // Handlers are attached before StartService, so a Started event raised from
                    // inside StartService already reaches them.
                    AttachServiceLifecycleHandlers(ctx);
                    ctx.m_oService.StartService();
                }
                else // serial did not match with running service/prepared service
                {
                    ctx.UpdateServiceDetailsUI(
                        "Halting service - serial on connected device does not match serial in service", true);

                    await ctx.m_oService.CancelServiceAsync(
                        true,
                        "Halting service - serial on connected device does not match serial in service");
                    return;
                }
            }
            catch (Exception e)
            {
                ctx.UpdateServiceDetailsUI(
                    "Exception during service start. Please restart ClientLite and try again: " + e.ToString(), true);
            }
        }

        /// <summary>
        /// Cancels the current service without sending a UI message. The instance stays in ctx, and
        /// a missing service is only logged.
        /// </summary>
        public static async Task CancelService(CLContext ctx)
        {
            try
            {
                ctx.UpdateServiceDetailsUI("Received request to cancel service.", true);

                if (ctx.m_oService != null)
                {
                    await ctx.m_oService.CancelServiceAsync(bSendUIMessage:false, sUIMessage:"Service was cancelled by ClientLite.");
                }
                else
                {
                    // service was never run - nothing to do
                    ctx.UpdateServiceDetailsUI("Service doesn't exist!", true);
                }
            }
            catch (Exception e)
            {
                ctx.UpdateServiceDetailsUI("Exception during service cancel. Please restart ClientLite and try again:    " + e.ToString(), true);
            }
        }

        /// <summary>
        /// Passes the request straight to the current service without checking its state. Any
        /// exception is caught and logged.
        /// </summary>
        public static void ResumeService(CLContext ctx)
        {
            try
            {
                ctx.UpdateServiceDetailsUI("Received request to resume service.", true);

                ctx.m_oService.ResumeService();
            }
            catch (Exception e) 
            {
                ctx.UpdateServiceDetailsUI("Exception during service resume. Please restart ClientLite and try again:    " + e.ToString(), true);
            }
        }

        public static void ResumeServiceStep(CLContext ctx, string sStepName)
        {
            try
            {
                ctx.UpdateServiceDetailsUI("Received request to resume service at step " + sStepName + ".", true);

                // Only a running service can be sent back to a named step. The step name is passed
                // on exactly as received.
                if (ctx.m_oService != null && ctx.m_oService._isServiceRunning)
                {
                    ctx.m_oService.ResumeServiceStep(sStepName);
                }
                else
                {
                    ctx.UpdateServiceDetailsUI("Service is not running, cannot return to step: " + sStepName + ".", true);
                }
            }
            catch (Exception e)
            {
                ctx.UpdateServiceDetailsUI("Exception during service cancel. Please restart ClientLite and try again:    " + e.ToString(), true);
            }
        }

        /// <summary>
        /// A device that exists but is disconnected is reconnected first. When ctx has no service,
        /// the request is only logged.
        /// </summary>
        public static void BeginBrakeCalibration(CLContext ctx)
        {
            try
            {
                ctx.UpdateServiceDetailsUI("Server requested BeginBrakeCalibration.", true);
                if (ctx.m_oDevice != null && !ctx.m_oDevice.isConnected) ctx.m_oDevice.Connect();
                ctx.m_oService?.SignalBeginBrakeCalibration();
            }
            catch (Exception e)
            {
                ctx.UpdateServiceDetailsUI("Exception handling BeginBrakeCalibration: " + e.ToString(), true);
            }
        }

        /// <summary>
        /// Follows the same steps as brake calibration but signals the accelerator step instead.
        /// </summary>
        public static void BeginAcceleratorCalibration(CLContext ctx)
        {
            try
            {
                ctx.UpdateServiceDetailsUI("Server requested BeginAcceleratorCalibration.", true);
                if (ctx.m_oDevice != null && !ctx.m_oDevice.isConnected) ctx.m_oDevice.Connect();
                ctx.m_oService?.SignalBeginAcceleratorCalibration();
            }
            catch (Exception e)
            {
                ctx.UpdateServiceDetailsUI("Exception handling BeginAcceleratorCalibration: " + e.ToString(), true);
            }
        }

        /// <summary>
        /// Sends an empty Command payload to the hub's HandleActionAsync. HandleClientAction treats
        /// a Command response as the result of this test.
        /// </summary>
        public static Task SendTestConnection(HubConnection conn)
        {
            var payload = new RequestPayload
            {
                ActionType = ActionType.Command,
                Data = new { }
            };

            // SendAsync's task is returned without being awaited, so the caller sees any send
            // failure.
            return conn.SendAsync("HandleActionAsync", payload);
        }
        /// <summary>
        /// A Command response is logged as a pass or a fail according to Success. Every other
        /// action type is logged by name only.
        /// </summary>
        private static void HandleClientAction(CLContext ctx, ServerResponse response)
        {
            switch (response.CurrentAction)
            {
                case ActionType.Command:
                {
                    if (response.Success)
                    {
                        ctx.UpdateServiceDetailsUI("Test Connection to Connections - Successful", true);
                    }
                    else
                    {
                        ctx.UpdateServiceDetailsUI("Test Connection to Connections - Failed", true);
                    }

                    break;
                }
                default:
                {
                    // Handle unknown action types
                    ctx.UpdateServiceDetailsUI("Received request from server: " + response.CurrentAction.ToString(), true);
                    break;
                }
   
            }
        }

        /// <summary>
        /// Hooks Service.ServiceStarted/ServiceEnded to the device-polling switch and the
        /// service button lock, plus a UI log of the event.
        /// </summary>
        private static void AttachServiceLifecycleHandlers(CLContext ctx)
        {
            // The handlers are stored on ctx so the next call can unsubscribe them from the
            // current service.
            if (ctx.m_oService == null) return;

            // Detach any previously created handlers so we don't stack duplicates.
            if (ctx._onServiceStartedHandler != null) ctx.m_oService.ServiceStarted -= ctx._onServiceStartedHandler;
            if (ctx._onServiceEndedHandler   != null) ctx.m_oService.ServiceEnded   -= ctx._onServiceEndedHandler;

            // When the service starts, device polling is paused and the service button is disabled
            // while it runs.
            ctx._onServiceStartedHandler = () =>
            {
                ctx.UpdateServiceDetailsUI("Service event: Started", true);
                ctx.PauseDevicePolling?.Invoke();
                ctx.SetServiceButtonEnabled?.Invoke(false);
            };

            // When the service ends, the device panel is cleared, polling resumes and the button
            // is enabled again. Each callback is invoked with ?. so any of them can be left unset.
            ctx._onServiceEndedHandler = () =>
            {
                ctx.UpdateServiceDetailsUI("Service event: Ended — disconnecting device.", true);

                // Clear the on-screen device panel and disconnect.
                ctx.DisconnectDeviceUi?.Invoke();

                ctx.UpdateServiceDetailsUI("Device disconnected — resuming polling.", true);
                ctx.ResumeDevicePolling?.Invoke();

                ctx.SetServiceButtonEnabled?.Invoke(true);
            };

            ctx.m_oService.ServiceStarted += ctx._onServiceStartedHandler;
            ctx.m_oService.ServiceEnded   += ctx._onServiceEndedHandler;
        }

    }
}
