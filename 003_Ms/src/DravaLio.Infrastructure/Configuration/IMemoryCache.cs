/*
 * Contract for session-wide values held in memory. Every member is a plain read-write property, so
 * a value stays as last set until it is overwritten, and nothing is persisted.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Configuration
{
    /// <summary>
    /// 程序运行期间的内存缓存(登录用户,店铺,设备,菜单权限)
    /// </summary>
    public interface IMemoryCache
    {
        string AccessToken { get; set; }
        string UserId { get; set; }
        string UserName { get; set; }
        string SureName { get; set; }
        string UserPwd { get; set; }
        string StoreId { get; set; }
        string StoreName { get; set; }
        string DeviceId { get; set; }
        string DeviceName { get; set; }
        RoutersRes[] Routers { get; set; }
        UnitFindUnCompleteResDto UnitFindUnCompleteResDto { get; set; }
    }
}
