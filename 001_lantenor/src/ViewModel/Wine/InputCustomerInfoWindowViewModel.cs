/*
 * Collects the depositor's phone number, name and optional sex for a wine-storage entry, validates
 * them, and submits them with the goods list and order id that the caller put in the public
 * fields. Validation runs on the calling thread and stops at the first failed field. The save
 * request, receipt printing and follow-up UI changes run on a background task. On success the
 * dialog closes with a true result and the main frame switches to the index screen.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Wine;
using DravaLio.WinPos.Views.Wine;
using Castle.Core.Logging;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    /// <summary>
    /// Registered as transient, so each resolve gives a fresh instance; AllGoodsModels and OrderId
    /// must be set on that instance before ExecuteSure runs.
    /// </summary>
    public class InputCustomerInfoWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly CommUtils _commUtils;
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        private readonly PrintUtils _printUtils;
        /// <summary>
        /// Each item is sent with its Id, Name, the Value of its SelectedGoodsUnit, UnitMeasurement
        /// and Quantity. If this is null when the save task runs, the foreach throws, and the catch
        /// block logs the error and shows it.
        /// </summary>
        public List<GoodsInfoModel> AllGoodsModels;

        /// <summary>
        /// Sent as mallPayOrderId. When it is non-empty, a successful save also calls
        /// QueryNoReceiptNum.
        /// </summary>
        public string OrderId;

        public InputCustomerInfoWindowViewModel(CommUtils commUtils, HttpUtils httpUtils, ILogger logger,
            PrintUtils printUtils)
        {
            _commUtils = commUtils;
            _httpUtils = httpUtils;
            _logger = logger;
            _printUtils = printUtils;
        }

        #region bool 存酒人信息修改只读

        private bool _customerInfoReadOnly;

        public bool CustomerInfoReadOnly
        {
            get { return _customerInfoReadOnly; }
            set { Set(() => CustomerInfoReadOnly, ref _customerInfoReadOnly, value); }
        }

        #endregion

        #region CustomerInfoModel 存酒人信息

        private CustomerInfoModel _customerInfoModel = new CustomerInfoModel();

        public CustomerInfoModel CustomerInfoModel
        {
            get { return _customerInfoModel; }
            set { Set(() => CustomerInfoModel, ref _customerInfoModel, value); }
        }

        #endregion

        /// <summary>
        /// Each read of this property builds a new RelayCommand bound to ExecuteSure.
        /// </summary>
        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() =>
        {
            //关闭窗口
            SetDialogResult(false);
        });

        /// <summary>
        /// Checks the fields in this order: Tel present, Tel length, Name present. The first
        /// failure shows a warning, puts the caret at the end of the matching text box and returns
        /// without contacting the server.
        /// </summary>
        internal void ExecuteSure()
        {
            if (string.IsNullOrEmpty(CustomerInfoModel.Tel))
            {
                Application.Current.ShowWarning("请输入存酒人手机号码.");
                GetView<InputCustomerInfoWindow>().TelTextBox.FocusEnd();
                return;
            }

            // Only the character count is compared. A 10-character entry shows a warning saying 10
            // characters were entered.
            if (CustomerInfoModel.Tel.Length != 11)
            {
                Application.Current.ShowWarning($"请输入11位手机号码\r\n当前输入了{CustomerInfoModel.Tel.Length}位.");
                GetView<InputCustomerInfoWindow>().TelTextBox.FocusEnd();

                return;
            }

            if (string.IsNullOrEmpty(CustomerInfoModel.Name))
            {
                Application.Current.ShowWarning("请输入存酒人称呼.");
                GetView<InputCustomerInfoWindow>().NameTextBox.FocusEnd();

                return;
            }

            // Stays null when neither radio button is checked. Male gives 0 and female gives 1.
            int? sex = null;
            if (GetView<InputCustomerInfoWindow>().MaleRadioButton.IsChecked == true)
                sex = 0;
            else if (GetView<InputCustomerInfoWindow>().FemaleRadioButton.IsChecked == true)
                sex = 1;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var goodsInfos = new List<object>();
                    foreach (var m in AllGoodsModels)
                        goodsInfos.Add(new
                        {
                            m.Id,
                            m.Name,
                            unitId = m.SelectedGoodsUnit.Value,
                            m.UnitMeasurement,
                            m.Quantity
                        });

                    // Posts to the drinkStorage save action of the Hotel service, with sourceType
                    // fixed to WINDOWS.
                    var input = new GatewayInputDto(ServicesEnum.Hotel)
                    {
                        action = "v1/drinkStorage/save",
                        privateData = new
                        {
                            tel = CustomerInfoModel.Tel,
                            name = CustomerInfoModel.Name,
                            sex,
                            goodsInfos,
                            sourceType = "WINDOWS",
                            mallPayOrderId = OrderId
                        }
                    };

                    var res = _httpUtils.JsonInvoke<DrinkStorageSaveResDto>(input);
                    if (!res.IsOk())
                    {
                        Application.Current.ShowError(res.UserFriendlyException());
                        return;
                    }

                    // Printing uses the Id the server returned for the new storage record, not the
                    // order id.
                    _printUtils.Print_WineAsync(res.data.Id);

                    if (!string.IsNullOrEmpty(OrderId))
                        _commUtils.QueryNoReceiptNum();

                    // Closing the dialog, swapping the frame content and showing the success
                    // message touch WPF objects, so they run synchronously on the dispatcher
                    // thread.
                    App.Dispatcher.Invoke(() =>
                    {
                        SetDialogResult(true);
                        _commUtils.SetFrameContent(new IndexControl());
                        Application.Current.ShowSuccess("存酒成功.");
                    });
                }
                catch (Exception err)
                {
                    _logger.Error("SaveWineControlViewModel.ExecuteSure Exception:" + err.Message, err);
                    Application.Current.ShowError(err.Message);
                }
                finally
                {
                    // Clears the busy flag on every path, including the early return after a
                    // failed response.
                    Working = false;
                }
            });
        }
    }
}
