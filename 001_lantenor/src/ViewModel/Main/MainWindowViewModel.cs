/*
 * Runs the main window of a desktop client. It shows the store name, the signed-in user and a
 * clock that ticks once a second. It builds the side menu from the permission codes held in the
 * in-memory cache, and it swaps the central frame's content when a menu item is chosen. The view
 * calls AfterViewLoadedInit from its Loaded handler to fill the menu, and ChangeContent maps the
 * same Perms codes that AfterViewLoadedInit assigns. AddBackgroundWorks registers recurring
 * workers and queues one-off jobs, and CheckUpdate asks the gateway for the latest version on a
 * worker thread and sends any update dialog back to the UI dispatcher. As an ABP singleton, one
 * instance and its clock timer serve the whole application.
 */
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.MessageBox;
using DravaLio.WinPos.Model;
using GalaSoft.MvvmLight.Command;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Threading.BackgroundWorkers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Model.Const;
using DravaLio.WinPos.Model.Update;
using DravaLio.WinPos.ViewModel.Popup;

namespace DravaLio.WinPos.ViewModel.Main
{
    /// <summary>
    /// 主窗口ViewModel
    /// </summary>
    public class MainWindowViewModel : RalnetoViewModel, ISingletonDependency
    {
        /// <summary>
        /// These services come from the container. The cache supplies the store, user and
        /// permission (Routers) data, and the config manager supplies string settings that this
        /// class parses as booleans. The two ABP managers receive the workers and jobs from
        /// AddBackgroundWorks.
        /// </summary>
        private readonly CommUtils _commUtils;
        private readonly IMemoryCache _memoryCache;
        private readonly IBackgroundWorkerManager _backgroundWorkerManager;
        private readonly IBackgroundJobManager _backgroundJobManager;
        private readonly IAppConfigManager _appConfigManager;

