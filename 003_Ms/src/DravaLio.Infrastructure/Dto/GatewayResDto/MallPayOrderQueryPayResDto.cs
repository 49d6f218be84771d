/*
 * Reply holding a single flag for whether the payment succeeded.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 支付结果查询
    /// </summary>
    public class MallPayOrderQueryPayResDto
    {
        public bool Success { get; set; }
    }
}
