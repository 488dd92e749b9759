/*
 * Models several device data blocks (engineering settings, a factory serial number, dates, a text
 * flex field and calibration results) as objects that convert to and from the bytes of a packet's
 * block. Each ParseBlock walks pkt.block with one running offset, reading a preamble first and
 * then every field in a fixed order. Each ToByteArray writes the same fields in the same order
 * with BinaryWriter, so the two must be changed together. The preamble's layout number decides
 * which trailing engineering fields are read or written and how much zero padding follows.
 * ToString lists every public property through reflection, and the Equals methods compare those
 * strings. FlexField alone keeps state across calls, joining consecutive 500-byte blocks until
 * GetFullString decodes them as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace L250_DLL
{
	public partial class Protocol
	{

		/// <summary>
		/// Device Engineering
		/// </summary>
		/// 
		public partial class Engineering
		{
			/// <summary>
			/// Sent as one byte, with each member's underlying value counting 5% steps up from 20%.
			/// CAL_TABLE_INT_PERCENT_85 is value 13 (20 + 5 × 13 = 85), and CAL_TABLE_ENTRIES_MAX,
			/// value 16, counts the entries rather than naming a percentage.
			/// </summary>
			public enum CalibrationIntegrationPercent
			{
				CAL_TABLE_INT_PERCENT_20,           //!< Variance of 20%
				CAL_TABLE_INT_PERCENT_25,           //!< Variance of 25%
				CAL_TABLE_INT_PERCENT_30,           //!< Variance of 30%
				CAL_TABLE_INT_PERCENT_35,           //!< Variance of 35%
				CAL_TABLE_INT_PERCENT_40,           //!< Variance of 40%
				CAL_TABLE_INT_PERCENT_45,           //!< Variance of 45%
				CAL_TABLE_INT_PERCENT_50,           //!< Variance of 50%
				CAL_TABLE_INT_PERCENT_55,           //!< Variance of 55%
				CAL_TABLE_INT_PERCENT_60,           //!< Variance of 60%
				CAL_TABLE_INT_PERCENT_65,           //!< Variance of 65%
				CAL_TABLE_INT_PERCENT_70,           //!< Variance of 70%
				CAL_TABLE_INT_PERCENT_75,           //!< Variance of 75%
				CAL_TABLE_INT_PERCENT_80,           //!< Variance of 80%
				CAL_TABLE_INT_PERCENT_85,           //!< Variance of 85%
				CAL_TABLE_INT_PERCENT_90,           //!< Variance of 90%
				CAL_TABLE_INT_PERCENT_95,           //!< Variance of 95%
				CAL_TABLE_ENTRIES_MAX
			}

			/// <summary>
			/// Written and read as a single byte. ParseBlock casts whatever byte arrives, so a
			/// value above 3 leaves the property holding an unnamed enum value rather than failing.
			/// </summary>
			public enum ManufacturingConfig
			{
				/// <summary>
				/// Value 0, so a zero byte in the block decodes to UNKNOWN.
				/// </summary>
				UNKNOWN,
				CYDEZO,
				ALREMEX,
				GUARDIAN
			}


			/// <summary>
			/// Each UnifiedOption attribute ties a property to a named option of PlusDeviceHandler;
			/// ParseBlock, ToByteArray and ToString work on the properties themselves, not on those
			/// names.
			/// </summary>
			[PlusDeviceHandler.UnifiedOption("ManufacturerList", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public ManufacturingConfig L250_manufacturingConfig { get; set; }

			[PlusDeviceHandler.UnifiedOption("FullResponseCaptureEnable", typeof(Boolean), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public bool fullResponseCapture { get; set; }
			

			[PlusDeviceHandler.UnifiedOption("BreathVolumeCoorelationConst", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float breathVolumeCorrelationConst { get; set; }

			[PlusDeviceHandler.UnifiedOption("BreathVolumeExponent", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float breathVolumeExponent { get; set; }

			[PlusDeviceHandler.UnifiedOption("MaxBrac", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float maxBrac { get; set; }

            [PlusDeviceHandler.UnifiedOption("CalIntegrationPercentList", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public CalibrationIntegrationPercent calIntegrationPercent { get; set; }

            [PlusDeviceHandler.UnifiedOption("BracOffsetGlobal", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public float bracOffset { get; set; }

            [PlusDeviceHandler.UnifiedOption("ReverseSolenoidDirectionEnable", typeof(Boolean), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public bool reverseSolenoid { get; set; }

            [PlusDeviceHandler.UnifiedOption("nominalBreathTemp", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float nominalBreathTemp { get; set; }

			[PlusDeviceHandler.UnifiedOption("lowBreathTempWindow", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float lowBreathTempWindow { get; set; }

			[PlusDeviceHandler.UnifiedOption("medBreathTempWindow", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float medBreathTempWindow { get; set; }

			[PlusDeviceHandler.UnifiedOption("highBreathTempWindow", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float highBreathTempWindow { get; set; }

			[PlusDeviceHandler.UnifiedOption("belowNomLowBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float belowNomLowBreathTempDelta { get; set; }

			[PlusDeviceHandler.UnifiedOption("belowNomMedBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float belowNomMedBreathTempDelta { get; set; }

			[PlusDeviceHandler.UnifiedOption("belowNomHighBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float belowNomHighBreathTempDelta { get; set; }

			[PlusDeviceHandler.UnifiedOption("aboveNomLowBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float aboveNomLowBreathTempDelta { get; set; }

			[PlusDeviceHandler.UnifiedOption("aboveNomMedBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float aboveNomMedBreathTempDelta { get; set; }

			[PlusDeviceHandler.UnifiedOption("aboveNomHighBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
			public float aboveNomHighBreathTempDelta { get; set; }

            [PlusDeviceHandler.UnifiedOption("divergingBreathTempDelta", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public float divergingBreathTempDelta { get; set; }

            [PlusDeviceHandler.UnifiedOption("SolenoidThreshold", typeof(double), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public float solenoidThreshhold { get; set; }

            [PlusDeviceHandler.UnifiedOption("baselineEmiLimit", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public byte baselineEmiLimit { get; set; }

            [PlusDeviceHandler.UnifiedOption("emiNumSlopeAvg", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public byte emiNumSlopeAvg { get; set; }

            [PlusDeviceHandler.UnifiedOption("emiNumBadCount", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public byte emiNumBadCount { get; set; }

            [PlusDeviceHandler.UnifiedOption("emiMinDeviation", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public byte emiMinDeviation { get; set; }

            [PlusDeviceHandler.UnifiedOption("emiPercentDeviationAllowed", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public ushort emiPercentDeviationAllowed { get; set; }

			/// <summary>
			/// Cached list of the instance's public properties, filled on the first ToString call
			/// and reused after. GetType gives the runtime type, so a PamV3Engineering instance
			/// lists the same inherited properties.
			/// </summary>
			private System.Reflection.PropertyInfo[]? _PropertyInfos = null;


            /// <summary>
            /// Sets up a layout-10 block with declared length 192 and a full set of defaults, so a
            /// fresh object serializes every optional section plus the layout-10 padding. By the
            /// widths ParseBlock reads, the body after the preamble is 104 fixed bytes, 1 for
            /// layout 8, 44 for layout 9 and 36 for layout 10, 185 in all. Factory's length of 11
            /// for a preamble plus a 4-byte serial implies a 7-byte preamble, giving 192.
            /// </summary>
            public Engineering()
			{
				preamble = new BlockPreamble();
				preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_HANDSET_ENGINEERING;
				preamble.layout = 10;
				preamble.length = 192;

				// This version number is separate from the layout; only preamble.layout steers
				// ParseBlock and ToByteArray.
				engineeringSettingVersion = 8;
				baselineLimitHigh = 400;
				baselineLimitLow = 50;
				maxBaselinCreepDuringBlow = 300;
				minBrac = 60;
				humMinTone = 15;
				humMaxTone = 50;
				humMaxVariation = 1;
				humMinQuality = 80;
				minBlowMs = 1000;
				maxBlowMs = 10000;
				sucksMax = 10;
				flowMissMax = 10;
				suckThreshold = -25000;
				blowThreshold = 25000;
				cellHeaterLimitSec = 300;
				testIntervalSec = 60;
				lowInputVoltageThresh = 10.5f;
				unused = 2.5f;
				cellTempSetPoint = 45.0f;
				cellMinTestTemp = 11.0f;
				cellMaxTestTemp = 90.0f;
				minMaintainTemp = 45.0f;
				solenoidLoosenTemp = -5;
				acsmTimeInStableMinutes = 60;
				acsmTimeinMigrationSec = 45;
				batterySaverSetting = 9;
				L250_manufacturingConfig = ManufacturingConfig.CYDEZO;
				fullResponseCapture = false;
				breathVolumeCorrelationConst = 12500.0F;
				breathVolumeExponent = 0.5f;
				maxBrac = 2500.0F;
				// Stored on the wire as byte 13.
				calIntegrationPercent = CalibrationIntegrationPercent.CAL_TABLE_INT_PERCENT_85;
                bracOffset = 0.0F;

                reverseSolenoid = false;
                nominalBreathTemp = 35.0f;
                lowBreathTempWindow = 3.0f;
                medBreathTempWindow = 5.0f;
                highBreathTempWindow = 10.0f;
                belowNomLowBreathTempDelta = 0.15f;
                belowNomMedBreathTempDelta = 0.4f;
                belowNomHighBreathTempDelta = 1.0f;
                aboveNomLowBreathTempDelta = 0.1f;
                aboveNomMedBreathTempDelta = 0.2f;
                aboveNomHighBreathTempDelta = 0.5f;
                divergingBreathTempDelta = 3.0f;
                solenoidThreshhold = 455;
                baselineEmiLimit = 0;
                emiNumSlopeAvg = 10;
                emiNumBadCount = 10;
                emiMinDeviation = 25;
                // The only two-byte EMI setting; the other four are single bytes and so are capped
                // at 255.
                emiPercentDeviationAllowed = 320;
            }
			/// <summary>
			/// Copies every setting value from eng but assigns its preamble by reference.
			/// BlockPreamble is a class (Factory changes members of its preamble property, which a
			/// struct returned from a property would not allow), so both objects share one
			/// preamble. A change to its layout or length through either object is seen by both.
			/// The property cache is not copied and is rebuilt on first ToString; a null eng throws
			/// at its first access.
			/// </summary>
			public Engineering(Engineering eng)
			{
				preamble = eng.preamble;
				engineeringSettingVersion = eng.engineeringSettingVersion;
				baselineLimitHigh = eng.baselineLimitHigh;
				baselineLimitLow = eng.baselineLimitLow;
				maxBaselinCreepDuringBlow = eng.maxBaselinCreepDuringBlow;
				minBrac = eng.minBrac;
				humMinTone = eng.humMinTone;
				humMaxTone = eng.humMaxTone;
				humMaxVariation = eng.humMaxVariation;
				humMinQuality = eng.humMinQuality;
				minBlowMs = eng.minBlowMs;
				maxBlowMs = eng.maxBlowMs;
				sucksMax = eng.sucksMax;
				flowMissMax = eng.flowMissMax;
				suckThreshold = eng.suckThreshold;
				blowThreshold = eng.blowThreshold;
				cellHeaterLimitSec = eng.cellHeaterLimitSec;
				testIntervalSec = eng.testIntervalSec;
				lowInputVoltageThresh = eng.lowInputVoltageThresh;
				unused = eng.unused;
				cellTempSetPoint = eng.cellTempSetPoint;
				cellMinTestTemp = eng.cellMinTestTemp;
				cellMaxTestTemp = eng.cellMaxTestTemp;
				minMaintainTemp = eng.minMaintainTemp;
				solenoidLoosenTemp = eng.solenoidLoosenTemp;
				acsmTimeInStableMinutes = eng.acsmTimeInStableMinutes;
				acsmTimeinMigrationSec = eng.acsmTimeinMigrationSec;
				batterySaverSetting = eng.batterySaverSetting;
				L250_manufacturingConfig = eng.L250_manufacturingConfig;
				fullResponseCapture = eng.fullResponseCapture;
				breathVolumeCorrelationConst = eng.breathVolumeCorrelationConst;
				breathVolumeExponent = eng.breathVolumeExponent;
				maxBrac = eng.maxBrac;
				calIntegrationPercent = eng.calIntegrationPercent;
				bracOffset = eng.bracOffset;
				reverseSolenoid = eng.reverseSolenoid;
                nominalBreathTemp = eng.nominalBreathTemp;
                lowBreathTempWindow = eng.lowBreathTempWindow;
                medBreathTempWindow = eng.medBreathTempWindow;
                highBreathTempWindow = eng.highBreathTempWindow;
                belowNomLowBreathTempDelta = eng.belowNomLowBreathTempDelta;
                belowNomMedBreathTempDelta = eng.belowNomMedBreathTempDelta;
                belowNomHighBreathTempDelta = eng.belowNomHighBreathTempDelta;
                aboveNomLowBreathTempDelta = eng.aboveNomLowBreathTempDelta;
                aboveNomMedBreathTempDelta = eng.aboveNomMedBreathTempDelta;
                aboveNomHighBreathTempDelta = eng.aboveNomHighBreathTempDelta;
                divergingBreathTempDelta = eng.divergingBreathTempDelta;
                solenoidThreshhold = eng.solenoidThreshhold;
                baselineEmiLimit = eng.baselineEmiLimit;
                emiNumSlopeAvg = eng.emiNumSlopeAvg;
                emiNumBadCount = eng.emiNumBadCount;
                emiMinDeviation = eng.emiMinDeviation;
                emiPercentDeviationAllowed = eng.emiPercentDeviationAllowed;
            }

			/// <summary>
			/// Reads fields from pkt.block in wire order, passing one offset i by reference to each
			/// helper. The preamble comes first so its layout is known before the optional
			/// sections, and the order and widths here must match ToByteArray exactly. Fields
			/// absent from an older layout are not read and keep whatever value the object already
			/// held. For example, a layout-8 block stops after reverseSolenoid, so the
			/// breath-temperature and EMI settings keep their constructor defaults.
			/// </summary>
			public void ParseBlock(ref GenericPkt pkt)
			{
				int i = 0;
				preamble.Parse(ref pkt.block, ref i);
				engineeringSettingVersion = ParseUInt16(ref pkt.block, ref i);
				baselineLimitHigh = ParseUInt16(ref pkt.block, ref i);
				baselineLimitLow = ParseUInt16(ref pkt.block, ref i);
				maxBaselinCreepDuringBlow = ParseInt32(ref pkt.block, ref i);
				minBrac = ParseByte(ref pkt.block, ref i);
				humMinTone = ParseByte(ref pkt.block, ref i);
				humMaxTone = ParseByte(ref pkt.block, ref i);
				humMaxVariation = ParseByte(ref pkt.block, ref i);
				humMinQuality = ParseUInt32(ref pkt.block, ref i);
				minBlowMs = ParseUInt32(ref pkt.block, ref i);
				maxBlowMs = ParseUInt32(ref pkt.block, ref i);
				sucksMax = ParseUInt32(ref pkt.block, ref i);
				flowMissMax = ParseUInt32(ref pkt.block, ref i);
				suckThreshold = ParseInt32(ref pkt.block, ref i);
				blowThreshold = ParseInt32(ref pkt.block, ref i);
				cellHeaterLimitSec = ParseUInt32(ref pkt.block, ref i);
				testIntervalSec = ParseUInt32(ref pkt.block, ref i);
				lowInputVoltageThresh = ParseFloat(ref pkt.block, ref i);
				unused = ParseFloat(ref pkt.block, ref i);
				cellTempSetPoint = ParseFloat(ref pkt.block, ref i);
				cellMinTestTemp = ParseFloat(ref pkt.block, ref i);
				cellMaxTestTemp = ParseFloat(ref pkt.block, ref i);
				minMaintainTemp = ParseFloat(ref pkt.block, ref i);
				solenoidLoosenTemp = ParseInt16(ref pkt.block, ref i);
				acsmTimeInStableMinutes = ParseUInt32(ref pkt.block, ref i);
				acsmTimeinMigrationSec = ParseUInt32(ref pkt.block, ref i);
				batterySaverSetting = ParseByte(ref pkt.block, ref i);
				L250_manufacturingConfig = (ManufacturingConfig)ParseByte(ref pkt.block, ref i);
				fullResponseCapture = ParseBool(ref pkt.block, ref i);
				breathVolumeCorrelationConst = ParseFloat(ref pkt.block, ref i);
				breathVolumeExponent = ParseFloat(ref pkt.block, ref i);
				maxBrac = ParseFloat(ref pkt.block, ref i);
				calIntegrationPercent = (CalibrationIntegrationPercent)ParseByte(ref pkt.block, ref i);
				bracOffset = ParseFloat(ref pkt.block, ref i);

				// Layouts 8 and above carry one more bool for reverseSolenoid.
				if (preamble.layout >= 8)
					reverseSolenoid = ParseBool(ref pkt.block, ref i);
				// Layouts 9 and above add eleven floats (44 bytes) of breath-temperature settings.
				if (preamble.layout >= 9)
				{
					nominalBreathTemp	= ParseFloat(ref pkt.block, ref i);
					lowBreathTempWindow	= ParseFloat(ref pkt.block, ref i);
					medBreathTempWindow	= ParseFloat(ref pkt.block, ref i);
					highBreathTempWindow = ParseFloat(ref pkt.block, ref i);
					belowNomLowBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					belowNomMedBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					belowNomHighBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					aboveNomLowBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					aboveNomMedBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					aboveNomHighBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					divergingBreathTempDelta = ParseFloat(ref pkt.block, ref i);
					// solenoidThreshhold sits at the same offset in layouts 9 and 10, right after
					// divergingBreathTempDelta. Layout 9 reads it here, while layouts 10 and above
					// read it at the start of the next section; the == 9 test keeps it from being
					// read twice.
					if (preamble.layout == 9)
					{
						solenoidThreshhold = ParseFloat(ref pkt.block, ref i);
					}
				}
				// Layouts 10 and above carry the solenoid threshold and the EMI settings: a float,
				// four bytes and a ushort, 10 bytes in all.
				if(preamble.layout >= 10)
				{
					solenoidThreshhold = ParseFloat(ref pkt.block, ref i);
					baselineEmiLimit = ParseByte(ref pkt.block, ref i);
					emiNumSlopeAvg = ParseByte(ref pkt.block, ref i);
					emiNumBadCount = ParseByte(ref pkt.block, ref i);
					emiMinDeviation = ParseByte(ref pkt.block, ref i);
					emiPercentDeviationAllowed = ParseUInt16(ref pkt.block, ref i);
				}
			}


			/// <summary>
			/// Serializes the preamble and every field with BinaryWriter, which writes each value
			/// little-endian at its C# type's size, so each field's declared type must match the
			/// width ParseBlock reads for it. The optional sections follow the same layout tests as
			/// ParseBlock. Zero padding follows the last field for layouts 9 and 10 only. The
			/// preamble's length is written as stored, not recomputed from what is written.
			/// </summary>
			public byte[] ToByteArray()
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);

				bw.Write(preamble.ToByteArray());
				bw.Write(engineeringSettingVersion);
				bw.Write(baselineLimitHigh);
				bw.Write(baselineLimitLow);
				bw.Write(maxBaselinCreepDuringBlow);
				bw.Write(minBrac);
				bw.Write(humMinTone);
				bw.Write(humMaxTone);
				bw.Write(humMaxVariation);
				bw.Write(humMinQuality);
				bw.Write(minBlowMs);
				bw.Write(maxBlowMs);
				bw.Write(sucksMax);
				bw.Write(flowMissMax);
				bw.Write(suckThreshold);
				bw.Write(blowThreshold);
				bw.Write(cellHeaterLimitSec);
				bw.Write(testIntervalSec);
				bw.Write(lowInputVoltageThresh);
				bw.Write(unused);
				bw.Write(cellTempSetPoint);
				bw.Write(cellMinTestTemp);
				bw.Write(cellMaxTestTemp);
				bw.Write(minMaintainTemp);
				bw.Write(solenoidLoosenTemp);
				bw.Write(acsmTimeInStableMinutes);
				bw.Write(acsmTimeinMigrationSec);
				bw.Write(batterySaverSetting);
				// Enums are cast to byte so each takes one byte, matching the ParseByte calls that
				// read them.
				bw.Write((byte)L250_manufacturingConfig);
				bw.Write(fullResponseCapture);
				bw.Write(breathVolumeCorrelationConst);
				bw.Write(breathVolumeExponent);
				bw.Write(maxBrac);
				bw.Write((byte)calIntegrationPercent);
				bw.Write(bracOffset);
				if (preamble.layout >= 8)
					bw.Write(reverseSolenoid);
				if(preamble.layout >= 9)
				{
					bw.Write(nominalBreathTemp);
					bw.Write(lowBreathTempWindow);
					bw.Write(medBreathTempWindow);
					bw.Write(highBreathTempWindow);
					bw.Write(belowNomLowBreathTempDelta);
					bw.Write(belowNomMedBreathTempDelta);
					bw.Write(belowNomHighBreathTempDelta);
					bw.Write(aboveNomLowBreathTempDelta);
					bw.Write(aboveNomMedBreathTempDelta);
					bw.Write(aboveNomHighBreathTempDelta);
					bw.Write(divergingBreathTempDelta);
					if (preamble.layout == 9)
					{
						bw.Write(solenoidThreshhold);
						// Layout 9 ends with the 4-byte threshold and 28 zero bytes, 32 bytes
						// after divergingBreathTempDelta.
						byte[] temp = new byte[28];
						bw.Write(temp);
					}
				}
				if (preamble.layout >= 10)
				{
					bw.Write(solenoidThreshhold);
					bw.Write(baselineEmiLimit);
					bw.Write(emiNumSlopeAvg);
					bw.Write(emiNumBadCount);
					bw.Write(emiMinDeviation);
					bw.Write(emiPercentDeviationAllowed);
					// Layout 10 appends 26 zero bytes after this section's 10 bytes; layouts above
					// 10 get no padding.
					if (preamble.layout == 10)
					{
                        byte[] temp = new byte[26];
                        bw.Write(temp);
                    }
				}
				// ToArray returns only the bytes written, not the stream's spare capacity.
				return ms.ToArray();
			}

			/// <summary>
			/// Two objects count as equal when their ToString texts match, meaning every public
			/// property renders the same name and text in the same order; a null argument gives
			/// false. This is an overload, not an override of object.Equals, so == and collections
			/// do not use it.
			/// </summary>
			public bool Equals(ref Engineering eng)
			{
				if (eng == null)
					return false;
				if (this.ToString() == eng.ToString())
					return true;
				return false;
			}

			/// <summary>
			/// Builds one "Name: value" line per public property by reflection. For any value that
			/// is a collection but not a string, it adds one indexed line per item, so a byte array
			/// {7, 9} adds "0: 7" and "1: 9" beneath its own line. A dashed line closes the text.
			/// Only properties appear, so values not exposed as public properties never affect the
			/// output or Equals.
			/// </summary>
			public override string ToString()
			{
				if (_PropertyInfos == null)
					_PropertyInfos = this.GetType().GetProperties();

				var sb = new StringBuilder();

				foreach (var info in _PropertyInfos)
				{
					// A null value is replaced by the text (null) so the ToString call below
					// cannot fail on it.
					var value = info.GetValue(this, null) ?? "(null)";
					sb.AppendLine(info.Name + ": " + value.ToString());
					if (value is System.Collections.IEnumerable && !(value is string))
					{
						int count = 0;
						foreach (var item in value as System.Collections.IEnumerable)
							sb.AppendLine((count++) + ": " + item.ToString());
					}
				}
				sb.AppendLine("----------------------------------------------------------------------");

				return sb.ToString();
			}
		}

		/// <summary>
		/// PAM V3 Engineering uses All Data from L250 Engineering
		/// Same Data Protocol - Different Representation
		/// </summary>
		public class PamV3Engineering : Engineering
        {
			/// <summary>
			/// Only the parameterless constructor exists, so a PamV3Engineering starts from the
			/// same layout-10 defaults and uses the inherited parsing, serialization and comparison
			/// unchanged.
			/// </summary>
			public PamV3Engineering():
				base()
			{
			}
		}



		/// <summary>
		/// Factory Data on Device
		/// </summary>
		public class Factory
		{
			/// <summary>
			/// Declared block length: the preamble plus the 4-byte serial number. BlockSize returns
			/// this constant, not a value read from a parsed preamble.
			/// </summary>
			private const ushort blockLength = 11;

			public BlockPreamble preamble { get; set; }
			public uint serialNumber { get; set; }
			private System.Reflection.PropertyInfo[]? _PropertyInfos = null;


			public Factory()
			{
				preamble = new BlockPreamble();
				preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_FACTORY;
				preamble.layout = 0;
				preamble.length = blockLength;
			}

			/// <summary>
			/// Reads the preamble and then a 4-byte serial number; bytes past those are not read.
			/// </summary>
			public void ParseBlock(ref GenericPkt pkt)
			{
				int i = 0;
				preamble.Parse(ref pkt.block, ref i);
				serialNumber = ParseUInt32(ref pkt.block, ref i);
			}

			/// <summary>
			/// Writes the preamble and the serial as a little-endian uint, the inverse of
			/// ParseBlock.
			/// </summary>
			public byte[] ToByteArray()
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);

				bw.Write(preamble.ToByteArray());
				bw.Write(serialNumber);

				return ms.ToArray();
			}

			public ushort BlockSize()
			{
				return blockLength;
			}

			/// <summary>
			/// Same reflection listing as Engineering.ToString; the cache here holds Factory's own
			/// properties.
			/// </summary>
			public override string ToString()
			{
				if (_PropertyInfos == null)
					_PropertyInfos = this.GetType().GetProperties();

				var sb = new StringBuilder();

				foreach (var info in _PropertyInfos)
				{
					var value = info.GetValue(this, null) ?? "(null)";
					sb.AppendLine(info.Name + ": " + value.ToString());
					if (value is System.Collections.IEnumerable && !(value is string))
					{
						int count = 0;
						foreach (var item in value as System.Collections.IEnumerable)
							sb.AppendLine((count++) + ": " + item.ToString());
					}
				}
				sb.AppendLine("----------------------------------------------------------------------");

				return sb.ToString();
			}
		}

		

		/// <summary>
		/// Dates on Device
		/// </summary>
		public class Dates
		{
			/// <summary>
			/// Declared block length of 26: the preamble, three DateTime250 values and one bool
			/// byte, as ToByteArray writes them.
			/// </summary>
			private ushort blockSize = 26;

			public BlockPreamble preamble { get; set; }
			public DateTime250 currentDate { get; set; }
			public DateTime250 serviceDate { get; set; }
			public bool transferDates { get; set; }
			public DateTime250 nextAppointmentDate { get; set; }
			private System.Reflection.PropertyInfo[]? _PropertyInfos = null;

			/// <summary>
			/// Creates three separate DateTime250 objects so ParseBlock can fill each one in place.
			/// Layout 4 is the lowest layout whose nextAppointmentDate Equals compares.
			/// </summary>
			public Dates()
			{
				preamble = new BlockPreamble();
				currentDate = new DateTime250();
				serviceDate = new DateTime250();
				nextAppointmentDate = new DateTime250();

				preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_DATES;
				preamble.length = blockSize;
				preamble.layout = 4;
			}
			/// <summary>
			/// Copies by plain assignment, so the new object shares the source's preamble object.
			/// </summary>
			public Dates(Dates dates)
			{
				preamble = dates.preamble;
				currentDate = dates.currentDate;
				serviceDate = dates.serviceDate;
				transferDates = dates.transferDates;
				nextAppointmentDate = dates.nextAppointmentDate;
			}


			/// <summary>
			/// Reads the preamble, current date, service date, transfer flag and next-appointment
			/// date in that order, each date parsing itself from the shared offset. Unlike
			/// Engineering, nothing here depends on the layout, so nextAppointmentDate is read for
			/// every layout.
			/// </summary>
			public void ParseBlock(ref GenericPkt pkt)
			{
				int i = 0;
				preamble.Parse(ref pkt.block, ref i);
				currentDate.Parse(ref pkt.block, ref i);
				serviceDate.Parse(ref pkt.block, ref i);
				transferDates = ParseBool(ref pkt.block, ref i);
				nextAppointmentDate.Parse(ref pkt.block, ref i);
			}

			/// <summary>
			/// Mirrors ParseBlock field for field; BinaryWriter writes transferDates as a single
			/// byte.
			/// </summary>
			public byte[] ToByteArray()
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);

				bw.Write(preamble.ToByteArray());
				bw.Write(currentDate.ToByteArray());
				bw.Write(serviceDate.ToByteArray());
				bw.Write(transferDates);
				bw.Write(nextAppointmentDate.ToByteArray());

				return ms.ToArray();
			}

			/// <summary>
			/// Compares ToString texts like Engineering.Equals. When the argument's layout is below
			/// 4, both objects' nextAppointmentDate are first replaced by dates built from six
			/// zeros, so that field cannot cause a mismatch. The original references are put back
			/// before returning. Only the argument's layout is checked, not this object's.
			/// </summary>
			public bool Equals(ref Dates dates)
			{
				if (dates == null)
					return false;
				// Saved so both references can be restored after the temporary replacement below.
				var thisNextAppointmentDate = this.nextAppointmentDate;
				var otherNextAppointmentDate = dates.nextAppointmentDate;
				if(dates.preamble.layout < 4)
				{
					this.nextAppointmentDate = new DateTime250(0, 0, 0, 0, 0, 0);
					dates.nextAppointmentDate = new DateTime250(0, 0, 0, 0, 0, 0);
				}
				bool same = this.ToString() == dates.ToString();
				this.nextAppointmentDate = thisNextAppointmentDate;
				dates.nextAppointmentDate = otherNextAppointmentDate;
				return same;
			}

			public ushort BlockSize()
			{
				return blockSize;
			}

			public override string ToString()
			{
				if (_PropertyInfos == null)
					_PropertyInfos = this.GetType().GetProperties();

				var sb = new StringBuilder();

				foreach (var info in _PropertyInfos)
				{
					var value = info.GetValue(this, null) ?? "(null)";
					sb.AppendLine(info.Name + ": " + value.ToString());
					if (value is System.Collections.IEnumerable && !(value is string))
					{
						int count = 0;
						foreach (var item in value as System.Collections.IEnumerable)
							sb.AppendLine((count++) + ": " + item.ToString());
					}
				}
				sb.AppendLine("----------------------------------------------------------------------");

				return sb.ToString();
			}
		}

		/// <summary>
		/// FlexField on Device
		/// </summary>
		public class FlexField
		{
			/// <summary>
			/// Declared block length. ToByteArray writes the preamble, two single bytes and the
			/// 500-byte data array, which totals 509 with a 7-byte preamble.
			/// </summary>
			private const ushort blockSize = 509;
			/// <summary>
			/// Every block carries exactly this many data bytes, whatever its place in the
			/// sequence.
			/// </summary>
			private const int SOFTWARE_FLEX_FIELD_SIZE = 500;

			public BlockPreamble preamble { get; set; }
			public byte blockNum { get; set; }
			public byte lastPacket { get; set; }
			/// <summary>
			/// Data of the most recent block only; ToByteArray sends this array.
			/// </summary>
			public byte[] flexField { get; set; }
			/// <summary>
			/// Accumulated data of every block since the last block 0 or ClearFlex call. It is
			/// private, so ToString does not list it.
			/// </summary>
			private List<byte> fullFlexFieldBytes { get; set; }

			private System.Reflection.PropertyInfo[]? _PropertyInfos = null;

			public FlexField()
			{
				preamble = new BlockPreamble();
				preamble.layout = 0;
				preamble.length = blockSize;
				preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_SOFTWARE_FLEX_FIELD;
				flexField = new byte[SOFTWARE_FLEX_FIELD_SIZE];
				fullFlexFieldBytes = new List<byte>();
			}

			/// <summary>
			/// Reads one block and appends its 500 data bytes to the running buffer; a block with
			/// blockNum 0 first empties the buffer, so a sequence must start at 0. Block numbers
			/// are not checked for order or repeats. Blocks 0, 1, 2 yield 1500 bytes, and a resent
			/// block 1 would add another 500.
			/// </summary>
			public void ParseBlock(ref GenericPkt pkt)
			{
				int i = 0;
				preamble.Parse(ref pkt.block, ref i);
				blockNum = ParseByte(ref pkt.block, ref i);
				lastPacket = ParseByte(ref pkt.block, ref i);
				if (blockNum == 0)
				{
					fullFlexFieldBytes.Clear();
					// TrimExcess also releases the capacity held from the previous sequence.
					fullFlexFieldBytes.TrimExcess();
				}
				for (var j = 0; j < flexField.Length; j++)
				{
					flexField[j] = ParseByte(ref pkt.block, ref i);
					fullFlexFieldBytes.Add(flexField[j]);
				}
			}

			/// <summary>
			/// Empties the accumulated buffer without touching flexField. Call it before a sequence
			/// whose first block is not numbered 0.
			/// </summary>
			public void ClearFlex()
			{
				fullFlexFieldBytes.Clear();
				fullFlexFieldBytes.TrimExcess();
			}
			/// <summary>
			/// Decodes the accumulated bytes as text after cutting them at the first 0x00 or 0xFF.
			/// The UTF-8 decoder substitutes replacement text for invalid byte sequences instead of
			/// throwing. If getting or using that encoding throws anyway, Encoding.Default is
			/// tried, and if that also throws, a fixed message is returned instead of an exception.
			/// </summary>
			public string GetFullString()
			{
				var flexFieldBytesTrim = this.fullFlexFieldBytes.ToArray();
				TrimEndBytes(ref flexFieldBytesTrim);
				try
				{
					var enc = Encoding.GetEncoding("utf-8", new EncoderExceptionFallback(), new DecoderReplacementFallback());
					return enc.GetString(flexFieldBytesTrim);
				}
				catch (Exception)
				{
					try
					{
						return Encoding.Default.GetString(flexFieldBytesTrim);
					}
					catch (Exception)
					{
						return "Failed To Decode FlexField: Unknown Encoding";
					}

				}
				
			}

			/// <summary>
			/// Cuts the array at the first 0x00 or 0xFF, looking only at indexes below Length - 4,
			/// so a marker among the last four bytes is ignored. For example, 1500 bytes starting
			/// "Hi" then 0x00 become a 2-byte array. With no marker in the scanned range, or with
			/// four bytes or fewer, the array is left as it is.
			/// </summary>
			private void TrimEndBytes(ref byte[] flexBytes)
			{
				int newLength = flexBytes.Length;
				for (int i = 0; i < flexBytes.Length - 4; i++)
				{
					if (flexBytes[i] == 0xFF || flexBytes[i] == 0x00)
					{
						newLength = i;
						break;  // Exit the loop when a 0xFF or 0x00 is found
					}
				}

				// Array.Resize puts a new array into flexBytes, which is why the parameter is
				// passed by ref.
				if (newLength != flexBytes.Length)
				{
					Array.Resize(ref flexBytes, newLength);
				}
			}


			/// <summary>
			/// Writes only the latest block's data, not the accumulated buffer, after the preamble,
			/// blockNum and lastPacket.
			/// </summary>
			public byte[] ToByteArray()
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);

				bw.Write(preamble.ToByteArray());
				bw.Write(blockNum);
				bw.Write(lastPacket);
				bw.Write(flexField);

				return ms.ToArray();
			}

			/// <summary>
			/// Returns the constant 509, not the length of a parsed preamble.
			/// </summary>
			public ushort BlockLength()
			{
				return blockSize;
			}

			/// <summary>
			/// Same reflection listing as the other blocks, so flexField prints one indexed line
			/// per byte, 500 lines after its own line.
			/// </summary>
			public override string ToString()
			{
				if (_PropertyInfos == null)
					_PropertyInfos = this.GetType().GetProperties();

				var sb = new StringBuilder();

				foreach (var info in _PropertyInfos)
				{
					var value = info.GetValue(this, null) ?? "(null)";
					sb.AppendLine(info.Name + ": " + value.ToString());
					if (value is System.Collections.IEnumerable && !(value is string))
					{
						var j = 0;
						foreach (var item in value as System.Collections.IEnumerable)
							sb.AppendLine($"{j++}: {item}");
					}
				}
				sb.AppendLine("----------------------------------------------------------------------");

				return sb.ToString();
			}
		}


		/// <summary>
		/// Calibration results
		/// </summary>
		public partial class Calibration
		{
			/// <summary>
			/// These properties have no initializers, so each starts at its type's default value
			/// until assigned.
			/// </summary>
			public BlockPreamble preamble { get; set; }
			public DateTime250 calDate { get; set; }
			public ushort solutionValue { get; set; }
			public Blow blow { get; set; }
			public FcAnalysis fc { get; set; }
			public CalibrationType calType { get; set; }
			public ushort fcGainSetting { get; set; }
			public ushort calStatus { get; set; }
			public DateTime250 calExpireDate { get; set; }

		}

    }
}
