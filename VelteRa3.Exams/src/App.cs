/*
 * Process-wide helpers for a timing value and directory paths.
 */
namespace VelteRa3.Exams
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class App
    {
        /// <summary>
        /// Masking clears the sign bit, so the count stays non-negative after it wraps.
        /// </summary>
        public static int TickCount => Environment.TickCount & int.MaxValue;

        public static string ExeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public static string TmpDir = ExeDir + @"\temp";
    }
}
