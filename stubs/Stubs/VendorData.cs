// Stand-in support: reads the sample vendor data (the JSON file named by the environment
// variable VENDOR_DATA) that the RWXComLibrary stand-in and stubs/VendorApi answer from.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class VendorData
    {
        /// <summary>
        /// One section of the data file as T, or default(T) when the file has no such section.
        /// </summary>
        public static T Read<T>(string Section)
        {
            string path = Environment.GetEnvironmentVariable("VENDOR_DATA");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("VENDOR_DATA names no vendor data file");
            JToken data = JObject.Parse(File.ReadAllText(path))[Section];
            return data == null ? default(T) : data.ToObject<T>();
        }
    }
}
