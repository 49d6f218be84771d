/*
 * Backs the order-taking screen. It loads tables, goods categories, goods and set meals from the
 * gateway and applies every change to the bound collections through the UI dispatcher. Each table
 * carries a server-side RemoteOrder and a LocalOrder of set-meal groups: goods not yet submitted
 * have status TEMP, and submitted ones are rebuilt from the remote order with status CONFIRM.
 * ResetLocalOrder rebuilds the CONFIRM part while keeping the TEMP entries, and CalcLocalOrder
 * recomputes subtotals and totals after each edit. Commands act on the selected table and selected
 * goods, open modal windows, and reload the table and its order after changes on the server side.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal;
using DravaLio.Infrastructure.Network;
using DravaLio.Infrastructure.RealTime.AliYunIot.EventDatas;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views.OrderSheet;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    /// <summary>
    ///     点单
    /// </summary>
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// Status of goods or set-meal groups that exist only in the LocalOrder and have not been
        /// sent by PlaceOrderCommand; only these can change count or be deleted.
        /// </summary>
        private const string Temp = "TEMP";
        /// <summary>
        /// Status given to goods and set-meal groups rebuilt from the remote order, meaning the
        /// server already holds them; commands allow only refund or reprint for them.
        /// </summary>
        private const string Confirm = "CONFIRM";

        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly IMemoryCache _memoryCache;
        private readonly PrintUtils _printUtils;
        /// <summary>
        /// Created by BeginCalcFixedTime and set to null by RequestEndCalcFixedTime; as a
        /// DispatcherTimer its ticks run on the UI thread, so CalcFixedTime can update the bound
        /// table models directly.
        /// </summary>
        private DispatcherTimer _fixedTimeTimer;

        public IndexControlViewModel(ILogger logger, HttpUtils httpUtils, IMemoryCache memoryCache, PrintUtils printUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _memoryCache = memoryCache;
            _printUtils = printUtils;
        }

        #region 属性

        /// <summary>
        /// Refreshed in place with Clear and Add rather than reassigned, so views bound to this
        /// collection keep the same instance.
        /// </summary>
        private ObservableCollection<BookTableModel> _bookTableModels = new ObservableCollection<BookTableModel>();

        /// <summary>
        ///     桌台列表
        /// </summary>
        public ObservableCollection<BookTableModel> BookTableModels
        {
            get => _bookTableModels;
            set => Set(nameof(BookTableModels), ref _bookTableModels, value);
        }

        //未选桌台时为空桌台,点菜时不会为null
        private BookTableModel _selectedBookTableModel = new BookTableModel();

        /// <summary>
        ///     当前选择的桌台
        /// </summary>
        public BookTableModel SelectedBookTableModel
        {
            get => _selectedBookTableModel;
            // A null value is replaced with an empty BookTableModel, so SelectedBookTableModel is
            // never null and commands can read its Id, state and LocalOrder directly; table-bound
            // commands check BookTableState before acting.
            set => Set(nameof(SelectedBookTableModel), ref _selectedBookTableModel, value ?? new BookTableModel());
        }

        private ObservableCollection<CommodityTypeGetAllCommodityTypeResDto> _goodsCategories =
            new ObservableCollection<CommodityTypeGetAllCommodityTypeResDto>();

        /// <summary>
        ///     商品分类
        /// </summary>
        public ObservableCollection<CommodityTypeGetAllCommodityTypeResDto> GoodsCategories
        {
            get => _goodsCategories;
            set => Set(nameof(GoodsCategories), ref _goodsCategories, value);
        }

        private CommodityTypeGetAllCommodityTypeResDto _selectedGoodsCategory;

        /// <summary>
        ///     选择的商品分类,选择后查询该分类的商品
        /// </summary>
        public CommodityTypeGetAllCommodityTypeResDto SelectedGoodsCategory
        {
            get => _selectedGoodsCategory;
            set
            {
                // Set returns true only when the value changes, so choosing the same category
                // again does not reload, and a null selection skips the query. QueryGoodsSync runs
                // on a separate task and reads SelectedGoodsCategory itself when it starts.
                if (Set(nameof(SelectedGoodsCategory), ref _selectedGoodsCategory, value) && value != null)
                {
                    Task.Factory.StartNew(QueryGoodsSync);
                }
            }
        }

        private ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto> _allGoods =
            new ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto>();

        /// <summary>
        ///     商品
        /// </summary>
        public ObservableCollection<MallCommodityGetAllCommodityByStoreIdResDto> AllGoods
        {
            get => _allGoods;
            set => Set(nameof(AllGoods), ref _allGoods, value);
        }

        private ObservableCollection<SetMealList> _setMeals = new ObservableCollection<SetMealList>();

        /// <summary>
        ///     套餐
        /// </summary>
        public ObservableCollection<SetMealList> SetMeals
        {
            get => _setMeals;
            set => Set(nameof(SetMeals), ref _setMeals, value);
        }

        #endregion

        #region 查询

        /// <summary>
        ///     查询门店的桌台,保留已选桌台与未下单的菜品
        /// </summary>
        internal void QueryBookTableSync()
        {
            try
            {
                // Working is raised for the whole request and lowered in finally, so it is cleared
                // on early return and on exceptions too.
                Working = true;
                // Tables are requested for one store, whose id comes from the memory cache.
                var gatewayReq = new GatewayInputDto(ServicesEnum.CarPos)
                {
                    action = "v1/BookTable/queryBookTable",
                    privateData = new
                    {
                        StoreId = _memoryCache.StoreId
                    }
                };
                // Blocking HTTP call on the current thread; the bound collection is touched only
                // inside Dispatcher.Invoke below.
                var gatewayRes = _httpUtils.JsonInvoke<BookTableModel[]>(gatewayReq);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    // The old tables are copied out before Clear so each incoming table can take
                    // over its predecessor's orders by matching Id.
                    var oldBookTableModels = BookTableModels.ToArray();
                    BookTableModels.Clear();
                    foreach (var item in gatewayRes.data)
                    {
                        var old = oldBookTableModels.FirstOrDefault(m => m.Id == item.Id);
                        // Only a table that is still in use inherits the old RemoteOrder and
                        // LocalOrder. E.g. table A was in use with two TEMP dishes and still is:
                        // the new A object gets the same LocalOrder, so the unsent dishes survive
                        // the refresh. Any other table keeps whatever the response put in its
                        // model.
                        if (old != null && item.BookTableState == "USE")
                        {
                            //使用中的桌台保留本地订单
                            item.RemoteOrder = old.RemoteOrder;
                            item.LocalOrder = old.LocalOrder;
                        }

                        BookTableModels.Add(item);
                    }

                    // The old instances are gone, so the selection is pointed at the new object
                    // for the same table; if that table is no longer in use, FirstOrDefault yields
                    // null and the setter substitutes an empty model.
                    SelectedBookTableModel =
                        BookTableModels.FirstOrDefault(m => m.Id == SelectedBookTableModel.Id && m.BookTableState == "USE");
                    // Elapsed times are computed at once so the new table objects do not wait for
                    // the next timer tick.
                    CalcFixedTime();
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.QueryBookTableSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        ///     查询商品分类(同商品页),选择第一个分类后查询其商品;再查询套餐
        /// </summary>
        internal void QueryGoodsCategoriesSync()
        {
            try
            {
                Working = true;
                var gatewayInput = new GatewayInputDto(ServicesEnum.TenantGateway)
                {
                    action = "v1/CommodityType/getAllCommodityType",
                    privateData = new { }
                };
                var gatewayRes = _httpUtils.JsonInvoke<CommodityTypeGetAllCommodityTypeResDto[]>(gatewayInput);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    GoodsCategories.Clear();
                    // Categories whose name contains the set-meal word are left out, because set
                    // meals are loaded separately by QuerySetMealsSync.
                    foreach (var item in gatewayRes.data.Where(m => !m.TypeName.Contains("套餐")))
                    {
                        GoodsCategories.Add(item);
                    }

                    // An extra "all" entry with a null Id goes first; QueryGoodsSync sends that
                    // null as typeId.
                    GoodsCategories.Insert(0, new CommodityTypeGetAllCommodityTypeResDto { TypeName = "全部", Id = null });
                    // Assigning through the property runs the SelectedGoodsCategory setter, which
                    // starts QueryGoodsSync on a separate task when the selection changes.
                    SelectedGoodsCategory = GoodsCategories.FirstOrDefault();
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

            // Called after the try/finally, so set meals are still requested when the category
            // request fails or throws; the early return inside the try does not skip it.
            QuerySetMealsSync();
        }

        /// <summary>
        ///     查询选择分类的商品
        /// </summary>
        private void QueryGoodsSync()
        {
            try
            {
                Working = true;
                // typeId is read from the selection at the moment the query runs; for the "all"
                // entry it is null.
                var gatewayInput = new GatewayInputDto(ServicesEnum.TenantGateway)
                {
                    action = "v1/MallCommodity/getAllCommodityByStoreid",
                    privateData = new { typeId = SelectedGoodsCategory?.Id }
                };
                var gatewayRes = _httpUtils.JsonInvoke<MallCommodityGetAllCommodityByStoreIdResDto[]>(gatewayInput);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    // The list is replaced only after a successful response; on failure the
                    // previous goods stay shown.
                    AllGoods.Clear();
                    foreach (var item in gatewayRes.data)
                    {
                        AllGoods.Add(item);
                    }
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
        ///     查询套餐
        /// </summary>
        private void QuerySetMealsSync()
        {
            try
            {
                Working = true;
                var gatewayInput = new GatewayInputDto(ServicesEnum.TenantGateway)
                {
                    action = "v1/SetMeal/setMealList",
                    privateData = new { }
                };
                // Set meals are requested without a category filter; the whole list replaces
                // SetMeals on success.
                var gatewayRes = _httpUtils.JsonInvoke<SetMealList[]>(gatewayInput);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    SetMeals.Clear();
                    foreach (var item in gatewayRes.data)
                    {
                        SetMeals.Add(item);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.QuerySetMealsSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        ///     查询桌台的订单,重建本地订单并选择该桌台
        /// </summary>
        internal void QueryMallPayOrderByTableSync(BookTableModel bookTableModel)
        {
            try
            {
                Working = true;
                // The order is looked up by the table's Id rather than by an order id.
                var gatewayReq = new GatewayInputDto(ServicesEnum.CarPos)
                {
                    action = "v1/MallPayOrder/queryMallPayOrderByTable",
                    privateData = new
                    {
                        TableId = bookTableModel.Id
                    }
                };
                var gatewayRes = _httpUtils.JsonInvoke<MallPayOrderQueryMallPayOrderByTableResDto>(gatewayReq);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    // RemoteOrder must be set before ResetLocalOrder, because the rebuild and
                    // CalcLocalOrder read it from the model. Selecting the table afterwards points
                    // the view at the rebuilt order.
                    bookTableModel.RemoteOrder = gatewayRes.data;
                    ResetLocalOrder(bookTableModel);
                    SelectedBookTableModel = bookTableModel;
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"IndexControlViewModel.QueryMallPayOrderByTableSync Exception:{ex.Message}", ex);
                Application.Current.ShowError(ex.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        ///     用远程订单重建已下单的菜品和套餐,未下单(TEMP)的保留
        /// </summary>
        private static void ResetLocalOrder(BookTableModel bookTableModel)
        {
            // The existing LocalOrder is edited in place, so TEMP entries and the objects that
            // open windows refer to stay the same instances.
            var localOrder = bookTableModel.LocalOrder;
            var remoteOrder = bookTableModel.RemoteOrder;
            // The selected goods are remembered before anything is removed, so they can be
            // selected again after the rebuild.
            var selectedGoodsModel = localOrder.SelectedGoodsGroup?.SelectedGoodsModel;
            // Every non-TEMP set-meal group is dropped and TEMP groups stay; ToArray copies the
            // matches first because the collection is changed inside the loop.
            foreach (var setMealGroup in localOrder.SetMealGroups.Where(m => !m.IsNullSetMealGroup && m.Status != Temp).ToArray())
            {
                localOrder.SetMealGroups.Remove(setMealGroup);
            }

            // The null set-meal group holds goods ordered outside any set meal; if it is missing
            // it is created and inserted first, so remote goods have a group to go into.
            var nullSetMealGroup = localOrder.NullSetMealGroup;
            if (nullSetMealGroup == null)
            {
                nullSetMealGroup = new SetMealGroup(localOrder, null);
                localOrder.SetMealGroups.Insert(0, nullSetMealGroup);
            }

            // Submitted goods of the null group are removed; its TEMP goods stay in their order.
            foreach (var goodsModel in nullSetMealGroup.AllGoodsModels.Where(m => m.GoodsStatus != Temp).ToArray())
            {
                nullSetMealGroup.AllGoodsModels.Remove(goodsModel);
            }

            // Remote goods are inserted from index 0 upward, so they come before the remaining
            // TEMP goods. E.g. TEMP [x] plus remote [a, b] gives [a, b, x].
            var index = 0;
            foreach (var item in remoteOrder?.Commodities ?? Enumerable.Empty<OrderCommodityItem>())
            {
                nullSetMealGroup.AllGoodsModels.Insert(index++, ToGoodsModel(nullSetMealGroup, item));
            }

            // Starts at 1 so the first slot, where a missing null group is inserted above, stays
            // in front of the remote set meals.
            index = 1;
            foreach (var setMeal in remoteOrder?.SetMeals ?? Enumerable.Empty<OrderSetMealItem>())
            {
                // Each remote set meal becomes a CONFIRM group carrying its price, count and
                // serial number; CalcLocalOrder uses Price and Num for the group subtotal.
                var setMealGroup = new SetMealGroup(localOrder, null)
                {
                    SetMealId = setMeal.SetMealId,
                    SetMealName = setMeal.SetMealName,
                    Price = setMeal.Price,
                    Num = setMeal.Num,
                    SerialNum = setMeal.SerialNum,
                    Status = Confirm
                };
                foreach (var item in setMeal.Commodities ?? Enumerable.Empty<OrderCommodityItem>())
                {
                    setMealGroup.AllGoodsModels.Add(ToGoodsModel(setMealGroup, item));
                }

                localOrder.SetMealGroups.Insert(index++, setMealGroup);
            }

            //打开的窗口仍作用于选择的菜品:未下单的保留原菜品,已下单的按Id找回
            var reselectedGoodsModel = localOrder.SetMealGroups.SelectMany(m => m.AllGoodsModels).FirstOrDefault(m => m == selectedGoodsModel ||
                m.GoodsStatus == Confirm && selectedGoodsModel?.GoodsStatus == Confirm && m.Id == selectedGoodsModel.Id);
            if (reselectedGoodsModel != null)
            {
                // The match is stored as the selection of the group that now owns it.
                reselectedGoodsModel.OwnerSetMealGroup.SelectedGoodsModel = reselectedGoodsModel;
            }
            else if (!localOrder.SetMealGroups.Contains(localOrder.SelectedGoodsGroup))
            {
                // Nothing matched and the previously selected group is no longer in the order, so
                // the group selection is cleared instead of pointing at a removed group.
                localOrder.SelectedGoodsGroup = null;
            }

            //有未下单的菜品时保留本地的整单备注
            if (!HasTemp(localOrder))
            {
                // In that case the server's remark replaces the local one; with no remote order
                // this sets it to null.
                localOrder.OrderRemark = remoteOrder?.Remark;
            }

            // Totals are recomputed last, once both the TEMP and the CONFIRM entries are in place.
            CalcLocalOrder(bookTableModel);
        }

        /// <summary>
        ///     远程订单的菜品转为已下单的本地菜品
        /// </summary>
        private static GoodsModel ToGoodsModel(SetMealGroup setMealGroup, OrderCommodityItem item)
        {
            // A null SetMealAddNum counts as 0. The mirror count is the count minus the added
            // portions, so CalcLocalOrder charges only the extra. E.g. GoodsCount 3 with
            // SetMealAddNum 1 gives mirror 2 and prefix [加]; with 0 added and SetMealReplace true
            // the prefix is [替].
            var addNum = item.SetMealAddNum.GetValueOrDefault();
            return new GoodsModel(setMealGroup)
            {
                Id = item.Id,
                MallCommondity = item.MallCommondity,
                SetMealCommodityId = item.SetMealCommodityId,
                Name = item.Name,
                NamePrefix = addNum > 0 ? "[加]" : item.SetMealReplace ? "[替]" : null,
                GoodsCount = item.GoodsCount,
                MirrorMealsItemGoodsCount = item.GoodsCount - addNum,
                GoodsStatus = Confirm,
                GoodsType = item.GoodsType,
                ApprovalStatus = item.ApprovalStatus,
                Remark = item.Remark,
                UnitOriginalPrice = item.UnitOriginalPrice,
                UnitDiscountedPrice = item.UnitDiscountedPrice,
                IsPay = item.IsPay,
                PayOderDetailId = item.PayOderDetailId,
                SetMealReplace = item.SetMealReplace
            };
        }

        #endregion

        #region 计时

        /// <summary>
        ///     开始计算使用中桌台的已用时间
        /// </summary>
        internal void BeginCalcFixedTime()
        {
            // Any earlier timer is stopped first, so calling this twice does not leave two timers
            // updating the same tables.
            _fixedTimeTimer?.Stop();
            _fixedTimeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _fixedTimeTimer.Tick += (sender, e) => CalcFixedTime();
            _fixedTimeTimer.Start();
        }

        /// <summary>
        ///     停止计时
        /// </summary>
        internal void RequestEndCalcFixedTime()
        {
            // With the field set to null, a later BeginCalcFixedTime creates a new timer; a second
            // call finds null and only stops nothing.
            _fixedTimeTimer?.Stop();
            _fixedTimeTimer = null;
        }

        private void CalcFixedTime()
        {
            // Runs on the UI thread: it is called from the dispatcher timer and from inside
            // Dispatcher.Invoke in QueryBookTableSync.
            foreach (var bookTableModel in BookTableModels)
            {
                // Tables not in use, or with no start time, show no elapsed time.
                if (bookTableModel.BookTableState != "USE" || bookTableModel.FixedTime == null)
                {
                    bookTableModel.FixedTimeDisplay = null;
                    continue;
                }

                // FixedTime is read as Unix milliseconds; the span runs from that moment to now.
                var span = DateTimeOffset.Now - DateTimeOffset.FromUnixTimeMilliseconds(bookTableModel.FixedTime.Value);
                // Hours are total hours, so stays longer than a day keep counting instead of
                // wrapping: 26 h 5 min 9 s shows as 26:05:09.
                bookTableModel.FixedTimeDisplay = $"{(int)span.TotalHours:00}:{span.Minutes:00}:{span.Seconds:00}";
            }
        }

        #endregion

        #region 点菜

        /// <summary>
        ///     把菜品加入到套餐组(为null时加入到无套餐组),同一未下单菜品则累加数量
        /// </summary>
        internal void InsertGoodsModelToSetMealGroup(SetMealGroup setMealGroup, GoodsModel goodsModel)
        {
            // Goods can only be added while the selected table's state is USE.
            if (SelectedBookTableModel.BookTableState != "USE")
            {
                Application.Current.ShowWarning("请先选择使用中的桌台");
                return;
            }

            var localOrder = SelectedBookTableModel.LocalOrder;
            // A null group means goods outside any set meal; a new group with no set meal is
            // created and put first in the order.
            if (setMealGroup == null)
            {
                setMealGroup = new SetMealGroup(localOrder, null);
                localOrder.SetMealGroups.Insert(0, setMealGroup);
            }

            goodsModel.OwnerSetMealGroup = setMealGroup;
            // Merges only with a TEMP line of the same commodity and goods type, so a GIVE line
            // never merges with a normal one and submitted lines are never changed. E.g. TEMP cola
            // x2 plus cola x1 becomes cola x3, and the passed model is dropped.
            var sameGoodsModel = setMealGroup.AllGoodsModels.FirstOrDefault(m =>
                m.GoodsStatus == Temp && m.MallCommondity == goodsModel.MallCommondity && m.GoodsType == goodsModel.GoodsType);
            if (sameGoodsModel != null)
            {
                sameGoodsModel.GoodsCount += goodsModel.GoodsCount;
                goodsModel = sameGoodsModel;
            }
            else
            {
                setMealGroup.AllGoodsModels.Add(goodsModel);
            }

            // The added or merged line becomes the group's selection before totals are recomputed.
            setMealGroup.SelectedGoodsModel = goodsModel;
            CalcLocalOrder(SelectedBookTableModel);
        }

        /// <summary>
        ///     把套餐组加入到订单
        /// </summary>
        internal void InsertSetMealGroup(SetMealGroup setMealGroup)
        {
            if (SelectedBookTableModel.BookTableState != "USE")
            {
                Application.Current.ShowWarning("请先选择使用中的桌台");
                return;
            }

            // The group is appended to its own OwnerLocalOrder; CalcLocalOrder is not called here.
            setMealGroup.OwnerLocalOrder.SetMealGroups.Add(setMealGroup);
        }

        /// <summary>
        ///     用编辑后的套餐(选中的菜品及替换菜品)填充套餐组
        /// </summary>
        internal void ResetGoodsModelsInSetMealGroupFromSetMealList(SetMealGroup setMealGroup, SetMealList setMeal)
        {
            // The group's goods are rebuilt from the edited set meal, so all earlier lines of this
            // group are discarded.
            setMealGroup.AllGoodsModels.Clear();
            // Every meal item of every group in Gourps is visited; an unchecked item can still add
            // its checked replacements below.
            foreach (var mealsItem in setMeal.Gourps.SelectMany(m => m.Meals))
            {
                if (mealsItem.IsChecked)
                {
                    // Portions beyond the included Num. MirrorMealsItemGoodsCount keeps Num, so
                    // CalcLocalOrder charges AddedPrice only for the extra. E.g. Num 1 and
                    // CurrentNum 3 give prefix [加] and a charged count of 2.
                    var addNum = mealsItem.CurrentNum - mealsItem.Num;
                    setMealGroup.AllGoodsModels.Add(new GoodsModel(setMealGroup)
                    {
                        SetMealCommodityId = mealsItem.Id,
                        MallCommondity = mealsItem.MallCommodityId,
                        Name = mealsItem.CommodityName,
                        NamePrefix = addNum > 0 ? "[加]" : null,
                        GoodsCount = mealsItem.CurrentNum,
                        MirrorMealsItemGoodsCount = mealsItem.Num,
                        GoodsStatus = Temp,
                        UnitDiscountedPrice = mealsItem.AddedPrice
                    });
                }

                // Each checked replacement becomes its own TEMP line flagged SetMealReplace;
                // CalcLocalOrder charges its AddedPrice once, whatever its count.
                foreach (var replaceMealsItem in mealsItem.ReplaceMeals.Where(m => m.IsChecked))
                {
                    setMealGroup.AllGoodsModels.Add(new GoodsModel(setMealGroup)
                    {
                        SetMealCommodityId = replaceMealsItem.Id,
                        MallCommondity = replaceMealsItem.MallCommodityId,
                        Name = replaceMealsItem.CommodityName,
                        NamePrefix = "[替]",
                        GoodsCount = replaceMealsItem.CurrentNum,
                        MirrorMealsItemGoodsCount = replaceMealsItem.Num,
                        GoodsStatus = Temp,
                        SetMealReplace = true,
                        UnitDiscountedPrice = replaceMealsItem.AddedPrice
                    });
                }
            }

            CalcLocalOrder(SelectedBookTableModel);
        }

        /// <summary>
        ///     计算菜品和套餐的小计;订单金额为远程订单的金额加上未下单的菜品和套餐
        /// </summary>
        private static void CalcLocalOrder(BookTableModel bookTableModel)
        {
            // Recomputes every line and group subtotal, then adds only TEMP amounts to the remote
            // order's totals, so submitted goods are counted once, through the remote order.
            var localOrder = bookTableModel.LocalOrder;
            decimal tempOriginalPrice = 0, tempDiscountedPrice = 0;
            foreach (var setMealGroup in localOrder.SetMealGroups)
            {
                foreach (var goodsModel in setMealGroup.AllGoodsModels)
                {
                    //套餐内只计加点/替换的加价
                    var count = setMealGroup.IsNullSetMealGroup ? goodsModel.GoodsCount
                        : goodsModel.SetMealReplace ? 1 : Math.Max(0, goodsModel.GoodsCount - goodsModel.MirrorMealsItemGoodsCount);
                    // GIVE lines keep an original-price subtotal but get a zero discounted
                    // subtotal, so their value shows without being charged. With the count rule
                    // above, count 3 and mirror 2 inside a set meal are charged 1; a replacement
                    // is charged once.
                    goodsModel.SubtotalOriginalPrice = goodsModel.UnitOriginalPrice * count;
                    goodsModel.SubtotalDiscountedPrice = goodsModel.GoodsType == "GIVE" ? 0 : goodsModel.UnitDiscountedPrice * count;
                }

                if (setMealGroup.IsNullSetMealGroup)
                {
                    // The null group's subtotal covers both submitted and TEMP lines, but only
                    // TEMP lines are added to the temp totals.
                    setMealGroup.SubtotalPrice = setMealGroup.AllGoodsModels.Sum(m => m.SubtotalDiscountedPrice);
                    var tempGoodsModels = setMealGroup.AllGoodsModels.Where(m => m.GoodsStatus == Temp).ToArray();
                    tempOriginalPrice += tempGoodsModels.Sum(m => m.SubtotalOriginalPrice);
                    tempDiscountedPrice += tempGoodsModels.Sum(m => m.SubtotalDiscountedPrice);
                    continue;
                }

                // A set-meal group costs its Price (0 when missing) plus its lines' surcharges,
                // times the number of sets. E.g. Price 50, surcharges 6, Num 2 gives 112.
                setMealGroup.SubtotalPrice = (setMealGroup.Price.GetValueOrDefault() +
                                              setMealGroup.AllGoodsModels.Sum(m => m.SubtotalDiscountedPrice)) * setMealGroup.Num;
                // Only TEMP groups add to the temp totals; the same subtotal feeds both the
                // original and the discounted sum.
                if (setMealGroup.Status == Temp)
                {
                    tempOriginalPrice += setMealGroup.SubtotalPrice;
                    tempDiscountedPrice += setMealGroup.SubtotalPrice;
                }
            }

            var remoteOrder = bookTableModel.RemoteOrder;
            // A missing remote order counts as 0. PayMoney is copied unchanged, while
            // WaitingPayMoney grows by the TEMP discounted amount.
            localOrder.OriginalPrice = (remoteOrder?.OriginalPrice ?? 0) + tempOriginalPrice;
            localOrder.DiscountedPrice = (remoteOrder?.DiscountedPrice ?? 0) + tempDiscountedPrice;
            localOrder.PayMoney = remoteOrder?.PayMoney;
            localOrder.WaitingPayMoney = (remoteOrder?.WaitingPayMoney ?? 0) + tempDiscountedPrice;
            // True when no group holds goods, and also when there are no groups at all.
            localOrder.GoodsInfoIsEmpty = localOrder.SetMealGroups.All(m => m.AllGoodsModels.Count == 0);
        }

        #endregion

        #region 开台/刷新

        /// <summary>
        ///     开台
        /// </summary>
        internal void OpenTable(BookTableModel bookTableModel)
        {
            // The window gets true here, while EditTableCommand passes false; after a successful
            // close the tables and this table's order reload on a separate task.
            if (ShowDialog(new OpenTableWindow(bookTableModel, true)))
            {
                ReloadAsync(bookTableModel.Id);
            }
        }

        /// <summary>
        ///     收到推送:刷新桌台和选择桌台的订单
        /// </summary>
        public void HandleEvent(IotNewMessageEventData eventData)
        {
            //1 小程序点单 2 刷新,其它为酒水的推送
            if (eventData.IotNoticeModel.Type != 1 && eventData.IotNoticeModel.Type != 2) return;
            // Runs the reload on the calling thread; if the selected table is no longer in use
            // after the refresh, only the table list is updated.
            ReloadSync(SelectedBookTableModel.Id);
        }

        /// <summary>
        ///     刷新桌台,再查询指定桌台(仍在使用时)的订单
        /// </summary>
        private void ReloadSync(string bookTableId)
        {
            // The table list is refreshed first, so the lookup below finds the new objects.
            QueryBookTableSync();
            // The lookup runs through the dispatcher because BookTableModels is the bound
            // collection changed there.
            var bookTableModel = App.Dispatcher.Invoke(() =>
                BookTableModels.FirstOrDefault(m => m.Id == bookTableId && m.BookTableState == "USE"));
            if (bookTableModel != null)
            {
                // QueryMallPayOrderByTableSync also makes this table the selection, so reloading
                // another table, such as a turn target, switches the view to it.
                QueryMallPayOrderByTableSync(bookTableModel);
            }
        }

        private void ReloadAsync(string bookTableId)
        {
            // Callers return at once; errors are logged and shown inside the query methods.
            Task.Factory.StartNew(() => ReloadSync(bookTableId));
        }

        /// <summary>
        /// The modal window is centred over the window hosting BindingView; only an explicit true
        /// DialogResult counts, so closing or cancelling returns false.
        /// </summary>
        private bool ShowDialog(Window window)
        {
            window.Owner = Window.GetWindow(BindingView);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return window.ShowDialog() == true;
        }

        #endregion

        #region 命令

        /// <summary>
        /// Read through the selected table's LocalOrder on each access, so it follows changes of
        /// the selected table.
        /// </summary>
        private SetMealGroup SelectedGoodsGroup => SelectedBookTableModel.LocalOrder.SelectedGoodsGroup;

        /// <summary>
        ///     选择的菜品,没有时为null
        /// </summary>
        private GoodsModel SelectedGoodsModel => SelectedGoodsGroup?.SelectedGoodsModel;

        /// <summary>
        ///     选择的菜品(或其所属套餐)是否未下单
        /// </summary>
        private bool SelectedGoodsIsTemp => SelectedGoodsGroup.IsNullSetMealGroup
            ? SelectedGoodsModel.GoodsStatus == Temp
            : SelectedGoodsGroup.Status == Temp;

        /// <summary>
        /// True while the selected table has anything PlaceOrderCommand would send; turning tables
        /// and settlement refuse to proceed then.
        /// </summary>
        private bool HasTempGoods => HasTemp(SelectedBookTableModel.LocalOrder);

        /// <summary>
        /// Same rule as PlaceOrderCommand: TEMP lines of a null group, or whole TEMP set-meal
        /// groups.
        /// </summary>
        private static bool HasTemp(LocalOrder localOrder) => localOrder.SetMealGroups.Any(m =>
            m.IsNullSetMealGroup ? m.AllGoodsModels.Any(g => g.GoodsStatus == Temp) : m.Status == Temp);

        /// <summary>
        ///     修改数量(未下单的菜品或套餐)
        /// </summary>
        public ICommand ChangeCountCommand => new RelayCommand(() =>
        {
            // Group and line are captured before the dialog opens, so the new count applies to
            // what was selected when the command ran.
            var setMealGroup = SelectedGoodsGroup;
            var goodsModel = SelectedGoodsModel;
            if (goodsModel == null) return;
            if (!SelectedGoodsIsTemp)
            {
                Application.Current.ShowWarning("已下单的菜品不能修改数量");
                return;
            }

            var goodsNumberWindow = new GoodsNumberWindow(SelectedBookTableModel);
            // A cancelled dialog or a null value leaves the order unchanged.
            if (!ShowDialog(goodsNumberWindow) || goodsNumberWindow.ReturnValue == null) return;
            // Outside a set meal the count goes to the line; inside one it becomes the group's
            // Num, since a set meal's status and price are held per group.
            if (setMealGroup.IsNullSetMealGroup)
            {
                goodsModel.GoodsCount = goodsNumberWindow.ReturnValue.Value;
            }
            else
            {
                setMealGroup.Num = goodsNumberWindow.ReturnValue.Value;
            }

            CalcLocalOrder(SelectedBookTableModel);
        });

        /// <summary>
        ///     删除未下单的菜品或套餐
        /// </summary>
        public ICommand RemoveGoodsCommand => new RelayCommand(() =>
        {
            if (SelectedGoodsModel == null) return;
            if (!SelectedGoodsIsTemp)
            {
                Application.Current.ShowWarning("已下单的菜品请退菜");
                return;
            }

            var setMealGroup = SelectedGoodsGroup;
            // Outside a set meal only the line is removed; inside one the whole TEMP group is
            // removed.
            if (setMealGroup.IsNullSetMealGroup)
            {
                setMealGroup.AllGoodsModels.Remove(SelectedGoodsModel);
            }
            else
            {
                setMealGroup.OwnerLocalOrder.SetMealGroups.Remove(setMealGroup);
            }

            // The group selection is cleared so it does not stay on a removed line or group.
            setMealGroup.OwnerLocalOrder.SelectedGoodsGroup = null;
            CalcLocalOrder(SelectedBookTableModel);
        });

        /// <summary>
        ///     菜品备注(未下单的菜品)
        /// </summary>
        public ICommand GoodsRemarkCommand => new RelayCommand(() =>
        {
            var goodsModel = SelectedGoodsModel;
            if (goodsModel == null) return;
            // Checks the line's own status, not the group's; lines of a TEMP set meal are TEMP
            // too, and their remarks are sent in the set meal's Commodities.
            if (goodsModel.GoodsStatus != Temp)
            {
                Application.Current.ShowWarning("已下单的菜品不能修改备注");
                return;
            }

            var orderRemarkWindow = new OrderRemarkWindow(goodsModel.Remark);
            if (ShowDialog(orderRemarkWindow))
            {
                goodsModel.Remark = orderRemarkWindow.ReturnValue;
            }
        });

        /// <summary>
        ///     整单备注,下单时提交
        /// </summary>
        public ICommand OrderRemarkCommand => new RelayCommand(() =>
        {
            // The whole-order remark can only be edited for a table in use.
            if (SelectedBookTableModel.BookTableState != "USE") return;
            var orderRemarkWindow = new OrderRemarkWindow(SelectedBookTableModel.LocalOrder.OrderRemark);
            if (ShowDialog(orderRemarkWindow))
            {
                SelectedBookTableModel.LocalOrder.OrderRemark = orderRemarkWindow.ReturnValue;
            }
        });

        /// <summary>
        ///     赠送:已下单的由窗口提交,未下单的在本地分出赠送行
        /// </summary>
        public ICommand GiveAwayCommand => new RelayCommand(() =>
        {
            var goodsModel = SelectedGoodsModel;
            if (goodsModel == null) return;
            // Only goods outside set meals can be given away.
            if (!SelectedGoodsGroup.IsNullSetMealGroup)
            {
                Application.Current.ShowWarning("套餐内的菜品不能赠送");
                return;
            }

            var giveAwayGoodsWindow = new GiveAwayGoodsWindow(SelectedBookTableModel);
            if (!ShowDialog(giveAwayGoodsWindow)) return;
            // Submitted goods are not changed locally; the table and its order are reloaded
            // instead.
            if (goodsModel.GoodsStatus != Temp)
            {
                ReloadAsync(SelectedBookTableModel.Id);
                return;
            }

            var setMealGroup = goodsModel.OwnerSetMealGroup;
            // Item1 is the gifted quantity and Item2 the remark. E.g. a TEMP line of 5 with 2
            // gifted becomes 3 plus a TEMP GIVE line of 2; gifting all 5 removes the original
            // line.
            goodsModel.GoodsCount -= giveAwayGoodsWindow.ReturnValue.Item1;
            if (goodsModel.GoodsCount <= 0)
            {
                setMealGroup.AllGoodsModels.Remove(goodsModel);
            }

            // InsertGoodsModelToSetMealGroup sets OwnerSetMealGroup, merges with an existing TEMP
            // GIVE line of the same commodity, selects the line and recomputes totals.
            InsertGoodsModelToSetMealGroup(setMealGroup, new GoodsModel
            {
                MallCommondity = goodsModel.MallCommondity,
                Name = goodsModel.Name,
                NamePrefix = "[赠]",
                GoodsCount = giveAwayGoodsWindow.ReturnValue.Item1,
                GoodsStatus = Temp,
                GoodsType = "GIVE",
                Remark = giveAwayGoodsWindow.ReturnValue.Item2,
                UnitOriginalPrice = goodsModel.UnitOriginalPrice,
                UnitDiscountedPrice = goodsModel.UnitDiscountedPrice
            });
        });

        /// <summary>
        ///     退菜(已下单的菜品或套餐)
        /// </summary>
        public ICommand RefundGoodsCommand => new RelayCommand(() =>
        {
            if (SelectedGoodsModel == null) return;
            if (SelectedGoodsIsTemp)
            {
                Application.Current.ShowWarning("未下单的菜品请直接删除");
                return;
            }

            // The window carries out the refund; after a successful close the order is reloaded to
            // show the server's state.
            if (ShowDialog(new RefundGoodsWindow(SelectedBookTableModel)))
            {
                ReloadAsync(SelectedBookTableModel.Id);
            }
        });

        /// <summary>
        ///     转台:选择空闲的桌台
        /// </summary>
        public ICommand TurnTableCommand => new RelayCommand(() =>
        {
            if (SelectedBookTableModel.BookTableState != "USE") return;
            // TEMP goods live only in this table's LocalOrder, so they must be sent or deleted
            // before turning.
            if (HasTempGoods)
            {
                Application.Current.ShowWarning("请先下单或删除未下单的菜品");
                return;
            }

            // Only FREE tables are offered as targets.
            var freeBookTableModels = BookTableModels.Where(m => m.BookTableState == "FREE");
            var choiceTableWindow = new ChoiceTableWindow(new ObservableCollection<BookTableModel>(freeBookTableModels),
                SelectedBookTableModel, "转台");
            if (ShowDialog(choiceTableWindow))
            {
                // ReturnValue is the target table's Id; reloading it also makes it the selection.
                ReloadAsync(choiceTableWindow.ReturnValue);
            }
        });

        /// <summary>
        ///     合并台:选择其它使用中的桌台并到当前桌台
        /// </summary>
        public ICommand MergeTableCommand => new RelayCommand(() =>
        {
            if (SelectedBookTableModel.BookTableState != "USE") return;
            // Candidates are the other tables in use; the current one is excluded by reference.
            var useBookTableModels = BookTableModels.Where(m => m.BookTableState == "USE" && m != SelectedBookTableModel);
            var choiceTableWindow = new ChoiceTableWindow(new ObservableCollection<BookTableModel>(useBookTableModels),
                SelectedBookTableModel, "合并台");
            if (ShowDialog(choiceTableWindow))
            {
                // After merging, the current table and its order are reloaded.
                ReloadAsync(SelectedBookTableModel.Id);
            }
        });

        /// <summary>
        ///     修改开台信息
        /// </summary>
        public ICommand EditTableCommand => new RelayCommand(() =>
        {
            if (SelectedBookTableModel.BookTableState != "USE") return;
            if (ShowDialog(new OpenTableWindow(SelectedBookTableModel, false)))
            {
                ReloadAsync(SelectedBookTableModel.Id);
            }
        });

        /// <summary>
        ///     结账
        /// </summary>
        public ICommand SettlementCommand => new RelayCommand(() =>
        {
            // Needs a remote order and no TEMP goods, so the settled bill matches what the server
            // holds.
            if (SelectedBookTableModel.RemoteOrder == null) return;
            if (HasTempGoods)
            {
                Application.Current.ShowWarning("请先下单或删除未下单的菜品");
                return;
            }

            if (ShowDialog(new SettlementWindow(SelectedBookTableModel)))
            {
                ReloadAsync(SelectedBookTableModel.Id);
            }
        });

        /// <summary>
        ///     下单:提交未下单的菜品和套餐,打印落单小票
        /// </summary>
        public ICommand PlaceOrderCommand => new RelayCommand(() =>
        {
            var bookTableModel = SelectedBookTableModel;
            var localOrder = bookTableModel.LocalOrder;
            // Collects the same set as HasTemp: TEMP lines of null groups and whole TEMP set-meal
            // groups; ToArray fixes both lists so they can be removed after success.
            var tempGoodsModels = localOrder.SetMealGroups.Where(m => m.IsNullSetMealGroup)
                .SelectMany(m => m.AllGoodsModels).Where(m => m.GoodsStatus == Temp).ToArray();
            var tempSetMealGroups = localOrder.SetMealGroups.Where(m => !m.IsNullSetMealGroup && m.Status == Temp).ToArray();
            if (tempGoodsModels.Length == 0 && tempSetMealGroups.Length == 0)
            {
                Application.Current.ShowWarning("没有需要下单的菜品");
                return;
            }

            // Built on the calling thread before the task starts. Id is the remote order's Id,
            // null when the table has none yet. For set-meal lines SetMealAddNum is the count
            // beyond the included quantity and 0 for replacements, as in CalcLocalOrder: count 3
            // with mirror 2 sends 1.
            var gatewayReq = new GatewayInputDto(ServicesEnum.CarPos)
            {
                action = "v1/MallPayOrder/placeOrder",
                privateData = new
                {
                    Id = bookTableModel.RemoteOrder?.Id,
                    TableId = bookTableModel.Id,
                    Remark = localOrder.OrderRemark,
                    Commodities = tempGoodsModels.Select(m => new
                    {
                        MallCommodityId = m.MallCommondity,
                        CommondityNum = m.GoodsCount,
                        m.GoodsType,
                        m.Remark
                    }).ToArray(),
                    SetMeals = tempSetMealGroups.Select(g => new
                    {
                        g.SetMealId,
                        g.Num,
                        Commodities = g.AllGoodsModels.Select(m => new
                        {
                            m.SetMealCommodityId,
                            MallCommodityId = m.MallCommondity,
                            CommondityNum = m.GoodsCount,
                            SetMealAddNum = m.SetMealReplace ? 0 : m.GoodsCount - m.MirrorMealsItemGoodsCount,
                            Replace = m.SetMealReplace,
                            m.Remark
                        }).ToArray()
                    }).ToArray()
                }
            };
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var gatewayRes = _httpUtils.JsonInvoke<string>(gatewayReq);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // The response data goes to Print_PlaceAsync, whose task is not awaited, so
                    // printing does not hold up the reload.
                    _printUtils.Print_PlaceAsync(gatewayRes.data);
                    App.Dispatcher.Invoke(() =>
                    {
                        //已提交的菜品不再保留,由订单重新查询
                        localOrder.SelectedGoodsGroup = null;
                        // Sent lines and groups are removed locally, and ReloadSync brings them
                        // back as CONFIRM entries from the server, so nothing shows twice.
                        foreach (var goodsModel in tempGoodsModels)
                        {
                            goodsModel.OwnerSetMealGroup.AllGoodsModels.Remove(goodsModel);
                        }

                        foreach (var setMealGroup in tempSetMealGroups)
                        {
                            localOrder.SetMealGroups.Remove(setMealGroup);
                        }
                    });
                    // Reloads the table captured when the command ran, even if the selection
                    // changed meanwhile, and selects it again.
                    ReloadSync(bookTableModel.Id);
                }
                catch (Exception ex)
                {
                    _logger.Error($"IndexControlViewModel.PlaceOrderCommand Exception:{ex.Message}", ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        });

        /// <summary>
        ///     打印预结账单
        /// </summary>
        public ICommand PrintPrevStatementCommand => new RelayCommand(() =>
        {
            // Printing needs a remote order; the print task is not awaited.
            if (SelectedBookTableModel.RemoteOrder == null) return;
            _printUtils.Print_PrevStatementAsync(SelectedBookTableModel.RemoteOrder.Id);
        });

        /// <summary>
        ///     打印消费明细单
        /// </summary>
        public ICommand PrintDetailCommand => new RelayCommand(() =>
        {
            // Printing needs a remote order; the print task is not awaited.
            if (SelectedBookTableModel.RemoteOrder == null) return;
            _printUtils.Print_DetailAsync(SelectedBookTableModel.RemoteOrder.Id);
        });

        /// <summary>
        ///     补打选择的已下单菜品的制作单
        /// </summary>
        public ICommand PrintReplenishCommand => new RelayCommand(() =>
        {
            // Only a submitted line carries a server Id to print again.
            if (SelectedGoodsModel == null || SelectedGoodsModel.GoodsStatus != Confirm) return;
            _printUtils.Print_ReplenishAsync(new[] { SelectedGoodsModel.Id });
        });

        #endregion
    }
}
