/*
 * Builds the printer command bytes for a pre-checkout bill from the order receipt, store name,
 * serial number and device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 预结账单
    /// </summary>
    public interface IPrevStatementTicket
    {
        byte[] GenerateCmd(MallPayOrderReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
