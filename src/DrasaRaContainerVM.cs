/*
 * Chooses which of two views is visible: when the current user's registry holds a non-empty
 * AGENCYID value under Software\DalviTra, the login view model is shown and the system
 * configuration view hidden, otherwise the reverse. Both IsShow flags are set together in each
 * branch, so exactly one of them is true after Init.
 */
namespace DalviTra
{
    public class DrasaRaContainerVM: BaseVM
    {
        #region 单例
        private static DrasaRaContainerVM _instance;
        /// <summary>
        /// 获得单例实例对象
        /// </summary>
        public static DrasaRaContainerVM Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DrasaRaContainerVM();
                return _instance;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public DrasaRaContainerVM()
        {
            // Each construction replaces the shared instance, so Instance returns the most
            // recently built object.
            _instance = this;
        }
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            if (CheckRegeditMethod())
            {
                PRIVIVELSysConfigVM.Instance.IsShow = false;
                DrasaRaVM.Instance.IsShow = true;
            }
            else
            {
                PRIVIVELSysConfigVM.Instance.IsShow = true;
                DrasaRaVM.Instance.IsShow = false;
            }
        }

        /// <summary>
        /// 检测注册表方法
        /// </summary>
        /// <returns></returns>
        private bool CheckRegeditMethod()
        {
            if (string.IsNullOrEmpty(RegHelper.RegRead(RegKey.HKEY_CURRENT_USER, "Software\\DalviTra", "AGENCYID")))
                return false;
            return true;
        }
    }
}
