/*
 * Gathers configuration changesets from every *.auditLog.configuration.json file in the running
 * assembly's directory and returns them as one JSON stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Evvofen.Logging.Service
{
    class ConfigurationLogProvider
    {
        private readonly string[] logFiles;

        public ConfigurationLogProvider()
        {
            var path =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The file list is fixed when the provider is built, so files created later are not
            // read by this instance; the File.Exists check below skips files removed since then.
            logFiles = Directory.GetFiles(path, "*.auditLog.configuration.json", SearchOption.TopDirectoryOnly);
        }

        public Stream GetConfigurationChanges(bool compress)
        {
            var changesets = new List<ConfigurationChangeset>();
            foreach (var file in logFiles)
            {
                if (File.Exists(file))
                {
                    using (var textReader = File.OpenText(file))
                    { 
                       // Each file must hold a JSON array of changesets. The arrays are appended
                       // in file order without sorting.
                       var deserialized = (List<ConfigurationChangeset>) new JsonSerializer().Deserialize(textReader, typeof (List<ConfigurationChangeset>));
                       changesets.AddRange(deserialized);
                    }
                }
            }

            return new JsonStreamResponse<ConfigurationChangeset>(changesets, compress);
        }

    }
}
