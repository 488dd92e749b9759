using System.Text.Json.Serialization;

namespace ClientLiteDR.Models;

/// <summary>
/// Represents a device installation in a vehicle.
/// </summary>
public sealed record InstallationRecord
{
    /// <summary>Unique installation ID.</summary>
    public int InstallID { get; set; }

    /// <summary>Installation type ID.</summary>
    public int InstallTypeID { get; set; }

    /// <summary>Installation date (UTC).</summary>
    public DateTime? InstDate { get; set; }

    /// <summary>Next service date (UTC).</summary>
    public DateTime? NextSvcDT { get; set; }

    /// <summary>Old vehicle ID (for vehicle changes).</summary>
    public long? OldVehicleID { get; set; }

    /// <summary>Removal date (UTC) - null if still installed.</summary>
    public DateTime? RemDate { get; set; }

    /// <summary>Device serial number.</summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>Database unit ID.</summary>
    public int UnitID { get; set; }

    /// <summary>Vehicle ID this device is installed in.</summary>
    public long VehicleID { get; set; }

    /// <summary>Device type abbreviation.</summary>
    public string DeviceType { get; set; } = string.Empty;

    /// <summary>Computed: is this installation currently active?</summary>
    [JsonIgnore]
    public bool IsActive => RemDate == null;

    /// <summary>Computed: how long has the device been installed?</summary>
    [JsonIgnore]
    public TimeSpan? InstallationDuration =>
        InstDate.HasValue
            ? (RemDate ?? DateTime.UtcNow) - InstDate.Value
            : null;
}
