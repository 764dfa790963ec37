/*
 * Keeps an IReferenceCounted object's count raised while this wrapper lives: the constructor
 * increments it, and Dispose or the finalizer decrements it. Dispose suppresses finalization.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace PrileBex.Controls
{
	class ReferenceCounter : IDisposable
	{
		[NotNull]
		private readonly IReferenceCounted _obj;

		public ReferenceCounter([NotNull] IReferenceCounted obj)
		{
			_obj = obj;
			obj.Increment();
		}

		~ReferenceCounter()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			_obj.Decrement();
			// The finalizer passes false, so only undisposed instances get reported.
			if (!disposing)
			{
				ErrorReporter.Handler.RegisterThread();
				Trace.WriteLine("A ReferenceCounter object was finalized, because it was not disposed.");
				ErrorReporter.Handler.Log("A ReferenceCounter object was finalized, because it was not disposed.");
			}
		}
	}
}
