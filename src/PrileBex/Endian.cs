namespace PrileBex
{
    /// <summary>
    /// Byte order of a multi-byte value in a byte array.
    /// </summary>
    internal enum Endian
    {
        BigEndian,
        LittleEndian
    }
}
