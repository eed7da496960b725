/*
 * Appends a timestamped message to a per-day log file under the application base directory, in a
 * "SyncLog" folder unless a custom folder name is given.
 */
using System;
using System.IO;

namespace quaravel.IntegratedMarketing.Core.Util.OutErrLog
{
    public static class OutErrLog 
    {
        public static void SaveLog(string Msg,string sCustomDirName)
        {
            string sPath = string.Empty;
            if (string.IsNullOrEmpty(sCustomDirName))
            {
                sPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "SyncLog");
            }
            else
            {
                sPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, sCustomDirName); 
            }

            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            // The file name comes from the current date as yyyyMMdd plus .log, so all calls on the
            // same day share one file.
            sPath = string.Format("{0}\\{1}", sPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            try
            {
                // Only the append is guarded, and its failures are silently dropped; exceptions
                // from creating the directory above still reach the caller.
                File.AppendAllText(sPath, "[" + DateTime.Now.ToString() + "]" + Msg + "\r\n");
            }
            catch
            { }
        }
    }
}
