// Stand-in for the Android platform's system resources and Application.Properties store: no
// system styles, and the properties kept in a file beside the database.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using RetailMobility.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RetailMobility.Host
{
    public class HostResources : ISystemResourcesProvider, IDeserializer
    {
        private static string PropertiesFile => Path.Combine(Globals.AppDataPath, "Properties.xml");

        /// <summary>
        /// Gives an empty dictionary, so none of the system styles that the Android provider
        /// supplies are there.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> dicProperties = new Dictionary<string, object>();
            if (File.Exists(PropertiesFile))
            {
                using (FileStream fsFile = File.OpenRead(PropertiesFile))
                    dicProperties = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(fsFile);
            }
            return Task.FromResult(dicProperties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> dicProperties)
        {
            lock (this)
            {
                var dicCopy = new Dictionary<string, object>(dicProperties);
                Directory.CreateDirectory(Globals.AppDataPath);
                using (FileStream fsFile = File.Create(PropertiesFile))
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(fsFile, dicCopy);
            }
            return Task.CompletedTask;
        }
    }
}
