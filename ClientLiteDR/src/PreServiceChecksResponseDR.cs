namespace ClientLiteDR
{
    /// <summary>
    /// The hub's answer to PreServiceChecks; ClientLite reads only the errors and message that
    /// BaseResult already holds.
    /// </summary>
    public sealed record PreServiceChecksResponseDR : BaseResult
    {
    }
}
