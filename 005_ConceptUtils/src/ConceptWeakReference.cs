using System;

namespace Concept.Utils
{
    /// <summary>
    /// A typed weak reference: Reference is null once the object was collected.
    /// </summary>
    public class ConceptWeakReference<T> where T : class
    {
        private readonly WeakReference _reference;

        public ConceptWeakReference(T reference)
        {
            _reference = new WeakReference(reference);
        }

        public T Reference
        {
            get { return _reference.Target as T; }
        }
    }
}
