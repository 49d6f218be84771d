/*
 * Counts of drink storage and withdrawal orders not yet received.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 未接收的存酒/取酒单数
    /// </summary>
    public class QueryNoReceiptNumResDto
    {
        public int SaveCount { get; set; }

        public int OutCount { get; set; }
    }
}
