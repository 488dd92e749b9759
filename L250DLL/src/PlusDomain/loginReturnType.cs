/*
 * Login outcome codes run from -7 to 2, and only Passed and Updated are positive; seven members
 * carry Description message text, while NoLoginDatFile, Passed and Updated carry none.
 */
using System.ComponentModel;

namespace PlusDomain;

public enum LoginReturnType
{
    NoLoginDatFile = -7,
    [Description("Please change your password")]
    MustChangePW = -6,
    [Description("Next invalid login will lock your account")]
    WarningNextLock = -5,
    [Description("Update Failed")]
    Update_Failed = -4,
    [Description("Your login is locked")]
    Locked = -3,
    [Description("Your login has expired")]
    Expired = -2,
    [Description("Your password will expire soon")]
    Warning = -1,
    [Description("Username/Password failed")]
    Failed = 0,
    Passed = 1,
    Updated = 2
}
