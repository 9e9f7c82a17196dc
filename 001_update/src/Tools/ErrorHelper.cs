/*
 * Appends exception records, one line each with time, type and tag, to a per-day yyyyMMdd.err
 * file; every failure is swallowed, so callers never see an exception.
 */
using System.IO;
namespace update.Tools
{
    public enum GlobalErrorType
    {
        warning,
        error
    }

    /// <summary>
    /// 错误记录: the constructor sets the folder that ErrorPutting writes to.
    /// </summary>
    public class ErrorHelper
    {
        /// <summary>
        /// Static, so the last constructed instance sets it for all calls; while it is null, files
        /// go to the application base directory.
        /// </summary>
        private static string ErrorDir;

        public ErrorHelper(string dir)
        {
            ErrorDir = dir;
            try { Directory.CreateDirectory(dir); } catch { }
        }

        public static void ErrorPutting(Exception er, string tag, GlobalErrorType type)
        {
            try
            {
                string file = Path.Combine(ErrorDir ?? AppContext.BaseDirectory, DateTime.Now.ToString("yyyyMMdd") + ".err");
                File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {tag} {er}{Environment.NewLine}");
            }
            catch
            {
            }
        }
    }
}
