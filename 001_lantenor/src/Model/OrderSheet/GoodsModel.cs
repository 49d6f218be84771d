/*
 * One dish or goods line in an order, either standalone or inside a set meal group, with its
 * count, remark, status and four prices. It is mapped from the store's commodity DTO through the
 * AutoMapFrom attribute. The count and price setters raise PropertyChanged on every assignment,
 * even for an unchanged value. Nothing here recomputes the subtotals from the count and unit
 * prices, so callers set each price themselves.
 */
using Abp.AutoMapper;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.OrderSheet
{
    [AutoMapFrom(typeof(MallCommodityGetAllCommodityByStoreIdResDto))]
    public class GoodsModel : RalnetoViewModel
    {
        /// <summary>
        /// Ties the goods to its group. SetMealGroup.SelectedGoodsModel walks
        /// OwnerSetMealGroup.OwnerLocalOrder, so goods that can be selected there need this owner
        /// set.
        /// </summary>
        public GoodsModel(SetMealGroup ownerGoodsGroup)
        {
            OwnerSetMealGroup = ownerGoodsGroup;
        }

        /// <summary>
        /// Leaves OwnerSetMealGroup null. It must be assigned before the goods are selected in a
        /// SetMealGroup, or that setter throws a NullReferenceException.
        /// </summary>
        public GoodsModel()
        {
        }

        public string Id { get; set; }

        public string SetMealCommodityId { get; set; }

        public SetMealGroup OwnerSetMealGroup { get; set; }

        public string MallCommondity { get; set; }

        /// <summary>
        /// 名称前缀
        /// </summary>
        public string NamePrefix { get; set; }

        /// <summary>
        /// 食品名称
        /// </summary>
        public string Name { get; set; }

        private int _goodsCount;

        /// <summary>
        /// 所属套餐/单品的数量
        /// </summary>
        public int GoodsCount
        {
            get => _goodsCount;
            set
            {
                _goodsCount = value;
                // Raised unconditionally, so assigning the same count again still notifies
                // listeners.
                RaisePropertyChanged(nameof(GoodsCount));
            }
        }

        public int MirrorMealsItemGoodsCount;

        /// <summary>
        /// 食品状态
        /// </summary>
        public string GoodsStatus { get; set; }

        private string _remark;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get => _remark;
            set => Set(nameof(Remark), ref _remark, value);
        }

        private decimal _unitDiscountedPrice;

        /// <summary>
        /// 单品折后单价
        /// </summary>
        public decimal UnitDiscountedPrice
        {
            get => _unitDiscountedPrice;
            set
            {
                _unitDiscountedPrice = value;
                RaisePropertyChanged(nameof(UnitDiscountedPrice));
            }
        }

        private decimal _unitOriginalPrice;

        /// <summary>
        /// 单品原价单价
        /// </summary>
        public decimal UnitOriginalPrice
        {
            get => _unitOriginalPrice;
            set
            {
                _unitOriginalPrice = value;
                RaisePropertyChanged(nameof(UnitOriginalPrice));
            }
        }

        private decimal _subtotalOriginalPrice;

        /// <summary>
        /// 小计原价价格
        /// </summary>
        public decimal SubtotalOriginalPrice
        {
            get => _subtotalOriginalPrice;
            set
            {
                _subtotalOriginalPrice = value;
                RaisePropertyChanged(nameof(SubtotalOriginalPrice));
            }
        }

        private decimal _subtotalDiscountedPrice;

        /// <summary>
        /// 小计折后价格
        /// </summary>
        public decimal SubtotalDiscountedPrice
        {
            get => _subtotalDiscountedPrice;
            set
            {
                _subtotalDiscountedPrice = value;
                RaisePropertyChanged(nameof(SubtotalDiscountedPrice));
            }
        }

        private string _approvalStatus;

        /// <summary>
        /// 审批状态
        /// </summary>
        public string ApprovalStatus
        {
            get => _approvalStatus;

            set => Set(nameof(ApprovalStatus), ref _approvalStatus, value);
        }

        /// <summary>
        /// 是否已经支付该菜品
        /// </summary>
        public bool IsPay { get; set; }

        private string _goodsType;

        public string GoodsType
        {
            get => _goodsType;
            set => Set(nameof(GoodsType), ref _goodsType, value);
        }

        /// <summary>
        /// SetMealReplace, like IsPay and PayOderDetailId, raises no change notification, so a view
        /// bound to it won't refresh if it changes after binding.
        /// </summary>
        public bool SetMealReplace { get; set; }

        public string PayOderDetailId { get; set; }
    }
}
