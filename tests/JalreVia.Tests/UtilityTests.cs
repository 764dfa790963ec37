/*
 * Checks the PrileBex helpers one at a time: reference counting with a finalizer fallback, the
 * two-ended circular buffer, deep copies of nested lists and arrays, byte-order conversions,
 * binary formatting, checksums and rounding, z-base-32 encoding, null-tolerant event raising and a
 * cancellable thread with a typed argument. Each test uses plain inputs whose expected results can
 * be worked by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PrileBex;
using PrileBex.Collections;
using PrileBex.Controls;
using PrileBex.Inline;
using PrileBex.Threading;
using Xunit;

namespace JalreVia.Tests
{
    /// <summary>
    /// Jobs 16 to 21: the PrileBex utilities.
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// Keeps the net number of increments, so a test can see whether ReferenceCounter released
        /// what it took.
        /// </summary>
        private class Counted : IReferenceCounted
        {
            public int Count;
            public void Increment() { Count++; }
            public void Decrement() { Count--; }
        }

        /// <summary>
        /// Kept out of line so that the counter created here is unreachable once the method
        /// returns, letting GC.Collect below find it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Forget(Counted counted)
        {
            new ReferenceCounter(counted);
        }

        [Fact]
        public void ReferenceCounterCountsAndLogsOneThatWasNotDisposed()
        {
            var counted = new Counted();
            // The constructor increments once and Dispose decrements, so the count is 1 inside the
            // using and 0 after it.
            using (new ReferenceCounter(counted))
                Assert.Equal(1, counted.Count);
            Assert.Equal(0, counted.Count);

            // This counter is never disposed; after collection and finalization the count is back
            // to 0, so the finalizer decremented it, and the log holds its warning.
            Forget(counted);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(0, counted.Count);
            Assert.Contains(ErrorReporterTests.LogEntries(), entry => entry.EndsWith("A ReferenceCounter object was finalized, because it was not disposed."));
            // The finalizer registered its own thread, whose stack Mono cannot take for a report.
            ErrorReporterTests.ForgetRegisteredThreads();
        }

        [Fact]
        public void CircularBufferWorksAtBothEndsAndOverwritesWhenFull()
        {
            // Items run from tail to head, and a push on a full buffer drops the item at the other
            // end: PushTail 0 gives 0,1,2,3; PushHead 4 drops 0 for 1,2,3,4; PushTail 9 drops 4
            // for 9,1,2,3. Indexes count from the tail, so buffer[2] is 2.
            var buffer = new CircularBuffer<int>(4);
            Assert.True(buffer.IsEmpty);
            buffer.PushHead(new[] { 1, 2, 3 });
            buffer.PushTail(0);
            Assert.Equal(new[] { 0, 1, 2, 3 }, buffer);
            buffer.PushHead(4);
            Assert.Equal(new[] { 1, 2, 3, 4 }, buffer);
            buffer.PushTail(9);
            Assert.Equal(new[] { 9, 1, 2, 3 }, buffer);
            Assert.Equal(9, buffer.PeekTail());
            Assert.Equal(3, buffer.PeekHead());
            Assert.Equal(2, buffer[2]);
            // Makes the contents 9,1,7,3.
            buffer[2] = 7;
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer[4]);

            // Removing index 1 leaves 9,7,3; popping both ends then leaves only 7.
            buffer.RemoveAt(1);
            Assert.Equal(new[] { 9, 7, 3 }, buffer);
            Assert.Equal(3, buffer.PopHead());
            Assert.Equal(9, buffer.PopTail());
            buffer.Capacity = 2;
            // Pushing 5 and then 6 into a capacity of 2 leaves 5,6, whatever survived the shrink.
            buffer.PushHead(new[] { 5, 6 });
            Assert.Equal(new[] { 5, 6 }, buffer);
            buffer.Clear();
            // Popping an empty buffer throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => buffer.PopHead());

            // Only indices below Count are items, also with spare capacity or none at all.
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer[0] = 1);
            buffer.PushHead(1);
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer[1]);
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer[1] = 2);
            buffer.PopHead();
            // Growing the capacity of an empty buffer adds no items.
            buffer.Capacity = 3;
            Assert.Throws<InvalidOperationException>(() => buffer.PopTail());
        }

        [Fact]
        public void DeepCopyCopiesEachLevelAndKeepsListsAndArrays()
        {
            var lists = new List<IList<int>> { new List<int> { 1 }, new[] { 2, 3 } };
            // The copy keeps each level's runtime type, a List staying a List and an array an
            // array, and shares no inner list with the source, so writing 9 into the source leaves
            // the copy's 2.
            IList<IList<int>> copy = MC_List.DeepCopy(lists);
            Assert.IsType<List<IList<int>>>(copy);
            Assert.IsType<List<int>>(copy[0]);
            Assert.IsType<int[]>(copy[1]);
            lists[1][0] = 9;
            Assert.Equal(2, copy[1][0]);

            int[][] jagged = { new[] { 1 }, new[] { 2 } };
            // Jagged arrays are copied down to the inner arrays as well.
            int[][] jaggedCopy = MC_List.DeepCopy(jagged);
            jagged[0][0] = 5;
            Assert.Equal(new[] { new[] { 1 }, new[] { 2 } }, jaggedCopy);
        }

        [Fact]
        public void ConversionUtilsConvertsInBothByteOrders()
        {
            // Big-endian puts the high byte first and little-endian the low byte; 1.0 as an IEEE
            // 754 double is 3F F0 followed by six zero bytes.
            Assert.Equal(new byte[] { 0x12, 0x34 }, ConversionUtils.ToByteArray((ushort)0x1234, Endian.BigEndian));
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, ConversionUtils.ToByteArray(0x11223344, Endian.LittleEndian));
            Assert.Equal(new byte[] { 0x3F, 0xF0, 0, 0, 0, 0, 0, 0 }, ConversionUtils.ToByteArray(1.0, Endian.BigEndian));
            byte[] bytes = { 0xFF, 0xFF, 0xFE, 0x80, 1, 2, 3, 4 };
            // ToInt24 reads three bytes and sign-extends bit 23: FF FF FE big-endian is 0xFFFFFE,
            // which is -2; from offset 1 little-endian, FF FE 80 gives 0x80FEFF, widened to
            // 0xFF80FEFF.
            Assert.Equal(-2, ConversionUtils.ToInt24(bytes, Endian.BigEndian));
            Assert.Equal(unchecked((int)0xFF80FEFF), ConversionUtils.ToInt24(bytes, Endian.LittleEndian, 1));
            // From offset 1 big-endian the four bytes FF FE 80 01 give 0xFFFE8001; from offset 4
            // they are 01 02 03 04.
            Assert.Equal(unchecked((int)0xFFFE8001), ConversionUtils.ToInt32(bytes, Endian.BigEndian, 1));
            Assert.Equal(0x01020304u, ConversionUtils.ToUInt32(bytes, Endian.BigEndian, 4));
            // Little-endian over all eight bytes reverses them; FF FF read as a little-endian
            // Int16 is -1.
            Assert.Equal(0x0403020180FEFFFFul, ConversionUtils.ToUInt64(bytes, Endian.LittleEndian));
            Assert.Equal(-1, ConversionUtils.ToInt16(bytes, Endian.LittleEndian));
            Assert.Equal(1.5f, ConversionUtils.ToSingle(ConversionUtils.ToByteArray(1.5f, Endian.LittleEndian), Endian.LittleEndian));
            Assert.Equal(-2.25, ConversionUtils.ToDouble(ConversionUtils.ToByteArray(-2.25, Endian.BigEndian), Endian.BigEndian));
            // 0xFF read as a signed 8-bit value is -1, and 1f has the IEEE 754 bit pattern
            // 0x3F800000.
            Assert.Equal(-1, ConversionUtils.ToInt8Bits(0xFF));
            Assert.Equal(0x3F800000u, ConversionUtils.SingleToUInt32Bits(1f));
            // Boiling water, absolute zero and freezing water tie the three temperature scales
            // together; the results are compared to nine decimals.
            Assert.Equal(100, ConversionUtils.FahrenheitToCelsius(212), 9);
            Assert.Equal(-459.67, ConversionUtils.KelvinToFahrenheit(0), 9);
            Assert.Equal(273.15, ConversionUtils.FahrenheitToKelvin(32), 9);
        }

        [Fact]
        public void CustomNumberFormatInfoFormatsBinary()
        {
            // B with a width pads the binary digits with zeros: 5 is 101, padded to 00000101.
            Assert.Equal("00000101", string.Format(CustomNumberFormatInfo.Instance, "{0:B8}", (byte)5));
            // An sbyte of -1 gives sixteen characters, whose last eight are ones.
            Assert.Equal("11111111", string.Format(CustomNumberFormatInfo.Instance, "{0:B4}", (sbyte)-1).Substring(8));
            // The width is only a minimum: 10 needs four digits and gets them under B2.
            Assert.Equal("1010", string.Format(CustomNumberFormatInfo.Instance, "{0:B2}", 10));
            // Other specifiers, such as X2, format as usual.
            Assert.Equal("0A", string.Format(CustomNumberFormatInfo.Instance, "{0:X2}", 10));
            // A double has no binary form here, so B throws ArgumentException.
            Assert.Throws<ArgumentException>(() => string.Format(CustomNumberFormatInfo.Instance, "{0:B8}", 1.5));
        }

        [Fact]
        public void MathHelpersComputeChecksumsRoundingAndRotations()
        {
            // The checksum is the byte that brings the sum to a multiple of 256: 0+5+0x10 is 0x15
            // and 0x100-0x15 is 0xEB; 1+2 is 3, giving 253; no bytes give 0.
            Assert.Equal(0xEB, MathHelper.Checksum(new byte[] { 0, 5, 0x10 }, 0, 3));
            Assert.Equal(253, MC_Math.Checksum(new byte[] { 1, 2 }, 0, 2));
            Assert.Equal(0, MathHelper.Checksum(new byte[0], 0, 0));
            // Midpoints round away from zero, not to even: 2.5 becomes 3, -2.5 becomes -3 and 1.25
            // becomes 1.3 at one decimal; 3e9 is beyond Int32 and overflows.
            Assert.Equal(3, MathHelper.Round(2.5));
            Assert.Equal(-3, MC_Math.Round32(-2.5));
            Assert.Throws<OverflowException>(() => MC_Math.Round32(3e9));
            Assert.Equal(1.3, MathHelper.Round(1.25, 1), 9);
            // SigFigs keeps the leading digits and zeros the rest: 1234 to three figures is 1230,
            // and zero stays zero in every overload.
            Assert.Equal(1230, MathHelper.SigFigs(1234.0, 3), 9);
            Assert.Equal(1230m, MC_Math.SigFigs(1234m, 3));
            Assert.Equal(0, MathHelper.SigFigs(0.0, 2));
            Assert.Equal(0, MC_Math.SigFigs(0.0, 2));
            Assert.Equal(0m, MC_Math.SigFigs(0m, 2));
            // Rotating 3 (binary 11) right by one carries the low bit round to bit 31, giving
            // 0x80000001; rotating left undoes it, and the 64-bit form moves 1 to bit 63.
            Assert.Equal(0x80000001u, MathHelper.RotateRight(3u, 1));
            Assert.Equal(3u, MathHelper.RotateLeft(0x80000001u, 1));
            Assert.Equal(1ul << 63, MathHelper.RotateRight(1ul, 1));
            // Distance is the Euclidean length: the square root of 9+16 is 5, and of 1+4+4 is 3.
            Assert.Equal(5, MathHelper.Distance(3, 4));
            Assert.Equal(3, MathHelper.Distance(1, 2, 2));
        }

        [Fact]
        public void ZBase32EncodesEightBytesInThirteenCharacters()
        {
            var encoder = new ZBase32Encoder();
            // Each character carries five bits, so one byte takes two characters, and eight bytes,
            // 64 bits, take thirteen, which is 65 bits with one left over.
            Assert.Equal("yy", encoder.Encode(new byte[] { 0 }));
            Assert.Equal("9h", encoder.Encode(new byte[] { 0xFF }));
            byte[] key = { 8, 7, 6, 5, 4, 3, 2, 1 };
            string text = encoder.Encode(key);
            Assert.Equal("bydocberycbyn", text);
            // Decode reverses Encode; twelve characters hold 60 bits, enough for seven whole
            // bytes, and 'l', which is not in the alphabet, throws KeyNotFoundException.
            Assert.Equal(key, encoder.Decode(text));
            Assert.Equal(7, encoder.Decode("bydocberycby").Length);
            Assert.Throws<KeyNotFoundException>(() => encoder.Decode("bydocberycbyl"));
        }

        [Fact]
        public void RaiseCallsTheHandlersAndToleratesNone()
        {
            // A null handler, plain or generic, is skipped without an exception.
            EventUtils.Raise((EventHandler)null, this, EventArgs.Empty);
            EventUtils.Raise<EventArgs<int>>(null, this, new EventArgs<int>(1));
            object seen = null;
            // A handler that is set gets the sender and the args, so seen takes the value 3.
            EventUtils.Raise((EventHandler<EventArgs<int>>)((sender, e) => seen = e.Args), this, new EventArgs<int>(3));
            Assert.Equal(3, seen);
        }

        [Fact]
        public void TypeSafeThreadRunsWithItsArgumentUntilCancelled()
        {
            var started = new ManualResetEvent(false);
            int argument = 0;
            // The body gets the thread itself, to poll CancellationPending, and the typed argument
            // 42.
            TypeSafeThread thread = TypeSafeThread.Start<int>((self, arg) =>
            {
                argument = arg;
                started.Set();
                while (!self.CancellationPending) Thread.Sleep(1);
            }, 42);
            // As a background thread it cannot keep the test process alive if cancelling fails.
            thread.IsBackground = true;
            Assert.True(started.WaitOne(2000));
            Assert.Equal(42, argument);
            Assert.True(thread.IsAlive);
            // The thread ends when its loop sees CancellationPending, and the test waits up to two
            // seconds for that.
            thread.CancelAsync();
            Assert.True(SpinWait.SpinUntil(() => !thread.IsAlive, 2000));
        }
    }
}
