/*
 * Backs the store member-account view: it loads member levels and a paged, filtered member list
 * from the gateway, and opens the add, recharge and detail dialogs. AfterViewLoadedInit fixes the
 * page size from the grid height. It then runs a chain on a background task: load levels, then run
 * the first query, then subscribe the change handlers. After that, a change to KeyWord or
 * SelectedMemberLevel resets PageIndex to 1, and that PageIndex change runs QueryMemberListSync on
 * a worker thread. Both query methods call the gateway off the UI thread and update the bound
 * collections through the dispatcher.
 */
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto.Member;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model;
using DravaLio.WinPos.Views.Member;
using GalaSoft.MvvmLight.Command;
using Castle.Core.Logging;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Member
{
    /// <summary>
    /// 门店账户 视图 IndexControl的数据模型
    /// </summary>
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// Sends the gateway requests for both the level list and the member list.
        /// </summary>
        private readonly HttpUtils _httpUtils;

        private readonly ILogger _logger;

        /// <summary>
        /// Display text of the placeholder level entry. Its Value is null, so choosing it sends a
        /// null levelId.
        /// </summary>
        private const string NullLevel = "--等级--";

        /// <summary>
        /// Supplies the StoreId sent with each member-list query.
        /// </summary>
        private readonly IMemoryCache _memoryCache;

        #region 字段 
        private ObservableCollection<ComboBoxElement> _memberLevels = new ObservableCollection<ComboBoxElement>();

        private ComboBoxElement _selectedMemberLevel;

        private ObservableCollection<MemberItem> _members = new ObservableCollection<MemberItem>();

        private MemberItem _selectedMember;

        private string _keyWord;
        #endregion

        /// <summary>
        /// Dependencies are injected. ITransientDependency registers this view model so each
        /// resolution gets a new instance.
        /// </summary>
        public IndexControlViewModel(HttpUtils httpUtils, ILogger logger, IMemoryCache memoryCache)
        {
            _httpUtils = httpUtils;
            _logger = logger;
            _memoryCache = memoryCache;
        }

        #region 属性 

        /// <summary>
        /// 等级
        /// </summary>
        public ObservableCollection<ComboBoxElement> MemberLevels
        {
            get => _memberLevels;
            set => Set(() => MemberLevels, ref _memberLevels, value);
        }

        /// <summary>
        /// 当前选中的会员等级
        /// </summary>
        public ComboBoxElement SelectedMemberLevel
        {
            get => _selectedMemberLevel;
            set => Set(() => SelectedMemberLevel, ref _selectedMemberLevel, value);
        }

        /// <summary>
        /// 会员列表
        /// </summary>
        public ObservableCollection<MemberItem> Members
        {
            get => _members;
            set => Set(() => Members, ref _members, value);
        }

        /// <summary>
        /// 选择的会员
        /// </summary>
        public MemberItem SelectedMember
        {
            get => _selectedMember;
            set => Set(() => SelectedMember, ref _selectedMember, value);
        }

        /// <summary>
        /// 搜索关键词
        /// </summary>
        public string KeyWord
        {
            get => _keyWord;
            set => Set(() => KeyWord, ref _keyWord, value);
        }
        #endregion

        /// <summary>
        /// 设置控件加载完毕后视图模型相关的初始化工作
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            // The grid height, less 40, is split into 50-unit rows and floored: an ActualHeight of
            // 540 gives (540-40)/50 = 10 rows per page. The view must be loaded for ActualHeight
            // to be meaningful.
            var pageSize = int.Parse(Math.Floor((GetView<IndexControl>().MemberDataGrid.ActualHeight - 40) / 50).ToString(System.Globalization.CultureInfo.InvariantCulture));
            DataPagerModel.PageSize = pageSize;

            //加载会员等级
            var task = new System.Threading.Tasks.Task(GetMemberLevelInfoSync);
            // The continuations run in order: levels, then the first query, then the handler
            // subscription. Subscribing last means that setting SelectedMemberLevel while loading
            // levels, and the first query, do not trigger extra queries.
            task.ContinueWith(taskRet =>
            {
                //查询会员列表
                QueryMemberListSync();
            }).ContinueWith(taskRet =>
            {
                //数据分页、 关键词搜索, 会员等级选择器的变化触发查询数据
                DataPagerModel.PropertyChanged += DataPagerModel_PropertyChanged;
                // Listens for this view model's own KeyWord and SelectedMemberLevel changes.
                PropertyChanged += IndexControlViewModel_PropertyChanged;
            });
            // The task was created cold, so nothing runs until Start.
            task.Start();
        }

        #region 方法 

        /// <summary>
        /// 获取会员等级信息
        /// </summary>
        internal void GetMemberLevelInfoSync()
        {
            try
            {
                // Working is cleared in finally, so it is reset on the early return and after
                // exceptions too.
                Working = true;
                var input = new GatewayInputDto(ServicesEnum.WorkerFacade)
                {
                    action = "member/level/list",
                    privateData = new { },
                };

                var gatewayRes = _httpUtils.JsonInvoke<GetMemberLevelInfoResDto[]>(input);
                if (!gatewayRes.IsOk())
                {
                    // On a failed response the existing level list is left untouched.
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                // Runs on a background task, so the bound collection is changed on the UI thread
                // through the dispatcher.
                App.Dispatcher.Invoke(() =>
                {
                    MemberLevels.Clear();
                    // The placeholder always comes first, so the user can clear the level filter.
                    MemberLevels.Add(new ComboBoxElement() { Display = NullLevel, Value = null });
                    // Keeps only levels whose Status is 0 and sorts them by LevelOrder.
                    foreach (var item in gatewayRes.data.Where(m => m.Status == 0).OrderBy(m => m.LevelOrder))
                    {
                        var cbo = new ComboBoxElement() { Display = item.LevelName, Value = item.LevelId };
                        MemberLevels.Add(cbo);
                    }

                    // Starts with the placeholder selected, so the first query has no level
                    // filter.
                    SelectedMemberLevel = MemberLevels.FirstOrDefault(m => m.Display == NullLevel);
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.GetMemberLevelInfoSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        /// 查询会员列表
        /// </summary>
        internal void QueryMemberListSync()
        {
            try
            {
                // Same Working and error handling as the level load. A failure leaves the previous
                // rows on screen.
                Working = true;
                var input = new GatewayInputDto(ServicesEnum.WorkerFacade)
                {
                    action = "member/list",
                };
                // Paging values come from DataPagerModel. PageSize was set in AfterViewLoadedInit,
                // and PageIndex is reset to 1 whenever the filters change.
                var memberListDto = new
                {
                    storeId = _memoryCache.StoreId,
                    currentIndex = DataPagerModel.PageIndex,
                    pageSize = DataPagerModel.PageSize,
                    keyWord = KeyWord,
                    levelId = SelectedMemberLevel?.Value?.ToString(),
                };
                var gatewayRes = _httpUtils.JsonInvoke<QueryMemberListResDto>(input, memberListDto);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    Members.Clear();
                    foreach (var item in gatewayRes.data.Rows)
                    {
                        Members.Add(item);
                    }

                    // Selects the first row, or null when the page is empty, so the recharge
                    // command then asks the user to choose a member.
                    SelectedMember = Members.FirstOrDefault();

                    // Updates the pager's page count from the server's total row count.
                    SetPageCount(gatewayRes.data.Total);
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.QueryMemberListSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        #endregion

        #region 命令 

        /// <summary>
        /// The expression-bodied getter builds a new RelayCommand on each access. The list is
        /// reloaded only when the dialog returns true.
        /// </summary>
        public ICommand AddMemberCommand => new RelayCommand(() =>
        {
            var dlg = new AddMemberWindow()
            {
                Owner = Window.GetWindow(GetView<IndexControl>()),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (dlg.ShowDialog() == true)
            {
                // Reloads on a worker thread so the UI thread is not blocked by the gateway call.
                System.Threading.Tasks.Task.Factory.StartNew(() => QueryMemberListSync());
            }
        });

        /// <summary>
        /// 充值
        /// </summary>
        public ICommand MemberRechargeCommand => new RelayCommand(() =>
        {
            // Recharge acts on the current selection, not on a command parameter.
            if (SelectedMember == null)
            {
                Application.Current.ShowInformation("请选择需要充值的会员");
                return;
            }

            var rechargeWindow = new RechargeWindow(SelectedMember)
            {
                Title = "会员充值",
                Owner = Window.GetWindow(GetView<IndexControl>()),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (rechargeWindow.ShowDialog() == true)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => QueryMemberListSync());
            }
        });

        /// <summary>
        /// 详情
        /// </summary>
        public ICommand MemberDetailCommand => new RelayCommand<MemberItem>(
            memberItem =>
            {
                // Unlike recharge, detail takes the row passed as the command parameter and makes
                // it the selection before opening the window.
                SelectedMember = memberItem;

                var detailWindow = new DetailWindow(SelectedMember)
                {
                    Title = "会员详情",
                    Owner = Window.GetWindow(GetView<IndexControl>()),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                if (detailWindow.ShowDialog() == true)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => QueryMemberListSync());
                }
            });
        #endregion

        #region 事件处理 
        /// <summary>
        /// 分页改变事件处理
        /// 在键盘输入切换页号的过程中，当前页码小于1或者大于最大页码时，此事件也会被触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataPagerModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only PageIndex changes start a query. Other pager property changes are ignored.
            if (e.PropertyName == nameof(DataPagerModel.PageIndex))
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => QueryMemberListSync());
            }
        }

        /// <summary>
        /// 会员等级选择器的选项改变时触发会员列表查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IndexControlViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Fires for both filter inputs. Each change causes one reload, starting from the first
            // page.
            if (e.PropertyName == nameof(KeyWord)
                || e.PropertyName == nameof(SelectedMemberLevel)
                )
            {
                // A new filter can have fewer pages, so the query restarts at page 1. The explicit
                // raise makes the PageIndex handler run a query even when the assignment itself
                // does not notify, for example when the page was already 1.
                DataPagerModel.PageIndex = 1;
                DataPagerModel.RaisePropertyChanged(nameof(DataPagerModel.PageIndex));
            }
        }
        #endregion
    }
}
