using System;

namespace SinaBase
{
    /// <summary>
    /// A typed weak reference: Target is null once the object has been collected.
    /// </summary>
    public class WeakReference<T> where T : class
    {
        private readonly WeakReference reference;

        public WeakReference(T target)
        {
            reference = new WeakReference(target);
        }

        public T Target
        {
            get { return reference.Target as T; }
            set { reference.Target = value; }
        }

        public bool IsAlive
        {
            get { return reference.IsAlive; }
        }
    }
}
