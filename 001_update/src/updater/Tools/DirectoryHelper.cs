/*
 * Deletes a folder tree as far as it can, and copies one tree over another, creating folders as
 * needed and overwriting files.
 */
using System.IO;
namespace updater.Tools
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// 删除目录, skipping what cannot be deleted (the running updater itself); nothing to do for a missing folder.
        /// </summary>
        public static void ProcessDelete(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                try { File.Delete(file); } catch { }
            }
            // Longest paths first puts children before their parents, so each non-recursive Delete
            // meets a folder already emptied; a folder that still holds an undeletable file stays.
            foreach (var sub in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length))
            {
                try { Directory.Delete(sub); } catch { }
            }
            try { Directory.Delete(dir); } catch { }
        }

        /// <summary>
        /// 复制目录, overwriting.
        /// </summary>
        public static void ProcessXcopy(string src, string dst)
        {
            foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                // Keeps the layout: with src C:\a, the file C:\a\x\y.dll lands at dst\x\y.dll.
                // Empty source folders are not recreated, and copy errors propagate.
                string target = Path.Combine(dst, Path.GetRelativePath(src, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
