/*
 * ABP module that initializes after AutoMapper and registers this assembly's classes by
 * convention, including the singleton config and cache services.
 */
using Abp.AutoMapper;
using Abp.Modules;
using Abp.Reflection.Extensions;

namespace DravaLio.Infrastructure
{
    [DependsOn(typeof(AbpAutoMapperModule))]
    public class DravaLioInfrastructureModule : AbpModule
    {
        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(DravaLioInfrastructureModule).GetAssembly());
        }
    }
}
