/*
 * The progress notification ClientLite sends to the technician's page (via "sendToTechSSE"):
 * the current step, its progress readings, and the error when the step failed.
 */
using System.Text.Json;

namespace ClientLiteDR
{
    public class cSSENotificationModelDR
    {
        public string          CurrentStep { get; set; } = string.Empty;
        public StepInfoModel   StepInfo    { get; set; } = new();
        /// <summary>Null while the step has not failed.</summary>
        public ErrorInfoModel? ErrorInfo   { get; set; }

        /// <summary>The notification as JSON, for the service log.</summary>
        public override string ToString() => JsonSerializer.Serialize(this);
    }

    /* ------------ progress of the current step ------------ */
    public class StepInfoModel
    {
        public string Completion    { get; set; } = string.Empty;
        public string PedalPosition { get; set; } = string.Empty;
        public string EngineRPM     { get; set; } = string.Empty;
        public string PopupStep     { get; set; } = string.Empty;
    }

    /* ------------ why the current step failed ------------ */
    public class ErrorInfoModel
    {
        public string Error        { get; set; } = string.Empty;
        public string ErrorMessage { get; set; } = string.Empty;
        public string Status       { get; set; } = string.Empty;
        public string ResumeStep   { get; set; } = string.Empty;
    }
}
