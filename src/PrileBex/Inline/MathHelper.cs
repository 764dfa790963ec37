/*
 * Static numeric helpers with no shared state: a two's-complement checksum for command frames,
 * rounding with midpoints away from zero, significant-figure rounding, 32- and 64-bit rotation,
 * and 2D/3D Euclidean length.
 */
using JetBrains.Annotations;

namespace PrileBex.Inline
{
    internal static class MathHelper
    {
        public static double Square(double value)
        {
            return value*value;
        }

        /// <summary>
        /// Sums bytes in [start, end), wrapping mod 256, and returns the byte that brings the total
        /// to zero. For example, bytes {0, 5} sum to 5 and yield 0xFB, while a zero sum yields
        /// (byte)0x100 = 0.
        /// </summary>
        public static byte Checksum([NotNull] System.Collections.Generic.IList<byte> command, int start, int end)
        {
            byte checksum = 0;
            for (int i = start; i < end; i++)
                checksum += command[i];
            return (byte) (0x100 - checksum);
        }

        public static double Round(double value)
        {
            return System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }

        public static int Round32(double value)
        {
            return (int) System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }

        public static long Round64(double value)
        {
            return (long) System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }

        public static double Round(double value, int digits)
        {
            return System.Math.Round(value, digits, System.MidpointRounding.AwayFromZero);
        }

        public static decimal SigFigs(decimal value, int figures)
        {
            if (value == 0)
                return 0;
            // Scales the value into [0.1, 1): for 1234.5, floor(log10) + 1 = 4 and the factor is
            // 10000, so 0.12345 rounds to 0.12 at two figures, giving 1200. This decimal overload
            // uses Math.Round's default to-even midpoint rule, while the double overload below
            // rounds away from zero.
            var shiftLeft = System.Math.Floor(System.Math.Log10(System.Math.Abs((double) value))) + 1;
            var shiftFactor = (decimal) System.Math.Pow(10, shiftLeft);
            return shiftFactor*System.Math.Round(value/shiftFactor, figures);
        }

        public static double SigFigs(double value, int figures)
        {
            if (value == 0)
                return 0;
            var shiftLeft = System.Math.Floor(System.Math.Log10(System.Math.Abs(value))) + 1;
            var shiftFactor = System.Math.Pow(10, shiftLeft);
            return shiftFactor*Round(value/shiftFactor, figures);
        }

    public static ulong RotateLeft(ulong value, byte count)
    {
        // C# masks 64-bit shift counts to six bits, so count 0 gives value >> 0 and returns value
        // unchanged.
        return (value << count) | (value >> (64 - count));
    }

    /// <summary>
    /// Rotates the right.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    public static ulong RotateRight(ulong value, byte count)
    {
        return (value >> count) | (value << (64 - count));
    }

    /// <summary>
    /// Rotates the left.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    public static uint RotateLeft(uint value, byte count)
    {
        // The 32-bit overloads mask shift counts to five bits, so count 0 likewise returns value
        // unchanged.
        return (value << count) | (value >> (32 - count));
    }

    /// <summary>
    /// Rotates the right.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    public static uint RotateRight(uint value, byte count)
    {
        return (value >> count) | (value << (32 - count));
    }

    public static double Distance(double x, double y)
    {
        return System.Math.Sqrt(x * x + y * y);
    }

    public static double Distance(double x, double y, double z)
    {
        return System.Math.Sqrt(x * x + y * y + z * z);
    }
    }
}
