using DravaLio.Domain;
using DravaLio.Infrastructure;
using DravaLio.WinPos.Func;
using Jyh.Modules;
using Jyh.Reflection.Extensions;

namespace DravaLio.WinPos
{
  [DependsOn(typeof(DravaLioInfrastructureModule), typeof(DravaLioDomainModule))]
  public class DravaLioWpfModule : JyhModule
  {
    public override void Initialize()
    {
      IocManager.RegisterAssemblyByConvention(typeof(DravaLioWpfModule).GetAssembly());
    }

    public override void PostInitialize()
    {
      IocManager.Resolve<CommUtils>().RefreshMemoryCache();
    }
  }

}
