/*
 * Fetches receipt data from the gateway for drink storage, shift settlement, placed orders,
 * reprints and takeaway orders. For each target printer it records a print job, renders the ticket
 * bytes and queues them on a printer built from that device's description. Every public print
 * method runs on a pool task, so it returns at once and reports failures through message boxes on
 * Application.Current. The per-device order is fixed: SavePrintJob stores a job row in state 未知
 * with the next serial number, then the matching Inner method passes that row's id to the printer
 * as the job id. HandleEvent receives print results, re-raises them and rewrites the stored state,
 * while Print_PrintJobs rebuilds tickets from stored rows, and OpenCashBox and GetPointPorts work
 * on device configuration without touching the job repository.
 */
using DravaLio.Domain.Entity;
using DravaLio.Domain.Repositories.PrintJob;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Network;
using DravaLio.Infrastructure.Print;
using DravaLio.Infrastructure.Print.Device;
using DravaLio.Infrastructure.Print.Ticket;
using DravaLio.Infrastructure.Print.UserPrinterHelper;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Print;
using Castle.Core.Logging;
using Abp.Dependency;
using Abp.Events.Bus.Handlers;
using Abp.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DravaLio.WinPos.Func
{
    /// <summary>
    /// 打印工具
    /// </summary>
    public class PrintUtils :  ISingletonDependency, IEventHandler<PrintResultNotifyEventData>
    {
        private const string PrintErrorPrefix = "打印失败";
        private readonly HttpUtils _httpUtils;
        /// <summary>
        /// Supplies the current DeviceId sent with every print request, the StoreName printed on
        /// tickets and the StoreId used to pull cash-box devices.
        /// </summary>
        private readonly IMemoryCache _memoryCache;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds one row per queued ticket: SavePrintJob inserts rows, HandleEvent updates their
        /// state and Print_PrintJobs reads them back for reprinting.
        /// </summary>
        private readonly IPrintJobRepository _printJobRepository;

        public PrintUtils(HttpUtils httpUtils, IMemoryCache memoryCache, ILogger logger, IPrintJobRepository printJobRepository)
        {
            _httpUtils = httpUtils;
            _memoryCache = memoryCache;
            _logger = logger;
            _printJobRepository = printJobRepository;
        }

        /// <summary>
        /// 打印存酒题::
        /// 下单购买酒时打印此小票，客户需要在小票处签字确认．
        /// </summary>
        public void Print_WineAsync(string recordId)
        {
            // The work runs on a pool task, so the caller gets no result or exception and outcomes
            // appear only as message boxes.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The request carries the record id and this terminal's DeviceId, and the
                    // response lists one receipt per printer that the server chose for it.
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/drinkStorage/findPrintData",
                        privateData = new { recordId, deviceId = _memoryCache.DeviceId },

                    };
                    var gatewayOuputDto = _httpUtils.JsonInvoke<List<DrinkStoragePrintDataRes>>(req);
                    // A failed gateway call ends the task here, before any job row is written.
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }

                    // An empty list means the server found no printer for this ticket, which is
                    // shown as a warning rather than an error.
                    if (gatewayOuputDto.data.Count == 0)
                    {
                        Application.Current.ShowWarning("打印存取酒小票失败,原因是未配置打印机.");
                        return;
                    }

                    foreach (var item in gatewayOuputDto.data)
                    {
                        // Only SAVE maps to 存酒单 and every other type is recorded as 取酒单;
                        // Print_PrintJobs later routes both labels back to Print_WineInner.
                        var type = item.ReceiptVo.Type == "SAVE" ? "存酒单" : "取酒单";
                        // The receipt and device are stored as JSON so Print_PrintJobs can rebuild
                        // the same ticket later. If SavePrintJob throws, control jumps to the
                        // catch below and later devices in the list get nothing.
                        var (jobId, serialNumber) = SavePrintJob(type, item.Device.Id, item.Device.DeviceName, recordId, JsonConvert.SerializeObject(item.ReceiptVo), JsonConvert.SerializeObject(item.Device));
                        Print_WineInner(item.ReceiptVo, item.Device, jobId, serialNumber);
                    }

                }
                catch (Exception ex)
                {
                    // Any exception lands here, whether from the HTTP call, the job insert or
                    // ticket generation, and only its message is shown.
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 打印存酒题::
        /// 下单购买酒时打印此小票，客户需要在小票处签字确认．
        /// </summary>
        private void Print_WineInner(DrinkStorageReceiptVo drinkStorageReceiptVo,
            DeviceDto deviceDto, string jobId,long serialNumber)
        {
            // Properties is a JSON string on the device, and its PointType decides which generator
            // renders the ticket bytes.
            var handWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            // A printer object is created for each call from the device description, so the job
            // goes to whatever connection that description names.
            var printer = PrinterFactory.Create(deviceDto);
            var businessName = _memoryCache.StoreName;
            switch (drinkStorageReceiptVo.Type)
            {
                case "SAVE":
                    {
                        byte[] saveTicketCmd;
                        // PointType 7 selects the FeiECloud generator, and any other value uses
                        // the regular drink storage generator.
                        if (handWareArgs.PointType == 7)
                        {
                            saveTicketCmd = ((IDrinkStorageSaveFeiECloudTicket)new DrinkStorageSaveFeiECloudTicket()).GenerateCmd(drinkStorageReceiptVo, businessName, serialNumber, deviceDto);
                        }
                        else
                        {
                            saveTicketCmd = ((IDrinkStorageSaveTicket)new DrinkStorageSaveTicket()).GenerateCmd(drinkStorageReceiptVo, businessName, serialNumber, deviceDto);
                        }

                        // The job id passed here is the repository row id, so the row can be
                        // matched against the JobId of a later result event.
                        printer.TryAddJob(jobId, saveTicketCmd);
                        break;
                    }
                case "OUT":
                    {
                        byte[] outTicketCmd;
                        // Same PointType split as in the SAVE branch, using the OUT generators.
                        if (handWareArgs.PointType == 7)
                        {
                            outTicketCmd = ((IDrinkStorageOutFeiECloudTicket)new DrinkStorageOutFeiECloudTicket()).GenerateCmd(drinkStorageReceiptVo, businessName, serialNumber, deviceDto);
                        }
                        else
                        {
                            outTicketCmd = ((IDrinkStorageOutTicket)new DrinkStorageOutTicket()).GenerateCmd(drinkStorageReceiptVo, businessName, serialNumber, deviceDto);
                        }
                        printer.TryAddJob(jobId, outTicketCmd);
                        break;
                    }
            }
        }

        /// <summary>
        /// 打印交班轧帐单小票
        /// </summary>
        public void Print_SettleAsync(string settleBillId)
        {
            // Follows the same pattern as the drink storage print: a pool task, one gateway call,
            // then one job row and one queued ticket per returned device.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The server picks the target printers from settleBillId and this terminal's
                    // DeviceId.
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/SettleBill/printBill",
                        privateData = new { settleBillId, deviceId = _memoryCache.DeviceId },
                    };

                    var gatewayOuputDto = _httpUtils.JsonInvoke<SettleBillPrintBillDataRes>(req);
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }
                    // This response wraps a single settlement together with a Devices array, so
                    // null is checked as well as length zero.
                    if (gatewayOuputDto.data.Devices == null || gatewayOuputDto.data.Devices.Length == 0)
                    {
                        Application.Current.ShowWarning("打印交班轧帐单失败,原因是未配置打印机.");
                        return;
                    }

                    var data = gatewayOuputDto.data;
                    foreach (var item in data.Devices)
                    {
                        // Every device receives the same SettleBills object. The stored JobId is
                        // settleBillId, so the rows for all printers of one settlement share it
                        // while each row gets its own Id and serial number.
                        var (jobId, serialNumber) = SavePrintJob("交班轧帐单", item.Id, item.DeviceName, settleBillId, JsonConvert.SerializeObject(data.SettleBills), JsonConvert.SerializeObject(item));
                        Print_SettleInner(data.SettleBills, item, jobId, serialNumber);
                    }

                }
                catch (Exception ex)
                {
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 打印交班轧帐单小票
        /// </summary>
        private void Print_SettleInner(SettleBillPrintBillItem settleBillPrintBillItem,
            DeviceDto deviceDto, string jobId, long serialNumber)
        {
            // Renders the settlement ticket with the store name and the per-device serial number,
            // then queues it under the saved job id.
            var printer = PrinterFactory.Create(deviceDto);
            IPrintBillTicket ticket = new PrintBillTicket();
            var businessName = _memoryCache.StoreName;
            var ticketCmd = ticket.GenerateCmd(settleBillPrintBillItem, businessName, serialNumber, deviceDto);
            printer.TryAddJob(jobId, ticketCmd);
        }

        /// <summary>
        /// 打印落单小票
        /// </summary>
        public void Print_PlaceAsync(string placeOrderId)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/MallPayOrder/findPrintPlaceOrderData",
                        privateData = new { placeOrderId, deviceId = _memoryCache.DeviceId },
                    };

                    // The response holds one entry per target printer, each pairing a receipt with
                    // the device it goes to.
                    var gatewayOuputDto = _httpUtils.JsonInvoke<List<MallPayOrderPlaceOrderPrintDataRes>>(req);
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }

                    if (gatewayOuputDto.data.Count == 0)
                    {
                        Application.Current.ShowWarning("打印落单小票失败,原因是未配置打印机.");
                        return;
                    }

                    foreach (var item in gatewayOuputDto.data)
                    {
                        // An item with no receipt or no commodity types is skipped entirely, so no
                        // job row is stored and nothing is printed for that device.
                        if (item.ReceiptVo?.ReceiptCommodityTypes != null)
                        {
                            // A device PrintType of 0 is stored as 落单 and any other value as 点菜单.
                            // The same PrintType is then passed on to PlaceTicket.GenerateCmd.
                            var type = item.Device.PrintType == 0 ? "落单" : "点菜单";
                            var (jobId, serialNumber) = SavePrintJob(type, item.Device.Id, item.Device.DeviceName, placeOrderId, JsonConvert.SerializeObject(item.ReceiptVo), JsonConvert.SerializeObject(item.Device));
                            Print_PlaceInner(item.ReceiptVo, item.Device, jobId, serialNumber, item.Device.PrintType);
                        }
                    }

                }
                catch (Exception ex)
                {
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 打印落单小票
        /// </summary>
        private void Print_PlaceInner(MallPayOrderPlaceOrderReceiptVo mallPayOrderPlaceOrderReceiptVo, DeviceDto deviceDto,
            string jobId, long serialNumber, int printType)
        {
            // Unlike the other Inner methods, this one takes the PrintType as a separate argument,
            // which lets Print_PrintJobs supply it from the device it is given.
            var printer = PrinterFactory.Create(deviceDto);
            IPlaceTicket ticket = new PlaceTicket();
            var businessName = _memoryCache.StoreName;
            var ticketCmd = ticket.GenerateCmd(mallPayOrderPlaceOrderReceiptVo, businessName, serialNumber, deviceDto, printType);
            printer.TryAddJob(jobId, ticketCmd);
        }

        /// <summary>
        /// 打印预结账单
        /// </summary>
        public void Print_PrevStatementAsync(string mallPayOrderId)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // findPrintData serves three ticket kinds: printType 0 requests the
                    // pre-settlement bill, Print_DetailAsync sends 1 and Print_TakeawayOrderAsync
                    // sends 2.
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/MallPayOrder/findPrintData",
                        privateData = new { mallPayOrderId, deviceId = _memoryCache.DeviceId, printType = 0 },
                    };

                    var gatewayOuputDto = _httpUtils.JsonInvoke<List<MallPayOrderPrintDataRes>>(req);
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }

                    if (gatewayOuputDto.data.Count == 0)
                    {
                        Application.Current.ShowWarning("打印预结账单小票失败,原因是未配置打印机.");
                        return;
                    }

                    foreach (var item in gatewayOuputDto.data)
                    {
                        // The order id becomes JobId on the stored row and is shared by the rows
                        // of all printers for this order.
                        var (jobId, serialNumber) = SavePrintJob("预结账单", item.Device.Id, item.Device.DeviceName, mallPayOrderId, JsonConvert.SerializeObject(item.ReceiptVo), JsonConvert.SerializeObject(item.Device));
                        Print_PrevStatementInner(item.ReceiptVo, item.Device, jobId, serialNumber);
                    }

                }
                catch (Exception ex)
                {
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 打印预结账单
        /// </summary>
        private void Print_PrevStatementInner(MallPayOrderReceiptVo mallPayOrderReceiptVo, DeviceDto deviceDto,
            string jobId, long serialNumber)
        {
            // Uses the same render-and-queue steps as the other Inner methods, with the
            // pre-settlement generator.
            var printer = PrinterFactory.Create(deviceDto);
            IPrevStatementTicket ticket = new PrevStatementTicket();
            var businessName = _memoryCache.StoreName;
            var ticketCmd = ticket.GenerateCmd(mallPayOrderReceiptVo, businessName, serialNumber, deviceDto);
            printer.TryAddJob(jobId, ticketCmd);
        }

        /// <summary>
        /// 打印消费明细单
        /// </summary>
        public void Print_DetailAsync(string mallPayOrderId)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // printType 1 asks findPrintData for consumption detail data, and the response
                    // has the same shape as the pre-settlement call.
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/MallPayOrder/findPrintData",
                        privateData = new { mallPayOrderId, deviceId = _memoryCache.DeviceId, printType = 1 },
                    };

                    var gatewayOuputDto = _httpUtils.JsonInvoke<List<MallPayOrderPrintDataRes>>(req);
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }

                    if (gatewayOuputDto.data.Count == 0)
                    {
                        Application.Current.ShowWarning("打印消费明细单小票失败,原因是未配置打印机.");
                        return;
                    }

                    foreach (var item in gatewayOuputDto.data)
                    {
                        var (jobId, serialNumber) = SavePrintJob("消费明细单", item.Device.Id, item.Device.DeviceName, mallPayOrderId, JsonConvert.SerializeObject(item.ReceiptVo), JsonConvert.SerializeObject(item.Device));
                        Print_DetailInner(item.ReceiptVo, item.Device, jobId, serialNumber);
                    }

                }
                catch (Exception ex)
                {
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 打印消费明细单
        /// </summary>
        private void Print_DetailInner(MallPayOrderReceiptVo mallPayOrderReceiptVo, DeviceDto deviceDto,
            string jobId, long serialNumber)
        {
            // Renders the consumption detail ticket from the same receipt type as the
            // pre-settlement bill, using a different generator.
            var printer = PrinterFactory.Create(deviceDto);
            IDetailTicket ticket = new DetailTicket();
            var businessName = _memoryCache.StoreName;
            var ticketCmd = ticket.GenerateCmd(mallPayOrderReceiptVo, businessName, serialNumber, deviceDto);
            printer.TryAddJob(jobId, ticketCmd);
        }

        /// <summary>
        /// 补打：根据类型、批量打印多个小票
        /// </summary>
        public void Print_ReplenishAsync(string[] ids)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // All ids go in one request, and the server answers with one receipt per
                    // target printer covering the whole batch.
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/MallPayOrder/finPrintAginPrintData",
                        privateData = new { ids, deviceId = _memoryCache.DeviceId },
                    };

                    var gatewayOuputDto = _httpUtils.JsonInvoke<List<MallPayOrderPrintAginPrintDataRes>>(req);
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }

                    if (gatewayOuputDto.data.Count == 0)
                    {
                        Application.Current.ShowWarning("打印制作单失败,原因是未配置打印机.");
                        return;
                    }

                    foreach (var item in gatewayOuputDto.data)
                    {
                        // The row's JobId is the ids joined by commas, so ["a","b"] becomes "a,b"
                        // and each printer's row records the whole batch.
                        var (jobId, serialNumber) = SavePrintJob("制作单", item.Device.Id, item.Device.DeviceName, string.Join(",", ids), JsonConvert.SerializeObject(item.ReceiptVo), JsonConvert.SerializeObject(item.Device));
                        Print_ReplenishInner(item.ReceiptVo, item.Device, jobId, serialNumber);
                    }

                }
                catch (Exception ex)
                {
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 补打：根据类型、批量打印多个小票
        /// </summary>
        private void Print_ReplenishInner(PrintAginReceiptVo printAgainReceiptVo, DeviceDto deviceDto, string jobId,
            long serialNumber)
        {
            // The reprint generator is the one Print_PrintJobs also uses for rows labelled 制作单.
            var printer = PrinterFactory.Create(deviceDto);
            IPrintAginTicket ticket = new PrintAginTicket();
            var businessName = _memoryCache.StoreName;
            var ticketCmd = ticket.GenerateCmd(printAgainReceiptVo, businessName, serialNumber, deviceDto);
            printer.TryAddJob(jobId, ticketCmd);
        }

        /// <summary>
        /// 打印外卖订单
        /// </summary>
        public void Print_TakeawayOrderAsync(string mallPayOrderId)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // printType 2 selects takeaway order data from the same findPrintData action.
                    var req = new GatewayInputDto(ServicesEnum.Olympus)
                    {
                        action = "v1/MallPayOrder/findPrintData",
                        privateData = new { mallPayOrderId, deviceId = _memoryCache.DeviceId, printType = 2 },
                    };

                    var gatewayOuputDto = _httpUtils.JsonInvoke<List<MallPayOrderPrintDataRes>>(req);
                    if (!gatewayOuputDto.IsOk())
                    {
                        var errMsg = "打印失败,解析数据失败\r\n" + gatewayOuputDto.UserFriendlyException();
                        Application.Current.ShowError(errMsg);
                        return;
                    }

                    if (gatewayOuputDto.data.Count == 0)
                    {
                        Application.Current.ShowWarning("打印外卖订单失败,原因是未配置打印机.");
                        return;
                    }

                    foreach (var item in gatewayOuputDto.data)
                    {
                        var (jobId, serialNumber) = SavePrintJob("外卖订单", item.Device.Id, item.Device.DeviceName, mallPayOrderId, JsonConvert.SerializeObject(item.ReceiptVo), JsonConvert.SerializeObject(item.Device));
                        Print_TakeawayOrderInner(item.ReceiptVo, item.Device, jobId, serialNumber);
                    }

                }
                catch (Exception ex)
                {
                    var errMsg = "打印失败," + ex.Message;
                    Application.Current.ShowError(errMsg);
                }
            });
        }

        /// <summary>
        /// 打印外卖订单
        /// </summary>
        private void Print_TakeawayOrderInner(MallPayOrderReceiptVo mallPayOrderReceiptVo, DeviceDto deviceDto,
            string jobId, long serialNumber)
        {
            // The takeaway ticket uses the same receipt type as the pre-settlement and detail
            // tickets but its own generator.
            var printer = PrinterFactory.Create(deviceDto);
            IMallOrderTicket ticket = new MallOrderTicket();
            var businessName = _memoryCache.StoreName;
            var ticketCmd = ticket.GenerateCmd(mallPayOrderReceiptVo, businessName, serialNumber, deviceDto);
            printer.TryAddJob(jobId, ticketCmd);
        }

        /// <summary>
        /// 开钱箱
        /// </summary>
        public void OpenCashBox()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // This request goes to a different gateway service and asks for all devices of
                    // types 10 and 11 in the current store.
                    var req = new GatewayInputDto(ServicesEnum.Gaia)
                    {
                        action = "device.pullDevice",
                        privateData = new { storeId = _memoryCache.StoreId, deviceTypeList = new[] { 10, 11 } },
                    };
                    var gatewayOuputDto = _httpUtils.JsonInvoke<DeviceDto[]>(req);
                    // Gateway failures are shown as an error, while missing configuration below is
                    // only logged.
                    if (!gatewayOuputDto.IsOk())
                    {
                        Application.Current.ShowError(gatewayOuputDto.UserFriendlyException());
                        return;
                    }
                    // Type 11 marks the cash box, and only the first one found is used.
                    var cashBoxDevice =
                        gatewayOuputDto.data.FirstOrDefault(m => m.DeviceType == 11);
                    if (cashBoxDevice == null)
                    {
                        _logger.Warn("开钱箱失败,原因是未配置钱箱设备");
                        return;
                    }
                    // The cash box has no connection of its own: its Mount holds the Id of the
                    // printer device it is attached to, and the drawer command is sent through
                    // that printer.
                    var printDeviceDto = gatewayOuputDto.data.FirstOrDefault(m => m.Id == cashBoxDevice.Mount);
                    if (printDeviceDto == null)
                    {
                        _logger.Warn("参数配置错误,钱箱设备未挂载在打印设备上");
                        return;
                    }

                    var printer = PrinterFactory.Create(printDeviceDto);
                    // The drawer command is configured as comma-separated decimal bytes, and a
                    // trailing comma is trimmed first, so "1,2,3," becomes "1,2,3" and then the
                    // buffer {1,2,3}. A value above 255 or any non-number makes byte.Parse throw,
                    // and the catch below reports it.
                    var arr = cashBoxDevice.Properties.ToJson<PrinterHandWareArgs>().OpenCashBoxCommand.TrimEnd(',').Trim().Split(',');
                    var buffer = new byte[arr.Length];
                    for (var i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = byte.Parse(arr[i]);
                    }

                    // The printer init sequence goes first, followed by the configured drawer
                    // bytes, all as one command.
                    var cmd = EscPosCmd.ComposeCommandSequence(new List<byte[]> { EscPosCmd.Init, buffer });

                    // A null job id means no repository row exists for this job, and HandleEvent
                    // skips the state update when an event's JobId is null or empty.
                    printer.TryAddJob(null, cmd);
                }
                catch (Exception ex)
                {
                    _logger.Error("开钱箱失败", ex);
                    Application.Current.ShowError("开钱箱失败\r\n" + ex.Message);
                }
            });
        }

        /// <summary>
        /// 生成打印服务端的打印任务标识
        /// </summary>
        private (string, long) SavePrintJob(string ticketType, string deviceId, string deviceName, string jobId, string receiptVo, string device)
        {
            try
            {
                // Serial numbers continue per device from the highest one stored for that
                // deviceId.
                var number = _printJobRepository.SelectMaxSerialNumber(deviceId);
                number += 1;
                // Serials wrap before reaching 999: a stored maximum of 998 gives 999, which is
                // reset to 1, so printed numbers run from 1 to 998.
                if (number == 999)
                {
                    number = 1;
                }
                // A new row starts in state 未知 until HandleEvent writes 成功 or 失败. Its Id is a
                // fresh GUID string, and the caller passes it to the printer as the job id.
                var entity = new PrintJobEntity()
                {
                    Id = GuidExtend.NStr(Guid.NewGuid()),
                    State = "未知",
                    ReceiptVo = receiptVo,
                    JobId = jobId,
                    Device = device,
                    DeviceId = deviceId,
                    DeviceName = deviceName,
                    SerialNumber = number,
                    TicketType = ticketType,
                    CreateTime = DateTime.UtcNow.TimeStamp()
                };

                //申请票据  这个写入影响面积太大，为了稳定，将写数据库操作迁移至工作者线程中
                _printJobRepository.Insert(entity);
                // Callers use the Id as the printer job id and print the serial number on the
                // ticket.
                return (entity.Id, entity.SerialNumber);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the calling print method's catch shows it
                // and stops queuing any remaining devices.
                _logger.Error($"SavePrintJob.SavePrintJob Exception:{ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// 打印任务
        /// </summary>
        public void Print_PrintJobs(DeviceDto device, PrintPrintJobsInputDto inputDto)
        {
            // Reprints stored jobs on the device passed in, not on the device recorded in each
            // row, and reuses each row's Id and SerialNumber instead of saving a new job.
            Task.Factory.StartNew(() =>
            {
                // An empty Ids string stops the task with an error before any row is read.
                if (string.IsNullOrEmpty(inputDto.Ids))
                {
                    Application.Current.ShowError("参数Ids为空");
                    return;
                }
                        // Ids is comma-separated, and empty segments such as the one in "a,,b" are
                        // removed.
                        var ids = inputDto.Ids.Split(',').ToList();
                        ids.RemoveAll(string.IsNullOrEmpty);
                        if (ids.Count == 0)
                        {
                            Application.Current.ShowError("参数Ids包含0个元素");
                        }

                //获取
                foreach (var task in _printJobRepository.QueryByIds(ids))
                {
                    // The stored TicketType chooses which receipt type to deserialize and which
                    // Inner method to call. The labels must match those written by the print
                    // methods above, and rows with any other label are passed over.
                    switch (task.TicketType)
                    {
                        case "存酒单":
                        case "取酒单":
                            {
                                // 存酒单 and 取酒单 share one receipt shape, and Print_WineInner reads
                                // its Type again to choose the save or out ticket.
                                var receiptVo = task.ReceiptVo.ToJson<DrinkStorageReceiptVo>();
                                Print_WineInner(receiptVo, device, task.Id, task.SerialNumber);
                            }
                            break;
                        case "预结账单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<MallPayOrderReceiptVo>();
                                Print_PrevStatementInner(receiptVo, device, task.Id, task.SerialNumber);
                            }
                            break;
                        case "点菜单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<MallPayOrderPlaceOrderReceiptVo>();
                                // Both place-order labels pass the given device's PrintType rather
                                // than a stored value.
                                Print_PlaceInner(receiptVo, device, task.Id, task.SerialNumber, device.PrintType);
                            }
                            break;
                        case "落单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<MallPayOrderPlaceOrderReceiptVo>();
                                Print_PlaceInner(receiptVo, device, task.Id, task.SerialNumber, device.PrintType);
                            }
                            break;
                        case "外卖订单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<MallPayOrderReceiptVo>();
                                Print_TakeawayOrderInner(receiptVo, device, task.Id, task.SerialNumber);
                            }
                            break;
                        case "消费明细单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<MallPayOrderReceiptVo>();
                                Print_DetailInner(receiptVo, device, task.Id, task.SerialNumber);
                            }
                            break;
                        case "制作单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<PrintAginReceiptVo>();
                                Print_ReplenishInner(receiptVo, device, task.Id, task.SerialNumber);
                            }
                            break;
                        case "交班轧帐单":
                            {
                                var receiptVo = task.ReceiptVo.ToJson<SettleBillPrintBillItem>();
                                Print_SettleInner(receiptVo, device, task.Id, task.SerialNumber);
                            }
                            break;
                    }
                }

            });
        }

        /// <summary>
        /// 获取端口
        /// </summary>
        public List<object> GetPointPorts()
        {
            // Collects candidate printer ports as Type/Value pairs: Type 1 for serial port names,
            // Type 4 for installed Windows printer names and Type 0 for USB device paths.
            var ports = new List<object>();
            var portNames = SerialPort.GetPortNames();
            foreach (var portName in portNames)
            {
                ports.Add(new { Type = 1, Value = portName });
            }


            foreach (var print in PrinterSettings.InstalledPrinters)
            {
                ports.Add(new { Type = 4, Value = print.ToString() });
            }
            // USB device paths are enumerated under this GUID and added after the serial ports and
            // installed printers.
            WinUsbDevice.GetDevicePathList(new Guid("28d78fad-5a12-11d1-ae5b-0000f803a8c2"), out var usbPrinters);
            foreach (var item in usbPrinters)
            {
                ports.Add(new { Type = 0, Value = item });
            }

            return ports;
        }

        /// <summary>
        /// Raised synchronously from HandleEvent for every print result, successful or not, before
        /// any error box or repository update.
        /// </summary>
        public event EventHandler<PrintResultNotifyEventData> NotifyPrintResultEvent;

        /// <summary>
        /// 处理事件
        /// </summary>
        public void HandleEvent(PrintResultNotifyEventData eventData)
        {
            // Listeners run first and on the calling thread, while the repository update below
            // happens later on a pool task.
            NotifyPrintResultEvent?.Invoke(this, eventData);
            if (!eventData.Success)
            {
                var errMsg = "打印失败,失败的打印机:【" + eventData.DeviceName + "】\r\n" + eventData.ErrorMessage;
                Application.Current.ShowError(errMsg);
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A result without a job id has no row to update; OpenCashBox, for example,
                    // queues its command with a null id.
                    if (string.IsNullOrEmpty(eventData.JobId))
                    {
                        return;
                    }
                    var jobId = eventData.JobId;
                    // The stored state becomes 成功 or 失败, replacing the 未知 written by SavePrintJob.
                    var state = eventData.Success ? "成功" : "失败";
                    var errorMessage = eventData.ErrorMessage;
                    _printJobRepository.UpdatePrintJobState(jobId, state, errorMessage);
                }
                catch (Exception ex)
                {
                    // Repository errors are only logged here, because the user has already been
                    // shown any print failure above.
                    _logger.Error($"PrintUtils.HandleEvent Exception:{ex.Message}", ex);
                }
            });
        }
    }
}
