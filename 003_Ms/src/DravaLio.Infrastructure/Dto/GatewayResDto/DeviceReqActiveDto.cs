namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 设备的店铺和用户(v1/device/findDeviceUserInfo)
    /// </summary>
    public class DeviceReqActiveDto
    {
        /// <summary>
        /// The device's store and its user come back together in one response.
        /// </summary>
        public StoreBean StoreBean { get; set; }

        public DeviceUserBean User { get; set; }
    }

    public class StoreBean
    {
        public string Id { get; set; }

        public string StoreName { get; set; }
    }

    public class DeviceUserBean
    {
        public string UserId { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Kept apart from UserName; both come from the same response.
        /// </summary>
        public string SureName { get; set; }
    }
}
