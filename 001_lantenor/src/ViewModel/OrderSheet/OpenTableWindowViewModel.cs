/*
 * Runs the table-opening dialog, which either opens a new table or edits an existing sitting at
 * the selected table. AfterViewLoadedInit starts background work: a new table loads the
 * account-manager list and fills default values. An existing table loads the list first and then
 * the table's current order, so the saved manager can be matched against a filled list. Gateway
 * results are copied into bindable state through the application dispatcher. ExecuteSure reads the
 * sex radio buttons, then sends everything in one fixTable request on a background task and closes
 * with true only when it succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views.OrderSheet;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    public class OpenTableWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly IMemoryCache _memoryCache;
        private readonly HttpUtils _httpUtils;
        private readonly Castle.Core.Logging.ILogger _logger;
        private OpenTableModel _model = new OpenTableModel();
        /// <summary>
        /// True when opening a fresh table. It decides the startup path and whether ExecuteSure
        /// sends an OpenTableId.
        /// </summary>
        private bool _isOpenNew;
        private BookTableModel _selectedBookTableModel;
        private ObservableCollection<ComboBoxElement> _clients = new ObservableCollection<ComboBoxElement>();
        private ComboBoxElement _selectedClient;

        public OpenTableWindowViewModel(
            IMemoryCache memoryCache,
            HttpUtils httpUtils,
            Castle.Core.Logging.ILogger logger)
        {
            _memoryCache = memoryCache;
            _httpUtils = httpUtils;
            _logger = logger;
        }

        public bool IsOpenNew
        {
            get { return _isOpenNew; }
            set => Set(nameof(IsOpenNew), ref _isOpenNew, value);
        }

        public BookTableModel SelectedBookTableModel
        {
            get { return _selectedBookTableModel; }
            set => Set(nameof(SelectedBookTableModel), ref _selectedBookTableModel, value);
        }

        /// <summary>
        ///     开桌模型
        /// </summary>
        public OpenTableModel Model
        {
            get { return _model; }
            set => Set(nameof(Model), ref _model, value);
        }

        /// <summary>
        ///     客户经理列表
        /// </summary>
        public ObservableCollection<ComboBoxElement> Clients
        {
            get { return _clients; }
            set => Set(nameof(Clients), ref _clients, value);
        }

        /// <summary>
        ///     选中的客户经理
        /// </summary>
        public ComboBoxElement SelectedClient
        {
            get { return _selectedClient; }
            set => Set(nameof(SelectedClient), ref _selectedClient, value);
        }

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() => { SetDialogResult(false); });

        /// <summary>
        ///     获取客户经理列表
        /// </summary>
        internal void QueryClients()
        {
            try
            {
                // Runs on a background task, and the finally block always clears Working. On a
                // gateway error the list is left as it was.
                Working = true;
                var gatewayReq = new GatewayInputDto(ServicesEnum.CarPos)
                {
                    action = "v1/user/queryUserRoles",
                    privateData = new
                    {
                    }
                };
                var gatewayRes = _httpUtils.JsonInvoke<UserQueryUserRolesResDto[]>(gatewayReq, null);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                // Clients is bound to the UI, so it is rebuilt on the dispatcher thread rather
                // than on the calling task.
                App.Dispatcher.Invoke(() =>
                {
                    Clients.Clear();
                    foreach (var user in gatewayRes.data)
                    {
                        // Each entry shows the manager's name and phone, and stores the phone as
                        // the value that ExecuteSure and the order lookup use.
                        Clients.Add(new ComboBoxElement
                        {
                            Display = user.SureName + "--" + user.Tel,
                            Value = user.Tel
                        });
                    }

                    //添加默认的无客户经理
                    Clients.Insert(0, new ComboBoxElement
                    {
                        Display = "--无客户经理--",
                        Value = ""
                    });
                    // Selects the placeholder with the empty value that was just inserted at index
                    // 0, meaning no account manager.
                    SelectedClient = Clients.FirstOrDefault();
                });
            }
            catch (Exception e)
            {
                _logger.Error("OpenTableWindowViewModel.SureCommand Exception:" + e.Message, e);
                Application.Current.ShowError(e.Message);
            }
            finally
            {
                Working = false;
            }
        }

        internal void QueryMallPayOrderByTable(BookTableModel bookTableModel)
        {
            try
            {
                // Loads the sitting already open at the given table and copies it into Model and
                // the view.
                Working = true;
                var gatewayReq = new GatewayInputDto(ServicesEnum.CarPos)
                {
                    action = "v1/MallPayOrder/queryMallPayOrderByTable",
                    privateData = new
                    {
                        TableId = bookTableModel.Id
                    }
                };
                var gatewayRes = _httpUtils.JsonInvoke<MallPayOrderQueryMallPayOrderByTableResDto>(gatewayReq, null);
                if (!gatewayRes.IsOk())
                {
                    Application.Current.ShowError(gatewayRes.UserFriendlyException());
                    return;
                }

                App.Dispatcher.Invoke(() =>
                {
                    // OpenTableId is kept so that ExecuteSure can update this sitting when
                    // IsOpenNew is false.
                    Model.OpenTableId = gatewayRes.data.BookTableVo.Id;
                    Model.Count = gatewayRes.data.BookTableVo.Count;
                    Model.CustomerName = gatewayRes.data.BookTableVo.CustomerName;
                    Model.CustomerTel = gatewayRes.data.BookTableVo.CustomerTel;
                    Model.Address = gatewayRes.data.BookTableVo.Address;
                    Model.Remark = gatewayRes.data.BookTableVo.Remark;
                    Model.BookChannel = gatewayRes.data.BookTableVo.BookChannel;
                    Model.OrderingType = gatewayRes.data.BookTableVo.OrderingType;
                    // Sex 0 checks the male button and 1 the female button. Null or any other
                    // value leaves both buttons unchanged.
                    if (gatewayRes.data.BookTableVo.Sex != null)
                        switch (gatewayRes.data.BookTableVo.Sex)
                        {
                            case 0:
                                GetView<OpenTableWindow>().MaleRadioButton.IsChecked = true;
                                break;
                            case 1:
                                GetView<OpenTableWindow>().FemaleRadioButton.IsChecked = true;
                                break;
                        }

                    // Matches the saved manager by phone against Clients, which QueryClients fills
                    // before this runs on the same task.
                    SelectedClient = Clients.FirstOrDefault(m =>
                        (string) m.Value == gatewayRes.data.BookTableVo.ClientTel);
                    // A missing or unknown manager falls back to the first entry, the placeholder.
                    if (SelectedClient == null) SelectedClient = Clients.FirstOrDefault();
                    // Moves focus to the end of the guest count box, ready for editing.
                    GetView<OpenTableWindow>().CountTextBox.FocusEnd();
                });
            }
            catch (Exception e)
            {
                _logger.Error("OpenTableWindowViewModel.QueryMallPayOrderByTable Exception:" + e.Message, e);
                Application.Current.ShowError(e.Message);
            }
            finally
            {
                Working = false;
            }
        }

        internal void ExecuteSure()
        {
            int? sex = null;
            // The radio buttons are read here, before the background task starts, because WPF
            // controls may only be touched on their own thread. Male maps to 0, female to 1,
            // neither to null.
            if (GetView<OpenTableWindow>().MaleRadioButton.IsChecked == true) sex = 0;
            else if (GetView<OpenTableWindow>().FemaleRadioButton.IsChecked == true) sex = 1;
            // The request runs off the UI thread while Working marks the dialog busy, and the
            // finally block clears Working whatever happens.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var txReq = new GatewayInputDto(ServicesEnum.CarPos)
                    {
                        action = "v1/BookTable/fixTable"
                    };
                    // OpenTableId is null for a new table. Client name and phone are null when no
                    // manager or the placeholder with an empty value is selected. Otherwise the
                    // name sent is the whole display text, name plus phone.
                    txReq.privateData = new
                    {
                        OpenTableId = IsOpenNew ? null : Model.OpenTableId,
                        StoreId = _memoryCache.StoreId,
                        TableNum = SelectedBookTableModel.TableNum,
                        TableId = SelectedBookTableModel.Id,
                        CustomerName = Model.CustomerName,
                        CustomerTel = Model.CustomerTel,
                        ClientName = SelectedClient == null || SelectedClient.Value.ToString() == "" ? null : SelectedClient.Display,
                        ClientTel = SelectedClient == null || SelectedClient.Value.ToString() == "" ? null : SelectedClient.Value,
                        Sex = sex,
                        Count = Model.Count,
                        Address = Model.Address,
                        Remark = Model.Remark,
                        BookChannel = Model.BookChannel,
                        OrderingType = Model.OrderingType
                    };
                    var txRes = _httpUtils.JsonInvoke<object>(txReq, null);
                    // A failed response shows the server's message and keeps the dialog open for
                    // another try.
                    if (!txRes.IsOk())
                    {
                        Application.Current.ShowError(txRes.UserFriendlyException());
                        return;
                    }

                    // The dialog result is set only after the gateway accepts the request.
                    SetDialogResult(true);
                }
                catch (Exception e)
                {
                    _logger.Error("OpenTableWindowViewModel.SureCommand Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        /// <summary>
        /// IsOpenNew and SelectedBookTableModel must be set before this runs.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            //初始化客户经理
            if (IsOpenNew)
            {
                Task.Factory.StartNew(QueryClients);
                // Example: a table with SeatCount 4 starts with a guest count of 4, which the user
                // can change.
                Model.Count = SelectedBookTableModel.SeatCount;
                Model.BookChannel = "WINDOWS";
                Model.OrderingType = "TANG_FOOD";
            }
            else
            {
                // Both queries run one after the other on a single task, so the order lookup can
                // match the saved manager against a filled Clients list.
                Task.Factory.StartNew((() =>
                {
                    QueryClients();
                    QueryMallPayOrderByTable(SelectedBookTableModel);
                }));
            }
        }
    }
}
