/*
 * Builds crash reports for a Windows Forms application and keeps a rolling in-memory log that goes
 * into them. The unhandled-exception entry points turn their event args into an Exception and pass
 * it to HandleError(ex, logRequired, showFullError). That method holds the log mutex, captures
 * thread stacks and optional screenshots, and shows a HandlerGui. The GUI's SaveMethod callback
 * then writes a text report and gathers files from AppLog listeners. It zips everything at the
 * chosen path and deletes the loose files. Normal entries sit in a bounded queue, severe entries
 * in an unbounded list, and both are guarded by locking _logData.
 */
namespace ErrorReporter
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Management;
  using System.Text;
  using System.Threading;
  using System.Windows.Forms;
  using System.Xml.Serialization;

  using Ionic.Zip;
  using Ionic.Zlib;

  using JetBrains.Annotations;

  /// <summary>
  /// The error handler.
  /// </summary>
  [UsedImplicitly]
  internal static class Handler
  {
    #region Fields

    #region Configuration

    /// <summary>
    /// Each configuration flag defaults to true. The screenshot flag is read in HandleError, the
    /// process and module flags in CreateLogFile, and the WMI flags in WriteWmiInfo.
    /// </summary>
    [UsedImplicitly]
    private static bool _enableScreenShots = true;

    [UsedImplicitly]
    private static bool _enableModules = true;

    [UsedImplicitly]
    private static bool _enableProcesses = true;

    // WMI can sometimes cause errors because of driver bugs on a client PC.
    [UsedImplicitly]
    private static bool _enableProcessorWmi = true;

    [UsedImplicitly]
    private static bool _enableVideoWmi = true;

    [UsedImplicitly]
    private static bool _enableMemoryWmi = true;

    [UsedImplicitly]
    private static bool _enableOSWmi = true;

    [UsedImplicitly]
    private static bool _enableLogicalDiskWmi = true;

    #endregion

    /// <summary>
    /// Rolling queue of normal entries, trimmed to _numberLogEntries by UpdateQueueSize. This
    /// object is also the lock for _severeLogData, so every reader and writer of either collection
    /// locks it.
    /// </summary>
    [NotNull]
    private static readonly Queue<LogData> _logData = new Queue<LogData>();
    /// <summary>
    /// HandleError holds this for a whole report, so Log calls from other threads give up after 500
    /// ms and drop their message. A Mutex can be reacquired by the thread that owns it, so Log
    /// calls made on the reporting thread during the report still get through.
    /// </summary>
    private static Mutex _logLock = new Mutex();
    /// <summary>
    /// Severe entries are never trimmed and ClearLog leaves them, so they all appear in every later
    /// report.
    /// </summary>
    [NotNull]
    private static readonly List<LogData> _severeLogData = new List<LogData>();

    /// <summary>
    /// Passed to HandlerGui.GetLogPath, and closed and disposed when an OutOfMemoryException is
    /// handled.
    /// </summary>
    [CanBeNull]
    private static Form _guiReference;

    /// <summary>
    /// Backing list for the AppLog event. Each entry is called on its own thread by
    /// OnApplicationLog when a report is saved.
    /// </summary>
    [NotNull]
    private static readonly List<ApplicationLogEventHandler> _appLogDelegates = new List<ApplicationLogEventHandler>();

    /// <summary>
    /// Threads whose managed stacks CollectThreadInfo captures. It is locked for registration and
    /// during capture.
    /// </summary>
    [NotNull]
    private static readonly WeakThreadCollection _threads = new WeakThreadCollection();

    /// <summary>
    /// Upper bound on queued normal entries. Severe entries do not count toward it.
    /// </summary>
    private static int _numberLogEntries = 200;

    #endregion

    #region Public Properties

    [UsedImplicitly]
    public static bool EnableScreenShots
    {
      get
      {
        return _enableScreenShots;
      }
      set
      {
        _enableScreenShots = value;
      }
    }

    [UsedImplicitly]
    public static bool EnableModules
    {
      get
      {
        return _enableModules;
      }
      set
      {
        _enableModules = value;
      }
    }

    [UsedImplicitly]
    public static bool EnableProcesses
    {
      get
      {
        return _enableProcesses;
      }
      set
      {
        _enableProcesses = value;
      }
    }

    // WMI can sometimes cause errors because of driver bugs on a client PC.
    [UsedImplicitly]
    public static bool EnableProcessorWmi
    {
      get
      {
        return _enableProcessorWmi;
      }
      set
      {
        _enableProcessorWmi = value;
      }
    }

    [UsedImplicitly]
    public static bool EnableVideoWmi
    {
      get
      {
        return _enableVideoWmi;
      }
      set
      {
        _enableVideoWmi = value;
      }
    }

    [UsedImplicitly]
    public static bool EnableMemoryWmi
    {
      get
      {
        return _enableMemoryWmi;
      }
      set
      {
        _enableMemoryWmi = value;
      }
    }

    [UsedImplicitly]
    public static bool EnableOSWmi
    {
      get
      {
        return _enableOSWmi;
      }
      set
      {
        _enableOSWmi = value;
      }
    }

    [UsedImplicitly]
    public static bool EnableLogicalDiskWmi
    {
      get
      {
        return _enableLogicalDiskWmi;
      }
      set
      {
        _enableLogicalDiskWmi = value;
      }
    }

    /// <summary>
    /// Custom accessors store handlers in a plain list. Adding the same handler twice makes it run
    /// twice, and remove takes out only its first occurrence.
    /// </summary>
    public static event ApplicationLogEventHandler AppLog
    {
      add
      {
        _appLogDelegates.Add(value);
      }
      remove
      {
        _appLogDelegates.Remove(value);
      }
    }

    /// <summary>
    /// Number of log entries saved.
    /// </summary>
    [UsedImplicitly]
    public static int NumberLogEntries
    {
      get
      {
        return _numberLogEntries;
      }

      // The new limit applies at once. Lowering it from 200 to 50 with 200 queued entries drops
      // the 150 oldest.
      set
      {
        _numberLogEntries = value;
        UpdateQueueSize();
      }
    }

    [CanBeNull]
    public static Form GuiReference
    {
      get
      {
        return _guiReference;
      }

      [UsedImplicitly]
      set
      {
        _guiReference = value;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Handles the unhandled exceptions.
    /// </summary>
    [UsedImplicitly]
    public static void HandleError([CanBeNull] object sender, [NotNull] ThreadExceptionEventArgs e)
    {
      Log("Handle Error: Thread Exception");
      // A null exception is replaced so the main HandleError always gets a non-null argument.
      Exception exception = e.Exception ?? new ArgumentException("Exception was null.");
      HandleError(exception);
    }

    /// <summary>
    /// Handles the unhandled exceptions.
    /// </summary>
    [UsedImplicitly]
    public static void HandleError([CanBeNull] object sender, [NotNull] UnhandledExceptionEventArgs e)
    {
      Log("Handle Error: Unhandled Exception");
      // ExceptionObject may be any object, not just an Exception. In that case its ToString text
      // is appended to the ArgumentException message instead.
      Exception exception = e.ExceptionObject as Exception;

      if (exception != null)
      {
        HandleError(exception);
        return;
      }

      string errorMessage = "Handle error was called without an exception.";
      if (e.ExceptionObject != null)
      {
        errorMessage += e.ExceptionObject.ToString();
      }

      HandleError(new ArgumentException(errorMessage));
    }

    /// <summary>
    /// Passes logRequired true and showFullError false to HandlerGui. The DoNotForce variants below
    /// pass false/true and false/false.
    /// </summary>
    [UsedImplicitly]
    public static void HandleErrorMessageOnly([CanBeNull] object sender, [NotNull] ThreadExceptionEventArgs e)
    {
      Log("Handle Error: Thread Exception");
      Exception exception = e.Exception ?? new ArgumentException("Exception was null.");
      HandleError(exception, true, false);
    }

    [UsedImplicitly]
    public static void HandleErrorMessageOnly([CanBeNull] object sender, [NotNull] UnhandledExceptionEventArgs e)
    {
      Log("Handle Error: Unhandled Exception");
      Exception exception = e.ExceptionObject as Exception;

      if (exception != null)
      {
        HandleError(exception, true, false);
        return;
      }

      string errorMessage = "Handle error was called without an exception.";
      if (e.ExceptionObject != null)
      {
        errorMessage += e.ExceptionObject.ToString();
      }
      
      HandleError(new ArgumentException(errorMessage), true, false);
    }

    [UsedImplicitly]
    public static void HandleErrorDoNotForce([CanBeNull] object sender, [NotNull] ThreadExceptionEventArgs e)
    {
      Log("Handle Error: Thread Exception");
      Exception exception = e.Exception ?? new ArgumentException("Exception was null.");
      HandleError(exception, false, true);
    }

    [UsedImplicitly]
    public static void HandleErrorDoNotForce([CanBeNull] object sender, [NotNull] UnhandledExceptionEventArgs e)
    {
      Log("Handle Error: Unhandled Exception");
      Exception exception = e.ExceptionObject as Exception;

      if (exception != null)
      {
        HandleError(exception, false, true);
        return;
      }

      string errorMessage = "Handle error was called without an exception.";
      if (e.ExceptionObject != null)
      {
        errorMessage += e.ExceptionObject.ToString();
      }
      
      HandleError(new ArgumentException(errorMessage), false, true);
    }

    [UsedImplicitly]
    public static void HandleErrorMessageOnlyDoNotForce([CanBeNull] object sender, [NotNull] ThreadExceptionEventArgs e)
    {
      Log("Handle Error: Thread Exception");
      Exception exception = e.Exception ?? new ArgumentException("Exception was null.");
      HandleError(exception, false, false);
    }

    [UsedImplicitly]
    public static void HandleErrorMessageOnlyDoNotForce([CanBeNull] object sender, [NotNull] UnhandledExceptionEventArgs e)
    {
      Log("Handle Error: Unhandled Exception");
      Exception exception = e.ExceptionObject as Exception;

      if (exception != null)
      {
        HandleError(exception, false, false);
        return;
      }

      string errorMessage = "Handle error was called without an exception.";
      if (e.ExceptionObject != null)
      {
        errorMessage += e.ExceptionObject.ToString();
      }

      HandleError(new ArgumentException(errorMessage), false, false);
    }

    /// <summary>
    /// Same as the event handlers above with both flags true.
    /// </summary>
    public static void HandleError([NotNull] Exception ex)
    {
      HandleError(ex, true, true);
    }

    // ThreadAbortExceptions are logged, but ignored.
    public static void HandleError([NotNull] Exception ex, bool logRequired, bool showFullError)
    {
      // The dialog form is closed and a collection is forced before any report data is built.
      // Execution then falls through into the normal reporting path.
      if (ex is OutOfMemoryException)
      {
        // Avoid a second out of memory exception.
        if (_guiReference != null)
        {
          _guiReference.Close();
          _guiReference.Dispose();
        }

        GC.Collect();

        Log("Out of memory.");
      }

      // Records the abort in the severe log only, with no dialog and no report file.
      if (ex is ThreadAbortException)
      {
        LogSevere("IGNORED: " + ex.GetType() + "\r\n" + ex.StackTrace);
        return;
      }

      // Acquired outside the try so the finally releases only a mutex this thread actually owns.
      FreezeLog();

      try
      {
        // Thread states and screenshots are taken before the HandlerGui is created. Screenshots
        // are skipped entirely when disabled, leaving screens null.
        StringBuilder threadInfo = CollectThreadInfo();
        ICollection<Bitmap> screens = _enableScreenShots ? ScreenShot() : null;
        // Becomes the "Error Time" line, while CreateLogFile writes the later save moment as "Log
        // Time".
        DateTime time = DateTime.Now;

        var handler = new HandlerGui(ex, logRequired, showFullError);
        // The closure captures the collected data for the save. CustomMessage is read only when
        // the callback runs, and an empty or null file name skips saving.
        handler.SaveMethod = (fileName) =>
        {
          if (!string.IsNullOrEmpty(fileName))
          {
            SaveLog(ex, fileName, handler.CustomMessage, screens, time, threadInfo);
          }
        };

        handler.GetLogPath(GuiReference);

        // The report is saved by now, so the screenshots are no longer needed.
        if (screens != null)
        {
          foreach (Bitmap screen in screens)
          {
            screen.Dispose();
          }
        }

        // Any result other than ExitApplication keeps the program running, and that decision is
        // recorded as a severe entry.
        if (handler.Result == HandlerResult.ExitApplication)
        {
          Application.Exit();
        }
        else
        {
          LogSevere("IMPORTANT: exception continue: " + ex.GetType() + "\r\n" + ex.StackTrace);
        }
      }
      catch (Exception e)
      {
        // Reached when building or saving the report throws. Both the original and the secondary
        // exception are shown, then the application exits.
        MessageBox.Show(
          string.Concat(
            "Unhandled exception occurred.\r\n",
            ex.GetType(),
            "\r\n",
            ex.Message,
            "\r\n",
            ex.StackTrace,
            "\r\n\r\nError 2:\r\n",
            e.GetType(),
            "\r\n",
            e.Message,
            "\r\n",
            e.StackTrace),
          "Unhandled Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Hand);

        Application.Exit();
      }
      finally
      {
        ReleaseLog();
      }
    }

    /// <summary>
    /// Must be paired with ReleaseLog on the same thread, because a Mutex can only be released by
    /// its owner.
    /// </summary>
    private static void FreezeLog()
    {
      _logLock.WaitOne();
    }

    private static void ReleaseLog()
    {
      _logLock.ReleaseMutex();
    }

    /// <summary>
    /// Appends one entry, but drops it silently if the mutex cannot be had within 500 ms, for
    /// example while another thread is reporting. The new entry is queued under the collection
    /// lock, then the queue is trimmed to the limit.
    /// </summary>
    public static void Log(string message)
    {
      if (!_logLock.WaitOne(500))
      {
        return;
      }

      try
      {
        lock (_logData)
        {
          _logData.Enqueue(new LogData(message));
        }

        UpdateQueueSize();
      }
      finally
      {
        _logLock.ReleaseMutex();
      }
    }

    /// <summary>
    /// Skips the mutex, so severe entries are still recorded while a report is in progress on
    /// another thread.
    /// </summary>
    public static void LogSevere(string message)
    {
      lock (_logData)
      {
        _severeLogData.Add(new LogData(message));
      }
    }

    /// <summary>
    /// Empties only the normal queue; severe entries stay.
    /// </summary>
    [UsedImplicitly]
    public static void ClearLog()
    {
      lock (_logData)
      {
        _logData.Clear();
      }
    }

    [UsedImplicitly]
    public static void RegisterThread()
    {
      RegisterThread(Thread.CurrentThread);
    }

    /// <summary>
    /// The name is set only on an unnamed thread, because Thread.Name can be assigned only once.
    /// </summary>
    public static void RegisterThread([NotNull] Thread thread, [NotNull] string name)
    {
      if (thread.Name == null)
      {
        thread.Name = name;
      }

      RegisterThread(thread);
    }

    /// <summary>
    /// Duplicate registrations are ignored by the Contains check.
    /// </summary>
    private static void RegisterThread(Thread thread)
    {
      lock (_threads)
      {
        if (!_threads.Contains(thread))
        {
          _threads.Add(thread);
        }
      }
    }

    [UsedImplicitly]
    public static void RegisterThread([NotNull] string name)
    {
      RegisterThread(Thread.CurrentThread, name);
    }

    /// <summary>
    /// Asks each AppLog listener, one after another, for extra files to include. Every listener
    /// gets its own thread so a hung listener cannot block the report forever. After 2 seconds the
    /// thread is aborted, and the loop keeps joining in 2-second steps until it ends. The returned
    /// paths are gathered into one list.
    /// </summary>
    [NotNull]
    private static IEnumerable<string> OnApplicationLog(string baseName)
    {
      var files = new List<string>();

      for (int i = 0; i < _appLogDelegates.Count; i++)
      {
        var func = _appLogDelegates[i];

        // A log event listener could cause troubles.
        var thread = new Thread(
          () =>
          {
            IList<string> names = func(baseName);
            if (names != null)
            {
              // Runs on the worker thread; the list is read by the caller once every worker has
              // been joined.
              files.AddRange(names);
            }
          });

        thread.Start();

        var stopwatch = Stopwatch.StartNew();
        
        while (!thread.Join(2000))
        {
          thread.Abort();

          Log("Application log file creation aborted, because it took more then two seconds.");
        }

        stopwatch.Stop();

        Log("Creating application log file took " + stopwatch.Elapsed);
      }

      return files;
    }

    [UsedImplicitly]
    public static void SaveLogExternal()
    {
      // The chosen name's extension is later stripped by SaveLog, so auxiliary files are named
      // after the base path.
      var saveFileDialog = new SaveFileDialog { Filter = "*.zi_|*.zi_" };
      DialogResult result = saveFileDialog.ShowDialog();

      if (result == DialogResult.OK)
      {
        StringBuilder threadInfo = CollectThreadInfo();
        // A manual report has no exception and no screenshots, and its custom message is fixed.
        SaveLog(null, saveFileDialog.FileName, "manual log", null, DateTime.Now, threadInfo);
      }
    }

    /// <summary>
    /// Writes every report file next to the target path, then zips and removes them. For
    /// "D:\r\crash.zi_" the base name is "D:\r\crash" and the log is "D:\r\crash_log.log". Listener
    /// files come first, then the chosen screenshot files, then the log.
    /// </summary>
    private static void SaveLog(Exception ex, string zipFileName, string message, ICollection<Bitmap> screens, DateTime time, StringBuilder threadInfo)
    {
      string baseName = Path.ChangeExtension(zipFileName, null);
      string logFileName = baseName + "_log.log";

      var fileNames = new List<string>(OnApplicationLog(baseName));

      CreateLogFile(logFileName, ex, message, time, threadInfo);

      if (screens != null)
      {
        IEnumerable<string> screenShots = CreateScreenshot(baseName, screens);
        fileNames.AddRange(screenShots);
      }

      fileNames.Add(logFileName);

      CreateZipFile(zipFileName, fileNames);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Writes the given files into the archive at zipFileName, then deletes them. Opening an
    /// existing archive loads its entries, so they are all removed first and only this report's
    /// files end up in it. The entries are copied to an array so removal does not alter the
    /// collection being enumerated. Files are deleted only after Save returns, so a failed save
    /// leaves them on disk.
    /// </summary>
    private static void CreateZipFile(string zipFileName, [NotNull] IEnumerable<string> files)
    {
      using (var zipFile = new ZipFile(zipFileName))
      {
        zipFile.CompressionLevel = CompressionLevel.BestCompression;

        var entries = new ZipEntry[zipFile.Entries.Count];
        zipFile.Entries.CopyTo(entries, 0);
        zipFile.RemoveEntries(entries);

        foreach (string file in files)
        {
          AddToZip(zipFile, file);
        }

        zipFile.Save();

        foreach (string file in files)
        {
          if (file != null)
          {
            DeleteFile(file);
          }
        }
      }
    }

    private static void DeleteFile([NotNull] string fileName)
    {
      if (File.Exists(fileName))
      {
        File.Delete(fileName);
      }
    }

    private static void AddToZip([NotNull] ZipFile zipFile, string fileName)
    {
      if (File.Exists(fileName))
      {
        // An empty directory path puts each file at the archive root under its own name. Paths
        // that do not exist are skipped rather than failing.
        zipFile.AddFile(fileName, string.Empty);
      }
    }

    /// <summary>
    /// Section order in the file: times, product, custom message, exception chain, threads, open
    /// forms, machine, processes, modules, WMI, drive space, then the merged log. The writer is
    /// closed in finally even when a section throws, and the exception still reaches the caller.
    /// </summary>
    private static void CreateLogFile([NotNull] string logFileName, Exception ex, string message, DateTime time, StringBuilder threadInfo)
    {
      TextWriter writer = new StreamWriter(logFileName);

      try
      {
        writer.WriteLine("Error Time: " + time);
        writer.WriteLine("  Log Time: " + DateTime.Now);
        writer.WriteLine();

        writer.WriteLine(Application.ProductName);
        writer.WriteLine(Application.ProductVersion);
        writer.WriteLine();

        writer.WriteLine("Custom message:");
        writer.WriteLine(message);
        writer.WriteLine();

        if (ex != null)
        {
          writer.WriteLine("Exception:");
          WriteException(writer, ex);
        }

        if (threadInfo != null)
        {
          writer.WriteLine(threadInfo.ToString());
        }

        WriteOpenForms(writer);
        WriteMachineInfo(writer);

        if (_enableProcesses)
        {
          WriteProcesses(writer);
        }

        if (_enableModules)
        {
          WriteModules(writer);
        }

        WriteWmiInfo(writer);
        WriteDriveSpace(writer);

        WriteLogData(writer);
      }
      finally
      {
        writer.Close();
      }
    }

    private static void WriteMachineInfo([NotNull] TextWriter writer)
    {
      writer.Write("Machine Name: ");
      writer.WriteLine(Environment.MachineName);

      writer.Write("User Name: ");
      writer.WriteLine(Environment.UserName);

      writer.Write("OS Version: ");
      writer.WriteLine(Environment.OSVersion);

      writer.Write("Current Directory: ");
      writer.WriteLine(Environment.CurrentDirectory);

      writer.Write("Application Startup Path: ");
      writer.WriteLine(Application.StartupPath);

      writer.Write("System Directory: ");
      writer.WriteLine(Environment.SystemDirectory);

      writer.Write("Runtime Version: ");
      writer.WriteLine(Environment.Version);

      writer.Write("Number of processors: ");
      writer.WriteLine(Environment.ProcessorCount);

      // Working set, peak working set and GC memory are all in bytes; GetTotalMemory(false) does
      // not force a collection first.
      writer.Write("Working set (memory): ");
      writer.WriteLine(Environment.WorkingSet);

      Process currentProcess = Process.GetCurrentProcess();

      writer.Write("Total Processor Time: ");
      writer.WriteLine(currentProcess.TotalProcessorTime);

      writer.Write("Peek working set: ");
      writer.WriteLine(currentProcess.PeakWorkingSet64);

      writer.Write("Current GC memory: ");
      writer.WriteLine(GC.GetTotalMemory(false));

      writer.WriteLine();
    }

    /// <summary>
    /// Each WMI group is written only when its flag is set. LogInfo swallows query failures, so a
    /// failing class leaves only partial output followed by the blank line.
    /// </summary>
    private static void WriteWmiInfo([NotNull] TextWriter writer)
    {
      if (_enableProcessorWmi)
      {
        LogInfo(writer, "Win32_Processor");
        writer.WriteLine();
      }

      if (_enableVideoWmi)
      {
        LogInfo(writer, "Win32_DisplayControllerConfiguration");
        writer.WriteLine();

        LogInfo(writer, "Win32_DisplayConfiguration");
        writer.WriteLine();

        LogInfo(writer, "Win32_VideoController");
        writer.WriteLine();
      }

      if (_enableMemoryWmi)
      {
        LogInfo(writer, "Win32_PhysicalMemory");
        writer.WriteLine();
      }

      if (_enableOSWmi)
      {
        LogInfo(writer, "Win32_SystemOperatingSystem");
        writer.WriteLine();
      }

      if (_enableLogicalDiskWmi)
      {
        LogInfo(writer, "Win32_LogicalDisk");
        writer.WriteLine();
      }
    }

    /// <summary>
    /// Lists only fixed drives that are ready, as name, free bytes and total bytes, for example
    /// "C:\ 5000000 of 100000000".
    /// </summary>
    private static void WriteDriveSpace(TextWriter writer)
    {
      writer.WriteLine("Free Space: ");

      foreach (DriveInfo drive in DriveInfo.GetDrives())
      {
        if ((drive.DriveType == DriveType.Fixed) && drive.IsReady)
        {
          writer.WriteLine("{0} {1} of {2}", drive.Name, drive.AvailableFreeSpace, drive.TotalSize);
        }
      }

      writer.WriteLine();
    }

    /// <summary>
    /// Builds the sorted merge from copies, so the queue and the severe list are unchanged. The
    /// lock makes concurrent Log and LogSevere calls wait until the write is done.
    /// </summary>
    private static void WriteLogData([NotNull] TextWriter writer)
    {
      lock (_logData)
      {
        // 1) Merge severe and normal log entries.
        // 2) Sort after timestamp.
        // 3) Write log entries to file.
        var entries = new List<LogData>(_logData);
        foreach (LogData data in _severeLogData)
        {
          entries.Add(data);
        }

        entries.Sort();

        foreach (LogData data in entries)
        {
          writer.WriteLine(data.ToString());
        }
      }

      writer.WriteLine();
    }

    private static void WriteModules([NotNull] TextWriter writer)
    {
      writer.WriteLine("Module names");
      Process currentProcess = Process.GetCurrentProcess();

      foreach (ProcessModule module in currentProcess.Modules)
      {
        // A module without a product version prints as an empty string after the colon.
        writer.WriteLine(module.ModuleName + ": " + module.FileVersionInfo.ProductVersion);
      }

      writer.WriteLine();
    }

    /// <summary>
    /// Reports managed details and stacks for registered threads, then OS-level details for every
    /// thread in the process. Other registered threads are suspended while their stacks are read,
    /// because StackTrace on another thread needs it suspended. The calling thread is never
    /// suspended but is still described.
    /// </summary>
    [NotNull]
    private static StringBuilder CollectThreadInfo()
    {
      var threadInfo = new StringBuilder();

      lock (_threads)
      {
        // Only the threads suspended so far are resumed, also when reading a thread's state or
        // stack throws.
        var suspended = new List<Thread>();
        try
        {
          // Suspend the registered threads and collect their state.
          foreach (Thread thread in _threads)
          {
            if (thread != Thread.CurrentThread)
            {
              thread.Suspend();
              suspended.Add(thread);
            }
          }

          foreach (Thread thread in _threads)
          {
            threadInfo.AppendLine("Thread Name: " + thread.Name);
            threadInfo.AppendLine("Thread ID: " + thread.ManagedThreadId);
            threadInfo.AppendLine("Apartment State: " + thread.GetApartmentState());
            threadInfo.AppendLine("Background: " + thread.IsBackground);
            threadInfo.AppendLine("Thread Pool: " + thread.IsThreadPoolThread);
            threadInfo.AppendLine("Thread Priority: " + thread.Priority);
            threadInfo.AppendLine("Thread State: " + thread.ThreadState);

            var trace = new StackTrace(thread, true);

            StackFrame[] frames = trace.GetFrames();

            if (frames != null)
            {
              foreach (StackFrame sf in frames)
              {
                threadInfo.Append(sf.ToString());
              }
            }

            threadInfo.AppendLine();
          }
        }
        finally
        {
          foreach (Thread thread in suspended)
          {
            thread.Resume();
          }
        }
      }

      // These OS threads are read without suspension, so their values are a snapshot that may
      // already be out of date.
      ProcessThreadCollection threads = Process.GetCurrentProcess().Threads;

      threadInfo.AppendLine("Running Threads");
      foreach (ProcessThread thread in threads)
      {
        // Mono lists threads it cannot describe as null entries.
        if (thread == null) continue;
        threadInfo.AppendLine("ThreadID: " + thread.Id);
        threadInfo.AppendLine("Current Priority: " + thread.CurrentPriority);
        threadInfo.AppendLine("Base Priority: " + thread.BasePriority);
        threadInfo.AppendLine("Priority Level: " + thread.PriorityLevel);
        threadInfo.AppendLine("Start Address: " + thread.StartAddress);
        threadInfo.AppendLine("Start Time: " + thread.StartTime);
        threadInfo.AppendLine("Thread State: " + thread.ThreadState);
        // WaitReason is read only in the Wait state, because reading it otherwise throws.
        if (thread.ThreadState == System.Diagnostics.ThreadState.Wait)
        {
          threadInfo.AppendLine("Wait Reason: " + thread.WaitReason);
        }

        threadInfo.AppendLine("Total Processor Time: " + thread.TotalProcessorTime);
        threadInfo.AppendLine("User Processor Time: " + thread.UserProcessorTime);
        threadInfo.AppendLine();
      }

      return threadInfo;
    }

    /// <summary>
    /// Lists only the process names on the machine, without IDs.
    /// </summary>
    private static void WriteProcesses([NotNull] TextWriter writer)
    {
      writer.WriteLine("Running processes:");
      Process[] processes = Process.GetProcesses();

      foreach (Process process in processes)
      {
        writer.WriteLine(process.ProcessName);
      }

      writer.WriteLine();
    }

    private static void WriteOpenForms([NotNull] TextWriter writer)
    {
      writer.WriteLine("Open Forms:");

      // Writes each open form's caption text.
      foreach (Form control in Application.OpenForms)
      {
        writer.WriteLine(control.Text);
      }

      writer.WriteLine();
    }

    /// <summary>
    /// Writes each Data entry, serializing the value as XML for its runtime type. An entry whose
    /// key and value are both null writes nothing. A value type that XmlSerializer cannot handle
    /// throws out of this method, which ends the log file at that point.
    /// </summary>
    private static void WriteExceptionData([NotNull] TextWriter writer, [NotNull] Exception ex)
    {
      if (ex.Data != null)
      {
        foreach (DictionaryEntry entry in ex.Data)
        {
          object key = entry.Key;
          object value = entry.Value;

          if (key == null && value != null)
          {
            writer.WriteLine("null:");

            var xs = new XmlSerializer(value.GetType());
            xs.Serialize(writer, value);

            writer.WriteLine();
          }

          if (key != null && value == null)
          {
            writer.WriteLine(key + ": null");
          }

          if (key != null && value != null)
          {
            writer.WriteLine(key + ":");

            var xs = new XmlSerializer(value.GetType());
            xs.Serialize(writer, value);

            writer.WriteLine();
          }
        }
      }
      else
      {
        writer.WriteLine("Data dictionary was null.");
      }

      writer.WriteLine();
    }

    /// <summary>
    /// Recurses down the InnerException chain before writing the outer Data. For one inner
    /// exception the order is outer text and trace, "Inner exception:", inner text and trace,
    /// "Inner exception was null.", inner data, then outer data.
    /// </summary>
    private static void WriteException([NotNull] TextWriter writer, [NotNull] Exception ex)
    {
      writer.WriteLine(ex.ToString());

      writer.WriteLine();
      writer.WriteLine(ex.StackTrace);

      if (ex.InnerException != null)
      {
        writer.WriteLine();
        writer.WriteLine("Inner exception:");
        WriteException(writer, ex.InnerException);
      }
      else
      {
        writer.WriteLine("Inner exception was null.");
      }

      writer.WriteLine();
      WriteExceptionData(writer, ex);
    }

    /// <summary>
    /// Queries every instance of the given WMI class and writes each property as "name: value".
    /// Nulls print as NULL and arrays are joined with ", ", so {1,2,3} prints "1, 2, 3". Any
    /// failure ends the listing at that point without an error.
    /// </summary>
    private static void LogInfo([NotNull] TextWriter writer, string type)
    {
      try
      {
        using (var searcher = new ManagementObjectSearcher("select * from " + type))
        using (ManagementObjectCollection collection = searcher.Get())
        {
          foreach (ManagementObject item in collection)
          {
            // The item is disposed also when reading one of its properties throws.
            try
            {
              foreach (PropertyData propertyData in item.Properties)
              {
                writer.Write(propertyData.Name + ": ");

                if (propertyData.Value == null)
                {
                  writer.WriteLine("NULL");
                }
                else if (propertyData.IsArray)
                {
                  var array = (Array)propertyData.Value;
                  for (int i = 0; i < array.Length; i++)
                  {
                    writer.Write(array.GetValue(i));

                    if ((array.Length - 1) != i)
                    {
                      writer.Write(", ");
                    }
                  }
                  writer.WriteLine();
                }
                else
                {
                  writer.WriteLine(propertyData.Value);
                }
              }
            }
            finally
            {
              // Disposes the item even when reading one of its properties throws.
              item.Dispose();
            }
          }
        }
      }
      catch
      {
        // ignored
      }
    }

    /// <summary>
    /// Saves each bitmap as both PNG and JPEG and keeps the smaller file, keeping the PNG on a tie.
    /// With a 900 KB PNG and a 300 KB JPEG, "_screen0.jpg" is kept. The counter keeps each index
    /// aligned with its file name.
    /// </summary>
    [NotNull]
    private static IEnumerable<string> CreateScreenshot(string baseName, [NotNull] ICollection<Bitmap> screens)
    {
      int i = 0;
      var screenFiles = new string[screens.Count];
      foreach (Bitmap bitmap in screens)
      {
        string pngFileName = baseName + "_screen" + i + ".png";
        string jpegFileName = baseName + "_screen" + i + ".jpg";

        bitmap.Save(pngFileName, ImageFormat.Png);
        bitmap.Save(jpegFileName, ImageFormat.Jpeg);

        var pngInfo = new FileInfo(pngFileName);
        var jpegInfo = new FileInfo(jpegFileName);

        if (jpegInfo.Length < pngInfo.Length)
        {
          pngInfo.Delete();
          screenFiles[i] = jpegFileName;
        }
        else
        {
          jpegInfo.Delete();
          screenFiles[i] = pngFileName;
        }

        i++;
      }

      return screenFiles;
    }

    /// <summary>
    /// Returns one bitmap per screen, owned by the caller; HandleError disposes them after the
    /// dialog returns.
    /// </summary>
    [NotNull]
    private static ICollection<Bitmap> ScreenShot()
    {
      var bitmapList = new List<Bitmap>();

      foreach (Screen screen in Screen.AllScreens)
      {
        if (screen != null)
        {
          bitmapList.Add(ScreenShot(screen));
        }
      }

      return bitmapList;
    }

    /// <summary>
    /// Copies the screen's area of the virtual desktop to the bitmap's origin. A monitor at X=1920
    /// is copied starting from (1920, 0) into (0, 0).
    /// </summary>
    private static Bitmap ScreenShot([NotNull] Screen screen)
    {
      var memoryImage = new Bitmap(
        screen.Bounds.Width,
        screen.Bounds.Height,
        PixelFormat.Format32bppArgb);

      using (Graphics memoryGraphics = Graphics.FromImage(memoryImage))
      {
        memoryGraphics.CopyFromScreen(
          screen.Bounds.X,
          screen.Bounds.Y,
          0,
          0,
          screen.Bounds.Size,
          CopyPixelOperation.SourceCopy);
      }

      return memoryImage;
    }

    /// <summary>
    /// Drops the oldest entries until the queue fits the limit. A limit of zero or less empties the
    /// queue.
    /// </summary>
    private static void UpdateQueueSize()
    {
      lock (_logData)
      {
        while (_logData.Count > _numberLogEntries)
        {
          _logData.Dequeue();
        }
      }
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Receives the report's base path without extension and may return file paths to add to the
    /// archive, or null. Returned files that exist are deleted after zipping.
    /// </summary>
    [CanBeNull]
    public delegate IList<string> ApplicationLogEventHandler(string filename);

    #endregion
  }
}
