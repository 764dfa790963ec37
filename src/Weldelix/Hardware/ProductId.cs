namespace Weldelix.Hardware
{
    /// <summary>
    /// USB product ids of the units that WeldelixUSB accepts.
    /// </summary>
    internal enum ProductId : ushort
    {
        EVAL_CyPressC = 0x1001,
        CUSTOM_CyPressC = 0x1002
    }
}
