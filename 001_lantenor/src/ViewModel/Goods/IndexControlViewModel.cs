/*
 * Loads a store's goods list for display and lets the user mark a single item as sold out ("沽清").
 * When the view has loaded, categories are fetched first, then goods. Only after both are fetched
 * does the view model start handling its own property changes. From then on, editing PinYin or
 * picking a category re-runs the goods query on a background task. Every gateway call runs off the
 * UI thread with Working set around it. Changes to the bound collections and the selection are
 * marshalled back through App.Dispatcher. Gateway errors and exceptions are shown to the user and
 * do not propagate.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Views.Goods;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Goods
{
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly Castle.Core.Logging.ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly IMemoryCache _memoryCache;

        public IndexControlViewModel(Castle.Core.Logging.ILogger logger, HttpUtils httpUtils,
            IMemoryCache memoryCache)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Category list bound to the view; QueryGoodsCategoriesSync rebuilds it with a "全部" entry
        /// always at index 0.
        /// </summary>
        private ObservableCollection<CommodityTypeGetAllCommodityTypeResDto> _goodsCategories =
            new ObservableCollection<CommodityTypeGetAllCommodityTypeResDto>();

        public ObservableCollection<CommodityTypeGetAllCommodityTypeResDto> GoodsCategories
        {
            get => _goodsCategories;
            set => Set(ref _goodsCategories, value);
        }

        private CommodityTypeGetAllCommodityTypeResDto _selectedGoodsCategory;

        public CommodityTypeGetAllCommodityTypeResDto SelectedGoodsCategory
        {
            get => _selectedGoodsCategory;
            set => Set(ref _selectedGoodsCategory, value);
        }

        private ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto> _allGoods =
            new ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto>();

        public ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto> AllGoods
        {
            get => _allGoods;
            set => Set(ref _allGoods, value);
        }

        private MallCommodityGetAllCommodityByStoreIdResDto _selectedAllGoods;

        public MallCommodityGetAllCommodityByStoreIdResDto SelectedAllGoods
        {
            get => _selectedAllGoods;
            set => Set(ref _selectedAllGoods, value);
        }

        /// <summary>
        /// Sent to the server as the zm filter of the goods query; once init has finished, changing
        /// it clears the category and re-queries.
        /// </summary>
        private string _pinYin;

        public string PinYin
        {
            get => _pinYin;
            set => Set(ref _pinYin, value);
        }

        /// <summary>
        /// 沽清
        /// </summary>
        public ICommand MakeMallToEmptyCommand => new RelayCommand<MallCommodityGetAllCommodityByStoreIdResDto>(
            rowItem =>
            {
                // Each read of the property builds a new RelayCommand. The clicked row becomes the
                // selection so that the refresh below can find and reselect the same item by Id.
                SelectedAllGoods = rowItem;
                // The HTTP call runs on a thread-pool task so the UI stays responsive; Working is
                // true for the duration and reset in finally even on early return.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Working = true;
                        // The body names the current store as tenant and a one-element array
                        // holding the selected item's Id.
                        var gatewayInput =
                            new {tenantId = _memoryCache.StoreId, mallCommodityIds = new[] {SelectedAllGoods.Id}};
                        // GatewayHost is concatenated directly with the path, so the setting has
                        // to end with a slash for the URL to be well formed.
                        var url = ConfigurationManager.AppSettings["GatewayHost"] +
                                  "dravalio-order/v1/MallCommodity/makeMallToEmpty";
                        var gatewayRes = _httpUtils.JsonInvoke<dynamic>(url, gatewayInput);
                        if (!gatewayRes.IsOk())
                        {
                            Application.Current.ShowError(gatewayRes.UserFriendlyException());
                            return;
                        }

                        // Re-reads the goods list with the current filters and passes the Id so
                        // the same row is reselected and scrolled into view.
                        QueryGoodsSync(SelectedAllGoods.Id);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"IndexControlViewModel.MakeMallToEmptyCommand Exception:{ex.Message}", ex);
                        Application.Current.ShowError(ex.Message);
                        return;
                    }
                    finally
                    {
                        Working = false;
                    }
                });
            }
        );

        /// <summary>
        /// Sizes the pager from the grid's height and then starts the load chain: categories, then
        /// goods, then subscribing to PropertyChanged.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            // Rows that fit are (grid height - 60) / 60, floored; for example, a grid 700 pixels
            // high gives (700 - 60) / 60 = 10.67, which becomes 10.
            var pageSize = int.Parse(Math.Floor(
                (this.GetView<IndexControl>().DataGrid.ActualHeight - 40 - 20) / 60).ToString(
                CultureInfo.InvariantCulture));
            DataPagerModel.PageSize = pageSize;
            
            DataPagerModel.PageSize = 1;
            var queryGoodsCategoriesTask = new Task(QueryGoodsCategoriesSync);
            // ContinueWith runs whether or not the category load succeeded, so goods are always
            // queried once; both methods catch their own exceptions.
            queryGoodsCategoriesTask.ContinueWith(queryGoodsCategoriesTaskRet => { QueryGoodsSync(); })
                .ContinueWith(taskRet =>
                {
                    // Subscribing last keeps the SelectedGoodsCategory assignment made during the
                    // category load from starting a second, duplicate goods query.
                    PropertyChanged += IndexControlViewModel_PropertyChanged;
                });

            queryGoodsCategoriesTask.Start();
        }

        /// <summary>
        /// Fetches all commodity types from the tenant gateway and rebuilds GoodsCategories on the
        /// UI thread, ending with the "全部" entry selected.
        /// </summary>
        internal void QueryGoodsCategoriesSync()
        {
            try
            {
                Working = true;
                var gatewayInput = new GatewayInputDto(ServicesEnum.TenantGateway)
                {
                    action = "v1/CommodityType/getAllCommodityType",
                    privateData = new {}
                };
                var gatewayRes =
                    _httpUtils.JsonInvoke<CommodityTypeGetAllCommodityTypeResDto[]>(gatewayInput);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                // GoodsCategories is bound to the view, so it is modified on the dispatcher thread
                // rather than on the calling background thread.
                App.Dispatcher.Invoke(() =>
                {
                    GoodsCategories.Clear();
                    foreach (var item in gatewayRes.data)
                    {
                        // Any type whose TypeName contains "套餐" is left out of the list.
                        if (!item.TypeName.Contains("套餐"))
                        {
                            GoodsCategories.Add(item);
                        }
                    }

                    // The pseudo-entry has a null Id, so selecting it makes QueryGoodsSync send a
                    // null typeId.
                    GoodsCategories.Insert(0, new CommodityTypeGetAllCommodityTypeResDto() {TypeName = "全部", Id = null});

                    SelectedGoodsCategory =
                        GoodsCategories.FirstOrDefault();
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.QueryGoodsCategoriesSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        /// 查询商品
        /// </summary>
        /// <param name="selectedGoodsId">查询后需要定位的行</param>
        private void QueryGoodsSync(string selectedGoodsId = null)
        {
            // Captures the category once so the request uses one consistent value even if the
            // selection changes while the call is in flight.
            var goodsCategoryOld = SelectedGoodsCategory;

            try
            {
                Working = true;
                // Filters by the captured category's Id (null when none or "全部" is selected) and
                // by PinYin as zm.
                var gatewayInput =
                    new GatewayInputDto(ServicesEnum.TenantGateway)
                    {
                        action = "v1/MallCommodity/getAllCommodityByStoreid",
                        privateData = new
                            {typeId = goodsCategoryOld?.Id, zm = PinYin}
                    };
                var gatewayRes =
                    _httpUtils.JsonInvoke<MallCommodityGetAllCommodityByStoreIdResDto[]>(gatewayInput);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    // Replaces the whole list with the response rows.
                    AllGoods.ClearAddRange(gatewayRes.data);
                    if (string.IsNullOrEmpty(selectedGoodsId)) return;
                    // When no row has a matching Id, FirstOrDefault leaves the selection null
                    // before ScrollIntoView is called.
                    SelectedAllGoods = AllGoods.FirstOrDefault(m => m.Id == selectedGoodsId);
                    GetView<IndexControl>().DataGrid.ScrollIntoView(SelectedAllGoods);
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.QueryGoodsSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        /// Active only after AfterViewLoadedInit's chain has completed; each matching change starts
        /// a fresh goods query on a background task.
        /// </summary>
        private void IndexControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PinYin":
                    // When a category was selected, clearing it raises a SelectedGoodsCategory
                    // change, which starts a second query through the case below. When it was
                    // already null, Set raises nothing.
                    SelectedGoodsCategory = null;
                    Task.Factory.StartNew(() => { QueryGoodsSync(); });
                    break;
                case "SelectedGoodsCategory":
                    Task.Factory.StartNew(() => { QueryGoodsSync(); });
                    break;
            }
        }
    }
}
