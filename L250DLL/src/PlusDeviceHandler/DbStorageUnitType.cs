using System.Security.Cryptography;
using L250_DLL;
using static L250_DLL.Protocol;
using PlusDomain;

namespace PlusDeviceHandler
{
    public enum DbStorageUnitType
    {
        [System.ComponentModel.Description("default")]
        Default = 0, // just store it as is
        [System.ComponentModel.Description("seconds")]
        Seconds = 1, // seconds
        [System.ComponentModel.Description("minutes")]
        Minutes = 2, // seconds / 60                
        [System.ComponentModel.Description("hours")]
        Hours = 3,  // seconds / 3600
        [System.ComponentModel.Description("days")]
        Days = 4,   // seconds / 24*3600
        [System.ComponentModel.Description("mult10")]
        Mult10 = 5, // === (int)(in*10) ==    store as int to save space
        [System.ComponentModel.Description("mult1000")]
        Mult1000 = 6, // === (int)(in*1000) float input as int output which is as-is but has a decimal of 1000 implied    store as int to save space
        [System.ComponentModel.Description("DateTime1900Rule - convert to int - rule means if its in the past - its neg")]
        DateTime1900Rule = 7, // a date time rule that if the date is not in the past it will be stored as an int - if the date is in the past then it will be stored as a negative   
    }
}
