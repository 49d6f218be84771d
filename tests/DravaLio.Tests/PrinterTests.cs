using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Abp.Events.Bus;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Print;
using DravaLio.Infrastructure.Print.Device;
using DravaLio.Infrastructure.Print.Ticket;
using Xunit;

namespace DravaLio.Tests
{
    [Collection("Abp")]
    public class PrinterTests
    {
        public PrinterTests(AbpFixture fixture)
        {
        }

        internal static DeviceDto NetworkDevice(int port, string id = null)
        {
            return new DeviceDto
            {
                Id = id ?? Guid.NewGuid().ToString("N"),
                DeviceName = "前台打印机",
                Properties = $"{{\"PointType\":3,\"Address\":\"127.0.0.1\",\"Port\":{port},\"PaperWidth\":80,\"PaperLine\":3}}"
            };
        }

        private static async Task<PrintResultNotifyEventData> PrintAsync(IPrinter printer, byte[] cmd)
        {
            var jobId = Guid.NewGuid().ToString("N");
            var result = new TaskCompletionSource<PrintResultNotifyEventData>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (EventBus.Default.Register<PrintResultNotifyEventData>(e =>
                   {
                       if (e.JobId == jobId) result.TrySetResult(e);
                   }))
            {
                Assert.True(printer.TryAddJob(jobId, cmd));
                return await result.Task.WaitAsync(TimeSpan.FromSeconds(15));
            }
        }

        [Fact]
        public async Task Network_printer_receives_the_ticket_bytes_and_reports_success()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var device = NetworkDevice(((IPEndPoint)listener.LocalEndpoint).Port);
                var cmd = new TestTicket().GenerateCmd(device);
                var received = Task.Run(async () =>
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    using var buffer = new MemoryStream();
                    await client.GetStream().CopyToAsync(buffer);
                    return buffer.ToArray();
                });

                var result = await PrintAsync(PrinterFactory.Create(device), cmd);

                Assert.True(result.Success);
                Assert.Null(result.ErrorMessage);
                Assert.Equal("前台打印机", result.DeviceName);
                Assert.Equal(cmd, await received.WaitAsync(TimeSpan.FromSeconds(15)));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task Network_printer_without_listener_reports_failure_with_reason()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var device = NetworkDevice(port);

            var result = await PrintAsync(PrinterFactory.Create(device), new TestTicket().GenerateCmd(device));

            Assert.False(result.Success);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        }

        [Fact]
        public void Factory_reuses_the_printer_until_the_device_properties_change()
        {
            var id = Guid.NewGuid().ToString("N");
            var first = PrinterFactory.Create(NetworkDevice(9, id));

            Assert.Same(first, PrinterFactory.Create(NetworkDevice(9, id)));
            var changed = PrinterFactory.Create(NetworkDevice(10, id));
            Assert.NotSame(first, changed);
            Assert.Contains("\"Port\":10", changed.DeviceDto.Properties);
        }
    }
}
