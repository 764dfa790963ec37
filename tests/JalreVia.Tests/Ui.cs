using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share one display, one unit stand-in and ErrorReporter's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalreVia.Tests
{
    /// <summary>
    /// Runs window tests on threads of their own, pumps their messages, and answers the modal
    /// dialogs that open on them.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Runs body on a new STA thread. The thread ends with the test, so ErrorReporter no longer
        /// lists it if the test registered it.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception(error.Message, error);
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int milliseconds)
        {
            WaitFor(() => false, milliseconds);
        }

        /// <summary>
        /// While it runs, hands each form that opens on this thread from now on to answer once.
        /// </summary>
        public static System.Windows.Forms.Timer Answer(Action<Form> answer)
        {
            var answered = new System.Collections.Generic.HashSet<Form>(Application.OpenForms.Cast<Form>());
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form.Visible && answered.Add(form))
                    {
                        // A form the test did not expect, such as an error message, is closed.
                        try { answer(form); }
                        catch (Exception) { form.Close(); }
                    }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Answers Mono's save dialog with fileName, or cancels it when fileName is null.
        /// </summary>
        public static void Save(Form dialog, string fileName)
        {
            if (fileName != null)
                All<ComboBox>(dialog).First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
            Button(dialog, fileName != null ? "Save" : "Cancel").PerformClick();
        }

        public static Button Button(Control parent, string text)
        {
            return All<Button>(parent).First(button => button.Text.Replace("&", "") == text);
        }

        public static System.Collections.Generic.IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T inner in All<T>(child)) yield return inner;
            }
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static string TempPath(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "jalrevia-tests");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }
    }
}
