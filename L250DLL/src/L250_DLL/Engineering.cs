/*
 * Declares engineering calibration values as properties, grouped into V1 and V2 sets. Each
 * property except the preamble carries a UnifiedOption attribute that gives a stored option name,
 * a declared type and, for periods, a storage unit. The property's own C# type often differs from
 * the declared type, such as ushort or byte against int, float against double, and uint against
 * TimeSpan.
 */
using PlusDeviceHandler;
using System;

namespace L250_DLL
{
    public partial class Protocol
    {
        /// <summary>
        /// Options that are uploaded to the PAM as part of the upload in the InitModule,
        /// </summary>
        [UnifiedOptions]
        public partial class Engineering
        {
#region V1 Options
            /// <summary>
            /// Block preamble.
            /// </summary>
            public BlockPreamble preamble { get; set; }

            /// <summary>
            /// The stored option name differs from the property name throughout this class.
            /// Renaming a property leaves the stored name unchanged, but editing the attribute
            /// string changes it.
            /// </summary>
            [UnifiedOption("EngineeringSettingsVersion", typeof(int))]
            public ushort engineeringSettingVersion { get; set; }

            [UnifiedOption("BaselineLimitHigh", typeof(int))]
            public ushort baselineLimitHigh { get; set; }

            [UnifiedOption("BaselineLimitLow", typeof(int))]
            public ushort baselineLimitLow { get; set; }

            /// <summary>
            /// This is one of the signed values here. It can hold negative amounts, unlike the
            /// unsigned ushort baselines above it.
            /// </summary>
            [UnifiedOption("FcMaxBaselineCreepDuringBlowing", typeof(int))]
            public int maxBaselinCreepDuringBlow { get; set; }

            [UnifiedOption("MinBrac", typeof(int))]
            public byte minBrac { get; set; }

            [UnifiedOption("HumMinTone", typeof(int))]
            public byte humMinTone { get; set; }

            [UnifiedOption("HumMaxTone", typeof(int))]
            public byte humMaxTone { get; set; }

            [UnifiedOption("HumMaxVariation", typeof(int))]
            public byte humMaxVariation { get; set; }

            [UnifiedOption("HumMinQuality", typeof(int))]
            public uint humMinQuality { get; set; }
#endregion // V1 Settings

#region V2 Settings

            /// <summary>
            /// The two blow periods pass an extra argument of 1000 that the other TimeSpan options
            /// do not pass, while the property itself is a uint.
            /// </summary>
            [UnifiedOption("MinBlowPeriod", typeof(TimeSpan), DbStorageUnitType.Seconds, 1000)]
            public uint minBlowMs { get; set; }
            [UnifiedOption("MaxBlowPeriod", typeof(TimeSpan), DbStorageUnitType.Seconds, 1000)]
            public uint maxBlowMs { get; set; }
            [UnifiedOption("BlwpSucksMax", typeof(int))]
            public uint sucksMax { get; set; }
            [UnifiedOption("BlwpFlowMissesMax", typeof(int))]
            public uint flowMissMax { get; set; }
            [UnifiedOption("FlowSuckingThreshSetting", typeof(int))]
            public int suckThreshold { get; set; }
            [UnifiedOption("FlowBlowingThreshSetting", typeof(int))]
            public int blowThreshold { get; set; }
            /// <summary>
            /// This TimeSpan option, like the test interval after it, gives a Seconds unit and no
            /// extra argument.
            /// </summary>
            [UnifiedOption("CellHeaterLimitPeriod", typeof(TimeSpan), DbStorageUnitType.Seconds)]
            public uint cellHeaterLimitSec { get; set; }
            [UnifiedOption("TestIntervalPeriod", typeof(TimeSpan), DbStorageUnitType.Seconds)]
            public uint testIntervalSec { get; set; }
            [UnifiedOption("InputVoltageLowThreshold", typeof(double))]
            public float lowInputVoltageThresh { get; set; }
            /// <summary>
            /// This property has no access modifier, so it is private, unlike every other property
            /// in this class.
            /// </summary>
            [UnifiedOption("Unused", typeof(int))]
            float unused { get; set; }
            [UnifiedOption("CellTemperatureSetpoint", typeof(double))]
            public float cellTempSetPoint { get; set; }
            [UnifiedOption("CellMinTestTemperature", typeof(double))]
            public float cellMinTestTemp { get; set; }
            [UnifiedOption("CellMaxTestTemperature", typeof(double))]
            public float cellMaxTestTemp { get; set; }
            [UnifiedOption("MinMaintainTemp", typeof(double))]
            public float minMaintainTemp { get; set; }
            [UnifiedOption("SolenoidLoosenTemp", typeof(int))]
            public short solenoidLoosenTemp { get; set; }
            /// <summary>
            /// This is the only option here stored in Minutes. The migration period that follows
            /// uses Seconds.
            /// </summary>
            [UnifiedOption("AcsmTimeInStablePeriod", typeof(TimeSpan), DbStorageUnitType.Minutes)]
            public uint acsmTimeInStableMinutes { get; set; }
            [UnifiedOption("AcsmTimeInMigrationPeriod", typeof(TimeSpan), DbStorageUnitType.Seconds)]
            public uint acsmTimeinMigrationSec { get; set; }
            /// <summary>
            /// A single byte declared as int in its attribute.
            /// </summary>
            [UnifiedOption("BatterySaverSetting", typeof(int))]
            public byte batterySaverSetting { get; set; }
#endregion // V2 Settings

        }
    }
}
