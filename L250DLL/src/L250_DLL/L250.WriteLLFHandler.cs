/*
 * Defines a nested callback signature taking a sender object and WriteLLFArgs.
 */
using FTD2XX_NET;

namespace L250_DLL
{
    public partial class L250
    {
        public delegate void WriteLLFHandler(object sender, WriteLLFArgs e);
    }
}
