using System;
using System.IO;

namespace accelerlib.HostFileEditor
{
    /// <summary>
    /// The system hosts file (%SystemRoot%\System32\drivers\etc\hosts). Writing it needs
    /// administrator rights; Save works on Windows only.
    /// </summary>
    public class HostsFile
    {
        public static HostsFile Instance { get; } = new HostsFile();

        /// <summary>
        /// The text Windows ships in the file: comments only, localhost resolved by DNS itself.
        /// </summary>
        public const string DefaultContent =
            "# Copyright (c) 1993-2009 Microsoft Corp.\r\n" +
            "#\r\n" +
            "# This is a sample HOSTS file used by Microsoft TCP/IP for Windows.\r\n" +
            "#\r\n" +
            "# This file contains the mappings of IP addresses to host names. Each\r\n" +
            "# entry should be kept on an individual line. The IP address should\r\n" +
            "# be placed in the first column followed by the corresponding host name.\r\n" +
            "# The IP address and the host name should be separated by at least one\r\n" +
            "# space.\r\n" +
            "#\r\n" +
            "# Additionally, comments (such as these) may be inserted on individual\r\n" +
            "# lines or following the machine name denoted by a '#' symbol.\r\n" +
            "#\r\n" +
            "# For example:\r\n" +
            "#\r\n" +
            "#      102.54.94.97     rhino.acme.com          # source server\r\n" +
            "#       38.25.63.10     x.acme.com              # x client host\r\n" +
            "\r\n" +
            "# localhost name resolution is handled within DNS itself.\r\n" +
            "#\t127.0.0.1       localhost\r\n" +
            "#\t::1             localhost\r\n";

        public string FilePath { get; } = Path.Combine(Environment.SystemDirectory, "drivers", "etc", "hosts");

        /// <summary>
        /// The text Save writes: the file as read at first use, or the default after RestoreDefault.
        /// </summary>
        public string Content { get; private set; }

        HostsFile()
        {
            Content = File.Exists(FilePath) ? File.ReadAllText(FilePath) : DefaultContent;
        }

        public void RestoreDefault()
        {
            Content = DefaultContent;
        }

        public void Save()
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("the system hosts file is written on Windows only");
            File.WriteAllText(FilePath, Content);
        }
    }
}
