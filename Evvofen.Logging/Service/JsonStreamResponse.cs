/*
 * Serializes one object or a sequence to UTF-8 JSON, optionally gzip-compressed, into the memory
 * stream itself, so the stream can be returned directly as a web response body.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Evvofen.Logging.Service
{
    public class JsonStreamResponse<T> : MemoryStream
    {
        public JsonStreamResponse(IEnumerable<T> items, bool gzip = false)
        {
            Serialize(items, gzip);
        }

        public JsonStreamResponse(T item, bool gzip = false)
        {
            Serialize(item, gzip);
        }

        private void Serialize(object o, bool gzip)
        {
            // Outside a WCF web call there is no current context, and the content type is not set.
            if ((WebOperationContext.Current != null) && (WebOperationContext.Current.OutgoingResponse != null))
            {
                WebOperationContext.Current.OutgoingResponse.ContentType = @"application/json; charset=utf-8";
            }

            // Property names become camelCase, dates are written in ISO 8601 form and null
            // properties are left out.
            var jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = new List<JsonConverter> {new IsoDateTimeConverter()},
                NullValueHandling = NullValueHandling.Ignore,
            };

            var json = JsonConvert.SerializeObject(o, jsonSettings);
            
            var buffer = Encoding.UTF8.GetBytes(json);
            if (gzip)
            {
                // leaveOpen keeps this stream usable after the GZipStream is disposed; that
                // disposal writes the gzip trailer.
                using (var compressStream = new GZipStream(this, CompressionMode.Compress, leaveOpen: true))
                {
                    compressStream.Write(buffer, 0, buffer.Length);
                }
            }
            else { Write(buffer, 0, buffer.Length); }
            // Rewinds the stream so the reader starts at the first byte.
            this.Position = 0;   
        }
    }
}
