/*
 * Declares two attributes: a class-level marker, and a property-level tag that records a device
 * option name with a database value type, storage unit and integer scalar.
 */
using System;

namespace PlusDeviceHandler
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class UnifiedOptionsAttribute : Attribute
    {
        public UnifiedOptionsAttribute() { }
    }

    /// <summary>
    /// AllowMultiple defaults to false here, so each property can carry at most one option mapping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnifiedOptionAttribute : Attribute
    {
        public string DeviceOptionName { get; set; }
        public Type DbValueType { get; set; }
        public DbStorageUnitType DbValueUnit { get; set; }
        public int Scalar { get; set; }

        /// <summary>
        /// When omitted, the unit is DbStorageUnitType.Default and the scalar is 1.
        /// </summary>
        public UnifiedOptionAttribute(string name, Type dbValueType,
                                      DbStorageUnitType dbValueUnit = DbStorageUnitType.Default,
                                      int scalar = 1)
        {
            DeviceOptionName = name;
            DbValueType = dbValueType;
            DbValueUnit = dbValueUnit;
            Scalar = scalar;
        }
    }
}
