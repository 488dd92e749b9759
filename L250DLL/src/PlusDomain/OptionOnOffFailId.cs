/*
 * Five option states; only ServiceLockout and AllLockout carry Description display text.
 */
using System.ComponentModel;

namespace PlusDomain;

public enum OptionOnOffFailID
{
    Off = 0,
    On = 1,
    Fail = 2,
    [Description("Service Lockout")]
    ServiceLockout = 3,
    [Description("All Lockout")]
    AllLockout = 4
}
