using System.IO;
using Galvavel.Util;
using MkFileChanger.Domain;

namespace MkFileChanger.Tests
{
    /// <summary>
    /// Builds an executable image whose file tables stand at the program's default offsets, and
    /// saves it with the files named in it into a new temporary folder.
    /// </summary>
    internal class GameExe
    {
        public readonly byte[] Data = new byte[ProgramConstants.OFFSET_GRAPH + 0x1000];
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private uint nextNameAddress = 0x10;

        /// <summary>
        /// Saves an executable with an audio table (A.DAT, B.DAT) and a graphics table (G.IMG),
        /// with A.DAT of 500 bytes and G.IMG of 700 bytes beside it.
        /// </summary>
        public static GameExe CreateWithTables()
        {
            GameExe exe = new GameExe();
            exe.AddTable(ProgramConstants.OFFSET_AUDIO, MkFileType.Audio, "A.DAT", "B.DAT");
            exe.AddTable(ProgramConstants.OFFSET_GRAPH, MkFileType.Graphics, "G.IMG");
            exe.Save();
            exe.WriteFileBeside("A.DAT", 500);
            exe.WriteFileBeside("G.IMG", 700);
            return exe;
        }

        public string FileName
        {
            get { return Path.Combine(this.Folder, "GAME.EXE"); }
        }

        /// <summary>
        /// Puts the name into the string segment and returns its address there.
        /// </summary>
        public uint AddName(string name)
        {
            uint address = this.nextNameAddress;
            for (int i = 0; i < name.Length; i++)
                this.Data[ProgramConstants.OFFSET_SEGMENT + address + i] = (byte)name[i];
            this.nextNameAddress += (uint)name.Length + 1;
            return address;
        }

        public void PutWords(uint offset, params uint[] words)
        {
            for (int i = 0; i < words.Length; i++)
                ArrayUtils.SetBEIntInByteArray(this.Data, (int)offset + 4 * i, (int)words[i]);
        }

        /// <summary>
        /// Writes one record of size 1 for each name, then a record whose type word ends the table.
        /// </summary>
        public void AddTable(uint offset, MkFileType type, params string[] names)
        {
            foreach (string name in names)
            {
                this.PutWords(offset, this.AddName(name), 1, (uint)type, 0, 0, 0);
                offset += 0x18;
            }
            this.PutWords(offset, 0, 0, 0x100, 0, 0, 0);
        }

        public string Save()
        {
            Directory.CreateDirectory(this.Folder);
            File.WriteAllBytes(this.FileName, this.Data);
            return this.FileName;
        }

        public void WriteFileBeside(string name, int size)
        {
            File.WriteAllBytes(Path.Combine(this.Folder, name), new byte[size]);
        }
    }
}
