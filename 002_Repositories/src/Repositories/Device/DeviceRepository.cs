/*
 * Stores the device record in the SQLite Device table through Dapper, opening a new connection on
 * DatabaseConsts.DravaLioDbPath for each call. Every write puts empty strings in the tenant
 * columns, and Insert does the same for SignKey and CdKey. FirstOrDefault returns one device row,
 * or null when the table is empty.
 */
namespace DravaLio.Domain.Repositories.Device
{
    using System.Data.SQLite;
    using System.Linq;
    using Dapper;
    using Entity;
    using Infrastructure.CoreConsts;
    using Abp.Dependency;

    internal class DeviceRepository : IDeviceRepository, ITransientDependency
    {
        /// <summary>
        /// Rewrites the store and tenant columns of the row whose Id matches, leaving DeviceId and
        /// DeviceName as they are. An unknown Id changes no row and raises no error.
        /// </summary>
        public void Update(DeviceEntity entity)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                conn.Execute(
                    @"
UPDATE Device
SET
    TenantId = @TenantId,
    TenantDisplay = @TenantDisplay,
    TenantName = @TenantName,
    StoreId = @StoreId,
    StoreName = @StoreName
WHERE
    Id =@Id;", new
                    {
                        entity.Id,
                        TenantId = string.Empty,
                        TenantDisplay = string.Empty,
                        TenantName = string.Empty,
                        entity.StoreId,
                        entity.StoreName
                    });
            }
        }

        /// <summary>
        /// The INSERT has no column list, so these ten values must stay in the table's column
        /// order.
        /// </summary>
        public void Insert(DeviceEntity entity)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                conn.Execute(
                    @"
INSERT INTO Device
VALUES
    (
    @Id,@DeviceId,@DeviceName,@TenantId,@TenantDisplay,@TenantName,@StoreId,@StoreName,@SignKey,@CdKey);", new
                    {
                        entity.Id,
                        entity.DeviceId,
                        entity.DeviceName,
                        TenantId = string.Empty,
                        TenantDisplay = string.Empty,
                        TenantName = string.Empty,
                        entity.StoreId,
                        entity.StoreName,
                        SignKey = string.Empty,
                        CdKey = string.Empty,
                    });
            }
        }

        /// <summary>
        /// Uses no ORDER BY, so it takes whichever row SQLite returns first. Columns without a
        /// matching property, such as TenantId, are not mapped.
        /// </summary>
        public DeviceEntity FirstOrDefault()
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                return conn.Query<DeviceEntity>("SELECT * FROM Device").FirstOrDefault();
            }
        }
    }
}
