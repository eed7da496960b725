/*
 * Time helpers built on DateTime. They compute differences between two times in seconds or
 * milliseconds and make millisecond timestamps counted from 1970-01-01 UTC. They convert between
 * numbers and DateTime using a 1970-01-01 08:00 epoch, wait with a polling loop, and set the
 * system clock through kernel32 SetLocalTime. The seconds variants divide the millisecond results,
 * and Sleep measures elapsed time with Timestamp.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ExTime
    {
        /// <summary>
        /// Field order and 16-bit widths must match the Win32 SYSTEMTIME layout that SetLocalTime
        /// reads.
        /// </summary>
        private struct SYSTEMTIME
        {
            public short year;
            public short month;
            public short dayOfWeek;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        }

        /// <summary>
        /// Returns false when the clock cannot be set, for example without the needed privilege.
        /// SetDate ignores this result.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetLocalTime(ref SYSTEMTIME time);

        /// <summary>
        /// 计算时间差,结果为秒数
        /// </summary>
        /// <param name="StartTime">开始时间</param>
        /// <param name="EndTime">结束时间</param>
        /// <returns></returns>
        public static long TimeDiff(DateTime StartTime, DateTime EndTime)
        {
            // Integer division truncates toward zero: 1999 ms gives 1 second, and -1500 ms gives
            // -1.
            return TimeDiffMilli(StartTime, EndTime) / 1000;
        }

        /// <summary>
        /// 计算时间差,结果为秒数
        /// </summary>
        /// <param name="StartTime">开始时间</param>
        /// <returns></returns>
        public static long TimeDiff(DateTime StartTime)
        {
            return TimeDiffMilli(StartTime, DateTime.Now) / 1000;
        }

        /// <summary>
        /// 计算时间差,结果为毫秒数
        /// </summary>
        /// <param name="StartTime">开始时间</param>
        /// <param name="EndTime">结束时间</param>
        /// <returns></returns>
        public static long TimeDiffMilli(DateTime StartTime, DateTime EndTime)
        {
            // Raw ticks are subtracted without regard to DateTime.Kind, so mixing a UTC time with
            // a local time includes the zone offset. The cast drops fractional milliseconds.
            TimeSpan ts = new TimeSpan(EndTime.Ticks - StartTime.Ticks);
            return (long)ts.TotalMilliseconds;
        }

        /// <summary>
        /// 计算时间差,结果为毫秒数
        /// </summary>
        /// <param name="StartTime">开始时间</param>
        /// <returns></returns>
        public static long TimeDiffMilli(DateTime StartTime)
        {
            return TimeDiffMilli(StartTime, DateTime.Now);
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        public static long Timestamp()
        {
            // One millisecond is 10,000 ticks, so the result is the number of milliseconds since
            // 1970-01-01 UTC.
            DateTime dt = new DateTime(1970, 1, 1);
            return (DateTime.UtcNow.Ticks - dt.Ticks) / 10000L;
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        public static string TimestampStr()
        {
            return Timestamp().ToString();
        }

        public static DateTime Timestamp2DateTime(double d)
        {
            // The input is taken as seconds. Because the epoch is 08:00, d = 0 gives 1970-01-01
            // 08:00, the UTC instant shifted by eight hours whatever the machine's time zone.
            DateTime dt = new DateTime(1970, 1, 1, 8, 0, 0);
            return dt.AddSeconds(d);
        }

        public static double DateTime2Timestamp(DateTime d)
        {
            DateTime dt = new DateTime(1970, 1, 1, 8, 0, 0);
            // The result is in milliseconds from the same 08:00 epoch, while Timestamp2DateTime
            // takes seconds. 1970-01-01 08:00:01 gives 1000, and passing 1000 back gives 08:16:40.
            return (d - dt).TotalMilliseconds;
        }

        /// <summary>
        /// Waits LongTime milliseconds, measured with Timestamp and checked every 20 ms, so it can
        /// overrun by about one poll. A value of zero or less returns at once. When IsThread is
        /// false, WinForms messages are pumped on each pass so a UI thread keeps responding.
        /// </summary>
        public static void Sleep(int LongTime, bool IsThread)
        {
            long ticks = ExTime.Timestamp();
            while ((ExTime.Timestamp() - ticks) < LongTime)
            {
                if (!IsThread)
                    Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void SetDate(DateTime dt)
        {
            SYSTEMTIME st;
            st.year = (short)dt.Year;
            st.month = (short)dt.Month;
            // DayOfWeek counts from Sunday as 0, the same numbering SYSTEMTIME uses.
            st.dayOfWeek = (short)dt.DayOfWeek;
            st.day = (short)dt.Day;
            st.hour = (short)dt.Hour;
            st.minute = (short)dt.Minute;
            st.second = (short)dt.Second;
            st.milliseconds = (short)dt.Millisecond;
            SetLocalTime(ref st);
        }
    }
}
