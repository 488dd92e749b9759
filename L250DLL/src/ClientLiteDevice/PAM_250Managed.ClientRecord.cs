using L250_DLL;

namespace ClientLiteDevice
{
	/// <summary>
	/// The PAM controller's client record, service date and log come from FC250Managed_CL, over this class's L250.
	/// </summary>
	public partial class PAM_250Managed
	{
		protected override L250 L250Device => m_oDevice;

		protected override Protocol.DeviceType FlexDeviceType => Protocol.DeviceType.PRO_MMU_BASE_DEVICE;
	}
}
