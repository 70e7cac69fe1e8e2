/*
 * Plain data shapes whose lowercase property names match the JSON fields read from the server or
 * saved in the config file.
 */
namespace DalviTra
{
    /// <summary>
    /// 保存的账号，password 为加密后的密码
    /// </summary>
    public class AccountArray
    {
        public string account { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// 滑块验证：图片为 Base64，xwidth、yheight 为滑块位置
    /// </summary>
    public class SlidingCaptcha
    {
        public string target_image { get; set; }
        public string ori_image { get; set; }
        public string captcha_token { get; set; }
        public int xwidth { get; set; }
        public int yheight { get; set; }
    }

    public class TokenModel
    {
        /// <summary>
        /// HttpHelper.Post sends this as the token header while UserInfo.Token holds it.
        /// </summary>
        public string token { get; set; }
        public int user_id { get; set; }
    }

    public class UserModel
    {
        public int user_id { get; set; }
        public string password { get; set; }
        public string net_pad_code { get; set; }
    }
}
