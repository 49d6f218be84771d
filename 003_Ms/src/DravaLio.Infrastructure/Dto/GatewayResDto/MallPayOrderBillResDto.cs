/*
 * Reply shape for a bill list, with the rows and a total count nested under Data.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 账单列表(v1/MallPayOrder/bill)
    /// </summary>
    public class MallPayOrderBillResDto
    {
        public MallPayOrderBillData Data { get; set; }
    }

    public class MallPayOrderBillData
    {
        public List<MallPayOrderBillRowItem> Rows { get; set; }

        public int Total { get; set; }
    }

    public class MallPayOrderBillRowItem
    {
        public string Id { get; set; }

        public string OrderNum { get; set; }

        public string TableName { get; set; }

        /// <summary>
        /// Nullable: an absent price stays null.
        /// </summary>
        public decimal? OrderPrice { get; set; }

        public string OrderStatus { get; set; }

        /// <summary>
        /// CreateTime arrives as text here, unlike the long timestamps on receipts.
        /// </summary>
        public string CreateTime { get; set; }
    }
}
