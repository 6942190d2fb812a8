/*
 * Carries a request's state, result text and error code to completion handlers; only this assembly
 * can set them.
 */
using System;

namespace BRIVITRO
{
    public class CustomCompletedEventArgs: EventArgs
    {
        /// <summary>
        /// The defaults describe a network failure, so a handler sees failure unless the sender
        /// sets another state.
        /// </summary>
        public CustomCompletedEventArgs()
        {
            State = CompletedState.ReqFailed;
            Result = null;
            ErrorCode = ModelErrorCode.NetWorkError;
        }

        public CompletedState State
        {
            get;
            internal set;
        }

        public string Result
        {
            get;
            internal set;
        }

        public ModelErrorCode ErrorCode
        {
            get;
            internal set;
        }

    }
}
