/*
 * Shows the print jobs recorded for the printers mounted on this terminal, page by page. It also
 * lets the user reprint a job, print a test ticket, or upload the local printer port list.
 * AfterViewLoadedInit sizes the page to the grid, loads devices from the gateway, and then wires
 * two PropertyChanged handlers: choosing a device resets to page 1, and a page change queries the
 * local job repository on a background task. PrintUtils' result event updates jobs already on
 * screen and must be detached with BeginViewUnLoaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Print;
using DravaLio.Domain.Entity;
using DravaLio.Domain.Repositories.PrintJob;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Network;
using DravaLio.Infrastructure.Print.Device;
using DravaLio.Infrastructure.Print.Ticket;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Print;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;
using Abp.Extensions;

namespace DravaLio.WinPos.ViewModel.Print
{
    /// <summary>
    ///打印任务
    /// </summary>
    public class PrintJobControlViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly IMemoryCache _memoryCache;
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        private readonly PrintUtils _printUtils;
        private readonly IPrintJobRepository _printJobRepository;

        public PrintJobControlViewModel(IMemoryCache memoryCache, HttpUtils httpUtils, ILogger logger,PrintUtils printUtils,
            IPrintJobRepository printJobRepository)
        {
            _memoryCache = memoryCache;
            _httpUtils = httpUtils;
            _logger = logger;
            _printUtils = printUtils;
            _printJobRepository = printJobRepository;
        }

        private ObservableCollection<DeviceDto> _devices = new ObservableCollection<DeviceDto>();
        public ObservableCollection<DeviceDto> Devices
        {
            get => _devices;
            set => Set(ref _devices, value);
        }

        private DeviceDto _selectedDevice;
        public DeviceDto SelectedDevice
        {
            get => _selectedDevice;
            set => Set(ref _selectedDevice, value);
        }

        private ObservableCollection<PrintJobModel> _printJobModels = new ObservableCollection<PrintJobModel>();
        public ObservableCollection<PrintJobModel> PrintJobModels
        {
            get => _printJobModels;
            set => Set(ref _printJobModels, value);
        }

        private PrintJobModel _selectedPrintJobModel;
        public PrintJobModel SelectedPrintJobModel
        {
            get => _selectedPrintJobModel;
            set => Set(ref _selectedPrintJobModel, value);
        }

        /// <summary>
        /// 重新打印
        /// </summary>
        public ICommand RePrintCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Both a job and a device must be selected, otherwise the command does
                    // nothing; the job is then sent again by Id to the selected device.
                    if (SelectedPrintJobModel == null)
                    {
                        return;
                    }
                    if (SelectedDevice == null)
                    {
                        return;
                    }
                    _printUtils.Print_PrintJobs(SelectedDevice,new PrintPrintJobsInputDto()
                    {
                        Ids = SelectedPrintJobModel.Id
                    });
                });
            }
        }

        /// <summary>
        /// 上传打印驱动端口列表
        /// </summary>
        public ICommand PushPrintPointsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The port list and this terminal's DeviceId go to the gateway. A failed
                        // response is shown to the user, but exceptions are only logged.
                        List<dynamic> printPorts = _printUtils.GetPointPorts();
                        GatewayInputDto gatewayInput = new GatewayInputDto(ServicesEnum.Pos)
                        {
                            action = "v1/device/pushPrintPoints",
                            privateData = new
                            {
                                piMaunt = _memoryCache.DeviceId,
                                printPorts = printPorts
                            }
                        };
                        GatewayOutputDto<dynamic> gatewayResDto = _httpUtils.JsonInvoke<dynamic>(gatewayInput, null);
                        if (!gatewayResDto.IsOk())
                        {
                            Application.Current.ShowError(gatewayResDto.UserFriendlyException());
                            return;
                        }

                        Application.Current.ShowSuccess("上传端口成功!");
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"PrintJobControlViewModel.PushPrintPointsCommand Exception:{e.Message}", e);
                    }
                });
            }
        }

        /// <summary>
        /// 测试打印
        /// </summary>
        public ICommand TestPrintCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedDevice == null)
                    {
                        return;
                    }
                    // The test ticket is built for the selected device and queued directly on a
                    // printer created from it, with a null job Id and without going through the
                    // job repository.
                    IPrinter printer = PrinterFactory.Create(SelectedDevice);
                    ITestTicket testTicket = new TestTicket();
                    byte[] bytes = testTicket.GenerateCmd(SelectedDevice);
                    printer.TryAddJob(null, bytes);
                });
            }
        }

        internal void AfterViewLoadedInit()
        {
            // Fits the page to the grid height: 40 is taken off and each row counts as 50, so a
            // grid 540 high gives floor(500 / 50) = 10 rows per page. The grid must already be
            // laid out for ActualHeight to mean anything.
            var rowNumber = int.Parse(Math
                .Floor((this.GetView<Views.Print.PrintJobControl>().PrintJobDataGrid.ActualHeight - 40) / 50).ToString(CultureInfo.InvariantCulture));
            DataPagerModel.PageSize = rowNumber;
            // QueryDevice only starts its own background request. This continuation therefore runs
            // once that request is scheduled, not necessarily after the devices arrive. The
            // handlers it attaches then drive every later page reload.
            Task task = new Task(QueryDevice);
            task.ContinueWith((taskRet) =>
            {
                DataPagerModel.PropertyChanged +=
                    DataPagerModel_PropertyChanged;
                this.PropertyChanged += PrintJobControlViewModel_PropertyChanged;
            });
            task.Start();
            // BeginViewUnLoaded must detach this handler; otherwise it stays attached to
            // PrintUtils after the view is gone.
            _printUtils.NotifyPrintResultEvent += PrintUtils_NotifyPrintResultEvent;
        }

        internal void BeginViewUnLoaded()
        {
            _printUtils.NotifyPrintResultEvent -= PrintUtils_NotifyPrintResultEvent;
        }

        /// <summary>
        /// Fetches the store's printers from the gateway and keeps only those whose Mount equals
        /// this terminal's DeviceId, parsing each one's Properties JSON into PrinterHandWareArgs.
        /// </summary>
        internal void QueryDevice()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    GatewayInputDto gatewayInput = new GatewayInputDto(ServicesEnum.Pos)
                    {
                        action = "v1/device/findPrinterList",
                        privateData = new
                        {
                            storeId = _memoryCache.StoreId
                        }
                    };
                    GatewayOutputDto<DeviceDto[]>
                        gatewayRes = _httpUtils.JsonInvoke<DeviceDto[]>(gatewayInput, null);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // Devices is bound to the view, so it is rebuilt on the UI thread. Selecting
                    // the first device raises SelectedDevice's change, which, once the handlers
                    // are attached, resets to page 1 and loads its jobs. With no matching device,
                    // SelectedDevice becomes null.
                    App.Dispatcher.Invoke(() =>
                    {
                        Devices.Clear();
                        foreach (var device in gatewayRes.data)
                        {
                            if (!string.IsNullOrEmpty(device.Mount) && device.Mount.Equals(_memoryCache.DeviceId))
                            {
                                PrinterHandWareArgs printerHandWareArgs =
                                    device.Properties.ToJson<PrinterHandWareArgs>();
                                device.PrinterHandWareArgs = printerHandWareArgs;
                                Devices.Add(device);
                            }
                        }

                        SelectedDevice = Devices.FirstOrDefault();
                    });
                }
                catch (Exception e)
                {
                    _logger.Error($"PrintJobControlViewModel.QueryDevice Exception:{e.Message}", e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// Runs on a background thread and reads one page straight from the local repository: page
        /// 3 with a page size of 10 gives skip 20 and take 10. SelectedDevice must be set; if it is
        /// null, the resulting exception is logged and shown.
        /// </summary>
        internal void QueryPrintJobsSync()
        {
            try
            {
                Working = true;

                int skip = (DataPagerModel.PageIndex - 1) *
                           DataPagerModel.PageSize;
                int take = DataPagerModel.PageSize;
                var (totalCount, pagedData) = _printJobRepository.Query(SelectedDevice.Id, skip, take);

                // The list and the page count are updated on the UI thread because the grid and
                // the pager are bound to them.
                App.Dispatcher.Invoke(() =>
                {
                    PrintJobModels.Clear();
                    foreach (PrintJobEntity printJobEntity in pagedData)
                    {
                        PrintJobModel printJobModel = new PrintJobModel()
                        {
                            Id = printJobEntity.Id,
                            TicketType = printJobEntity.TicketType,
                            State = printJobEntity.State,
                            SerialNumber = printJobEntity.SerialNumber,
                            CreateTime = printJobEntity.CreateTime,
                            ErrorMsg = printJobEntity.ErrorMsg
                        };
                        PrintJobModels.Add(printJobModel);
                    }

                    SetPageCount(totalCount);
                });
            }
            catch (Exception e)
            {
                _logger.Error($"PrintJobControlViewModel.QueryPrintJobsSync Exception:{e.Message}", e);
                Application.Current.ShowError(e.Message);
            }
            finally
            {
                Working = false;
            }
        }

        /// <summary>
        /// 选择的设备发生变化，重新筛选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintJobControlViewModel_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SelectedDevice):
                {
                    // Switching devices always restarts at the first page. Raising PageIndex
                    // explicitly reaches DataPagerModel_PropertyChanged and so reloads the list
                    // for the new device.
                    DataPagerModel.PageIndex = 1;
                    DataPagerModel.RaisePropertyChanged("PageIndex");
                    break;
                }
            }
        }

        /// <summary>
        /// 页面发生变化，重新查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataPagerModel_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DataPagerModel.PageIndex):
                {
                    // Each page change starts a fresh query off the UI thread, so the view stays
                    // responsive while the repository is read.
                    Task.Factory.StartNew(QueryPrintJobsSync);
                    break;
                }
            }
        }

        /// <summary>
        /// Only jobs on the currently loaded page are updated; results with an empty JobId or for
        /// jobs not shown are ignored. The state becomes "成功" on success and "失败" otherwise, and
        /// CreateTime is overwritten with the current UTC timestamp.
        /// </summary>
        private void PrintUtils_NotifyPrintResultEvent(object sender, PrintResultNotifyEventData e)
        {
            try
            {
                var id = e.JobId;
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }

                PrintJobModel printJobModel = PrintJobModels.FirstOrDefault(m => m.Id == id);
                if (printJobModel == null)
                {
                    return;
                }

                printJobModel.State = e.Success ? "成功" : "失败";
                printJobModel.ErrorMsg = e.ErrorMessage;
                printJobModel.CreateTime = DateTime.UtcNow.TimeStamp();
            }
            catch (Exception exception)
            {
                _logger.Error($"PrintJobControlViewModel.PrintUtils_NotifyPrintResultEvent Error:{exception.Message}",
                    exception);
            }
        }
    }
}
