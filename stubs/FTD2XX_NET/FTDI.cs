namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_IO_ERROR, FT_OTHER_ERROR }
        public FT_STATUS Write(byte[] data_in, int count_in, ref uint written_out) { written_out = 0; return FT_STATUS.FT_IO_ERROR; }
    }
}
