/*
 * Backs the add-member dialog. It starts a blank member model and lets the user pick a birthday
 * through a date-picker window. On confirmation it validates the view, reads the sex from two
 * radio buttons and posts the member to the gateway action member/add on a background task. A
 * successful response closes the dialog with a true result, while gateway errors and exceptions
 * are shown and leave the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Member;
using DravaLio.WinPos.Views.Member;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Member
{
    /// <summary>
    /// Marked ITransientDependency, so the Abp container creates a new instance on each resolve and
    /// every dialog gets its own Model.
    /// </summary>
    public class AddMemberWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        private readonly IMemoryCache _memoryCache;
        private MemberModel _model;

        public AddMemberWindowViewModel(HttpUtils httpUtils, ILogger logger, IMemoryCache memoryCache)
        {
            _httpUtils = httpUtils;
            _logger = logger;
            _memoryCache = memoryCache;
        }

        public MemberModel Model
        {
            get => _model;
            set => Set(() => Model, ref _model, value);
        }

        /// <summary>
        /// Must run after the view has loaded so the later commands find a non-null Model; each
        /// call replaces the model with an empty one and discards any earlier input.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            Title= "新增会员";
            Model = new MemberModel();
        }

        internal void ExecuteSure()
        {
            // A failed validation stops here, before the sex check or any network work.
            if (!IsValid(GetView<AddMemberWindow>()))
            {
                return;
            }

            RegisterAsync();
        }

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() => { SetDialogResult(false); });

        /// <summary>
        /// Seeds the picker with the stored birthday when one exists, so reopening it shows the
        /// previous choice; cancelling the picker leaves Birth unchanged.
        /// </summary>
        public ICommand SelectDateCommand => new RelayCommand(() =>
        {
            DateTime? date = null;
            if (!string.IsNullOrEmpty(Model.Birth))
            {
                date = DateTime.Parse(Model.Birth);
            }

            var dpw = new DatePickerWindow(date)
            {
                Owner = GetView<AddMemberWindow>(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var dialogResult = dpw.ShowDialog();
            if (true == dialogResult)
            {
                // Only month and day are kept, e.g. picking 7 March of any year stores "03/07"; a
                // null SelectedDate stores null.
                Model.Birth = dpw.SelectedDate?.ToString("MM/dd");
            }
        });

        /// <summary>
        /// Maps the radio buttons to the value sent to the gateway: male gives 1, female gives 0,
        /// and neither checked gives null, which RegisterAsync rejects.
        /// </summary>
        private int? GetSex()
        {
            int? sex = null;
            if (GetView<AddMemberWindow>().MaleRadioButton.IsChecked == true)
            {
                sex = 1;
            }
            else if (GetView<AddMemberWindow>().FemaleRadioButton.IsChecked == true)
            {
                sex = 0;
            }

            return sex;
        }

        private void RegisterAsync()
        {
            // The sex is checked before the task starts, so a missing choice is reported without
            // sending any request.
            var sex = GetSex();
            if (sex == null)
            {
                Application.Current.ShowWarning("请选择性别!");
                return;
            }

            // The request runs off the calling thread; Working is raised for its duration and
            // reset in finally whatever the outcome.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    // Birthday goes out in the same MM/dd text the date picker stores, or null
                    // when none was picked.
                    var privateData = new
                    {
                        storeId = _memoryCache.StoreId,
                        mobile = Model.Phone,
                        name = Model.MemberName,
                        sex = sex,
                        birthday = Model.Birth
                    };

                    var input = new GatewayInputDto
                    {
                        action = "member/add"
                    };

                    // member/add is named only in the input object; the member fields travel as
                    // the separate privateData argument.
                    var output = _httpUtils.JsonInvoke<object>(input, privateData);
                    if (!output.IsOk())
                    {
                        Application.Current.ShowError(output.UserFriendlyException());
                    }
                    else
                    {
                        Application.Current.ShowSuccess("添加成功!");
                        // Only a successful response closes the dialog; every other path leaves it
                        // open for another try.
                        SetDialogResult(true);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("AddMemberWindowViewModel.RegisterAsync Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }
    }
}
