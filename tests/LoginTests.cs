/*
 * Runs DrasaRaVM's login steps against an in-process server from ApiServer.Create on a free
 * loopback port, with a fresh temporary config file for each test. ConfigParam, GlobalConfig,
 * UserInfo and PageManager are process-wide, so tests run one at a time and each test sets the
 * globals it depends on. Results arrive through asynchronous callbacks, so tests poll with
 * WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DalviTra;
using DalviTra.Stubs;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviTra.Tests
{
    /// <summary>
    /// The login panel's jobs, through DrasaRaVM, against the stand-in server on a loopback port.
    /// </summary>
    public class LoginTests : IDisposable
    {
        private readonly WebApplication server;

        public LoginTests()
        {
            // A new folder per test keeps tests off the user's real config; ConfigParam reads
            // FilePath on every call, so the change takes effect at once.
            ConfigParam.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config.json");
            // Passing --urls overrides ApiServer's default address. Port 0 lets the OS choose a
            // free port, and server.Urls reports the real one only after StartAsync.
            server = ApiServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            // The trailing slash is needed because HttpHelper appends the endpoint path directly.
            ConfigParam.Set("server-url", server.Urls.First() + "/");
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
            Directory.Delete(Path.GetDirectoryName(ConfigParam.FilePath), true);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Fails the test if the condition is not met within 10 seconds.
            Assert.True(SpinWait.SpinUntil(done, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void LoginCommandChecksInputBeforeAnyRequest()
        {
            DrasaRaVM vm = new DrasaRaVM();
            vm.LoginCommand.Execute(null);
            Assert.Equal("请输入用户名", vm.Account.Alert);
            Assert.True(vm.Account.ShowAlert);

            vm.Account.Text = "13800000001";
            vm.LoginCommand.Execute(null);
            Assert.Equal("请输入密码", vm.Password.Alert);
            // The input checks refused before the loading state was entered.
            Assert.False(vm.IsLoading);
        }

        /// <summary>
        /// Fetches a puzzle as DrasaRaVM.GetSlidingCaptcha does (that method also builds WPF images, which can't load
        /// here), puts its token and place on a new view model and passes the captcha.
        /// </summary>
        private static DrasaRaVM ValidatedViewModel()
        {
            SlidingCaptcha captcha = null;
            HttpHelper.Post(HttpParam.GetSlidingCaptcha(), (json, model) => captcha = model.GetData<SlidingCaptcha>(), error => { });
            WaitFor(() => captcha != null);
            DrasaRaVM vm = new DrasaRaVM { Captcha_Token = captcha.captcha_token, Target_X = captcha.xwidth, Target_Y = captcha.yheight };
            vm.ValidateSlidingCaptcha();
            WaitFor(() => vm.isValidate);
            return vm;
        }

        [Fact]
        public void LoginWithRememberPasswordOpensShopPage()
        {
            // PageManager keeps its page between tests, so it is reset here; otherwise the wait
            // below could pass at once.
            PageManager.Instance.CurrentPage = PageType.LoginPortalPage;
            // Agency_Id is static and may be left over from another test, so each test sets the
            // agency it expects.
            GlobalConfig.Agency_Id = 2;
            DrasaRaVM vm = ValidatedViewModel();
            vm.Account.Text = "13800000001";
            vm.Password.Text = "123456";
            vm.IfRememberPassword = true;

            vm.LoginCommand.Execute(null);

            WaitFor(() => PageManager.Instance.CurrentPage == PageType.ShopPage);
            Assert.Equal(1, UserInfo.User.user_id);
            Assert.Equal("NP-0001", GlobalConfig.NetPadCode);
            Assert.Equal("13800000001", ConfigParam.Get("last-phone"));
            // The saved password is stored encrypted under GlobalConfig.AESKey, so it is read back
            // through AesDecrypt.
            Assert.Equal("123456", DataHelper.AesDecrypt(ConfigParam.Get("last-password"), GlobalConfig.AESKey));
            Assert.Equal("13800000001", JsonConvert.DeserializeObject<List<AccountArray>>(ConfigParam.Get("account-array"))[0].account);
        }

        [Fact]
        public void NextStartWithoutRememberPasswordRestoresAccountOnly()
        {
            ConfigParam.Set("last-phone", "13800000002");
            ConfigParam.Set("last-remember", "0");
            // Config is written directly, in the state a previous run without "remember password"
            // would leave it.
            ConfigParam.Set("account-array", JsonConvert.SerializeObject(new[] { new AccountArray { account = "13800000002", password = "" } }));

            DrasaRaVM vm = new DrasaRaVM();
            vm.ResetAccountAndPassword();

            Assert.Equal("13800000002", vm.Account.Text);
            Assert.Equal("", vm.Password.Text);
            Assert.False(vm.IfRememberPassword);

            // A saved account list that can't be read leaves no account pool; the account is restored all the same.
            ConfigParam.Set("account-array", "not json");
            DrasaRaVM unreadable = new DrasaRaVM();
            unreadable.ResetAccountAndPassword();
            Assert.Equal("13800000002", unreadable.Account.Text);
        }

        [Fact]
        public void AccountOutsideTheActivatedAgencyIsRefused()
        {
            GlobalConfig.Agency_Id = 2;
            DrasaRaVM vm = ValidatedViewModel();
            string refused = null;
            // Logs in an account the test treats as outside agency 2, then expects GetUserInfo's
            // fail callback to carry the refusal message.
            vm.LoginRequest("13800000002", "abcdef", token => vm.GetUserInfo((user, isDone) => { }, msg => refused = msg));
            WaitFor(() => refused != null);
            Assert.Equal("该账号没有权限，请联系管理员！", refused);
        }

        [Fact]
        public void PostSendsRejectionsAndMissingDataToFail()
        {
            string rejected = null;
            string missing = null;
            ResponseModel allowed = null;
            // The three requests run at once. An unknown puzzle token gives a nonzero code, so
            // fail gets the server's msg.
            HttpHelper.Post(HttpParam.ValidateSlidingCaptcha("no-such-puzzle", 0), (json, model) => { }, error => rejected = error);
            // Sent without a token; an unknown cd key returns code 0 with null data, which goes to
            // fail. msg is an empty string there, which is still non-null for the wait.
            HttpHelper.Post(HttpParam.GetAgencyByCdKey("999999"), (json, model) => { }, error => missing = error, false);
            // Same request with allowNullData set, so success runs and the model keeps its null
            // data.
            HttpHelper.Post(HttpParam.GetAgencyByCdKey("999999"), (json, model) => allowed = model, error => { }, false, true);
            WaitFor(() => rejected != null && missing != null && allowed != null);
            Assert.Equal("验证失败", rejected);
            Assert.Null(allowed.data);
        }
    }
}
