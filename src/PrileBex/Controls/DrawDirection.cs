namespace PrileBex.Controls
{
    /// <summary>
    /// Direction in which VerticalLabel draws its text.
    /// </summary>
    internal enum DrawDirection
    {
        BottomUp,
        TopDown
    }
}
