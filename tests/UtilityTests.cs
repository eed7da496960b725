/*
 * Unit tests for the static helpers of the core library: INI and XML settings, time conversion,
 * the updater call, logging, registry values, file listing, random values and hex. Each test uses
 * a new temp folder, or a Guid in a folder or key name, so repeated runs don't collide. Registry
 * is an alias for ConfigRegistry; the Windows registry class is named in full at the end of the
 * registry test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using quaravel.IntegratedMarketing.Core;
using quaravel.IntegratedMarketing.Core.Util;
using Xunit;
using OutErrLog = quaravel.IntegratedMarketing.Core.Util.OutErrLog.OutErrLog;
using Registry = quaravel.IntegratedMarketing.Core.Util.ConfigRegistry;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void IniKeysAreWrittenAndReadBack()
        {
            string file = Path.Combine(TestSetup.NewFolder(), "box.ini");
            ConfigIni.WriteValue("Login", "User", "tester", file);
            ConfigIni.WriteValue("Login", "Server", "local", file);
            // Writing an existing key again overwrites its value, while the other key in the
            // section stays as it was.
            ConfigIni.WriteValue("Login", "User", "other", file);
            Assert.Equal("other", ConfigIni.ReadValue("Login", "User", file));
            Assert.Equal("local", ConfigIni.ReadValue("Login", "Server", file));
            // A missing key, or a missing section, reads back as an empty string rather than null.
            Assert.Equal("", ConfigIni.ReadValue("Login", "Missing", file));
            Assert.Equal("", ConfigIni.ReadValue("Other", "User", file));
        }

        [Fact]
        public void XmlSettingsAreWrittenOverAndReadBack()
        {
            string file = Path.Combine(TestSetup.NewFolder(), "settings.xml");
            // Deserializing a file that doesn't exist returns null rather than throwing.
            Assert.Null(ConfigXML.Deserialize<string[]>(file));
            Assert.True(ConfigXML.Serialize(file, new[] { "a", "b", "c" }));
            // The shorter array replaces the whole file, so nothing of "b" or "c" is left behind.
            Assert.True(ConfigXML.Serialize(file, new[] { "d" }));
            Assert.Equal(new[] { "d" }, ConfigXML.Deserialize<string[]>(file));
            // Malformed XML also gives null.
            File.WriteAllText(file, "<broken");
            Assert.Null(ConfigXML.Deserialize<string[]>(file));
        }

        [Fact]
        public void TimeHelpersCountFromTheEightOClockBase()
        {
            DateTime start = new DateTime(2020, 1, 1);
            // 1999 ms gives 1 and -1999 ms gives -1, so TimeDiff counts whole seconds and
            // truncates toward zero.
            Assert.Equal(1, ExTime.TimeDiff(start, start.AddMilliseconds(1999)));
            Assert.Equal(-1, ExTime.TimeDiff(start, start.AddMilliseconds(-1999)));
            // Timestamp 10 maps to 08:00:10 on 1 January 1970, so the base is eight o'clock on
            // that day.
            Assert.Equal(new DateTime(1970, 1, 1, 8, 0, 10), ExTime.Timestamp2DateTime(10));
            // The reverse conversion gives 10000, which counts milliseconds, while
            // Timestamp2DateTime takes seconds.
            Assert.Equal(10000, ExTime.DateTime2Timestamp(new DateTime(1970, 1, 1, 8, 0, 10)));

            Stopwatch watch = Stopwatch.StartNew();
            ExTime.Sleep(200, false);
            // The range allows for timer slack: at least about 200 ms and at most one second.
            Assert.InRange(watch.ElapsedMilliseconds, 190, 1000);

            ExTime.SetDate(DateTime.Now);
        }

        [Fact]
        public void TheUpdaterIsAskedAndReportsNoUpdate()
        {
            StringBuilder url = new StringBuilder("http://update.vendor.example/box.xml");
            StringBuilder path = new StringBuilder(AppDomain.CurrentDomain.BaseDirectory);
            ValidateNetwork.CheckUpdate(IntPtr.Zero, url, path, new StringBuilder("Box.exe"), new StringBuilder("Box.exe"), new StringBuilder(""), false, false);
            ValidateNetwork.CheckUpdateV2(IntPtr.Zero, url, path, new StringBuilder("Box.exe"), new StringBuilder("Box.exe"), new StringBuilder(""), false, false, true);
            // Both update checks are made first; after them the updater reports no update.
            Assert.False(ValidateNetwork.GetUpdateStats());
        }

        [Fact]
        public void SaveLogAppendsADatedLine()
        {
            string folder = "log-" + Guid.NewGuid().ToString("N");
            // A null folder sends the line to SyncLog under the base directory, as the last
            // assertion reads.
            OutErrLog.SaveLog("first", null);
            OutErrLog.SaveLog("one", folder);
            OutErrLog.SaveLog("two", folder);
            // Logs go to one file per day, named yyyyMMdd.log.
            string name = DateTime.Now.ToString("yyyyMMdd") + ".log";
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, name));
            // Two lines in order show that each call appends to the day's file.
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[.+\]one$", lines[0]);
            Assert.EndsWith("]first", File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncLog", name)).Last());
        }

        [Fact]
        public void RegistryValuesAreSetGotAndChecked()
        {
            string key = @"Software\BoxTests\" + Guid.NewGuid().ToString("N");
            var root = Registry.RegistryRootKeyNameEnum.HKCU;
            Assert.False(Registry.ExtRegistryKey(root, key));
            // A value that doesn't exist returns the default that was passed in.
            Assert.Equal(7, Registry.GetRegistryValue(root, key, "Count", 7));
            Assert.True(Registry.SetRegistryValue(root, key, "Name", "abc"));
            Assert.True(Registry.ExtRegistryKey(root, key));
            Assert.Equal("abc", Registry.GetRegistryValue(root, key, "Name", ""));
            // Reading the string "abc" as an int gives 0, not the default 5.
            Assert.Equal(0, Registry.GetRegistryValue(root, key, "Name", 5));

            var items = new[]
            {
                new Registry.CheckItem { RootKeyName = root, KeyName = key, ValueName = "Name", Value = "abc" },
                new Registry.CheckItem { RootKeyName = root, KeyName = key, ValueName = "Count", Value = 3 },
            };
            // The check fails because Count is still absent.
            Assert.False(Registry.CheckRegistryValue(items));
            // This writes the values that don't match, so the next check passes and Count reads
            // back as 3.
            Registry.CheckAndSetRegistryValue(items);
            Assert.True(Registry.CheckRegistryValue(items));
            Assert.Equal(3, Registry.GetRegistryValue(root, key, "Count", 0));
            // Deletes the test's subkey and everything under it.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key);
        }

        [Fact]
        public void FilesAreListedByExtension()
        {
            string dir = TestSetup.NewFolder();
            foreach (string name in new[] { "a.txt", "b.log", "c.ini" })
                File.WriteAllText(Path.Combine(dir, name), "");
            // Extensions are accepted both bare and with the "*." prefix.
            string[] files = ExDirectory.GetFiles(dir, new[] { "txt", "*.log" });
            Assert.Equal(new[] { "a.txt", "b.log" }, files.Select(Path.GetFileName).OrderBy(n => n));
            // A directory that doesn't exist yields an empty array rather than an exception.
            Assert.Empty(ExDirectory.GetFiles(Path.Combine(dir, "missing"), new[] { "txt" }));
        }

        [Fact]
        public void RandomStringsAndNumbersStayInTheirSets()
        {
            // The flags select digits only, so twelve characters are all digits.
            Assert.Matches("^[0-9]{12}$", ExChar.GetChar(12, false, false, true, false));
            Assert.Matches("^[a-zA-Z0-9]{8}$", ExChar.GetChar(8));
            // A length of zero gives an empty string.
            Assert.Equal("", ExChar.GetChar(0));
            // With the bounds given high first, Next(5, 2) still yields only 2, 3 and 4; 300 draws
            // make it very unlikely that any of them is missed.
            var seen = Enumerable.Range(0, 300).Select(i => ExRandom.Next(5, 2)).Distinct().OrderBy(n => n);
            Assert.Equal(new[] { 2, 3, 4 }, seen);
        }

        [Fact]
        public void HexAndIntegersComeFromBytes()
        {
            byte[] bytes = BinHex.Hex2Bytes("0A1BFF");
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, bytes);
            Assert.Equal("0A1BFF", BinHex.Bytes2Hex(bytes));
            // The first byte is the most significant: { 1, 2 } gives 0x0102, which is 258.
            Assert.Equal(0x0102, BinHex.Bytes2Int(new byte[] { 1, 2 }));
            Assert.Equal(0x01020304, BinHex.Bytes2Int(new byte[] { 1, 2, 3, 4 }));
        }
    }
}
