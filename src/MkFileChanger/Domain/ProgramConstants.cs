using System.Diagnostics;
using System.Reflection;

namespace MkFileChanger.Domain
{
    /// <summary>
    /// Program-wide constants and program information.
    /// </summary>
    public static class ProgramConstants
    {
        /// <summary>
        /// Offset where the segment ID is listed.
        /// </summary>
        public const uint OFFSET_SEGMENT = 0x8CA54;

        /// <summary>
        /// Offset where the audio files list start.
        /// </summary>
        public const uint OFFSET_AUDIO = 0xAB888;
        
        /// <summary>
        /// Offset where the graph files list start.
        /// </summary>
        public const uint OFFSET_GRAPH = 0xB0C5C;

        public const string PROGRAM_NAME = "Mortal Kombat File Size Updater";

        public const string PROGRAM_AUTHOR = "Galvavel";

        /// <summary>
        /// Builds the window title from the name, the short version string and the author constant.
        /// </summary>
        public static string GetTitle()
        {
            return PROGRAM_NAME + " " + ProgramVersion() + " - " + PROGRAM_AUTHOR;
        }

        public static string ProgramVersion()
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string toRet = string.Format("v{0}.{1}", versionInfo.FileMajorPart, versionInfo.FileMinorPart);
            if (versionInfo.FileBuildPart > 0)
                toRet += "." + versionInfo.FileBuildPart;
            if (versionInfo.FilePrivatePart > 0)
                toRet += "." + versionInfo.FilePrivatePart;
            return toRet;
        }
    }
    
}
