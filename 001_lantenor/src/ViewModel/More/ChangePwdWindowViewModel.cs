/*
 * Backs the change-password dialog. ExecuteSure validates the entries in order and stops at the
 * first problem, showing a message and focusing the matching box. It then sends both passwords to
 * the user-manager service on a worker task. The old password must match the one held in
 * IMemoryCache. On success the cache is updated and the dialog closes with a true result.
 */
namespace DravaLio.WinPos.ViewModel.More
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using DravaLio.Infrastructure.Configuration;
    using DravaLio.Infrastructure.Dto;
    using DravaLio.Infrastructure.Func.Security;
    using DravaLio.Infrastructure.Network;
    using DravaLio.WinPos.Func.Extensions;
    using DravaLio.WinPos.Model.More;
    using DravaLio.WinPos.Views.More;

    using Abp.Dependency;

    using GalaSoft.MvvmLight.Command;
    using System.Threading.Tasks;
    using DravaLio.Infrastructure.Func.Extensions;

    public class ChangePwdWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly IMemoryCache _memoryCache;

        private readonly HttpUtils _httpUtils;

        public ChangePwdWindowViewModel(IMemoryCache memoryCache, HttpUtils httpUtils)
        {
            this._memoryCache = memoryCache;
            this._httpUtils = httpUtils;
        }

        /// <summary>
        /// Holds the three password entries bound to the dialog. The instance is created with the
        /// view model, so the bindings have a target from the start.
        /// </summary>
        private ChangePwdUserModel _changePwdUserModel = new ChangePwdUserModel();

        public ChangePwdUserModel ChangePwdUserModel
        {
            get
            {
                return this._changePwdUserModel;
            }

            set
            {
                this.Set(() => this.ChangePwdUserModel, ref this._changePwdUserModel, value);
            }
        }

        public ICommand SureCommand => new RelayCommand(this.ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(
            () =>
                {
                    this.SetDialogResult(false);
                });

        /// <summary>
        /// The empty checks come first, so the Equals calls below always have non-null receivers.
        /// </summary>
        internal void ExecuteSure()
        {
            if (string.IsNullOrEmpty(this.ChangePwdUserModel.OldPwd))
            {
                Application.Current.ShowInformation("请输入现在的密码");
                this.GetView<ChangePwdWindow>().OldPwdTextBox.FocusEnd();

                return;
            }

            if (string.IsNullOrEmpty(this.ChangePwdUserModel.NewPwd))
            {
                Application.Current.ShowInformation("请输入新密码");
                this.GetView<ChangePwdWindow>().NewPwdTextBox.FocusEnd();

                return;
            }

            if (string.IsNullOrEmpty(this.ChangePwdUserModel.NewPwdRepeat))
            {
                Application.Current.ShowInformation("再次输入新密码");
                this.GetView<ChangePwdWindow>().NewPwdRepeatTextBox.FocusEnd();

                return;
            }

            // The old password is checked locally against the cached one before any request is
            // sent. A mismatch refocuses the old-password box.
            if (!this.ChangePwdUserModel.OldPwd.Equals(this._memoryCache.UserPwd))
            {
                Application.Current.ShowWarning("您当前使用的密码不正确,请重新输入");
                this.GetView<ChangePwdWindow>().OldPwdTextBox.FocusEnd();

                return;
            }

            // If the two new entries differ, validation stops here and focus returns to the repeat
            // box.
            if (!this.ChangePwdUserModel.NewPwdRepeat.Equals(this.ChangePwdUserModel.NewPwd))
            {
                Application.Current.ShowWarning("两次输入的新密码不一致");
                this.GetView<ChangePwdWindow>().NewPwdRepeatTextBox.FocusEnd();

                return;
            }

            Task.Factory.StartNew(
                () =>
                    {
                        // Both passwords are encoded with DesUtils under the same key, then put in
                        // privateData together with the cached UserId.
                        var inputDesOldPwd = DesUtils.Encode(this.ChangePwdUserModel.OldPwd, "<DESKEY>");
                        var inputDesNewPwd = DesUtils.Encode(this.ChangePwdUserModel.NewPwd, "<DESKEY>");

                        var input = new GatewayInputDto(ServicesEnum.UserManager)
                                        {
                                            action = "account.changepwd",
                                            privateData = new
                                                              {
                                                                  _memoryCache.UserId,
                                                                  oldPwd = inputDesOldPwd,
                                                                  newPwd = inputDesNewPwd
                                                              }
                                        };

                        var output = this._httpUtils.JsonInvoke<dynamic>(input);

                        // On failure the dialog stays open with the gateway's message, and the
                        // cache keeps the old password.
                        if (!output.IsOk())
                        {
                            Application.Current.ShowError(output.UserFriendlyException());
                            return;
                        }

                        Application.Current.ShowSuccess("密码修改成功,下次登录时请使用新密码.");
                        // The cache is updated only after the server succeeds, so later
                        // old-password checks compare against the new password.
                        this._memoryCache.UserPwd = this.ChangePwdUserModel.NewPwd;

                        this.SetDialogResult(true);
                    });
        }
    }
}
