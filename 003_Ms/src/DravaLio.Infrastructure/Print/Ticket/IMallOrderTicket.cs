/*
 * Builds the printer command bytes for a takeaway order ticket from the order receipt, store name,
 * serial number and device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 外卖订单
    /// </summary>
    public interface IMallOrderTicket
    {
        byte[] GenerateCmd(MallPayOrderReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
