/*
 * Drives the wine-cabinet screen. It queries pending save and take-out records (status WAIT or
 * CHECK) page by page from the Hotel service, and lets staff confirm, follow up or cancel each
 * record, advance takeaway orders and print receipts. The class subscribes to its own
 * PropertyChanged, so changing JdType, TimeSpan or SearchText resets the pager to page 1 and
 * re-queries while a wine tab is selected. Network calls run on background tasks that set Working,
 * and changes to the lists made from those tasks go through App.Dispatcher. Push messages arrive
 * through HandleEvent, which may play a sound and refresh the list, and always ends by calling
 * QueryNoReceiptNum.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.Infrastructure.RealTime.AliYunIot;
using DravaLio.Infrastructure.RealTime.AliYunIot.EventDatas;
using DravaLio.Infrastructure.Sound;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Enum;
using DravaLio.WinPos.Views.Wine;
using Castle.Core.Logging;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    /// <summary>
    ///     酒柜
    /// </summary>
    public class JdControlViewModel : RalnetoViewModel, ISingletonDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly CommUtils _commUtils;
        private readonly ISoundPlayer _soundPlayer;
        private readonly PrintUtils _printUtils;
        
        #region JdTypeEnum 存酒/取酒/提醒

        private JdTypeEnum _jdType = JdTypeEnum.SaveWine;

        /// <summary>
        /// Chooses the record type to query. OutWine sends method OUT, SaveWine sends SAVE, and All
        /// sends no method filter. Any other value makes QueryStorageRecords throw
        /// ArgumentOutOfRangeException inside its task, where it is caught and shown.
        /// </summary>
        public JdTypeEnum JdType
        {
            get { return _jdType; }
            set { Set(() => JdType, ref _jdType, value); }
        }

        #endregion
        #region TimeSpanEnum 时间查询

        private TimeSpanEnum _timeSpan;

        /// <summary>
        /// Date range filter. All leaves startTime and endTime null, so no date limits are sent.
        /// </summary>
        public TimeSpanEnum TimeSpan
        {
            get { return _timeSpan; }
            set { Set(() => TimeSpan, ref _timeSpan, value); }
        }

        #endregion
        
        #region TakeawayOrderStatusEnum 外卖订单状态

        private TakeawayOrderStatusEnum _takeawayOrderStatus;

        /// <summary>
        /// Changing this only resets the pager to page 1; the PropertyChanged handler starts no
        /// query for it.
        /// </summary>
        public TakeawayOrderStatusEnum TakeawayOrderStatus
        {
            get { return _takeawayOrderStatus; }
            set { Set(() => TakeawayOrderStatus, ref _takeawayOrderStatus, value); }
        }

        #endregion

        #region ObservableCollection<DrinkStorageRecordItem> StorageRecordModels 酒柜记录

        private ObservableCollection<DrinkStorageRecordItem> _storageRecordModels =
            new ObservableCollection<DrinkStorageRecordItem>();

        /// <summary>
        /// Holds one page of records. QueryStorageRecords clears and refills this same instance
        /// instead of assigning a new collection.
        /// </summary>
        public ObservableCollection<DrinkStorageRecordItem> StorageRecordModels
        {
            get { return _storageRecordModels; }
            set { Set(() => StorageRecordModels, ref _storageRecordModels, value); }
        }

        #endregion

        #region DrinkStorageRecordItem SelectedStorageRecordModel 酒柜记录选中

        private DrinkStorageRecordItem _selectedStorageRecordModel = null;

        /// <summary>
        /// Set to the first row after each query, or null when the page comes back empty.
        /// </summary>
        public DrinkStorageRecordItem SelectedStorageRecordModel
        {
            get { return _selectedStorageRecordModel; }
            set { Set(() => SelectedStorageRecordModel, ref _selectedStorageRecordModel, value); }
        }

        #endregion

        #region ObservableCollection<TakeawayOrderItem> TakeawayOrderItems 外卖订单

        private ObservableCollection<TakeawayOrderItem> _takeawayOrderItems =
            new ObservableCollection<TakeawayOrderItem>();

        /// <summary>
        /// Only cleared in the code here; OrderStatusChange and Print act on
        /// SelectedTakeawayOrderItem.
        /// </summary>
        public ObservableCollection<TakeawayOrderItem> TakeawayOrderItems
        {
            get { return _takeawayOrderItems; }
            set { Set(() => TakeawayOrderItems, ref _takeawayOrderItems, value); }
        }

        #endregion

        #region TakeawayOrderItem SelectedTakeawayOrderItem 外卖订单选中

        private TakeawayOrderItem _selectedTakeawayOrderItem = null;

        public TakeawayOrderItem SelectedTakeawayOrderItem
        {
            get { return _selectedTakeawayOrderItem; }
            set { Set(() => SelectedTakeawayOrderItem, ref _selectedTakeawayOrderItem, value); }
        }

        #endregion

        #region string SearchText 查询

        private string _searchText;

        public string SearchText
        {
            get { return _searchText; }
            set { Set(() => SearchText, ref _searchText, value); }
        }

        #endregion

        #region string SearchWaterContent 水印文字

        private string _searchWaterContent = "输入存酒时预留的手机号";

        public string SearchWaterContent
        {
            get { return _searchWaterContent; }
            set { Set(() => SearchWaterContent, ref _searchWaterContent, value); }
        }

        #endregion

        #region int SaveWineOrderCount 存酒订单数

        private int _saveWineOrderCount;

        public int SaveWineOrderCount
        {
            get { return _saveWineOrderCount; }
            set { Set(() => SaveWineOrderCount, ref _saveWineOrderCount, value); }
        }

        #endregion

        #region int OutWineOrderCount 取酒订单数

        private int _outWineOrderCount;

        public int OutWineOrderCount
        {
            get { return _outWineOrderCount; }
            set { Set(() => OutWineOrderCount, ref _outWineOrderCount, value); }
        }

        #endregion
        
        #region int PageSize 分页

        private int _pageSize;

        /// <summary>
        /// Computed by SetPageSize from the grid height.
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set { Set(() => PageSize, ref _pageSize, value); }
        }

        #endregion

        /// <summary>
        /// Registered as a singleton, so this one instance and its single PropertyChanged
        /// subscription serve every showing of the view.
        /// </summary>
        public JdControlViewModel(ILogger logger, HttpUtils httpUtils, CommUtils commUtils, ISoundPlayer soundPlayer,
            PrintUtils printUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _commUtils = commUtils;
            _soundPlayer = soundPlayer;
            _printUtils = printUtils;
            PropertyChanged += JdControlViewModel_PropertyChanged;
        }

        /// <summary>
        /// Acts on a record according to its Status. For WAIT it posts the receipt action; on
        /// success SAVE rows stay in the list marked CHECK, while OUT rows are marked SUCCESS,
        /// removed, printed, and QueryNoReceiptNum is called. For CHECK, a SAVE row opens
        /// SaveWineControl for that record, and an OUT row is removed, printed and counted without
        /// any server call. Other statuses do nothing.
        /// </summary>
        public ICommand JdCommand => new RelayCommand<DrinkStorageRecordItem>(
            (DrinkStorageRecordItem drinkStorageRecordItem) =>
            {
                switch (drinkStorageRecordItem.Status)
                {
                    case "WAIT":
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // Working is set for the length of the request and cleared in
                                // finally, even after the early return on a failed response.
                                Working = true;
                                var input = new GatewayInputDto(ServicesEnum.Hotel)
                                {
                                    action = "v1/drinkStorage/receipt",
                                    privateData = new
                                    {
                                        id = drinkStorageRecordItem.Id
                                    }
                                };

                                // The response is only checked with IsOk; its data is not read.
                                var gatewayRes = _httpUtils.JsonInvoke<DrinkStorageRecordResDto>(input);
                                if (!gatewayRes.IsOk())
                                {
                                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                                    return;
                                }

                                App.Dispatcher.Invoke(() =>
                                {
                                    // Set first so that non-OUT rows end up as CHECK, which sends
                                    // their next click to the CHECK branch.
                                    drinkStorageRecordItem.Status = "CHECK";
                                    if (drinkStorageRecordItem.Type == "OUT")
                                    {
                                        drinkStorageRecordItem.Status = "SUCCESS";
                                        StorageRecordModels.Remove(drinkStorageRecordItem);
                                        _printUtils.Print_WineAsync(drinkStorageRecordItem.Id);
                                        _commUtils.QueryNoReceiptNum();
                                    }
                                });
                            }
                            catch (Exception err)
                            {
                                _logger.Error("JdControlViewModel.QueryStorageRecords Exception:" + err.Message,
                                    err);
                                Application.Current.ShowError(err.Message);
                            }
                            finally
                            {
                                Working = false;
                            }
                        });

                        break;
                    case "CHECK":
                        //挂账 存酒
                        switch (drinkStorageRecordItem.Type)
                        {
                            case "SAVE":
                                // Replaces the main frame content with SaveWineControl built from
                                // this record.
                                _commUtils.SetFrameContent(new SaveWineControl(drinkStorageRecordItem));
                                break;
                            //挂账 取酒
                            case "OUT":
                                App.Dispatcher.Invoke(() => { StorageRecordModels.Remove(drinkStorageRecordItem); });
                                _printUtils.Print_WineAsync(drinkStorageRecordItem.Id);
                                _commUtils.QueryNoReceiptNum();
                                break;
                        }

                        break;
                }
            }
            , false);

        /// <summary>
        /// Asks for a reason in a modal IgnoreJdReasonWindow centred on the window that hosts
        /// JdControl. The reason is sent as remark to the cancel action. On success the row is
        /// removed from the current page and QueryNoReceiptNum is called; the page is not
        /// re-queried, so it shows one row fewer until the next query.
        /// </summary>
        public ICommand IgnoreCommand => new RelayCommand<DrinkStorageRecordItem>((rowsItem) =>
        {
            var window = new IgnoreJdReasonWindow
                {Owner = Window.GetWindow(GetView<JdControl>()), WindowStartupLocation = WindowStartupLocation.CenterOwner};
            // ShowDialog returns bool?, and only an explicit true continues, so closing the window
            // any other way aborts the cancel.
            if (window.ShowDialog() != true) return;

            var remark = window.ReturnValue;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var input = new GatewayInputDto(ServicesEnum.Hotel)
                    {
                        action = "v1/drinkStorage/cancel",
                        privateData = new
                        {
                            id = rowsItem.Id,
                            remark = remark
                        }
                    };

                    var gatewayRes = _httpUtils.JsonInvoke<DrinkStorageRecordResDto>(input);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    App.Dispatcher.Invoke(() => { StorageRecordModels.Remove(rowsItem); });

                    _commUtils.QueryNoReceiptNum();
                }
                catch (Exception err)
                {
                    _logger.Error("JdControlViewModel.QueryStorageRecords Exception:" + err.Message, err);
                    Application.Current.ShowError(err.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }, false);

        /// <summary>
        ///     查询存取酒记录
        /// </summary>
        internal void QueryStorageRecords()
        {
            //设置每页多少条数据
            SetPageSize();

            // Read on the calling thread before the task starts, so the task sends these captured
            // pageIndex and pageSize values. The view reference is used again inside the
            // dispatcher call that sets PageCount.
            var view = GetView<JdControl>();
            var pageSize = view.DataPager.PageSize;
            var pageIndex = view.DataPager.PageIndex;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;

                    string startTime = null;
                    string endTime = null;

                    // end is today's midnight and start is the current time. Each range sends
                    // midnight minus N days as startTime and the current time as endTime. Example:
                    // at 15:30 on day D, ToDay sends D 00:00:00, WithinThreeDays sends D-2
                    // 00:00:00, ThisWeek sends D-6 00:00:00 and ThisMonth sends D-30 00:00:00,
                    // each up to D 15:30.
                    var now = DateTime.Now;
                    var end = DateTime.Parse(now.ToString("yyyy-MM-dd") + " 00:00:00");
                    var start = DateTime.Now;

                    switch (TimeSpan)
                    {
                        case TimeSpanEnum.ToDay:
                            startTime = end.ToString("yyyy-MM-dd HH:mm:ss");
                            endTime = start.ToString("yyyy-MM-dd HH:mm:ss");
                            break;
                        case TimeSpanEnum.WithinThreeDays:
                            now = end.AddDays(-2);
                            startTime = now.ToString("yyyy-MM-dd HH:mm:ss");
                            endTime = start.ToString("yyyy-MM-dd HH:mm:ss");
                            break;
                        case TimeSpanEnum.ThisWeek:
                            now = end.AddDays(-6);
                            startTime = now.ToString("yyyy-MM-dd HH:mm:ss");
                            endTime = start.ToString("yyyy-MM-dd HH:mm:ss");
                            break;
                        case TimeSpanEnum.ThisMonth:
                            now = end.AddDays(-30);
                            startTime = now.ToString("yyyy-MM-dd HH:mm:ss");
                            endTime = start.ToString("yyyy-MM-dd HH:mm:ss");
                            break;
                        case TimeSpanEnum.All:
                            break;
                    }

                    string method;
                    switch (JdType)
                    {
                        case JdTypeEnum.OutWine:
                            method = "OUT";
                            break;
                        case JdTypeEnum.SaveWine:
                            method = "SAVE";
                            break;
                        case JdTypeEnum.All:
                            method = null;
                            break;
                        default:
                            // Thrown inside the task, so the catch below logs it and shows it
                            // instead of it escaping.
                            throw new ArgumentOutOfRangeException();
                    }

                    // Only records with status WAIT or CHECK are requested. queryField carries
                    // SearchText, and the null date and method values come from All selections.
                    var input = new GatewayInputDto(ServicesEnum.Hotel)
                    {
                        action = "v1/drinkStorage/record",
                        privateData = new
                        {
                            pageIndex,
                            pageSize,
                            queryField = SearchText,
                            startTime,
                            endTime,
                            method,
                            status = new[] {"WAIT", "CHECK"}
                        }
                    };

                    var gatewayRes = _httpUtils.JsonInvoke<DrinkStorageRecordResDto>(input);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // Updates the page on the UI thread: clear, add the returned rows in server
                    // order, then select the first row or null.
                    App.Dispatcher.Invoke(() =>
                    {
                        StorageRecordModels.Clear();
                        foreach (var item in gatewayRes.data.Rows)
                        {
                            StorageRecordModels.Add(item);
                        }

                        SelectedStorageRecordModel = StorageRecordModels.FirstOrDefault();

                        // Page count rounds up. Total 23 with pageSize 10 gives 2.3, so 3 pages; a
                        // Total of 0 gives 0 pages.
                        view.DataPager.PageCount = (int) Math.Ceiling(gatewayRes.data.Total / (double) pageSize);
                    });
                }
                catch (Exception err)
                {
                    _logger.Error("JdControlViewModel.QueryStorageRecords Exception:" + err.Message, err);
                    Application.Current.ShowError(err.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Advances the selected takeaway order one step. The selected item is captured once at
        /// task start, and the server is told to change the status for its MallPayOrderId. Only
        /// after a successful response does the local OrderStatus move: MISSED to RECEIVED (which
        /// also prints the order), RECEIVED to PACKING, PACKING to DEPARTED and DEPARTED to
        /// COMPLETE. COMPLETE and any unlisted status stay as they are.
        /// </summary>
        internal void OrderStatusChange()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;

                    // If nothing is selected, model is null; reading MallPayOrderId then throws
                    // inside the try, and the catch logs the error and shows it.
                    var model = SelectedTakeawayOrderItem;

                    var input = new GatewayInputDto(ServicesEnum.Hotel)
                    {
                        action = "v1/MallPayOrder/orderStatusChange",
                        privateData = new
                        {
                            orderId = model.MallPayOrderId
                        }
                    };

                    // The response is only checked with IsOk; its data is not read.
                    var res = _httpUtils.JsonInvoke<OrderListResDto>(input);
                    if (!res.IsOk())
                    {
                        Application.Current.ShowError(res.UserFriendlyException());
                        return;
                    }

                    switch (model.OrderStatus)
                    {
                        case "COMPLETE":
                            break;
                        case "MISSED":
                            model.OrderStatus = "RECEIVED";
                            _printUtils.Print_TakeawayOrderAsync(model.MallPayOrderId);
                            break;
                        case "RECEIVED":
                            model.OrderStatus = "PACKING";
                            break;
                        case "PACKING":
                            model.OrderStatus = "DEPARTED";
                            break;
                        case "DEPARTED":
                            model.OrderStatus = "COMPLETE";
                            break;
                    }
                }
                catch (Exception err)
                {
                    _logger.Error("JdControlViewModel.OrderStatusChange Exception:" + err.Message, err);
                    Application.Current.ShowError(err.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Restores the default filters and empties both lists. MvvmLight's Set raises
        /// PropertyChanged only when a value actually changes. So each of JdType, TimeSpan or
        /// SearchText that differed from its default triggers the handler, which resets the page
        /// and, with JdType now SaveWine, starts a query using the filters as set up to that point.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            JdType = JdTypeEnum.SaveWine;
            TimeSpan = TimeSpanEnum.All;
            TakeawayOrderStatus = TakeawayOrderStatusEnum.All;
            StorageRecordModels.Clear();
            SelectedStorageRecordModel = null;
            TakeawayOrderItems.Clear();
            SelectedTakeawayOrderItem = null;
            SearchText = null;
            SearchWaterContent = "输入存酒时预留的手机号";
        }

        /// <summary>
        ///     打印外卖订单小票
        /// </summary>
        internal void Print()
        {
            // Returns without printing when no order is selected or the selected order has no
            // MallPayOrderId.
            if (SelectedTakeawayOrderItem == null) return;
            if (string.IsNullOrEmpty(SelectedTakeawayOrderItem.MallPayOrderId)) return;

            _printUtils.Print_TakeawayOrderAsync(SelectedTakeawayOrderItem.MallPayOrderId);
        }

        /// <summary>
        /// Works out how many rows fit: take the grid's ActualHeight, subtract 40 and 20, divide by
        /// 50 and round down. Example: 560 gives 500 / 50 = 10 rows; 585 gives 525 / 50 = 10.5,
        /// which rounds down to 10. For JdType All, PageSize is left unchanged.
        /// </summary>
        private void SetPageSize()
        {
            double height;
            switch (JdType)
            {
                case JdTypeEnum.OutWine:
                case JdTypeEnum.SaveWine:
                    height = GetView<JdControl>().WineDataGrid.ActualHeight;
                    height = height - 40 - 20;

                    PageSize = (int) Math.Floor(height / 50);
                    break;
            }
        }

        /// <summary>
        ///     刷新酒柜记录
        /// </summary>
        private void RefreshWineRecords()
        {
            // Queued with BeginInvoke, so push handling returns at once and the refresh runs later
            // on the UI thread. It does nothing when GetView returns null. It goes back to page 1,
            // empties the list and clears SearchText before querying. When SearchText was
            // non-null, clearing it also fires the PropertyChanged handler, which itself calls
            // QueryStorageRecords.
            App.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var view = GetView<JdControl>();
                    if (view == null) return;

                    view.DataPager.PageIndex = 1;
                    StorageRecordModels.Clear();
                    SelectedStorageRecordModel = null;
                    SearchText = null;
                    QueryStorageRecords();
                }));
        }

        /// <summary>
        /// Reacts to this view model's own property changes. SearchText, TimeSpan and JdType reset
        /// the pager to page 1; a query follows, and the watermark text is reset, only when JdType
        /// is OutWine or SaveWine. TakeawayOrderStatus only resets the page, and other properties
        /// are ignored.
        /// </summary>
        private void JdControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var view = GetView<JdControl>();

            switch (e.PropertyName)
            {
                case "SearchText":
                case "TimeSpan":
                case "JdType":
                    view.DataPager.PageIndex = 1;

                    switch (JdType)
                    {
                        case JdTypeEnum.OutWine:
                        case JdTypeEnum.SaveWine:
                            SearchWaterContent = "输入存酒时预留的手机号";
                            QueryStorageRecords();
                            break;
                    }

                    break;
                case "TakeawayOrderStatus":
                    view.DataPager.PageIndex = 1;
                    break;
            }
        }

        /// <summary>
        ///     处理推送消息
        /// </summary>
        /// <param name="eventData"></param>
        public void HandleEvent(IotNewMessageEventData eventData)
        {
            #region 推送消息声音处理

            // playFile stays empty for types 1, 2 and any unlisted type, so no sound plays for
            // them.
            var playFile = string.Empty;
            // Type 1 shows a notice and prints the order using the notice Content. Types 3 and 4
            // pick their sound files and refresh only when the matching tab (SaveWine or OutWine)
            // is selected. Type 10 shows a reminder and refreshes on either wine tab. Type 2 does
            // nothing here.
            switch (eventData.IotNoticeModel.Type)
            {
                case 1:
                {
                    //小程序点单
                    Application.Current.ShowInformation("您有新的来自微喵会小程序的点单.");
                    _printUtils.Print_PlaceAsync(eventData.IotNoticeModel.Content);
                    break;
                }
                case 3:
                {
                    playFile = "cunjiu.wav";
                    //存酒
                    if (JdType == JdTypeEnum.SaveWine)
                    {
                        RefreshWineRecords();
                    }

                    break;
                }
                case 4:
                {
                    playFile = "qujiu.wav";
                    //取酒
                    if (JdType == JdTypeEnum.OutWine)
                    {
                        RefreshWineRecords();
                    }

                    break;
                }
                case 10:
                {
                    playFile = "wine_urge.wav";
                    Application.Current.ShowInformation("您有新的来自微喵会小程序的存取酒催单提醒.");
                    if (JdType == JdTypeEnum.SaveWine || JdType == JdTypeEnum.OutWine)
                    {
                        RefreshWineRecords();
                    }

                    break;
                }
                case 2:
                {
                    //app刷新
                    break;
                }
            }

            // The sound plays only when a branch chose a file; the QueryNoReceiptNum call below
            // runs for every event type.
            if (!string.IsNullOrEmpty(playFile))
            {
                _soundPlayer.Play(playFile);
            }

            #endregion

            //给父组件推送消息
            _commUtils.QueryNoReceiptNum();
        }
    }
}
