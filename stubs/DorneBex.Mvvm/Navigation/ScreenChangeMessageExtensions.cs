// Stands in for the hide helpers on screen messages of the maker's MVVM library.
using System;
using System.Threading.Tasks;

namespace DorneBex.Mvvm
{
    public static class ScreenChangeMessageExtensions
    {
        /// <summary>Runs <paramref name="action"/> once the message has been hidden.</summary>
        public static T AfterHidden<T>(this T message, Action<T> action) where T : IScreenChangeMessage
        {
            ((ScreenChangeMessage)(object)message).WaitUntilHidden().ContinueWith(_ => action(message), TaskScheduler.Default);
            return message;
        }

        public static T AfterHidden<T>(this T message, Func<T, Task> action) where T : IScreenChangeMessage
        {
            ((ScreenChangeMessage)(object)message).WaitUntilHidden().ContinueWith(_ => action(message), TaskScheduler.Default).Unwrap();
            return message;
        }

        public static IScreenChangeMessage AfterHidden(this IScreenChangeMessage message, Func<IScreenChangeMessage, ValueTask> action)
        {
            ((ScreenChangeMessage)message).WaitUntilHidden().ContinueWith(_ => action(message).AsTask(), TaskScheduler.Default).Unwrap();
            return message;
        }

        /// <summary>Runs <paramref name="action"/> each time the message has appeared.</summary>
        public static T AfterShown<T>(this T message, Action<T> action) where T : IScreenChangeMessage
        {
            if (message is ScreenChangeMessage screen) screen.Shown += (_, _) => action(message);
            return message;
        }

        /// <summary>Gives the message a navigation token unless it has one.</summary>
        public static bool TryTokenize<T>(this T message, string token) where T : IScreenChangeMessage
        {
            if (message.Token != null) return false;
            message.Token = token;
            return true;
        }

        public static T WhenHidden<T>(this T message, Action<T> action) where T : ScreenChangeMessage => message.AfterHidden(action);

        public static T WhenHidden<T>(this T message, Func<T, Task> action) where T : ScreenChangeMessage => message.AfterHidden(action);
    }
}
