/*
 * An order being built on the terminal: its set meal groups, the group currently selected, a
 * remark and the money figures for payment. Selecting a group clears the selected goods in every
 * other group. SetMealGroup.SelectedGoodsModel calls back into SelectedGoodsGroup, so a goods
 * selection made through either setter leaves the other groups' selections cleared. The price and
 * payment figures are stored as given; nothing here derives one from another.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.OrderSheet
{
    public class LocalOrder : RalnetoViewModel
    {
        public LocalOrder()
        {
            // Starts with an empty collection; NullSetMealGroup and the SelectedGoodsGroup setter
            // both enumerate it and need it to be non-null.
            SetMealGroups = new ObservableCollection<SetMealGroup>();
        }

        /// <summary>
        /// Returns the first group with a blank SetMealId, the same test as
        /// SetMealGroup.IsNullSetMealGroup. Returns null when no such group exists.
        /// </summary>
        public SetMealGroup NullSetMealGroup => SetMealGroups.FirstOrDefault(m => string.IsNullOrWhiteSpace(m.SetMealId));

        private string _orderRemark;

        /// <summary>
        /// 订单备注
        /// </summary>
        public string OrderRemark
        {
            get => _orderRemark;

            set => Set(nameof(OrderRemark), ref _orderRemark, value);
        }

        private bool _goodsInfoIsEmpty = true;

        /// <summary>
        /// 如果为空,菜单/商品信息,那么可以开台
        /// </summary>
        public bool GoodsInfoIsEmpty
        {
            get => _goodsInfoIsEmpty;
            set => Set(nameof(GoodsInfoIsEmpty), ref _goodsInfoIsEmpty, value);
        }

        private ObservableCollection<SetMealGroup> _setMealGroups;

        /// <summary>
        /// 点餐菜单列表
        /// </summary>
        public ObservableCollection<SetMealGroup> SetMealGroups
        {
            get => _setMealGroups;
            set => Set(nameof(SetMealGroups), ref _setMealGroups, value);
        }

        private SetMealGroup _selectedGoodsGroup;

        /// <summary>
        /// 当前选择的商品组
        /// </summary>
        public SetMealGroup SelectedGoodsGroup
        {
            get => _selectedGoodsGroup;
            set
            {
                //其它菜单的商品都必须为空
                foreach (var setMealGroup in SetMealGroups.ToArray())
                {
                    // Iterates a snapshot taken by ToArray, so handlers that change SetMealGroups
                    // during the loop don't break the enumeration. Clearing with null does not
                    // call back into this setter.
                    if (setMealGroup != value)
                    {
                        setMealGroup.SelectedGoodsModel = null;
                    }
                }

                Set(nameof(SelectedGoodsGroup), ref _selectedGoodsGroup, value);
            }
        }

        private decimal? _originalPrice;

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? OriginalPrice
        {
            get => _originalPrice;

            set => Set(nameof(OriginalPrice), ref _originalPrice, value);
        }

        private decimal? _discountedPrice;

        /// <summary>
        /// 折后应收
        /// </summary>
        public decimal? DiscountedPrice
        {
            get => _discountedPrice;

            set => Set(nameof(DiscountedPrice), ref _discountedPrice, value);
        }

        private decimal? _payMoney;

        /// <summary>
        /// 实收
        /// </summary>
        public decimal? PayMoney
        {
            // Reads as 0 while unset, as WaitingPayMoney does; OriginalPrice and DiscountedPrice
            // return null instead.
            get => _payMoney ?? 0;

            set => Set(nameof(PayMoney), ref _payMoney, value);
        }

        private decimal _giveMoney;

        /// <summary>
        /// 找零
        /// </summary>
        public decimal GiveMoney
        {
            get => _giveMoney;
            set
            {
                // Negative change is stored as 0: assigning -30 keeps 0, while 12.5 is kept as is.
                _giveMoney = value <= 0 ? 0 : value;
                RaisePropertyChanged(nameof(GiveMoney));
            }
        }

        private decimal? _waitingPayMoney;

        /// <summary>
        /// 待付
        /// </summary>
        public decimal? WaitingPayMoney
        {
            get => _waitingPayMoney ?? 0;

            set => Set(nameof(WaitingPayMoney), ref _waitingPayMoney, value);
        }
    }
}
