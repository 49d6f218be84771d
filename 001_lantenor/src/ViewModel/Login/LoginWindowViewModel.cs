/*
 * Handles the login window: it restores saved credentials and validates input, then runs the
 * sign-in as a chain of background tasks. The stages run in order: obtain an OAuth token, fetch
 * the device user and store, activate this device if the cache has no DeviceId, load cashier
 * routers, and load the first unfinished unit. Each stage returns a bool. The next stage reads
 * Result and stops at false, so a failure anywhere shows an error and skips the rest. Results
 * accumulate in the shared IMemoryCache. Only when the final stage succeeds does the dialog close
 * with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DravaLio.Domain.Entity;
using DravaLio.Domain.Repositories.Device;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Security;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Views.Login;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;
using Abp.Extensions;

namespace DravaLio.WinPos.ViewModel.Login
{
    public class LoginWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// Restored to the button whenever a login attempt fails or the activation stage finishes.
        /// </summary>
        private const string SureButtonDefaultText = "登录";
        private readonly CommUtils _commUtils;
        private readonly Castle.Core.Logging.ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly IMemoryCache _memoryCache;
        private readonly IDeviceRepository _deviceRepository;
        private readonly IAppConfigManager _appConfigManager;

        public LoginWindowViewModel(CommUtils commUtils, IMemoryCache memoryCache,
            Castle.Core.Logging.ILogger logger, HttpUtils httpUtils, IDeviceRepository deviceRepository,
            IAppConfigManager appConfigManager)
        {
            _commUtils = commUtils;
            _memoryCache = memoryCache;
            _logger = logger;
            _httpUtils = httpUtils;
            _deviceRepository = deviceRepository;
            _appConfigManager = appConfigManager;

            // When the cache already holds a store name, the banner shows it; otherwise it shows
            // the activation prompt.
            StoreName = _memoryCache.StoreName;
            AuthorizationInformation = !string.IsNullOrEmpty(memoryCache.StoreName)
                ? $"授权给:{memoryCache.StoreName}"
                : "软件尚未激活,请输入账号密码来激活软件";
        }

        private string _uid;
        private string _pwd;
        private string _storeName;
        private string _authorizationInformation;
        private string _sureButtonText = SureButtonDefaultText;

        public string SureButtonText
        {
            get => _sureButtonText;
            set => Set(ref _sureButtonText, value);
        }

        public string Uid
        {
            get => _uid;
            set => Set(ref _uid, value);
        }

        public string Pwd
        {
            get => _pwd;
            set => Set(ref _pwd, value);
        }

        public string StoreName
        {
            get => _storeName;
            set => Set(ref _storeName, value);
        }

        public string AuthorizationInformation
        {
            get => _authorizationInformation;
            set => Set(ref _authorizationInformation, value);
        }

        /// <summary>
        /// Each read of the property builds a new RelayCommand that calls ExecuteSure.
        /// </summary>
        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() => { Application.Current.ShutDownApp(); });

        /// <summary>
        /// Restores Uid and Pwd from app config; they are stored encoded with the "LOCALKEY" key by
        /// ExecuteSure after a successful token request. Blank or missing entries are left unset.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            var uid = _appConfigManager.Read("Uid");
            if (!string.IsNullOrWhiteSpace(uid))
            {
                Uid = DesUtils.Decode(uid, "LOCALKEY");
            }

            var pwd = _appConfigManager.Read("Pwd");
            if (!string.IsNullOrWhiteSpace(pwd))
            {
                Pwd = DesUtils.Decode(pwd, "LOCALKEY");
            }
        }

        /// <summary>
        /// Validates input on the calling thread and then starts the background task chain; the
        /// method returns before the login completes.
        /// </summary>
        internal void ExecuteSure()
        {
            // Ignores the command while a stage has Working set, so repeated clicks during a
            // request do not start a second chain.
            if (Working)
                return;

            // An empty user name or password shows a warning and moves focus to the offending box;
            // no request is made.
            if (string.IsNullOrEmpty(Uid))
            {
                var view = GetView<LoginWindow>();
                Application.Current.ShowWarning("请输入用户名.");
                view.UidTextBox.FocusEnd();
                return;
            }

            if (string.IsNullOrEmpty(Pwd))
            {
                var view = GetView<LoginWindow>();
                Application.Current.ShowWarning("请输入密码.");
                view.PwdTextBox.FocusEnd();
                return;
            }

            // Stage 1 requests a password-grant OAuth token and saves the credentials once it
            // succeeds.
            var loginTask = new System.Threading.Tasks.Task<bool>(() =>
            {
                try
                {
                    Working = true;
                    // The client id and secret come from the first pair unless the configured
                    // GatewayHost ends with ".com" or ".com/", in which case the second pair is
                    // used. A null host throws here and is handled by the catch below.
                    var clientSecret = "DEV_CLIENT_SECRET";
                    var clientId = "DEV_CLIENT_ID";
                    var GatewayHost = _appConfigManager.Read("GatewayHost");
                    if (GatewayHost.EndsWith(".com/") || GatewayHost.EndsWith(".com"))
                    {
                        clientSecret = "PROD_CLIENT_SECRET";
                        clientId = "PROD_CLIENT_ID";
                    }


                    // The client secret and the password are encoded with the "GATEWKEY" key
                    // before sending; the other fields go as plain text in a URL-encoded body.
                    var gatewayInput = new GatewayInputDto(ServicesEnum.AuthGateway)
                    {
                        action = "oauth/token",
                        privateData = new SortedDictionary<string, string>
                        {
                            {"client_id", clientId},
                            {"client_secret", DesUtils.Encode(clientSecret, "GATEWKEY")},
                            {"grant_type", "password"},
                            {"username", Uid},
                            {"password", DesUtils.Encode(Pwd, "GATEWKEY")}
                        }
                    };
                    var gatewayRes = _httpUtils.UrlencodedInvoke<dynamic>(gatewayInput);
                    if (!gatewayRes.IsOk())
                    {
                        SureButtonText = SureButtonDefaultText;
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return false;
                    }

                    // The token is stored in the shared cache and is not passed to the later
                    // stages directly.
                    _memoryCache.AccessToken = gatewayRes.data.token;

                    // Credentials are persisted only after the token request succeeds, so a
                    // rejected password never overwrites the saved pair.
                    var appConfigManagerInput = new List<string[]>();
                    appConfigManagerInput.Add(new[] {"Uid", DesUtils.Encode(Uid, "LOCALKEY")});
                    appConfigManagerInput.Add(new[] {"Pwd", DesUtils.Encode(Pwd, "LOCALKEY")});
                    _appConfigManager.Write(appConfigManagerInput);

                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error($"LoginWindowViewModel.ExecuteSure Exception:{ex.Message}", ex);
                    Application.Current.ShowError(ex.Message);
                    return false;
                }
                finally
                {
                    Working = false;
                }
            });

            // Without continuation options, each stage runs even if the previous task faulted.
            // Each stage catches everything and returns a bool, so Result normally does not throw;
            // if it did, the catch here would turn it into false.
            loginTask.ContinueWith(loginTaskRet =>
                {
                    try
                    {
                        Working = true;
                        if (!loginTaskRet.Result)
                        {
                            return false;
                        }

                        var gatewayInput4 =
                            new GatewayInputDto(ServicesEnum.TenantGateway)
                            {
                                action = "v1/device/findDeviceUserInfo",
                                privateData = new SortedDictionary<string, string>()
                            };
                        var gatewayRes4 =
                            _httpUtils.UrlencodedInvoke<DeviceReqActiveDto>(gatewayInput4);
                        if (!gatewayRes4.IsOk())
                        {
                            Application.Current.ShowError(gatewayRes4.UserFriendlyException());
                            return false;
                        }

                        // Store and user details from the device lookup are stored in the cache;
                        // the constructor and the activation stage read StoreName and StoreId from
                        // it.
                        _memoryCache.StoreId = gatewayRes4.data.StoreBean.Id;
                        _memoryCache.StoreName = gatewayRes4.data.StoreBean.StoreName;
                        _memoryCache.UserId = gatewayRes4.data.User.UserId;
                        _memoryCache.UserName = gatewayRes4.data.User.UserName;
                        _memoryCache.SureName = gatewayRes4.data.User.SureName;
                        // The plain-text password is kept in memory alongside the user details.
                        _memoryCache.UserPwd = Pwd;


                        return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"LoginWindowViewModel.ExecuteSure Exception:{ex.Message}", ex);
                        Application.Current.ShowError(ex.Message);
                        return false;
                    }
                    finally
                    {
                        Working = false;
                    }
                })
                .ContinueWith(findDeviceUserInfoTaskRet =>
                {
                    try
                    {
                        Working = true;
                        if (!findDeviceUserInfoTaskRet.Result)
                        {
                            return false;
                        }

                        //请求激活
                        if (string.IsNullOrEmpty(_memoryCache.DeviceId))
                        {
                            SureButtonText = "正在请求激活中，请在微喵后台进行激活...";
                            // The request carries the store Id and a newly generated GUID string
                            // as the activation code, so each attempt sends a different code.
                            var aaa = new {
                                StoreId = _memoryCache.StoreId,
                                ActivationCode = Guid.NewGuid().NStr()
                            };
                            var bbb = new GatewayInputDto(ServicesEnum.TenantGateway)
                            {
                                action = "v1/device/sendBindCashiercyc",
                                privateData = new {}
                            };
                            // Sends the same bind request repeatedly, waiting 5 seconds between
                            // tries, until the response carries data.Info. This background thread
                            // is blocked for as long as that takes, and the button shows the
                            // waiting text.
                            var gatewayRes5 = _httpUtils.JsonInvoke<SendBindCashiercycRedDto>(bbb, aaa);
                            while (gatewayRes5?.data?.Info == null)
                            {
                                System.Threading.Thread.Sleep(5000);
                                gatewayRes5 = _httpUtils.JsonInvoke<SendBindCashiercycRedDto>(bbb, aaa);
                            }

                            var deviceDto = gatewayRes5.data.Info;

                            // The device returned by the server is saved locally with the store
                            // taken from the cache. The cache is then refreshed from CommUtils.
                            var deviceEntity = new DeviceEntity()
                            {
                                Id = "0",
                                DeviceId = deviceDto.Id,
                                DeviceName = deviceDto.DeviceName,
                                StoreId = _memoryCache.StoreId,
                                StoreName = _memoryCache.StoreName
                            };
                            _deviceRepository.Insert(deviceEntity);
                            _commUtils.RefreshMemoryCache();
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"LoginWindowViewModel.ExecuteSure Exception:{ex.Message}", ex);
                        Application.Current.ShowError(ex.Message);
                        return false;
                    }
                    finally
                    {
                        // The button text is reset whether activation succeeded, failed or was
                        // skipped.
                        SureButtonText = SureButtonDefaultText;
                        Working = false;
                    }
                })
                .ContinueWith(activeTaskRet =>
                {
                    try
                    {
                        Working = true;
                        if (!activeTaskRet.Result)
                        {
                            return false;
                        }

                        //询当前店铺档口端的路由
                        var gatewayInput2 =
                            new GatewayInputDto(ServicesEnum.MenuGateway)
                            {
                                action = "menu/cashier/routers",
                                privateData = new {}
                            };

                        // Stage 4 loads the cashier routers from the menu gateway into the cache;
                        // an error response ends the chain with false.
                        var gatewayRes2 =
                            _httpUtils.JsonInvoke<RoutersRes[]>(gatewayInput2);
                        if (!gatewayRes2.IsOk())
                        {
                            Application.Current.ShowError(gatewayRes2.UserFriendlyException());
                            return false;
                        }

                        _memoryCache.Routers = gatewayRes2.data;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"LoginWindowViewModel.ExecuteSure Exception:{ex.Message}", ex);
                        Application.Current.ShowError(ex.Message);
                        return false;
                    }
                    finally
                    {
                        Working = false;
                    }
                })
                .ContinueWith(queryStoreInfoTaskRet =>
                {
                    try
                    {
                        Working = true;
                        // The last stage returns nothing, so a failure here simply leaves the
                        // login window open.
                        if (!queryStoreInfoTaskRet.Result)
                        {
                            return;
                        }
                        //查询未完成单
                        var gatewayInput3 =
                            new GatewayInputDto(ServicesEnum.TenantGateway)
                            {
                                action = "v1/unit/findUnComplete",
                                privateData = new {}
                            };

                        // Only the first unfinished unit is kept, or null when the list is empty.
                        var gatewayRes3 =
                            _httpUtils.JsonInvoke<UnitFindUnCompleteResDto[]>(gatewayInput3);
                        if (!gatewayRes3.IsOk())
                        {
                            Application.Current.ShowError(gatewayRes3.UserFriendlyException());
                            return;
                        }

                        _memoryCache.UnitFindUnCompleteResDto = gatewayRes3.data.FirstOrDefault();
                        // Setting DialogResult must happen on the UI thread; setting it to true
                        // closes a window shown as a dialog and reports success to the caller.
                        App.Dispatcher.Invoke(() => { GetView<LoginWindow>().DialogResult = true; });
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"LoginWindowViewModel.ExecuteSure Exception:{ex.Message}", ex);
                        Application.Current.ShowError(ex.Message);
                        return;
                    }
                    finally
                    {
                        Working = false;
                    }
                });

            // Only the first task is started explicitly; each continuation is scheduled when its
            // predecessor finishes.
            loginTask.Start();
        }
    }
}
