namespace ErrorReporter
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Threading;

  /// <summary>
  /// Threads held by weak references; a thread that has ended or been collected is not listed.
  /// </summary>
  internal class WeakThreadCollection : IEnumerable<Thread>
  {
    private readonly List<WeakReference> _threads = new List<WeakReference>();

    public void Add(Thread thread)
    {
      _threads.RemoveAll(reference => !IsListed(reference.Target as Thread));
      _threads.Add(new WeakReference(thread));
    }

    public bool Contains(Thread thread)
    {
      return _threads.Exists(reference => reference.Target == thread);
    }

    public IEnumerator<Thread> GetEnumerator()
    {
      foreach (WeakReference reference in _threads.ToArray())
      {
        var thread = reference.Target as Thread;
        if (IsListed(thread))
        {
          yield return thread;
        }
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private static bool IsListed(Thread thread)
    {
      return thread != null && thread.IsAlive;
    }
  }
}
