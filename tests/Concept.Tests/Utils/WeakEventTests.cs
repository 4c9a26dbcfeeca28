/*
 * Checks that ConceptWeakEventSource passes its Sender to each handler and that removing a handler
 * stops only that handler. Also checks that neither the source nor ConceptWeakReference keeps its
 * target alive. The collection test creates its objects inside NoInlining helpers so that no local
 * in the test method still reaches them when GC.Collect runs.
 */
using System;
using System.Runtime.CompilerServices;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class WeakEventTests
    {
        private class Listener
        {
            public int Calls;
            public object LastSender;

            public void OnEvent(object sender, EventArgs e)
            {
                Calls++;
                LastSender = sender;
            }
        }

        /// <summary>
        /// The counter is static because its listener must be unreachable; any call after
        /// collection would make it nonzero.
        /// </summary>
        private static int _collectedCalls;

        private class CollectedListener
        {
            public void OnEvent(object sender, EventArgs e)
            {
                _collectedCalls++;
            }
        }

        /// <summary>
        /// Without NoInlining the listener could stay as a live local of the caller and survive the
        /// collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference SubscribeUnreferencedListener(ConceptWeakEventSource source)
        {
            var listener = new CollectedListener();
            source.Event += listener.OnEvent;
            // Only a WeakReference leaves the method, so the listener is reachable only through
            // the event source.
            return new WeakReference(listener);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ConceptWeakReference<object> ReferenceToUnreferencedObject()
        {
            return new ConceptWeakReference<object>(new object());
        }

        [Fact]
        public void HandlersGetTheSenderUntilRemoved()
        {
            var owner = new object();
            var source = new ConceptWeakEventSource { Sender = owner };
            var listener = new Listener();
            var lambdaCalls = 0;
            source.Event += listener.OnEvent;
            source.Event += (sender, e) => lambdaCalls++;

            source.RaiseEvent();
            source.Event -= listener.OnEvent;
            source.RaiseEvent();

            // Removing the listener stops only its handler: it ran once, while the lambda ran for
            // both raises.
            Assert.Equal(1, listener.Calls);
            Assert.Same(owner, listener.LastSender);
            Assert.Equal(2, lambdaCalls);
        }

        [Fact]
        public void SourceDoesNotKeepItsListenersAlive()
        {
            var source = new ConceptWeakEventSource();
            var listener = SubscribeUnreferencedListener(source);
            var reference = ReferenceToUnreferencedObject();

            // Collecting, running finalizers and collecting again also frees objects that
            // finalization released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(listener.IsAlive);
            Assert.Null(reference.Reference);
            source.RaiseEvent();
            // Raising the event after collection must not call the collected listener.
            Assert.Equal(0, _collectedCalls);
        }
    }
}
