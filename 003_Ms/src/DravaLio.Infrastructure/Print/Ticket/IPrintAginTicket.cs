/*
 * Builds reprinted production ticket bytes from PrintAginReceiptVo, which carries the reprint
 * count, for the given device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 补打制作单
    /// </summary>
    public interface IPrintAginTicket
    {
        byte[] GenerateCmd(PrintAginReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
