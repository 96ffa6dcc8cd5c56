/*
 * Builds executable images with GameExe, then checks that MkFileEntry reads the file table at an
 * offset, stops at the first record that breaks its rules, takes sizes from files in the
 * executable's folder and writes changed entries back over the same bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MkFileChanger.Domain;
using Xunit;

namespace MkFileChanger.Tests
{
    public class MkFileEntryTests
    {
        /// <summary>
        /// Records hold name addresses relative to the string segment, so ReadFromFile needs both
        /// the segment and the table offset.
        /// </summary>
        private const uint Segment = ProgramConstants.OFFSET_SEGMENT;
        private const uint Audio = ProgramConstants.OFFSET_AUDIO;

        [Fact]
        public void ReadFromFile_ReadsNamesTypesAndSizes()
        {
            GameExe exe = new GameExe();
            exe.AddTable(Audio, MkFileType.Audio, "A.DAT", "B.DAT");
            // Word 1 of the first record is its size, so 300 replaces the 1 that AddTable wrote.
            exe.PutWords(Audio + 4, 300);

            List<MkFileEntry> entries = MkFileEntry.ReadFromFile(exe.Save(), Segment, Audio);

            Assert.Equal(new[] { "A.DAT", "B.DAT" }, entries.Select(x => x.FileName));
            Assert.Equal(new uint[] { 300, 1 }, entries.Select(x => x.FileSize));
            Assert.All(entries, x => Assert.Equal(MkFileType.Audio, x.FileType));
        }

        [Theory]
        [InlineData(8, 0x100u)]         // a type word over 0xFF
        [InlineData(20, 1u)]            // a nonzero trailing word
        [InlineData(0, 0xFFFFFF00u)]    // a name address beyond the file
        public void ReadFromFile_EndsAtRecordThatFailsItsRules(uint wordOffset, uint value)
        {
            GameExe exe = new GameExe();
            exe.AddTable(Audio, MkFileType.Audio, "A.DAT", "B.DAT", "C.DAT");
            // The third record starts 0x30 bytes in; its name address is at 0, its type at 8 and
            // its last word at 20, so breaking any one drops C.DAT while A.DAT and B.DAT still
            // read.
            exe.PutWords(Audio + 0x30 + wordOffset, value);

            Assert.Equal(2, MkFileEntry.ReadFromFile(exe.Save(), Segment, Audio).Count);
        }

        [Fact]
        public void ReadFromFile_EndsAtNameWithIllegalByte()
        {
            GameExe exe = new GameExe();
            // The space in the second name ends the table there, leaving only A.DAT.
            exe.AddTable(Audio, MkFileType.Audio, "A.DAT", "B C.DAT");

            Assert.Single(MkFileEntry.ReadFromFile(exe.Save(), Segment, Audio));
        }

        [Fact]
        public void ReadFromFile_EndsWhereRecordsRunIntoTheNames()
        {
            // The third record would parse as an entry without a name, but it overlaps the two
            // names that the first two records point at.
            GameExe exe = new GameExe();
            uint third = Audio + 0x30;
            // The relative name address points 4 bytes into the third record, so the name 'A' sits
            // in that record's size word.
            exe.PutWords(Audio, third + 4 - Segment, 1, 0x10, 0, 0, 0);
            exe.PutWords(Audio + 0x18, third + 0x18 - Segment, 1, 0x10, 0, 0, 0);
            exe.Data[third + 4] = (byte)'A';
            exe.Data[third + 0x18] = (byte)'B';

            Assert.Equal(2, MkFileEntry.ReadFromFile(exe.Save(), Segment, Audio).Count);
        }

        [Fact]
        public void UpdateListSizes_TakesSizesOfFilesBesideAndKeepsMissingOnes()
        {
            GameExe exe = new GameExe();
            exe.AddTable(Audio, MkFileType.Audio, "A.DAT", "MISSING.DAT");
            exe.Save();
            exe.WriteFileBeside("A.DAT", 1234);
            List<MkFileEntry> entries = MkFileEntry.ReadFromFile(exe.FileName, Segment, Audio);

            MkFileEntry.UpdateListSizes(exe.FileName, entries);

            // MISSING.DAT has no file beside the executable, so it keeps the size 1 from its
            // record.
            Assert.Equal(new uint[] { 1234, 1 }, entries.Select(x => x.FileSize));
        }

        [Fact]
        public void WriteToFile_WritesTheRecordsBackInPlace()
        {
            GameExe exe = new GameExe();
            exe.AddTable(Audio, MkFileType.Audio, "A.DAT", "B.DAT");
            List<MkFileEntry> entries = MkFileEntry.ReadFromFile(exe.Save(), Segment, Audio);
            entries[1].FileSize = 0x01020304;

            MkFileEntry.WriteToFile(exe.FileName, Audio, entries);

            // The same change is made to the in-memory image, so comparing whole files shows that
            // only that size word changed.
            exe.PutWords(Audio + 0x18 + 4, 0x01020304);
            Assert.Equal(exe.Data, File.ReadAllBytes(exe.FileName));
        }
    }
}
