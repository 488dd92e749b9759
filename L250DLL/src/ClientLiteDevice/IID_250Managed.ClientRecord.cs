using L250_DLL;
using ClientLiteUtils;

namespace ClientLiteDevice
{
	/// <summary>
	/// The handset's client record, service date and log come from FC250Managed_CL, over this class's L250.
	/// </summary>
	public partial class IID_250Managed
	{
		public IID_250Managed(ILogger logger_in) : this()
		{
			m_oLogger = logger_in;
		}

		protected override L250 L250Device => m_oDevice;
	}
}
