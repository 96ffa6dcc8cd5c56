/*
 * Parses a DOS MZ executable: the fixed 28-byte header, the bytes up to the relocation table, the
 * table itself, and the load image after the header paragraphs. DosMz drives one sequential pass
 * over a single stream, creating an MzHeader and then one Relocation per entry, so the read order
 * must follow the on-disk layout. Each part keeps the top-level DosMz as Root.
 */
using System.Collections.Generic;

namespace DosExe
{
    public class DosMz
    {

        public static DosMz FromFile(string fileName)
        {
            // The stream closes once parsing returns; by then all data has been copied into fields
            // and arrays.
            using (FileReadStream io = new FileReadStream(fileName))
            {
                return new DosMz(io, null);
            }
        }

        public DosMz(FileReadStream io, DosMz root = null)
        {
            Root = root ?? this;
            Read(io);
        }


        private void Read(FileReadStream io)
        {
            Hdr = new MzHeader(io, this, Root);
            // The header fields end at byte 28 (2 magic bytes plus 13 words); for RelocationsOfs
            // 0x40 this keeps the 36 bytes before the table.
            MzHeader2 = io.ReadBytes((Hdr.RelocationsOfs - 28));
            Relocations = new List<Relocation>((int)Hdr.NumRelocations);
            for (int i = 0; i < Hdr.NumRelocations; i++)
            {
                Relocations.Add(new Relocation(io, this, Root));
            }
            // Sizes are counted in 16-byte paragraphs and 512-byte blocks, and the last block
            // holds LastBlockExtraBytes when that is nonzero; e.g. HeaderSizePar 32, SizeBlocks 3
            // and LastBlockExtraBytes 100 give BodyOffset 512, bodyEnd 1536 - 412 = 1124, and a
            // 612-byte Body.
            BodyOffset = Hdr.HeaderSizePar * 16;
            long bodyEnd = (Hdr.SizeBlocks * 512);
            if (Hdr.LastBlockExtraBytes != 0)
                bodyEnd -= 512 - Hdr.LastBlockExtraBytes;
            Body = new byte[bodyEnd - BodyOffset];
            // Seeks because the stream sits just after the relocation table, which need not be
            // where the header paragraphs end.
            io.Position = BodyOffset;
            io.Read(Body, 0, Body.Length);
        }
        public MzHeader Hdr { get; private set; }
        public byte[] MzHeader2 { get; private set; }
        public List<Relocation> Relocations { get; private set; }

        public long BodyOffset { get; private set; }
        public byte[] Body { get; private set; }
        public DosMz Root { get; private set; }
    }

    public class MzHeader
    {
        public MzHeader(FileReadStream io, DosMz parent = null, DosMz root = null)
        {
            Parent = parent;
            Root = root;
            Read(io);
        }

        private void Read(FileReadStream io)
        {
            Magic = io.ReadBytes(2);
            LastBlockExtraBytes = io.ReadU2le();
            SizeBlocks = io.ReadU2le();
            NumRelocations = io.ReadU2le();
            HeaderSizePar = io.ReadU2le();
            MinAllocPar = io.ReadU2le();
            MaxAllocPar = io.ReadU2le();
            InitialSs = io.ReadU2le();
            InitialSp = io.ReadU2le();
            Checksum = io.ReadU2le();
            InitialIp = io.ReadU2le();
            InitialCs = io.ReadU2le();
            RelocationsOfs = io.ReadU2le();
            OverlayId = io.ReadU2le();
        }
        public byte[] Magic { get; private set; }
        public ushort LastBlockExtraBytes { get; private set; }
        public ushort SizeBlocks { get; private set; }
        public ushort NumRelocations { get; private set; }
        public ushort HeaderSizePar { get; private set; }
        public ushort MinAllocPar { get; private set; }
        public ushort MaxAllocPar { get; private set; }
        public ushort InitialSs { get; private set; }
        public ushort InitialSp { get; private set; }
        public ushort Checksum { get; private set; }
        public ushort InitialIp { get; private set; }
        public ushort InitialCs { get; private set; }
        public ushort RelocationsOfs { get; private set; }
        public ushort OverlayId { get; private set; }
        public DosMz Root { get; private set; }
        public DosMz Parent { get; private set; }
    }

    public class Relocation
    {
        public Relocation(FileReadStream io, DosMz parent = null, DosMz root = null)
        {
            Parent = parent;
            Root = root;
            Read(io);
        }

        private void Read(FileReadStream io)
        {
            Offset = io.ReadU2le();
            SegmentParagraphs = io.ReadU2le();
        }

        public long GetPhysicalPosition()
        {
            // Converts a real-mode segment:offset pair to a linear position, segment times 16 plus
            // offset; e.g. 0x0010:0x0004 gives 0x104. BodyOffset is not added.
            return (SegmentParagraphs * 16 + Offset);
        }
        public ushort Offset { get; private set; }
        public ushort SegmentParagraphs { get; private set; }
        public DosMz Root { get; private set; }
        public DosMz Parent { get; private set; }
    }
}
