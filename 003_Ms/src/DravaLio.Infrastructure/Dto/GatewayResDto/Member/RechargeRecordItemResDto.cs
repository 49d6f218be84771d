/*
 * One row of a member's recharge history; the time stays a string and the money fields are
 * nullable, so missing values arrive as null.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto.Member
{
    /// <summary>
    /// 充值记录(member/rechargeRecord)
    /// </summary>
    public class RechargeRecordItemResDto
    {
        public string CreateTime { get; set; }

        public decimal? RechargeMoney { get; set; }

        public decimal? GiveMoney { get; set; }

        public string PayTypeName { get; set; }
    }
}
