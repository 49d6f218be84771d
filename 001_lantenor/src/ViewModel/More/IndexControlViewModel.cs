/*
 * Backs a panel of commands: opening a cash box through the printer it is mounted on, switching
 * the store between two models, changing the password and exiting the application. Commands that
 * call the gateway run on worker tasks and report failures with Application.Current.ShowError.
 * Dialogs are owned by the window that hosts the IndexControl view. Model changes only once the
 * server has accepted the new value.
 */
namespace DravaLio.WinPos.ViewModel.More
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using DravaLio.Infrastructure.Configuration;
    using DravaLio.Infrastructure.Dto;
    using GatewayResDto = DravaLio.Infrastructure.Dto.GatewayResDto;
    using DravaLio.Infrastructure.Func.Extensions;
    using DravaLio.Infrastructure.Network;
    using DravaLio.Infrastructure.Print.Device;
    using DravaLio.WinPos.Func;
    using DravaLio.WinPos.Func.Extensions;
    using DravaLio.WinPos.MessageBox;
    using DravaLio.WinPos.Views.Main;
    using DravaLio.WinPos.Views.More;

    using Castle.Core.Logging;

    using Abp.Dependency;

    using GalaSoft.MvvmLight.Command;
    using System.Threading.Tasks;

    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly IMemoryCache _memoryCache;
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        public IndexControlViewModel(IMemoryCache memoryCache, HttpUtils httpUtils, ILogger logger)
        {
            this._memoryCache = memoryCache;
            this._httpUtils = httpUtils;
            this._logger = logger;
        }

        private int _model;

        public int Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this.Set(() => this.Model, ref this._model, value);
            }
        }

        /// <summary>
        /// Fetches the store's devices of types 10 and 11. It takes the first type-11 entry as the
        /// cash box and the device whose Id equals that entry's Mount as its host, then sends an
        /// init sequence followed by the cash box's configured bytes to that host.
        /// </summary>
        public ICommand OpenCashBoxCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                var input = new GatewayInputDto(ServicesEnum.DeviceManager)
                                {
                                    action = "device.pullDevice",
                                    privateData = new
                                    {
                                        storeId = this._memoryCache.StoreId,
                                        type = new int[] { 10, 11 }
                                    }
                                };
                                var output = this._httpUtils.JsonInvoke<GatewayResDto.DeviceDto[]>(input);

                                if (!output.IsOk())
                                {
                                    Application.Current.ShowError(output.UserFriendlyException());
                                    return;
                                }

                                // If there is no type-11 entry, no cash box is configured, and the
                                // command stops here with a message.
                                var cashBoxDevice = output.data.FirstOrDefault(m => m.DeviceType == 11);

                                if (cashBoxDevice == null)
                                {
                                    Application.Current.ShowError("未配置钱箱设备");
                                    return;
                                }

                                // Mount holds the Id of the host device. That device must be among
                                // those just returned, or the command reports a configuration
                                // error.
                                var deviceDto = output.data.FirstOrDefault(m => m.Id == cashBoxDevice.Mount);

                                if (deviceDto == null)
                                {
                                    Application.Current.ShowError("参数配置错误,钱箱设备未挂载在打印设备上");
                                    return;
                                }

                                var printerDevice = PrinterFactory.Create(deviceDto);
                                // The configured command is a comma-separated list of decimal
                                // bytes. Trailing commas and outer spaces are removed, so "1,2,3,"
                                // gives [1, 2, 3]. A value over 255 or a non-numeric value makes
                                // byte.Parse throw, and the catch below handles it.
                                var openCashBoxCommands = cashBoxDevice.Properties.ToJson<PrinterHandWareArgs>().OpenCashBoxCommand.TrimEnd(',').Trim().Split(',');

                                var openCashBoxCmd = new byte[openCashBoxCommands.Length];

                                for (var i = 0; i < openCashBoxCmd.Length; i++)
                                {
                                    openCashBoxCmd[i] = byte.Parse(openCashBoxCommands[i]);
                                }

                                // EscPosCmd.Init comes before the configured bytes in a single
                                // composed job.
                                var commands = EscPosCmd.ComposeCommandSequence(new System.Collections.Generic.List<byte[]> { EscPosCmd.Init, openCashBoxCmd });
                                printerDevice.TryAddJob(null, commands);
                            }
                            catch (Exception ex)
                            {
                                // Any failure, whether in the request, the parsing or the printer,
                                // is shown with the open-failure text. It is not logged.
                                Application.Current.ShowError("开钱箱失败\r\n" + ex.Message);
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Asks for confirmation in a dialog owned by the hosting window and shuts the app down
        /// only on a true result. The CommUtils resolved from the container is released afterwards
        /// either way.
        /// </summary>
        public ICommand ShutDownAppCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                        {
                            var commUtils = IocManager.Instance.Resolve<CommUtils>();
                            var mainWindow = Window.GetWindow(this.GetView<IndexControl>());
                            if (new ConfirmDialog("要退出软件吗?") { Title = "lantenor", Owner = mainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog() == true)
                            {
                                Application.Current.ShutDownApp();
                            }

                            IocManager.Instance.Release(commUtils);
                        });
            }
        }

        public ICommand ChangeModelCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    this.Working = true;
                                    // Toggles between 1 and 2. Any value other than 1 becomes 1,
                                    // so the initial 0 becomes 1, 1 becomes 2 and 2 becomes 1.
                                    var newModel = this.Model == 1 ? 2 : 1;

                                    var input = new GatewayInputDto(ServicesEnum.Default)
                                    {
                                        action = "v1/store/changeModel",
                                        privateData = new
                                        {
                                            model = newModel
                                        }
                                    };
                                    var output = this._httpUtils.JsonInvoke<dynamic>(input);

                                    if (!output.IsOk())
                                    {
                                        Application.Current.ShowError(output.UserFriendlyException());
                                    }
                                    else
                                    {
                                        // Model takes the new value only after the server accepts
                                        // it; on failure it keeps the old one.
                                        this.Model = newModel;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this._logger.Error("IndexControlViewModel.ChangeModelCommand Exception:" + ex.Message, ex);
                                    Application.Current.ShowError(ex.Message);
                                }
                                finally
                                {
                                    this.Working = false;
                                }
                            });
                    });
            }
        }

        /// <summary>
        /// Opens the change-password dialog modally over the hosting window. Its result is not used
        /// here.
        /// </summary>
        public ICommand ChangePwdCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var ownerWindow = Window.GetWindow(this.GetView<IndexControl>());
                        new ChangePwdWindow { Owner = ownerWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                    });
            }
        }
    }
}
