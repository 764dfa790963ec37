using System;
using JetBrains.Annotations;

namespace PrileBex
{
    /// <summary>
    /// Raises events without the null check at every call site.
    /// </summary>
    internal static class EventUtils
    {
        public static void Raise<T>([CanBeNull] EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null) handler(sender, args);
        }

        public static void Raise([CanBeNull] EventHandler handler, object sender, EventArgs args)
        {
            if (handler != null) handler(sender, args);
        }

        /// <summary>
        /// Runs the handlers on the thread pool. A delegate with more than one target cannot be
        /// invoked asynchronously, so each handler is begun on its own.
        /// </summary>
        public static void BeginRaise<T>([CanBeNull] EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler == null) return;
            foreach (EventHandler<T> target in handler.GetInvocationList())
                target.BeginInvoke(sender, args, null, null);
        }
    }
}
