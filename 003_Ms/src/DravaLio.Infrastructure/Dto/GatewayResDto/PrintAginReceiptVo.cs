/*
 * Data for reprinting a production ticket: order and table, creation time as a long, which reprint
 * this is, and the dishes grouped by category.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 补打的制作单小票
    /// </summary>
    public class PrintAginReceiptVo
    {
        public string OrderNumber { get; set; }

        public string TableNum { get; set; }

        public long CreateTime { get; set; }

        /// <summary>
        /// 第几次打印
        /// </summary>
        public int AgainPrintNum { get; set; }

        public List<ReceiptCommodityTypesItem> ReceiptCommodityTypes { get; set; }
    }
}
