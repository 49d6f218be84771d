/*
 * Reply shape for one bill's detail: the order header in MallPayOrder and its goods lines in
 * GoodList.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 账单详情(v1/MallPayOrder/payOrderDetail)
    /// </summary>
    public class MallPayOrderPayOrderDetailResDto
    {
        public PayOrderDetailMallPayOrder MallPayOrder { get; set; }

        public List<PayOrderDetailGoodListItem> GoodList { get; set; }
    }

    public class PayOrderDetailMallPayOrder
    {
        public string Id { get; set; }

        public string OrderNum { get; set; }

        /// <summary>
        /// Nullable, unlike the per-line prices.
        /// </summary>
        public decimal? OrderPrice { get; set; }

        public string OrderStatus { get; set; }
    }

    public class PayOrderDetailGoodListItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// UnitPrice and GoodsCount are non-nullable, so missing values read as 0.
        /// </summary>
        public decimal UnitPrice { get; set; }

        public int GoodsCount { get; set; }

        /// <summary>
        /// REFUND 为已退
        /// </summary>
        public string GoodsType { get; set; }

        public string PayOderDetailId { get; set; }
    }
}
