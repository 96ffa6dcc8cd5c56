using System;

namespace Galvavel.Util
{
    /// <summary>
    /// Reads and writes the 4-byte big-endian words of the executable's file table.
    /// </summary>
    public static class ArrayUtils
    {
        /// <summary>
        /// Example: bytes 00 01 02 03 at startIndex give 0x00010203.
        /// </summary>
        public static int GetBEIntFromByteArray(Byte[] data, int startIndex)
        {
            return (data[startIndex] << 24) | (data[startIndex + 1] << 16) | (data[startIndex + 2] << 8) | data[startIndex + 3];
        }

        public static void SetBEIntInByteArray(Byte[] data, int startIndex, int value)
        {
            data[startIndex] = (byte)(value >> 24);
            data[startIndex + 1] = (byte)(value >> 16);
            data[startIndex + 2] = (byte)(value >> 8);
            data[startIndex + 3] = (byte)value;
        }
    }
}
