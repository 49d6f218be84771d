using System;
using System.Linq;
using DravaLio.Domain.Entity;
using DravaLio.Domain.Repositories.Device;
using DravaLio.Domain.Repositories.PrintJob;
using Xunit;

namespace DravaLio.Tests
{
    [Collection("Abp")]
    public class RepositoryTests
    {
        private readonly AbpFixture _fixture;

        public RepositoryTests(AbpFixture fixture)
        {
            _fixture = fixture;
        }

        private static PrintJobEntity Job(string id, string deviceId, long createTime, long serialNumber)
        {
            return new PrintJobEntity
            {
                Id = id, Device = "{}", DeviceId = deviceId, DeviceName = "厨房", State = "WAIT", ReceiptVo = "{\"a\":1}",
                TicketType = "预结账单", CreateTime = createTime, JobId = "order-" + id, SerialNumber = serialNumber
            };
        }

        [Fact]
        public void Print_jobs_are_stored_queried_paged_and_updated()
        {
            var repository = _fixture.Resolve<IPrintJobRepository>();
            var device = Guid.NewGuid().ToString("N");
            repository.Insert(Job(device + "1", device, 1, 5));
            repository.Insert(Job(device + "2", device, 2, 6));
            repository.Insert(Job(device + "3", device, 3, 7));
            repository.Insert(Job(device + "4", "other-" + device, 4, 50));

            Assert.Equal(7, repository.SelectMaxSerialNumber(device));
            Assert.Equal(0, repository.SelectMaxSerialNumber("none"));

            var byIds = repository.QueryByIds(new[] { device + "1", device + "3" }).OrderBy(m => m.Id).ToList();
            Assert.Equal(new[] { device + "1", device + "3" }, byIds.Select(m => m.Id));
            Assert.Equal("order-" + device + "1", byIds[0].JobId);
            Assert.Equal("{\"a\":1}", byIds[0].ReceiptVo);
            Assert.Equal(5, byIds[0].SerialNumber);

            var page1 = repository.Query(device, 0, 2);
            Assert.Equal(3, page1.Item1);
            Assert.Equal(new[] { device + "3", device + "2" }, page1.Item2.Select(m => m.Id));
            Assert.Equal(new[] { device + "1" }, repository.Query(device, 2, 2).Item2.Select(m => m.Id));

            repository.UpdatePrintJobState(device + "1", "FAIL", "缺纸");
            var updated = repository.QueryByIds(new[] { device + "1" }).Single();
            Assert.Equal("FAIL", updated.State);
            Assert.Equal("缺纸", updated.ErrorMsg);
            Assert.True(updated.CreateTime > 3);
            Assert.Equal(7, repository.SelectMaxSerialNumber(device));
        }

        [Fact]
        public void Device_row_is_inserted_read_and_updated()
        {
            var repository = _fixture.Resolve<IDeviceRepository>();
            Assert.Null(repository.FirstOrDefault());

            repository.Insert(new DeviceEntity { Id = "0", DeviceId = "dev-1", DeviceName = "收银台1", StoreId = "s1", StoreName = "一号店" });
            var device = repository.FirstOrDefault();
            Assert.Equal("0", device.Id);
            Assert.Equal("dev-1", device.DeviceId);
            Assert.Equal("收银台1", device.DeviceName);
            Assert.Equal("s1", device.StoreId);
            Assert.Equal("一号店", device.StoreName);

            repository.Update(new DeviceEntity { Id = "0", StoreId = "s2", StoreName = "二号店" });
            device = repository.FirstOrDefault();
            Assert.Equal("s2", device.StoreId);
            Assert.Equal("二号店", device.StoreName);
            Assert.Equal("dev-1", device.DeviceId);
        }
    }
}
