/*
 * Two enums number the static data sets, base and location; each starts at All = 1, and later
 * members count up by one unless a value is given.
 */
namespace PlusDomain;

public enum StaticDataBase
{
    All = 1,
    AdjustmentType,
    Country,
    EventLogCode,
    NameSuffix,
    PaymentType,
    ProgramType,
    State,
    VehicleMake,
    Jurisdiction,
    EventLogServiceXREF,
    Region,
    StateOption,
    StateProgram,
    ReplacementCode,
    HearAbout,
    AdministrativeFee,
    ProgramTypeDefault,
    Language,
    PreferredContact,
    MobileCarrier,
    /// <summary>
    /// The explicit 23 leaves 22 unnamed, after MobileCarrier at 21; the members that follow run
    /// from 24 to 27.
    /// </summary>
    DateUnit = 23,
    EngineRunType,
    MonitorDiscount,
    FeeGroupType,
    RegionRules
}

public enum StaticDataLocation
{
    All = 1,
    BayClosing,
    BayNormalHour,
    FeeGroup,
    Fee,
    Install,
    InvoiceTax,
    Location,
    OptionSettings,
    /// <summary>
    /// Report is 11 and ReportXref is 13, so 10 and 12 name nothing; ServiceFee follows at 14.
    /// </summary>
    Report = 11,
    ReportXref = 13,
    ServiceFee,
    SystemMessage,
    Unit,
    ClientDLNum,
    Promo,
    JurisdictionOption,
    ClientMonitor,
    Monitor,
    Referral,
    InvoicePrompt,
    FirmwareRevisionXref
}
