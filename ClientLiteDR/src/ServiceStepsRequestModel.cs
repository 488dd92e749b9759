/*
 * Holds the client names, device serial, ids, location and appointment of a GetServiceSteps
 * request, and its ToString writes the whole object as JSON with System.Text.Json so the request
 * can be logged as sent.
 */
using System.Text.Json;

namespace ClientLiteDR
{
    /// <summary>
    /// The hub's "GetServiceSteps" request: who and what is to be serviced.
    /// </summary>
    public class ServiceStepsRequestModel
    {
        /// <summary>
        /// Strings default to empty, so an absent name or serial serializes as "" rather than null.
        /// </summary>
        public string    ClientFirstName   { get; set; } = string.Empty;
        public string    ClientMidName     { get; set; } = string.Empty;
        public string    ClientLastName    { get; set; } = string.Empty;
        public string    SerialNumber      { get; set; } = string.Empty;
        public long      ClientId          { get; set; }
        public long      VehicleId         { get; set; }
        public int       JurisdictionId    { get; set; }
        public int       LocationId        { get; set; }
        /// <summary>
        /// The nullable members may be absent and then serialize as null, not as 0 or
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? NextServiceDate   { get; set; }
        public int?      UnitId            { get; set; }
        public int?      UnitTypeId        { get; set; }
        public int       AppointmentId     { get; set; }
        public int?      AppointmentTypeId { get; set; }

        /// <summary>The request as JSON, for the service log.</summary>
        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
