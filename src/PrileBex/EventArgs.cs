/*
 * Wraps one value of any type as event data, which a handler reads back through Args.
 */
namespace PrileBex
{
    internal class EventArgs<T> : System.EventArgs
    {
        private readonly T _args;
        public EventArgs(T value)
        {
            _args = value;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public T Args
        {
            get { return _args; }
        }
    }
}
