/*
 * View model for choosing drinks to store or retrieve. It loads the drink categories and, per
 * category, the full commodity list from the gateway, then keeps that list in memory so pinyin
 * searches and page turns are answered locally, 20 items per page. Picked commodities become
 * GoodsInfoModel rows whose quantity and unit the user edits before the customer dialog is opened.
 * The view's PrevPageButton.Tag records which category the cached list belongs to, and
 * property-change events drive the reloads. Network calls run on background tasks, and bound
 * collections are changed through App.Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using static DravaLio.Infrastructure.Func.Extensions.StringExtend;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model;
using DravaLio.WinPos.Model.Wine;
using DravaLio.WinPos.Views;
using DravaLio.WinPos.Views.Wine;
using DravaLio.WinPos.ViewModel;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;
using AutoMapper;


namespace DravaLio.WinPos.ViewModel.Wine
{
    /// <summary>
    /// Backs the SaveWineControl view. GetView&lt;SaveWineControl&gt;() is used for dialog
    /// ownership, for the cached-category marker and for scrolling, so these members need the view
    /// to be attached.
    /// </summary>
    public class SaveWineControlViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// Number of goods shown on one page by LocalPagingGoods.
        /// </summary>
        private const int PageSize = 20;

        private readonly ILogger _logger;
        private readonly IMemoryCache _memoryCache;
        private readonly HttpUtils _httpUtils;
        private readonly IMapper _mapper;

        /// <summary>
        /// Full, pinyin-sorted commodity list of the category stored in PrevPageButton.Tag. Each
        /// page and each search is cut from this list.
        /// </summary>
        private readonly List<MallCommodityGetAllCommodityByStoreIdResDto> _cachingGoods = new List<MallCommodityGetAllCommodityByStoreIdResDto>();
        private DrinkStorageRecordItem _drinkStorageRecordItem;
        private int _goodsPageCount;
        private bool _isGoodsLastPage;
        private int _goodsPageIndex;
        private string _tableNum;

        private CommodityTypeGetAllCommodityTypeResDto _selectedGoodsCategory;
        private MallCommodityGetAllCommodityByStoreIdResDto _selectedGoods;
        private string _pinYin;

        /// <summary>
        /// Starts as true because AllGoodsModels starts empty. After that,
        /// AllGoodsInfos_CollectionChanged keeps it in step with the row count.
        /// </summary>
        private bool _goodsInfoIsEmpty = true;
        private GoodsInfoModel _selectedGoodsInfo;

        private ObservableCollection<CommodityTypeGetAllCommodityTypeResDto> _goodsCategories = new ObservableCollection<CommodityTypeGetAllCommodityTypeResDto>();
        private ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto> _goods = new ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto>();
        private ObservableCollection<GoodsInfoModel> _allGoodsModels = new ObservableCollection<GoodsInfoModel>();
        private CustomerInfoModel _customerInfoModel = new CustomerInfoModel();

        /// <summary>
        /// The handlers attached here are what turn a category or search change into a query. The
        /// collection handler is bound to the AllGoodsModels instance present at construction.
        /// </summary>
        public SaveWineControlViewModel(ILogger logger, IMemoryCache memoryCache, HttpUtils httpUtils, IMapper mapper)
        {
            _logger = logger;
            _memoryCache = memoryCache;
            _httpUtils = httpUtils;
            _mapper = mapper;

            this.PropertyChanged += SaveWineControlViewModel_PropertyChanged;
            this.AllGoodsModels.CollectionChanged += AllGoodsInfos_CollectionChanged;
        }

        #region 公开属性

        public DrinkStorageRecordItem DrinkStorageRecordItem
        {
            get { return _drinkStorageRecordItem; }
            set { Set(ref _drinkStorageRecordItem, value); }
        }

        public bool GoodsInfoIsEmpty
        {
            get { return _goodsInfoIsEmpty; }
            set { Set(ref _goodsInfoIsEmpty, value); }
        }

        /// <summary>
        /// Recomputes IsGoodsLastPage from the current index. A count of 0 always counts as the
        /// last page, so both paging buttons can see an empty result as final.
        /// </summary>
        public int GoodsPageCount
        {
            get { return _goodsPageCount; }
            set
            {
                // The field is written directly rather than through Set, so only IsGoodsLastPage
                // sends a notification.
                _goodsPageCount = value;

                if (_goodsPageCount == 0)
                {
                    IsGoodsLastPage = true;
                    return;
                }

                // Example: with 3 pages, index 2 gives 2 + 1 == 3, which is the last page, while
                // index 1 is not.
                IsGoodsLastPage = GoodsPageIndex + 1 == _goodsPageCount;
            }
        }

        public bool IsGoodsLastPage
        {
            get { return _isGoodsLastPage; }
            set { Set(ref _isGoodsLastPage, value); }
        }

        public int GoodsPageIndex
        {
            get { return _goodsPageIndex; }
            set
            {
                // Shares the last-page rule with GoodsPageCount, so setting either one, in any
                // order, leaves IsGoodsLastPage consistent.
                Set(ref _goodsPageIndex, value);
                if (GoodsPageCount == 0)
                {
                    IsGoodsLastPage = true;
                    return;
                }

                IsGoodsLastPage = _goodsPageIndex + 1 == GoodsPageCount;
            }
        }

        public string TableNum
        {
            get { return _tableNum; }
            set { Set(ref _tableNum, value); }
        }

        /// <summary>
        /// 商品分类
        /// </summary>
        public ObservableCollection<CommodityTypeGetAllCommodityTypeResDto> GoodsCategories
        {
            get { return _goodsCategories; }
            set { Set(ref _goodsCategories, value); }
        }

        public CommodityTypeGetAllCommodityTypeResDto SelectedGoodsCategory
        {
            get { return _selectedGoodsCategory; }
            set { Set(ref _selectedGoodsCategory, value); }
        }

        public ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto> Goods
        {
            get { return _goods; }
            set { Set(ref _goods, value); }
        }

        /// <summary>
        /// 当前选择的物品
        /// </summary>
        public MallCommodityGetAllCommodityByStoreIdResDto SelectedGoods
        {
            get { return _selectedGoods; }
            set { Set(ref _selectedGoods, value); }
        }

        public string PinYin
        {
            get { return _pinYin; }
            set { Set(ref _pinYin, value); }
        }


        public ObservableCollection<GoodsInfoModel> AllGoodsModels
        {
            get { return _allGoodsModels; }
            set { Set(ref _allGoodsModels, value); }
        }

        /// <summary>
        /// 当前选择的商品
        /// </summary>
        public GoodsInfoModel SelectedGoodsModel
        {
            get { return _selectedGoodsInfo; }
            set { Set(ref _selectedGoodsInfo, value); }
        }

        public CustomerInfoModel CustomerInfoModel
        {
            get { return _customerInfoModel; }
            set { Set(ref _customerInfoModel, value); }
        }

        #endregion

        #region 公开命令

        public ICommand PrevGoodsPageCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The decrement and the clamp each pass through the setter. Index 0 first
                    // becomes -1 and is then set back to 0 before the page is re-cut.
                    GoodsPageIndex--;
                    GoodsPageIndex = GoodsPageIndex <= 0 ? 0 : GoodsPageIndex;
                    QueryGoods();
                });
            }
        }

        public ICommand NextGoodsPageCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    GoodsPageIndex++;
                    // Clamps to the last page. Example: with 3 pages, index 2 becomes 3 and then 2
                    // again, so the same page is shown.
                    GoodsPageIndex = GoodsPageIndex >= GoodsPageCount - 1 ? GoodsPageCount - 1 : GoodsPageIndex;
                    QueryGoods();
                });
            }
        }

        public ICommand RemoveSelectedGoodsInfoCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The Contains check also covers a null or stale selection, so nothing is
                    // removed then.
                    if (AllGoodsModels.Contains(this.SelectedGoodsModel))
                    {
                        AllGoodsModels.Remove(this.SelectedGoodsModel);
                    }
                });
            }
        }

        public ICommand IncreaseSelectedGoodsInfoCommand
        {
            // Has no upper limit. The typed entry in InputNumberCommand is the only path that
            // passes 99999 to its window.
            get { return new RelayCommand(() => { SelectedGoodsModel.Quantity++; }); }
        }

        public ICommand ReduceSelectedGoodsInfoCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Keeps the quantity from going below 1. A row at 1 stays at 1; to drop the
                    // item the user removes the row.
                    if (SelectedGoodsModel.Quantity - 1 == 0)
                    {
                        return;
                    }

                    SelectedGoodsModel.Quantity--;
                });
            }
        }

        public ICommand SureCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Passes a copy of the rows, the customer model, and the record id when a
                    // DrinkStorageRecordItem is loaded. The final flag is true only when such a
                    // record is present.
                    var inputCustomerInfoWin = new InputCustomerInfoWindow(this.AllGoodsModels.ToList(),
                        this.CustomerInfoModel, this.DrinkStorageRecordItem?.Id, this.DrinkStorageRecordItem != null)
                    {
                        Title = "存取酒",
                        Owner = Window.GetWindow(this.GetView<SaveWineControl>()),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    inputCustomerInfoWin.ShowDialog();
                    // Runs after the modal dialog closes, whatever its result. It restores the
                    // customer fields and table number from the current record, or blanks them
                    // when there is none.
                    InitCustomerInfoAndTableNum();
                });
            }
        }

        public ICommand InputNumberCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Opens pre-filled with the current quantity. The value is applied only when
                    // the dialog returns true and gives a non-null RetValue.
                    var inputNumberWindow = new InputNumberWindow(SelectedGoodsModel.Quantity, 99999)
                    {
                        Owner = Window.GetWindow(this.GetView<SaveWineControl>()),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };
                    if (inputNumberWindow.ShowDialog() == true && inputNumberWindow.RetValue != null)
                    {
                        SelectedGoodsModel.Quantity = inputNumberWindow.RetValue.Value;
                    }
                });
            }
        }

        #endregion

        #region 数据初始化

        /// <summary>
        /// Runs on a worker task and flags Working for the whole call. On a gateway error it shows
        /// the message and leaves the current categories unchanged.
        /// </summary>
        internal void QueryGoodsCategories()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;

                    var gatewayReq =
                        new GatewayInputDto(ServicesEnum.基础服务网关)
                        {
                            action = "v1/CommodityType/getAllCommodityType",
                            privateData = new
                            {
                            }
                        };
                    var gatewayRes =
                        _httpUtils
                            .JsonInvoke<CommodityTypeGetAllCommodityTypeResDto[]>(gatewayReq);

                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // GoodsCategories is bound to the UI, so clearing and refilling it happens on
                    // the dispatcher thread.
                    App.Dispatcher.Invoke(() =>
                    {
                        GoodsCategories.Clear();

                        foreach (var r in gatewayRes.data)
                        {
                            // Only categories flagged IsDrink are listed. Any other commodity type
                            // from the response is dropped.
                            if (r.IsDrink)
                            {
                                GoodsCategories.Add(r);
                            }
                        }

                        // A synthetic entry with a null Id is put first. Selecting it sends a null
                        // commodityTypeId in QueryGoods.
                        var allCategory = new CommodityTypeGetAllCommodityTypeResDto
                        {
                            TypeName = "全部",
                            Id = null
                        };

                        GoodsCategories.Insert(0, allCategory);
                        // Selecting the first entry fires
                        // SaveWineControlViewModel_PropertyChanged, which resets paging and calls
                        // QueryGoods. Because this "全部" entry is a new instance each time, the
                        // loaded goods always differ from the cached marker.
                        SelectedGoodsCategory = GoodsCategories.FirstOrDefault();
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error("SaveWineControlViewModel.QueryGoodsCategories Exception:" + ex.Message, ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Fetches from the gateway only when the selected category is not the one whose goods are
        /// cached. Otherwise it re-pages the cached list at once.
        /// </summary>
        internal void QueryGoods()
        {
            // The Tag is the cache key. The comparison below is by reference, because the Tag is
            // typed as object.
            var currentSelectedCategory = GetView<Views.Wine.SaveWineControl>().PrevPageButton.Tag;
            // Example: a PinYin change keeps the same category instance, so no request is sent and
            // only LocalPagingGoods runs.
            if (SelectedGoodsCategory != currentSelectedCategory)
            {
                var queryTask = new Task(() =>
                {
                    try
                    {
                        Working = true;

                        var gatewayReq =
                            new GatewayInputDto(ServicesEnum.基础服务网关)
                            {
                                action = "v1/MallCommodity/getAllCommodityByStoreid",
                                privateData = new
                                {
                                    isCommodityOnline = true,
                                    commodityTypeId = SelectedGoodsCategory?.Id
                                }
                            };
                        var gatewayRes =
                            _httpUtils.JsonInvoke<MallCommodityGetAllCommodityByStoreIdResDto[]>(gatewayReq);

                        if (!gatewayRes.IsOk())
                        {
                            // The cache is emptied on a gateway error so the continuation shows an
                            // empty page, not goods from the previous category.
                            _cachingGoods.Clear();
                            Application.Current.ShowError(gatewayRes.UserFriendlyException());
                            return;
                        }

                        _cachingGoods.Clear();
                        // Sorting by PinYin gives every page and every search result a stable
                        // alphabetical order.
                        _cachingGoods.AddRange(gatewayRes.data.OrderBy(m => m.PinYin));

                        // The marker is updated only after a successful load. After an error or
                        // exception, the next QueryGoods for this category sends the request
                        // again.
                        App.Dispatcher.Invoke(() => { GetView<Views.Wine.SaveWineControl>().PrevPageButton.Tag = SelectedGoodsCategory; });
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("SaveWineControlViewModel.QueryGoods Exception:" + ex.Message, ex);
                        Application.Current.ShowError(ex.Message);
                    }
                    finally
                    {
                        Working = false;
                    }
                });

                // The continuation runs whether the query succeeded or failed, so the grid is
                // always re-paged from whatever _cachingGoods now holds.
                queryTask.ContinueWith(queryTaskRet => { LocalPagingGoods(); });
                queryTask.Start();

                return;
            }

            LocalPagingGoods();
        }

        #endregion

        #region 操作

        /// <summary>
        /// Always adds a new row, even when the same commodity is already in the list. Rows are
        /// never merged.
        /// </summary>
        internal void AddSelectedGoods(MallCommodityGetAllCommodityByStoreIdResDto selectedGoods)
        {
            // AutoMapper copies the commodity fields. Units, selection and quantity are then set
            // by the steps below.
            var goodsInfoModel = _mapper.Map<GoodsInfoModel>(selectedGoods);
            goodsInfoModel.GoodsUnits.Add(new ComboBoxElement()
            {
                Display = selectedGoods.UnitMeasurement,
                Value = selectedGoods.UnitMeasurement
            });

            // Bulk-save goods get a second unit taken from the memory cache. If that cache entry
            // is null, the added element has null Display and Value.
            if (true == selectedGoods.IsBulkSave)
            {
                goodsInfoModel.GoodsUnits.Add(new ComboBoxElement()
                {
                    Display = _memoryCache.UnitFindUnCompleteResDto?.UnitName,
                    Value = _memoryCache.UnitFindUnCompleteResDto?.UnitValue
                });
            }

            //选择列表的第一个单位
            goodsInfoModel.SelectedGoodsUnit = goodsInfoModel.GoodsUnits.FirstOrDefault();
            // The unit picker is enabled only for bulk-save goods, which are the only ones with
            // more than one unit.
            goodsInfoModel.AllowSelectUnit = true == selectedGoods.IsBulkSave;

            //数量+1
            goodsInfoModel.Quantity++;

            // Adding the row raises CollectionChanged, which sets GoodsInfoIsEmpty to false.
            this.AllGoodsModels.Add(goodsInfoModel);

            //选中商品 并滚动到当前位置
            var thisView = GetView<Views.Wine.SaveWineControl>();
            this.SelectedGoodsModel = goodsInfoModel;
            thisView.SelectedGoodsDataGrid.ScrollIntoView(goodsInfoModel);
        }

        /// <summary>
        /// With no loaded record, the customer name, phone, sex and table number are cleared.
        /// Otherwise they are copied from the record.
        /// </summary>
        internal void InitCustomerInfoAndTableNum()
        {
            if (DrinkStorageRecordItem == null)
            {
                CustomerInfoModel.Name = string.Empty;
                CustomerInfoModel.Tel = string.Empty;
                CustomerInfoModel.Sex = null;
                TableNum = string.Empty;
                return;
            }
            CustomerInfoModel.Name = DrinkStorageRecordItem.Name;
            CustomerInfoModel.Tel = DrinkStorageRecordItem.Phone;
            CustomerInfoModel.Sex = DrinkStorageRecordItem.Sex;
            TableNum = DrinkStorageRecordItem.TableNum;
        }

        /// <summary>
        /// Both a category change and a search change reset to the first page before querying. Set
        /// raises this event only when the value actually changes.
        /// </summary>
        private void SaveWineControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SelectedGoodsCategory):
                    {
                        //切换分类后 重置
                        GoodsPageCount = 0;
                        GoodsPageIndex = 0;

                        QueryGoods();
                        break;
                    }
                // The category is unchanged, so QueryGoods filters the cached list and sends no
                // request.
                case nameof(PinYin):
                    {
                        //搜索后 重置
                        GoodsPageCount = 0;
                        GoodsPageIndex = 0;

                        QueryGoods();
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles every kind of change: add, remove, reset.
        /// </summary>
        private void AllGoodsInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GoodsInfoIsEmpty = AllGoodsModels.Count == 0;
        }

        /// <summary>
        /// May run on a worker thread from the task continuation. Only the change to the bound
        /// Goods collection goes to the dispatcher.
        /// </summary>
        private void LocalPagingGoods()
        {
            var query = _cachingGoods.AsEnumerable();

            if (!string.IsNullOrEmpty(PinYin))
            {
                // ToArray turns the filtered result into an array once, so the count and the page
                // slice below do not run the pinyin filter again.
                query = query
                    .Where(m => m.PinYin.ContainsIgnoreCase(PinYin))
                    .ToArray();
            }

            // Example: 45 matching items give Ceiling(45 / 20) = 3 pages. No matches give 0 pages,
            // which counts as the last page.
            GoodsPageCount = (int)Math.Ceiling((query.LongCount() * 1.0) / PageSize);

            // Page index 2 of those 45 items skips 40 and takes the remaining 5.
            App.Dispatcher.Invoke(() =>
            {
                this.Goods.Clear();
                foreach (var v in query.Skip(GoodsPageIndex * PageSize).Take(PageSize))
                {
                    this.Goods.Add(v);
                }
            });
        }

        #endregion
    }
}
