/*
 * ABP module that depends on the infrastructure module, registers this assembly's types by
 * convention, then calls DatabaseInitializer.EnsureCreated while initializing.
 */
using Abp.Modules;
using Abp.Reflection.Extensions;
using DravaLio.Infrastructure;

namespace DravaLio.Domain
{
    [DependsOn(typeof(DravaLioInfrastructureModule))]
    public class DravaLioDomainModule : AbpModule
    {
        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(DravaLioDomainModule).GetAssembly());
            DatabaseInitializer.EnsureCreated();
        }
    }
}
