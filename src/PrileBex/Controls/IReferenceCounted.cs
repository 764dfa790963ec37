namespace PrileBex.Controls
{
    /// <summary>
    /// An object whose references ReferenceCounter counts.
    /// </summary>
    internal interface IReferenceCounted
    {
        void Increment();
        void Decrement();
    }
}
