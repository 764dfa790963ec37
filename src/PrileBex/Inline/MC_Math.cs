/*
 * Static numeric helpers: squaring, a one-byte two's-complement checksum over part of a byte list,
 * rounding that pushes midpoints away from zero, and rounding to significant figures.
 */
using System.Collections.Generic;
using System;
using JetBrains.Annotations;

namespace PrileBex.Inline
{
    internal static class MC_Math
    {
        public static double Square(double value)
        {
            return value * value;
        }

        /// <summary>
        /// Adds the bytes in the half-open range [start, end), letting the byte sum wrap, then
        /// returns 256 minus the sum cut to a byte, so sum plus checksum is 0 mod 256; e.g. a sum
        /// of 0x10 gives 0xF0, and a sum of 0 gives 0 because 256 wraps to 0.
        /// </summary>
        public static byte Checksum([NotNull] IList<byte> command, int start, int end)
        {
            byte sum = 0;
            for (int i = start; i < end; i++)
            {
                sum += command[i];
            }

            return (byte)(256 - sum);
        }

        public static double Round(double value)
        {
            return (Math.Round(value, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Midpoints go away from zero, so 2.5 gives 3 and -2.5 gives -3; the checked cast throws
        /// OverflowException when the rounded value does not fit in an int.
        /// </summary>
        public static int Round32(double value)
        {
            return checked((int)Math.Round(value, MidpointRounding.AwayFromZero));
        }

        public static long Round64(double value)
        {
            return checked((long)Math.Round(value, MidpointRounding.AwayFromZero));
        }

        public static double Round(double value, int digits)
        {
            return (Math.Round(value, digits, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Scales value into [0.1, 1), rounds to the requested digits and scales back; 1234 with 2
        /// figures gives 1000 * 1.23 = 1230. Zero, which has no significant figures to scale,
        /// gives 0.
        /// </summary>
        public static decimal SigFigs(decimal value, int figures)
        {
            if (value == 0)
                return 0;
            var exp = Math.Floor(Math.Log10(Math.Abs((double)value))) + 1;
            decimal ex = (decimal)Math.Pow(10, exp);
            return ex * Math.Round(value / ex, figures);
        }

        /// <summary>
        /// Scales the same way as the decimal overload but rounds away from zero through
        /// Round(double, int); e.g. 0.0456 with 2 figures gives exp -1, ex 0.1, 0.456 rounds to
        /// 0.46, result about 0.046, within binary floating-point error.
        /// </summary>
        public static double SigFigs(double value, int figures)
        {
            if (value == 0)
                return 0;
            var exp = Math.Floor(Math.Log10(Math.Abs(value))) + 1;
            var ex = Math.Pow(10, exp);
            return ex * Round(value / ex, figures);
        }
    }
}
