using System;
using System.IO;

namespace RainUtils
{
    public static class Utils
    {
        /// <summary>
        /// The program's log folder, Log beside the program; created when missing.
        /// </summary>
        public static string GetLogDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log")).FullName;
        }
    }
}
