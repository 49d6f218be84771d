using Jyh.Modules;
using Jyh.Reflection.Extensions;
using DravaLio.Infrastructure;

namespace DravaLio.Domain
{
    [DependsOn(typeof(DravaLioInfrastructureModule))]
    public class DravaLioDomainModule : JyhModule
    {
        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(DravaLioDomainModule).GetAssembly());
        }
    }
}
