/*
 * Creates handset or VMS devices as Device references, passing the caller's logger through.
 */
using L250_DLL;
using ClientLiteUtils;

namespace ClientLiteDevice
{
	public static class cDeviceFactory
	{
		public static Device GetIID(ILogger logger)
		{
			return new IID_250Managed(logger);
		}

		public static Device GetVMS(ILogger logger)
		{
			return new VMSManaged(logger);
		}
	}
}
