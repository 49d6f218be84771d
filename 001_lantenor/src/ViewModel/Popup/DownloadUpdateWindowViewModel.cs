/*
 * Downloads an update package, checks it against an expected SHA-1 hash and, if it matches, puts
 * it in place and restarts the application. The caller fills DownUrl and Hash, plus the version
 * texts for display, before calling DownloadFile. DownloadFile clears the Update folder and starts
 * an asynchronous download. Progress events feed BytesReceived and TotalBytesToReceive for the
 * view. The completion handler verifies the file, renames it from its temporary name to its final
 * name, and restarts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Views.Popup;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Popup
{
    public class DownloadUpdateWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private string _localVersion;
        private string _latestVersion;
        private string _updateContent;

        private long _totalBytesToReceive;
        private long _bytesReceived;

        /// <summary>
        /// 本地程序版本
        /// </summary>
        public string LocalVersion
        {
            get => _localVersion;
            set => Set(ref _localVersion, value);
        }

        /// <summary>
        /// 最新版本
        /// </summary>
        public string LatestVersion
        {
            get => _latestVersion;
            set => Set(ref _latestVersion, value);
        }

        /// <summary>
        /// 最新版本的更新内容
        /// </summary>
        public string UpdateContent
        {
            get => _updateContent;
            set => Set(ref _updateContent, value);
        }

        /// <summary>
        /// 需要下载文件的大小
        /// </summary>
        public long TotalBytesToReceive
        {
            get => _totalBytesToReceive;
            set => Set(ref _totalBytesToReceive, value);
        }

        /// <summary>
        /// 当前已下载文件大小
        /// </summary>
        public long BytesReceived
        {
            get => _bytesReceived;
            set => Set(ref _bytesReceived, value);
        }

        /// <summary>
        /// Expected hex SHA-1 of the package; it is compared ignoring case, so upper or lower case
        /// hex both match.
        /// </summary>
        public string Hash { get; set; }

        public string DownUrl { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var downloadUpdateWindow = this.GetView<DownloadUpdateWindow>();
                    downloadUpdateWindow.DialogResult = true;
                }, false);
            }
        }

        /// <summary>
        /// Working stays true after this method returns. It is cleared by the completion handler,
        /// or here only when starting the download throws.
        /// </summary>
        public void DownloadFile()
        {
            Logger.Info($"开始下载更新包,下载地址:{DownUrl}");
            try
            {
                //更新文件的电脑性能低下的话会处理3秒左右,所以需要添加等待界面
                Working = true;
                // The temporary name keeps the URL's extension: for a URL ending in ".zip" the
                // file is Update\TempUpdatePackage.zip. The completion handler rebuilds the same
                // path from DownUrl, so DownUrl must not change while downloading.
                var tempUpdatePackagePath = $"Update\\TempUpdatePackage{Path.GetExtension(DownUrl)}";
                // Deleting the whole folder first removes leftovers from earlier attempts,
                // including an existing UpdatePackage file, which would make the later File.Move
                // throw.
                if (Directory.Exists("Update"))
                {
                    Directory.Delete("Update", true);
                }

                Directory.CreateDirectory("Update");
                using (WebClient webClient = new WebClient())
                {
                    // A null DownUrl becomes an ArgumentNullException, which the catch below
                    // reports like any other failure to start.
                    Uri uri = new Uri(DownUrl ?? throw new ArgumentNullException(nameof(DownUrl)));
                    webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                    webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                    webClient.DownloadFileAsync(uri, tempUpdatePackagePath);
                }
            }
            catch (Exception e)
            {
                Working = false;
                Application.Current.ShowError("下载更新包出现异常," + e.Message);
                Logger.Error("下载更新包出现异常", e);
            }
        }

        /// <summary>
        /// 获取文件的HASH(SHA1)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string GetFileHash(string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    var fileContent = sha1.ComputeHash(fileStream);
                    // BitConverter produces dash-separated uppercase hex pairs; removing the
                    // dashes gives a 40-character string for a SHA-1 digest.
                    return BitConverter.ToString(fileContent).Replace("-", "");
                }
            }
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cleared first so the busy state ends on every outcome, including cancellation, which
            // returns without a message.
            Working = false;

            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                Application.Current.ShowError("下载更新包出现异常," + e.Error.Message);
                Logger.Error("下载更新包出现异常", e.Error);
                return;
            }

            var tempUpdatePackagePath = $"Update\\TempUpdatePackage{Path.GetExtension(DownUrl)}";
            var updatePackagePath = $"Update\\UpdatePackage{Path.GetExtension(DownUrl)}";

            var thisHash = GetFileHash(tempUpdatePackagePath);
            var equalHash = string.Equals(thisHash, Hash, StringComparison.CurrentCultureIgnoreCase);
            Logger.Info(
                $"更新文件已下载,开始比对文件HASH. 服务器HASH:{Hash} 本地HASH:{thisHash} 比对成功:{equalHash}");
            // On a mismatch the temporary file is deleted and nothing is renamed, so the
            // application keeps running on its current version.
            if (!equalHash)
            {
                Application.Current.ShowError("更新包HASH不匹配,这可能是文件未下载成功.");
                Logger.Info("更新包HASH不匹配,文件无效.将删除本地错误的更新包.");
                File.Delete(tempUpdatePackagePath);
                return;
            }

            // Only a verified file gets the final UpdatePackage name before the restart.
            File.Move(tempUpdatePackagePath, updatePackagePath);
            Application.Current.ReStartApp();
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            BytesReceived = e.BytesReceived;
            TotalBytesToReceive = e.TotalBytesToReceive;
        }
    }
}
