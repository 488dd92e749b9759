using L250_DLL;
using ClientLiteUtils;
using Newtonsoft.Json;
using static L250_DLL.Protocol;

namespace ClientLiteDevice
{
	/// <summary>
	/// The handset's client record (flex field), service date and log, as VMSManaged does for the VMS.
	/// </summary>
	public partial class IID_250Managed
	{
		private const DeviceType k_DEVICE = DeviceType.PRO_FC250_HANDSET_DEVICE;
		private ILogger m_oLogger;

		public IID_250Managed(ILogger logger_in) : this()
		{
			m_oLogger = logger_in;
		}

		public override bool isConnected
		{
			get { return m_oDevice.DeviceIsConnected(k_DEVICE); }
		}

		public override long ClientID
		{
			get { return ReadFlexField().ClientId; }
			set { var oFlex = ReadFlexField(); oFlex.ClientId = value; WriteFlexField(oFlex); }
		}

		public override bool ForceRecall
		{
			get { return ReadFlexField().ForceRecall; }
			set { var oFlex = ReadFlexField(); oFlex.ForceRecall = value; WriteFlexField(oFlex); }
		}

		public override DateTime NextServiceDate
		{
			get { return m_oDevice.GetDates(k_DEVICE)?.serviceDate.ToSystemDateTime() ?? new DateTime(2000, 1, 1); }
			set { m_oDevice.SetServiceDate(value, k_DEVICE); }
		}

		public override void WriteLLF(string s, bool bFormat = true)
		{
			m_oLogger?.Log(s, LogLevel.Info);
		}

		private FlexField ReadFlexField()
		{
			string sJson = m_oDevice.GetFlexField(k_DEVICE);
			return (string.IsNullOrWhiteSpace(sJson) ? null : JsonConvert.DeserializeObject<FlexField>(sJson)) ?? new FlexField();
		}

		private void WriteFlexField(FlexField oFlex_in)
		{
			oFlex_in.TimeStamp = DateTime.Now;
			string sJson = JsonConvert.SerializeObject(oFlex_in);
			if (m_oDevice.SetFlexField(ref sJson, k_DEVICE) <= 0)
				WriteLLF("Failed to write flexfield to device");
		}
	}
}
