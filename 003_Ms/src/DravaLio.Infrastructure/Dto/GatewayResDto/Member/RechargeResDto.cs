/*
 * Holds the order number returned when a recharge order is placed.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto.Member
{
    /// <summary>
    /// 充值下单
    /// </summary>
    public class RechargeResDto
    {
        public string OrderNum { get; set; }
    }
}
