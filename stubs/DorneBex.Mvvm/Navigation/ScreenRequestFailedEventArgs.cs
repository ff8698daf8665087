// Stands in for DorneBex.Mvvm.ScreenRequestFailedEventArgs of the maker's MVVM library.
using System;
using System.Runtime.ExceptionServices;

namespace DorneBex.Mvvm
{
    public class ScreenRequestFailedEventArgs : EventArgs
    {
        public ScreenRequestFailedEventArgs(ScreenRequest request, ExceptionDispatchInfo exceptionDispatchInfo)
        {
            Request = request;
            ExceptionDispatchInfo = exceptionDispatchInfo;
        }

        public ScreenRequest Request { get; }

        public ExceptionDispatchInfo ExceptionDispatchInfo { get; }
    }
}
