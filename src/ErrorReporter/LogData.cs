namespace ErrorReporter
{
  using System;

  /// <summary>
  /// One log entry with the time it was made; entries sort by that time.
  /// </summary>
  internal class LogData : IComparable<LogData>
  {
    private readonly DateTime _time = DateTime.Now;

    private readonly string _message;

    public LogData(string message)
    {
      _message = message;
    }

    public int CompareTo(LogData other)
    {
      return _time.CompareTo(other._time);
    }

    public override string ToString()
    {
      return _time.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": " + _message;
    }
  }
}
