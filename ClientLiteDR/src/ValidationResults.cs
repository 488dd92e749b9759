/*
 * Defines mutable result records, one per pre-install check, all deriving from an abstract base
 * that holds the success flag, message, errors and warnings. Each derived record adds the facts
 * its check found, and its defaults keep strings non-null and collections empty rather than null.
 */
using ClientLiteDR.Data;
using ClientLiteDR.Models;

namespace ClientLiteDR
{
    /* ------------ base ------------ */
    public abstract record BaseResult
    {
        public bool   Success { get; set; }
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// These start as new lists, so callers can add errors or warnings without null checks; a
        /// copy made with a record 'with' expression shares the same list instances.
        /// </summary>
        public List<string> Errors   { get; set; } = new();
        public List<string> Warnings { get; set; } = new();
    }

    /* ------------ validate_unit ------------ */
    public sealed record UnitValidationResult : BaseResult
    {
        public bool   UnitExists           { get; set; }
        public bool   UnitTypeMatches      { get; set; }
        /// <summary>
        /// Both descriptions default to "Unknown", so output still has text when a unit was not
        /// found.
        /// </summary>
        public string UnitTypeDescription  { get; set; } = "Unknown";
        public string ActualUnitTypeDescription { get; set; } = "Unknown";
    }

    /* ------------ check_recall_status ------------ */
    public sealed record RecallStatusResult : BaseResult
    {
        public bool    IsRecalled             { get; set; }
        public bool    ForceRecallByFirmware  { get; set; }
        public string? RecallReason           { get; set; }
    }

    /* ------------ check_client_eligibility ------------ */
    public sealed record ClientEligibilityResult : BaseResult
    {
        public bool   ClientExistsInJurisdiction { get; set; }
        public bool   ClientEligibleForService   { get; set; }
        /// <summary>
        /// Typed as object, so consumers must cast or serialize it; it stays null unless set.
        /// </summary>
        public object? ServiceStartData          { get; set; }

        /// <summary>
        /// Defaults to an empty array, so enumerating it is safe when no installs were attached.
        /// </summary>
        public IEnumerable<InstallationRecord> ExistingInstalls { get; set; }
            = Array.Empty<InstallationRecord>();
    }

    /* ------------ check_installation_status ------------ */
    public sealed record InstallationStatusResult : BaseResult
    {
        public bool    HasExistingInstallation     { get; set; }
        public bool    SerialMatchesInstallation   { get; set; }
        public string? InstalledSerial             { get; set; }
        /// <summary>
        /// Nullable so a missing installation can be shown without placeholder values.
        /// </summary>
        public long?   InstalledVehicleId          { get; set; }
        public DateTime? InstallationDate          { get; set; }
    }

    /* ------------ check_device_availability ------------ */
    public sealed record DeviceAvailabilityResult : BaseResult
    {
        public bool   DeviceAvailableForInstall { get; set; }
        public bool   DeviceCurrentlyInstalled  { get; set; }
        public string InstallationDetails       { get; set; } = string.Empty;
        /// <summary>
        /// Starts as Unknown until a check assigns a status.
        /// </summary>
        public AvailabilityStatus Status        { get; set; } = AvailabilityStatus.Unknown;
    }
}
