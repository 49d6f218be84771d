/*
 * Pairs the printers for the shift settlement ticket with the ticket data itself.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 交班轧帐单打印数据(打印设备和小票)
    /// </summary>
    public class SettleBillPrintBillDataRes
    {
        public DeviceDto[] Devices { get; set; }

        public SettleBillPrintBillItem SettleBills { get; set; }
    }
}
