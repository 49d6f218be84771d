/*
 * Device record that DeviceRepository maps to and from the SQLite Device table, keyed by a string
 * Id.
 */
namespace DravaLio.Domain.Entity
{
    using Abp.Domain.Entities;

    public class DeviceEntity : Entity<string>
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string StoreId { get; set; }
        public string StoreName { get; set; }
    }
}
