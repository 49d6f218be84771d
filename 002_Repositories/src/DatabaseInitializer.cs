/*
 * Creates the App_Data folder and, when they are missing, the Device and PrintJob tables in the
 * local SQLite file; repeated calls keep existing data.
 */
using System.Data.SQLite;
using System.IO;
using Dapper;
using DravaLio.Infrastructure.CoreConsts;

namespace DravaLio.Domain
{
    /// <summary>
    /// 本地数据库:不存在时建库建表(列顺序与不带列名的INSERT一致)
    /// </summary>
    public static class DatabaseInitializer
    {
        public static void EnsureCreated()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(DatabaseConsts.DravaLioDbPath));
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                // IF NOT EXISTS leaves an existing table as it is, so a column added here reaches
                // only newly created databases.
                conn.Execute(
                    @"
CREATE TABLE IF NOT EXISTS Device (
    Id TEXT PRIMARY KEY,
    DeviceId TEXT,
    DeviceName TEXT,
    TenantId TEXT,
    TenantDisplay TEXT,
    TenantName TEXT,
    StoreId TEXT,
    StoreName TEXT,
    SignKey TEXT,
    CdKey TEXT);
CREATE TABLE IF NOT EXISTS PrintJob (
    Id TEXT PRIMARY KEY,
    Device TEXT,
    DeviceId TEXT,
    DeviceName TEXT,
    State TEXT,
    ReceiptVo TEXT,
    TicketType TEXT,
    CreateTime INTEGER,
    JobId TEXT,
    SerialNumber INTEGER,
    ErrorMsg TEXT);");
            }
        }
    }
}
