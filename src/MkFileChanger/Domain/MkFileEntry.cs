/*
 * Reads, resizes and rewrites a table of 24-byte big-endian records, each holding a filename
 * address, a size, a type code and three words that must be zero. ReadFromFile walks records from
 * an offset until one fails validation, reading each name at segmentOffset plus its address.
 * UpdateListSizes copies the lengths of same-named files beside the source into FileSize, and
 * WriteToFile writes the records back. Program calls them in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galvavel.Util;

namespace MkFileChanger.Domain
{
    public class MkFileEntry
    {
        public uint FileNameAddress { get; set; }
        public string FileName { get; private set; }
        public uint FileSize { get; set; }
        public uint FileTypeInt { get; set; }
        public uint Unknown0C { get; set; }
        public uint Unknown10 { get; set; }
        public uint Unknown14 { get; set; }

        public MkFileType FileType
        {
            get { return (MkFileType) FileTypeInt; }
        }

        public MkFileEntry(Byte[] fileData, uint segmentOffset, int dataOffset)
        {
            if (dataOffset == 0)
                throw new ArgumentException("Data offset can not be null!", "dataOffset");
            // FileNameAddress must be set before LoadFilename, which reads it; passing segment
            // address 0 places the string at segmentOffset plus the address.
            FileNameAddress = (uint)ArrayUtils.GetBEIntFromByteArray(fileData, dataOffset);
            LoadFilename(fileData, segmentOffset, 0);
            FileSize = (uint)ArrayUtils.GetBEIntFromByteArray(fileData, dataOffset + 4);
            FileTypeInt = (uint)ArrayUtils.GetBEIntFromByteArray(fileData, dataOffset + 8);
            // ArgumentOutOfRangeException derives from ArgumentException, so ReadFromFile treats
            // this as the end of the table.
            if (FileTypeInt > 0xFF)
                throw new ArgumentOutOfRangeException("Target data type is illegal value!");
            Unknown0C = (uint)ArrayUtils.GetBEIntFromByteArray(fileData, dataOffset + 12);
            Unknown10 = (uint)ArrayUtils.GetBEIntFromByteArray(fileData, dataOffset + 16);
            Unknown14 = (uint)ArrayUtils.GetBEIntFromByteArray(fileData, dataOffset + 20);
        }

        private void LoadFilename(Byte[] fileData, uint segmentOffset, uint segmentAddress)
        {
            if (FileNameAddress == 0)
            {
                FileName = null;
                return;
            }
            uint readOffset = GetOffset(segmentOffset, segmentAddress, FileNameAddress);
            // The first test catches a uint sum that wrapped below segmentOffset; an offset equal
            // to the file length passes and yields an empty name.
            if ((segmentOffset > readOffset) || (fileData.Length < readOffset))
                throw new ArgumentOutOfRangeException("String is not in the file segment!");
            // Reads up to the first zero byte; bytes 0x21 to 0x7F become characters and all
            // others, spaces included, become zero so the check below rejects them; e.g. A.BIN
            // then 0 gives A.BIN.
            String rawString = new String(fileData.Skip((int)readOffset).TakeWhile(x => x != 0).Select(x => x < 0x80 && x > 0x20 ? (char)x: (char)0 ).ToArray());
            if (rawString.Contains((char)0))
                throw new ArgumentOutOfRangeException("Illegal characters encountered in string at resulting offset!");
            FileName = rawString;
        }

        private static uint GetOffset(uint segmentOffset, uint segmentAddress, uint dataOffset)
        {
            // Address 0 means no string; otherwise e.g. segmentOffset 0x1000 and address 0x20 give
            // 0x1020 when the segment address is 0.
            if (dataOffset == 0)
                return 0;
            return segmentOffset + dataOffset - segmentAddress;
        }

        public static List<MkFileEntry> ReadFromFile(string fileName, uint segmentOffset, uint dataOffset)
        {
            byte[] fileData = File.ReadAllBytes(fileName);
            // Maps each distinct filename start offset in the file to its end, so the scan can
            // tell when records run into string data.
            Dictionary<int,int> filenameAdresses = new Dictionary<int, int>();
            List<MkFileEntry> retVal = new List<MkFileEntry>();
            int curDataOffset = (int)dataOffset;
            for (; curDataOffset + 0x18 <= fileData.Length; curDataOffset += 0x18)
            {
                int curDataEnd = curDataOffset + 0x18;
                // Stops once more than one known filename range touches the current record's
                // bytes.
                if (filenameAdresses.Count(x => x.Key <= curDataEnd && x.Value >= curDataOffset) > 1)
                    break;
                MkFileEntry newFileEntry;
                try
                {
                    newFileEntry = new MkFileEntry(fileData, segmentOffset, curDataOffset);
                }
                catch (ArgumentException)
                {
                    // A bad name, an illegal type, or a dataOffset of 0 ends the scan; entries
                    // read so far are kept.
                    break;
                }
                if (newFileEntry.Unknown0C != 0 || newFileEntry.Unknown10 != 0 || newFileEntry.Unknown14 != 0)
                    break;
                int filenameAddress = (int)GetOffset(segmentOffset, 0, newFileEntry.FileNameAddress);
                if (filenameAddress != 0 && !filenameAdresses.ContainsKey(filenameAddress))
                    filenameAdresses.Add(filenameAddress, newFileEntry.FileName.Length + filenameAddress);
                retVal.Add(newFileEntry);
            }
            return retVal;
        }

        public static void UpdateListSizes(string sourceFileName, List<MkFileEntry> filesList)
        {
            if (filesList == null || sourceFileName == null)
                return;
            string dir = Path.GetDirectoryName(sourceFileName);
            if (!Directory.Exists(dir))
                return;
            foreach (MkFileEntry fileEntry in filesList)
            {
                if (fileEntry.FileName == null)
                    continue;
                FileInfo fi = new FileInfo(Path.Combine(dir, fileEntry.FileName));
                // Missing files keep their size; the length bound keeps the value within the int
                // that WriteToFile casts to.
                if (fi.Exists && fi.Length < Int32.MaxValue)
                    fileEntry.FileSize = (uint) fi.Length;
            }
        }

        public static void WriteToFile(string fileName, uint dataOffset, List<MkFileEntry> filesList)
        {
            using (FileStream writeStream = new FileStream(fileName, FileMode.Open, FileAccess.Write))
            {
                // FileMode.Open keeps the rest of the file; each entry overwrites 24 bytes in the
                // constructor's field and byte order, and names are not written.
                writeStream.Position = dataOffset;
                foreach (MkFileEntry fileEntry in filesList)
                {
                    byte[] temp = new byte[4];
                    ArrayUtils.SetBEIntInByteArray(temp, 0, (int) fileEntry.FileNameAddress);
                    writeStream.Write(temp, 0, 4);
                    ArrayUtils.SetBEIntInByteArray(temp, 0, (int)fileEntry.FileSize);
                    writeStream.Write(temp, 0, 4);
                    ArrayUtils.SetBEIntInByteArray(temp, 0, (int)fileEntry.FileTypeInt);
                    writeStream.Write(temp, 0, 4);
                    ArrayUtils.SetBEIntInByteArray(temp, 0, (int)fileEntry.Unknown0C);
                    writeStream.Write(temp, 0, 4);
                    ArrayUtils.SetBEIntInByteArray(temp, 0, (int)fileEntry.Unknown10);
                    writeStream.Write(temp, 0, 4);
                    ArrayUtils.SetBEIntInByteArray(temp, 0, (int)fileEntry.Unknown14);
                    writeStream.Write(temp, 0, 4);
                }
            }
        }
    }
}
