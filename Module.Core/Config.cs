/*
 * Keeps the client's settings and shared page state. ConfigParam stores string pairs in one JSON
 * file and rereads or rewrites the whole file on every call. GlobalConfig builds the server
 * address on top of ConfigParam and reads the agency number from the registry. PageManager
 * announces page changes through PropertyChanged so a host can follow CurrentPage.
 * PrepareGlobalParams and DalviTraTypeParams hold plain process-wide switches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace DalviTra
{
    /// <summary>
    /// 本地配置，保存在用户应用数据目录下的 JSON 文件中
    /// </summary>
    public static class ConfigParam
    {
        /// <summary>
        /// 配置文件路径
        /// </summary>
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalviTra", "config.json");

        /// <summary>
        /// 取值，没有时返回 null
        /// </summary>
        public static string Get(string key)
        {
            // The file is read and parsed on each call, so a missing file, a missing key and a key
            // stored as null all give null.
            return Load().TryGetValue(key, out string value) ? value : null;
        }

        public static void Set(string key, string value)
        {
            // Whole-file read-modify-write: other keys are kept, and a null value is written as
            // JSON null, which Get then reports like a missing key.
            Dictionary<string, string> values = Load();
            values[key] = value;
            // Creates the folder on the first save, since File.WriteAllText cannot create it.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            // A file holding the JSON literal null gives an empty dictionary. Text that is not
            // valid JSON makes Newtonsoft throw, and that exception reaches the caller of Get or
            // Set.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// 全局配置
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// DataHelper hashes this passphrase into the AES key for saved passwords. If it changes,
        /// text saved under the old value no longer decrypts to the original.
        /// </summary>
        public const string AESKey = "DalviTra.Login.AccountKey";

        /// <summary>
        /// 当前用户的 net_pad_code
        /// </summary>
        public static string NetPadCode = string.Empty;

        /// <summary>
        /// 代理编号：激活时写入注册表，没有时为 0
        /// </summary>
        public static int Agency_Id = int.TryParse(RegHelper.RegRead(RegKey.HKEY_CURRENT_USER, @"Software\DalviTra", "AGENCYID"), out int id) ? id : 0;

        /// <summary>
        /// 服务地址：配置项 server-url，默认 http://localhost:5080/
        /// </summary>
        public static string ServerUrl => ConfigParam.Get("server-url") ?? "http://localhost:5080/";
    }

    public static class PrepareGlobalParams
    {
        /// <summary>
        /// 是否允许拖动窗体
        /// </summary>
        public static bool IsEnableWindowPressMove;
    }

    public enum DalviTraTypeParam
    {
        normal,
        setting
    }

    public class DalviTraTypeParams
    {
        private static DalviTraTypeParams _instance;
        /// <summary>
        /// 获得单例实例对象
        /// </summary>
        public static DalviTraTypeParams Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DalviTraTypeParams();
                return _instance;
            }
        }

        public DalviTraTypeParam DalviTraType { get; set; } = DalviTraTypeParam.normal;
    }

    public enum PageType
    {
        LoginPortalPage,
        ShopPage
    }

    /// <summary>
    /// 当前页面，宿主跟随 CurrentPage 切换
    /// </summary>
    public class PageManager : ObservableObject
    {
        private static PageManager _instance;
        /// <summary>
        /// 获得单例实例对象
        /// </summary>
        public static PageManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PageManager();
                return _instance;
            }
        }

        private PageType _currentPage;
        public PageType CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                // Raised on every assignment, even when the value is unchanged, so listeners such
                // as the example host's title handler run each time.
                RaisePropertyChanged("CurrentPage");
            }
        }
    }
}