        /// <summary>
        /// As an ISingletonDependency this runs once per container, so the header texts and the
        /// clock timer are set up only once for the whole session.
        /// </summary>
        public MainWindowViewModel(
            IBackgroundWorkerManager backgroundWorkerManager,
            IAppConfigManager appConfigManager,
            CommUtils commUtils,
            IMemoryCache memoryCache,
            IBackgroundJobManager backgroundJobManager)
        {
            _backgroundWorkerManager = backgroundWorkerManager;
            _appConfigManager = appConfigManager;
            _commUtils = commUtils;
            _memoryCache = memoryCache;
            _backgroundJobManager = backgroundJobManager;

            // TenantDisplay falls back to empty text when the cache has no store name, so the
            // binding never receives null.
            TenantDisplay = memoryCache.StoreName ?? "";
            // Builds "surname(user name)", e.g. "Wang" and "wang01" give "Wang(wang01)". Under
            // string concatenation a null part becomes empty, so a missing surname yields
            // "(wang01)".
            UserDisplay = memoryCache.SureName +  "(" + memoryCache.UserName + ")";
            //修改关闭按钮的行为
            ClickCloseBtnMinForm = false;
            // A missing key, or text that bool.TryParse rejects, leaves the flag false. "true" in
            // any letter case turns it on.
            if (bool.TryParse(appConfigManager.Read("ClickCloseBtnMinForm"), out bool clickCloseBtnMinForm))
            {
                ClickCloseBtnMinForm = clickCloseBtnMinForm;
            }

            // At ApplicationIdle priority a tick runs only when the UI thread has nothing more
            // urgent, so the clock can lag under load. TimeNow stays null until the first tick,
            // about one second after construction.
            DispatcherTimer dispatcherTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle) { Interval = TimeSpan.FromSeconds(1) };
            // The time is formatted year first, on a 24-hour clock, with seconds.
            dispatcherTimer.Tick += (object sender, EventArgs e) => { TimeNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); };
            // The timer is started here and is not stopped anywhere in this class.
            dispatcherTimer.Start();
        }

        /// <summary>
        /// 菜单
        /// </summary>
        private ObservableCollection<MenuItemModel> _menuItemModels = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// 菜单
        /// </summary>
        public ObservableCollection<MenuItemModel> ItemModels
        {
            get => _menuItemModels;
            // Replacing the whole collection goes through Set so that bindings are notified.
            // AfterViewLoadedInit instead clears and refills the existing instance, and the
            // ObservableCollection reports those changes itself.
            set => Set(ref _menuItemModels, value);
        }
        
        /// <summary>
        /// 显示时间
        /// </summary>
        private string _timeNow;
        /// <summary>
        /// 显示时间
        /// </summary>
        public string TimeNow
        {
            get => _timeNow;
            // Written by the one-second timer on the UI thread. Bindings read it as ready-made
            // text.
            set => Set(ref _timeNow, value);
        }
        /// <summary>
        /// 显示租户名称
        /// </summary>
        private string _tenantDisplay;
        /// <summary>
        /// 显示租户名称
        /// </summary>
        public string TenantDisplay
        {
            get => _tenantDisplay;
            set => Set(ref _tenantDisplay, value);
        }
        /// <summary>
        /// 显示员工姓名
        /// </summary>
        private string _userDisplay;
        /// <summary>
        /// 显示员工姓名
        /// </summary>
        public string UserDisplay
        {
            get => _userDisplay;
            set => Set(ref _userDisplay, value);
        }

        /// <summary>
        /// 点击关闭按钮,是退出,还是隐藏到程序.
        /// </summary>
        private bool _clickCloseBtnMinForm;
        /// <summary>
        /// 点击关闭按钮,是退出,还是隐藏到程序.
        /// </summary>
        public bool ClickCloseBtnMinForm
        {
            get => _clickCloseBtnMinForm;
            // Filled from config in the constructor. This class only stores and announces the
            // value and does not act on it.
            set => Set(ref _clickCloseBtnMinForm, value);
        }

        /// <summary>
        /// 当前选中的菜单
        /// </summary>
        private MenuItemModel _selectedMenuModel;
        /// <summary>
        /// 当前选中的菜单
        /// </summary>
        public MenuItemModel SelectedMenuModel
        {
            get => _selectedMenuModel;
            // Only stored and announced here. ChangeContent takes its menu item as an argument and
            // does not read this property.
            set => Set(ref _selectedMenuModel, value);
        }

        /// <summary>
        /// 退出系统命令
        /// </summary>
        public ICommand CloseCommand
        {
            // The getter builds a new RelayCommand on every read, so each binding that reads
            // CloseCommand gets its own instance. Execution asks for confirmation before shutting
            // the application down.
            get => new RelayCommand(() =>
            {
                // The main window is looked up on each execution, so the confirm dialog is owned
                // by the window and centred on it.
                var parent = GetView<Views.Main.MainWindow>();
                // ShowDialog returns bool?, and only an explicit true counts. Cancelling or
                // closing the dialog (false or null) keeps the application running.
                if (new ConfirmDialog("要退出软件吗?")
                {
                    Owner = parent,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Title = "lantenor"
                }.ShowDialog() == true)
                {
                    Application.Current.ShutDownApp();
                }
            });
        }

        /// <summary>
        /// 最下化窗口命令
        /// </summary>
        public ICommand MinCommand
        {
            // Minimizes at once without asking. Like CloseCommand, it builds a new command on each
            // read.
            get => new RelayCommand(() => { var parent = GetView<Views.Main.MainWindow>(); parent.WindowState = WindowState.Minimized; });
        }

        /// <summary>
        /// 添加系统的Work
        /// </summary>
        internal void AddBackgroundWorks()
        {
            //启动上传日志的BackgroundWorker
            _backgroundWorkerManager.Add(IocManager.Instance.Resolve<BackgroundWorker.LogUploadBackgroundWorker>());
            //启动保持长连接的BackgroundWorker
            _backgroundWorkerManager.Add(IocManager.Instance.Resolve<BackgroundWorker.IotConnectGuardBackgroundWorker>());
            //添加定时查询
            _backgroundWorkerManager.Add(IocManager.Instance.Resolve<BackgroundWorker.OnLineOrderQueryBackgroundWorker>());

            //向后台添加上传设备信息的Job.
            _backgroundJobManager.EnqueueAsync<BackgroundJob.UploadDeviceInfoJob, int>(0, BackgroundJobPriority.Normal);
            
            //添加获取网点打印机信息的打印Job
            _backgroundJobManager.EnqueueAsync<BackgroundJob.PushPrintPointsJob, int>(0, BackgroundJobPriority.Normal);
            // The three workers are resolved from the container and added first. The two jobs are
            // then queued at normal priority with argument 0. The tasks that EnqueueAsync returns
            // are not awaited, so this method can go on before the jobs are stored, and an enqueue
            // error is not seen here. QueryNoReceiptNum is called last, after the workers and jobs
            // have been handed off.
            _commUtils.QueryNoReceiptNum();
        }
        /// <summary>
        /// 显示触摸窗口
        /// </summary>
        public void ShowTouchWindow()
        {

            // Off by default: a missing key, or text that bool.TryParse rejects, leaves show
            // false.
            var show = false;
            if (bool.TryParse(_appConfigManager.Read("ShowTouchWindow"), out bool c))
            {
                show =c;
            }
            if (show)
            {
                // A new modeless TouchWindow is created on every call, so calling twice opens two
                // windows. Nothing here keeps a reference to the window.
                new Views.Popup.TouchWindow().Show();
            }
        }

        /// <summary>
        /// 向服务端查询本程序的最新版本,版本不同时弹出下载更新窗口
        /// </summary>
        internal void CheckUpdate()
        {
            // The whole check runs on a thread-pool task so the HTTP call does not block the UI.
            // The method returns at once, and its caller gets neither a result nor an exception.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The request names the gateway action and sends the main process file name as
                    // appName, so the server answers for this program.
                    var input = new GatewayInputDto(ServicesEnum.DravaLio)
                    {
                        action = "v1/version/findLatest",
                        privateData = new { appName = StringDef.MainProcessFileName }
                    };
                    // JsonInvoke is called synchronously inside the task, so the task waits for
                    // the reply before comparing versions.
                    var res = IocManager.Instance.Resolve<HttpUtils>().JsonInvoke<UpdateContract>(input);
                    var localVersion = GlobalStatics.Instance.FileVersion;
                    if (!res.IsOk() || res.data?.Version == null || res.data.Version.ToString() == localVersion)
                    {
                        return;
                    }

                    // Windows must be created on the UI thread, so the dialog is queued to
                    // App.Dispatcher. BeginInvoke returns immediately, so the surrounding
                    // try/catch does not cover exceptions raised inside this lambda.
                    App.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new Views.Popup.DownloadUpdateWindow
                        {
                            Owner = GetView<Views.Main.MainWindow>(),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        // The direct cast relies on the window having set a
                        // DownloadUpdateWindowViewModel as its DataContext. Any other type throws
                        // InvalidCastException on the UI thread.
                        var vm = (DownloadUpdateWindowViewModel)window.DataContext;
                        vm.LocalVersion = localVersion;
                        vm.LatestVersion = res.data.Version.ToString();
                        vm.UpdateContent = res.data.Update_content;
                        vm.DownUrl = res.data.Down_url;
                        vm.Hash = res.data.Hash;
                        // All fields are set before ShowDialog, so the modal dialog opens already
                        // holding both versions, the update notes, the download URL and the hash.
                        window.ShowDialog();
                    }));
                }
                catch (Exception ex)
                {
                    // Only the message and the exception go to the log; the user sees nothing when
                    // the check fails.
                    Logger.Error("MainWindowViewModel.CheckUpdate Exception:" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// 切换到指定menuItem的UI
        /// </summary>
        /// <param name="menuItemModel"></param>
        internal void ChangeContent(MenuItemModel menuItemModel)
        {
            // A null item does nothing and leaves the current frame content in place.
            if (menuItemModel==null)
            {
                return;
            }
            // Perms is matched exactly and case-sensitively against fixed codes. Each case builds
            // a new control, so switching away from a page and back shows that page fresh rather
            // than restoring its earlier state.
            switch (menuItemModel.Perms)
            {
                case "cs_wine": _commUtils.SetFrameContent(new Views.Wine.IndexControl()); break;
                case "cs_commodity": _commUtils.SetFrameContent(new Views.Goods.IndexControl()); break;
                case "cs_accpet": _commUtils.SetFrameContent(new Views.Wine.JdControl()); break;
                case "cs_more": _commUtils.SetFrameContent(new Views.More.IndexControl()); break;
                case "cs_print": _commUtils.SetFrameContent(new Views.Print.PrintJobControl()); break;

                // "cs_tp" and "cs_tp1" are separate codes that open different pages. Every code
                // that AfterViewLoadedInit can put in the menu has a case in this switch, so a
                // code added or renamed in only one of the two methods falls into the default
                // warning.
                case "cs_tp": _commUtils.SetFrameContent(new Views.Shift.IndexControl()); break;
                case "cs_bill": _commUtils.SetFrameContent(new Views.Bill.IndexControl()); break;
                case "cs_meal": _commUtils.SetFrameContent(new Views.OrderSheet.IndexControl()); break;
                case "cs_member": _commUtils.SetFrameContent(new Views.Member.IndexControl()); break;

                case "cs_tp1": _commUtils.SetFrameContent(new Views.Reserve.IndexControl()); break;
                // An unknown or null Perms shows a warning and leaves the current content
                // unchanged.
                default: Application.Current.ShowWarning("您目前不能使用该功能,如有疑问,请联系您的销售人员."); break;
            }
        }

        /// <summary>
        /// 在监听该ViewModel对应的View窗口的Loaded事件中调用
        /// </summary>
        public void AfterViewLoadedInit()
        {
            //判断当前有权限的菜单列表,添加列表的顺序,显示时的顺序是和列表中的顺序相同
            if (_memoryCache.Routers == null || _memoryCache.Routers.Length == 0)
            {
                // Null or empty Routers means the user has no permission at all. The user is told,
                // and the method returns before ItemModels is cleared, so the collection keeps
                // whatever it held.
                Application.Current.ShowInformation("抱歉,您不能使用本系统.因为系统管理员未为您分配任何权限.");
                return;
            }
            //菜单列表
            ItemModels.Clear();
            // ItemModels is cleared first, so calling this again rebuilds the menu without
            // duplicates. Menu order follows these blocks (meal, wine, accpet, member, bill, tp,
            // commodity, print, tp1, more), not the order of Routers. Codes not checked here never
            // appear in the menu. Each block scans Routers twice, once with Any and once with
            // First, so duplicate codes still give one item, titled with the first match's
            // MenuName.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_meal"))
            {
                //外卖
                var menu = new MenuItemModel()
                {
                    Perms = "cs_meal",
                    IconWidth = 18,
                    IconHeight = 20,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_meal").MenuName,
                    Icon = "M358.4 908.8h-52.48c-17.92 0-33.28-15.36-33.28-34.56V531.2c-48.64-15.36-79.36-47.36-79.36-83.2V145.92c0-16.64 15.36-30.72 33.28-30.72h12.8c17.92 0 33.28 14.08 33.28 30.72v181.76h19.2V145.92c0-16.64 15.36-30.72 33.28-30.72h12.8c17.92 0 33.28 14.08 33.28 30.72v181.76h19.2V145.92c0-16.64 15.36-30.72 33.28-30.72h12.8c17.92 0 33.28 14.08 33.28 30.72V448c0 37.12-30.72 69.12-79.36 83.2v343.04c1.28 19.2-14.08 34.56-32 34.56z m-131.84-768c-5.12 0-7.68 2.56-7.68 5.12V448c0 26.88 28.16 51.2 70.4 61.44 5.12 1.28 10.24 6.4 10.24 12.8v353.28c0 5.12 3.84 8.96 7.68 8.96h51.2c3.84 0 7.68-3.84 7.68-8.96V520.96c0-6.4 3.84-11.52 10.24-12.8 42.24-10.24 70.4-35.84 70.4-61.44v-300.8c0-2.56-3.84-5.12-7.68-5.12h-12.8c-5.12 0-7.68 2.56-7.68 5.12v194.56c0 7.68-5.12 12.8-12.8 12.8h-44.8c-7.68 0-12.8-5.12-12.8-12.8V145.92c0-2.56-2.56-5.12-7.68-5.12h-12.8c-5.12 0-7.68 2.56-7.68 5.12v194.56c0 7.68-5.12 12.8-12.8 12.8h-44.8c-7.68 0-12.8-5.12-12.8-12.8V145.92c0-2.56-2.56-5.12-7.68-5.12h-15.36zM723.2 908.8h-47.36c-17.92 0-33.28-15.36-33.28-34.56v-249.6H601.6c-16.64 0-30.72-15.36-30.72-34.56V291.84c0-90.88 65.28-166.4 153.6-175.36h1.28c17.920 32 15.36 32 34.56V876.8c-1.28 16.64-16.64 32-34.56 32z m2.56-768c-74.24 8.96-129.28 72.96-129.28 151.04v298.24c0 5.12 2.56 8.96 5.12 8.96h53.76c7.68 0 12.8 5.12 12.8 12.8v263.68c0 5.12 3.84 8.96 7.68 8.96h47.36c3.84 0 7.68-3.84 7.68-8.96V149.76c0-5.12-2.56-8.96-5.12-8.96z".Replace("c17.920 32", "c17.92 0 32")
                };
                // The Icon literal above has one substring rewritten by Replace before it is
                // assigned. If an edit to the literal removes that substring, Replace leaves the
                // text unchanged. Adding the item raises CollectionChanged, so the bound menu
                // grows at once.
                ItemModels.Add(menu);
            }
            // Icon sizes are set per item and reach the view through the model. This one is 18x18,
            // while the meal item is 18x20.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_wine"))
            {
                //分餐
                var menu = new MenuItemModel()
                {
                    Perms = "cs_wine",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_wine").MenuName,
                    Icon = "M854.9376 870.4H904.533333a17.066667 17.066667 0 0 0 17.066667-17.066667V204.8a17.066667 17.066667 0 0 0-17.066667-17.066667H119.466667a17.066667 17.066667 0 0 0-17.066667 17.066667v648.533333a17.066667 17.066667 0 0 0 17.066667 17.066667h68.266666V554.666667a110.967467 110.967467 0 0 1 68.266667-102.434134V324.266667a17.066667 17.066667 0 0 1 17.066667-17.066667h51.2a17.066667 17.066667 0 0 1 17.066666 17.066667v127.965866c40.0896 16.725333 68.266667 56.285867 68.266667 102.434134V870.4h66.6624A213.896533 213.896533 0 0 1 460.8 790.2208c0-104.0384 73.813333-190.395733 170.666667-207.0528V546.133333a17.066667 17.066667 0 0 1-17.066667-17.066666v-34.133334a17.066667 17.066667 0 0 1 17.066667-17.066666h68.266666a17.066667 17.066667 0 0 1 17.066667 17.066666v34.133334a17.066667 17.066667 0 0 1-17.066667 17.066666v37.034667c96.853333 16.657067 170.666667 103.0144 170.666667 207.0528 0 28.398933-5.495467 55.466667-15.4624 80.1792zM119.466667 119.466667h785.066666a85.333333 85.333333 0 0 1 85.333334 85.333333v648.533333a85.333333 85.333333 0 0 1-85.333334 85.333334H119.466667a85.333333 85.333333 0 0 1-85.333334-85.333334V204.8a85.333333 85.333333 0 0 1 85.333334-85.333333z m221.866666 750.933333V554.666667a42.666667 42.666667 0 1 0-85.333333 0V870.4h85.333333z m211.677867 0h225.1776A144.5888 144.5888 0 0 0 802.133333 790.2208C802.133333 711.594667 740.625067 648.533333 665.6 648.533333s-136.533333 63.061333-136.533333 141.687467c0 29.252267 8.533333 56.951467 23.944533 80.1792z M665.6 836.266667a68.266667 68.266667 0 1 1 0-136.533334 68.266667 68.266667 0 0 1 0 136.533334zM273.066667 221.866667h51.2a17.066667 17.066667 0 0 1 17.066666 17.066666v102.4h-85.333333v-102.4a17.066667 17.066667 0 0 1 17.066667-17.066666z"
                };
                ItemModels.Add(menu);
            }
            // The code "cs_accpet" is spelled the same way here, in ChangeContent and in the
            // Routers lookup. All three must match exactly, or the item is skipped or hits the
            // default warning.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_accpet"))
            {
                var menu = new MenuItemModel()
                {
                    Perms = "cs_accpet",
                    Icon = "M761.503029 2.90619 242.121921 2.90619c-32.405037 0-58.932204 26.060539-58.932204 58.527998l0 902.302287c0 32.156374 26.217105 58.216913 58.932204 58.216913l519.381108 0c32.344662 0 58.591443-26.060539 58.591443-58.216913L820.094472 61.123103C820.094472 28.966729 793.847691 2.90619 761.503029 2.90619M452.878996 61.123103l98.147344 0c6.780427 0 12.31549 5.536087 12.31549 12.253068 0 6.748704-5.535063 12.253068-12.31549 12.253068l-98.147344 0c-6.779404 0-12.345166-5.504364-12.345166-12.253068C440.532807 66.659189 446.099592 61.123103 452.878996 61.123103M501.641583 980.593398c-29.636994 0-53.987588-23.946388-53.987588-53.677527 0-29.356608 24.039509-53.614082 53.987588-53.614082 29.91738 0 53.987588 23.883967 53.987588 53.614082C555.629171 956.647009 531.559986 980.593398 501.641583 980.593398M766.35657 803.142893c0 16.23373-13.186324 29.107945-29.233811 29.107945l-470.618521 0c-16.35755 0-29.325909-13.186324-29.325909-29.107945L237.178329 163.500794c0-16.232706 13.279445-29.138644 29.325909-29.138644l470.246037 0c16.420995 0 29.357632 13.1853 29.357632 29.138644l0 639.642099L766.35657 803.142893zM766.35657 803.142893",
                    IconWidth = 15,
                    IconHeight = 20,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_accpet").MenuName
                };
                ItemModels.Add(menu);
            }
            // The member item uses a 19x19 icon, unlike the 18-wide icons of most other items.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_member"))
            {
                var menu = new MenuItemModel()
                {
                    Perms = "cs_member",
                    IconWidth = 19,
                    IconHeight = 19,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_member").MenuName,
                    Icon = "M512 952C268.992 952 72 755.008 72 512S268.992 72 512 72 952 268.992 952 512 755.008 952 512 952z m0-48c216.48 0 392-175.52 392-392S728.48 120 512 120 120 295.52 120 512 295.52 904 512 904z m-102.72-535.264l105.472 312.768 104.256-312.768h55.744L540.736 736H488l-133.76-367.264h55.04z"
                };
                ItemModels.Add(menu);
            }
            // The bill item's title comes from the first Routers entry with this code, so the
            // server decides the label and this block only checks that the code is present.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_bill"))
            {
                var menu = new MenuItemModel()
                {
                    Perms = "cs_bill",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_bill").MenuName,
                    Icon = "M170.666667 213.333333h682.666666v85.333334H170.666667V213.333333z m0 512h426.666666v85.333334H170.666667v-85.333334z m0-256h682.666666v85.333334H170.666667v-85.333334z"
                };
                ItemModels.Add(menu);
            }
            // "cs_tp" is checked separately from "cs_tp1" further down, so a user can be granted
            // either one without the other.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_tp"))
            {
                var menu = new MenuItemModel()
                {
                    Perms = "cs_tp",
                    Icon = "M336.549495 402.876768c0 18.230303 14.868687 33.09899 33.09899 33.09899 18.230303 0 33.09899-14.868687 33.09899-33.09899 0-18.230303-14.868687-33.09899-33.09899-33.09899-18.230303 0-33.09899 14.868687-33.09899 33.09899z m0 0M799.935354 654.480808h-330.989899c-13.187879 0-19.911111 13.187879-19.911112 26.505051 0 13.187879 13.187879 26.505051 19.911112 26.50505h324.395959c13.187879 0 19.911111-13.187879 19.911111-26.50505 6.593939-13.317172-6.723232-26.505051-13.317171-26.505051z m0 0M336.549495 680.856566c0 18.230303 14.868687 33.09899 33.09899 33.09899 18.230303 0 33.09899-14.868687 33.09899-33.09899 0-18.230303-14.868687-33.09899-33.09899-33.09899-18.230303 0-33.09899 14.868687-33.09899 33.09899z m0 0M336.549495 541.866667c0 18.230303 14.868687 33.09899 33.09899 33.09899 18.230303 0 33.09899-14.868687 33.09899-33.09899 0-18.230303-14.868687-33.09899-33.09899-33.09899-18.230303 0-33.09899 14.868687-33.09899 33.09899z m0 0M799.935354 515.361616h-330.989899c-13.187879 0-19.911111 13.187879-19.911112 26.505051 0 13.187879 13.187879 26.505051 19.911112 26.50505h324.395959c13.187879 0 19.911111-13.187879 19.911111-26.50505 6.593939-13.187879-6.723232-26.505051-13.317171-26.505051z m0-138.989899h-330.989899c-6.593939 0-19.911111 13.187879-19.911112 26.505051 0 13.187879 13.187879 26.505051 19.911112 26.50505h324.395959c13.187879 0 19.911111-13.187879 19.911111-26.50505 6.593939-13.187879-6.723232-26.505051-13.317171-26.505051z m0 0 M972.024242 210.876768c-13.187879-13.187879-26.505051-19.911111-46.286868-19.911111h-112.484849V98.391919c0-33.09899-26.505051-59.60404-59.60404-59.60404H270.351515c-33.09899 0-59.60404 26.505051-59.60404 59.60404v721.583839c0 33.09899 26.505051 59.60404 59.60404 59.60404h661.979798c33.09899 0 59.60404-26.505051 59.604041-59.60404V250.569697c0-13.187879-6.593939-33.09899-19.911112-39.692929z m-33.098989 609.09899c0 6.593939-6.593939 13.187879-13.187879 13.187878h-661.979798c-6.593939 0-13.187879-6.593939-13.187879-13.187878V91.79798c0-6.593939 6.593939-13.187879 13.187879-13.187879h476.573737c6.593939 0 13.187879 6.593939 13.187879 13.187879v86.109091c0 13.187879 6.593939 33.09899 19.911111 46.286868 13.187879 13.187879 33.09899 19.911111 46.286869 19.911112h112.484848v575.870707h6.723233z m0 0 M660.945455 932.460606H91.668687c-6.593939 0-13.187879-6.593939-13.187879-13.187879V323.490909c0-6.593939 6.593939-13.187879 13.187879-13.187879h66.19798c13.187879 0 19.911111-6.593939 19.911111-19.911111 0-13.187879-6.593939-26.505051-19.911111-26.50505h-66.19798c-33.09899 0-59.60404 26.505051-59.604041 59.60404v602.375758c0 33.09899 26.505051 59.60404 59.604041 59.60404h569.276768c13.187879 0 26.505051-13.187879 26.50505-26.50505s-13.317172-26.505051-26.50505-26.505051z m0 0",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_tp").MenuName
                };
                ItemModels.Add(menu);
            }
            // The commodity item comes after the shift (tp) item, whatever order the two codes
            // have in Routers.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_commodity"))
            {
                var menu = new MenuItemModel()
                {
                    Perms = "cs_commodity",
                    Icon = "M792.29952 1005.5424 241.28512 1005.5424c-64.6912 0-91.62752-46.41792-96.86016-70.96832-2.86208-16.09216-66.70336-373.90848-79.9232-472.0896-4.81792-35.87584 1.89952-64.51712 19.91168-85.13024 17.13152-19.55328 44.14976-30.336 76.09344-30.336 7.38304 0 13.25056 0.57856 16.44544 0.98816l679.68512 0c3.18976-0.41472 9.0624-0.98816 16.44032-0.98816 31.9488 0 58.96704 10.78272 76.06784 30.34624 18.04288 20.60288 24.73472 49.24416 19.9168 85.12-13.19424 98.17088-77.03552 456.00256-79.73376 471.18848C883.93216 959.11936 856.99584 1005.5424 792.29952 1005.5424L792.29952 1005.5424M160.50688 403.41504c-8.94976 0-25.20064 1.44896-33.62304 11.06944-8.53504 9.7536-8.23808 27.39712-6.47168 40.48896 13.0304 96.97792 78.70976 465.0752 79.37536 468.77696 1.31584 4.87936 9.0624 25.37984 41.50272 25.37984l551.0144 0c35.70176 0 41.45664-25.21088 41.67168-26.28096 0.50176-2.80064 66.18112-370.89792 79.1808-467.87584 1.77152-13.09184 2.06848-30.73536-6.44096-40.48896-8.43264-9.6256-24.6784-11.06944-33.62816-11.06944-5.37088 0-9.16992 0.50688-9.91232 0.62464-1.4592 0.2304-3.09248 0.36864-4.55168 0.36864L174.96576 404.40832c-1.56672 0-3.13856-0.13824-4.70528-0.39936C169.70752 403.93216 165.87776 403.41504 160.50688 403.41504L160.50688 403.41504M160.50688 403.41504 160.50688 403.41504zM239.80032 553.4976c0 15.43168 6.35392 30.76096 17.26464 41.67168 10.9056 10.91072 26.24512 17.25952 41.67168 17.25952s30.76096-6.3488 41.67168-17.25952 17.25952-26.24 17.25952-41.67168-6.3488-30.76096-17.25952-41.67168-26.24512-17.25952-41.67168-17.25952-30.76608 6.3488-41.6768 17.25952C246.15936 522.74176 239.80032 538.07104 239.80032 553.4976L239.80032 553.4976M239.80032 553.4976 239.80032 553.4976zM675.92192 553.4976c0 15.43168 6.3488 30.76096 17.25952 41.67168s26.24 17.25952 41.67168 17.25952 30.76608-6.3488 41.67168-17.25952c10.91072-10.91072 17.25952-26.24 17.25952-41.67168s-6.3488-30.76096-17.25952-41.67168c-10.9056-10.91072-26.24-17.25952-41.67168-17.25952s-30.76096 6.3488-41.67168 17.25952S675.92192 538.07104 675.92192 553.4976L675.92192 553.4976M675.92192 553.4976 675.92192 553.4976zM768.26112 308.63872c-15.5904 0-28.20096-12.63104-28.20096-28.20608 0-113.34656-100.16768-205.568-223.27296-205.568-123.1104 0-223.25248 92.22144-223.25248 205.568 0 15.57504-12.61568 28.20608-28.20096 28.20608-15.5904 0-28.20608-12.63104-28.20608-28.20608 0-144.45568 125.45024-261.96992 279.65952-261.96992 154.20416 0 279.67488 117.51424 279.67488 261.96992C796.46208 296.00768 783.85152 308.63872 768.26112 308.63872L768.26112 308.63872M768.26112 308.63872 768.26112 308.63872z",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_commodity").MenuName
                };
                ItemModels.Add(menu);
            }
            // The print item comes before the reservation (tp1) and "more" items, in the order
            // fixed by these blocks.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_print"))
            {
                var menu = new MenuItemModel()
                {
                    Perms = "cs_print",
                    Icon = "M902.53 725.1H733.49v-35.62h151.23V342.43H145.35v347.04h153.86v35.62H127.54c-9.85 0-17.81-7.97-17.81-17.81V324.62c0-9.85 7.97-17.81 17.81-17.81h774.99c9.85 0 17.81 7.97 17.81 17.81v382.67c0 9.84-7.96 17.81-17.81 17.81z M803.56 342.43H226.53c-9.85 0-17.81-7.97-17.81-17.81V89.81c0-9.85 7.97-17.81 17.81-17.81h577.02c9.85 0 17.81 7.97 17.81 17.81v234.81c0.01 9.85-7.96 17.81-17.8 17.81z m-559.21-35.62h541.4V107.62h-541.4v199.19z M308.5 189.39h80v35.62h-80zM427.81 189.39h79.98v35.62h-79.98zM547.1 189.39h79.98v35.62H547.1zM666.4 189.39h80v35.62h-80zM730.1 959.46H299.98c-9.85 0-17.81-7.97-17.81-17.81V450.18c0-9.85 7.97-17.81 17.81-17.81H730.1c9.85 0 17.81 7.97 17.81 17.81v491.47c0 9.85-7.97 17.81-17.81 17.81z m-412.31-35.62h394.5V467.99h-394.5v455.85z M408.81 546.79h218.27v35.62H408.81z M408.81 678.1h218.27v35.62H408.81z",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_print").MenuName
                };
                ItemModels.Add(menu);
            }
            // "cs_tp1" is matched exactly, so a Routers entry holding only "cs_tp" does not add
            // this item.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_tp1"))
            {
                //预订
                var menu = new MenuItemModel()
                {
                    Perms = "cs_tp1",
                    Icon = "M128 192h768v704H128z m64 64v576h640V256z M320 128h64v128h-64z m320 0h64v128h-64z M192 384h640v64H192z",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_tp1").MenuName
                };
                ItemModels.Add(menu);
            }
            // The "more" block is checked last, so when it is granted it always appears at the end
            // of the menu.
            if (_memoryCache.Routers.Any(m => m.Perms == "cs_more"))
            {
                //更多
                var menu = new MenuItemModel()
                {
                    Perms = "cs_more",
                    Icon = "M192 512a64 64 0 1 0 128 0 64 64 0 1 0-128 0z m256 0a64 64 0 1 0 128 0 64 64 0 1 0-128 0z m256 0a64 64 0 1 0 128 0 64 64 0 1 0-128 0z",
                    IconWidth = 18,
                    IconHeight = 18,
                    Title = _memoryCache.Routers.First(m => m.Perms == "cs_more").MenuName
                };
                // After this Add, the collection holds at most ten items, one per code checked in
                // this method.
                ItemModels.Add(menu);
            }
        }
    }
}
