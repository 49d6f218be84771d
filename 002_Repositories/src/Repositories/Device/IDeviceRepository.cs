using DravaLio.Domain.Entity;
using Jyh.Dependency;
using Jyh.Domain.Repositories;

namespace DravaLio.Domain.Repositories.Device
{
    public interface IDeviceRepository : IRepository, ITransientDependency
    {
        void Update(DeviceEntity entity);
        void Insert(DeviceEntity entity);
        DeviceEntity FirstOrDefault();
    }
}
