/*
 * Groups update settings: app name, version and update strings, installer URL and checksum, temp
 * and install paths, UID, Handel and an integer WaitTime. It has no JSON attributes and no logic.
 */
namespace accelerlib.NetService.Model
{
    public class UpdaterModel
    {
        public string AppName { set; get; }
        public string VerStr { set; get; }
        public string UpdateStr { set; get; }
        public string InstallerURL { set; get; }
        public string InstallerCheckSum { set; get; }
        public string TempUpdatePath { set; get; }
        public string InstallPath { set; get; }
        public string UID { set; get; }

        public string Handel { set; get; }
        public int WaitTime { set; get; }
    }
}
