/*
 * Builds a test page for a device from its settings alone.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 打印机属性测试页
    /// </summary>
    public interface ITestTicket
    {
        byte[] GenerateCmd(DeviceDto deviceDto);
    }
}
