/*
 * Routes messages between view models, controls and the host through the MvvmLight default
 * messenger. It uses one message type, MsgBase, and tells channels apart by string token;
 * LoginEvents and CommonEvents hold the tokens.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace DalviTra
{
    /// <summary>
    /// 视图模型基类
    /// </summary>
    public class BaseVM : ViewModelBase
    {
        /// <summary>
        /// 发送消息
        /// </summary>
        public void Send(string token, object param = null)
        {
            MessengerHelper.Send(token, param);
        }
    }

    /// <summary>
    /// 消息：携带 Send 时给出的参数
    /// </summary>
    public class MsgBase
    {
        public object Param { get; set; }
    }

    /// <summary>
    /// 按字符串令牌收发消息
    /// </summary>
    public static class MessengerHelper
    {
        public static void Register(object recipient, string token, Action<MsgBase> action)
        {
            // action only receives Send calls with an equal token, so two events sharing a token
            // value would reach each other's handlers.
            Messenger.Default.Register(recipient, token, action);
        }

        public static void Send(string token, object param = null)
        {
            // Every recipient registered under this token receives the same MsgBase instance.
            Messenger.Default.Send(new MsgBase { Param = param }, token);
        }
    }

    /// <summary>
    /// 登录相关消息
    /// </summary>
    public static class LoginEvents
    {
        public const string TabKeyEvent = "Login.TabKeyEvent";
        public const string LogOut = "Login.LogOut";
        public const string LoginCommand = "Login.LoginCommand";
        public const string LoginSuccess = "Login.LoginSuccess";
    }

    /// <summary>
    /// 通用消息
    /// </summary>
    public static class CommonEvents
    {
        public const string ExitApp = "Common.ExitApp";
        public const string CloseSoftEvent = "Common.CloseSoftEvent";
    }
}
