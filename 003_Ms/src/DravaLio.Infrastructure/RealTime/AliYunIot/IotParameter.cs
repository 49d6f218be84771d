/*
 * Device identity for Connect: the name and key form the username and client id, and the secret
 * keys the signature.
 */
namespace DravaLio.Infrastructure.RealTime.AliYunIot
{
    /// <summary>
    ///     连接阿里云IOT的设备三元组
    /// </summary>
    public class IotParameter
    {
        public string ProductKey { get; set; }

        public string DeviceName { get; set; }

        public string DeviceSecret { get; set; }
    }
}
