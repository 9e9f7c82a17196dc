/*
 * Appends leveled, time-stamped lines to a log file and rolls the file aside once it outgrows a
 * size limit. WriteErrorLog sends exceptions to error.log in the shared config folder, with
 * time-stamped rolling. Messages below the minimum set by SetLogLevel are dropped, and all I/O
 * errors are swallowed.
 */
using System.IO;
using updater.Tools;

namespace update.Tools
{
    public static class LogHelper
    {
        private static LogLevel MinLevel = LogLevel.Debug;
        private static readonly object Locker = new object();

        public static void SetLogLevel(LogLevel level)
        {
            MinLevel = level;
        }

        /// <summary>
        /// 写日志: appends a line to path; over maxLength the file is rolled (a time-stamped file when istimestamp).
        /// </summary>
        public static void WriteLog(string meg, string path, LogLevel level, long maxLength, bool isExtension, string extension, bool istimestamp, bool b8)
        {
            if (level < MinLevel)
                return;
            try
            {
                // Serializes the size check, roll and append within this process, so two writers
                // cannot both roll the same file.
                lock (Locker)
                {
                    var info = new FileInfo(path);
                    if (info.Exists && info.Length > maxLength)
                    {
                        // With istimestamp the old file becomes path.yyyyMMddHHmmss; otherwise it
                        // becomes path.old, which the overwrite flag below replaces on each roll.
                        string rolled = istimestamp ? path + "." + DateTime.Now.ToString("yyyyMMddHHmmss") : path + ".old";
                        File.Move(path, rolled, true);
                    }
                    string tag = isExtension ? $"[{extension}]" : "";
                    File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}]{tag} {meg}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }

        public static void WriteErrorLog(Exception er, LogLevel level, long maxLength, bool isExtension, string extension)
        {
            WriteLog(er?.ToString(), ConfigHelper.GetConfigPath() + "\\error.log", level, maxLength, isExtension, extension, true, false);
        }
    }
}
