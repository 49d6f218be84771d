using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto.Member
{
    /// <summary>
    /// 充值赠送规则(member/recharge/gift/getRule)
    /// </summary>
    public class GetRuleResDto
    {
        /// <summary>
        /// 0:赠送金额 2:按百分比赠送
        /// </summary>
        public int Type { get; set; }

        public List<GetRuleDetailsItem> Details { get; set; }
    }

    public class GetRuleDetailsItem
    {
        /// <summary>
        /// 充值满
        /// </summary>
        public decimal Recharge { get; set; }

        /// <summary>
        /// 赠送金额或百分比
        /// </summary>
        public decimal GiveMoney { get; set; }
    }
}
