/*
 * Name and phone number of an account manager from the user roles query.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 客户经理(v1/user/queryUserRoles)
    /// </summary>
    public class UserQueryUserRolesResDto
    {
        public string SureName { get; set; }

        public string Tel { get; set; }
    }
}
