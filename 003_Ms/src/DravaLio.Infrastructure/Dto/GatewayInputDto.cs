/*
 * Request envelope naming the target service, the action and the payload.
 */
namespace DravaLio.Infrastructure.Dto
{
    /// <summary>
    /// 网关请求:地址为 GatewayHost + service + "/" + action
    /// </summary>
    public class GatewayInputDto
    {
        public GatewayInputDto() : this(ServicesEnum.Default)
        {
        }

        public GatewayInputDto(ServicesEnum servicesEnum)
        {
            // Example: 基础服务网关 maps to "basegateway", Default becomes "default", and any other
            // member becomes its lowercase name.
            service = servicesEnum == ServicesEnum.基础服务网关
                ? "basegateway"
                : servicesEnum.ToString().ToLowerInvariant();
        }

        public string service { get; set; }

        public string action { get; set; }

        public object privateData { get; set; }
    }
}
