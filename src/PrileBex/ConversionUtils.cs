/*
 * Converts numbers to and from byte sequences in a chosen byte order, and converts temperatures
 * between Fahrenheit, Celsius and Kelvin. Signed and floating-point values are first reinterpreted
 * as unsigned integers of the same width by the unsafe bit helpers, so only the unsigned overloads
 * do the shifting and masking. The readers take an IList<byte> and an offset, and the overloads
 * without an offset read from index 0. Lengths are not checked, so a list too short for the
 * requested width fails on its indexer. An Endian value that matches neither case leaves the
 * buffer all zero, and makes a reader return 0.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace PrileBex
{
    /// <summary>
    /// Utilities for converting between variable types
    /// </summary>
    internal static class ConversionUtils
    {
        /// <summary>To the byte array.</summary>
        [NotNull]
        public static byte[] ToByteArray(short value, Endian endian)
        {
            // The bits of the short are kept unchanged as a ushort, so -2 becomes 0xFFFE and is
            // written big-endian as FF FE.
            return ToByteArray(ToUInt16Bits(value), endian);
        }

        /// <summary>To the byte array.</summary>
        [CLSCompliant(false), NotNull]
        public static byte[] ToByteArray(ushort value, Endian endian)
        {
            // Each case fills both bytes, so the buffer is returned complete; for example, 0x1234
            // gives {0x12, 0x34} big-endian and {0x34, 0x12} little-endian.
            var buffer = new byte[2];
            switch (endian)
            {
                case Endian.BigEndian:
                    buffer[0] = (byte)((value >> 8) & 0xff);
                    buffer[1] = (byte)(value & 0xff);
                    break;
                case Endian.LittleEndian:
                    buffer[0] = (byte)(value & 0xff);
                    buffer[1] = (byte)((value >> 8) & 0xff);
                    break;
            }
            return buffer;
        }

        /// <summary>To the byte array.</summary>
        [NotNull]
        public static byte[] ToByteArray(int value, Endian endian)
        {
            // The sign bit travels unchanged as the top bit of the uint, so -1 becomes 0xFFFFFFFF
            // and is written as four 0xFF bytes.
            return ToByteArray(ToUInt32Bits(value), endian);
        }

        /// <summary>To the byte array.</summary>
        [CLSCompliant(false), NotNull]
        public static byte[] ToByteArray(uint value, Endian endian)
        {
            var buffer = new byte[4];
            switch (endian)
            {
                case Endian.BigEndian:
                    // The most significant byte comes first, so 0x01020304 gives 01 02 03 04; the
                    // little-endian case below gives 04 03 02 01.
                    buffer[0] = (byte)((value >> 24) & 0xff);
                    buffer[1] = (byte)((value >> 16) & 0xff);
                    buffer[2] = (byte)((value >> 8) & 0xff);
                    buffer[3] = (byte)(value & 0xff);
                    break;
                case Endian.LittleEndian:
                    buffer[0] = (byte)(value & 0xff);
                    buffer[1] = (byte)((value >> 8) & 0xff);
                    buffer[2] = (byte)((value >> 16) & 0xff);
                    buffer[3] = (byte)((value >> 24) & 0xff);
                    break;
            }
            return buffer;
        }

        /// <summary>To the byte array.</summary>
        [NotNull]
        public static byte[] ToByteArray(long value, Endian endian)
        {
            // Reinterprets the long as a ulong with the same bits before it is split into eight
            // bytes.
            return ToByteArray(ToUInt64Bits(value), endian);
        }

        /// <summary>To the byte array.</summary>
        [CLSCompliant(false), NotNull]
        public static byte[] ToByteArray(ulong value, Endian endian)
        {
            var buffer = new byte[8];
            switch (endian)
            {
                case Endian.BigEndian:
                    // The value is a ulong, so shifts of up to 56 bits keep every byte; each
                    // shifted result is masked to its low eight bits before the cast.
                    buffer[0] = (byte)((value >> 56) & 0xff);
                    buffer[1] = (byte)((value >> 48) & 0xff);
                    buffer[2] = (byte)((value >> 40) & 0xff);
                    buffer[3] = (byte)((value >> 32) & 0xff);
                    buffer[4] = (byte)((value >> 24) & 0xff);
                    buffer[5] = (byte)((value >> 16) & 0xff);
                    buffer[6] = (byte)((value >> 8) & 0xff);
                    buffer[7] = (byte)(value & 0xff);
                    break;
                case Endian.LittleEndian:
                    buffer[0] = (byte)(value & 0xff);
                    buffer[1] = (byte)((value >> 8) & 0xff);
                    buffer[2] = (byte)((value >> 16) & 0xff);
                    buffer[3] = (byte)((value >> 24) & 0xff);
                    buffer[4] = (byte)((value >> 32) & 0xff);
                    buffer[5] = (byte)((value >> 40) & 0xff);
                    buffer[6] = (byte)((value >> 48) & 0xff);
                    buffer[7] = (byte)((value >> 56) & 0xff);
                    break;
            }
            return buffer;
        }

        [NotNull]
        public static byte[] ToByteArray(double value, Endian endian)
        {
            // Writes the IEEE 754 bit pattern of the double; 1.0 is 0x3FF0000000000000, so
            // big-endian output begins 3F F0 and ends in six zero bytes.
            return ToByteArray(DoubleToUInt64Bits(value), endian);
        }

        [NotNull]
        public static byte[] ToByteArray(float value, Endian endian)
        {
            // Writes the IEEE 754 single-precision pattern; 1.0f is 0x3F800000, which gives 3F 80
            // 00 00 big-endian.
            return ToByteArray(SingleToUInt32Bits(value), endian);
        }

        public static short ToInt16([NotNull] IList<byte> value, Endian endian)
        {
            // Reads the two bytes as unsigned and then reinterprets them, so big-endian FF FE
            // reads as 0xFFFE and then as -2.
            return ToInt16Bits(ToUInt16(value, endian));
        }

        public static short ToInt16([NotNull] IList<byte> value, Endian endian, int offset)
        {
            return ToInt16Bits(ToUInt16(value, endian, offset));
        }

        [CLSCompliant(false)]
        public static ushort ToUInt16([NotNull] IList<byte> value, Endian endian)
        {
            return ToUInt16(value, endian, 0);
        }

        [CLSCompliant(false)]
        public static ushort ToUInt16([NotNull] IList<byte> value, Endian endian, int offset)
        {
            ushort retval = 0;
            switch (endian)
            {
                case Endian.BigEndian:
                    // Reads value[offset] and value[offset + 1], so offset + 1 must be a valid
                    // index. The byte is promoted to int for the shift, and the result is cast
                    // back to ushort.
                    retval |= (ushort)(value[offset] << 8);
                    retval |= value[offset + 1];
                    break;
                case Endian.LittleEndian:
                    retval |= value[offset];
                    retval |= (ushort)(value[offset + 1] << 8);
                    break;
            }
            return retval;
        }

        public static int ToInt24([NotNull] IList<byte> value, Endian endian)
        {
            return ToInt24(value, endian, 0);
        }

        public static int ToInt24([NotNull] IList<byte> value, Endian endian, int offset)
        {
            // Builds a 24-bit value in the low three bytes of an int, then sign-extends it from
            // bit 23.
            int result = 0;

            switch (endian)
            {
                case Endian.BigEndian:
                    result |= value[offset] << 16;
                    result |= value[offset + 1] << 8;
                    result |= value[offset + 2];
                    break;

                case Endian.LittleEndian:
                    result |= value[offset];
                    result |= value[offset + 1] << 8;
                    result |= value[offset + 2] << 16;
                    break;
            }

            // The mask tests bit 23, the sign bit of a 24-bit number; big-endian FF FF FE first
            // gives 0x00FFFFFE, and filling the top byte turns it into 0xFFFFFFFE, which is -2.
            if ((result & 0x0800000) != 0) // negative?
            {
                // The constant 0xff000000 is larger than int.MaxValue, so it needs an unchecked
                // cast to become the int whose top byte is all ones.
                result |= unchecked((int)0xff000000);
            }

            return result;
        }

        public static int ToInt32([NotNull] IList<byte> value, Endian endian)
        {
            return ToInt32Bits(ToUInt32(value, endian));
        }

        public static int ToInt32([NotNull] IList<byte> value, Endian endian, int offset)
        {
            return ToInt32Bits(ToUInt32(value, endian, offset));
        }

        [CLSCompliant(false)]
        public static uint ToUInt32([NotNull] IList<byte> value, Endian endian)
        {
            return ToUInt32(value, endian, 0);
        }

        [CLSCompliant(false)]
        public static uint ToUInt32([NotNull] IList<byte> value, Endian endian, int offset)
        {
            uint result = 0;
            switch (endian)
            {
                case Endian.BigEndian:
                    // Each byte is cast to uint before the shift; shifting a byte of 0x80 or more
                    // left by 24 as an int would give a negative int that could not be OR-ed into
                    // the uint without another cast.
                    result |= (uint)value[offset] << 24;
                    result |= (uint)value[offset + 1] << 16;
                    result |= (uint)value[offset + 2] << 8;
                    result |= value[offset + 3];
                    break;

                case Endian.LittleEndian:
                    result |= value[offset];
                    result |= (uint)value[offset + 1] << 8;
                    result |= (uint)value[offset + 2] << 16;
                    result |= (uint)value[offset + 3] << 24;
                    break;
            }
            return result;
        }

        public static long ToInt64([NotNull] IList<byte> value, Endian endian)
        {
            return ToInt64Bits(ToUInt64(value, endian));
        }

        public static long ToInt64([NotNull] IList<byte> value, Endian endian, int offset)
        {
            return ToInt64Bits(ToUInt64(value, endian, offset));
        }

        [CLSCompliant(false)]
        public static ulong ToUInt64([NotNull] IList<byte> value, Endian endian)
        {
            return ToUInt64(value, endian, 0);
        }

        [CLSCompliant(false)]
        public static ulong ToUInt64([NotNull] IList<byte> value, Endian endian, int offset)
        {
            ulong retval = 0;
            switch (endian)
            {
                case Endian.BigEndian:
                    // The cast to ulong must come before the shift, because C# masks an int shift
                    // count to its low five bits, so an int shift by 56 would move the byte by
                    // only 24.
                    retval |= (ulong)value[offset] << 56;
                    retval |= (ulong)value[offset + 1] << 48;
                    retval |= (ulong)value[offset + 2] << 40;
                    retval |= (ulong)value[offset + 3] << 32;
                    retval |= (ulong)value[offset + 4] << 24;
                    retval |= (ulong)value[offset + 5] << 16;
                    retval |= (ulong)value[offset + 6] << 8;
                    retval |= value[offset + 7];
                    break;

                case Endian.LittleEndian:
                    retval |= value[offset];
                    retval |= (ulong)value[offset + 1] << 8;
                    retval |= (ulong)value[offset + 2] << 16;
                    retval |= (ulong)value[offset + 3] << 24;
                    retval |= (ulong)value[offset + 4] << 32;
                    retval |= (ulong)value[offset + 5] << 40;
                    retval |= (ulong)value[offset + 6] << 48;
                    retval |= (ulong)value[offset + 7] << 56;
                    break;
            }
            return retval;
        }

        public static float ToSingle([NotNull] IList<byte> value, Endian endian)
        {
            // Reads four bytes as a uint and reinterprets them as a float, the reverse of the
            // float overload of ToByteArray, so byte order must match the writer's.
            return UInt32BitsToSingle(ToUInt32(value, endian));
        }

        public static float ToSingle([NotNull] IList<byte> value, Endian endian, int offset)
        {
            return UInt32BitsToSingle(ToUInt32(value, endian, offset));
        }

        public static double ToDouble([NotNull] IList<byte> value, Endian endian)
        {
            // Reads eight bytes and reinterprets them as a double; big-endian 3F F0 00 00 00 00 00
            // 00 reads back as 1.0.
            return UInt64BitsToDouble(ToUInt64(value, endian));
        }

        public static double ToDouble([NotNull] IList<byte> value, Endian endian, int offset)
        {
            return UInt64BitsToDouble(ToUInt64(value, endian, offset));
        }

        /// <summary>
        /// Copies the bits through a pointer with no range check, so 0xFF becomes -1 and 0x80
        /// becomes -128; these helpers require the project to allow unsafe code.
        /// </summary>
        [CLSCompliant(false)]
        public static unsafe sbyte ToInt8Bits(byte x) { return *(sbyte*) &x; }

        [CLSCompliant(false)]
        public static unsafe byte ToUInt8Bits(sbyte x) { return *(byte*) &x; }

        [CLSCompliant(false)]
        public static unsafe ushort ToUInt16Bits(short x) { return *(ushort*)&x; }

        [CLSCompliant(false)]
        public static unsafe short ToInt16Bits(ushort x) { return *(short*)&x; }

        [CLSCompliant(false)]
        public static unsafe int ToInt32Bits(uint x) { return *(int*)&x; }

        [CLSCompliant(false)]
        public static unsafe long ToInt64Bits(ulong x) { return *(long*)&x; }

        [CLSCompliant(false)]
        public static unsafe uint ToUInt32Bits(int x) { return *(uint*)&x; }

        [CLSCompliant(false)]
        public static unsafe ulong ToUInt64Bits(long x) { return *(ulong*)&x; }

        
        /// <summary>
        /// Returns the raw IEEE 754 bits of the float, so NaN payloads and negative zero are kept
        /// exactly.
        /// </summary>
        [CLSCompliant(false)]
        public static unsafe uint SingleToUInt32Bits(float x) { return *(uint*)&x; }

        [CLSCompliant(false)]
        public static unsafe float UInt32BitsToSingle(uint x) { return *(float*)&x; }
        
        [CLSCompliant(false)]
        public static unsafe ulong DoubleToUInt64Bits(double x) { return *(ulong*)&x; }

        [CLSCompliant(false)]
        public static unsafe double UInt64BitsToDouble(ulong x) { return *(double*)&x; }

        #region Temperature Conversion Functions

        public static double FahrenheitToCelsius(double tempF)
        {
            // The ratio is written as 5.0 / 9.0 so that it is computed as a double; integer 5 / 9
            // would be 0. For example, 212 gives 180 * 5 / 9 = 100.
            return ((tempF - 32.0) * (5.0 / 9.0));
        }

        public static double CelsiusToFahrenheit(double tempC)
        {
            // Multiplying by 1.8 is the same as multiplying by 9/5; for example, 100 gives 180 +
            // 32 = 212.
            return ((tempC * 1.8) + 32.0);
        }

        public static double CelsiusToKelvin(double tempC)
        {
            return tempC + 273.15;
        }
        public static double KelvinToCelsius(double tempK)
        {
            return tempK - 273.15;
        }
        public static double FahrenheitToKelvin(double tempF)
        {
            // Goes through Celsius, so 32 F becomes 0 C and then 273.15 K.
            double tempC = FahrenheitToCelsius(tempF);
            return CelsiusToKelvin(tempC);
        }
        public static double KelvinToFahrenheit(double tempK)
        {
            // Goes through Celsius, so 273.15 K becomes 0 C and then 32 F; floating-point rounding
            // can leave small errors on a full round trip.
            double tempC = KelvinToCelsius(tempK);
            return CelsiusToFahrenheit(tempC);
        }
        #endregion
    }
}
