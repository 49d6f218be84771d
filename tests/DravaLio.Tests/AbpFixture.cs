using System;
using System.IO;
using Abp;
using Castle.Core.Logging;
using Castle.Facilities.Logging;
using DravaLio.Domain;
using DravaLio.Infrastructure.CoreConsts;
using Xunit;

namespace DravaLio.Tests
{
    /// <summary>
    /// 与程序相同的启动:AbpBootstrapper(DravaLioDomainModule)加日志设施,数据库为新建的空库.
    /// IocManager.Instance/EventBus.Default是全进程唯一的,所以用到它们的测试都放在集合"Abp"中.
    /// </summary>
    public sealed class AbpFixture : IDisposable
    {
        public AbpFixture()
        {
            if (File.Exists(DatabaseConsts.DravaLioDbPath))
            {
                File.Delete(DatabaseConsts.DravaLioDbPath);
            }

            Bootstrapper = AbpBootstrapper.Create<DravaLioDomainModule>();
            Bootstrapper.IocManager.IocContainer.AddFacility<LoggingFacility>(f => f.LogUsing<NullLogFactory>());
            Bootstrapper.Initialize();
        }

        public AbpBootstrapper Bootstrapper { get; }

        public T Resolve<T>()
        {
            return Bootstrapper.IocManager.Resolve<T>();
        }

        public void Dispose()
        {
            Bootstrapper.Dispose();
        }
    }

    [CollectionDefinition("Abp")]
    public class AbpCollection : ICollectionFixture<AbpFixture>
    {
    }
}
