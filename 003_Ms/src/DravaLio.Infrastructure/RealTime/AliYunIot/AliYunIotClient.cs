/*
 * Connects a device to the Aliyun IoT MQTT broker, subscribes to topics and forwards each incoming
 * notice to the event bus. The constructor creates one MQTT client and attaches the receive
 * handler, and as a singleton the class keeps that client for its lifetime. Connect signs the
 * device identity with HMAC-SHA1, blocks until the broker answers, and returns the MQTT result
 * code, or -1 on any exception. Subscribe needs a connected client, and Disconnect does nothing
 * when none is up. Payloads that fail to parse are logged and dropped.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Events.Bus;
using Castle.Core.Logging;
using DravaLio.Infrastructure.RealTime.AliYunIot.EventDatas;
using DravaLio.Infrastructure.RealTime.AliYunIot.IotModels.MessageAlyModels;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Newtonsoft.Json;

namespace DravaLio.Infrastructure.RealTime.AliYunIot
{
    /// <summary>
    ///     阿里云IOT客户端(MQTT)，连接地址取自appSettings的IotHost/IotPort
    /// </summary>
    public class AliYunIotClient : IAliYunIotClient, ISingletonDependency
    {
        private readonly ILogger _logger;
        private readonly IMqttClient _mqttClient;

        public AliYunIotClient(ILogger logger)
        {
            _logger = logger;
            _mqttClient = new MqttClientFactory().CreateMqttClient();
            _mqttClient.ApplicationMessageReceivedAsync += OnMessageReceived;
        }

        public bool IsConnected => _mqttClient.IsConnected;

        public int Connect(IotParameter para)
        {
            try
            {
                var clientId = para.DeviceName;
                // One timestamp goes into both the signed content and the client id, so they
                // always agree.
                var timestamp = DateTime.Now.TimeStamp();
                // Field names and values are joined with no separators in this fixed order;
                // example: client and device d1, product pk, timestamp 123 give
                // clientIdd1deviceNamed1productKeypktimestamp123, and any change in order or
                // spelling changes the signature.
                var content = $"clientId{clientId}deviceName{para.DeviceName}productKey{para.ProductKey}timestamp{timestamp}";
                // The MQTT password is the HMAC-SHA1 of that content, keyed by the device secret
                // and written as lowercase hex.
                var password = Convert.ToHexStringLower(HMACSHA1.HashData(Encoding.UTF8.GetBytes(para.DeviceSecret), Encoding.UTF8.GetBytes(content)));

                // Fills the {ProductKey} placeholder in the configured host; if IotHost is
                // missing, Replace throws NullReferenceException, which the catch turns into -1.
                var host = ConfigurationManager.AppSettings["IotHost"].Replace("{ProductKey}", para.ProductKey);
                // A missing or non-numeric IotPort leaves port null, so WithTcpServer falls back
                // to its default port.
                int? port = int.TryParse(ConfigurationManager.AppSettings["IotPort"], out var p) ? p : null;
                var options = new MqttClientOptionsBuilder()
                    .WithTcpServer(host, port)
                    .WithProtocolVersion(MqttProtocolVersion.V311)
                    .WithClientId($"{clientId}|securemode=3,signmethod=hmacsha1,timestamp={timestamp}|")
                    .WithCredentials($"{para.DeviceName}&{para.ProductKey}", password)
                    //阿里云要求心跳在30~1200秒之间
                    .WithKeepAlivePeriod(TimeSpan.FromSeconds(60))
                    .WithCleanSession()
                    .Build();

                // GetResult rethrows a failed connect attempt's exception, which the catch below
                // logs.
                var result = _mqttClient.ConnectAsync(options).GetAwaiter().GetResult();
                _logger.Info($"IOT连接{host}:{port}结果:{result.ResultCode}");
                // Success has code 0, so a good connection returns 0 and a broker refusal returns
                // a nonzero code.
                return (int)result.ResultCode;
            }
            catch (Exception e)
            {
                _logger.Error("IOT连接失败", e);
                return -1;
            }
        }

        /// <summary>
        /// topics and qosLevels are paired by index; fewer QoS bytes than topics makes the loop
        /// throw IndexOutOfRangeException.
        /// </summary>
        public void Subscribe(string[] topics, byte[] qosLevels)
        {
            var builder = new MqttClientSubscribeOptionsBuilder();
            for (var i = 0; i < topics.Length; i++)
            {
                // Each byte is cast straight to the QoS enum, so 0, 1 and 2 mean at most once, at
                // least once and exactly once.
                builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            }

            // Unlike Connect, failures here are not caught and reach the caller.
            _mqttClient.SubscribeAsync(builder.Build()).GetAwaiter().GetResult();
            _logger.Info($"IOT订阅:{string.Join(",", topics)}");
        }

        public void Disconnect()
        {
            // The check makes a repeated call, or a call before connecting, do nothing.
            if (_mqttClient.IsConnected)
            {
                _mqttClient.DisconnectAsync().GetAwaiter().GetResult();
            }
        }

        private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            // The payload is read as UTF-8 text and logged in full before parsing.
            var payload = e.ApplicationMessage.ConvertPayloadToString();
            _logger.Info($"IOT收到消息 {e.ApplicationMessage.Topic}:{payload}");
            IotNoticeModel notice;
            try
            {
                // A payload of JSON null gives null rather than an exception; the check below
                // drops it.
                notice = JsonConvert.DeserializeObject<IotNoticeModel>(payload);
            }
            catch (Exception ex)
            {
                _logger.Error("IOT消息不是有效的通知，已丢弃", ex);
                return Task.CompletedTask;
            }

            if (notice != null)
            {
                // Trigger runs the handlers on this MQTT callback; an exception from a handler is
                // not caught here.
                EventBus.Default.Trigger(new IotNewMessageEventData { IotNoticeModel = notice });
            }

            return Task.CompletedTask;
        }
    }
}
