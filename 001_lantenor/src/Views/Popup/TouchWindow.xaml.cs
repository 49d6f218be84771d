/*
 * Floating touch window that restores its last saved position from app config, keeps itself above
 * other windows, and switches the main window between minimized and maximized when clicked. On
 * load it attaches to its view model, places itself, then starts a background loop that reapplies
 * the topmost position every 750 ms. The volatile flag _needTopMost is the state shared with that
 * loop; closing the window clears it, which ends the loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.PInvoke;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.ViewModel.Popup;
using DravaLio.WinPos.Views.Main;
using Abp.Dependency;
using Application = System.Windows.Application;

namespace DravaLio.WinPos.Views.Popup
{
    /// <summary>
    /// TouchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TouchWindow
    {
        private TouchWindowViewModel _vm;
        /// <summary>
        /// The constructor resolves this from the IoC container, so the null default is replaced
        /// before any handler can log.
        /// </summary>
        public ILogger Logger { get; set; } = null;
        private readonly IAppConfigManager _appConfigManager;
        //控制是否需要置顶窗口
        private volatile bool _needTopMost = true;
        public TouchWindow()
        {
            _appConfigManager = IocManager.Instance.Resolve<IAppConfigManager>();
            Logger = IocManager.Instance.Resolve<ILoggerFactory>().Create(typeof(TouchWindow));
            InitializeComponent();
        }
        /// <summary>
        /// 当前窗口永远置顶一直保持顶级
        /// </summary>
        public void SetTopMost()
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            }
            catch (Exception ex)
            {
                Logger.Error("TouchWindow.SetTopMost Get Handle Error:" + ex);
            }
            // A zero handle means no native window exists yet, so the flag is cleared and the loop
            // below exits on its first check without calling SetWindowPos.
            _needTopMost = (handle != IntPtr.Zero);
            // The loop runs on a pool thread and touches only the native handle, not WPF objects.
            // It re-reads the volatile flag on each pass, so after a close it stops within one
            // sleep period.
            var _ = Task.Factory.StartNew(() =>
            {
                while (_needTopMost)
                {
                    Thread.Sleep(750);
                    // An insert-after handle of -1 is the Win32 topmost position. Repeating the
                    // call puts the window back in that position if another window has taken it.
                    NativeMethods.SetWindowPos(handle, new IntPtr(-1), 
                        0, 0, 0, 0, 83);
                }
            });
        }

        /// <summary>
        /// 窗体一加载后就显示
        /// </summary>
        private void TouchWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            _vm = DataContext as TouchWindowViewModel;
            _vm?.SetView(this);
            this.InitWindowLocation();
            this.SetTopMost();
        }

        private void TouchWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        { 
            _needTopMost = false;
        }

        private void TouchWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Takes the first open window whose exact type is MainWindow, so a subclass of it
            // would not match.
            var hideMain = Application.Current.Windows.Cast<Window>().FirstOrDefault(m => m.GetType() == typeof(MainWindow));
            if (hideMain == null) return;
            // A main window in the Normal state is left alone; only the minimized and maximized
            // states are swapped.
            switch (hideMain.WindowState)
            {
                case WindowState.Minimized:
                    hideMain.WindowState = WindowState.Maximized;
                    break;
                case WindowState.Maximized:
                    hideMain.WindowState = WindowState.Minimized;
                    break;
            }
        }

        private void InitWindowLocation()
        {
            try
            {
                //设置触摸窗位置读取配置进行初始化
                var touchWindowX = 0.0d;
                var touchWindowY = 0.0d;
                // The stored value is read as "x,y"; for example, "120,40" gives Left 120 and Top
                // 40. A missing or empty value places the window at 0,0.
                var lastValue = _appConfigManager.Read("TouchWindowLocation");
                if (!string.IsNullOrEmpty(lastValue))
                {
                    var value = lastValue.Split(',');
                    touchWindowX = double.Parse(value[0]);
                    touchWindowY = double.Parse(value[1]);
                }
                this.Left = touchWindowX;
                this.Top = touchWindowY;
            }
            catch (Exception ex)
            {
                Logger.Error("TouchWindow.InitWindowLocation Exception:" + ex.Message, ex);
            }
        }
    }
}
