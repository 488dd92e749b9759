namespace ClientLiteDR
{
    /// <summary>
    /// One step of a service as shown in the hub's UI.
    /// </summary>
    public class ServiceStepModel
    {
        public string StepName         { get; set; } = string.Empty;
        public string StepAbbreviation { get; set; } = string.Empty;
        public string StepStatusType   { get; set; } = string.Empty;
    }
}
