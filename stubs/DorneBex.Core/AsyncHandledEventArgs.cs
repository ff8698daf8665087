// Stands in for System.AsyncHandledEventArgs of the maker's core library: async event data a handler can mark handled.
namespace System
{
    public class AsyncHandledEventArgs : AsyncEventArgs
    {
        public bool Handled { get; set; }
    }
}
