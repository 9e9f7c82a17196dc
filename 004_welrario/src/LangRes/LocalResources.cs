using System;
using System.IO;
using System.Windows;

namespace welrario.LangRes
{
    /// <summary>
    /// Resources read from the assembly's Resource items (Resources/).
    /// </summary>
    internal static class LocalResources
    {
        /// <summary>
        /// The tray icon, read anew at each use.
        /// </summary>
        internal static System.Drawing.Icon dradevo
        {
            get
            {
                using Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/op;component/Resources/dradevo.ico")).Stream;
                return new System.Drawing.Icon(stream);
            }
        }
    }
}
