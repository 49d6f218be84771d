/*
 * Receipt body for bill-type slips: the order header, totals, grouped commodities, set meals and
 * delivery details. Money fields are non-nullable decimals, so any amount absent from the reply
 * prints as 0.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 预结账单/消费明细单/外卖订单小票
    /// </summary>
    public class MallPayOrderReceiptVo
    {
        public string OrderNumber { get; set; }

        public string TableNum { get; set; }

        /// <summary>
        /// A long timestamp, the type that TimeStampConverter turns into text.
        /// </summary>
        public long CreateTime { get; set; }

        public string Remark { get; set; }

        public int GoodsCount { get; set; }

        public decimal OriginalPrice { get; set; }

        public decimal DiscountedPrice { get; set; }

        public decimal GivePrice { get; set; }

        public decimal PayMoney { get; set; }

        public List<ReceiptCommodityTypesItem> ReceiptCommodityTypes { get; set; }

        public List<ReceiptSetMealsItem> SetMeals { get; set; }

        public ReceiptOrderDeliveryInfo OrderDeliveryInfo { get; set; }
    }

    /// <summary>
    /// 小票中的套餐
    /// </summary>
    public class ReceiptSetMealsItem
    {
        public string SetMealName { get; set; }

        public int SetMealCount { get; set; }

        public decimal TotalPrice { get; set; }

        public List<ReceiptSetMealCommoditiesItem> SetMealCommodities { get; set; }
    }

    /// <summary>
    /// 套餐中的菜品
    /// </summary>
    public class ReceiptSetMealCommoditiesItem
    {
        public string CommodityName { get; set; }

        public int GoodsCount { get; set; }

        /// <summary>
        /// 加菜数量
        /// </summary>
        public int? SetMealAddNum { get; set; }

        /// <summary>
        /// Extra charge as a decimal that defaults to 0 when absent; SetMealAddNum beside it is
        /// nullable.
        /// </summary>
        public decimal SetMealAddPrice { get; set; }

        /// <summary>
        /// 是否替换菜
        /// </summary>
        public bool Replace { get; set; }
    }

    /// <summary>
    /// 外卖配送信息
    /// </summary>
    public class ReceiptOrderDeliveryInfo
    {
        public string OrderNumber { get; set; }

        public string EstimateArriveTime { get; set; }

        /// <summary>
        /// The delivery fields are all strings, including the price and the arrival time, so they
        /// print as received.
        /// </summary>
        public string DeliveryPrice { get; set; }

        public string Address { get; set; }

        public string ContactPhone { get; set; }
    }
}
