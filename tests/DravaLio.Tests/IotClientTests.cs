using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Abp.Events.Bus;
using Abp.Events.Bus.Handlers;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.RealTime.AliYunIot;
using DravaLio.Infrastructure.RealTime.AliYunIot.EventDatas;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Xunit;

namespace DravaLio.Tests
{
    [Collection("Abp")]
    public class IotClientTests
    {
        private const string Pk = "a1pk", Dn = "pos01", Secret = "s3cret";
        private readonly AbpFixture _fixture;
        private readonly IAliYunIotClient _client;

        public IotClientTests(AbpFixture fixture)
        {
            _fixture = fixture;
            _client = fixture.Resolve<IAliYunIotClient>();
        }

        private class NoticeHandler : IEventHandler<IotNewMessageEventData>
        {
            public readonly TaskCompletionSource<IotNewMessageEventData> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public void HandleEvent(IotNewMessageEventData eventData) => Received.TrySetResult(eventData);
        }

        // 在系统分配的回环端口上启动broker，并把IotHost/IotPort指向它
        private async Task<MqttServer> StartBroker(Action<ValidatingConnectionEventArgs> validate)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var factory = new MqttServerFactory();
            var broker = factory.CreateMqttServer(factory.CreateServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(port).Build());
            broker.ValidatingConnectionAsync += e =>
            {
                validate(e);
                return Task.CompletedTask;
            };
            await broker.StartAsync();

            _fixture.Resolve<IAppConfigManager>().Write(new List<string[]> { new[] { "IotHost", "127.0.0.1" }, new[] { "IotPort", port.ToString() } });
            return broker;
        }

        [Fact]
        public async Task Signs_in_subscribes_and_raises_notices()
        {
            ValidatingConnectionEventArgs seen = null;
            using var broker = await StartBroker(e => seen = e);
            var handler = new NoticeHandler();
            using var registration = EventBus.Default.Register(handler);

            Assert.Equal(0, _client.Connect(new IotParameter { ProductKey = Pk, DeviceName = Dn, DeviceSecret = Secret }));
            Assert.True(_client.IsConnected);

            // clientId形如 pos01|securemode=3,signmethod=hmacsha1,timestamp=...|
            Assert.Equal($"{Dn}&{Pk}", seen.UserName);
            var timestamp = seen.ClientId.Split("timestamp=")[1].TrimEnd('|');
            var sign = HMACSHA1.HashData(Encoding.UTF8.GetBytes(Secret),
                Encoding.UTF8.GetBytes($"clientId{Dn}deviceName{Dn}productKey{Pk}timestamp{timestamp}"));
            Assert.Equal(Convert.ToHexString(sign), seen.Password, ignoreCase: true);

            var topic = $"/{Pk}/{Dn}/user/get";
            _client.Subscribe(new[] { topic }, new byte[] { 0 });
            var factory = new MqttServerFactory();
            await broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                factory.CreateApplicationMessageBuilder().WithTopic(topic).WithPayload("not json").Build()) { SenderClientId = "cloud" });
            await broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                factory.CreateApplicationMessageBuilder().WithTopic(topic).WithPayload("{\"Type\":1,\"Content\":\"P1001\"}").Build()) { SenderClientId = "cloud" });

            var received = await handler.Received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(1, received.IotNoticeModel.Type);
            Assert.Equal("P1001", received.IotNoticeModel.Content);

            _client.Disconnect();
            Assert.False(_client.IsConnected);
        }

        [Fact]
        public async Task Refused_credentials_give_non_zero()
        {
            using var broker = await StartBroker(e => e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword);

            Assert.NotEqual(0, _client.Connect(new IotParameter { ProductKey = Pk, DeviceName = Dn, DeviceSecret = "wrong" }));
            Assert.False(_client.IsConnected);
        }
    }
}
