/*
 * One group of goods in a LocalOrder. It is either a set meal with its id, name, price, count and
 * subtotal, or, when SetMealId is blank, the group for goods outside any set meal. It holds the
 * goods offered for the current set meal and the one selected. Selecting goods here also makes the
 * goods' group the order's selected group and clears the selections in the order's other groups.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal;
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.OrderSheet
{
    public class SetMealGroup : RalnetoViewModel
    {
        private decimal? _price;

        private int _num;

        private decimal _subtotalPrice;

        private ObservableCollection<GoodsModel> _allGoodsModels;

        private GoodsModel _selectedGoodsModel;

        public LocalOrder OwnerLocalOrder { get; }

        public SetMealList CurrentSetMeal { get; set; }

        public SetMealGroup(LocalOrder ownerLocalOrder, SetMealList currentSetMeal)
        {
            OwnerLocalOrder = ownerLocalOrder;
            CurrentSetMeal = currentSetMeal;
            // Starts with an empty goods list; the owner order is fixed at construction and has no
            // setter.
            AllGoodsModels = new ObservableCollection<GoodsModel>();
        }


        public string Status { get; set; }

        public string SetMealId { get; set; }

        public string SetMealName { get; set; }

        public decimal? Price
        {
            get => _price;
            set
            {
                _price = value;
                RaisePropertyChanged(nameof(Price));
            }
        }

        public int Num
        {
            get => _num;
            set
            {
                _num = value;
                RaisePropertyChanged(nameof(Num));
            }
        }

        /// <summary>
        /// 小计
        /// </summary>
        public decimal SubtotalPrice
        {
            get => _subtotalPrice;
            set
            {
                _subtotalPrice = value;
                RaisePropertyChanged(nameof(SubtotalPrice), _subtotalPrice, value, false);
            }
        }

        /// <summary>
        /// 当前选择套餐的所有可选商品
        /// </summary>
        public ObservableCollection<GoodsModel> AllGoodsModels
        {
            get => _allGoodsModels;
            set => Set(nameof(AllGoodsModels), ref _allGoodsModels, value);
        }

        /// <summary>
        /// 当前选择的商品
        /// </summary>
        public GoodsModel SelectedGoodsModel
        {
            get => _selectedGoodsModel;
            set
            {
                // Only a non-null value touches the order. Null, which the clearing loops pass in,
                // just stores null, so the calls between the two setters end there.
                if (value != null)
                {
                    //做一个关联
                    value.OwnerSetMealGroup.OwnerLocalOrder.SelectedGoodsGroup = value.OwnerSetMealGroup;

                    //其它套餐的商品都必须为空
                    foreach (var otherGroup in value.OwnerSetMealGroup.OwnerLocalOrder.SetMealGroups.ToArray())
                    {
                        // The value's OwnerSetMealGroup and its OwnerLocalOrder must both be set,
                        // or the lines above throw. The loop runs over a snapshot of
                        // SetMealGroups, so changes to the list made in the middle of the loop
                        // don't break it.
                        if (otherGroup != value.OwnerSetMealGroup)
                        {
                            otherGroup.SelectedGoodsModel = null;
                        }
                    }
                }

                // Stored last, after the other groups are cleared, so listeners on this group see
                // the new selection only once the other groups are empty.
                Set(nameof(SelectedGoodsModel), ref _selectedGoodsModel, value);
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public string SerialNum { get; set; }

        public string GoodsType { get; set; }

        public bool IsNullSetMealGroup => string.IsNullOrWhiteSpace(SetMealId);
    }
}
