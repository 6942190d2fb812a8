/*
 * Event data carrying a flag and an id. By default IsSingle is true and Id is 0, and only code
 * within the assembly can set them.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;

namespace BRIVITRO
{
    public class LivePSChangeEventArgs : EventArgs
    {
        public LivePSChangeEventArgs()
        {
            IsSingle = true;
            Id = 0;
        }
        public bool IsSingle { get; internal set; }
        public ulong Id { get; internal set; }
    }
}
