/*
 * Copies lists and arrays one or two levels deep, returning a List<T> for an exact List<T> input
 * and an array for any other IList. The array overloads cast to the IList overloads and rely on
 * that array result when casting back.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace PrileBex.Collections
{
	internal static class MC_List
	{
		[NotNull]
		public static TInner[] DeepCopy<TInner>([NotNull] TInner[] input) => (TInner[]) DeepCopy<TInner>((IList<TInner>) input);
		[NotNull]
		public static IList<TInner> DeepCopy<TInner>([NotNull] IList<TInner> input)
		{
			// Default behavior
			if (input.GetType() == typeof(List<TInner>))
			{
				// Only an exact List<TInner> matches, not a subclass; elements are assigned, so
				// reference-type items stay shared with the input.
				return new List<TInner>(input);
			}

			var output = new TInner[input.Count];
			for (int i = 0; i < input.Count; i++)
				output[i] = input[i];
			return output;
		}


		[NotNull]
		public static IList<IList<TInner>> DeepCopy<TInner>([NotNull] IList<IList<TInner>> input)
		{
			// Default behavior?
			var isPreferredCopy = input.GetType() == typeof(List<IList<TInner>>);
			IList<IList<TInner>> output;
			if (isPreferredCopy)
				output = new List<IList<TInner>>(input.Count);
			else
				output = new IList<TInner>[input.Count];

			// Each inner list goes through the single-level overload, so it keeps its own
			// List-or-array rule.
			for (int i = 0; i < input.Count; i++)
				if (isPreferredCopy)
					output.Add(DeepCopy(input[i]));
				else
					output[i] = DeepCopy(input[i]);
			return output;
		}

		[NotNull]
		public static IList<TInner[]> DeepCopy<TInner>([NotNull] IList<TInner[]> input)
		{
			// Default behavior?
			var isPreferredCopy = input.GetType() == typeof(List<TInner[]>);
			IList<TInner[]> output;
			if (isPreferredCopy)
				output = new List<TInner[]>(input.Count);
			else
				output = new TInner[input.Count][];

			for (int i = 0; i < input.Count; i++)
				if (isPreferredCopy)
					output.Add(DeepCopy(input[i]));
				else
					output[i] = DeepCopy(input[i]);
			return output;
		}

		[NotNull]
		public static TInner[][] DeepCopy<TInner>([NotNull] TInner[][] array) => (TInner[][]) DeepCopy<TInner>((IList<TInner[]>) array);
	}
}
