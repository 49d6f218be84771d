/*
 * Builds the printer command bytes for a consumption detail ticket from an order receipt, store
 * name, serial number and device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 消费明细单
    /// </summary>
    public interface IDetailTicket
    {
        byte[] GenerateCmd(MallPayOrderReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
