/*
 * View model for the activation screen. It takes an agency code and looks it up over HTTP. On
 * success it stores the agency id in GlobalConfig and the registry, then hides itself and shows
 * the DrasaRaVM screen. IsLoading stops SystemLoginCommand from starting a second request until
 * the first one fails or finishes its delayed success step. Each change to AgentCode refreshes
 * IsCanLogin and clears StatusStr.
 */
using System;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace DalviTra
{
    public class PRIVIVELSysConfigVM : BaseVM
    {
        #region instance
        //单例
        private static PRIVIVELSysConfigVM _instance;
        /// <summary>
        /// Instance is created lazily on first access. The public constructor also assigns
        /// _instance, so any later new PRIVIVELSysConfigVM replaces what Instance returns.
        /// </summary>
        public static PRIVIVELSysConfigVM Instance => _instance ?? (_instance = new PRIVIVELSysConfigVM());

        public PRIVIVELSysConfigVM()
        {
            _instance = this;
        }
        #endregion
        private bool _isShow;

        /// <summary>
        /// 是否展示窗体
        /// </summary>
        public bool IsShow
        {
            get => _isShow;
            set
            {
                _isShow = value;
                RaisePropertyChanged("IsShow");
            }
        }

        /// <summary>
        /// 代理编号
        /// </summary>
        private string _agentCode;
        public string AgentCode
        {
            get => _agentCode;
            set
            {
                _agentCode = value;
                RaisePropertyChanged("AgentCode");
                // IsCanLogin has no setter, so bindings learn of its change only through this
                // notification. A null or empty code makes it false.
                RaisePropertyChanged("IsCanLogin");
                StatusStr = string.Empty;
            }
        }
        /// <summary>
        /// 是否可以登录
        /// </summary>
        public bool IsCanLogin
        {
            get
            {
                if (string.IsNullOrEmpty(AgentCode))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// This guard is set before the request and reset on each failure branch and inside the
        /// delayed success callback. Repeated command calls made while a lookup is pending
        /// therefore return at once.
        /// </summary>
        private bool IsLoading;
        private string _statusStr;
        public string StatusStr
        {
            get => _statusStr;
            set
            {
                _statusStr = value;
                RaisePropertyChanged("StatusStr");
            }
        }


        private RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand =
                    new RelayCommand(() =>
                    {
                        Send(CommonEvents.CloseSoftEvent);
                    }));
            }
        }

        private RelayCommand _systemLoginCommand;
        public RelayCommand SystemLoginCommand
        {
            get
            {
                return _systemLoginCommand ?? (_systemLoginCommand =
                    new RelayCommand(() =>
                    {
                        if (IsLoading)
                        {
                            return;
                        }

                        IsLoading = true;
                        TipManager.Tips("正在初始化,请稍后...");

                        HttpHelper.Post(HttpParam.GetAgencyByCdKey(AgentCode), 
                            (json, model) =>
                            {
                                // A response with no data counts as an unknown code. It ends the
                                // attempt without touching GlobalConfig or the registry.
                                if (model.data == null)
                                {
                                    TipManager.Tips("激活编码错误，请重新输入");
                                    IsLoading = false;
                                    return;
                                }

                                var id = json.ToObjectByFast<dynamic>()["id"];

                                GlobalConfig.Agency_Id = Convert.ToInt32(id);
                                // The agency id is stored as a string under
                                // HKEY_CURRENT_USER\Software\DalviTra, value AGENCYID.
                                RegHelper.RegEdit(RegKey.HKEY_CURRENT_USER, @"Software\DalviTra", "AGENCYID", GlobalConfig.Agency_Id.ToString());

                                TipManager.Tips("初始化成功，欢迎您使用!");
                                // IsLoading stays true through the 2000 delay, so the command
                                // cannot run again before the switch to the DrasaRaVM screen.
                                TimerHelper.Deley(2000, () =>
                                {
                                    IsLoading = false;
                                    IsShow = false;
                                    DrasaRaVM.Instance.IsShow = true;
                                });
                            },
                           (error) =>
                            {
                                TipManager.Tips("激活编码错误，请重新输入");
                                IsLoading = false;
                            }, false, true);
                    
                    }));
            }
        }
    }
}
