// Stands in for the TryHide helper of the maker's libraries (namespace DorneBex.Core, where its 016 callers see it).
using System;
using System.Threading.Tasks;
using DorneBex.Mvvm;

namespace DorneBex.Core
{
    public static class TryHideExtensions
    {
        /// <summary>Hides a showing message, running <paramref name="beforeHide"/> on it first; does nothing when it is not showing.</summary>
        public static Task TryHide<T>(this T message, Action<T>? beforeHide = null) where T : class, IScreenChangeMessage
        {
            if (message is null || !message.IsShowing || message.IsHideRequested) return Task.CompletedTask;
            beforeHide?.Invoke(message);
            return message.Hide();
        }
    }
}
