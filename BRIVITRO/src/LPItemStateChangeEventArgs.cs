/*
 * Carries the outcome of a live prompt request; IsSingle defaults to true and IsSuccessed to false
 * until the sender sets them.
 */
using System.Xml.Serialization;
using System;
using System.IO.IsolatedStorage;

namespace BRIVITRO
{
    public class LPItemStateChangeEventArgs : EventArgs
    {
        public LPItemStateChangeEventArgs()
        {
            IsSingle = true;
            IsSuccessed = false;
        }
        public bool IsSingle { get; internal set; }

        public bool IsSuccessed { get; internal set; }
    }
}
