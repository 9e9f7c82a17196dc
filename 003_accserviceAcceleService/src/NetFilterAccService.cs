using accservice.AcceleService.Controller;
using accservice.AcceleService.Model;
using accservice.Model.Enum;
using Serilog;
using System;

namespace accservice.AcceleService
{
    /// <summary>
    /// WFP mode: the local proxy (SSController) carries the traffic that the redirector
    /// (NFController) takes from the game's processes.
    /// </summary>
    public class NetFilterAccService : IAccService
    {
        public SSController SSController { get; } = new SSController();
        public NFController NFController { get; } = new NFController();

        /// <summary>
        /// The ACL file written from the game's acl text and handed to the local proxy; relative,
        /// like the redirector's files, and without spaces, as it goes unquoted on the command line.
        /// </summary>
        public string AclPath { get; set; } = "game.acl";

        public AccModeType GetAccType()
        {
            return AccModeType.WFP;
        }

        /// <summary>
        /// Expects a NetFilterConfig. On any failure what was started is stopped again.
        /// </summary>
        public AccStartStatus Start(IAccConfig config)
        {
            try
            {
                var cfg = config as NetFilterConfig;
                cfg.SetAclFile(AclPath);
                if (!SSController.Start(cfg.GameNodeConfig, cfg.SiteNodeConfig, AclPath, cfg.IsNodelay))
                {
                    SSController.Stop();
                    return new AccStartStatus() { IsStart = false, Status = NetFilterStatus.Err };
                }

                var status = NFController.StartNF(cfg);
                if (status != NetFilterStatus.OK)
                {
                    Stop();
                }
                return new AccStartStatus() { IsStart = status == NetFilterStatus.OK, Status = status };
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
                Stop();
                return new AccStartStatus() { IsStart = false, Status = NetFilterStatus.Err };
            }
        }

        public bool Stop()
        {
            NFController.Stop();
            SSController.Stop();
            return true;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
