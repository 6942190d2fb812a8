/*
 * Lists the three sharing platforms and the contract a sharing account implements. The contract
 * covers bind and login flags and account details, login given a NavigationService, and sending a
 * ShareData. It also covers saving, loading and clearing the user, plus events that report send
 * and user-info results. Because it extends INotifyPropertyChanged, an implementation can be bound
 * to views directly.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;
using Sina.Weibo.Model;
using TencentWeiboSDK;
using Renren.SDK;
using Microsoft.Phone.Controls;

namespace BRIVITRO
{
    //平台标记
    public enum Platform
    {
        Sina,//新浪
        QQ,//腾讯
        RENREN,//人人
    }

    #region 分享成功事件段
    public interface ShareInterface : INotifyPropertyChanged
    {
        bool IsBind { get; set; }//是否已经绑定
        bool IsLogin { get; set; }//是否已经登录

        string Description { get; set; }//描述
        string Account { get; set; }//账号
        string Image { get; }
        string Image_small { get; }
        #region 事件
        event EventHandler<ShareCompletedEventArgs> SendCompleted;
        event EventHandler<ShareCompletedEventArgs> GetUInfoCompleted;
        #endregion
        void Login(System.Windows.Navigation.NavigationService navigationService);
        void Send(ShareData data);
        bool Save();//保存信息
        bool Load();//从文件加载信息
        void ClearUser();
        void GetUserInfo();//取得用户信息
    }

    #endregion
}
