namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 存酒结果
    /// </summary>
    public class DrinkStorageSaveResDto
    {
        /// <summary>
        /// 存酒记录Id
        /// </summary>
        public string Id { get; set; }
    }
}
