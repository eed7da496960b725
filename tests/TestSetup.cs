using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestSetup
    {
        /// <summary>Points the stand-ins at the tests' own vendor data.</summary>
        public static void UseTestData()
        {
            Environment.SetEnvironmentVariable("VENDOR_DATA", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendor-data.json"));
        }
    }
}
