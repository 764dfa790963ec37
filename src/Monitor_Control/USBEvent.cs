using System;
using System.Management;
using JetBrains.Annotations;

namespace Monitor_Control
{
    /// <summary>
    ///     USB ManagementEventWatcher for WeldeLix Device
    ///     Watching for Vid 12B0
    /// </summary>
    internal class USBEvent : IDisposable
    {
        private const string WELDELIX_VID = "12B0";
        private ManagementEventWatcher _watcher;


        #region Delegates
        /// <summary>
        ///     WeldeLix MMI is connected via USB event handler
        /// </summary>
        internal event EventHandler<EventArgs> WeldelixConnected;

        /// <summary>
        ///     WeldeLix MMI is disconnected via USB event handler
        /// </summary>
        internal event EventHandler<EventArgs> WeldelixDisconnected;
        #endregion


        #region EventManagement
        /// <summary>
        ///     USB event on Monitor
        /// </summary>
        internal void Start()
        {
            try
            {
                // WMI polls every second for creations, deletions and modifications of
                // Win32_USBControllerDevice associations, so a notification can trail the plug
                // event by up to a second.
                WqlEventQuery query = new WqlEventQuery
                {
                    EventClassName = "__InstanceOperationEvent",
                    WithinInterval = new TimeSpan(0, 0, 1),
                    Condition = @"TargetInstance ISA 'Win32_USBControllerDevice' "
                };
                _watcher = new ManagementEventWatcher(query);
                // The handler is attached before Start so the first event is not missed.
                _watcher.EventArrived += Usb_EventArrived;
                _watcher.Start();
            }
            catch (Exception)
            {
                // Any setup failure is swallowed here: the watcher is torn down and no events are
                // raised.
                Stop();
            }
        }


        /// <summary>
        ///     Stopping USB event on monitor
        /// </summary>
        internal void Stop()
        {
            // Nothing to stop when Start never created the watcher.
            if (_watcher == null) return;
            _watcher.Stop();
            _watcher.EventArrived -= Usb_EventArrived;
            _watcher.Dispose();
        }
        #endregion


        #region Event Handler
        /// <summary>
        ///     On USB Device change
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Event Arguments</param>
        private void Usb_EventArrived(object sender, [NotNull] EventArrivedEventArgs e)
        {
            // WMI raises this on a background thread, so subscribers that touch forms must marshal
            // to the UI thread.
            ManagementBaseObject instance = (ManagementBaseObject) e.NewEvent["TargetInstance"];

            string dependent = instance["Dependent"].ToString();
            int vidInd = dependent.IndexOf("VID");
            int pidInd = dependent.IndexOf("PID");
            // Skips "VID" and one separator, then takes the four-character id; a shorter Dependent
            // string throws here.
            string vid = dependent.Substring(vidInd + 4, 4);
            string pid = dependent.Substring(pidInd + 4, 4);

            if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
            {
                if (vid != WELDELIX_VID || WeldelixDisconnected == null) return;
                WeldelixDisconnected(sender, e);
                return;
            }


            // Modification events match neither branch and raise nothing.
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                if (vid == WELDELIX_VID && WeldelixConnected != null)
                    WeldelixConnected(sender, e);
        }
        #endregion


        #region IDisposable for garbage collector
        /// <summary>
        ///     Dispose of any unused resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        ///     Releases unused resources if disposing
        /// </summary>
        /// <param name="disposing">
        ///     true if disposing; false otherwise
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _watcher != null) _watcher.Dispose();
        }
        #endregion
    }
}
