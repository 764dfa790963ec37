using System;
using System.Windows.Forms;

namespace JalreVia
{
    internal static class Program
    {
        /// <summary>
        /// Starts the monitor hidden, or shown with the argument "show". The monitor shows and
        /// hides itself and ends the process itself, so it is not the message loop's main form.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.ThreadException += ErrorReporter.Handler.HandleError;
            AppDomain.CurrentDomain.UnhandledException += ErrorReporter.Handler.HandleError;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new Monitor(args);
            Application.Run();
        }
    }
}
