/*
 * Reports this device's print point ports to the gateway as a queued background job. Execute reads
 * the ports from PrintUtils, pairs them with the device id held in the memory cache, and posts
 * both to the pushPrintPoints action.
 */
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using Abp.AutoMapper;
using Abp.BackgroundJobs;
using Abp.Dependency;
using System;
using Castle.Core.Logging;

namespace DravaLio.WinPos.BackgroundJob
{
  public class PushPrintPointsJob : BackgroundJob<int>, ITransientDependency
  {
    private readonly HttpUtils _httpUtils;
    private readonly IMemoryCache _memoryCache;
    private readonly ILogger _logger;
    private readonly PrintUtils _printUtils;


    public PushPrintPointsJob(ILogger logger, IMemoryCache memoryCache, HttpUtils httpUtils, PrintUtils printUtils)
    {
      _logger = logger;
      _memoryCache = memoryCache;
      _httpUtils = httpUtils;
      _printUtils = printUtils;
    }

    /// <summary>
    /// Any exception from reading the ports or from the gateway call is logged with its message and
    /// swallowed, so the job runner never sees a failure and the gateway reply is not inspected.
    /// </summary>
    public override void Execute(int args)
    {
      try
      {
        var pointPorts = _printUtils.GetPointPorts();

        var input = new GatewayInputDto(ServicesEnum.DravaLio)
        {
          action = "v1/device/pushPrintPoints",
          privateData = new
          {
            DeviceId = _memoryCache.DeviceId,
            PrinterPort = pointPorts
          }
        };

        var output = _httpUtils.JsonInvoke<object>(input);
      }
      catch (Exception e)
      {
        _logger.Error("PushPrintPointsJob.Execute Exception:" + e.Message, e);
      }
    }
  }
}
