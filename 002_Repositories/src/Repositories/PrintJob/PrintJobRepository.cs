/*
 * Persists print jobs in the SQLite PrintJob table through Dapper, opening a new connection on
 * DatabaseConsts.DravaLioDbPath for each call. Jobs are inserted whole. Their state and error
 * message are then rewritten by Id. They are read back either by a set of Ids or one page at a
 * time for a device, together with that device's total count.
 */
namespace DravaLio.Domain.Repositories.PrintJob
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using Dapper;
    using Entity;
    using Infrastructure.CoreConsts;
    using Abp.Dependency;
    using Abp.Extensions;

    internal class PrintJobRepository : IPrintJobRepository, ITransientDependency
    {
        /// <summary>
        /// Positional INSERT: the eleven values must stay in the table's column order.
        /// </summary>
        public void Insert(PrintJobEntity entity)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                conn.Execute(
                    @"
INSERT INTO PrintJob
VALUES
	(
	@Id,@Device,@DeviceId,@DeviceName,@State,@ReceiptVo,@TicketType,@CreateTime,@JobId,@SerialNumber,@ErrorMsg);", new
                    {
                        entity.Id,
                        entity.Device,
                        entity.DeviceId,
                        entity.DeviceName,
                        entity.State,
                        entity.ReceiptVo,
                        entity.TicketType,
                        entity.CreateTime,
                        entity.JobId,
                        entity.SerialNumber,
                        entity.ErrorMsg
                    });
            }
        }

        /// <summary>
        /// Takes the SerialNumber from the device's row with the highest rowid, not the largest
        /// serial. For example, if serials 5 and then 3 were inserted, it returns 3. It returns 0
        /// when the device has no jobs or that serial is null.
        /// </summary>
        public int SelectMaxSerialNumber(string deviceId)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                return conn.Query<int?>(
                           @"SELECT
	SerialNumber 
FROM
	PrintJob 
WHERE
	DeviceId =@DeviceId
ORDER BY
	rowid DESC 
	LIMIT 1;", new
                           {
                               DeviceId = deviceId
                           }).FirstOrDefault() ??
                       0;
            }
        }

        /// <summary>
        /// Also sets CreateTime to the current UTC timestamp, so Query's newest-first order follows
        /// the last state change rather than the insert.
        /// </summary>
        public void UpdatePrintJobState(string id, string state, string errorMsg)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                conn.Execute(
                    @"
UPDATE PrintJob 
SET State =@State,
ErrorMsg =@ErrorMsg,
CreateTime =@CreateTime
WHERE
	Id =@Id;", new
                    {
                        Id = id,
                        State = state,
                        ErrorMsg = errorMsg,
                        CreateTime = DateTime.UtcNow.TimeStamp()
                    });
            }
        }

        /// <summary>
        /// Dapper expands Ids into one parameter per element for the IN list. It buffers results by
        /// default, so they stay readable after the connection closes. Ids with no row are simply
        /// absent from the result.
        /// </summary>
        public IEnumerable<PrintJobEntity> QueryByIds(IEnumerable<string> ids)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                return conn.Query<PrintJobEntity>(
                    @"
SELECT
	* 
FROM
	PrintJob 
WHERE
	Id IN @Ids;", new
                    {
                        Ids = ids
                    });
            }
        }

        /// <summary>
        /// Skip and Take feed SQLite's LIMIT offset,count. For example, skip 20 and take 10 return
        /// the 21st to 30th rows. All rows share one DeviceId, so the order is in effect newest
        /// CreateTime first.
        /// </summary>
        public Tuple<long, IEnumerable<PrintJobEntity>> Query(string deviceId, long skip, int take)
        {
            using (var conn = new SQLiteConnection($"Data Source={DatabaseConsts.DravaLioDbPath}"))
            {
                var queryResult = conn.Query<PrintJobEntity>(
                    @"
SELECT
	* 
FROM
	PrintJob 
WHERE
	DeviceId = @DeviceId
ORDER BY
	DeviceId,
	CreateTime DESC 
	LIMIT @Skip,@Take;", new
                    {
                        DeviceId = deviceId,
                        Skip = skip,
                        Take = take
                    });
                // Counts all of the device's jobs regardless of skip and take, so callers can work
                // out how many pages there are.
                var total = conn.ExecuteScalar<long>(
                    @"
SELECT
	COUNT(*)
FROM
	PrintJob 
WHERE
	DeviceId = @DeviceId;", new
                    {
                        DeviceId = deviceId
                    });
                return Tuple.Create(total, queryResult);
            }
        }
    }
}
