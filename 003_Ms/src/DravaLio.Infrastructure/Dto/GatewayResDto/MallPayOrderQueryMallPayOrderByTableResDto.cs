/*
 * Reply shape for a table's current order: the order id, booking details, remark, four nullable
 * money amounts, and the ordered items split into single commodities and set meals.
 * OrderCommodityItem is used in both lists, so dishes inside a set meal carry the same fields as
 * single dishes, including SetMealAddNum and SetMealReplace.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 桌台的当前订单(v1/MallPayOrder/queryMallPayOrderByTable)
    /// </summary>
    public class MallPayOrderQueryMallPayOrderByTableResDto
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 开台信息
        /// </summary>
        public BookTableVo BookTableVo { get; set; }

        /// <summary>
        /// 整单备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// All four amounts are nullable, so a field missing from the reply stays null rather than
        /// 0.
        /// </summary>
        public decimal? OriginalPrice { get; set; }

        public decimal? DiscountedPrice { get; set; }

        public decimal? PayMoney { get; set; }

        public decimal? WaitingPayMoney { get; set; }

        /// <summary>
        /// 单品
        /// </summary>
        public List<OrderCommodityItem> Commodities { get; set; }

        /// <summary>
        /// 套餐
        /// </summary>
        public List<OrderSetMealItem> SetMeals { get; set; }
    }

    public class BookTableVo
    {
        public string Id { get; set; }

        /// <summary>
        /// Nullable, so an unknown guest count stays null.
        /// </summary>
        public int? Count { get; set; }

        public string CustomerName { get; set; }

        public string CustomerTel { get; set; }

        public string Address { get; set; }

        public string Remark { get; set; }

        public string BookChannel { get; set; }

        public string OrderingType { get; set; }

        /// <summary>
        /// 0:男 1:女
        /// </summary>
        public int? Sex { get; set; }

        /// <summary>
        /// 客户经理电话
        /// </summary>
        public string ClientTel { get; set; }
    }

    /// <summary>
    /// 订单中的菜品(单品或套餐内的菜品)
    /// </summary>
    public class OrderCommodityItem
    {
        /// <summary>
        /// 订单明细Id
        /// </summary>
        public string Id { get; set; }

        public string MallCommondity { get; set; }

        public string SetMealCommodityId { get; set; }

        public string Name { get; set; }

        public int GoodsCount { get; set; }

        /// <summary>
        /// TEMP/CONFIRM
        /// </summary>
        public string GoodsStatus { get; set; }

        public string GoodsType { get; set; }

        public string ApprovalStatus { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// Prices are per unit and non-nullable, so a missing price reads as 0.
        /// </summary>
        public decimal UnitOriginalPrice { get; set; }

        public decimal UnitDiscountedPrice { get; set; }

        /// <summary>
        /// Plain bool, so a reply without this field reads as false.
        /// </summary>
        public bool IsPay { get; set; }

        public string PayOderDetailId { get; set; }

        /// <summary>
        /// 套餐内加价菜品的数量
        /// </summary>
        public int? SetMealAddNum { get; set; }

        /// <summary>
        /// 套餐内的替换菜品
        /// </summary>
        public bool SetMealReplace { get; set; }
    }

    /// <summary>
    /// A set meal in the order; its own dishes are listed in Commodities, using the same item type
    /// as single commodities.
    /// </summary>
    public class OrderSetMealItem
    {
        public string SetMealId { get; set; }

        public string SetMealName { get; set; }

        /// <summary>
        /// Nullable price, unlike Num, which defaults to 0.
        /// </summary>
        public decimal? Price { get; set; }

        public int Num { get; set; }

        public string Status { get; set; }

        public string SerialNum { get; set; }

        public List<OrderCommodityItem> Commodities { get; set; }
    }
}
