/*
 * Writes a small MZ executable into a temporary file, reads it back with DosMz.FromFile and checks
 * the header fields, extra header bytes, relocation positions and body against what was written.
 */
using System.IO;
using System.Linq;
using DosExe;
using Xunit;

namespace MkFileChanger.Tests
{
    public class DosMzTests
    {
        [Fact]
        public void FromFile_ReadsHeaderRelocationsAndBody()
        {
            // 2 blocks with 100 bytes used in the last one end the body at 612; 3 header paragraphs
            // start it at 48. The relocation table follows 4 extra header bytes.
            ushort[] fields = { 100, 2, 2, 3, 0x10, 0xFFFF, 0x20, 0x100, 0, 0x14, 0x30, 32, 0 };
            byte[] extra = { 0xAA, 0xBB, 0xCC, 0xDD };
            // Each relocation is an offset word then a segment word, so 0x0010:0x0004 gives 0x10 *
            // 16 + 4 = 0x104 and 0x0001:0x0002 gives 0x12.
            ushort[] relocations = { 0x0004, 0x0010, 0x0002, 0x0001 };
            byte[] body = Enumerable.Range(0, 612 - 48).Select(x => (byte)x).ToArray();
            string fileName = Path.GetTempFileName();
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(new[] { (byte)'M', (byte)'Z' });
                foreach (ushort field in fields)
                    writer.Write(field);
                writer.Write(extra);
                foreach (ushort word in relocations)
                    writer.Write(word);
                // The 28 fixed header bytes, 4 extra bytes and 8 relocation bytes end at 40, so 8
                // zero bytes pad the header out to 48.
                writer.Write(new byte[8]);
                writer.Write(body);
                // Two bytes past the 612-byte image, which Body must leave out.
                writer.Write(new byte[] { 0xEE, 0xEE });
            }

            DosMz exe = DosMz.FromFile(fileName);

            Assert.Equal(new[] { fields[0], fields[1], fields[2], fields[3], fields[11] }, new[] { exe.Hdr.LastBlockExtraBytes, exe.Hdr.SizeBlocks, exe.Hdr.NumRelocations, exe.Hdr.HeaderSizePar, exe.Hdr.RelocationsOfs });
            Assert.Equal(new ushort[] { 0x20, 0x100, 0x14, 0x30 }, new[] { exe.Hdr.InitialSs, exe.Hdr.InitialSp, exe.Hdr.InitialIp, exe.Hdr.InitialCs });
            Assert.Equal(extra, exe.MzHeader2);
            Assert.Equal(new long[] { 0x104, 0x12 }, exe.Relocations.Select(x => x.GetPhysicalPosition()));
            Assert.Equal(48, exe.BodyOffset);
            Assert.Equal(body, exe.Body);
        }
    }
}
