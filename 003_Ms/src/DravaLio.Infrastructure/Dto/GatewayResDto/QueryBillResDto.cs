/*
 * Shift bill list and detail response: each row carries a shift's id, number, start and end times,
 * totals and a per-payment-type breakdown, while Total gives the overall count.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 交班账单(v1/SettleBill/queryBill),明细(v1/SettleBill/queryBillDetail)
    /// </summary>
    public class QueryBillResDto
    {
        public List<QueryBillRowsItem> Rows { get; set; }

        public int Total { get; set; }
    }

    public class QueryBillRowsItem
    {
        public string Id { get; set; }

        /// <summary>
        /// 班次
        /// </summary>
        public int Number { get; set; }

        public long StartTime { get; set; }

        public long EndTime { get; set; }

        public decimal TotalAmt { get; set; }

        public decimal TotalReAmt { get; set; }

        /// <summary>
        /// The same breakdown type that the settlement ticket uses, so both read the amounts in the
        /// same shape.
        /// </summary>
        public SettleBill2PayType SettleBill2PayType { get; set; }
    }
}
