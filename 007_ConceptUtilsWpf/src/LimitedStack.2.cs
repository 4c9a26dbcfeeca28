/*
 * Provides a stack that silently drops its oldest items once a push goes beyond MaximumSize.
 */
namespace Concept.Utils.Wpf
{
    using System.Collections.Generic;

    public class LimitedStack<T> : Stack<T>
    {
        public LimitedStack(int maximumSize)
        {
            MaximumSize = maximumSize;
        }

        public int MaximumSize { get; set; }

        public new void Push(T item)
        {
            base.Push(item);
            if (Count > MaximumSize)
            {
                // ToArray lists items top-first. With MaximumSize 3 and four items, pushing
                // temp[2], temp[1] and temp[0] back discards temp[3], the bottom item, and keeps
                // the order.
                var temp = ToArray();
                Clear();
                for (var i = MaximumSize - 1; i >= 0; i--)
                {
                    base.Push(temp[i]);
                }
            }
        }
    }
}
