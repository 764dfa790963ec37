/*
 * Drives ErrorReporter's Handler end to end on STA threads. Each test answers the handler dialog
 * or the save dialog through Ui.Answer, then unzips the written report with Ionic.Zip and searches
 * its log text. Reports go to named paths in a shared temp folder, which NewReport clears first.
 * Handler keeps its log, listeners, entry count and registered threads in static state, so tests
 * undo their changes in finally blocks. LogEntries and ForgetRegisteredThreads read and clear
 * private static fields by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ErrorReporter;
using Ionic.Zip;
using Xunit;

namespace JalreVia.Tests
{
    /// <summary>
    /// Jobs 22 to 24: reports as the example makes them, with the dialogs answered.
    /// </summary>
    public class ErrorReporterTests
    {
        /// <summary>
        /// Reads Handler's private static _logData and turns each entry into its text.
        /// </summary>
        internal static string[] LogEntries()
        {
            var log = (IEnumerable)typeof(Handler).GetField("_logData", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return log.Cast<object>().Select(entry => entry.ToString()).ToArray();
        }

        /// <summary>
        /// _threads holds an object whose own _threads field is a list of registered threads;
        /// clearing it keeps an endless test thread out of later reports.
        /// </summary>
        internal static void ForgetRegisteredThreads()
        {
            object threads = typeof(Handler).GetField("_threads", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            ((IList)Ui.Field<object>(threads, "_threads")).Clear();
        }

        /// <summary>
        /// Unpacks a report; returns its files' names and the log's text.
        /// </summary>
        private static string Open(string report, out string[] names)
        {
            // The log entry is named from the report's base name, e.g. crash.zi_ holds
            // crash_log.log, and names are sorted so tests can index them.
            using (ZipFile zip = ZipFile.Read(report))
            {
                names = zip.Entries.Select(entry => entry.FileName).OrderBy(name => name).ToArray();
                var text = new MemoryStream();
                zip[Path.GetFileNameWithoutExtension(report) + "_log.log"].Extract(text);
                return System.Text.Encoding.UTF8.GetString(text.ToArray());
            }
        }

        /// <summary>
        /// The file is deleted first, so a report left by an earlier run cannot satisfy the
        /// asserts.
        /// </summary>
        private static string NewReport(string name)
        {
            string report = Ui.TempPath(name + ".zi_");
            File.Delete(report);
            return report;
        }

        /// <summary>
        /// SaveLogExternal opens a save dialog, which the answer fills with the report path;
        /// callers run this inside Ui.Run.
        /// </summary>
        private static void SaveManually(string report)
        {
            using (Ui.Answer(form => Ui.Save(form, report)))
                Handler.SaveLogExternal();
        }

        [Fact]
        public void AnUnhandledExceptionOpensTheDialogAndSavesTheReport()
        {
            string report = NewReport("crash");
            // The file the listener writes next to the report; it must be gone once it is packed.
            string extra = Path.ChangeExtension(report, null) + "_extra.txt";
            // The listener gets the report's base name, writes an extra file, and returns its path
            // to be packed.
            Handler.ApplicationLogEventHandler listener = baseName =>
            {
                File.WriteAllText(baseName + "_extra.txt", "from the listener");
                return new[] { baseName + "_extra.txt" };
            };
            // AppLog is static, so the listener is removed in finally even if the run throws.
            Handler.AppLog += listener;
            string shown = null;
            try
            {
                Ui.Run(() =>
                {
                    var window = new Form { Text = "Host window" };
                    window.Show();
                    Handler.Log("before the crash");
                    var exception = new InvalidOperationException("broken", new ArgumentException("inner cause"));
                    exception.Data["setting"] = "value";
                    using (Ui.Answer(form =>
                    {
                        // HandlerGui is read, given a user message and continued; any other form
                        // is taken to be the save dialog.
                        if (form is HandlerGui)
                        {
                            shown = Ui.All<TextBox>(form).First().Text;
                            Ui.Field<TextBox>(form, "_messageTextBox").Text = "typed by the user";
                            Ui.Button(form, "Continue").PerformClick();
                        }
                        else Ui.Save(form, report);
                    }))
                        Handler.HandleError(window, new ThreadExceptionEventArgs(exception));
                    window.Dispose();
                });
            }
            finally
            {
                Handler.AppLog -= listener;
            }

            // Line breaks are normalised before comparing the text the dialog showed.
            Assert.StartsWith("System.InvalidOperationException\r\nbroken\r\n", shown.Replace(Environment.NewLine, "\r\n"));
            string[] names;
            string log = Open(report, out names);
            // Three entries: the listener's file, the log, and one screenshot as png or jpg.
            Assert.Equal(3, names.Length);
            Assert.Equal("crash_extra.txt", names[0]);
            Assert.Equal("crash_log.log", names[1]);
            Assert.Matches(@"^crash_screen0\.(png|jpg)$", names[2]);
            // The loose extra file and log no longer exist outside the archive.
            Assert.False(File.Exists(extra));
            Assert.False(File.Exists(Path.ChangeExtension(report, null) + "_log.log"));
            // The log carries the typed message, the exception, its inner cause, a Data key, the
            // open forms, machine details, and the entry logged before.
            foreach (string part in new[] { "Custom message:\ntyped by the user", "System.InvalidOperationException: broken", "Inner exception:",
                                            "inner cause", "setting:", "Open Forms:\nHost window", "Machine Name: ", "Free Space: ", "before the crash" })
                Assert.Contains(part, log.Replace("\r\n", "\n"));
        }

        [Fact]
        public void TheMessageOnlyVariantsShowTheMessageAndAskForAReportOnRequest()
        {
            string report = NewReport("optional");
            string shown = null;
            bool offered = false, asked = false;
            Ui.Run(() =>
            {
                using (Ui.Answer(form =>
                {
                    if (form is HandlerGui)
                    {
                        shown = Ui.All<TextBox>(form).First().Text;
                        // The report checkbox is offered, but continuing without ticking it opens
                        // no save dialog.
                        offered = Ui.All<CheckBox>(form).Single().Visible;
                        Ui.Button(form, "Continue").PerformClick();
                    }
                    else
                    {
                        asked = true;
                        Ui.Save(form, report);
                    }
                }))
                    Handler.HandleErrorMessageOnlyDoNotForce(null, new ThreadExceptionEventArgs(new InvalidOperationException("only this")));

                string saved = null;
                // SaveMethod is replaced so the test sees the name passed to it rather than a file
                // being written.
                var gui = new HandlerGui(new InvalidOperationException("exit"), false, true) { SaveMethod = name => saved = name };
                using (Ui.Answer(form =>
                {
                    if (form is HandlerGui)
                    {
                        // Ticking the box and exiting brings up the save dialog; cancelling it
                        // passes "" to SaveMethod.
                        Ui.All<CheckBox>(form).Single().Checked = true;
                        Ui.Button(form, "Exit application").PerformClick();
                    }
                    else Ui.Save(form, null);
                }))
                    gui.GetLogPath(null);
                Assert.Equal(HandlerResult.ExitApplication, gui.Result);
                Assert.Equal("", saved);
            });

            Assert.Equal("only this", shown);
            Assert.True(offered);
            Assert.False(asked);
            Assert.False(File.Exists(report));
        }

        [Fact]
        public void TheLogKeepsItsLastEntriesAndAllSevereOnesInTimeOrder()
        {
            string report = NewReport("log");
            Ui.Run(() =>
            {
                Handler.ClearLog();
                // Only the last 3 plain entries are kept, but a severe one survives even though it
                // is older.
                Handler.NumberLogEntries = 3;
                try
                {
                    Handler.LogSevere("severe first");
                    foreach (string entry in new[] { "entry 1", "entry 2", "entry 3", "entry 4", "entry 5" })
                    {
                        // The pauses give the entries distinct times, so their order in the log
                        // can be checked.
                        Thread.Sleep(20);
                        Handler.Log(entry);
                    }
                    // Registers the Ui.Run thread, which ends with this run.
                    Handler.RegisterThread("reporting thread");
                    SaveManually(report);
                }
                finally
                {
                    // The entry count is static, so it is reset in finally.
                    Handler.NumberLogEntries = 200;
                }
            });

            string[] names;
            string log = Open(report, out names);
            // Entries 1 and 2 fall out; the severe entry and entries 3 to 5 appear in time order,
            // and the log text is the failure message.
            Assert.DoesNotContain("entry 2", log);
            int[] order = new[] { "severe first", "entry 3", "entry 4", "entry 5" }.Select(entry => log.IndexOf(entry)).ToArray();
            Assert.True(order[0] >= 0 && order.SequenceEqual(order.OrderBy(index => index)), log);
            Assert.Contains("Thread Name: reporting thread", log);

            Handler.ClearLog();
            Assert.Empty(LogEntries());
        }

        [Fact]
        public void AReportThatFailsResumesTheThreadsItSuspended()
        {
            int steps = 0;
            // Background, so the endless loop cannot keep the process alive.
            var worker = new Thread(() =>
            {
                Handler.RegisterThread("worker");
                while (true)
                {
                    Interlocked.Increment(ref steps);
                    Thread.Sleep(1);
                }
            }) { IsBackground = true };
            worker.Start();
            try
            {
                // Waits until the worker has started counting.
                Assert.True(SpinWait.SpinUntil(() => steps > 0, 2000));
                // Mono cannot take the stack of another thread, so the report fails there.
                Assert.ThrowsAny<Exception>(() => Ui.Run(() => SaveManually(NewReport("failed"))));
                // steps rises again after the failed report, so the worker was resumed.
                int before = steps;
                Assert.True(SpinWait.SpinUntil(() => steps > before, 2000));
            }
            finally
            {
                // The worker stays alive, so it is dropped from the list before later tests
                // report.
                ForgetRegisteredThreads();
            }
        }

        [Fact]
        public void AManualReportHasNoExceptionAndNoScreenshot()
        {
            string report = NewReport("manual");
            Ui.Run(() => SaveManually(report));
            string[] names;
            string log = Open(report, out names);
            // A manual report packs only its log, with no screenshot.
            Assert.Equal(new[] { "manual_log.log" }, names);
            Assert.Contains("Custom message:" + Environment.NewLine + "manual log", log);
            Assert.DoesNotContain("Exception:", log);
        }
    }
}
