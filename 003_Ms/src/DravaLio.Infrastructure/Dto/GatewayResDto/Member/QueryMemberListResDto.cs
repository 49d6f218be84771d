/*
 * One page of the member list from the gateway, with the members in Rows and the overall count in
 * Total.
 */
using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto.Member
{
    /// <summary>
    /// 会员列表
    /// </summary>
    public class QueryMemberListResDto
    {
        public List<MemberItem> Rows { get; set; }

        public int Total { get; set; }
    }

    public class MemberItem
    {
        public string MemberId { get; set; }

        public string MemberName { get; set; }

        public string Mobile { get; set; }

        public string LevelName { get; set; }

        /// <summary>
        /// Nullable, so a member whose balance is missing in the response stays null rather than 0.
        /// </summary>
        public decimal? Balance { get; set; }
    }
}
