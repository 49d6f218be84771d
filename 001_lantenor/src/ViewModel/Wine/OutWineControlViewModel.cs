/*
 * Drives the page for taking stored wine out against one record chosen on the query page. Setting
 * QueryByNumberItem copies its CommodityList into _cachingGoods, which QueryGoods filters by
 * PinYin and cuts into 20-item pages for Goods, and which caps every quantity change. Items move
 * from Goods into AllGoodsModels through AddSelectedGoods or SelectAllCommand, where their
 * quantities are adjusted; OutCommand then sends each id and quantity to the gateway, prints, and
 * goes back to IndexControl. A change to PinYin resets paging and requeries, and changes to
 * AllGoodsModels keep GoodsInfoIsEmpty current.
 */
namespace DravaLio.WinPos.ViewModel.Wine
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Collections.Generic;
    using Castle.Components.DictionaryAdapter;
    using Castle.Core.Logging;
    using GalaSoft.MvvmLight.Command;
    using Infrastructure.Dto;
    using Infrastructure.Dto.GatewayResDto;
    using Infrastructure.Network;
    using Model;
    using Model.Wine;
    using Func;
    using Func.Extensions;
    using Infrastructure.Func.Extensions;
    using System.Collections.ObjectModel;
    using Abp.Dependency;
    using Views.Wine;
    using Views;
    using Application = System.Windows.Application;
    using System.Collections.Specialized;

    public class OutWineControlViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// Number of cached commodities shown per page in Goods; QueryGoods uses it both to count
        /// pages and to skip into the filtered list.
        /// </summary>
        private const int PageSize = 20;
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly CommUtils _commUtils;
        private readonly PrintUtils _printUtils;
        /// <summary>
        /// Card or phone number from the query page, kept only so ReturnCommand can rebuild that
        /// page with the same number.
        /// </summary>
        public string CardNumFromPreviousPage;
        private QueryByNumberItem _queryByNumberItem;
        private int _goodsPageCount;
        private bool _isGoodsLastPage;
        private int _goodsPageIndex;
        private CommodityListItem _selectedGoods;
        private string _pinYin;
        /// <summary>
        /// Unfiltered commodity list of the current record; it is the source for QueryGoods and the
        /// upper bound for quantities in IncreaseSelectedGoodsInfoCommand and InputNumberCommand.
        /// </summary>
        private List<CommodityListItem> _cachingGoods = new EditableList<CommodityListItem>();
        private bool _goodsInfoIsEmpty = true;
        private ObservableCollection<CommodityListItem> _goods = new ObservableCollection<CommodityListItem>();
        private ObservableCollection<GoodsInfoModel> _allGoodsModels = new ObservableCollection<GoodsInfoModel>();
        private GoodsInfoModel _selectedGoodsInfo;

        public OutWineControlViewModel(ILogger logger,HttpUtils httpUtils, CommUtils commUtils, PrintUtils printUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _commUtils = commUtils;
            _printUtils = printUtils;
            PropertyChanged += OutWineControlViewModel_PropertyChanged;
            this.AllGoodsModels.CollectionChanged += AllGoodsInfos_CollectionChanged;
        }

        public QueryByNumberItem QueryByNumberItem
        {
            get => _queryByNumberItem;
            set
            {
                Set(nameof(QueryByNumberItem), ref _queryByNumberItem, value);
                // The value must not be null, since its CommodityList is read here; the cache
                // holds the same list reference as the record.
                _cachingGoods = value.CommodityList;
            }
        }
        public bool GoodsInfoIsEmpty
        {
            get => _goodsInfoIsEmpty;
            set => Set(nameof(GoodsInfoIsEmpty), ref _goodsInfoIsEmpty, value);
        }

        public int GoodsPageCount
        {
            get => _goodsPageCount;
            // Stored without change notification; recomputes IsGoodsLastPage, e.g. 3 pages with
            // index 2 gives 2 + 1 == 3, so last page is true, and zero pages counts as last.
            set
            {
                _goodsPageCount = value;
                if (_goodsPageCount == 0)
                {
                    IsGoodsLastPage = true;
                    return;
                }
                IsGoodsLastPage = GoodsPageIndex + 1 == _goodsPageCount;
            }
        }

        public bool IsGoodsLastPage
        {
            get => _isGoodsLastPage;
            set => Set(nameof(IsGoodsLastPage), ref _isGoodsLastPage, value);
        }

        public int GoodsPageIndex
        {
            get => _goodsPageIndex;
            // Applies the same last-page rule as GoodsPageCount, so IsGoodsLastPage stays
            // consistent whichever of the two is set last.
            set
            {
                Set(nameof(GoodsPageIndex), ref _goodsPageIndex, value);
                if (GoodsPageCount == 0)
                {
                    IsGoodsLastPage = true;
                    return;
                }
                IsGoodsLastPage = _goodsPageIndex + 1 == GoodsPageCount;
            }
        }

        public ObservableCollection<CommodityListItem> Goods
        {
            get => _goods;
            set => Set(nameof(Goods), ref _goods, value);
        }

        public CommodityListItem SelectedGoods
        {
            get => _selectedGoods;
            set => Set(nameof(SelectedGoods), ref _selectedGoods, value);
        }

        public string PinYin
        {
            get => _pinYin;
            set => Set(nameof(PinYin), ref _pinYin, value);
        }

        public ObservableCollection<GoodsInfoModel> AllGoodsModels
        {
            get => _allGoodsModels;
            set => Set(nameof(AllGoodsModels), ref _allGoodsModels, value);
        }

        public GoodsInfoModel SelectedGoodsModel
        {
            get => _selectedGoodsInfo;
            set => Set(nameof(SelectedGoodsModel), ref _selectedGoodsInfo, value);
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand.
        /// </summary>
        public System.Windows.Input.ICommand ReturnCommand => new RelayCommand(() =>
        {
            _commUtils.SetFrameContent(new OutWineQueryControl(CardNumFromPreviousPage));
        }); 

        public System.Windows.Input.ICommand PrevGoodsPageCommand => new RelayCommand(() =>
        {
            // Steps back, then clamps at 0 so the first page cannot go negative, and reloads
            // Goods.
            GoodsPageIndex -= 1;
            GoodsPageIndex = GoodsPageIndex <= 0 ? 0 : GoodsPageIndex;
            QueryGoods();
        });

        public System.Windows.Input.ICommand NextGoodsPageCommand => new RelayCommand(() =>
        {
            // Steps forward, then clamps to the last page, e.g. count 3 and index 2 becomes 3 and
            // is clamped back to 2.
            GoodsPageIndex += 1;
            GoodsPageIndex = GoodsPageIndex >= GoodsPageCount - 1 ? GoodsPageCount - 1 : GoodsPageIndex;
            QueryGoods();
        });

        public System.Windows.Input.ICommand RemoveSelectedGoodsInfoCommand => new RelayCommand(() =>
        {
            // Removal raises CollectionChanged, which updates GoodsInfoIsEmpty.
            if (this.AllGoodsModels.Contains(this.SelectedGoodsModel))
            {
                this.AllGoodsModels.Remove(this.SelectedGoodsModel);
            }
        }); 

        public System.Windows.Input.ICommand IncreaseSelectedGoodsInfoCommand => new RelayCommand(() =>
        {
            // An item whose IsComplete is false cannot have its quantity changed, only taken whole
            // or removed.
            if (!this.SelectedGoodsModel.IsComplete)
            {
                Application.Current.ShowWarning("开封过的酒必须全部取完额！");
                return;
            }
            var commodityListItem = _cachingGoods.FirstOrDefault(m => m.Id == SelectedGoodsModel.Id);
            // The new quantity may not exceed the cached Count; when no cached item matches, the
            // message reports the current quantity as the maximum.
            if (commodityListItem != null && SelectedGoodsModel.Quantity + 1 <= commodityListItem.Count)
            {
                this.SelectedGoodsModel.Quantity += 1;
            }
            else
            {
                Application.Current.ShowInformation(string.Format("数量最多可以选择{0}", this.SelectedGoodsModel.Quantity));
            }
        });

        public System.Windows.Input.ICommand ReduceSelectedGoodsInfoCommand => new RelayCommand(() =>
        {
            if (!this.SelectedGoodsModel.IsComplete)
            {
                Application.Current.ShowWarning("开封过的酒必须全部取完额！");
                return;
            }
            // Quantity never drops below 1 here; removing an item is done through
            // RemoveSelectedGoodsInfoCommand.
            if (this.SelectedGoodsModel.Quantity - 1 == 0)
            {
                return;
            }
            this.SelectedGoodsModel.Quantity -= 1;
        });

        public System.Windows.Input.ICommand OutCommand => new RelayCommand(() =>
        {
            // Runs the request off the UI thread; Working is cleared in finally on success, on
            // gateway error, on early return and on exception.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    // Each selected model becomes an anonymous {id, count} entry in the request
                    // body.
                    var commodityLists = new List<object>();
                    foreach (var goodsInfo in AllGoodsModels)
                    {
                        commodityLists.Add(new
                        {
                            id = goodsInfo.Id,
                            count = goodsInfo.Quantity
                        });
                    }
                    var gatewayReq = new GatewayInputDto
                    {
                        action = "v1/drinkStorage/out",
                        privateData = new { accessToken = "WINDOWS", token = string.Empty, commodityList = commodityLists }
                    };
                    var res = this._httpUtils.JsonInvoke<DrinkStorageOutResDto>(gatewayReq, null);
                    // On a failed gateway result the error is shown and the page stays as it is,
                    // keeping the selection.
                    if (!res.IsOk())
                    {
                        Application.Current.ShowError(res.UserFriendlyException());
                        return;
                    }
                    _printUtils.Print_WineAsync(res.data.Id);
                    // Navigation and the success message run through the dispatcher because this
                    // code is on a background task.
                    App.Dispatcher.Invoke(() =>
                    {
                        _commUtils.SetFrameContent(new IndexControl());
                        Application.Current.ShowSuccess("取酒成功.");
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error("OutWineControlViewModel.OutCommand Exception:" + ex.Message, ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        });

        public System.Windows.Input.ICommand SelectAllCommand => new RelayCommand(() =>
        {
            // Takes every commodity of the record at its full Count, adding a model when absent or
            // overwriting the quantity of an existing one, so repeating it adds no duplicates.
            foreach (var commodity in QueryByNumberItem.CommodityList)
            {
                var goodsInfo = this.AllGoodsModels.FirstOrDefault(m => m.Id == commodity.Id);
                if (goodsInfo == null)
                {
                    var temp = MappingValues(commodity);
                    temp.Quantity = commodity.Count;
                    this.AllGoodsModels.Add(temp);
                }
                else
                {
                    goodsInfo.Quantity = commodity.Count;
                }
            }
        });

        public System.Windows.Input.ICommand InputNumberCommand => new RelayCommand(() =>
        {
            // Like the increase and reduce commands, the quantity dialog is blocked for items
            // whose IsComplete is false.
            if (!this.SelectedGoodsModel.IsComplete)
            {
                Application.Current.ShowWarning("开封过的酒必须全部取完额！");
                return;
            }
            var commodityListItem = _cachingGoods.FirstOrDefault(m => m.Id == SelectedGoodsModel.Id);
            // The dialog opens with the current quantity and the cached Count as its bounds,
            // centred on the window that hosts the view.
            var window = new InputNumberWindow(SelectedGoodsModel.Quantity, commodityListItem.Count)
            {
                Owner = Window.GetWindow(GetView<OutWineControl>()),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // A cancelled dialog or one with no value leaves the quantity unchanged.
            if (window.ShowDialog() != true || !window.RetValue.HasValue)
            {
                return;
            }
            this.SelectedGoodsModel.Quantity = window.RetValue.Value;
        }); 

        internal void QueryGoods()
        {
            // With an empty PinYin every cached item passes; otherwise CommodityName must contain
            // PinYin ignoring case.
            var query = _cachingGoods.Where(m => string.IsNullOrEmpty(PinYin) || m.CommodityName.ContainsIgnoreCase(PinYin)).ToArray();
            // Rounds up, e.g. 41 matches give 41 / 20 = 2.05, so 3 pages; setting it also
            // recomputes IsGoodsLastPage.
            GoodsPageCount = (int)Math.Ceiling(query.Length / (double)PageSize);
            // Goods is bound to the view, so it is cleared and refilled on the dispatcher thread;
            // page 2 of 41 matches skips 40 and shows 1 item.
            App.Dispatcher.Invoke(() =>
            {
                this.Goods.Clear();
                foreach (var commodityListItem in query.Skip(GoodsPageIndex * PageSize).Take(PageSize))
                {
                    this.Goods.Add(commodityListItem);
                }
            });
        }

        internal void AddSelectedGoods(CommodityListItem commodityListItem)
        {
            // An expired item not yet audited (status other than 100) first opens the audit
            // dialog; on success it is marked 100 but not added, so a second call adds it.
            if (commodityListItem.IfExpire && commodityListItem.AuditStatus != 100)
            {
                var window = new SurplusAuditWindow(commodityListItem.Id)
                {
                    Owner = Window.GetWindow(GetView<OutWineControl>()),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (window.ShowDialog() == true)
                {
                    commodityListItem.AuditStatus = 100;
                }
                return;
            }
            // Reuses an existing model, so choosing the same item again only reselects it and
            // keeps its adjusted quantity.
            var goodsInfo = AllGoodsModels.FirstOrDefault(m => m.Id == commodityListItem.Id);
            if (goodsInfo == null)
            {
                // A newly added model starts at the item's full Count through MappingValues.
                goodsInfo = MappingValues(commodityListItem);
                this.AllGoodsModels.Add(goodsInfo);
            }
            var outWineControl = GetView<OutWineControl>();
            this.SelectedGoodsModel = goodsInfo;
            //滚动到选择项
            outWineControl.SelectedGoodsDataGrid.ScrollIntoView(goodsInfo);
        }

        private void OutWineControlViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changing the filter starts over at page 0 before QueryGoods recomputes the page
            // count for the new matches.
            if (e.PropertyName == nameof(PinYin))
            {
                GoodsPageCount = 0;
                GoodsPageIndex = 0;
                QueryGoods();
            }
        }

        private void AllGoodsInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the empty-state flag in step with additions, removals and clears of the
            // selected list.
            GoodsInfoIsEmpty = AllGoodsModels.Count == 0;
        }

        /// <summary>
        /// Builds a selected-list row from a cached commodity, with the quantity set to the full
        /// available Count and the unit used as both display and value of the unit element.
        /// </summary>
        private static GoodsInfoModel MappingValues(CommodityListItem commodityListItem)
        {
            return new GoodsInfoModel
            {
                Id = commodityListItem.Id,
                Name = commodityListItem.CommodityName,
                Quantity = commodityListItem.Count,
                IsComplete = commodityListItem.IsComplete,
                SelectedGoodsUnit = new ComboBoxElement {Display = commodityListItem.Unit, Value = commodityListItem.Unit,}
            };
        }
    }
}
