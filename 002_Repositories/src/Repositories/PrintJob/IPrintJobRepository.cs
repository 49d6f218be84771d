/*
 * Contract for the print-job store: insert, latest serial per device, state updates, lookup by Ids
 * and paged listing per device.
 */
using System;
using System.Collections.Generic;
using DravaLio.Domain.Entity;
using Abp.Dependency;
using Abp.Domain.Repositories;

namespace DravaLio.Domain.Repositories.PrintJob
{
    public interface IPrintJobRepository : IRepository, ITransientDependency
    {
        void Insert(PrintJobEntity entity);
        int SelectMaxSerialNumber(string deviceId);
        void UpdatePrintJobState(string id,string state,string errorMsg);
        IEnumerable<PrintJobEntity> QueryByIds(IEnumerable<string> ids);
        /// <summary>
        /// Item1 is the device's total job count and Item2 is the requested page.
        /// </summary>
        Tuple<long, IEnumerable<PrintJobEntity>> Query(string deviceId,long skip,int take);
    }
}
