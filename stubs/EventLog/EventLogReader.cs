// Stand-in for the Windows event log, which keeps the events of the Admin and Operational channels,
// and for the System.Diagnostics.Eventing.Reader types the project calls (Mono's runtime has none).
// Each log is a file of JSON lines, one record a line, in a folder: EVENTLOG_FOLDER if that variable is
// set, else 'EventLog' under the temp folder. Log names compare case-insensitively, as on Windows.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace System.Diagnostics.Eventing.Reader
{
    internal static class EventLogStore
    {
        private static readonly object WriteLock = new object();

        private static string FileOf(string logName)
        {
            string folder = Environment.GetEnvironmentVariable("EVENTLOG_FOLDER");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "EventLog");
            }

            return Path.Combine(folder, logName.ToLowerInvariant() + ".log");
        }

        /// <summary>
        /// Appends a record whose id counts up per log, with its named values and their types.
        /// </summary>
        public static void Append(string logName, int eventId, string[] names, object[] values)
        {
            string path = FileOf(logName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (WriteLock)
            {
                using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    var record = new StoredRecord
                    {
                        RecordId = 1 + new StreamReader(file, Encoding.UTF8).ReadToEnd().Count(c => c == '\n'),
                        Id = eventId,
                        TimeCreated = DateTime.UtcNow,
                        Data = names.Select((name, i) => new StoredValue
                        {
                            Name = name,
                            Type = values[i].GetType().FullName,
                            Value = Convert.ToString(values[i], CultureInfo.InvariantCulture)
                        }).ToList()
                    };
                    var line = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(record) + "\n");
                    file.Seek(0, SeekOrigin.End);
                    file.Write(line, 0, line.Length);
                }
            }
        }

        /// <summary>
        /// The complete records of a log in log order; a log that holds none yet is empty.
        /// </summary>
        public static IEnumerable<StoredRecord> Read(string logName)
        {
            string path = FileOf(logName);
            if (!File.Exists(path))
            {
                return Enumerable.Empty<StoredRecord>();
            }

            string text;
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            // A line still being written has no terminator yet and is left for the next read.
            return text.Substring(0, text.LastIndexOf('\n') + 1)
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(JsonConvert.DeserializeObject<StoredRecord>)
                .ToList();
        }
    }

    internal sealed class StoredRecord
    {
        public long RecordId { get; set; }
        public int Id { get; set; }
        public DateTime TimeCreated { get; set; }
        public List<StoredValue> Data { get; set; }
    }

    internal sealed class StoredValue
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public enum PathType
    {
        LogName = 1,
        FilePath = 2,
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; private set; }
        internal string Query { get; private set; }
    }

    /// <summary>
    /// Reads the log named by the query's Select Path (or the query's path), keeping the records
    /// within timediff(@SystemTime) &lt;= N milliseconds and, if the query lists any, of the listed
    /// EventIDs, in log order.
    /// </summary>
    public class EventLogReader : IDisposable
    {
        private readonly IEnumerator<StoredRecord> records;

        public EventLogReader(EventLogQuery eventQuery)
        {
            var select = XDocument.Parse(eventQuery.Query).Descendants("Select").First();
            string logName = (string)select.Attribute("Path") ?? eventQuery.Path;
            var window = Regex.Match(select.Value, @"timediff\(@SystemTime\)\s*<=\s*(\d+)");
            var eventIds = Regex.Matches(select.Value, @"EventID\s*=\s*(\d+)").Cast<Match>()
                .Select(m => int.Parse(m.Groups[1].Value)).ToList();
            DateTime since = window.Success ? DateTime.UtcNow.AddMilliseconds(-double.Parse(window.Groups[1].Value)) : DateTime.MinValue;
            records = EventLogStore.Read(logName)
                .Where(r => r.TimeCreated >= since && (eventIds.Count == 0 || eventIds.Contains(r.Id)))
                .GetEnumerator();
        }

        /// <summary>
        /// The next record, or null once there are no more.
        /// </summary>
        public EventLogRecord ReadEvent()
        {
            return records.MoveNext() ? new EventLogRecord(records.Current) : null;
        }

        public void Dispose()
        {
            records.Dispose();
        }
    }

    /// <summary>
    /// A record read from a stand-in log; it holds no native handle, so Dispose has nothing to free.
    /// </summary>
    public class EventLogRecord : IDisposable
    {
        private readonly StoredRecord record;

        internal EventLogRecord(StoredRecord record)
        {
            this.record = record;
        }

        public int Id
        {
            get { return record.Id; }
        }

        public long? RecordId
        {
            get { return record.RecordId; }
        }

        public DateTime? TimeCreated
        {
            get { return record.TimeCreated.ToLocalTime(); }
        }

        /// <summary>
        /// Each selected value in the type it was logged with, or null where the event has no value
        /// of that name.
        /// </summary>
        public IList<object> GetPropertyValues(EventLogPropertySelector propertySelector)
        {
            return propertySelector.Names.Select(name => record.Data.Where(d => d.Name == name)
                .Select(d => Convert.ChangeType(d.Value, Type.GetType(d.Type), CultureInfo.InvariantCulture))
                .FirstOrDefault()).ToList();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Takes the names of 'Event/EventData/Data[@Name='…']' paths.
    /// </summary>
    public class EventLogPropertySelector
    {
        public EventLogPropertySelector(IEnumerable<string> propertyQueries)
        {
            Names = propertyQueries.Select(q => Regex.Match(q, @"@Name='([^']*)'").Groups[1].Value).ToArray();
        }

        internal string[] Names { get; private set; }
    }
}
