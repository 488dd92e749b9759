namespace ClientLiteDR
{
    /// <summary>
    /// The connected device as reported to the hub on "GetConnectedSerial".
    /// </summary>
    public class cDeviceDetailModel
    {
        public string    Serial           { get; set; } = string.Empty;
        public string    FirmwareRevionID { get; set; } = string.Empty;
        public DateTime? NextServiceDate  { get; set; }
        public long?     ClientID         { get; set; }
    }
}
