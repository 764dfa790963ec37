/*
 * Formats integers as binary text when the format string starts with "B" and hands other formats
 * to the argument's own IFormattable.ToString. A single lazily created instance is both the format
 * provider and the formatter that GetFormat returns.
 */
using System;
using JetBrains.Annotations;

namespace PrileBex
{
	class CustomNumberFormatInfo : IFormatProvider, ICustomFormatter
	{
		#region Singleton
		[CanBeNull]
		private static CustomNumberFormatInfo instance;

		private CustomNumberFormatInfo()
		{}

		[NotNull]
		public static CustomNumberFormatInfo Instance { get { return instance ?? (instance = new CustomNumberFormatInfo()); } }
		#endregion

		#region IFormatProvider Members

		[CanBeNull]
		public object GetFormat(Type formatType)
		{
			// Returning itself for ICustomFormatter makes composite formatting send each argument
			// through Format.
			if (formatType != typeof(ICustomFormatter)) return null;
			return this;
		}

		#endregion
		#region ICustomFormatter Members
		[NotNull]
		public string Format([CanBeNull] string format, [NotNull]object arg, IFormatProvider formatProvider)
		{
			if (format == null) return string.Format("{0}", arg);
			if (!format.StartsWith("B"))
			{
				if(arg is IFormattable) return ((IFormattable)arg).ToString(format, formatProvider);

				return arg.ToString();
			}

			// Trim removes every leading and trailing 'B', so "B8" gives width 8 and 5 becomes
			// "00000101"; a plain "B" gives no padding.
			format = format.Trim('B');
			int length = format.Length == 0 ? 0 : Convert.ToInt32(format);

			string result;
			// Each type is converted at its own width: sbyte widens to short, so -1 gives sixteen
			// 1s, while uint widens to long so high values stay unsigned.
			if (arg is byte)
				result = Convert.ToString((byte)arg, 2);
			else if (arg is sbyte)
				result = Convert.ToString((short)(sbyte)arg, 2);
			else if (arg is ushort)
				result = Convert.ToString((int)(ushort)arg, 2);
			else if (arg is short)
				result = Convert.ToString((short)arg, 2);
			else if (arg is uint)
				result = Convert.ToString((long)(uint)arg, 2);
			else if (arg is int)
				result = Convert.ToString((int)arg, 2);
			else if (arg is long)
				result = Convert.ToString((long)arg, 2);
			else throw new ArgumentException("arg is not a valid type.", "arg");

			// PadLeft never truncates, so digits beyond the requested width are kept.
			return result.PadLeft(length, '0');
		}
		#endregion
	}
}
