/*
 * Defines the abstract contract every client-lite device meets: connect, disconnect, greet, read
 * or set client ID and next service date, and log messages, plus a log-entry record.
 */
using ClientLiteUtils;
using System.ComponentModel;

namespace ClientLiteDevice;

public abstract class Device {

	public class LLFEntry {

		public string sMessage { get; set; }

		[DefaultValue(false)]
		public bool bFormat { get; set; }
	}

	protected string m_sLogFilePath;

	public abstract bool isConnected { get; }

	public abstract long ClientID { get; set; }

	public abstract DateTime NextServiceDate { get; set; }

	public abstract bool Connect();

	public abstract void Disconnect();

	public abstract bool HelloDevice();

	public abstract void WriteLLF(string s, bool bFormat = true);
}
