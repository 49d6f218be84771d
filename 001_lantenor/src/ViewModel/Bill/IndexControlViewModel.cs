/*
 * Lists paid-order bills page by page with an order-status filter. AfterViewLoadedInit sizes the
 * page from the data grid height and starts a first query, then subscribes to page-index and
 * status changes so that later changes re-query. QueryBillSync maps the filter to a request value,
 * calls the gateway's bill action, and refills the rows and page count on the UI dispatcher. A
 * status change resets the pager to page 1, which reaches the query through the pager handler.
 * ViewDetailCommand opens a row's detail view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Enum;
using DravaLio.WinPos.ValidationRule;
using DravaLio.WinPos.Views.Bill;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Bill
{
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly CommUtils _commUtils;

        public IndexControlViewModel(ILogger logger, 
            HttpUtils httpUtils,
            CommUtils commUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _commUtils = commUtils;
        }

        private OrderStatusEnum _orderStatus;

        public OrderStatusEnum OrderStatus
        {
            get { return _orderStatus; }
            set => Set(() => OrderStatus, ref _orderStatus, value);
        }

        private ObservableCollection<MallPayOrderBillRowItem> _mallPayOrderBillRowItems =
            new ObservableCollection<MallPayOrderBillRowItem>();

        public ObservableCollection<MallPayOrderBillRowItem> MallPayOrderBillRowItems
        {
            get { return _mallPayOrderBillRowItems; }
            set => Set(() => MallPayOrderBillRowItems, ref _mallPayOrderBillRowItems, value);
        }

        private MallPayOrderBillRowItem _selectedMallPayOrderBillRowItem;

        public MallPayOrderBillRowItem SelectedMallPayOrderBillRowItem
        {
            get { return _selectedMallPayOrderBillRowItem; }
            set => Set(() => SelectedMallPayOrderBillRowItem, ref _selectedMallPayOrderBillRowItem, value);
        }

        /// <summary>
        /// Passes the row Id to the detail view and swaps the frame content to it.
        /// </summary>
        public ICommand ViewDetailCommand => new RelayCommand<MallPayOrderBillRowItem>(rowItem =>
        {
            var detailPage = new DetailControl(rowItem.Id);

            _commUtils.SetFrameContent(detailPage);
        });

        internal void AfterViewLoadedInit()
        {

            // Rows that fit on a page are the grid height minus 60, divided by 50 and floored, so
            // a 560-pixel grid gives (560-60)/50 = 10 rows. A grid under 110 pixels yields zero or
            // fewer.
            var rowCount = int.Parse(Math.Floor((this.GetView<IndexControl>().DataGrid.ActualHeight - 40-20) / 50)
                .ToString(CultureInfo.InvariantCulture));

            DataPagerModel.PageSize = rowCount;

            // QueryBillSync only starts another task and returns, so the continuation runs once
            // the query has been started, not once it has finished. Because the handlers are
            // attached afterwards, they do not trigger the first query.
            var task = new Task(QueryBillSync);

            task.ContinueWith(taskRet =>
            {
                DataPagerModel.PropertyChanged += DataPagerModel_PropertyChanged;

                PropertyChanged += IndexControlViewModel_PropertyChanged;
            });

            task.Start();
        }

        internal void QueryBillSync()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var gatewayInput = new GatewayInputDto(ServicesEnum.MallOrder);

                    gatewayInput.action = "v1/MallPayOrder/bill";

                    // The pager is read at call time, so the query uses whatever page it holds
                    // now.
                    var pageIndex = DataPagerModel.PageIndex;
                    var pageSize = DataPagerModel.PageSize;
                    string orderStatus;
                    // ALL sends a null orderStatus. Any other enum value throws, and the catch
                    // below turns that into an error message.
                    switch (OrderStatus)
                    {
                        case OrderStatusEnum.ALL:
                            orderStatus = null;
                            break;
                        case OrderStatusEnum.COMPLETE:
                            orderStatus = "COMPLETE";
                            break;
                        case OrderStatusEnum.EXPIRE:
                            orderStatus = "EXPIRE";
                            break;
                        case OrderStatusEnum.RECEIVED:
                            orderStatus = "RECEIVED";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    gatewayInput.privateData = new
                    {
                        pageIndex,
                        pageSize,
                        orderStatus
                    };


                    var gatewayRes = _httpUtils.JsonInvoke<MallPayOrderBillResDto>(gatewayInput);

                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    App.Dispatcher.Invoke(() =>
                    {
                        MallPayOrderBillRowItems.Clear();

                        // Rows may be null, which leaves the list empty. The first row, or null,
                        // becomes the selection, and Total sets the page count.
                        if (gatewayRes.data.Data.Rows != null)
                        {
                            foreach (var billRowItem in gatewayRes.data.Data.Rows)
                            {
                                MallPayOrderBillRowItems.Add(billRowItem);
                            }
                        }

                        SelectedMallPayOrderBillRowItem = MallPayOrderBillRowItems.FirstOrDefault();

                        SetPageCount(gatewayRes.data.Data.Total);
                    });


                }
                catch (Exception ex)
                {
                    _logger.Error("JdControlViewModel.QueryBillSync Exception:" + ex.Message, ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }


        /// <summary>
        /// Any PageIndex change re-queries on a new task; other pager properties are ignored.
        /// </summary>
        private void DataPagerModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DataPagerModel.PageIndex):
                    Task.Factory.StartNew(QueryBillSync);
                    break;
            }
        }

        /// <summary>
        /// Resets to page 1 and raises PageIndex explicitly, so the pager handler re-queries with
        /// the new status even when the index was already 1.
        /// </summary>
        private void IndexControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OrderStatus):
                    DataPagerModel.PageIndex = 1;
                    DataPagerModel.RaisePropertyChanged(nameof(DataPagerModel.PageIndex));
                    break;
            }
        }
    }




    

   
}
