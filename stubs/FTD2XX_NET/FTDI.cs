/*
 * Stand-in for FTDI's D2XX .NET wrapper (FTD2XX_NET), which no package registry serves and which
 * drives a USB device these machines lack. It is a plain byte pipe with only the members L250
 * calls, and no device logic: the attached device is whatever listens on the loopback TCP address
 * named by the environment variable FTDI_STANDIN (for example 127.0.0.1:5025). With the variable
 * unset no device is listed; with nothing listening the open fails.
 */
using System.Net.Sockets;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR }

        public static class FT_EVENTS
        {
            public const uint FT_EVENT_RXCHAR = 1;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint ID;
            public string SerialNumber;
            public string Description;
        }

        private const uint STANDIN_ID = 0x04036010;
        private TcpClient m_oClient;
        private NetworkStream m_oStream;
        private EventWaitHandle m_oRxEvent;
        private readonly byte[] m_aRxBuffer = new byte[65536];
        private int m_iRxCount;
        private readonly object m_oRxLock = new object();

        private static string sAddress => Environment.GetEnvironmentVariable("FTDI_STANDIN");

        public bool IsOpen => m_oClient != null;

        public FT_STATUS GetNumberOfDevices(ref uint count_out)
        {
            count_out = string.IsNullOrEmpty(sAddress) ? 0u : 1u;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] list_out)
        {
            if (list_out.Length > 0 && !string.IsNullOrEmpty(sAddress))
                list_out[0] = new FT_DEVICE_INFO_NODE { ID = STANDIN_ID, SerialNumber = "STANDIN", Description = sAddress };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serial_in)
        {
            var sAddr = sAddress;
            if (string.IsNullOrEmpty(sAddr) || serial_in != "STANDIN")
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            try
            {
                var iColon = sAddr.LastIndexOf(':');
                m_oClient = new TcpClient();
                m_oClient.NoDelay = true;
                m_oClient.Connect(sAddr.Substring(0, iColon), int.Parse(sAddr.Substring(iColon + 1)));
                m_oStream = m_oClient.GetStream();
                m_iRxCount = 0;
                new Thread(ReceiveThread) { IsBackground = true, Name = "FTDI stand-in receive" }.Start(m_oStream);
                return FT_STATUS.FT_OK;
            }
            catch (Exception)
            {
                m_oClient?.Dispose();
                m_oClient = null;
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
        }

        public FT_STATUS SetBaudRate(uint baud_in)
        {
            // The baud rate is ignored in this stub, unlike the D2XX wrapper, which sets it on the
            // device.
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS SetEventNotification(uint eventMask_in, EventWaitHandle handle_in)
        {
            // The event mask is ignored in this stub, which sets the handle for every chunk
            // received; the D2XX wrapper signals only for the events in the mask.
            m_oRxEvent = handle_in;
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint count_out)
        {
            lock (m_oRxLock)
                count_out = (uint)m_iRxCount;
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS Read(byte[] data_out, uint count_in, ref uint read_out)
        {
            lock (m_oRxLock)
            {
                read_out = (uint)Math.Min(count_in, m_iRxCount);
                Buffer.BlockCopy(m_aRxBuffer, 0, data_out, 0, (int)read_out);
                Buffer.BlockCopy(m_aRxBuffer, (int)read_out, m_aRxBuffer, 0, m_iRxCount - (int)read_out);
                m_iRxCount -= (int)read_out;
            }
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
        }

        public FT_STATUS Write(byte[] data_in, int count_in, ref uint written_out)
        {
            written_out = 0;
            try
            {
                m_oStream.Write(data_in, 0, count_in);
                written_out = (uint)count_in;
                return FT_STATUS.FT_OK;
            }
            catch (Exception)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        public FT_STATUS Close()
        {
            m_oClient?.Dispose();
            m_oClient = null;
            return FT_STATUS.FT_OK;
        }

        private void ReceiveThread(object stream_in)
        {
            var oStream = (NetworkStream)stream_in;
            var aChunk = new byte[4096];
            try
            {
                int iRead;
                while ((iRead = oStream.Read(aChunk, 0, aChunk.Length)) > 0)
                {
                    lock (m_oRxLock)
                    {
                        iRead = Math.Min(iRead, m_aRxBuffer.Length - m_iRxCount);
                        Buffer.BlockCopy(aChunk, 0, m_aRxBuffer, m_iRxCount, iRead);
                        m_iRxCount += iRead;
                    }
                    m_oRxEvent?.Set();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
