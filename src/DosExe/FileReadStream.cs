/*
 * A read-only file stream with helpers for fixed-size byte reads and little-endian 16-bit words.
 */
using System.IO;

namespace DosExe
{
    public class FileReadStream : FileStream
    {

        // Constructors
        public FileReadStream(string fileName)
            : base(fileName, FileMode.Open, FileAccess.Read)
        {
        }

        public byte[] ReadBytes(int bytes)
        {
            byte[] retVal = new byte[bytes];
            this.Read(retVal, 0, bytes);
            return retVal;
        }

        public byte[] ReadBytesFull()
        {
            long stillLeft = Length - Position;
            return ReadBytes((int)stillLeft);
        }

        public ushort ReadU2le()
        {
            // Left-to-right evaluation reads the low byte first: bytes 0x34, 0x12 give 0x1234.
            return (ushort)(this.ReadByte() + (this.ReadByte() << 8));
        }
    }

}
