// Stands in for DorneBex.Mvvm.ScreenRequest of the maker's MVVM library: one show or hide request of a screen message.
using System;

namespace DorneBex.Mvvm
{
    public class ScreenRequest
    {
        public ScreenRequest(ScreenChangeMessage message, ScreenRequestType type)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
            Type = type;
        }

        public ScreenChangeMessage Message { get; }

        public ScreenRequestType Type { get; }
    }
}
