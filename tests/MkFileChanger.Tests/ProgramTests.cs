/*
 * Runs Program.Main on saved GameExe images and compares each whole file with the expected image,
 * so any byte beyond the expected size change fails.
 */
using System.IO;
using MkFileChanger.Domain;
using Xunit;

namespace MkFileChanger.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Main_AudioPreset_UpdatesOnlyTheAudioTable()
        {
            GameExe exe = GameExe.CreateWithTables();

            Program.Main(new[] { "-a", exe.FileName });

            // Only A.DAT's size becomes 500; G.IMG keeps 1, so the graphics table was left alone.
            exe.PutWords(ProgramConstants.OFFSET_AUDIO + 4, 500);
            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }

        [Fact]
        public void Main_HexSegmentAndDataOffsets_UpdateTheNamedTable()
        {
            GameExe exe = GameExe.CreateWithTables();

            // The segment and data offsets carry a 0x prefix; the expected image changes only
            // G.IMG's size to 700.
            Program.Main(new[] { "0x8CA54", "0xB0C5C", exe.FileName });

            exe.PutWords(ProgramConstants.OFFSET_GRAPH + 4, 700);
            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("AB888")]   // hex without its 0x prefix is no number
        public void Main_ZeroOrUnreadableDataOffset_ChangesNothing(string dataOffset)
        {
            GameExe exe = GameExe.CreateWithTables();

            Program.Main(new[] { dataOffset, exe.FileName });

            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }
    }
}
