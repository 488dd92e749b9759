/*
 * Report statuses, with All as 0; no member has the value 5.
 */
namespace PlusDomain;

public enum ReportStatusID
{
    All = 0,
    Pending = 1,
    Approved = 2,
    Sent = 3,
    Exception = 4,
    Hidden = 6
}
