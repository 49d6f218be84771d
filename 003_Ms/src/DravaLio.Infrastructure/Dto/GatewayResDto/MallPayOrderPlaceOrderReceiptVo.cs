/*
 * Receipt body holding the order number, table, creation time as a long timestamp, remark and
 * grouped commodities.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 落单/点菜单小票
    /// </summary>
    public class MallPayOrderPlaceOrderReceiptVo
    {
        public string OrderNumber { get; set; }

        public string TableNum { get; set; }

        public long CreateTime { get; set; }

        public string Remark { get; set; }

        public List<ReceiptCommodityTypesItem> ReceiptCommodityTypes { get; set; }
    }
}
