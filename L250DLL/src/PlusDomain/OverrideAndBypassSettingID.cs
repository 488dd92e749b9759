/*
 * Override and bypass settings: 3 enables both, matching 1 | 2.
 */
namespace PlusDomain;

public enum OverrideAndBypassSettingID
{
    OverrideAndBypassDisabled = 0,
    OverrideOnlyEnabled = 1,
    BypassOnlyEnabled = 2,
    OverrideAndBypassEnabled = 3,
}
