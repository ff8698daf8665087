using System;
using System.Linq.Expressions;
using System.Windows;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// Runs work on the application's UI thread, and names properties for bindings built in code.
    /// It sits with the notifications because every caller of the UI-thread helpers imports them.
    /// </summary>
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it. Without an application, or on the UI
        /// thread already, it runs at once.
        /// </summary>
        public static void InvokeOnUI(this Application application, Action action)
        {
            var dispatcher = application == null ? null : application.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action on the UI thread without waiting. Without an application it runs at
        /// once.
        /// </summary>
        public static void BeginInvokeOnUI(this Application application, Action action)
        {
            var dispatcher = application == null ? null : application.Dispatcher;
            if (dispatcher == null)
            {
                action();
                return;
            }
            dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// The name of the last property in the expression: vm => vm.A.B gives "B".
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
