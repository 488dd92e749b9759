/*
 * Handset variant: it reconnects its own L250 instance and reports success only when the handset
 * shows as connected, and Disconnect closes that same instance.
 */
using L250_DLL;
using ClientLiteUtils;

namespace ClientLiteDevice
{
	public partial class IID_250Managed : FC250Managed_CL
	{
	
		private L250 m_oDevice;

		public IID_250Managed()
		{
			m_oDevice = new L250();
		}

		public override bool Connect()
		{
			m_oDevice.Disconnect();
			
				m_oDevice.Connect("", true, false);
			if (m_oDevice.handsetInfo.isConnected)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public override void Disconnect()
		{
			m_oDevice.Disconnect();
		}
	}
}
