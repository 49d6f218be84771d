/*
 * Contract for one device's printer: TryAddJob takes raw command bytes under a job id and returns
 * whether they were accepted.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print
{
    /// <summary>
    /// 打印机:接收打印任务,在后台依次发送到设备
    /// </summary>
    public interface IPrinter
    {
        DeviceDto DeviceDto { get; }

        bool TryAddJob(string jobId, byte[] cmd);
    }
}
