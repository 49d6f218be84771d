/*
 * Static Application helpers for notices and for exiting. The four Show methods differ only in
 * brush and in a path-markup icon on a 0–10 grid. Each one posts a Notifier window through the UI
 * dispatcher, so any thread may call them. ShutDownApp runs once under the _shutDown flag;
 * ReStartApp launches the new process first and then exits through ShutDownApp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Model.Const;

namespace DravaLio.WinPos.Func.Extensions
{
    /// <summary>
    /// Application的扩展: 消息提示, 退出, 重启
    /// </summary>
    public static class ApplicationExtensions
    {
        /// <summary>
        /// 0 until the first ShutDownApp call, then 1; it is only changed through Interlocked.
        /// </summary>
        private static int _shutDown;

        public static void ShowError(this Application application, string message)
        {
            ShowNotifier(message, Brushes.IndianRed, "M0,0 L10,10 M10,0 L0,10");
        }

        public static void ShowWarning(this Application application, string message)
        {
            ShowNotifier(message, Brushes.DarkOrange, "M5,0 L5,7 M5,9 L5,10");
        }

        public static void ShowInformation(this Application application, string message)
        {
            ShowNotifier(message, Brushes.SteelBlue, "M5,0 L5,1 M5,3 L5,10");
        }

        public static void ShowSuccess(this Application application, string message)
        {
            ShowNotifier(message, Brushes.SeaGreen, "M0,5 L4,9 L10,1");
        }

        /// <summary>
        /// 在UI线程中弹出消息窗口
        /// </summary>
        private static void ShowNotifier(string message, Brush backgroundBrush, string iconData)
        {
            // BeginInvoke queues the window and returns at once; the caller never waits for it to
            // appear.
            App.Dispatcher.BeginInvoke(new Action(() =>
            {
                new Notifier
                {
                    DataContext = new NotifierViewModel
                    {
                        Message = message,
                        BackgroundBrush = backgroundBrush,
                        IconData = Geometry.Parse(iconData)
                    }
                }.Show();
            }));
        }

        /// <summary>
        /// 停止Abp(包括后台工作者)后退出程序,多次调用只执行一次
        /// </summary>
        public static void ShutDownApp(this Application application)
        {
            // Exchange returns the old value, so only the first caller sees 0 and proceeds; every
            // later or concurrent call returns here.
            if (Interlocked.Exchange(ref _shutDown, 1) == 1) return;

            // The null check covers an exit before Start has created the bootstrapper.
            App.Bootstrapper?.Dispose();
            App.Dispatcher.Invoke(() => application.Shutdown());
        }

        /// <summary>
        /// 重新启动程序
        /// </summary>
        public static void ReStartApp(this Application application)
        {
            Process.Start(Path.Combine(AppContext.BaseDirectory, StringDef.MainProcessFileName));
            application.ShutDownApp();
        }
    }
}
