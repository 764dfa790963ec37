using System;

namespace PrileBex.Controls
{
    /// <summary>
    /// Index of the RangeBar mark whose range changed, -1 when no mark is active.
    /// </summary>
    internal class RangeChangedEventArgs : EventArgs
    {
        public RangeChangedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}
