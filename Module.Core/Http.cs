/*
 * Sends each API call as a JSON POST and turns the server's code/msg/data envelope into a success
 * or fail callback. HttpParam supplies the path and body for each endpoint. Post joins the path to
 * GlobalConfig.ServerUrl, adds UserInfo.Token as a header and unwraps ResponseModel, and
 * GetPostData converts data to a typed object.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalviTra
{
    /// <summary>
    /// 接口请求
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// A single client reused for every request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// 网络是否可用
        /// </summary>
        public static bool IfNetworkReachable => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>
        /// POST 到 ServerUrl + 路径。success 得到 data 的 JSON 文本和应答；fail 得到 code != 0 时服务端的 msg，或错误信息。
        /// 回调回到调用方线程。withToken：持有 token 时放入请求头；allowNullData：code 为 0 而 data 为 null 时仍算成功。
        /// </summary>
        public static async void Post(HttpParam param, Action<string, ResponseModel> success, Action<string> fail, bool withToken = true, bool allowNullData = false)
        {
            ResponseModel model;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GlobalConfig.ServerUrl + param.Path)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(param.Body), Encoding.UTF8, "application/json")
                };
                if (withToken && UserInfo.Token?.token != null)
                    request.Headers.Add("token", UserInfo.Token.token);
                HttpResponseMessage response = await client.SendAsync(request);
                // A non-2xx status throws here, so fail receives the exception message rather than
                // a server msg.
                response.EnsureSuccessStatusCode();
                model = JsonConvert.DeserializeObject<ResponseModel>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                fail?.Invoke(e.Message);
                return;
            }
            // Runs outside the try, so an exception from success escapes this async void method
            // instead of reaching fail. For example, a response with code 0 and null data goes to
            // fail with msg, unless allowNullData is set, in which case success gets the JSON text
            // "null".
            if (model.code != 0 || (model.data == null && !allowNullData))
                fail?.Invoke(model.msg);
            else
                success?.Invoke(JsonConvert.SerializeObject(model.data), model);
        }

        /// <summary>
        /// Post，成功时把 data 转为 T
        /// </summary>
        public static void GetPostData<T>(HttpParam param, Action<T> success, Action<string> fail)
        {
            // Uses the defaults, so the token is sent and null data goes to fail rather than
            // giving success a default(T).
            Post(param, (json, model) => success(model.GetData<T>()), fail);
        }
    }

    /// <summary>
    /// 接口路径与请求体
    /// </summary>
    public class HttpParam
    {
        public string Path { get; }
        public object Body { get; }

        private HttpParam(string path, object body)
        {
            Path = path;
            Body = body;
        }

        public static HttpParam GetSlidingCaptcha() => new HttpParam("captcha/get", new { });

        /// <summary>
        /// Anonymous member names become JSON keys, so this body is sent as
        /// {"captcha_token":…,"x":…}.
        /// </summary>
        public static HttpParam ValidateSlidingCaptcha(string captchaToken, int x) => new HttpParam("captcha/check", new { captcha_token = captchaToken, x });

        public static HttpParam LoginRequest(string username, string password, int x, string captchaToken) => new HttpParam("user/login", new { username, password, x, captcha_token = captchaToken });

        public static HttpParam GetUserInfo() => new HttpParam("user/info", new { });

        public static HttpParam GetAccountAgencyList() => new HttpParam("user/agencies", new { });

        public static HttpParam GetAgencyByCdKey(string code) => new HttpParam("agency/cdkey", new { cd_key = code });
    }

    /// <summary>
    /// 接口应答
    /// </summary>
    public class ResponseModel
    {
        public int code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }

        /// <summary>
        /// Round-trips through JToken to map, for example, {"token":"t","user_id":1} onto
        /// TokenModel by property name. Null data gives default(T): null for classes, 0 for int.
        /// </summary>
        public T GetData<T>() => data == null ? default(T) : JToken.FromObject(data).ToObject<T>();
    }

    public static class JsonExtensions
    {
        public static T ToObjectByFast<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
