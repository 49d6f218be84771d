/*
 * Sends POST requests to a gateway through RestSharp and turns the replies into
 * GatewayOutputDto<T>. One JsonInvoke overload builds its URL from the configured GatewayHost plus
 * service and action, and it can default the body to an envelope of cached user and store data.
 * The other JsonInvoke overload takes a full URL, and UrlencodedInvoke sends form fields. All
 * three add the cached access token as a bearer header and log the request under a timestamp id.
 * They then hand the response to HandleResponse, which parses the body on success and redirect
 * codes, raises an event on 401, and otherwise returns an error DTO.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using Castle.Core.Logging;
using Abp.Dependency;
using Abp.Events.Bus;
using Abp.Extensions;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Func.Extensions;
using Newtonsoft.Json;
using RestSharp;

namespace DravaLio.Infrastructure.Network
{
    public class HttpUtils:ISingletonDependency
    {
        private readonly ILogger _logger;
        private readonly IMemoryCache _memoryCache;

        public HttpUtils(ILogger logger, IMemoryCache memoryCache)
        {
            _logger = logger;
            _memoryCache = memoryCache;
        }

        public GatewayOutputDto<T> JsonInvoke<T>(GatewayInputDto input, dynamic data = null)
        {
            // The timestamp id is only used to pair the send and reply log lines of one call.
            long requestId = DateTime.Now.TimeStamp();
            var baseUrl = ConfigurationManager.AppSettings["GatewayHost"]+ input.service + "/" + input.action;
            var client = new RestClient(baseUrl);
            // The timeout is 20000 ms; a request that gets no HTTP response ends with status 0,
            // which HandleResponse reports as a network failure.
            client.Timeout = 20000;

            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + _memoryCache.AccessToken);

            // The envelope is built only when the caller passes no body, and privateData falls
            // back to an empty object so it serializes as {}.
            if (data == null)
            {
                data = new
                {
                    tenantCode="v1",
                    userId= _memoryCache.UserId,
                    userName= _memoryCache.SureName,
                    storeId= _memoryCache.StoreId,
                    deptId= _memoryCache.StoreId,
                    privateData = input.privateData?? new { }
                };
            }
            Type dataType = data.GetType();
            // Primitives and strings go out unchanged, so a string must already be JSON; anything
            // else is serialized with Json.NET.
            object json = dataType.IsPrimitive|| dataType ==typeof(string)? data: JsonConvert.SerializeObject(data);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            _logger.Info($"HTTP->{requestId}接口:{baseUrl} 发送:{data}");
            var restResponse = client.Execute(request);
 
            return HandleResponse<T>(requestId, baseUrl, restResponse);
        }

        public GatewayOutputDto<T> JsonInvoke<T>(string baseUrl, dynamic data)
        {
            long requestId = DateTime.Now.TimeStamp();
            var client = new RestClient(baseUrl);
            client.Timeout = 20000;

            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + _memoryCache.AccessToken);

            // There is no default body here, so data has to be supplied by the caller.
            Type dataType = data.GetType();
            object json = dataType.IsPrimitive|| dataType ==typeof(string)? data: JsonConvert.SerializeObject(data);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            _logger.Info($"HTTP->{requestId}接口:{baseUrl} 发送:{data}");
            var restResponse = client.Execute(request);
 
            return HandleResponse<T>(requestId, baseUrl, restResponse);
        }

        public GatewayOutputDto<T> UrlencodedInvoke<T>(GatewayInputDto input)
        {
            // If privateData is null or any other type, the method throws before a request is
            // made; the sorted keys make fields go out in key order.
            var data = input.privateData as SortedDictionary<string, string>;
            if (data == null)
            {
                throw new Exception("UrlencodedInvoke.privateData必须是SortedDictionary<string, string>" );
            }
            long requestId = DateTime.Now.TimeStamp();
            var baseUrl = ConfigurationManager.AppSettings["GatewayHost"]+input.service + "/" + input.action;
            var client = new RestClient(baseUrl);
            client.Timeout = 20000;

            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Authorization", "Bearer " + _memoryCache.AccessToken);
            foreach (string key in data.Keys)
            {
                // On a POST, GetOrPost parameters are sent as form-encoded body fields.
                request.AddParameter(key, data[key], ParameterType.GetOrPost);
            }

            _logger.Info($"HTTP->{requestId}接口:{baseUrl} 发送:{data.ToUrl()}");
            var restResponse = client.Execute(request);
 
            return HandleResponse<T>(requestId, baseUrl, restResponse);
        }

        private GatewayOutputDto<T> HandleResponse<T>(long requestId, string baseUrl, IRestResponse restResponse)
        {
            var state = restResponse.StatusCode;
            // The listed success and redirect codes return the parsed body, while every other code
            // falls through to the error DTO below.
            switch (state)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.Accepted:
                case HttpStatusCode.NonAuthoritativeInformation:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.ResetContent:
                case HttpStatusCode.PartialContent:
                case HttpStatusCode.MultipleChoices:
                case HttpStatusCode.Moved:
                case HttpStatusCode.Redirect:
                case HttpStatusCode.RedirectMethod:
                case HttpStatusCode.NotModified:
                case HttpStatusCode.UseProxy:
                case HttpStatusCode.Unused:
                case HttpStatusCode.TemporaryRedirect:
                {
                    string responseJson = restResponse.Content;
                    _logger.Info($"HTTP-<{requestId}接口:{baseUrl} 回复:{responseJson}");
                    return responseJson.ToJson<GatewayOutputDto<T>>();
                }
                case HttpStatusCode.Unauthorized:
                {
                    var authEventData = new HttpUtilsUnauthorizedEventData(restResponse);
                    // The raw response is published on the default event bus for 401 handlers, and
                    // the method still returns the error DTO.
                    EventBus.Default.Trigger(authEventData);
                    break;

                }
            }

            _logger.Info($"HTTP-<{requestId}接口:{baseUrl} 回复:{restResponse.StatusCode}:{restResponse.StatusDescription}");

            // Status 0 means no HTTP response, and it is reported as 300 with a network-failure
            // message; any other code keeps its own value and status description, so a 500 becomes
            // responseCode 500.
            return new GatewayOutputDto<T>
            {
                responseCode = (int) ((int)restResponse.StatusCode == 0 ? System.Net.HttpStatusCode.MultipleChoices : restResponse.StatusCode),
                message = (int)restResponse.StatusCode == 0 ?"客户端请求服务器的过程失败,请检查网络是否正常": restResponse.StatusDescription
            };
        }

    }

    /// <summary>
    /// This is the event payload that carries the 401 response to subscribers of the default event
    /// bus.
    /// </summary>
    public class HttpUtilsUnauthorizedEventData:EventData
    {
        public IRestResponse RestResponse;

        public HttpUtilsUnauthorizedEventData(IRestResponse restResponse)
        {
            RestResponse = restResponse;
        }
    }
}
