/*
 * Uploads a description of this Windows device to the gateway as a background job. Execute
 * collects the physical address of every network interface and every IPv4 address of the host,
 * joins each list with commas, and sends them with the store id, device id and application file
 * version to the uploadDeviceInfo action. Fields that only apply to other device kinds go out as
 * empty strings.
 */
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.ViewModel;
using Abp.AutoMapper;
using Abp.BackgroundJobs;
using Abp.Dependency;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DravaLio.WinPos.BackgroundJob
{
  public class UploadDeviceInfoJob : BackgroundJob<int>, ITransientDependency
  {
    private readonly HttpUtils _httpUtils;
    private readonly IMemoryCache _memoryCache;

    public UploadDeviceInfoJob(HttpUtils httpUtils, IMemoryCache memoryCache)
    {
      _httpUtils = httpUtils;
      _memoryCache = memoryCache;
    }

    /// <summary>
    /// Nothing is caught here, so network or gateway errors propagate to the background job runner.
    /// </summary>
    public override void Execute(int args)
    {
      var dm = string.Join(",", GetMacByNetworkInterface());
      var ip = string.Join(",", GetHostAddresses());

      var input = new GatewayInputDto(ServicesEnum.DravaLio)
      {
        action = "v1/device/uploadDeviceInfo",
        privateData = new
        {
          AccountID = _memoryCache.StoreId,         // 门店编码
          ComputerModel = string.Empty,             //附属设备型号 A2/A3+/IOI/IOS/WINDOWS
          DeviceMac = dm,                           //设备mac地址,如果获取到多个MAC地址，系统在传输时会以英文逗号分隔传递。
          DeviceIP = ip,                            //设备IP,如果获取IP地址有多个，系统在传输时会以英文逗号分隔传递。
          DeviceMode = string.Empty,                //IOS 终端机型（eg:IPAD或者IPHONE)
          DeviceType = "WINDOWS",                   //设备类型 A2/A3+/IOI/IOS/WINDOWS
          Version = GlobalStatics.Instance.FileVersion, //应用文件版本
          systemVersion = string.Empty,             // IOS系统版本
          DeviceID = _memoryCache.DeviceId          //唯一设备标识				
        }
      };

      var output = _httpUtils.JsonInvoke<object>(input);
    }

    /// <summary>
    /// Takes every interface, loopback and tunnel ones included; a PhysicalAddress prints as bare
    /// hex digits such as 00155D0A1B2C, and an interface without one yields an empty entry in the
    /// list.
    /// </summary>
    public List<string> GetMacByNetworkInterface()
    {
      //获取网卡列表
      NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
      return interfaces.Select(ni => ni.GetPhysicalAddress().ToString()).ToList();
    }

    public List<string> GetHostAddresses()
    {
      var allhostAddress = Dns.GetHostAddresses(Dns.GetHostName());
      return allhostAddress.Where(hostAddress => hostAddress.AddressFamily == AddressFamily.InterNetwork)
        .Select(hostAddress => hostAddress.ToString()).ToList();
    }

  }
}
