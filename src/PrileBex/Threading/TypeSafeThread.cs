using System;
using System.Threading;
using JetBrains.Annotations;

namespace PrileBex.Threading
{
    /// <summary>
    /// A thread that runs a method with a typed argument and can be asked to stop: the method
    /// receives this object and polls CancellationPending.
    /// </summary>
    internal class TypeSafeThread
    {
        private readonly Thread _thread;
        private volatile bool _cancellationPending;

        private TypeSafeThread(ThreadStart start)
        {
            _thread = new Thread(start);
        }

        [NotNull]
        public static TypeSafeThread Start<T>([NotNull] Action<TypeSafeThread, T> method, T arg)
        {
            TypeSafeThread thread = null;
            thread = new TypeSafeThread(() => method(thread, arg));
            thread._thread.Start();
            return thread;
        }

        public bool IsBackground
        {
            get { return _thread.IsBackground; }
            set { _thread.IsBackground = value; }
        }

        public bool IsAlive
        {
            get { return _thread.IsAlive; }
        }

        public bool CancellationPending
        {
            get { return _cancellationPending; }
        }

        public void CancelAsync()
        {
            _cancellationPending = true;
        }
    }
}
