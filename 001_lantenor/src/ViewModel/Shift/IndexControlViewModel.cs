/*
 * Drives the shift-closing screen: it pages bill rows from the gateway, loads the payment-type
 * detail of the chosen row, and either closes the current shift or reprints an earlier closing
 * slip. QueryBill fills QueryBillRowsItems and selects the first row. The PropertyChanged handler
 * wired in the constructor reacts to that selection by calling QueryBillSettleBill2PayType, which
 * stores the mapped detail in SelectedBillRowItem. The command then reads SelectedBillRowItem.Id
 * to choose between closing and reprinting. Each gateway call runs on a background task with
 * Working set around it, and collection and selection updates go back through App.Dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AutoMapper;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Bill;
using DravaLio.WinPos.MessageBox;
using DravaLio.WinPos.Views.Shift;
using DravaLio.WinPos.Views.SplashScreen;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Shift
{
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        public IndexControlViewModel(ILogger logger, IMemoryCache memoryCache, HttpUtils httpUtils,
                                     PrintUtils printUtils, IMapper mapper)
        {
            _logger = logger;
            _memoryCache = memoryCache;
            _httpUtils = httpUtils;
            _printUtils = printUtils;
            _mapper = mapper;
            // Subscribed here so that a new value of SelectedWithOutSettleBill2PayType fetches its
            // detail, including the first-row selection made by QueryBill.
            PropertyChanged += IndexControlViewModel_PropertyChanged;
        }


        private readonly ILogger _logger;
        private readonly IMemoryCache _memoryCache;
        private readonly HttpUtils _httpUtils;
        private readonly IMapper _mapper;
        private readonly PrintUtils _printUtils;

        /// <summary>
        /// Detail of the selected row, mapped from the gateway's QueryBillRowsItem; null when
        /// nothing is selected.
        /// </summary>
        private QueryBillRowsItemModel _selectedBillRowItem;
        
        
        public ObservableCollection<QueryBillRowsItem> QueryBillRowsItems
        {
            get => _queryBillRowsItems;
            set => Set(ref _queryBillRowsItems, value);
        }

        public QueryBillRowsItemModel SelectedBillRowItem
        {
            get => _selectedBillRowItem;
            set => Set(ref _selectedBillRowItem, value);
        }

        /// <summary>
        /// 选择的未结账的账单的支付方式组
        /// </summary>
        private QueryBillRowsItem _selectedWithOutSettleBill2PayType;

        /// <summary>
        /// Each change of this value, including to null, runs QueryBillSettleBill2PayType through
        /// the PropertyChanged handler.
        /// </summary>
        public QueryBillRowsItem SelectedWithOutSettleBill2PayType
        {
            get => _selectedWithOutSettleBill2PayType;
            set => Set(ref _selectedWithOutSettleBill2PayType, value);
        }

        private ObservableCollection<QueryBillRowsItem> _queryBillRowsItems = new ObservableCollection<QueryBillRowsItem>();


        private int _pageSize;
        
        /// <summary>
        /// Filled by SetPageSize from the list height; QueryBill reads its page size from the
        /// DataPager rather than from this property.
        /// </summary>
        public int PageSize
        {
            get => _pageSize;
            set => Set(ref _pageSize, value);
        }
        
        public ICommand BillOrRePrintCommand => new RelayCommand(() =>
        {
            // Without a loaded detail there is nothing to close or reprint.
            if (SelectedBillRowItem is null)
            {
                return;
            }

            // An empty Id marks the open shift that has not been closed yet, so the prompt asks to
            // end it; a row with an Id is offered a reprint instead.
            string hintMsg = string.IsNullOrEmpty(SelectedBillRowItem.Id)
                                 ? "要结束当前班次吗?"
                                 : "要重新打印一份交班轧帐单吗?";

            var parent = Window.GetWindow(GetView<IndexControl>());
            // ShowDialog returns a nullable bool, and a null result is treated like Cancel.
            if (!new ConfirmDialog(hintMsg)
             {
                 Owner = parent,
                 WindowStartupLocation = WindowStartupLocation.CenterOwner
             }.ShowDialog() ?? false)
            {
                return;
            }

            if (string.IsNullOrEmpty(SelectedBillRowItem.Id))
            {
                BillWithPrint();
            }
            else
            {
                // Reprints the existing slip by its Id, with no gateway call from this view model.
                _printUtils.Print_SettleAsync(SelectedBillRowItem.Id);
            }
        });

        internal void SetPageSize()
        {
            var indexControl = GetView<IndexControl>();
            var listViewHeight = indexControl.ListView.ActualHeight;
            // Each row is taken as 125.88 units high and partial rows are dropped: a 630-unit list
            // gives 630 / 125.88 ≈ 5.004, so 5 rows.
            PageSize = (int) Math.Floor(listViewHeight / 125.88);
        }

        internal void QueryBill()
        {
            var view = GetView<IndexControl>();
            // Pager values are read on the UI thread before the task starts, because WPF controls
            // can only be accessed from the thread that created them.
            int pageSize = view.DataPager.PageSize;
            int pageIndex = view.DataPager.PageIndex;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    GatewayInputDto gatewayInputDto = new GatewayInputDto
                    {
                        action = "v1/SettleBill/queryBill",
                        privateData = new
                        {
                            storeId = _memoryCache.StoreId,
                            pageIndex,
                            pageSize
                        }
                    };
                    var gatewayRes =
                        _httpUtils.JsonInvoke<QueryBillResDto>(gatewayInputDto);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // The bound collection is refilled on the UI thread. Selecting the first row
                    // there triggers the detail query, and an empty page leaves the selection
                    // null.
                    App.Dispatcher.Invoke(() =>
                    {
                        QueryBillRowsItems.Clear();
                        foreach (var queryBillRowsItem in gatewayRes.data.Rows)
                        {
                            QueryBillRowsItems.Add(queryBillRowsItem);
                        }

                        SelectedWithOutSettleBill2PayType = QueryBillRowsItems.FirstOrDefault();
                        // Page count rounds up: 23 rows at 5 per page gives 4.6, so 5 pages.
                        view.DataPager.PageCount = (int) Math.Ceiling(
                            (double) gatewayRes.data.Total / pageSize);
                    });
                }
                catch (Exception e)
                {
                    _logger.Error("IndexControlViewModel.QueryBill Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        private void QueryBillSettleBill2PayType()
        {
            // With no row selected the detail is cleared and no request is sent.
            if (SelectedWithOutSettleBill2PayType is null)
            {
                SelectedBillRowItem = null;
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    GatewayInputDto gatewayInputDto = new GatewayInputDto
                    {
                        action = "v1/SettleBill/queryBillDetail",
                        privateData = new
                        {
                            storeId = _memoryCache.StoreId,
                            settleBill2paytypeId = SelectedWithOutSettleBill2PayType.Id
                        }
                    };
                    var gatewayRes =
                        _httpUtils.JsonInvoke<QueryBillRowsItem>(gatewayInputDto);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // Mapped to the view model type before crossing to the UI thread, where it
                    // replaces the current detail.
                    var data = _mapper.Map<QueryBillRowsItem, QueryBillRowsItemModel>(gatewayRes.data);

                    App.Dispatcher.Invoke(() => { SelectedBillRowItem = data; });
                }
                catch (Exception e)
                {
                    _logger.Error("IndexControlViewModel.QueryBillSettleBill2PayType Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        private void BillWithPrint()
        {
            // Closes the current shift on the gateway, which returns the bill id as a string. That
            // id is printed, and the list is reloaded so the closed shift appears with its id.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    GatewayInputDto gatewayInputDto = new GatewayInputDto
                    {
                        action = "v1/SettleBill/tiebill",
                        privateData = new
                        {
                            storeId = _memoryCache.StoreId
                        }
                    };
                    var gatewayRes =
                        _httpUtils.JsonInvoke<string>(gatewayInputDto);
                    // On a gateway error nothing is printed and the list is left as it was.
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    string billId = gatewayRes.data;
                    _printUtils.Print_SettleAsync(billId);
                    // QueryBill reads the view's DataPager, so it is marshalled back to the UI
                    // thread instead of being called from this task.
                    App.Dispatcher.Invoke(QueryBill);
                }
                catch (Exception e)
                {
                    _logger.Error("IndexControlViewModel.BillWithPrint Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Only a change of the selected row starts a detail query; other property changes are
        /// ignored.
        /// </summary>
        private void IndexControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SelectedWithOutSettleBill2PayType):
                    QueryBillSettleBill2PayType();
                    break;
            }
        }
    }
}
