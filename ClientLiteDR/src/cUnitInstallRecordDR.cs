/*
 * Holds the names and numeric ids of the client, vehicle, unit and appointment being serviced. App
 * creates an empty one at startup, so until it is filled its strings are empty and its numbers
 * zero.
 */
namespace ClientLiteDR
{
    /// <summary>
    /// The client, vehicle and unit a service is being run for.
    /// </summary>
    public class cUnitInstallRecordDR
    {
        public string   ClientFirstName  { get; set; } = string.Empty;
        public string   ClientMiddleName { get; set; } = string.Empty;
        public string   ClientLastName   { get; set; } = string.Empty;
        public string   ClientSuffixName { get; set; } = string.Empty;
        public string   SerialNumber     { get; set; } = string.Empty;
        /// <summary>
        /// ClientID and VehicleID are long while the other ids are int.
        /// </summary>
        public long     ClientID         { get; set; }
        public long     VehicleID        { get; set; }
        public int      JurisdictionID   { get; set; }
        public int      LocationID       { get; set; }
        public int      UnitID           { get; set; }
        public int      UnitTypeID       { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date is DateTime.MinValue, unlike the nullable NextServiceDate
        /// of ServiceStepsRequestModel.
        /// </summary>
        public DateTime NextServiceDate  { get; set; }
        public int      AppointmentID    { get; set; }
    }
}
