namespace Dordatra.Common.Binary
{
    /// <summary>
    /// Reverses the byte order of integers; each method returns its argument's own type, so a
    /// writer that passes the result on keeps the width.
    /// </summary>
    public static class Endian
    {
        public static short SwapInt16(short v) => (short)SwapUInt16((ushort)v);

        public static ushort SwapUInt16(ushort v) => (ushort)((v >> 8) | (v << 8));

        public static int SwapInt32(int v) => (int)SwapUInt32((uint)v);

        public static uint SwapUInt32(uint v) => (v >> 24) | ((v >> 8) & 0xFF00u) | ((v << 8) & 0xFF0000u) | (v << 24);

        public static long SwapInt64(long v) => (long)SwapUInt64((ulong)v);

        public static ulong SwapUInt64(ulong v) => ((ulong)SwapUInt32((uint)v) << 32) | SwapUInt32((uint)(v >> 32));
    }
}
