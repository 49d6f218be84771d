/*
 * Builds shift settlement ticket bytes from one SettleBillPrintBillItem for the given device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 交班轧帐单
    /// </summary>
    public interface IPrintBillTicket
    {
        byte[] GenerateCmd(SettleBillPrintBillItem model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
