/*
 * Implements the device contract over an L250 connection and keeps client data on the device as a
 * JSON flex-field record. The client ID and force-recall getters fetch and deserialize that
 * record. Their setters read it, change one field, stamp the time and write the whole record back.
 * The service date goes through separate L250 date calls, and logging goes to an optional logger.
 */
using System;
using L250_DLL;
using ClientLiteUtils;

namespace ClientLiteDevice
{
	public abstract class FC250Managed_CL : Device
	{

		public class FlexField
		{
			public const string Version = "1.0";

			/// Configuration Items
			public Int32 FirmwareRevisionID { get; set; }
			public String SerialNumberHandset { get; set; }
			public String SerialNumberRelay { get; set; }
			public String SerialNumberCamera { get; set; }

			/// Client Provided Information
			public Int64 ClientId { get; set; }
			public Int64 VehicleId { get; set; }
			public Int64 Odometer { get; set; }
			public Int32 LocationId { get; set; }
			public string ClientFirstName { get; set; }
			public string ClientMiddleName { get; set; }
			public string ClientLastName { get; set; }
			public string ClientSuffixName { get; set; }
			/// Device State Information
			public DateTime TimeStamp { get; set; }
			public System.Boolean ForceRecall { get; set; }
			public DateTime LastCalibrationDate { get; set; }
			public String PAMSerial { get; set; }
			public String PAMSamplerBoardSerial { get; set; }
			public String VMSRelaySerial { get; set; }
			public String ISAMSerial { get; set; }
			public DateTime NextServiceDate { get; set; }
		}

		private L250 m_oDevice;
		private FlexField m_oFlexFieldCache;
		protected ILogger m_oLogger;

		/// <summary>
		/// The L250 and the device whose client record (flex field) and service date the class keeps.
		/// </summary>
		protected virtual L250 L250Device => m_oDevice;
		protected virtual Protocol.DeviceType FlexDeviceType => Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;

		public override bool isConnected
		{
			get { return L250Device.DeviceIsConnected(FlexDeviceType); }
		}

		public override long ClientID
		{
			get { return ReadFlexField().ClientId; }
			// Reading first keeps every other field of the stored record; writing a fresh
			// FlexField would reset those fields to defaults.
			set { var oFlex = ReadFlexField(); oFlex.ClientId = value; WriteFlexField(oFlex); }
		}

		public virtual bool ForceRecall
		{
			get { return ReadFlexField().ForceRecall; }
			set { var oFlex = ReadFlexField(); oFlex.ForceRecall = value; WriteFlexField(oFlex); }
		}

		public override DateTime NextServiceDate
		{
			// If GetDates returns null, 1 January 2000 is reported instead of failing.
			get { return L250Device.GetDates(FlexDeviceType)?.serviceDate.ToSystemDateTime() ?? new DateTime(2000, 1, 1); }
			set { L250Device.SetServiceDate(value, FlexDeviceType); }
		}

		public override void WriteLLF(string s, bool bFormat = true)
		{
			m_oLogger?.Log(s, LogLevel.Info);
		}

		private FlexField ReadFlexField()
		{
			string sJson = L250Device.GetFlexField(FlexDeviceType);
			// Blank device text and JSON that deserializes to null both yield an empty FlexField,
			// so callers never receive null.
			return (string.IsNullOrWhiteSpace(sJson) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<FlexField>(sJson)) ?? new FlexField();
		}

		private void WriteFlexField(FlexField oFlex_in)
		{
			oFlex_in.TimeStamp = DateTime.Now;
			string sJson = Newtonsoft.Json.JsonConvert.SerializeObject(oFlex_in);
			// A result of zero or below counts as failure and is only logged; the caller is not
			// told.
			if (L250Device.SetFlexField(ref sJson, FlexDeviceType) <= 0)
				WriteLLF("Failed to write flexfield to device");
		}


		public FC250Managed_CL()
		{
			m_oDevice = new L250();
		}


		public override bool Connect()
		{
			// Disconnecting first makes a repeated Connect start from a fresh link; true is
			// returned whatever the outcome.
			m_oDevice.Disconnect();
			m_oDevice.Connect("", false, false);
			return true;
		}

		public override void Disconnect()
		{

		}

		public override bool HelloDevice()
		{
			return true;
		}
	}
}
