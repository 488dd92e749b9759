/*
 * The envelope the hub and ClientLite exchange on "HandleActionAsync" / "HandleClientActionAsync":
 * the action being asked for or answered, and the payload that goes with it.
 */
using System.Text.Json;

namespace ClientLiteDR
{
    public class cServerResponse
    {
        /// <summary>
        /// The hub action a request asks for, or a response answers.
        /// </summary>
        public enum ActionType
        {
            Command,
            GetFirmwareRepository,
            GetServiceOptions,
            PreServiceChecks,
            UpdateFirmwareForUnit,
            ProcessInstallChanges,
            SetInvoiceCompleted,
            SetServiceCompleted,
            SetPreVehicleCheckData,
            sendToTechSSE
        }

        /// <summary>
        /// What the hub sends back for an action.
        /// </summary>
        public class ServerResponse
        {
            public ActionType CurrentAction { get; set; }
            public bool       Success       { get; set; }
            public string     Message       { get; set; } = string.Empty;
            /// <summary>
            /// Typed as object: the hub's payload arrives as a JSON element, so its ToString() is
            /// the JSON text that callers deserialize into the type they expect.
            /// </summary>
            public object?    Data          { get; set; }
        }

        /// <summary>
        /// What ClientLite sends to the hub for an action.
        /// </summary>
        public class RequestPayload
        {
            public ActionType ActionType { get; set; }
            public object?    Data       { get; set; }

            /// <summary>The payload as JSON, for the service log.</summary>
            public override string ToString() => JsonSerializer.Serialize(this);
        }
    }
}
