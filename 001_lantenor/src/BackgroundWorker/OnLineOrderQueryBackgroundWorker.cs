/*
 * Calls CommUtils.QueryNoReceiptNum every 15 seconds; the worker keeps no state beyond that
 * helper.
 */
using DravaLio.Infrastructure.Configuration;
using Abp.Dependency;
using Abp.Threading.BackgroundWorkers;
using Abp.Threading.Timers;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using Abp.Extensions;
using Newtonsoft.Json;
using DravaLio.WinPos.ViewModel;
using Abp.Threading;
using DravaLio.WinPos.Func;

namespace DravaLio.WinPos.BackgroundWorker
{
  public class OnLineOrderQueryBackgroundWorker : PeriodicBackgroundWorkerBase, ISingletonDependency
  {
    private readonly CommUtils _commUtils;

    public OnLineOrderQueryBackgroundWorker(AbpTimer timer, CommUtils commUtils)
      : base(timer)
    {
      timer.Period = 15 * 1000;
      _commUtils = commUtils;
    }

    /// <summary>
    /// Nothing is caught here, so any exception from the query is left to the periodic worker base.
    /// </summary>
    protected override void DoWork()
    {
      _commUtils.QueryNoReceiptNum();
    }
  }
}
