/*
 * Device identity returned by device registration, with the same three fields as IotParameter,
 * which Connect signs with.
 */
namespace DravaLio.Infrastructure.RealTime.AliYunIot.Dto
{
    /// <summary>
    ///     v1/iotDevice/registerDevice 返回的设备三元组
    /// </summary>
    public class IotDeviceRegisterDeviceResDto
    {
        public string ProductKey { get; set; }

        public string DeviceName { get; set; }

        public string DeviceSecret { get; set; }
    }
}
