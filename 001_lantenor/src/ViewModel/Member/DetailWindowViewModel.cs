/*
 * Backs the member detail window, which shows a member's recharge records one page at a time from
 * the gateway's member/rechargeRecord action and lets the user cancel the member's card or close
 * the window. AfterViewLoadedInit must run after the view has been laid out, because it sizes the
 * page from the grid's height. It then loads the first page in the background, and only after that
 * does it start listening for tab and page changes. From then on, a tab switch resets the pager to
 * page 1, and a page change reloads records while the recharge tab is active. Network calls run
 * off the UI thread with Working set, and results reach the bound collection through the
 * dispatcher.
 */
namespace DravaLio.WinPos.ViewModel.Member
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using DravaLio.Infrastructure.Configuration;
    using DravaLio.Infrastructure.Dto;
    using GatewayResDto = DravaLio.Infrastructure.Dto.GatewayResDto;
    using DravaLio.Infrastructure.Func.Extensions;
    using DravaLio.Infrastructure.Network;
    using DravaLio.WinPos.Func.Extensions;
    using DravaLio.WinPos.Model.Enum;
    using DravaLio.WinPos.MessageBox;
    using DravaLio.WinPos.Views.Member;

    using Castle.Core.Logging;

    using Abp.Dependency;

    using GalaSoft.MvvmLight.Command;

    public class DetailWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        private readonly IMemoryCache _memoryCache;
        public DetailWindowViewModel(HttpUtils httpUtils, ILogger logger, IMemoryCache memoryCache)
        {
            this._httpUtils = httpUtils;
            this._logger = logger;
            this._memoryCache = memoryCache;
        }

        /// <summary>
        /// Which record tab is showing. Once the handlers are attached, changing it resets the
        /// pager to page 1 through DetailWindowViewModel_PropertyChanged.
        /// </summary>
        private MemberDetailRecordTabEnum _memberDetailRecordTab;

        public MemberDetailRecordTabEnum MemberDetailRecordTab
        {
            get
            {
                return this._memberDetailRecordTab;
            }

            set
            {
                this.Set(() => this.MemberDetailRecordTab, ref this._memberDetailRecordTab, value);
            }
        }

        /// <summary>
        /// The member whose records are shown. It must be set before AfterViewLoadedInit or the
        /// delete command runs, since both read MemberId or MemberName from it without a null
        /// check.
        /// </summary>
        private GatewayResDto.Member.MemberItem _selectedMember;

        public GatewayResDto.Member.MemberItem SelectedMember
        {
            get
            {
                return this._selectedMember;
            }
            set
            {
                this.Set(() => this.SelectedMember, ref this._selectedMember, value);
            }
        }

        #region 充值记录
            /// <summary>
            /// Bound to the recharge grid. RechargeRecordSync clears and refills this same instance
            /// on the UI thread, so the binding keeps its source.
            /// </summary>
            private ObservableCollection<GatewayResDto.Member.RechargeRecordItemResDto> _rechargeRecords = new ObservableCollection<GatewayResDto.Member.RechargeRecordItemResDto>();

            public ObservableCollection<GatewayResDto.Member.RechargeRecordItemResDto> RechargeRecords
            {
                get
                {
                    return this._rechargeRecords;
                }
                set
                {
                    this.Set(() => this.RechargeRecords, ref this._rechargeRecords, value);
                }
            }

            /// <summary>
            /// 当前选中的充值记录
            /// </summary>
            private GatewayResDto.Member.RechargeRecordItemResDto _selectedRechargeRecordItem;
            public GatewayResDto.Member.RechargeRecordItemResDto SelectedRechargeRecordItem
            {
                get
                {
                    return this._selectedRechargeRecordItem;
                }
                set
                {
                    this.Set(() => this.SelectedRechargeRecordItem, ref this._selectedRechargeRecordItem, value);
                }
            }
        #endregion

        internal void AfterViewLoadedInit()
        {
            // Page size is the grid height minus 40, divided by 50 and floored. For example, a
            // 565-pixel grid gives (565 - 40) / 50 = 10.5, so 10 rows per page.
            var rechargeRecordPageSize = int.Parse(Math.Floor(((this.GetView<DetailWindow>().RechargeRecordDataGrid.ActualHeight) - 40) / 50).ToString(CultureInfo.InvariantCulture));
            this.DataPagerModel.PageSize = rechargeRecordPageSize;

            // The first load is built as an unstarted task so the continuation can be attached
            // before it starts.
            var task = new Task(this.RechargeRecordSync);
            task.ContinueWith(
                (taskRet) =>
                {
                    // The handlers are attached only after the first load ends, whether or not it
                    // succeeded, so nothing changed during that load triggers a second fetch
                    // through them.
                    this.PropertyChanged += this.DetailWindowViewModel_PropertyChanged;
                    this.DataPagerModel.PropertyChanged += this.DataPagerModel_PropertyChanged;
                });
            task.Start();
        }

        /// <summary>
        /// Fetches the current page for SelectedMember and replaces RechargeRecords with it. It
        /// blocks on the HTTP call, so callers run it on a worker task. Page index, page size,
        /// store id and member id go in the second JsonInvoke argument, while the envelope's
        /// privateData stays empty.
        /// </summary>
        internal void RechargeRecordSync()
        {
            try
            {
                this.Working = true;

                var input = new GatewayInputDto(ServicesEnum.Default)
                {
                    action = "member/rechargeRecord",
                    privateData = new
                    {
                    }
                };

                var inputData = new
                {
                    this.DataPagerModel.PageIndex,
                    this.DataPagerModel.PageSize,
                    this._memoryCache.StoreId,
                    MemberId = this.SelectedMember.MemberId
                };

                var gatewayRes = this._httpUtils.JsonInvoke<GatewayResDto.Member.RechargeRecordItemResDto[]>(
                    input,
                    inputData);

                // On a gateway failure the message is shown and the grid keeps its previous rows.
                // The finally block still clears Working.
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                // ObservableCollection changes must happen on the dispatcher thread that owns the
                // bound grid, so the clear, the refill and the page-count update are marshalled
                // there together.
                App.Dispatcher.Invoke(
                    () =>
                        {
                            this.RechargeRecords.Clear();
                            // Worked page count: page 2 of size 10 returning 10 rows passes 10 +
                            // 10 + 1 = 21, which leaves room for page 3. Returning 4 rows passes
                            // 10 + 4 + 0 = 14.
                            foreach (var rechargeRecord in gatewayRes.data)
                            {
                                this.RechargeRecords.Add(rechargeRecord);
                            }

                            //回复只有本页的记录:本页满时还有下一页
                            this.SetPageCount(((this.DataPagerModel.PageIndex - 1) * this.DataPagerModel.PageSize) + gatewayRes.data.Length
                                              + (gatewayRes.data.Length < this.DataPagerModel.PageSize ? 0 : 1));
                        });
            }
            catch (Exception ex)
            {
                // Any exception, such as a null SelectedMember or a failed request, is logged and
                // shown instead of escaping the worker task.
                this._logger.Error("DetailWindowViewModel.RechargeRecordSync Exception:" + ex.Message, ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                this.Working = false;
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. The command asks for confirmation on the UI thread,
        /// then calls member/delete on a worker task. Success closes the window with a true result;
        /// failure leaves it open with the error shown.
        /// </summary>
        public ICommand DeleteMemberCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            var win = this.GetView<DetailWindow>();
                            var confirmMsg = new ConfirmDialog($"您确定对会员【{this.SelectedMember.MemberName}】进行销卡么？") { Title = "lantenor", Owner = win, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                            if (confirmMsg.ShowDialog() == false)
                            {
                                return;
                            }

                            // The delete request runs off the UI thread, and Working marks the
                            // view busy until the finally block.
                            Task.Factory.StartNew(
                                () =>
                                    {
                                        try
                                        {
                                            this.Working = true;

                                            var input = new GatewayInputDto(ServicesEnum.Default)
                                            {
                                                action = "member/delete"
                                            };

                                            var inputData = new
                                                                {
                                                                    this.SelectedMember.MemberId
                                                                };

                                            var gatewayRes = this._httpUtils.JsonInvoke<dynamic>(input, inputData);

                                            if (!gatewayRes.IsOk())
                                            {
                                                Application.Current.ShowError(gatewayRes.UserFriendlyException());
                                            }
                                            else
                                            {
                                                // A true dialog result is set only here, after the
                                                // server has accepted the deletion.
                                                this.SetDialogResult(true);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            this._logger.Error(
                                                "DetailWindowViewModel.DeleteMemberCommand Exception:" + ex.Message,
                                                ex);
                                            Application.Current.ShowError(ex.Message);
                                        }
                                        finally
                                        {
                                            this.Working = false;
                                        }
                                    });
                        });
            }
        }

        /// <summary>
        /// Takes the grid row as its parameter and makes it the selected record before asking for
        /// refund confirmation.
        /// </summary>
        public ICommand RechargeRecordRefundCommand
        {
            get
            {
                return new RelayCommand<GatewayResDto.Member.RechargeRecordItemResDto>(
                    (rechargeRecordItem) =>
                    {
                        this.SelectedRechargeRecordItem = rechargeRecordItem;

                        var win = this.GetView<DetailWindow>();
                        var confirmMsg = new ConfirmDialog("您确定要进行退费操作么？")
                                         { Title = "lantenor", Owner = win, WindowStartupLocation = WindowStartupLocation.CenterOwner };

                        if (confirmMsg.ShowDialog() == false)
                        {
                            return;
                        }
                    });
            }
        }

        /// <summary>
        /// Closes the window with a false result, without any server call.
        /// </summary>
        public ICommand CloseCommand => new RelayCommand(
            () =>
            {
                this.SetDialogResult(false);
            });

        #region Evevt
            /// <summary>
            /// Reloads on PageIndex changes, but only for the recharge tab; other tabs and other
            /// pager properties are ignored. The reload goes to a worker task because
            /// RechargeRecordSync blocks.
            /// </summary>
            private void DataPagerModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "PageIndex":
                        switch (this.MemberDetailRecordTab)
                        {
                            case MemberDetailRecordTabEnum.Recharge:
                                Task.Factory.StartNew(this.RechargeRecordSync, TaskCreationOptions.None);
                                break;
                        }
                        break;
                }
            }

            /// <summary>
            /// A tab switch resets the pager to page 1 and raises PageIndex explicitly. That raise
            /// reaches DataPagerModel_PropertyChanged, which reloads page 1 for the new tab.
            /// </summary>
            private void DetailWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "MemberDetailRecordTab":
                        this.DataPagerModel.PageIndex = 1;
                        this.DataPagerModel.RaisePropertyChanged("PageIndex");
                        break;
                }
            }
        #endregion
    }
}
