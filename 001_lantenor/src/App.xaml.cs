/*
 * Boots the client: pins the working directory to the program folder, exits into the updater when
 * a downloaded package is waiting, and otherwise shows the splash window and defers setup until it
 * has rendered. Start then builds the ABP bootstrapper, adds log4net logging, initializes the
 * modules and opens the main window. The static Dispatcher hides the inherited instance property,
 * so static helpers can reach the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Abp;
using Abp.Castle.Logging.Log4Net;
using Castle.Facilities.Logging;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Views.Main;
using DravaLio.WinPos.Views.SplashScreen;

namespace DravaLio.WinPos
{
    public partial class App : Application
    {
        /// <summary>
        /// UI线程的Dispatcher(工作线程通过它切回UI线程)
        /// </summary>
        public new static Dispatcher Dispatcher => Current.Dispatcher;

        /// <summary>
        /// Abp启动器
        /// </summary>
        internal static AbpBootstrapper Bootstrapper { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //Update\ App_Data\ Updater.exe 都是相对程序目录的路径
            Environment.CurrentDirectory = AppContext.BaseDirectory;

            //已下载了更新包: 启动更新程序后退出
            if (UpdateHelper.GetUpdatePackage() != null)
            {
                UpdateHelper.RunUpdater();
                // Returning here skips the splash window and Start, so Bootstrapper stays null on
                // this path.
                Shutdown();
                return;
            }

            new SplashScreenWindow().Show();

            //启动页显示出来之后再初始化
            Dispatcher.BeginInvoke(new Action(Start), DispatcherPriority.Background);
        }

        private static void Start()
        {
            Bootstrapper = AbpBootstrapper.Create<DravaLioWpfModule>();
            Bootstrapper.IocManager.IocContainer.AddFacility<LoggingFacility>(f => f.UseAbpLog4Net().WithConfig("log4net.config"));
            Bootstrapper.Initialize();

            //MainWindow的构造函数会关闭启动页并显示登录窗口
            new MainWindow().Show();
        }
    }
}
