/*
 * Reply item describing one member level: its id, name, sort order and status code.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto.Member
{
    /// <summary>
    /// 会员等级
    /// </summary>
    public class GetMemberLevelInfoResDto
    {
        public string LevelId { get; set; }

        public string LevelName { get; set; }

        public int LevelOrder { get; set; }

        /// <summary>
        /// 0:启用
        /// </summary>
        public int Status { get; set; }
    }
}
