/*
 * Holds the signed-in user and token in static properties, persists them as JSON strings through
 * ConfigParam, and derives per-user globals from them. HttpHelper.Post reads UserInfo.Token on
 * each request. The agency check compares the server's agency list with GlobalConfig.Agency_Id.
 * SensorsInfoManager builds property dictionaries for the analytics client the host assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalviTra
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public static class UserInfo
    {
        public static UserModel User { get; set; }
        public static TokenModel Token { get; set; }
    }

    /// <summary>
    /// 用户信息与 token 的保存
    /// </summary>
    public class UserCommand
    {
        private static UserCommand _instance;
        /// <summary>
        /// 获得单例实例对象
        /// </summary>
        public static UserCommand Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UserCommand();
                return _instance;
            }
        }

        public void ClearToken()
        {
            // Clears both the in-memory and the saved copy. The stored null reads back from
            // ConfigParam.Get as null, the same as never saved.
            UserInfo.Token = null;
            ConfigParam.Set("token", null);
        }

        public void SaveUserInfo(UserModel user)
        {
            // Only persists the user; UserInfo.User is not changed here, and SaveToken likewise
            // leaves UserInfo.Token alone.
            ConfigParam.Set("user-info", JsonConvert.SerializeObject(user));
        }

        public void SaveToken(TokenModel token)
        {
            ConfigParam.Set("token", JsonConvert.SerializeObject(token));
        }
    }

    public static class UserDataUpdataManager
    {
        /// <summary>
        /// 更新当前用户的 net_pad_code
        /// </summary>
        public static void Updata()
        {
            // A null user or a null code gives an empty string.
            GlobalConfig.NetPadCode = UserInfo.User?.net_pad_code ?? string.Empty;
        }

        /// <summary>
        /// 查询账号所属代理，回答 GlobalConfig.Agency_Id 是否在其中
        /// </summary>
        public static void GetAccounTagencyList(Action<bool> result)
        {
            // Sent with the token. On success, data is parsed as a JSON array, and the answer is
            // true when any element's id equals Agency_Id: ids [1, 2] with Agency_Id 2 gives true.
            // A failed request answers false.
            HttpHelper.Post(HttpParam.GetAccountAgencyList(),
                (json, model) => result(JArray.Parse(json).Any(agency => agency.Value<int>("id") == GlobalConfig.Agency_Id)),
                error => result(false));
        }
    }

    /// <summary>
    /// 统计埋点
    /// </summary>
    public static class SensorsInfoManager
    {
        /// <summary>
        /// 统计客户端，由宿主设置
        /// </summary>
        public static SensorsHelp SensorsHelp;

        /// <summary>
        /// user must not be null; labels and groups are stored as given.
        /// </summary>
        public static Dictionary<string, object> GetUserInfo(UserModel user, List<string> labels, List<string> groups)
        {
            return new Dictionary<string, object>
            {
                { "user_id", user.user_id },
                { "net_pad_code", user.net_pad_code },
                { "labels", labels },
                { "groups", groups }
            };
        }

        public static Dictionary<string, object> GetLoginInfo(string eventName, bool isSuccess, string failReason)
        {
            return new Dictionary<string, object>
            {
                { "event", eventName },
                { "is_success", isSuccess },
                { "fail_reason", failReason }
            };
        }
    }

    /// <summary>
    /// 登录模块：宿主通过 MEF 按名称 IloginManager 取得
    /// </summary>
    public interface IloginManager
    {
        UserControl GetLoginPage();

        UserControl GetSubPage(string subKey);

        void LoginDialog(Action<bool> finish);
    }
}
