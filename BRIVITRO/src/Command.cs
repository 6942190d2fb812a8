/*
 * Declares the callback signatures and enumerations shared by the data models: the outcome of a
 * request, model and channel error codes, and the completion delegate that handlers receive.
 */
using System.Xml.Serialization;
using System.Windows;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using System.Security.Cryptography;

namespace BRIVITRO
{
    public delegate bool ResolveDataHandler(string str, AddItemHandler handler);
    public delegate void AddItemHandler(object Item);//数据处理时添加操作
    public delegate void AyncWork(DownLoadDataCompletedNotify Handler);
    public delegate void SendCallBack(object sender, string sMsg);
    public delegate void RegChanneCompleted(object sender, bool bIsSuccessed);//注册机顶盒成功回调
    public delegate bool CompareReqId(long ReqId);

    public enum CompletedState
    {
        ReqSuccessed,
        ReqFailed,
        ReqCancelled,
        Loaded,//客户端数据加载完毕，没有这个状态，点击客户端更过按钮时程序可能会报错
    }

    public enum DataModelState
    {
        UnLoaded,
        Loaded,
        Error,
    }

    public enum ModelErrorCode
    {
        NoError,
        NetWorkError,
        ResolveError,
        DataBaseError,
    }

    public enum ChanErrorCode
    {
        NoError,
        NetWorkError,
        RegError,
    }

    #region 回调处理
    public delegate void DownLoadDataCompletedNotify(object sender, CustomCompletedEventArgs e);
    /// <summary>
    /// Pairs DoWork, which takes an AyncWork, with an IsCompleted flag and a CompletedHandler event
    /// of the same DownLoadDataCompletedNotify type that AyncWork is given.
    /// </summary>
    public interface CommandInterface
    {
        void DoWork(AyncWork work);

        bool IsCompleted { get; set; }

        event DownLoadDataCompletedNotify CompletedHandler;
    }
    #endregion


}
