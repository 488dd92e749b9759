/*
 * A plain record of one change with no behaviour of its own: the kind of change, its dates, and
 * the location, jurisdiction, unit serial, vehicle, web user and client it applies to.
 */
namespace ClientLiteDR
{
    /// <summary>
    /// One install-table change sent to the hub with ProcessInstallChanges.
    /// </summary>
    public class cInstallChangeDR
    {
        public eInstallChangeType Action            { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so an unset date is DateTime.MinValue.
        /// </summary>
        public DateTime           dtChangeDate      { get; set; }
        public DateTime           dtNextServiceDate { get; set; }
        public int                LocationID        { get; set; }
        public int                JurisdictionID    { get; set; }
        public string             Serial            { get; set; } = string.Empty;
        /// <summary>
        /// VehicleID is a string here, while cUnitInstallRecordDR holds it as a long.
        /// </summary>
        public string             VehicleID         { get; set; } = string.Empty;
        public int                WebUserID         { get; set; }
        public long               ClientID          { get; set; }
    }
}
