/*
 * Takes a feedback text and contact info, packs the local logs into a zip, uploads it to Qiniu
 * storage with a token fetched from the server, and then submits a feedback request with the file
 * URL and the current acceleration nodes. AppFeedBackSub does this work on a thread-pool task
 * while IsFeedbacking is true, then shows a success toast and closes the window, or shows a
 * failure toast. BILogFile repeats the same token-and-upload steps for a text message and returns
 * the resulting URL. ShowMsg and CloseWin go through the dispatcher, so either thread can call
 * them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Input;
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using Serilog;
using System.Reflection;
using System.Runtime.Versioning;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using welrario.Model;
using welrario.OPWIN;
using welrario.UI.CustomControl;
using Newtonsoft.Json.Linq;
using accelerlib.Extension;

namespace welrario.MVVM
{
    [SupportedOSPlatform("windows")]
    public class AppFeedBackViewModel : ObservableObject
    {
        private string _AccDescribe = "";
        private string _ContactInfo = "";
        /// <summary>
        /// Set just before the background task starts and cleared when it returns, whether or not
        /// it succeeded.
        /// </summary>
        private bool _IsFeedbacking = false;

        public string AccDescribe
        {
            get { return _AccDescribe; }
            set { SetProperty(ref _AccDescribe, value); }
        }
        public string ContactInfo
        {
            get { return _ContactInfo; }
            set { SetProperty(ref _ContactInfo, value); }
        }
        public bool IsFeedbacking
        {
            get { return _IsFeedbacking; }
            set { SetProperty(ref _IsFeedbacking, value); }
        }


        public ICommand AppFeedBackSubCommand { get; set; }
        public ICommand WinCloseCommand { get; set; }

        public AppFeedBackViewModel()
        {
            AppFeedBackSubCommand = new RelayCommand(AppFeedBackSub);
            WinCloseCommand = new RelayCommand(CloseWin);
        }

        /// <summary>
        /// This is async void, so an exception outside the task is caught by the outer catch and
        /// only logged, with no message shown to the user.
        /// </summary>
        private async void AppFeedBackSub()
        {
            try
            {
                if (AccDescribe.IsNullOrWhiteSpace())
                {
                    ShowMsg("反馈内容不能为空");
                    return;
                }
                string user_file_url = "";
                var local_log_path = Directory.GetCurrentDirectory() + @"\logs\";
                var temp_log_path = Directory.GetCurrentDirectory() + @"\templogs\";
                // The upload key and local zip name are the user's Rid, a dash, the local time as
                // 14 digits (yyyyMMddHHmmss), then .zip. This line throws when no user info is
                // loaded, which happens before IsFeedbacking is set.
                var key = $"{ViewModelLocator.UserInfoVM.UserInfo.Rid}-{DateTime.Now.ToString("yyyyMMddHHmmss")}.zip";
                var filePath = Directory.GetCurrentDirectory() + @"\" + key;
                IsFeedbacking = true;
                // Any exception inside the task is logged and becomes a null result, which the
                // caller treats as a failed submission.
                var feedback = await Task.Run<NetFeedback>(async () =>
                {
                    try
                    {
                        //按照logs原有结构复制临时目录
                        if (!Directory.Exists(temp_log_path))
                        {
                            Directory.CreateDirectory(temp_log_path);
                        }
                        if (Directory.Exists(local_log_path))
                        {
                            // Copies only the top-level files of logs, not its subfolders.
                            foreach (var item in Directory.GetFiles(local_log_path, "*.*"))
                            {
                                var temp_file_path = temp_log_path + Path.GetFileName(item);
                                DirectoryHelper.FileCopy(item, temp_file_path, out _);
                            }
                        }

                        //获取七牛token
                        var getqtoken = new NetGetQiNiuToken();
                        getqtoken.Fire();
                        // Without a token response of Code 1, no zip is made and the feedback is
                        // still sent, with an empty file URL.
                        if (getqtoken.OPRes?.Code == 1)
                        {
                            var fast = new FastZip { CreateEmptyDirectories = true, };
                            // The zip name is relative, so the archive lands in the current
                            // directory at filePath. It recurses over the temp log folder with an
                            // empty filter.
                            fast.CreateZip(key, temp_log_path, true, "");
                            var up = new Qiniu.Storage.FormUploader(
                                     new Qiniu.Storage.Config
                                     {
                                         Zone = Qiniu.Storage.Zone.ZoneCnEast,
                                         UseHttps = true,
                                         UseCdnDomains = true,
                                         ChunkSize = Qiniu.Storage.ChunkUnit.U2048K
                                     });
                            // The whole zip is read into memory and uploaded from a MemoryStream,
                            // so the file handle is already closed when the delete below runs.
                            FileStream fsUpload = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                            byte[] bytes = new byte[fsUpload.Length];
                            fsUpload.Read(bytes, 0, bytes.Length);
                            fsUpload.Close();
                            Stream stream1 = new MemoryStream(bytes);
                            var r = await up.UploadStream(stream1, "oppc/log/" + key, getqtoken.QiNiuToken.Token, null);
                            File.Delete(filePath);
                            // On HTTP 200, the key field of the response JSON is appended to the
                            // token's domain; domain D and key oppc/log/K give the URL D +
                            // oppc/log/K.
                            if (r.Code == 200)
                            {
                                var file = JToken.Parse(r.Text).GetJSONValue<string>("key");
                                user_file_url = getqtoken.QiNiuToken.Domain + file;
                            }
                        }
                        // Tries the delete up to four times, 500 ms apart, and stops at the first
                        // success. After four failures the zip stays on disk.
                        for (int k = 0; k < 4; k++)
                        {
                            try
                            {
                                File.Delete(filePath);
                                break;
                            }
                            catch
                            {
                                Thread.Sleep(500);
                            }
                        }
                        DirectoryHelper.DeleteFolder(temp_log_path, false);

                        Log.Logger.Information(user_file_url);
                        // Node details are appended to the sent text only, so the text box and a
                        // second submit keep the user's own words.
                        var describe = AccDescribe;
                        if (ViewModelLocator.AccServiceVM?.CurrentNodeInfo != null)
                        {
                            describe += $" 当前游戏加速线路id->{ViewModelLocator.AccServiceVM?.CurrentNodeInfo?.ID} " +
                        $"区域->{ViewModelLocator.AccServiceVM?.CurrentNodeInfo?.Alias} " +
                        $"下载线路id->{ViewModelLocator.AccServiceVM?.CurrentDLNodeInfo?.ID} " +
                        $"下载线路区域->{ViewModelLocator.AccServiceVM?.CurrentDLNodeInfo?.Alias} " +
                        $"登录游戏线路id->{ViewModelLocator.AccServiceVM?.CurrentSNNodeInfo?.ID} " +
                        $"登录游戏线路区域->{ViewModelLocator.AccServiceVM?.CurrentSNNodeInfo?.Alias}";
                        }



                        // The game name and the node's IP and port come from the current
                        // acceleration state and may be null. The feedback type is always the
                        // acceleration feedback type.
                        var netFeedback = new NetFeedback(GameFeedBackType.加速反馈,
                            describe, ViewModelLocator.AccServiceVM.CurrentAccGame?.Name, ContactInfo,
                            ViewModelLocator.AccServiceVM.CurrentNodeInfo?.IP,
                            ViewModelLocator.AccServiceVM.CurrentNodeInfo?.Port.ToString(),
                            user_file_url);

                        netFeedback.Fire();
                        return netFeedback;
                    }
                    catch (Exception err)
                    {
                        Log.Logger.Error(err.Message);
                        return null;
                    }
                });
                IsFeedbacking = false;
                // Success needs a non-null result with Code 1. The window closes only then, so
                // after a failure the text stays for another try.
                if (feedback?.OPRes.Code == 1)
                {
                    ShowMsg("提交成功！");
                    CloseWin();
                }
                else
                {
                    ShowMsg("提交失败！");
                }

            }
            catch (Exception err)
            {
                Log.Logger.Error(err, MethodBase.GetCurrentMethod()?.Name);
            }

        }

        private void CloseWin()
        {

            // Goes through the dispatcher, so both the UI continuation and other threads can close
            // the window.
            DispatcherHelper.CheckBeginInvokeOnUI(
                              () =>
                              {
                                  WindowManagementHelper.WinClose(WindowsResources.AppFeedBack, true);
                              }
                              );
        }

        /// <summary>
        /// Writes msg to BI_&lt;device id&gt;_&lt;timestamp&gt;.log in the current directory,
        /// uploads it under oppc/log/, and on HTTP 200 returns the domain plus the returned key. A
        /// missing token, any other status or any exception gives an empty string. The file is
        /// written only after the token succeeds. ConfigureAwait(false) means the caller's
        /// continuation need not resume on the UI thread.
        /// </summary>
        public async Task<string> BILogFile(string msg)
        {
            return await Task.Run<string>(async () =>
               {
                   var fileName = $"BI_{AppHelper.GetDeviceId()}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.log";
                   var tempFile = Directory.GetCurrentDirectory() + @"\" + fileName;
                   try
                   {
                       var getqtoken = new NetGetQiNiuToken();
                       getqtoken.Fire();
                       if (getqtoken.OPRes?.Code == 1)
                       {
                           File.WriteAllText(tempFile, msg);
                           var up = new Qiniu.Storage.FormUploader(
                           new Qiniu.Storage.Config
                           {
                               Zone = Qiniu.Storage.Zone.ZoneCnEast,
                               UseHttps = true,
                               UseCdnDomains = true,
                               ChunkSize = Qiniu.Storage.ChunkUnit.U2048K
                           });
                           FileStream fsUpload = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                           byte[] bytes = new byte[fsUpload.Length];
                           fsUpload.Read(bytes, 0, bytes.Length);
                           fsUpload.Close();
                           Stream stream1 = new MemoryStream(bytes);
                           var result = await up.UploadStream(stream1, "oppc/log/" + fileName, getqtoken.QiNiuToken.Token, null);
                           File.Delete(tempFile);
                           if (result.Code == 200)
                           {
                               var file = JToken.Parse(result.Text).GetJSONValue<string>("key");
                               return getqtoken.QiNiuToken.Domain + file;
                           }
                       }

                   }
                   catch { }
                   return string.Empty;
               }).ConfigureAwait(false);
        }

        private void ShowMsg(string msg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The toast is shown over the main window, with 1500 passed as its last argument.
                Toast.Show(msg,
                    WindowManagementHelper.GetWin<MainWindow>(WindowsResources.AccelerMain),
                    1500);
            });

        }
    }
}
