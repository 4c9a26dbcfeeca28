/*
 * Stack that keeps only its newest MaximumSize items and drops the oldest when a push goes past
 * the limit.
 */
using System.Collections.Generic;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// http://stackoverflow.com/questions/4292399/is-there-a-size-limited-stack
    /// </summary>
    public class LimitedStack<T> : Stack<T>
    {
        public LimitedStack(int maximumSize)
        {
            MaximumSize = maximumSize;
        }

        public int MaximumSize { get; set; }

        /// <summary>
        /// This hides Stack&lt;T&gt;.Push rather than overriding it, so the limit holds only for
        /// calls made through a LimitedStack&lt;T&gt; reference. Lowering MaximumSize trims nothing
        /// until the next push.
        /// </summary>
        public new void Push(T item)
        {
            base.Push(item);

            if (Count > MaximumSize)
            {
                // ToArray lists items top first. With a limit of 3, a stack holding a,b,c plus a
                // pushed d gives [d,c,b,a]. Pushing indexes 2 down to 0 rebuilds b,c,d with d on
                // top.
                T[] childItems = ToArray();
                Clear();

                for (int i = MaximumSize - 1; i >= 0; i--)
                {
                    base.Push(childItems[i]);
                }
            }
        }
    }
}
