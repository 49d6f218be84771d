/*
 * Polls the gateway's file service once a minute to ask whether this device should hand in its
 * logs. When the call succeeds and answers true, it compresses the App_Data\Logs folder into an
 * archive file inside that folder and then deletes the archive.
 */
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Func;
using DravaLio.Infrastructure.Network;
using Abp.Dependency;
using Abp.Extensions;
using Abp.Threading.BackgroundWorkers;
using Abp.Threading.Timers;
using System;
using System.IO;

namespace DravaLio.WinPos.BackgroundWorker
{
  public class LogUploadBackgroundWorker : PeriodicBackgroundWorkerBase, ISingletonDependency
  {
    private readonly HttpUtils _httpUtils;
    private readonly IMemoryCache _memoryCache;
    /// <summary>
    /// Both paths are relative, so they resolve against the process's current working directory;
    /// Path.Combine with a single argument returns it unchanged.
    /// </summary>
    private readonly string _logDir = Path.Combine(@"App_Data\Logs");
    private readonly string _gZipFile = Path.Combine(@"App_Data\Logs\LogCompress.rar");


    public LogUploadBackgroundWorker(AbpTimer timer, HttpUtils httpUtils, IMemoryCache memoryCache) : base(timer)
    {
      timer.Period = 60 * 1000;
      _httpUtils = httpUtils;
      _memoryCache = memoryCache;
    }

    protected override void DoWork()
    {
      try
      {
        var input = new GatewayInputDto(ServicesEnum.DravaLioFile)
        {
          action = "device.confirmPushLog",
          privateData = new
          {
            DeviceId = _memoryCache.DeviceId
          }
        };

        //调用网关接口
        var output = _httpUtils.JsonInvoke<bool>(input);
        // A failed call or a false answer ends the tick with no file touched.
        if (!output.IsOk() || output.data == false)
        {
          return;
        }

        //压缩本地文件
        GZipCompress.Compress(_logDir, _gZipFile);

        //删除压缩文件
        File.Delete(_gZipFile);
      }
      catch (Exception e)
      {
        Logger.Error("LogUploadBackgroundWorker.DoWork Exception:" + e.Message, e);
      }
    }
  }
}
