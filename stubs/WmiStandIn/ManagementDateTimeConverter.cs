// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. DMTF date conversion is plain computation, done for real.
using System;
using System.Globalization;

namespace System.Management
{
    /// <summary>DMTF datetime strings: yyyyMMddHHmmss.ffffff+UUU, UUU being the UTC offset in minutes.</summary>
    public static class ManagementDateTimeConverter
    {
        public static string ToDmtfDateTime(DateTime date)
        {
            TimeSpan offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            long minutes = (long)offset.TotalMinutes;
            long microseconds = date.Ticks % TimeSpan.TicksPerSecond / 10;
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "."
                + microseconds.ToString("D6", CultureInfo.InvariantCulture)
                + (minutes < 0 ? "-" : "+") + Math.Abs(minutes).ToString("D3", CultureInfo.InvariantCulture);
        }

        /// <summary>The instant of the DMTF string, as local time.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime wall;
            int microseconds, minutes;
            // Fields of asterisks throw here, while System.Management reads them as unspecified.
            if (dmtfDate == null || dmtfDate.Length != 25 || dmtfDate[14] != '.'
                || (dmtfDate[21] != '+' && dmtfDate[21] != '-')
                || !DateTime.TryParseExact(dmtfDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out wall)
                || !int.TryParse(dmtfDate.Substring(15, 6), NumberStyles.None, CultureInfo.InvariantCulture, out microseconds)
                || !int.TryParse(dmtfDate.Substring(22, 3), NumberStyles.None, CultureInfo.InvariantCulture, out minutes))
                throw new ArgumentOutOfRangeException("dmtfDate", dmtfDate, "not a DMTF datetime");
            if (dmtfDate[21] == '-')
                minutes = -minutes;
            DateTime utc = wall.AddTicks(microseconds * 10L).AddMinutes(-minutes);
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
