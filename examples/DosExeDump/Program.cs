using System;
using DosExe;

namespace DosExeDump
{
    /// <summary>
    /// Prints the MZ header, the relocations and the body of the DOS executable named as the
    /// argument.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            DosMz exe = DosMz.FromFile(args[0]);
            foreach (var property in typeof(MzHeader).GetProperties())
            {
                object value = property.GetValue(exe.Hdr);
                if (value is ushort)
                    Console.WriteLine("{0}: 0x{1:X4}", property.Name, value);
            }
            Console.WriteLine("Extra header bytes: {0}", exe.MzHeader2.Length);
            foreach (Relocation relocation in exe.Relocations)
                Console.WriteLine("Relocation {0:X4}:{1:X4} at 0x{2:X}", relocation.SegmentParagraphs, relocation.Offset, relocation.GetPhysicalPosition());
            Console.WriteLine("Body: offset 0x{0:X}, length {1}", exe.BodyOffset, exe.Body.Length);
        }
    }
}
