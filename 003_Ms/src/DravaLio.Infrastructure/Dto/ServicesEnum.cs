/*
 * Gateway services a request can target; the members have no explicit values, so they are numbered
 * 0, 1, 2 in order, and inserting a member renumbers every member after it.
 */
namespace DravaLio.Infrastructure.Dto
{
    /// <summary>
    /// 网关服务,GatewayInputDto把它映射为GatewayHost之后的URL路径段:
    /// 成员名的小写形式(如 Pos -> pos, MenuGateway -> menugateway),基础服务网关 -> basegateway
    /// </summary>
    public enum ServicesEnum
    {
        AuthGateway,
        CarPos,
        Default,
        DeviceManager,
        DravaLio,
        DravaLioFile,
        Gaia,
        Hotel,
        MallOrder,
        MenuGateway,
        Olympus,
        Pos,
        TenantGateway,
        UserManager,
        WmBase,
        WorkerFacade,
        基础服务网关
    }
}
