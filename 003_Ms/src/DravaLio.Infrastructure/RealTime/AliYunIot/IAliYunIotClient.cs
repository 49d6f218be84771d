/*
 * Contract for the IoT connection: connect with a device identity, subscribe to topics with
 * per-topic QoS, and disconnect.
 */
namespace DravaLio.Infrastructure.RealTime.AliYunIot
{
    public interface IAliYunIotClient
    {
        bool IsConnected { get; }

        /// <summary>
        ///     连接阿里云IOT，返回0表示连接成功
        /// </summary>
        int Connect(IotParameter para);

        void Subscribe(string[] topics, byte[] qosLevels);

        void Disconnect();
    }
}
