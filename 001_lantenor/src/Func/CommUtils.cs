/*
 * Connects the POS client to an external on-screen keyboard process and to shared UI state.
 * ShowKeyboard and HideKeyboard find the keyboard's top-level window by class name and send it a
 * JSON command through WM_COPYDATA. ShowKeyboard places the keyboard relative to a control's
 * screen rectangle. RefreshMemoryCache copies the first stored device's store and device identity
 * into the container-resolved memory cache. The frame helpers read and replace the content of the
 * open MainWindow's Frame. QueryNoReceiptNum fetches receipt counts from the gateway on a
 * background task and pushes the totals into several view models.
 */
using DravaLio.Domain.Repositories.Device;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using GatewayResDto = DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.Infrastructure.PInvoke;
using Castle.Core.Logging;
using DravaLio.WinPos.Model;
using DravaLio.WinPos.Views.Main;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using DravaLio.WinPos.ViewModel.Main;
using DravaLio.WinPos.ViewModel.Wine;
using Abp.Dependency;
using DravaLio.WinPos.ViewModel.Popup;

namespace DravaLio.WinPos.Func
{
    /// <summary>
    /// Registered with the ABP container as a singleton dependency, so one instance and its
    /// injected services serve every caller.
    /// </summary>
    public class CommUtils: ISingletonDependency
    {
        /// <summary>
        /// This is the Windows WM_COPYDATA message, which hands a block of data to another
        /// process's window; SendMessage waits until the receiver has handled it.
        /// </summary>
        private const int WmCopyData = 0x004A;

        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly IAppConfigManager _appConfigManager;
        private readonly IDeviceRepository _deviceRepository;

        public bool AutoPopKeyboard
        {
            get
            {
                // The result is false when the setting is missing or is not a valid boolean
                // string; the config is read again on every access.
                bool v = false;
                if (bool.TryParse(_appConfigManager.Read("AutoPopKeyboard"), out bool a))
                {
                    v = a;
                }

                return v;
            }
        }

        public CommUtils(ILogger logger, HttpUtils httpUtils, IAppConfigManager appConfigManager, IDeviceRepository deviceRepository)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _appConfigManager = appConfigManager;
            _deviceRepository = deviceRepository;
        }

