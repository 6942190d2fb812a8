/*
 * Carries one channel operation's outcome to subscribers: a result string and an error code,
 * defaulting to null and NoError.
 */
using System;
using System.Net.NetworkInformation;

namespace BRIVITRO
{
    #region  通知消息类
    public class ChannelEventArgs : EventArgs
    {
        public ChannelEventArgs()
        {
            Result = null;
            ErrorCode = ChanErrorCode.NoError;
        }
        public string Result{ get; internal set; }
        public ChanErrorCode ErrorCode { get; internal set; }
    }
    #endregion
} 
