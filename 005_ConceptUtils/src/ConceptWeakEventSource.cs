/*
 * Keeps handler methods and their targets in a list instead of a delegate chain, so a subscription
 * does not keep its target alive. Adding splits a delegate into its invocation list. Raising first
 * drops the subscriptions whose target was collected, then calls the rest by reflection outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Concept.Utils
{
    /// <summary>
    /// An event that holds its subscribers weakly, so that a long-lived (often static) source does
    /// not keep its listeners alive. Handlers are called with Sender as their sender.
    /// </summary>
    public class ConceptWeakEventSource
    {
        /// <summary>
        /// One handler of an invocation list: its method, and its target held weakly, strongly, or
        /// not at all for a static method.
        /// </summary>
        private class Subscription
        {
            public WeakReference Target;
            public object StrongTarget;
            public MethodInfo Method;

            public object Instance
            {
                // Null for a static method, and once a weakly held target was collected.
                get { return StrongTarget ?? (Target == null ? null : Target.Target); }
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public object Sender { get; set; }

        public event EventHandler Event
        {
            add
            {
                if (value == null)
                    return;
                lock (_subscriptions)
                {
                    foreach (var handler in value.GetInvocationList())
                    {
                        var subscription = new Subscription { Method = handler.Method };
                        // A closure object is held by nothing but the handler: it is kept strongly.
                        if (handler.Target != null && handler.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                            subscription.StrongTarget = handler.Target;
                        else if (handler.Target != null)
                            subscription.Target = new WeakReference(handler.Target);
                        // A delegate added twice gives two subscriptions and is called twice, as
                        // with an ordinary event.
                        _subscriptions.Add(subscription);
                    }
                }
            }
            remove
            {
                if (value == null)
                    return;
                lock (_subscriptions)
                {
                    foreach (var handler in value.GetInvocationList())
                    {
                        // Only the first match per handler is removed, so a handler added twice
                        // must be removed twice; a subscription whose target was collected no
                        // longer matches anything.
                        var index = _subscriptions.FindIndex(s => s.Method == handler.Method && s.Instance == handler.Target);
                        if (index >= 0)
                            _subscriptions.RemoveAt(index);
                    }
                }
            }
        }

        public void RaiseEvent()
        {
            RaiseEvent(EventArgs.Empty);
        }

        /// <summary>
        /// Calls every live subscriber and forgets those whose target was collected.
        /// </summary>
        public void RaiseEvent(EventArgs e)
        {
            var calls = new List<KeyValuePair<object, MethodInfo>>();
            lock (_subscriptions)
            {
                // Static methods are kept, though their Instance is null.
                _subscriptions.RemoveAll(s => s.Method != null && !s.Method.IsStatic && s.Instance == null);
                foreach (var subscription in _subscriptions)
                    calls.Add(new KeyValuePair<object, MethodInfo>(subscription.Instance, subscription.Method));
            }
            // The calls run outside the lock, so a handler may subscribe or unsubscribe without
            // changing the list being walked.
            foreach (var call in calls)
            {
                try
                {
                    call.Value.Invoke(call.Key, new object[] { Sender, e });
                }
                catch (TargetInvocationException exception)
                {
                    // The handler's own exception reaches the caller instead of the reflection
                    // wrapper, and the remaining subscribers are not called.
                    throw exception.InnerException;
                }
            }
        }
    }
}
