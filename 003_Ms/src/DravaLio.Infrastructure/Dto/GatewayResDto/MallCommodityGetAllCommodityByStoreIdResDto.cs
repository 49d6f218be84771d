/*
 * Reply item for one store commodity: its identity, name and pinyin, unit, bulk-storage, sold-out
 * and shelf flags, and its original and discounted prices.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 店铺商品(v1/MallCommodity/getAllCommodityByStoreid)
    /// </summary>
    public class MallCommodityGetAllCommodityByStoreIdResDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string PinYin { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string UnitMeasurement { get; set; }

        /// <summary>
        /// 是否可散存
        /// </summary>
        public bool? IsBulkSave { get; set; }

        /// <summary>
        /// 是否沽清
        /// </summary>
        public bool HasEmpty { get; set; }

        /// <summary>
        /// 上架状态,0:下架
        /// </summary>
        public int SaleStatus { get; set; }

        /// <summary>
        /// Both prices are non-nullable decimals, so a missing value reads as 0.
        /// </summary>
        public decimal OriginalPrice { get; set; }

        public decimal DiscountedPrice { get; set; }
    }
}
