/*
 * Contract for the device store, resolved through ABP's IoC as transient and implemented over
 * SQLite by DeviceRepository.
 */
using DravaLio.Domain.Entity;
using Abp.Dependency;
using Abp.Domain.Repositories;

namespace DravaLio.Domain.Repositories.Device
{
    public interface IDeviceRepository : IRepository, ITransientDependency
    {
        void Update(DeviceEntity entity);
        void Insert(DeviceEntity entity);
        DeviceEntity FirstOrDefault();
    }
}
