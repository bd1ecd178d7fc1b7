/*
 * Checks ScheduleTime, whose fields are year, month, day, weekday, hour and minute, with -1
 * meaning any value, and the wake-up time HibernateJob saves. isTrue asks whether the schedule
 * falls inside a window that excludes its end and stores the match in generatedTime. isTrue2 takes
 * the latest match, and isTrueOne handles a fully dated one-shot time.
 */
using System;
using System.IO;
using IModule;
using Xunit;

namespace PBACK.Tests
{
    public class ScheduleTimeTests
    {
        [Fact]
        public void DailyTimeIsFoundInsideTheWindowOnly()
        {
            // Every day at hour 10, minute 30: a window counts only if it contains 10:30.
            ScheduleTime t = new ScheduleTime(-1, -1, -1, -1, 10, 30);
            Assert.True(t.isTrue(new DateTime(2026, 12, 10, 10, 0, 0), new DateTime(2026, 12, 10, 10, 31, 0)));
            Assert.Equal(new DateTime(2026, 12, 10, 10, 30, 0), t.generatedTime);
            Assert.False(t.isTrue(new DateTime(2026, 12, 10, 10, 31, 0), new DateTime(2026, 12, 10, 11, 0, 0)));
            // the window's end is not part of it
            Assert.False(t.isTrue(new DateTime(2026, 12, 10, 10, 0, 0), new DateTime(2026, 12, 10, 10, 30, 0)));
            // across midnight
            Assert.True(new ScheduleTime(-1, -1, -1, -1, 3, 0).isTrue(
                new DateTime(2026, 12, 10, 12, 0, 0), new DateTime(2026, 12, 11, 12, 0, 0)));
        }

        [Fact]
        public void WeekdayIsFoundFromTheStartOfItsDay()
        {
            // 2026-12-09 is a Wednesday (3)
            ScheduleTime t = new ScheduleTime(-1, -1, -1, 3, -1, -1);
            // With only the weekday set, the match is midnight at the start of that day, which
            // lies inside a window spanning midnight.
            Assert.True(t.isTrue(new DateTime(2026, 12, 8, 23, 0, 0), new DateTime(2026, 12, 9, 1, 0, 0)));
            Assert.Equal(new DateTime(2026, 12, 9, 0, 0, 0), t.generatedTime);
        }

        [Fact]
        public void LatestTimeOfAnHourWithAnyMinuteIsFoundBackwards()
        {
            ScheduleTime t = new ScheduleTime(-1, -1, -1, -1, 10, -1);
            // isTrue2 looks for the latest match: with the minute open, that is 10:59, the last
            // minute of hour 10 inside the window.
            Assert.True(t.isTrue2(new DateTime(2026, 12, 10, 10, 30, 0), new DateTime(2026, 12, 10, 11, 10, 0)));
            Assert.Equal(new DateTime(2026, 12, 10, 10, 59, 0), t.generatedTime);
        }

        [Fact]
        public void OneShotTimeIsDueOnceItHasPassed()
        {
            ScheduleTime t = new ScheduleTime(2026, 12, 10, -1, 9, 0);
            // onlyOne needs year, month and day all set. Without the day, it is false.
            Assert.True(t.onlyOne());
            // isTrueOne needs the time to have passed strictly: exactly 9:00 is not due, one
            // minute later is.
            Assert.False(t.isTrueOne(DateTime.MinValue, new DateTime(2026, 12, 10, 9, 0, 0)));
            Assert.True(t.isTrueOne(DateTime.MinValue, new DateTime(2026, 12, 10, 9, 1, 0)));
            Assert.False(new ScheduleTime(2026, 12, -1, -1, 9, 0).onlyOne());
        }

        [Fact]
        public void DayOfMonthSkipsMonthsTooShort()
        {
            // Day 31 is skipped in a month that lacks it, so the first match is the 31st of the
            // later month. A window that ends before that day finds none.
            ScheduleTime t = new ScheduleTime(-1, -1, 31, -1, -1, -1);
            Assert.True(t.isTrue(new DateTime(2026, 11, 1), new DateTime(2026, 12, 31, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 12, 31), t.generatedTime);
            Assert.False(t.isTrue(new DateTime(2026, 11, 1), new DateTime(2026, 12, 30)));
        }

        [Fact]
        public void MonthStartsAtItsFirstDayInTheNextYear()
        {
            // With only month, hour and minute set, the match is the first of that month at 00:00,
            // in the year after the window's start.
            ScheduleTime t = new ScheduleTime(-1, 2, -1, -1, 0, 0);
            Assert.True(t.isTrue(new DateTime(2026, 12, 10), new DateTime(2027, 3, 1)));
            Assert.Equal(new DateTime(2027, 2, 1), t.generatedTime);
        }

        [Fact]
        public void FieldsAreParsedFromColonyText()
        {
            // "*" and an empty MINUTE both become -1, and "mon" becomes 1.
            ScheduleTime t = new ScheduleTime("*", "*", "*", "mon", "10", "");
            Assert.Equal(1, t.dayofweek);
            Assert.Equal(-1, t.minute);
            Assert.True(t.isOK());
            // an empty DAYOFWEEK is not "any day"
            Assert.False(new ScheduleTime("*", "*", "*", "", "10", "0").isOK());
        }
    }

    public class HibernateJobTests
    {
        [Fact]
        public void SavedWakeUpTimeIsDueOnlyWhenReached()
        {
            string dir = TestPaths.TempDir();
            try
            {
                HibernateJob h = new HibernateJob();
                // A saved and reloaded HibernateJob keeps jobxml and its wake-up time. isTrue is
                // false before that time and true after it, and Load of a missing file gives null.
                h.utime = new ScheduleTime(2026, 12, 10, -1, 9, 30);
                h.jobxml = Path.Combine(dir, "job_progress.xml");
                h.Save(Path.Combine(dir, "1_1hid.xml"));

                HibernateJob loaded = HibernateJob.Load(Path.Combine(dir, "1_1hid.xml"));
                Assert.Equal(h.jobxml, loaded.jobxml);
                Assert.False(loaded.isTrue(new DateTime(2026, 12, 10, 9, 29, 0)));
                Assert.True(loaded.isTrue(new DateTime(2026, 12, 10, 9, 31, 0)));
                Assert.True(loaded.isTrue(new DateTime(2026, 12, 11, 0, 0, 0)));
                Assert.Null(HibernateJob.Load(Path.Combine(dir, "missinghid.xml")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
