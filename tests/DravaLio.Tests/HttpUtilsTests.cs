using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Abp.Events.Bus;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DravaLio.Tests
{
    [Collection("Abp")]
    public class HttpUtilsTests
    {
        private readonly AbpFixture _fixture;
        private readonly HttpUtils _httpUtils;

        public HttpUtilsTests(AbpFixture fixture)
        {
            _fixture = fixture;
            _httpUtils = fixture.Resolve<HttpUtils>();
            var memoryCache = fixture.Resolve<IMemoryCache>();
            memoryCache.AccessToken = "token-1";
            memoryCache.UserId = "u1";
            memoryCache.SureName = "张三";
            memoryCache.StoreId = "s1";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void PointGatewayAt(int port)
        {
            _fixture.Resolve<IAppConfigManager>().Write(new List<string[]> { new[] { "GatewayHost", $"http://127.0.0.1:{port}/" } });
        }

        /// <summary>
        /// 在127.0.0.1上起一个网关,回复一次请求,返回收到的请求(路径,头,正文)
        /// </summary>
        private async Task<(T Result, string Path, string Auth, string ContentType, string Body)> CallGateway<T>(
            Func<T> call, int status, string reply)
        {
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            PointGatewayAt(port);

            var callTask = Task.Run(call);
            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(15));
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }

            var request = context.Request;
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
            var result = await callTask.WaitAsync(TimeSpan.FromSeconds(15));
            return (result, request.Url.AbsolutePath, request.Headers["Authorization"], request.ContentType, body);
        }

        [Fact]
        public async Task JsonInvoke_posts_the_envelope_with_the_token_and_returns_data()
        {
            var input = new GatewayInputDto(ServicesEnum.Hotel) { action = "v1/drinkStorage/queryNoReceiptNum", privateData = new { storeId = "s1", day = 3 } };

            var call = await CallGateway(() => _httpUtils.JsonInvoke<QueryNoReceiptNumResDto>(input), 200,
                "{\"responseCode\":200,\"message\":\"ok\",\"data\":{\"SaveCount\":4,\"OutCount\":2}}");

            Assert.Equal("/hotel/v1/drinkStorage/queryNoReceiptNum", call.Path);
            Assert.Equal("Bearer token-1", call.Auth);
            Assert.StartsWith("application/json", call.ContentType);
            var envelope = JObject.Parse(call.Body);
            Assert.Equal("v1", (string)envelope["tenantCode"]);
            Assert.Equal("u1", (string)envelope["userId"]);
            Assert.Equal("张三", (string)envelope["userName"]);
            Assert.Equal("s1", (string)envelope["storeId"]);
            Assert.Equal(3, (int)envelope["privateData"]["day"]);
            Assert.True(call.Result.IsOk());
            Assert.Equal(4, call.Result.data.SaveCount);
            Assert.Equal(2, call.Result.data.OutCount);
        }

        [Fact]
        public async Task UrlencodedInvoke_posts_form_fields_and_refuses_other_private_data()
        {
            var input = new GatewayInputDto(ServicesEnum.TenantGateway)
            {
                action = "v1/device/findDeviceUserInfo",
                privateData = new SortedDictionary<string, string> { ["b"] = "两 2", ["a"] = "1" }
            };

            var call = await CallGateway(() => _httpUtils.UrlencodedInvoke<DeviceReqActiveDto>(input), 200,
                "{\"responseCode\":200,\"data\":{\"StoreBean\":{\"Id\":\"s9\",\"StoreName\":\"一号店\"}}}");

            Assert.Equal("/tenantgateway/v1/device/findDeviceUserInfo", call.Path);
            Assert.Equal("Bearer token-1", call.Auth);
            Assert.StartsWith("application/x-www-form-urlencoded", call.ContentType);
            var form = HttpUtility.ParseQueryString(call.Body);
            Assert.Equal("1", form["a"]);
            Assert.Equal("两 2", form["b"]);
            Assert.Equal("一号店", call.Result.data.StoreBean.StoreName);

            var wrong = new GatewayInputDto(ServicesEnum.TenantGateway) { action = "x", privateData = new { a = "1" } };
            var error = Assert.ThrowsAny<Exception>(() => _httpUtils.UrlencodedInvoke<object>(wrong));
            Assert.Contains("SortedDictionary", error.Message);
        }

        [Fact]
        public async Task Unauthorized_reply_raises_the_event()
        {
            var raised = new TaskCompletionSource<HttpUtilsUnauthorizedEventData>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (EventBus.Default.Register<HttpUtilsUnauthorizedEventData>(e => raised.TrySetResult(e)))
            {
                var call = await CallGateway(() => _httpUtils.JsonInvoke<object>(new GatewayInputDto { action = "v1/any" }), 401, "{}");

                Assert.False(call.Result.IsOk());
                Assert.Equal(401, call.Result.responseCode);
                var eventData = await raised.Task.WaitAsync(TimeSpan.FromSeconds(15));
                Assert.Equal(HttpStatusCode.Unauthorized, eventData.RestResponse.StatusCode);
            }
        }

        [Fact]
        public async Task Empty_reply_is_not_ok_and_has_a_message()
        {
            var call = await CallGateway(() => _httpUtils.JsonInvoke<object>(new GatewayInputDto { action = "v1/any" }), 200, "");

            Assert.Null(call.Result);
            Assert.False(call.Result.IsOk());
            Assert.False(string.IsNullOrEmpty(call.Result.UserFriendlyException()));
        }

        [Fact]
        public void No_server_gives_responseCode_300_and_the_network_message()
        {
            PointGatewayAt(FreePort());

            var result = _httpUtils.JsonInvoke<object>(new GatewayInputDto(ServicesEnum.Pos) { action = "v1/any" });

            Assert.False(result.IsOk());
            Assert.Equal(300, result.responseCode);
            Assert.Equal("客户端请求服务器的过程失败,请检查网络是否正常", result.message);
            Assert.Equal(result.message, result.UserFriendlyException());
        }
    }
}
