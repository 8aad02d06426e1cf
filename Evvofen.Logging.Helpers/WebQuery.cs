/*
 * Fetches a JSON array from a URL over HTTP and deserializes it into items. Property names are
 * camel-cased, dates are ISO, and JSON nulls are skipped. Enumeration walks the last fetched
 * array, and the first enumeration fetches synchronously if nothing has been fetched yet.
 * LogWebQuery optionally wraps the response stream in gzip decompression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Evvofen.Logging.Helpers
{
    public class WebQuery<T> : IEnumerable<T>
        where T : new()
    {
        private readonly Uri logAddress;
        /// <summary>
        /// The field stays null until the first successful Refresh or RefreshAsync, and is replaced
        /// as a whole on each later one.
        /// </summary>
        private T[] items;

        public WebQuery(Uri logAddress)
        {
            this.logAddress = logAddress;
        }

        public void Refresh()
        {
            string raw = null;

            // The request is a plain GET. A non-success status makes GetResponse throw before
            // anything is read.
            using (var response = (HttpWebResponse)WebRequest.CreateHttp(logAddress).GetResponse())
            using (var dataStream = GetDataStream(response))
            {
                using (var reader = new StreamReader(dataStream))
                {
                    raw = reader.ReadToEnd();
                    reader.Close();
                }

                response.Close();
            }

            // The items are replaced only after the whole body has been read, so a failed request
            // keeps the previous array.
            items = Deserialize(raw);
        }

        public async Task RefreshAsync()
        {
            string raw = null;

            using (var response = (HttpWebResponse) await WebRequest.CreateHttp(logAddress).GetResponseAsync())
            using (var dataStream = GetDataStream(response))
            {
                using (var reader = new StreamReader(dataStream))
                {
                    // Reading the whole body as text before deserializing lets the body pass
                    // through GetDataStream, which LogWebQuery uses to decompress it.
                    raw = await reader.ReadToEndAsync();
                    reader.Close();
                }

                response.Close();
            }

            items = Deserialize(raw);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The first enumeration blocks on a synchronous fetch. Later enumerations reuse the
            // array until another refresh.
            if (items == null)
                Refresh();

            // The enumerator keeps this array reference, so a refresh during enumeration does not
            // change the items being walked.
            return new ArrayEnumerator(items);
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        protected S Deserialize<S>(string fetchedResponse)
        {
            // With NullValueHandling.Ignore, a JSON null leaves the property at its default, and
            // IsoDateTimeConverter reads ISO 8601 date text.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = new List<JsonConverter>
                {
                    new IsoDateTimeConverter(),
                },
                NullValueHandling = NullValueHandling.Ignore
            };

            return JsonConvert.DeserializeObject<S>(fetchedResponse, settings);
        }

        /// <summary>
        /// Subclasses override this to change the parsed shape, for example to flatten nested
        /// records into T.
        /// </summary>
        protected virtual T[] Deserialize(string fetchedResponse)
        {
            return this.Deserialize<T[]>(fetchedResponse);
        }

        /// <summary>
        /// This is the hook where LogWebQuery inserts decompression.
        /// </summary>
        protected virtual Stream GetDataStream(HttpWebResponse response)
        {
            return response.GetResponseStream();
        }

        private class ArrayEnumerator : IEnumerator<T>
        {
            private readonly T[] items;
            private int currentIndex;

            public ArrayEnumerator(T[] items)
            {
                this.items = items;
                // Starting at -1 means the first MoveNext lands on index 0.
                this.currentIndex = -1;
            }

            public T Current
            {
                get
                {
                    return this.items[this.currentIndex];
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public bool MoveNext()
            {
                // For a two-item array, MoveNext returns true, true, then false.
                return ++this.currentIndex < this.items.Length;
            }

            public void Reset()
            {
                this.currentIndex = -1;
            }

            public void Dispose()
            {
                // Dispose only rewinds the index, since the enumerator owns nothing that needs
                // releasing.
                this.currentIndex = -1;
            }
        }
    }

    public class LogWebQuery<T> : WebQuery<T>
        where T : new()
    {
        /// <summary>
        /// This flag only controls how the response is decoded. The compression parameter in the
        /// URL is added by the callers' BuildQuery.
        /// </summary>
        private readonly bool compressedLog;

        public LogWebQuery(Uri logAddress)
            : this(logAddress, false)
        { }

        public LogWebQuery(Uri logAddress, bool compressedLog)
            : base(logAddress)
        {
            this.compressedLog = compressedLog;
        }

        protected override Stream GetDataStream(HttpWebResponse response)
        {
            Stream dataStream = base.GetDataStream(response);
            if (this.compressedLog)
                return new System.IO.Compression.GZipStream(dataStream, System.IO.Compression.CompressionMode.Decompress, true);

            return dataStream;
        }
    }
}
