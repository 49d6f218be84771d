namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 商品分类(v1/CommodityType/getAllCommodityType)
    /// </summary>
    public class CommodityTypeGetAllCommodityTypeResDto
    {
        public string Id { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// 是否酒水分类
        /// </summary>
        public bool IsDrink { get; set; }
    }
}
