// Stand-in for the Windows event channel reader (System.Diagnostics.Eventing.Reader), which Mono
// lacks: the members that the cluster controller calls. A channel is a text file at the channel's
// path under the folder named by the EVENT_CHANNELS environment setting; each line appended after
// Enabled = true is one record, "ID PROPERTY0 [PROPERTY1 ...]", raised in order on the watcher's
// own thread.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogQuery
    {
        internal readonly string path;

        /// <summary>
        /// pathType is ignored here. The Windows class reads a LogName path as a channel name, not
        /// as a file path.
        /// </summary>
        public EventLogQuery(string path, PathType pathType)
        {
            this.path = Path.Combine(Environment.GetEnvironmentVariable("EVENT_CHANNELS") ?? "", path);
        }
    }

    public class EventProperty
    {
        public object Value { get; internal set; }
    }

    public class EventRecord
    {
        public int Id { get; internal set; }
        public IList<EventProperty> Properties { get; internal set; }
    }

    public class EventRecordWrittenEventArgs : EventArgs
    {
        public EventRecord EventRecord { get; internal set; }
    }

    public class EventLogWatcher
    {
        private readonly string path;
        private volatile bool enabled;

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public EventLogWatcher(EventLogQuery query)
        {
            path = query.path;
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                bool start = value && !enabled;
                enabled = value;
                if (start)
                {
                    FileStream channel = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    channel.Seek(0, SeekOrigin.End);
                    new Thread(() => read(channel)) { IsBackground = true }.Start();
                }
            }
        }

        private void read(FileStream channel)
        {
            using (StreamReader reader = new StreamReader(channel))
            {
                StringBuilder line = new StringBuilder();
                while (enabled)
                {
                    int c = reader.Read();
                    if (c == -1)
                        Thread.Sleep(100);
                    else if (c != '\n')
                        line.Append((char) c);
                    else
                    {
                        // Every property value is the field's text, a string. The Windows reader
                        // gives each property its typed event data value.
                        string[] fields = line.ToString().Split(new[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        line.Clear();
                        if (fields.Length > 0)
                            EventRecordWritten?.Invoke(this, new EventRecordWrittenEventArgs
                            {
                                EventRecord = new EventRecord
                                {
                                    Id = int.Parse(fields[0]),
                                    Properties = fields.Skip(1).Select(p => new EventProperty { Value = p }).ToList()
                                }
                            });
                    }
                }
            }
        }
    }
}
