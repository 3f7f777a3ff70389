// Stand-in for WMI (System.Management), which Mono does not implement: only the members that
// AppController uses. A watcher polls the enclosure stand-in (Enclosure.Find) every WITHIN
// seconds of its query, and raises __InstanceCreationEvent or __InstanceDeletionEvent, the
// class that its query names, when an enclosure appears or drops off.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Stubs;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementPath
    {
        public string ClassName { get; internal set; }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className, params PropertyData[] properties)
        {
            ClassPath = new ManagementPath { ClassName = className };
            Properties = properties.ToList();
        }

        public ManagementPath ClassPath { get; }
        public List<PropertyData> Properties { get; }
    }

    public class ManagementEventWatcher
    {
        private readonly string eventClass;
        private readonly int interval;
        private Timer timer;
        private HashSet<string> known;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            // Only the class after FROM and the number after WITHIN are read from the query. Any
            // WHERE clause is ignored, unlike WMI, which delivers only the events that match it.
            eventClass = Regex.Match(query.QueryString, @"FROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            Match within = Regex.Match(query.QueryString, @"WITHIN\s+(\d+)", RegexOptions.IgnoreCase);
            interval = within.Success ? int.Parse(within.Groups[1].Value) * 1000 : 1000;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            known = new HashSet<string>(Enclosure.Find());
            timer = new Timer(Poll, null, interval, interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void Poll(object state)
        {
            HashSet<string> now = new HashSet<string>(Enclosure.Find());
            // Any class other than __InstanceCreationEvent is handled as a removal here, unlike
            // WMI, which raises each event class only for its own kind of change.
            IEnumerable<string> changed = eventClass == "__InstanceCreationEvent" ? now.Except(known) : known.Except(now);
            known = now;
            foreach (string deviceId in changed.ToList())
            {
                ManagementBaseObject instance = new ManagementBaseObject("Win32_PnPEntity", new PropertyData { Name = "DeviceID", Value = deviceId });
                EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(eventClass, new PropertyData { Name = "TargetInstance", Value = instance })));
            }
        }
    }
}
