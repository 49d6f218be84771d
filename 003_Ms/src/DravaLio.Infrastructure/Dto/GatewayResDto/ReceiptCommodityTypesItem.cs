/*
 * Groups the dishes printed on a ticket by category; each dish carries ordered, refunded and given
 * counts, its unit and its discounted total.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 小票中的菜品类别
    /// </summary>
    public class ReceiptCommodityTypesItem
    {
        public string CommodityTypeName { get; set; }

        public IList<ReceiptCommoditiesItem> ReceiptCommodities { get; set; }
    }

    /// <summary>
    /// 小票中的菜品
    /// </summary>
    public class ReceiptCommoditiesItem
    {
        public string Name { get; set; }

        public int GoodsCount { get; set; }

        public int RefundCount { get; set; }

        public int GiveCount { get; set; }

        public string UnitMeasurement { get; set; }

        /// <summary>
        /// Decimal, so money sums avoid binary floating-point rounding.
        /// </summary>
        public decimal TotalDiscountedPrice { get; set; }
    }
}
