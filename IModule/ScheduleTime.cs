/*
 * Describes a schedule rule where each field (year, month, day of month, day of week, hour,
 * minute) is either a fixed value or -1 for any. Compare tests a single instant against the rule.
 * isTrue searches forward from the window start for the first matching whole minute, and isTrue2
 * searches backward from the window end for the latest one. Both store the match in generatedTime.
 * onlyOne and isTrueOne cover rules whose date and time fields are all fixed, and the string
 * constructor turns blanks or non-numbers into -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IModule
{
    public class ScheduleTime
    {
        public int year;
        public int month;
        /// <summary>
        /// Uses 1 for Monday through 7 for Sunday, as given by NumberOfWeek; 0 comes from an empty
        /// string and -1 means any day.
        /// </summary>
        public int dayofweek;
        public int dayofmonth;
        public int hour;
        public int minute;
        /// <summary>
        /// Set by isTrue only on a match. isTrue2 also sets it to DateTime.MinValue when its search
        /// finds nothing.
        /// </summary>
        public DateTime generatedTime;

        /// <summary>
        /// インスタンスが一度だけの実行かどうか
        /// </summary>
        /// <returns></returns>
        public bool onlyOne()
        {
            // Day of week is ignored, and any -1 wildcard fails its range check. A day that does
            // not exist in its month, such as 31 in month 2, still passes here; isTrueOne then
            // rejects it.
            if (year < 1 || 9999 < year) return false;
            if (month < 1 || 12 < month) return false;
            if (dayofmonth < 1 || 31 < dayofmonth) return false;
            if (hour < 0 || 23 < hour) return false;
            if (minute < 0 || 59 < minute) return false;
            return true;
        }

        /// <summary>
        /// インスタンスが一度だけの実行かつ指定された範囲内の場合にtrue
        /// </summary>
        /// <returns></returns>
        public bool isTrueOne(DateTime time_from, DateTime time_to)
        {
            DateTime dt;

            try
            {
                // The DateTime constructor throws for -1 fields or impossible days, and that case
                // counts as not in range.
                dt = new DateTime(year, month, dayofmonth, hour, minute, 0, 0);
            }
            catch
            {
                return false;
            }

            // The window is half-open: time_from is included and time_to is not.
            if (time_from <= dt && dt < time_to) return true;
            return false;
        }


        public bool Compare(DateTime t)
        {
            bool result = true;
            // Only instants on second 0 can match; milliseconds are not examined.
            if (t.Second != 0) return false;
            if (year != -1 && t.Year != year) return false;
            if (month != -1 && t.Month != month) return false;
            // A dayofweek of 0 never equals a NumberOfWeek result of 1 to 7, so such a rule never
            // matches.
            if (dayofweek != -1 && NumberOfWeek(t.DayOfWeek) != dayofweek) return false;
            if (dayofmonth != -1 && t.Day != dayofmonth) return false;
            if (hour != -1 && t.Hour != hour) return false;
            if (minute != -1 && t.Minute != minute) return false;
            return result;
        }

        public bool isTrue(DateTime time_from, DateTime time_to)
        {
            // An empty or reversed window has no matching minute.
            if (time_from >= time_to) return false;
            bool is_true = false; //このインスタンスが条件を満たしていればtrue
            DateTime d = time_from;
            try
            {
                //何分スタートで実行するかを求める
                if (d.Millisecond != 0 || d.Second != 0)
                {
                    //時間を1分後に進め、秒を0に整える。
                    d = d.AddMinutes(1);
                    d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0, 0);
                    if (d >= time_to) return false;
                }
                int diff;
                //分の指定があれば
                if (minute != -1)
                {
                    // Moves forward to the fixed minute, wrapping into the next hour. From 10:16,
                    // minute 30 gives 10:30, while minute 5 gives diff -11 and 11:16 - 11 = 11:05.
                    diff = minute - d.Minute;
                    if (diff < 0)
                        d = d.AddHours(1).AddMinutes(diff);
                    else
                        d = d.AddMinutes(diff);
                    if (d >= time_to) return false;
                }

                //時間の指定があれば
                if (hour != -1)
                {
                    // Moves forward to the fixed hour, going to the next day when it has passed.
                    // From 11:05, hour 9 gives diff -2, so the result is 09:05 the next day. When
                    // the hour changes and the minute is a wildcard, the minute resets to 0; for
                    // example, 10:16 with hour 14 becomes 14:00.
                    diff = hour - d.Hour;
                    if (diff < 0)
                        d = d.AddDays(1).AddHours(diff);
                    else
                        d = d.AddHours(diff);
                    if (diff != 0)
                    {
                        if (minute == -1) //分の指定がなければ
                            d = d.AddMinutes(-d.Minute);
                    }
                    if (d >= time_to) return false;
                }

                // Each pass aligns the day of month, month and year forward, then tests the
                // candidate with Compare, or else steps one day. Day of week has no alignment step
                // and is checked only by Compare as the days advance.
                while (d < time_to)
                {
                    //日付の指定があれば
                    if (dayofmonth != -1)
                    {
                        // If the fixed day has passed, the search moves to a later month that has
                        // that day. For example, day 5 from the 20th moves to the next month's
                        // 20th, then back to its 1st, then to the 5th. If the day is still ahead,
                        // short months are skipped first; for example, day 31 from the 10th of a
                        // 30-day month lands on the 31st of the next month.
                        diff = dayofmonth - d.Day;
                        if (diff < 0)
                        {
                            do
                            {
                                d = d.AddMonths(1);
                            }
                            while (DateTime.DaysInMonth(d.Year, d.Month) < dayofmonth);
                            d = d.AddDays(1 - d.Day).AddDays(dayofmonth - 1);
                        }
                        else
                        {
                            while (DateTime.DaysInMonth(d.Year, d.Month) < dayofmonth)
                            {
                                d = d.AddMonths(1);
                            }
                            d = d.AddDays(diff);
                        }
                        // When the day moved, hour and minute wildcards reset to 0, because the
                        // whole new day lies after the start.
                        if (diff != 0)
                        {
                            if (hour == -1) //時間の指定がなければ
                                d = d.AddHours(-d.Hour);
                            if (minute == -1) //分の指定がなければ
                                d = d.AddMinutes(-d.Minute);
                        }
                    }

                    //月の指定があれば
                    if (month != -1)
                    {
                        // A month that has passed moves to the next year. When the month changes,
                        // wildcard day, hour and minute reset to the first day at 00:00.
                        diff = month - d.Month;
                        if (diff < 0) d = d.AddYears(1);
                        d = d.AddMonths(diff);
                        if (diff != 0)
                        {
                            if (dayofmonth == -1) //日にちの指定がなければ
                                d = d.AddDays(1 - d.Day);
                            if (hour == -1) //時間の指定がなければ
                                d = d.AddHours(-d.Hour);
                            if (minute == -1) //分の指定がなければ
                                d = d.AddMinutes(-d.Minute);
                        }
                    }

                    //年の指定があれば
                    if (year != -1)
                    {
                        diff = year - d.Year;
                        // A fixed year already passed can never match, so the search stops with
                        // false.
                        if (diff < 0) break;
                        d = d.AddYears(diff);
                        if (diff != 0)
                        {
                            if (month == -1) //月の指定がなければ
                                d = d.AddMonths(1 - d.Month);
                            if (dayofmonth == -1) //日にちの指定がなければ
                                d = d.AddDays(1 - d.Day);
                            if (hour == -1) //時間の指定がなければ
                                d = d.AddHours(-d.Hour);
                            if (minute == -1) //分の指定がなければ
                                d = d.AddMinutes(-d.Minute);
                        }
                    }

                    // Alignment can step past time_to or leave the day of week wrong, so the
                    // candidate must also be in the window and pass Compare.
                    if (time_from <= d && d < time_to)
                    {
                        if (Compare(d))
                        {
                            is_true = true;
                            generatedTime = d;
                            break;
                        }
                    }

                    //1日進める
                    d = d.AddDays(1);
                    if (hour == -1) //時間の指定がなければ
                        d = d.AddHours(-d.Hour);
                    if (minute == -1) //分の指定がなければ
                        d = d.AddMinutes(-d.Minute);
                }
            }
	        catch
	        {
	        }

            // Exceptions from date arithmetic, such as going beyond year 9999, are swallowed
            // above, so they also yield false.
            return is_true;
        }

        public bool isTrue2(DateTime time_from, DateTime time_to)
        {
            DateTime d = time_to;
            bool w = true;
            //秒が入っていなければ回避
            if (d.Millisecond == 0 && d.Second == 0) d = d.AddMilliseconds(-1);
            //秒、ミリ秒を丸める
            if (d.Millisecond != 0 || d.Second != 0)
            {
                // Truncates to the start of the minute. If that falls before the window start, no
                // whole minute fits.
                d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0, 0);
                if (d < time_from)
                {
                    return false;
                }
            }
            //最小単位
            if (minute != -1)
            {
                // Moves back to the most recent fixed minute. From 09:59, minute 30 gives 09:30;
                // from 09:10, diff 20 > 0 gives 08:10 + 20 = 08:30.
                int diff = (minute - d.Minute);
                if(diff<=0)
                    d = d.AddMinutes(diff);
                else
                    d = d.AddHours(-1).AddMinutes(diff);
                if (d < time_from)
                    return false;
            }
            if (hour != -1)
            {
                // Moves back to the most recent fixed hour. When the hour changes and the minute
                // is a wildcard, the minute goes to 59, the latest minute of that hour.
                int diff = (hour - d.Hour);
                if (diff <= 0)
                    d = d.AddHours(diff);
                else
                    d = d.AddDays(-1).AddHours(diff);
                if (diff != 0)
                {
                    if (minute == -1) //分の指定がなければその時間の最後の分
                        d = d.AddMinutes(59 - d.Minute);
                }

                if (d < time_from)
                    return false;
            }
            if (d >= time_from)
            {
                // A lazy series of d, d minus one day, and so on, cut off below time_from, so each
                // candidate keeps d's time of day. Date fields and day of week are checked only
                // through Compare, and the first hit is the latest one. Any and FirstOrDefault
                // walk the series separately, and FirstOrDefault yields DateTime.MinValue when
                // nothing matches.
                IEnumerable<DateTime> series = Enumerable.Repeat(d, int.MaxValue)
                        .Select((date, i) => date.AddDays(-i));
                IEnumerable<DateTime> timeSeries = series.TakeWhile(x => x >= time_from);
                w = timeSeries.Any(x => this.Compare(x));
                this.generatedTime = timeSeries.FirstOrDefault(x => this.Compare(x));
            }
            else
            {
                w=false;
            }
            return w;
            
        }

        /// <summary>
        /// Maps Monday to 1 through Sunday to 7, matching the dayofweek field.
        /// </summary>
        public static int NumberOfWeek(DayOfWeek week)
        {
            switch (week)
            {
                case System.DayOfWeek.Monday:
                    return 1;
                case System.DayOfWeek.Tuesday:
                    return 2;
                case System.DayOfWeek.Wednesday:
                    return 3;
                case System.DayOfWeek.Thursday:
                    return 4;
                case System.DayOfWeek.Friday:
                    return 5;
                case System.DayOfWeek.Saturday:
                    return 6;
                case System.DayOfWeek.Sunday:
                    return 7;
            }
            return -1;
        }

        /// <summary>
        /// Accepts only lowercase three-letter names, and the match is case-sensitive. An empty
        /// string gives 0, and anything else, including null, gives -1.
        /// </summary>
        public static int NumberOfWeek(string week)
        {
            int ret = -1;
            switch (week)
            {
                case "mon":
                    ret = 1;
                    break;
                case "tue":
                    ret = 2;
                    break;
                case "wed":
                    ret = 3;
                    break;
                case "thu":
                    ret = 4;
                    break;
                case "fri":
                    ret = 5;
                    break;
                case "sat":
                    ret = 6;
                    break;
                case "sun":
                    ret = 7;
                    break;
                case "":
                    ret = 0;
                    break;
                default:
                    ret = -1;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 範囲内の値が入っていたらtrueを返します
        /// </summary>
        /// <returns></returns>
        public bool isOK()
        {
            // Wildcards (-1) always pass; other values must be in range. A dayofweek of 0 fails,
            // and day 31 passes whatever the month.
            if (year != -1)
            {
                if ((DateTime.MinValue.Year > year || year > DateTime.MaxValue.Year))
                    return false;
            }
            if (month != -1)
            {
                if ((1 > month || month > 12))
                    return false;
            }
            if (dayofmonth != -1)
            {
                if ((1 > dayofmonth || dayofmonth > 31))
                    return false;

            }
            if (hour != -1)
            {
                if ((0 > hour || hour > 23))
                    return false;
            }
            if (minute != -1)
            {
                if ((0 > minute || minute > 59))
                    return false;
            }
            if (dayofweek != -1)
            {
                if ((1 > dayofweek || dayofweek > 7))
                    return false;

            }
            
            return true;
        }

        public ScheduleTime()
        {

        }

        /// <summary>
        /// Note the argument order: day of month comes before day of week.
        /// </summary>
        public ScheduleTime(int y, int mon, int dom, int dow,int h, int min)
        {
            year = y;
            month = mon;
            dayofmonth = dom;
            dayofweek = dow;
            hour = h;
            minute = min;
        }

        public ScheduleTime(string y, string mon, string dom, string dow,
            string h, string min)
        {
            // Blank or non-numeric text becomes -1 (any).
            if (!int.TryParse(y, out year))
                year = -1;

            if (!int.TryParse(mon, out month))
                month = -1;

            // Day of week falls back to names: "mon" gives 1, "" gives 0, and anything
            // unrecognised gives -1.
            if (!int.TryParse(dow, out dayofweek))
                dayofweek = NumberOfWeek(dow);

            if (!int.TryParse(dom, out dayofmonth))
                dayofmonth = -1;

            if (!int.TryParse(h, out hour)) 
                hour = -1;

            if (!int.TryParse(min, out minute))
                minute=-1;
        }


    }
}
