namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 取酒结果(v1/drinkStorage/out)
    /// </summary>
    public class DrinkStorageOutResDto
    {
        /// <summary>
        /// 取酒记录Id
        /// </summary>
        public string Id { get; set; }
    }
}
