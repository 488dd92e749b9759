/*
 * Six US time zones, implicitly numbered 0 to 5; each Description gives the zone name and its
 * standard/daylight hour offsets, and Arizona has a single offset.
 */
using System.ComponentModel;

namespace PlusDomain;

public enum TimeZone
{
    [Description("Atlantic Standard Time -4/3hr")]
    AST,
    [Description("Eastern Standard Time -5/4hr")]
    EST,
    [Description("Central Standard Time -6/5hr")]
    CST,
    [Description("Mountain Standard Time -7/6hr ")]
    MST,
    [Description("Mountain Time-Arizona -7hr")]
    MT,
    [Description("Pacific Standard Time -8/7hr")]
    PST
}
