namespace DravaLio.Infrastructure.Dto.GatewayResDto.Member
{
    /// <summary>
    /// 充值结果查询(member/rechargeQuery)
    /// </summary>
    public class RechargeQueryResDto
    {
        /// <summary>
        /// 2:成功 3:撤销
        /// </summary>
        public int Status { get; set; }
    }
}
