/*
 * Print job row for the PrintJob table. PrintJobRepository inserts these properties positionally,
 * so their order there must follow the table's column order.
 */
namespace DravaLio.Domain.Entity
{
    using Abp.Domain.Entities;

    public class PrintJobEntity : Entity<string>
    {
        public string Device { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string State { get; set; }
        public string ReceiptVo { get; set; }
        public string TicketType { get; set; }
        public long CreateTime { get; set; }
        public string JobId { get; set; }
        /// <summary>
        /// SelectMaxSerialNumber reads this value back from the device's latest inserted job.
        /// </summary>
        public long SerialNumber { get; set; }
        public string ErrorMsg { get; set; }
    }
}
