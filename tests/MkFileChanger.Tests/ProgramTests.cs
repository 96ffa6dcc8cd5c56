using System.IO;
using MkFileChanger.Domain;
using Xunit;

namespace MkFileChanger.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// An executable with an audio and a graphics table, and a file of a new size beside it
        /// for each name.
        /// </summary>
        private static GameExe CreateGame()
        {
            GameExe exe = new GameExe();
            exe.AddTable(ProgramConstants.OFFSET_AUDIO, MkFileType.Audio, "A.DAT");
            exe.AddTable(ProgramConstants.OFFSET_GRAPH, MkFileType.Graphics, "G.IMG");
            exe.Save();
            exe.WriteFileBeside("A.DAT", 500);
            exe.WriteFileBeside("G.IMG", 700);
            return exe;
        }

        [Fact]
        public void Main_AudioPreset_UpdatesOnlyTheAudioTable()
        {
            GameExe exe = CreateGame();

            Program.Main(new[] { "-a", exe.FileName });

            exe.PutWords(ProgramConstants.OFFSET_AUDIO + 4, 500);
            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }

        [Fact]
        public void Main_HexSegmentAndDataOffsets_UpdateTheNamedTable()
        {
            GameExe exe = CreateGame();

            Program.Main(new[] { "0x8CA54", "0xB0C5C", exe.FileName });

            exe.PutWords(ProgramConstants.OFFSET_GRAPH + 4, 700);
            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }

        [Fact]
        public void Main_ZeroDataOffset_ChangesNothing()
        {
            GameExe exe = CreateGame();

            Program.Main(new[] { "0", exe.FileName });

            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }
    }
}
