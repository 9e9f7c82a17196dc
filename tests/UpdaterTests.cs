/*
 * Checks AppHelper.UpdateVersion against the collection's server: it returns false at the current
 * version and true for an older one, starting updater.exe beside the client with one argument. The
 * test writes a shell script under that name that records its first argument, waits for the
 * record, and reads the UpdaterModel JSON in it.
 */
using System.Diagnostics;
using System.Text;
using accelerlib;
using accelerlib.NetService.Model;

namespace tests
{
    /// <summary>
    /// In the backend collection so the update check reaches the server set up by the fixture.
    /// </summary>
    [Collection("backend")]
    public class UpdaterTests
    {
        [Fact]
        public void UpdateVersion_StartsTheUpdaterOnlyForAnOlderVersion()
        {
            // updater.exe beside the client: a script recording the one argument it is started with
            string updater = Path.Combine(AppContext.BaseDirectory, "updater.exe");
            string record = Path.Combine(Path.GetTempPath(), "updater-arg-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(updater, $"#!/bin/sh\nprintf '%s' \"$1\" > '{record}'\n");
            // The execute bit is needed for the script to start as a process.
            File.SetUnixFileMode(updater, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            try
            {
                Assert.False(AppHelper.UpdateVersion("810003", "0", "2.0.0", "beta", ""));
                Assert.True(AppHelper.UpdateVersion("810003", "0", "1.0.0", "beta", "42"));

                var watch = Stopwatch.StartNew();
                // Waits up to ten seconds for the record; the extra sleep gives printf time to
                // finish writing it.
                while (!File.Exists(record) && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(50);
                Thread.Sleep(100);

                // read back as the updater's EntryPoint does
                var model = SerializationHelper.ScriptDeserialize<UpdaterModel>(File.ReadAllText(record));
                // Installer URL, install path and temp path are stored as base64 of UTF-8 text.
                string Decode(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));
                Assert.Equal("https://download.example/setup-2.0.0.exe", Decode(model.InstallerURL));
                Assert.Equal(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), Decode(model.InstallPath));
                Assert.Equal("2.0.0", model.VerStr);
                Assert.Equal("0123456789abcdef0123456789abcdef", model.InstallerCheckSum);
                Assert.Equal("42", model.UID);
                string temp = Decode(model.TempUpdatePath);
                // The temp update folder is expected to hold a copy of updater.exe and is removed
                // here.
                Assert.True(File.Exists(Path.Combine(temp, "updater.exe")));
                Directory.Delete(temp, true);
            }
            finally
            {
                File.Delete(updater);
                File.Delete(record);
            }
        }
    }
}