        public void ShowKeyboard(FrameworkElement frameworkElement, string position = "CenterBottom",
            double offSetLeft = 0, double offsetTop = 0)
        {
            IntPtr hwnd = IntPtr.Zero;
            // Walks the top-level windows until one's class name contains the keyboard marker;
            // returning false from the callback stops the enumeration, so the first match wins.
            NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                var cn = new StringBuilder(512);
                NativeMethods.GetClassNameW(hWnd, cn, cn.Capacity);
                if (!cn.ToString().Contains("Jyh.SoftKeyboard.Core")) return true;
                hwnd = hWnd;
                return false;
            }, IntPtr.Zero);

            // If no keyboard window is running, there is nothing to send.
            if (hwnd == IntPtr.Zero) return;

            //获取控件在屏幕上的绝对位置
            var point = new Point(0, 0);
            // Point (0,0) is the control's top-left corner, and PointToScreen requires the element
            // to be displayed in a window; the keyboard receives this point with the actual size,
            // the offsets and the alignment, and places itself from them.
            var localPoint = frameworkElement.PointToScreen(point);
            
            var data = new
            {
                action = "ShowKeyboard",
                data = new
                {
                    x = localPoint.X,
                    y = localPoint.Y,
                    offsetLeft = offSetLeft,
                    offsetTop = offsetTop,
                    width = frameworkElement.ActualWidth,
                    height = frameworkElement.ActualHeight,
                    alignment = position
                }
            };
            var json = JsonConvert.SerializeObject(data);

            // cbData is a byte count, not a character count, so the UTF-8 length is measured and
            // one is added; for example, a 40-byte JSON gives a cbData of 41.
            var count = Encoding.UTF8.GetBytes(json).Length;

            COPYDATASTRUCT cpData;
            cpData.dwData = (IntPtr)100;
            cpData.lpData = json;
            cpData.cbData = count + 1;
            
            NativeMethods.SendMessage(hwnd, WmCopyData, 0, ref cpData);
        }

        public void HideKeyboard()
        {
            IntPtr hwnd = IntPtr.Zero;
            // Same window search as in ShowKeyboard.
            NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                var cn = new StringBuilder(512);
                NativeMethods.GetClassNameW(hWnd, cn, cn.Capacity);
                if (!cn.ToString().Contains("Jyh.SoftKeyboard.Core")) return true;
                hwnd = hWnd;
                return false;
            }, IntPtr.Zero);

            // The command carries an empty data object, so the receiver gets the same action/data
            // shape as the show command.
            var data = new
            {
                action = "HideKeyboard",
                data = new
                {
                }
            };
            var json = JsonConvert.SerializeObject(data);

            var count = Encoding.UTF8.GetBytes(json).Length;

            COPYDATASTRUCT cpData;
            cpData.dwData = (IntPtr)100;
            cpData.lpData = json;
            cpData.cbData = count + 1;

            NativeMethods.SendMessage(hwnd, WmCopyData, 0, ref cpData);
        }

        public void RefreshMemoryCache()
        {
            // Only the first device record is used; with no device, the cache keeps whatever it
            // held before.
            var device = _deviceRepository.FirstOrDefault();
            if (null == device) return;

            var memoryCache = IocManager.Instance.Resolve<IMemoryCache>();
            try
            {
                memoryCache.StoreId = device.StoreId;
                memoryCache.StoreName = device.StoreName;
                memoryCache.DeviceId = device.DeviceId;
                memoryCache.DeviceName = device.DeviceName;
            }
            finally
            {
                // Release runs in finally, so the resolved instance goes back to the container
                // even if an assignment throws.
                IocManager.Instance.Release(memoryCache);
            }
        }

        public void SetFrameContent(object content)
        {
            // Finds the MainWindow among the open windows by exact type, so subclasses are not
            // matched; Application.Current.Windows must be read on the UI thread.
            var mw = Application.Current.Windows.Cast<Window>()
                    .FirstOrDefault(m => m.GetType() == typeof(MainWindow)) as MainWindow;
            
            mw.Frame.Content = content;
        }

        public T GetFrameContent<T>() where T: FrameworkElement
        {
            var mw = Application.Current.Windows.Cast<Window>()
                    .FirstOrDefault(m => m.GetType() == typeof(MainWindow)) as MainWindow;
            
            // Yields null when the current frame content is not a T.
            return mw.Frame.Content as T;
        }

        //向服务端查询所有未处理订单数量
        internal void QueryNoReceiptNum()
        {
            // Runs on a task so the caller returns at once; failures inside are only logged, never
            // rethrown.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var jdViewModel = IocManager.Instance.Resolve<JdControlViewModel>();
                    var gatewayInputDto = new GatewayInputDto(ServicesEnum.WmBase)
                    {
                        action = "v1/Receipt/queryNoReceiptNum",
                        privateData = new {}
                    };

                    var res = _httpUtils.JsonInvoke<GatewayResDto.QueryNoReceiptNumResDto>(gatewayInputDto, null);
                    if (res.IsOk())
                    {
                        // The counts change only on a successful reply; otherwise the previous
                        // counts feed the total below.
                        jdViewModel.SaveWineOrderCount = res.data.SaveCount;
                        jdViewModel.OutWineOrderCount = res.data.OutCount;
                    }

                    // For example, 2 saved and 3 outgoing orders give a total of 5, which switches
                    // the title to its new-order text.
                    int totalNewMessageCount = jdViewModel.SaveWineOrderCount + jdViewModel.OutWineOrderCount;
                    
                    var mainWindowViewModel = IocManager.Instance.Resolve<MainWindowViewModel>();
                    // The badge and the window title change only when the menu item with this
                    // permission key exists.
                    var acceptMenuItem = mainWindowViewModel.ItemModels.FirstOrDefault(m => m.Perms == "cs_accpet");
                    if (null != acceptMenuItem)
                    {
                        acceptMenuItem.TotalNewMessageCount = totalNewMessageCount;
                        mainWindowViewModel.Title =
                            acceptMenuItem.TotalNewMessageCount > 0 ? "有新订单需要处理-lantenor" : "lantenor";
                    }

                    var touchWindowViewModel = IocManager.Instance.Resolve<TouchWindowViewModel>();
                    if (null != touchWindowViewModel)
                    {
                        // The touch window shows the same total as its notify number.
                        touchWindowViewModel.NotifyNumber = totalNewMessageCount;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("CommUtils.QueryNoReceiptNum Exception:" + ex.Message, ex);
                }
            });
        }
    }
}
