using DravaLio.Infrastructure.Configuration;
using Jyh.Dependency;
using Jyh.Threading.BackgroundWorkers;
using Jyh.Threading.Timers;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.ViewModel.Order;
using Jyh.Extensions;
using Newtonsoft.Json;
using DravaLio.WinPos.ViewModel;
using Jyh.Threading;
using DravaLio.WinPos.Func;

namespace DravaLio.WinPos.BackgroundWorker
{
  public class OnLineOrderQueryBackgroundWorker : PeriodicBackgroundWorkerBase, ISingletonDependency
  {
    private readonly CommUtils _commUtils;

    public OnLineOrderQueryBackgroundWorker(JyhTimer timer, CommUtils commUtils)
      : base(timer)
    {
      timer.Period = 15 * 1000;
      _commUtils = commUtils;
    }

    protected override void DoWork()
    {
      _commUtils.QueryNoReceiptNum();
    }
  }
}
