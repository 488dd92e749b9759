namespace ClientLiteDR.Data
{
    /// <summary>
    /// Outcome of the device availability check (DeviceAvailabilityResult.Status).
    /// </summary>
    public enum AvailabilityStatus
    {
        Unknown
    }
}
