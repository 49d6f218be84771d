/*
 * Backs the refund dialog for a paid order. AfterViewLoadedInit copies the order detail and fills
 * the refundable goods, the reasons and the stock-return choices. Commands move goods between the
 * refundable list and the to-refund list and adjust counts against the ordered quantity.
 * ExecuteSure posts the chosen goods to the gateway's return-dishes endpoint on a background task.
 * The copied detail is the reference for every maximum count and detail-id lookup, so
 * AfterViewLoadedInit must run before any command, and only a successful post closes the dialog
 * with true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ValidationRule;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Bill
{
    /// <summary>
    /// BillRefundWindow 的摘要说明。
    /// </summary>
    public class BillRefundWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly Castle.Core.Logging.ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly IMemoryCache _memoryCache;

        public BillRefundWindowViewModel(HttpUtils httpUtils, Castle.Core.Logging.ILogger logger, IMemoryCache memoryCache)
        {
            _httpUtils = httpUtils;
            _logger = logger;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Holds the JSON-copied order detail. Lookups by goods Id use First, which throws when an
        /// Id is absent, so every moved GoodsModel must carry an Id from this list.
        /// </summary>
        private MallPayOrderPayOrderDetailResDto _deepClonedMallPayOrderPayOrderDetail;

        public MallPayOrderPayOrderDetailResDto DeepClonedMallPayOrderPayOrderDetail
        {
            get { return _deepClonedMallPayOrderPayOrderDetail; }
            set => Set(() => DeepClonedMallPayOrderPayOrderDetail, ref _deepClonedMallPayOrderPayOrderDetail, value);
        }

        private ObservableCollection<string> _reasons = new ObservableCollection<string>();

        public ObservableCollection<string> Reasons
        {
            get { return _reasons; }
            set => Set(() => Reasons, ref _reasons, value);
        }

        private string _selectedReason;

        public string SelectedReason
        {
            get { return _selectedReason; }
            set => Set(() => SelectedReason, ref _selectedReason, value);
        }


        private ObservableCollection<string> _backToTypes = new ObservableCollection<string>();

        public ObservableCollection<string> BackToTypes
        {
            get { return _backToTypes; }
            set => Set(() => BackToTypes, ref _backToTypes, value);
        }

        private string _selectedBackToType;

        public string SelectedBackToType
        {
            get { return _selectedBackToType; }
            set => Set(() => SelectedBackToType, ref _selectedBackToType, value);
        }

        /// <summary>
        /// Goods still open for refund. Moves add new GoodsModel copies, so this list and
        /// WillBackGoods never share instances.
        /// </summary>
        private ObservableCollection<GoodsModel> _canRefundBackGoods = new ObservableCollection<GoodsModel>();

        public ObservableCollection<GoodsModel> CanRefundBackGoods
        {
            get { return _canRefundBackGoods; }
            set => Set(() => CanRefundBackGoods, ref _canRefundBackGoods, value);
        }

        /// <summary>
        /// Goods chosen for refund. Their GoodsCount is the quantity that ExecuteSure sends.
        /// </summary>
        private ObservableCollection<GoodsModel> _willBackGoods = new ObservableCollection<GoodsModel>();

        public ObservableCollection<GoodsModel> WillBackGoods
        {
            get { return _willBackGoods; }
            set => Set(() => WillBackGoods, ref _willBackGoods, value);
        }

        private GoodsModel _selectedWillBackGoods;

        public GoodsModel SelectedWillBackGoods
        {
            get { return _selectedWillBackGoods; }
            set => Set(() => SelectedWillBackGoods, ref _selectedWillBackGoods, value);
        }

        /// <summary>
        /// Iterates over a snapshot array because each move removes the item from
        /// CanRefundBackGoods, and the live collection cannot be enumerated while it changes;
        /// REFUND goods stay behind.
        /// </summary>
        public ICommand SelectAllCommand =>new RelayCommand(() =>
        {
           var toMovearry= CanRefundBackGoods.ToArray();

           foreach (var m in toMovearry)
           {
                MoveToWillRefundCollection(m);
           }
        });

        public ICommand MoveToCanRefundCollectionCommand => new RelayCommand<GoodsModel>(MoveToCanRefundCollection);

        /// <summary>
        /// Works on a snapshot for the same reason. Each item returns with its full ordered count,
        /// so counts edited in the to-refund list are discarded.
        /// </summary>
        public ICommand ClearCommand => new RelayCommand(() =>
        {
            var toMovearry = WillBackGoods.ToArray();

            foreach (var m in toMovearry)
            {
                MoveToCanRefundCollection(m);
            }
        });

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() =>
        {
            SetDialogResult(false);
        });

        /// <summary>
        /// Caps the count at the ordered quantity from the copied detail. With 3 ordered and a
        /// count of 3, the increment is refused and the maximum is shown.
        /// </summary>
        public ICommand AddCommand => new RelayCommand<GoodsModel>(goodsModel =>
        {
            var goodsCount = DeepClonedMallPayOrderPayOrderDetail.GoodList
                .First(m => m.Id == goodsModel.Id).GoodsCount;

            if ((goodsModel.GoodsCount + 1) <= goodsCount)
            {
                goodsModel.GoodsCount++;
            }
            else
            {
                Application.Current.ShowInformation(string.Format("退菜的最大数量为{0}", goodsCount));
            }
        });

        /// <summary>
        /// Keeps the count at least 1, so at 1 the decrement is ignored.
        /// </summary>
        public ICommand ReduceCommand => new RelayCommand<GoodsModel>(goodsModel =>
        {
            if (goodsModel.GoodsCount - 1 >= 1)
            {
                goodsModel.GoodsCount--;
            }
        });

        /// <summary>
        /// Skips goods whose GoodsType is REFUND. The copy added below does not set GoodsType, Id,
        /// name, count and price only.
        /// </summary>
        public void MoveToWillRefundCollection(GoodsModel goodsModel)
        {
            if (goodsModel.GoodsType == "REFUND")
            {
                return;
            }

            WillBackGoods.Add(new GoodsModel()
            {
                Id = goodsModel.Id,
                GoodsCount = goodsModel.GoodsCount,
                Name = goodsModel.Name,
                UnitDiscountedPrice = goodsModel.UnitDiscountedPrice
                
            });

            CanRefundBackGoods.Remove(goodsModel);
        }

        /// <summary>
        /// Restores the ordered quantity from the copied detail rather than the edited count. It
        /// adds a fresh copy and removes the given instance.
        /// </summary>
        public void MoveToCanRefundCollection(GoodsModel goodsModel)
        {
            var goodsCount=DeepClonedMallPayOrderPayOrderDetail.GoodList
                .First(m => m.Id == goodsModel.Id).GoodsCount;

            CanRefundBackGoods.Add(new GoodsModel()
            {
                Id = goodsModel.Id,
                GoodsCount = goodsCount,
                Name = goodsModel.Name,
                UnitDiscountedPrice = goodsModel.UnitDiscountedPrice
            });

            WillBackGoods.Remove(goodsModel);
        }

        /// <summary>
        /// The work runs on a thread-pool task. Working is reset in finally, and this covers the
        /// early returns too.
        /// </summary>
        internal void ExecuteSure()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (WillBackGoods.Count == 0)
                    {
                        Application.Current.ShowInformation("请选择要退款的商品");
                        return;
                    }
                    Working = true;

                    // Each line price is count times unit discounted price, so 2 at 12.50 gives
                    // 25.00; PayOderDetailId comes from the copied detail matched by Id.
                    var itemList = new List<dynamic>();
                    foreach (var goodsModel in WillBackGoods.ToArray())
                    {
                        itemList.Add(new
                        {
                            MallCommoditySpecificationsId = goodsModel.Id,
                            PayOderDetailId = DeepClonedMallPayOrderPayOrderDetail.GoodList
                                .First(m => m.Id == goodsModel.Id).PayOderDetailId,
                            MallPayOrderRefundOrderItemCount = goodsModel.GoodsCount,
                            MallPayOrderRefundOrderItemReason = SelectedReason,
                            MallPayOrderRefundOrderItemPrice=(decimal)goodsModel.GoodsCount * goodsModel.UnitDiscountedPrice
                        });
                    }


                    // Groups the to-refund goods by MallCommondity and totals the counts within
                    // each group.
                    var billDictObject = new List<dynamic>();
                    foreach (var group in WillBackGoods.GroupBy(m => m.MallCommondity))
                    {
                        billDictObject.Add(new
                        {
                            commondity = group.Key,
                            count = group.Sum(m => m.GoodsCount)
                        });
                    }

                    // The refund total is the sum of the line prices. The stock state is "1" only
                    // when the selected choice is the first BackToTypes entry and "0" otherwise.
                    var requestBody = new
                    {
                        StoreId = _memoryCache.StoreId,
                        ClientId = _memoryCache.DeviceId,
                        MallPayOrderRefundOrder = new
                        {
                            MallPayOrderId = DeepClonedMallPayOrderPayOrderDetail.MallPayOrder.Id,
                            MallPayOrderRefundOrderPrice = WillBackGoods.Sum(m => (decimal)m.GoodsCount * m.UnitDiscountedPrice),
                            MallPayOrderRefundOrderCode = "wm2020",
                            MallCommondityStockState=SelectedBackToType=="商品回库"?"1":"0"
                        },
                        itemList,
                        billDictObject
                    };

                    // The path is appended straight to the GatewayHost setting, so that setting
                    // must end with a slash.
                    var api = ConfigurationManager.AppSettings["GatewayHost"] +
                              "dravalio-order/v1/refund/returnDishes";


                    var gatewayRes = _httpUtils.JsonInvoke<object>(api, requestBody);

                    // On a gateway failure the error is shown and the dialog stays open for
                    // another attempt.
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }
               

                    // A true result tells the opener in DetailControlViewModel to reload the order
                    // detail.
                    SetDialogResult(true);
                }
                catch (Exception ex)
                {
                    _logger.Error("RefundGoodsWindowViewModel.ExecuteSure Exception:" + ex.Message, ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Serializing and then deserializing gives an independent copy, so edits here never reach
        /// the caller's object. Reasons and BackToTypes are appended without clearing, so a second
        /// call adds every entry again. The default selections are the last reason and the first
        /// stock choice.
        /// </summary>
        internal void AfterViewLoadedInit(MallPayOrderPayOrderDetailResDto mallPayOrderPayOrderDetail)
        {
           var serialData=Newtonsoft.Json.JsonConvert.SerializeObject(mallPayOrderPayOrderDetail);
           DeepClonedMallPayOrderPayOrderDetail = Newtonsoft.Json.JsonConvert.DeserializeObject<MallPayOrderPayOrderDetailResDto>(serialData);
            CanRefundBackGoods.Clear();

            foreach (var goodListItem in DeepClonedMallPayOrderPayOrderDetail.GoodList)
            {
                // The detail's UnitPrice becomes UnitDiscountedPrice, and GoodsType is kept so
                // REFUND lines can be recognised when moving.
                var goodsModel = new GoodsModel()
                {
                   Id = goodListItem.Id,
                   Name = goodListItem.Name,
                   UnitDiscountedPrice = goodListItem.UnitPrice,
                   GoodsCount=goodListItem.GoodsCount,
                    GoodsType = goodListItem.GoodsType
                };

                CanRefundBackGoods.Add(goodsModel);
            }

            Reasons.Add("太难吃");
            Reasons.Add("未按照要求制作");
            Reasons.Add("发现异物");
            Reasons.Add("不新鲜");
            Reasons.Add("上菜慢");
            Reasons.Add("多点");
            Reasons.Add("错点");
            Reasons.Add("其他");

            SelectedReason = Reasons.LastOrDefault();

            BackToTypes.Add("商品回库");
            BackToTypes.Add("不需要回库");

            SelectedBackToType = BackToTypes.FirstOrDefault();
        }

    }
}
