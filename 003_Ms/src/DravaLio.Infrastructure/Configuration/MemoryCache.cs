/*
 * Keeps the IMemoryCache values in auto-properties that start null. As an ISingletonDependency it
 * is registered by DravaLioInfrastructureModule's convention scan, so every resolver shares one
 * instance.
 */
using Abp.Dependency;
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Configuration
{
    public class MemoryCache : IMemoryCache, ISingletonDependency
    {
        public string AccessToken { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string SureName { get; set; }
        public string UserPwd { get; set; }
        public string StoreId { get; set; }
        public string StoreName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public RoutersRes[] Routers { get; set; }
        public UnitFindUnCompleteResDto UnitFindUnCompleteResDto { get; set; }
    }
}
