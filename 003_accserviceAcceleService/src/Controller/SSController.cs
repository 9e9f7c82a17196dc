/*
 * Launches the configured proxy executable as up to two child processes, a site one and a game
 * one, and waits until each reports that it is listening. Start first kills every running process
 * with the executable's base name, then builds each child's command line from its serialized
 * config plus optional flags. It then polls the public State and SiteState fields until they
 * settle. The output handlers write those fields on the processes' output threads, moving them
 * from Starting to Started or Stopped as they read recognized text. Stop kills whichever child is
 * still running and leaves both fields unchanged.
 */
using accelerlib;
using accelerlib.Extension;
using accservice.AcceleService.Common;
using accservice.AcceleService.Model;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace accservice.AcceleService.Controller
{
    public class SSController
    {
        /// <summary>
        /// Re-read from the shared config instance on every access, so the path used is whatever
        /// the config holds at that moment.
        /// </summary>
        private string OPProxyName
            => AcceleServiceConfig.Instance.ProxyExe;

        /// <summary>
        /// Assigned only when Start gets a game config; it keeps the last launched process, which
        /// Stop kills if it has not exited.
        /// </summary>
        public Process GameInstance;
        /// <summary>
        /// Assigned only when Start gets a site config; Stop kills it in the same way.
        /// </summary>
        public Process SiteInsance;

        /// <summary>
        /// Returns true only when every requested child has reported "listening at" within the
        /// polling window. It returns false if the executable is missing, old processes survive, a
        /// child fails or times out, or an exception is thrown.
        /// </summary>
        public bool Start(LocalConfig game, LocalConfig site = null, string acl = "", bool tcpnodelay = true)
        {
            try
            {
                // Returns before anything is killed when the executable path does not exist.
                if (!OPProxyName.FileExist())
                {
                    Log.Logger.Error("not found " + OPProxyName);
                    return false;
                }

                // Up to five rounds, one second apart, of killing all processes named like the
                // executable, e.g. "proxy.exe" gives "proxy"; the loop breaks as soon as none
                // remain.
                for (int x = 0; x < 5; x++)
                {

                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(OPProxyName))
                       .ToList().ForEach(app =>
                       {
                           // A failed kill is swallowed so the other processes in the list are
                           // still tried.
                           try { app.Kill(); } catch { }
                       });

                    if (!Process.GetProcessesByName(Path.GetFileNameWithoutExtension(OPProxyName)).Any())
                        break;

                    Thread.Sleep(1000);
                }

                // Checked again because all five rounds can pass with processes still alive.
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(OPProxyName)).Any())
                {
                    Log.Logger.Error("未能正确关闭 " + Path.GetFileNameWithoutExtension(OPProxyName));
                    return false;
                }

                AppHelper.ClearSSlocalLoger();
                if (AppHelper.IsSuperMode) AppHelper.SSLocalLogger.Information("------------------------------------------------------------------------------------------------------");

                
                // The site child is launched before the game child; each is set up only when its
                // config is non-null.
                if (site != null)
                {
                    SiteInsance = AppHelper.GetProcess();
                    SiteInsance.StartInfo.FileName = OPProxyName;
                    string configJson = SerializationHelper.GetSerialization(site);
                    // The config is passed on the command line as UTF-8 JSON, Base64-encoded and
                    // then letter case swapped, so the helper must undo both steps in that order.
                    string encodedConfig =  Convert.ToBase64String(Encoding.UTF8.GetBytes(configJson)).ReversalStr();

                    if (AppHelper.IsSuperMode) Log.Logger.Debug(encodedConfig);                   

                    // With tcpnodelay, --no-delay is added; super mode appends -v -z in both
                    // branches here.
                    if (tcpnodelay)
                    {
                        SiteInsance.StartInfo.Arguments = $"--zm {encodedConfig} -u --no-delay " + (AppHelper.IsSuperMode ? "-v -z": "" );
                    }
                    else
                    {
                        SiteInsance.StartInfo.Arguments = $"--zm {encodedConfig} -u  " + (AppHelper.IsSuperMode ? "-v -z" : "");
                    }

                    // A null, empty or whitespace acl adds nothing.
                    if (!string.IsNullOrWhiteSpace(acl))
                    {
                        SiteInsance.StartInfo.Arguments += $" --acl {acl}";
                    }

                    // Plugin arguments need both a non-blank name and a non-blank option; a
                    // missing "<name>.exe" only logs a warning and the arguments are still added.
                    if (!string.IsNullOrWhiteSpace(site?.PluginName) && !string.IsNullOrWhiteSpace(site?.PluginOption))
                    {
                        if (!File.Exists(site?.PluginName + ".exe"))
                        {
                            Log.Warning("local not found " + (site?.PluginName) + ".exe");
                        }
                        SiteInsance.StartInfo.Arguments += $" --plugin {site?.PluginName} --plugin-opts {site?.PluginOption}";
                    }
                    
                    SiteInsance.OutputDataReceived += SiteInsance_OutputDataReceived;
                    // Stderr feeds the same handler, so the status text is recognized on either
                    // stream.
                    SiteInsance.ErrorDataReceived += SiteInsance_OutputDataReceived;
                    SiteInsance.StartInfo.Verb = "runas";
                    // Set before Start so that a line arriving right after launch is evaluated by
                    // the handler.
                    SiteState = AppState.Starting;
                    SiteInsance.Start();
                    // Async reads begin only after Start; the handlers were attached earlier so no
                    // early lines are skipped.
                    SiteInsance.BeginOutputReadLine();
                    SiteInsance.BeginErrorReadLine();
                }

                if (game != null)
                {
                    GameInstance = AppHelper.GetProcess();
                    GameInstance.StartInfo.FileName = OPProxyName;
                    string configJson = SerializationHelper.GetSerialization(game);
                    string encodedConfig =  Convert.ToBase64String(Encoding.UTF8.GetBytes(configJson)).ReversalStr();

                    if (AppHelper.IsSuperMode) Log.Logger.Debug(encodedConfig);

                    if (tcpnodelay)
                    {
                        GameInstance.StartInfo.Arguments = $"--zm {encodedConfig} -u --no-delay " + (AppHelper.IsSuperMode ? "-v -z": "");
                    }
                    else
                    {
                        // In this branch super mode passes only -v, whereas the site branch passes
                        // -v -z.
                        GameInstance.StartInfo.Arguments = $"--zm {encodedConfig} -u " + (AppHelper.IsSuperMode ? "-v" : "");
                    }

                    if (!string.IsNullOrWhiteSpace(acl))
                    {
                        GameInstance.StartInfo.Arguments += $" --acl {acl}";
                    }

                    GameInstance.OutputDataReceived += GameInsance_OutputDataReceived;
                    GameInstance.ErrorDataReceived += GameInsance_OutputDataReceived;
                    GameInstance.StartInfo.Verb = "runas";
                    // Set before Start, for the same reason as SiteState above.
                    State = AppState.Starting;
                    GameInstance.Start();
                    GameInstance.BeginOutputReadLine();
                    GameInstance.BeginErrorReadLine();
                }
               
                // Polls every 10 ms for 1000 rounds, about ten seconds; a timeout stops the
                // processes and returns false.
                for (int x = 0; x < 1000; x++)
                {
                    Thread.Sleep(10);
                    // The flags checked depend on which configs were given. With both, e.g. State
                    // Started and SiteState still Starting, polling goes on; if either is Stopped,
                    // both children are killed.
                    if(site != null && game != null)
                    {
                        if (State == AppState.Started && SiteState == AppState.Started)
                        {
                            return true;
                        }
                        else if (State == AppState.Stopped || SiteState == AppState.Stopped)
                        {
                            // Names the game if State is Stopped, otherwise the site.
                            Log.Logger.Error((State == AppState.Stopped ? "game" : "site") + " " + Path.GetFileNameWithoutExtension(OPProxyName) + "  start failed", MethodBase.GetCurrentMethod().Name);
                            Stop();
                            return false;
                        }
                    }
                    else if (game != null)
                    {
                        if (State == AppState.Started)
                        {
                            return true;
                        }
                        else if (State == AppState.Stopped)
                        {
                            Log.Logger.Error("game " + Path.GetFileNameWithoutExtension(OPProxyName) + " start failed", MethodBase.GetCurrentMethod().Name);
                            Stop();
                            return false;
                        }
                    }
                    else
                    {
                        if (SiteState == AppState.Started)
                        {
                            return true;
                        }
                        else if (SiteState == AppState.Stopped)
                        {
                            Log.Logger.Error("site " + Path.GetFileNameWithoutExtension(OPProxyName) + " start failed", MethodBase.GetCurrentMethod().Name);
                            Stop();
                            return false;
                        }
                    }

                 
                }
                // Reached after all rounds pass without a decision; the children are killed and
                // the start counts as failed.
                Stop();
                return false;
            }
            catch (Exception e)
            {
                // The exception is only logged; children already launched keep running here.
                Log.Logger.Error(e, MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }

        /// <summary>
        /// State tracks the game child and SiteState the site child; neither is reset when its
        /// config is null, so a value from an earlier call can remain.
        /// </summary>
        public AppState State = AppState.Waiting;
        public AppState SiteState = AppState.Waiting;
        /// <summary>
        /// Kills each child that exists and has not exited; errors are logged, not rethrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (GameInstance != null && !GameInstance.HasExited)
                {
                    GameInstance.Kill();
                }
                if (SiteInsance != null && !SiteInsance.HasExited)
                {
                    SiteInsance.Kill();
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Acts only while State is Starting, so the first decisive line settles the state and
        /// later lines are only logged in super mode. An exited process is marked Stopped before
        /// its text is examined.
        /// </summary>
        private void GameInsance_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                if (AppHelper.IsSuperMode)
                {
                    AppHelper.SSLocalLogger.Information("game local-> " + e.Data);
                }

                if (State == AppState.Starting)
                {
                    if (GameInstance.HasExited)
                    {
                        State = AppState.Stopped;
                    }
                    else if (e.Data.Contains("listening at"))
                    {
                        State = AppState.Started;
                        if (!AppHelper.IsSuperMode)
                        {
                            GameInstance.OutputDataReceived -= GameInsance_OutputDataReceived;
                            GameInstance.CancelOutputRead();
                        }
                    }
                    else if (e.Data.Contains("invalid config path") || e.Data.Contains("usage"))
                    {
                        State = AppState.Stopped;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the game handler, but for SiteState and the site child.
        /// </summary>
        private void SiteInsance_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                if (AppHelper.IsSuperMode)
                {
                    AppHelper.SSLocalLogger.Information("site local-> " + e.Data);
                }

                if (SiteState == AppState.Starting)
                {
                    if (SiteInsance.HasExited)
                    {
                        SiteState = AppState.Stopped;
                    }
                    else if (e.Data.Contains("listening at"))
                    {
                        SiteState = AppState.Started;
                        if (!AppHelper.IsSuperMode)
                        {
                            SiteInsance.OutputDataReceived -= SiteInsance_OutputDataReceived;
                            SiteInsance.CancelOutputRead();
                        }
                    }
                    else if (e.Data.Contains("invalid config path") || e.Data.Contains("usage"))
                    {
                        SiteState = AppState.Stopped;
                    }
                }
            }
        }
    }
}
