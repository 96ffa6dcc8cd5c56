/*
 * Rewrites the size fields of a file table in place when given at least two arguments whose last
 * is an existing file. Otherwise it opens the MkFilesChanger window, passing the path or null. The
 * data offset is -a, -g, 0x-prefixed hex or decimal, with an optional segment offset given first;
 * arguments matching none of these forms end the run quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using MkFileChanger.Domain;

namespace MkFileChanger
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string filename = null;
            // actually, the filename is the LAST param (APPEARS to be).
            if (args.Length > 0 && File.Exists(args[args.Length - 1]))
                filename = args[args.Length - 1];
            if (args.Length < 2 || filename == null)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MkFilesChanger(filename));
            }
            else
            {
                uint segmentOffset = ProgramConstants.OFFSET_SEGMENT;
                uint dataOffset = 0;
                // With four or more arguments neither branch runs, dataOffset stays 0 and nothing
                // is changed.
                if (args.Length == 2)
                {
                    if (!ParseDataOffset(args[0], out dataOffset))
                        return;
                }
                else if (args.Length == 3)
                {
                    if (!ParseOffset(args[0], out segmentOffset))
                        return;
                    if (!ParseDataOffset(args[1], out dataOffset))
                        return;
                }

                // A zero offset, such as 0x0 or 0, also leaves the file untouched.
                if (segmentOffset != 0 && dataOffset != 0)
                    UpdateFilesList(segmentOffset, dataOffset, filename);
            }
        }

        private static bool ParseDataOffset(string val, out uint offset)
        {
            bool match_a;
            bool match_g = false;
            bool match_num = false;
            // Names are compared ignoring case, so -A works too; anything else must parse as a
            // number.
            if (match_a = "-a".Equals(val, StringComparison.InvariantCultureIgnoreCase))
                offset = ProgramConstants.OFFSET_AUDIO;
            else if (match_g = "-g".Equals(val, StringComparison.InvariantCultureIgnoreCase))
                offset = ProgramConstants.OFFSET_GRAPH;
            else
                match_num = ParseOffset(val, out offset);
            return match_a || match_g || match_num;
        }

        /// <summary>
        /// E.g. 0x1A and 26 both give 26; 0X1A matches neither pattern, and a value above
        /// 4294967295 matches but makes Convert throw OverflowException.
        /// </summary>
        private static bool ParseOffset(string val, out uint offset)
        {
            bool match_hex;
            bool match_dec = false;
            // The patterns must match the whole text, so anything else is rejected. The hex case
            // relies on Convert accepting the 0x prefix.
            if (match_hex = Regex.IsMatch(val, @"^0x[0-9A-Fa-f]+$"))
                offset = Convert.ToUInt32(val, 16);
            else if (match_dec = Regex.IsMatch(val, @"^[0-9]+$"))
                offset = Convert.ToUInt32(val, 10);
            else
                offset = 0;
            return match_hex || match_dec;
        }

        private static void UpdateFilesList(uint segmentOffset, uint dataOffset, string filename)
        {
            List<MkFileEntry> fileEntries = MkFileEntry.ReadFromFile(filename, segmentOffset, dataOffset);
            // An empty scan writes nothing; otherwise sizes come from files in the same directory
            // as filename, and the records are written back at the same dataOffset.
            if (fileEntries.Count == 0)
                return;
            MkFileEntry.UpdateListSizes(filename, fileEntries);
            MkFileEntry.WriteToFile(filename, dataOffset, fileEntries);
        }
    }
}
