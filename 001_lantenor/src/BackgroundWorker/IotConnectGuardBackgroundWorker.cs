/*
 * Keeps the device connected to the IoT messaging service, checking every five seconds as a
 * singleton periodic worker. Each tick registers the device with the gateway until one
 * registration succeeds, caching the returned product key, device name and secret; then, while the
 * client reports itself disconnected, it connects with those credentials and subscribes to the
 * device's inbound topic. The connection state is copied to a global flag at the end of every
 * tick.
 */
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func;
using DravaLio.Infrastructure.Network;
using DravaLio.Infrastructure.RealTime.AliYunIot;
using DravaLio.Infrastructure.RealTime.AliYunIot.Dto;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.ViewModel;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Extensions;
using Abp.Json;
using Abp.Threading.BackgroundWorkers;
using Abp.Threading.Timers;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace DravaLio.WinPos.BackgroundWorker
{
  public class IotConnectGuardBackgroundWorker : PeriodicBackgroundWorkerBase, ISingletonDependency
  {
    private readonly HttpUtils _httpUtils;
    private readonly IAliYunIotClient _iotClient;
    private readonly IMemoryCache _memoryCache;
    /// <summary>
    /// Null until the gateway registration succeeds; once set it is never cleared, so registration
    /// runs once per worker lifetime and a failed attempt is retried on the next tick.
    /// </summary>
    private IotDeviceRegisterDeviceResDto _iotDeviceRegisterDeviceResDto;

    public IotConnectGuardBackgroundWorker(AbpTimer timer, IMemoryCache memoryCache, IAliYunIotClient iotClient,
      HttpUtils httpUtils)
      : base(timer)
    {
      timer.Period = 5 * 1000;

      _memoryCache = memoryCache;
      _iotClient = iotClient;
      _httpUtils = httpUtils;
    }

    protected override void DoWork()
    {
      try
      {
        if (_iotDeviceRegisterDeviceResDto == null)
        {
          var input = new GatewayInputDto(ServicesEnum.DravaLio)
          {
            action = "v1/iotDevice/registerDevice",
            privateData = new
            {
              iotDeviceID = _memoryCache.DeviceId,
            }
          };

          //调用网关接口
          var output = _httpUtils.JsonInvoke<IotDeviceRegisterDeviceResDto>(input);
          if (output.IsOk())
          {
            _iotDeviceRegisterDeviceResDto = output.data;
          }
        }

        //如果没有连接上IOT，则需要尝试重连
        if (_iotDeviceRegisterDeviceResDto != null && _iotClient.IsConnected == false)
        {
          var para = new IotParameter()
          {
            ProductKey = _iotDeviceRegisterDeviceResDto.ProductKey,
            DeviceName = _iotDeviceRegisterDeviceResDto.DeviceName,
            DeviceSecret = _iotDeviceRegisterDeviceResDto.DeviceSecret
          };

          var returnCode = _iotClient.Connect(para);
          if (returnCode == 0)
          {
            //连接成功 主动订阅
            var productKey = para.ProductKey;
            var deviceName = para.DeviceName;
            // With ProductKey "pk1" and DeviceName "pos01" the single topic is
            // /pk1/pos01/user/get.
            var topics = new string[]
            {
            $"/{productKey}/{deviceName}/user/get"
            };
            // The second argument holds one zero byte per topic, so its length always matches the
            // topic array.
            _iotClient.Subscribe(topics, Enumerable.Repeat((byte)0, topics.Length).ToArray());
          }
        }
      }
      catch (Exception e)
      {
        Logger.Error("连接到IOT过程中发生异常", e);
      }

      // Sits outside the try, so the global flag is refreshed even when registration or connecting
      // threw.
      GlobalStatics.Instance.IotIsConnected = _iotClient.IsConnected;
    }

    /// <summary>
    /// Disconnects the client before the base class stops the timer and waits.
    /// </summary>
    public override void WaitToStop()
    {
      _iotClient?.Disconnect();

      base.WaitToStop();
    }
  }
}
