// Stand-in for System.Management (WMI), which Mono does not implement. It holds only the members
// that USBEvent and ErrorReporter.Handler call. The event watcher reports the unit stand-in
// (../unit) being plugged or unplugged: it polls whether the unit's state file, named by the
// environment variable WELDELIX_UNIT_FILE, exists. The searcher finds no objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Management
{
    public class ManagementPath
    {
        internal ManagementPath(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class ManagementBaseObject : Component
    {
        private readonly ManagementPath _classPath;
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            _classPath = new ManagementPath(className);
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }

        public virtual ManagementPath ClassPath
        {
            get { return _classPath; }
        }

        public virtual PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(_properties); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> properties)
            : base(className, properties)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public bool IsArray
        {
            get { return Value is Array; }
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly Dictionary<string, object> _properties;

        internal PropertyDataCollection(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public PropertyDataEnumerator GetEnumerator()
        {
            return new PropertyDataEnumerator(_properties);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class PropertyDataEnumerator : ItemEnumerator<PropertyData>
        {
            internal PropertyDataEnumerator(IEnumerable<KeyValuePair<string, object>> properties)
                : base(properties.Select(property => new PropertyData(property.Key, property.Value)))
            {
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : ItemEnumerator<ManagementBaseObject>
        {
            internal ManagementObjectEnumerator(IEnumerable<ManagementBaseObject> objects)
                : base(objects)
            {
            }
        }
    }

    /// <summary>
    /// The typed enumerator that both collections' enumerators are.
    /// </summary>
    public class ItemEnumerator<T> : IEnumerator, IDisposable
    {
        private readonly IEnumerator<T> _items;

        internal ItemEnumerator(IEnumerable<T> items)
        {
            _items = items.GetEnumerator();
        }

        public T Current
        {
            get { return _items.Current; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return _items.MoveNext();
        }

        public void Reset()
        {
            _items.Reset();
        }

        public void Dispose()
        {
            _items.Dispose();
        }
    }

    /// <summary>
    /// Finds no objects: there is no WMI repository here.
    /// </summary>
    public class ManagementObjectSearcher : Component
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(new List<ManagementBaseObject>());
        }
    }

    public class EventQuery
    {
    }

    public class WqlEventQuery : EventQuery
    {
        public string EventClassName { get; set; }

        public TimeSpan WithinInterval { get; set; }

        public string Condition { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Every WithinInterval, checks whether the unit's state file exists, and on a change raises
    /// an __InstanceCreationEvent or __InstanceDeletionEvent for the unit's USB device.
    /// </summary>
    public class ManagementEventWatcher : Component
    {
        // The ids of the unit stand-in.
        private const string UnitDevice = @"USB\\VID_12B0&PID_1001\\5&2F4D1A0&0&1";
        private readonly WqlEventQuery _query;
        private Timer _timer;
        private bool _present;

        public ManagementEventWatcher(EventQuery query)
        {
            _query = (WqlEventQuery)query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            _present = UnitPresent;
            _timer = new Timer(Poll, null, _query.WithinInterval, _query.WithinInterval);
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Stop();
            base.Dispose(disposing);
        }

        private static bool UnitPresent
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("WELDELIX_UNIT_FILE");
                return !string.IsNullOrEmpty(path) && File.Exists(path);
            }
        }

        private void Poll(object state)
        {
            bool present = UnitPresent;
            if (present == _present)
                return;
            _present = present;

            var targetInstance = new ManagementBaseObject("Win32_USBControllerDevice", new Dictionary<string, object>
            {
                { "Dependent", @"\\" + Environment.MachineName + @"\root\cimv2:Win32_PnPEntity.DeviceID=""" + UnitDevice + @"""" }
            });
            var newEvent = new ManagementBaseObject(present ? "__InstanceCreationEvent" : "__InstanceDeletionEvent",
                new Dictionary<string, object> { { "TargetInstance", targetInstance } });

            EventArrivedEventHandler handler = EventArrived;
            if (handler != null)
                handler(this, new EventArrivedEventArgs(newEvent));
        }
    }
}
