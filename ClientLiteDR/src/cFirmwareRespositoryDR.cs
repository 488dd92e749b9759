namespace ClientLiteDR
{
    /// <summary>
    /// The firmware revisions the hub offers for a jurisdiction.
    /// </summary>
    public class cFirmwareRespositoryDR
    {
        /// <summary>
        /// Only counted by ClientLite, so the items stay untyped; starts empty rather than null.
        /// </summary>
        public List<object> FirmwareRevisionItems { get; set; } = new();
    }
}
