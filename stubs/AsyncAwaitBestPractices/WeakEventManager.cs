// Stand-in for AsyncAwaitBestPractices.WeakEventManager: events whose subscribers are held weakly, so a subscription does not keep the subscriber alive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace AsyncAwaitBestPractices
{
    public class WeakEventManager
    {
        private readonly Dictionary<string, List<Subscription>> _subscriptions = new Dictionary<string, List<Subscription>>();

        /// <summary>
        /// This stub accepts a null or blank event name in AddEventHandler and RemoveEventHandler,
        /// unlike the library, which throws ArgumentNullException for one.
        /// </summary>
        public void AddEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(eventName, out var list))
                    _subscriptions[eventName] = list = new List<Subscription>();

                foreach (var single in handler.GetInvocationList())
                    list.Add(new Subscription(single.Target, single.Method));
            }
        }

        public void RemoveEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(eventName, out var list))
                    return;

                foreach (var single in handler.GetInvocationList())
                {
                    var match = list.FirstOrDefault(s => s.Method == single.Method && ReferenceEquals(s.Target, single.Target));
                    if (match != null)
                        list.Remove(match);
                }
            }
        }

        /// <summary>
        /// Calls the live subscribers of the event (and forgets those collected).
        /// </summary>
        public void RaiseEvent(object sender, object eventArgs, string eventName)
        {
            List<Subscription> live;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(eventName, out var list))
                    return;

                list.RemoveAll(s => s.IsCollected);
                live = list.ToList();
            }

            foreach (var subscription in live)
            {
                var target = subscription.Target;
                if (target == null && !subscription.Method.IsStatic)
                    continue;

                try
                {
                    subscription.Method.Invoke(target, new[] { sender, eventArgs });
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        private class Subscription
        {
            private readonly WeakReference _target;

            public Subscription(object target, MethodInfo method)
            {
                _target = target == null ? null : new WeakReference(target);
                Method = method;
            }

            public MethodInfo Method { get; }

            public object Target => _target?.Target;

            public bool IsCollected => _target != null && !_target.IsAlive;
        }
    }
}
