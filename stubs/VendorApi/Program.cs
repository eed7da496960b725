// Starts the vendor web API stand-in: VendorApi.exe PORT (VENDOR_DATA names the data file).
using System;
using System.Threading;

namespace VendorApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new VendorServer(int.Parse(args[0]));
            Console.WriteLine("Vendor API stand-in on http://*:{0}/, data from {1}", args[0], Environment.GetEnvironmentVariable("VENDOR_DATA"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
