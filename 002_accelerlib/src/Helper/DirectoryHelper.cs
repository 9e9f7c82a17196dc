using System;
using System.IO;

namespace accelerlib
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Copies a file, overwriting, while other programs may still write it (a log in use);
        /// false with the reason in err when it fails.
        /// </summary>
        public static bool FileCopy(string src, string dst, out string err)
        {
            err = "";
            try
            {
                using FileStream input = new(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using FileStream output = new(dst, FileMode.Create, FileAccess.Write, FileShare.None);
                input.CopyTo(output);
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the folder with everything in it, or with deleteSelf false only empties it. A
        /// missing folder is nothing to do; a failure throws.
        /// </summary>
        public static void DeleteFolder(string path, bool deleteSelf = true)
        {
            if (!Directory.Exists(path))
                return;
            if (deleteSelf)
            {
                Directory.Delete(path, true);
                return;
            }
            foreach (string file in Directory.GetFiles(path))
                File.Delete(file);
            foreach (string dir in Directory.GetDirectories(path))
                Directory.Delete(dir, true);
        }
    }
}
