/*
 * One cashier menu the current user may open, with its permission string and name.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 收银端有权限的菜单
    /// </summary>
    public class RoutersRes
    {
        public string Perms { get; set; }

        public string MenuName { get; set; }
    }
}
