/*
 * Backs a dialog that records an audit for one drink storage record, identified by StorageId, with
 * a required remark. The sure command checks the remark and posts the audit on a background task.
 * It sets DialogResult to true only when the gateway accepts the audit, while the close command
 * sets it to false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Views.Wine;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    public class SurplusAuditWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;

        public SurplusAuditWindowViewModel(HttpUtils httpUtils, ILogger logger)
        {
            _httpUtils = httpUtils;
            _logger = logger;
        }

        /// <summary>
        /// Plain property without change notification. It is read when the request is built, so it
        /// must be set before the sure command runs.
        /// </summary>
        public string StorageId { get; set; }

        public string Remark
        {
            get => _remark;
            set => Set(ref _remark, value);
        }

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() =>
        {
            GetView<SurplusAuditWindow>().DialogResult = false;
        });

        internal void ExecuteSure()
        {
            // An empty or null remark stops here with a warning and calls FocusEnd on the remark
            // box; no request is sent.
            if (string.IsNullOrEmpty(Remark))
            {
                Application.Current.ShowWarning("请输入备注.");
                GetView<SurplusAuditWindow>().RemarkTextBox.FocusEnd();
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    // The request always sends result 1 together with the id and remark.
                    GatewayInputDto gatewayInputDto = new GatewayInputDto
                    {
                        action = "v1/drinkStorage/audit",
                        privateData = new
                        {
                            id = StorageId,
                            result = 1,
                            remark = Remark
                        }
                    };
                    var gatewayRes = _httpUtils.JsonInvoke<object>(gatewayInputDto);
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // In WPF, setting DialogResult closes a window shown with ShowDialog, so it is
                    // done on the UI thread. After an error the dialog stays open for another try.
                    App.Dispatcher.Invoke(() => { GetView<SurplusAuditWindow>().DialogResult = true; });
                }
                catch (Exception e)
                {
                    _logger.Error("SurplusAuditWindowViewModel.SureCommand Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        private string _remark;
    }
}
