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

		public abstract bool ForceRecall { get; set; }

		private L250 m_oDevice;
		private FlexField m_oFlexFieldCache;


		public FC250Managed_CL()
		{
			m_oDevice = new L250();
		}


		public override bool Connect()
		{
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
