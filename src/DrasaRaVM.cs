/*
 * Drives the login screen: it restores remembered accounts from stored configuration, fetches and
 * checks a sliding captcha, and sends credentials together with the captcha token and the rounded
 * slider x position. Init clears the previous session, reloads saved accounts and requests a fresh
 * captcha. LoginCommand validates input and runs ToLogin, which chains LoginRequest and
 * GetUserInfo through callbacks. A successful login stores the last phone, an optional encrypted
 * password and a recent-account list of at most five entries, then switches to the shop page only
 * when the agency list check passes. Failed captcha checks, login requests and user-info lookups
 * each request a new captcha.
 */
namespace DalviTra
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media;
    using GalaSoft.MvvmLight.Command;
    using Newtonsoft.Json;

    /// <summary>
    /// 登录页面VM
    /// </summary>
    public class DrasaRaVM : BaseVM
    {
        private static DrasaRaVM _instance;
        /// <summary>
        /// 获得单例实例对象
        /// </summary>
        public static DrasaRaVM Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DrasaRaVM();
                return _instance;
            }
        }

        /// <summary>
        /// Set by the container view model's Init, which shows either this login view or the
        /// configuration view.
        /// </summary>
        private bool _isShow;
        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set
            {
                _isShow = value;
                RaisePropertyChanged("IsShow");
            }
        }

        /// <summary>
        /// Rebuilt from the "account-array" JSON on each ResetAccountAndPassword; when that entry
        /// is missing the previous list is kept.
        /// </summary>
        private ObservableCollection<AccountArray> _accountDataItem;
        /// <summary>
        /// 账号池
        /// </summary>
        public ObservableCollection<AccountArray> AccountDataItem
        {
            get { return _accountDataItem; }
            set
            {
                _accountDataItem = value;
                RaisePropertyChanged("AccountDataItem");
            }
        }

        private AccountArray _selectAccount;
        /// <summary>
        /// 被选账号
        /// </summary>
        public AccountArray SelectAccount
        {
            get { return _selectAccount; }
            set
            {
                // Picking a saved account fills the password box by decrypting that entry's stored
                // password; entries saved without remember-password hold an empty string, and a
                // null decrypt result falls back to an empty string.
                _selectAccount = value;
                if (value != null)
                    Password.Text = DataHelper.AesDecrypt(value.password, GlobalConfig.AESKey) ?? "";
                else
                {
                    // A null selection is stored but returns before any change notification, and
                    // the password text is left as it was.
                    return;
                }

                RaisePropertyChanged("SelectAccount");
            }
        }

        private bool _ifRememberPassword;

        /// <summary>
        /// Text holds the typed value; Alert is set to a per-field message when validation or login
        /// fails.
        /// </summary>
        TextHintModel account = new TextHintModel();

        /// <summary>
        /// 账户
        /// </summary>
        public TextHintModel Account
        {
            get { return account; }
            set
            {
                account = value;
                RaisePropertyChanged("Account");
            }
        }

        TextHintModel password = new TextHintModel();

        /// <summary>
        /// 密码
        /// </summary>
        public TextHintModel Password
        {
            get { return password; }
            set
            {
                password = value;
                RaisePropertyChanged("Password");
            }
        }

        /// <summary>
        /// General message area for network, captcha and login failures; every AlertDelay call in
        /// this class passes 3000 ms.
        /// </summary>
        TextHintModel hintMsg = new TextHintModel();

        /// <summary>
        /// 提示信息
        /// </summary>
        public TextHintModel HintMsg
        {
            get { return hintMsg; }
            set
            {
                hintMsg = value;
                RaisePropertyChanged("HintMsg");
            }
        }

        /// <summary>
        /// 记住密码
        /// </summary>
        public bool IfRememberPassword
        {
            get { return _ifRememberPassword; }
            set
            {
                _ifRememberPassword = value;
                RaisePropertyChanged("IfRememberPassword");
                // Unchecking is written to storage at once as last-remember "0", while checking is
                // only persisted by ToLogin after a token arrives.
                if (!value)
                {
                    ConfigParam.Set("last-remember", "0");
                }
            }
        }

        private bool _loginUnLock = true;
        private RelayCommand _loginCommand;

        #region 命令
        /// <summary>
        /// 登录
        /// </summary>
        public RelayCommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand = new RelayCommand(
                    () =>
                    {
                        // Checks run in order: empty user name, empty password, then network
                        // reachability; the first failure sets its message and stops, so one click
                        // yields at most one message. Input made only of whitespace counts as
                        // empty because it is trimmed.
                        if (string.IsNullOrEmpty(Account.Text.Trim()))
                        {
                            Account.Alert = "请输入用户名";
                            ShowAlert(Account.Alert);
                            return;
                        }
                        if (string.IsNullOrEmpty(Password.Text.Trim()))
                        {
                            Password.Alert = "请输入密码";
                            ShowAlert(Password.Alert);
                            return;
                        }
                        if (!HttpHelper.IfNetworkReachable)
                        {
                            HintMsg.AlertDelay("", 3 * 1000);
                            ShowAlert("当前没有网络!");
                            return;
                        }
                        // IsLoading is cleared again by ToLogin's failure callbacks and by its
                        // user-info success callback.
                        IsLoading = true;
                        ToLogin(Account.Text.Trim(), Password.Text.Trim());
                    }));
            }
        }

        void ShowAlert(string Message)
        {
            // Pop-up tips appear only in the setting mode; in other modes the message is dropped
            // here and only the field or hint alert set by the caller remains.
            if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.setting)
            {
                TipManager.Tips(Message);
            }
        }



        private RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                    () =>
                    {
                        // Closing the login screen broadcasts the app-exit event instead of just
                        // hiding the view.
                        Send(CommonEvents.ExitApp);
                    }));
            }
        }

        #endregion

        public DrasaRaVM()
        {
            // Constructing another instance makes it the one Instance returns.
            _instance = this;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Tears down any earlier session first: broadcasts log-out, zeroes the cached user id,
            // empties the net pad code and clears the stored token, so the next login starts from
            // empty state. Accounts are restored before the captcha request, and any auto-login
            // queued by the restore runs later through the dispatcher.
            MessengerHelper.Send(LoginEvents.LogOut);
            if (UserInfo.User != null) UserInfo.User.user_id = 0;
            GlobalConfig.NetPadCode = string.Empty;
            UserCommand.Instance.ClearToken();

            ResetAccountAndPassword();
            GetSlidingCaptcha();
        }

        /// <summary>
        /// 重置账户密码
        /// </summary>
        public void ResetAccountAndPassword()
        {
            string data = ConfigParam.Get("account-array");
            if (data != null)
            {
                try
                {
                    // JSON that fails to parse leaves an existing list empty, or null if none was
                    // ever loaded.
                    AccountDataItem = new ObservableCollection<AccountArray>(JsonConvert.DeserializeObject<List<AccountArray>>(data));
                }
                catch
                {
                    AccountDataItem?.Clear();
                }
            }
            string lastPhone = ConfigParam.Get("last-phone");
            if (!string.IsNullOrEmpty(lastPhone))
            {
                Account.Text = lastPhone;
                // When a saved account matches, its stored password is decrypted into the box; the
                // branches below then overwrite it with last-password or clear it. With no match
                // the selection is null and nothing else changes.
                SelectAccount = AccountDataItem?.FirstOrDefault(e => e.account == lastPhone);
                // "1" is only written by ToLogin when remember-password was checked at a
                // successful token request.
                if (ConfigParam.Get("last-remember") == "1")
                {
                    IfRememberPassword = true;
                    string pwd = ConfigParam.Get("last-password");
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        Password.Text = DataHelper.AesDecrypt(pwd, GlobalConfig.AESKey) ?? "";
                        // The login trigger is queued through the dispatcher, so it runs on a
                        // later pass instead of in the middle of this restore, and sends the
                        // password model with the LoginCommand event.
                        DispatcherHelper.BeginInvoke(new Action(() =>
                        {
                            Send(LoginEvents.LoginCommand, Password);
                        }));
                    }
                }
                else
                {
                    IfRememberPassword = false;
                    Password.Text = string.Empty;
                }
            }
            else
            {
                // With no last phone stored, the password box is left untouched.
                IfRememberPassword = false;
            }
        }

        /// <summary>
        /// 登录是否解锁
        /// </summary>
        public bool LoginUnLock
        {
            get { return _loginUnLock; }
            set
            {
                _loginUnLock = value;
                RaisePropertyChanged("LoginUnLock");
            }
        }

        /// <summary>
        /// Both captcha images are decoded from base64 by GetSlidingCaptcha and set to null by
        /// Clear.
        /// </summary>
        private ImageSource _target_image;
        /// <summary>
        /// 滑块验证 - 正面
        /// </summary>
        public ImageSource Target_Image
        {
            get { return _target_image; }
            set
            {
                _target_image = value;
                RaisePropertyChanged("Target_Image");
            }
        }

        private ImageSource _ori_image;
        /// <summary>
        /// 滑块验证 - 背面
        /// </summary>
        public ImageSource Ori_Image
        {
            get { return _ori_image; }
            set
            {
                _ori_image = value;
                RaisePropertyChanged("Ori_Image");
            }
        }

        /// <summary>
        /// Starts from the server's xwidth; ValidateSlidingCaptcha and LoginRequest send it rounded
        /// to an integer, e.g. 87.6 formats as "88" and parses to 88.
        /// </summary>
        private double _target_x;
        /// <summary>
        /// 滑块验证 - x坐标
        /// </summary>
        public double Target_X
        {
            get { return _target_x; }
            set
            {
                _target_x = value;
                RaisePropertyChanged("Target_X");
            }
        }

        private double _target_y;
        /// <summary>
        /// 滑块验证 - y坐标
        /// </summary>
        public double Target_Y
        {
            get { return _target_y; }
            set
            {
                _target_y = value;
                RaisePropertyChanged("Target_Y");
            }
        }

        /// <summary>
        /// Replaced on each captcha fetch, emptied by Clear, and sent with both validation and
        /// login.
        /// </summary>
        private string _captcha_Token;
        /// <summary>
        /// 滑块验证 - Token
        /// </summary>
        public string Captcha_Token
        {
            get { return _captcha_Token; }
            set
            {
                _captcha_Token = value;
                RaisePropertyChanged("Captcha_Token");
            }
        }

        private bool _isValidate;
        /// <summary>
        /// 是否通过滑块验证
        /// </summary>
        public bool isValidate
        {
            get { return _isValidate; }
            set
            {
                _isValidate = value;
                RaisePropertyChanged("isValidate");
                // IsCanLogin is raised as well, so bindings that depend on the validation state
                // refresh with it.
                RaisePropertyChanged("IsCanLogin");
            }
        }

        private bool isLoading = false;
        /// <summary>
        /// 是否加载中
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 获取滑块认证验证
        /// </summary>
        public void GetSlidingCaptcha()
        {
            // Clearing first means no stale image, token or passed validation survives while the
            // request runs; if populating the fields throws, for example on a null data object,
            // the cleared state is restored, and a request error does the same.
            Clear();
            HttpHelper.Post(HttpParam.GetSlidingCaptcha(),
                (json, model) =>
                {
                    SlidingCaptcha data = model.GetData<SlidingCaptcha>();
                    try
                    {
                        LoginUnLock = true;
                        Target_Image = ImageConvertHelper.Base64ToBitmapImage(data.target_image);
                        Ori_Image = ImageConvertHelper.Base64ToBitmapImage(data.ori_image);
                        Captcha_Token = data.captcha_token;
                        Target_X = data.xwidth;
                        Target_Y = data.yheight;
                    }
                    catch (Exception)
                    {
                        Clear();
                    }
                },
                (error) =>
                {
                    Clear();
                });
        }

        /// <summary>
        /// 验证滑块认证
        /// </summary>
        /// <param name="action"></param>
        public void ValidateSlidingCaptcha(Action action = null)
        {
            // IsLoading is shared with login, so while either request is running the call returns
            // at once and action is not run.
            if (IsLoading)
                return;
            IsLoading = true;
            // The rounded slider x is sent with the token of the current captcha.
            HttpHelper.Post(HttpParam.ValidateSlidingCaptcha(Captcha_Token, int.Parse(Target_X.ToString("0"))),
                (json, model) =>
                {
                    IsLoading = false;
                    // Success only marks validation as passed; the token and coordinates stay in
                    // place for the login request.
                    isValidate = true;
                },
                (error) =>
                {
                    HintMsg.AlertDelay("", 3 * 1000);
                    ShowAlert("验证失败，请重新操作");
                    IsLoading = false;
                    // A failed check throws this captcha away and fetches a new one.
                    GetSlidingCaptcha();
                });
            // action runs once Post has returned, whichever callback fires, but never when the
            // loading guard above returned early.
            if (action != null)
                action.Invoke();
        }

        private void Clear()
        {
            // Brings the captcha back to its pre-fetch state; setting isValidate to false also
            // refreshes IsCanLogin.
            LoginUnLock = true;
            Target_Image = null;
            Ori_Image = null;
            Captcha_Token = string.Empty;
            Target_X = 0;
            Target_Y = 0;
            isValidate = false;
        }

        /// <summary>
        /// 登录操作
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userPass"></param>
        private void ToLogin(string userName, string userPass)
        {
            LoginRequest(userName, userPass,
               (token) =>
               {
                   // These settings are written as soon as a token arrives, before the user-info
                   // and permission check, so they stay stored even if that check fails.
                   ConfigParam.Set("last-phone", userName);
                   //记住密码
                   if (IfRememberPassword)
                   {
                       ConfigParam.Set("last-remember", "1");
                       ConfigParam.Set("last-password", DataHelper.AesEncrypt(userPass, GlobalConfig.AESKey));
                   }
                   else
                   {
                       ConfigParam.Set("last-remember", "0");
                       ConfigParam.Set("last-password", "");
                   }

                   //保存账号简易信息
                   List<AccountArray> accounts = new List<AccountArray>();
                   // The stored list is read afresh instead of using AccountDataItem; JSON that
                   // fails to parse is ignored, the list starts empty and then overwrites the
                   // stored entry.
                   string data = ConfigParam.Get("account-array");
                   if (data != null)
                   {
                       try
                       {
                           accounts = JsonConvert.DeserializeObject<List<AccountArray>>(data);
                       }
                       catch { }
                   }

                   // Accounts match on the exact string. A new account goes to the front and the
                   // list is capped at five: with five stored, inserting makes six and the last,
                   // oldest entry is removed. A known account moves to the front with its password
                   // refreshed, or blanked when remember is off.
                   var _data = accounts.Find(e => e.account == userName);
                   if (_data == null)
                   {
                       AccountArray account = new AccountArray();
                       account.account = userName;
                       account.password = IfRememberPassword ? DataHelper.AesEncrypt(userPass, GlobalConfig.AESKey) : "";
                       accounts.Insert(0, account);
                       if (accounts.Count > 5)
                           accounts.RemoveAt(accounts.Count - 1);
                   }
                   else
                   {
                       accounts.Remove(_data);
                       accounts.Insert(0, _data);
                       _data.password = IfRememberPassword ? DataHelper.AesEncrypt(userPass, GlobalConfig.AESKey) : "";
                   }

                   // AccountDataItem is not updated here; the new list is loaded on the next
                   // ResetAccountAndPassword.
                   ConfigParam.Set("account-array", JsonConvert.SerializeObject(accounts));

                   //调用接口
                   GetUserInfo((user, isDone) =>
                   {
                       // In the shown GetUserInfo, success is only called with true, after the
                       // agency check passes. The typed password is copied onto the user model
                       // after SaveUserInfo has already run.
                       IsLoading = false;
                       user.password = userPass;
                       //管理权限判断
                       if (isDone)
                       {
                           // Broadcasts success, switches to the shop page and sends analytics for
                           // the user and the login click.
                           MessengerHelper.Send(LoginEvents.LoginSuccess);
                           PageManager.Instance.CurrentPage = PageType.ShopPage;
                           SensorsInfoManager.SensorsHelp?.SendUserInfo(SensorsInfoManager.GetUserInfo(UserInfo.User, new List<string>(), new List<string>()));
                           SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("点击登录",true,""));

                       }
                   },
                   (msg) =>
                   {
                       IsLoading = false;
                       HintMsg.AlertDelay(msg, 3 * 1000);
                       ShowAlert(msg);
                       // A failed user-info lookup, including the no-permission case, also asks
                       // for a new captcha.
                       GetSlidingCaptcha();

                       SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("点击登录",false,msg));
                   });
               },
               (msg) =>
               {
                   // Hides any earlier hint, then routes the server message: the exact text for an
                   // unregistered account goes to the account alert, the exact text for a wrong
                   // user name or password goes to the password alert, and anything else shows in
                   // the hint area for three seconds.
                   HintMsg.ShowAlert = false;
                   IsLoading = false;
                   switch (msg)
                   {
                       case "账户未注册":
                           Account.Alert = "账户未注册！";
                           ShowAlert(Account.Alert);
                           break;
                       case "用户名密码错误":
                           Password.Alert = "密码错误！";
                           ShowAlert(Password.Alert);
                           break;
                       default:
                           HintMsg.AlertDelay(msg, 3 * 1000);
                           ShowAlert(msg);
                           break;
                   }
                   GetSlidingCaptcha();
                   SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("点击登录", false, msg));
               });
        }

        /// <summary>
        /// 登录请求
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="success">成功</param>
        /// <param name="fail">失败</param>
        public void LoginRequest(string username, string password, Action<TokenModel> success = null, Action<string> fail = null)
        {
            // Credentials are sent with the rounded slider x and the current captcha token. The
            // token is stored in UserInfo.Token before success runs; GetUserInfo later writes the
            // user id into that same object.
            HttpHelper.Post(HttpParam.LoginRequest(username, password,
                   int.Parse(Target_X.ToString("0")),
                   Captcha_Token),
                (json, model) =>
                {
                    TokenModel data = model.GetData<TokenModel>();
                    UserInfo.Token = data;
                    if (success != null) success(data);
                },
                (error) =>
                {
                    if (fail != null) fail(error);
                    GetSlidingCaptcha();
                });
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="success"></param>
        /// <param name="fail"></param>
        public void GetUserInfo(Action<UserModel, bool> success = null, Action<string> fail = null)
        {
            HttpHelper.GetPostData(HttpParam.GetUserInfo(),
                (UserModel user) =>
                {
                    // Caches the user, logs analytics in with its id, copies the id into the
                    // stored token and starts a user data refresh before the agency check.
                    UserInfo.User = user;
                    SensorsInfoManager.SensorsHelp?.Login(user.user_id.ToString());
                    UserInfo.Token.user_id = user.user_id;
                    UserDataUpdataManager.Updata();
                    UserDataUpdataManager.GetAccounTagencyList((result) =>
                    {
                        // Only a true agency result saves the user and token and reports success;
                        // false goes to fail with the no-permission message, and request errors
                        // pass straight to fail.
                        if (result)
                        {
                            UserCommand.Instance.SaveUserInfo(UserInfo.User);
                            UserCommand.Instance.SaveToken(UserInfo.Token);
                            success?.Invoke(user, true);
                        }
                        else
                            fail?.Invoke("该账号没有权限，请联系管理员！");
                    });
                }, fail);
        }

    }
}
