/*
 * Declares the WPF application module: it initializes after the infrastructure and domain modules,
 * registers this assembly's types by convention, and once every module is initialized resolves
 * CommUtils to refresh the memory cache.
 */
using DravaLio.Domain;
using DravaLio.Infrastructure;
using DravaLio.WinPos.Func;
using Abp.Modules;
using Abp.Reflection.Extensions;

namespace DravaLio.WinPos
{
  [DependsOn(typeof(DravaLioInfrastructureModule), typeof(DravaLioDomainModule))]
  public class DravaLioWpfModule : AbpModule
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
