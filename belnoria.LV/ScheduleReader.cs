/*
 * Loads a UNIT tree from an XML file beside the executable, collects every UNITSCHEDULE in it into
 * one flat list, and turns those schedules into ScheduleItem objects with concrete times. Init
 * reparses the file only when its last-write time changes, and Renew rebuilds the list by walking
 * the tree recursively. ExtractScedule and CreateItems both expand a schedule's first TIME entry
 * into candidate times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IModule;

namespace belnoria.LV
{
	/// <summary>
	/// UNITをスキャンしてスケジュールを取り出す
	/// 起動時は次に起動すれば動けばおｋ
	/// </summary>
	public class ScheduleReader : IScheduleReader
	{
		static readonly string xmlfile = "colony.xml";
        readonly string xmlpath;

		/// <summary> 抜き出したスケジュールを入れておくリスト </summary>
		public List<UNITSCHEDULE> scheduleList;
		/// <summary>
		/// Starts at MinValue so that the first Init normally sees a different timestamp and loads
		/// the file.
		/// </summary>
		DateTime filetime = DateTime.MinValue;

		public ScheduleReader()
		{
			xmlpath = Path.Combine(StaticStrings.ExecPath, xmlfile);
		}

		public ScheduleReader(UNIT colony)
		{
			Renew(colony);
		}

		public void Init()
		{
			if (File.GetLastWriteTime(xmlpath) != filetime)
			{
				UNIT colony = UNIT.DeSerialize(xmlpath);
				Renew(colony);
				// The timestamp is stored only after Renew has finished.
				filetime = File.GetLastWriteTime(xmlpath);
			}
		}

		public void Renew(UNIT colony)
		{
			// A new list replaces the old one, so calling Renew again does not duplicate
			// schedules.
			scheduleList = new List<UNITSCHEDULE>();
			AddScheduleList(colony);
		}

		/// <summary> * 再帰的にスケジュールを取り出す関数 * </summary>
		private void AddScheduleList(UNIT unit)
		{
			//　自分にスケジュールが含まれていたら追加する
			if (unit.SCHEDULE != null)
			{
				foreach (var item in unit.SCHEDULE)
				{
					scheduleList.Add(item);
				}
			}
			//　子　があったら再帰的に検索
			if (unit.UNIT1 != null)
			{
				foreach (UNIT item in unit.UNIT1)
				{
					// The walk is depth-first, so a unit's own schedules are listed before those
					// of its children.
					AddScheduleList(item);
				}
			}
		}

		/// <summary> * 指定された時刻内に実行すべきスケジュールリストを提供する * </summary>
		/// <param name="time_to">　スケジュールの範囲指定</param>
		public ScheduleItem[] ExtractScedule(DateTime time_from, DateTime time_to)
		{
			List<ScheduleItem> targetList = new List<ScheduleItem>();
			foreach (var item in scheduleList)
			{
				// Only TIME[0] is expanded; any further TIME entries are ignored here.
				foreach (var time in ScheduleTimesCreate(item.TIME[0]))
				{
					if (time.isTrue(time_from, time_to))
					{
						ScheduleItem scheduleItem = ScheduleItemCreate(item);
						scheduleItem.time = time;
						targetList.Add(scheduleItem);
						// The break keeps at most one item per schedule, carrying the first
						// matching time.
						break;
					}
				}
			}
			return targetList.ToArray();
		}

		private ScheduleItem ScheduleItemCreate(UNITSCHEDULE sche)
		{
			ScheduleItem schedule = new ScheduleItem();
			schedule.scheduleid = sche.id;
			List<String> host = new List<String>();
			List<String> group = new List<String>();
			if (sche.TARGET != null)
			{
				for (int i = 0; i < sche.TARGET.Length; i++)
				{
					// TARGET entries whose node is neither HOST nor HOSTGROUP are dropped.
					if (sche.TARGET[i].node == "HOST")
						host.Add(sche.TARGET[i].id);
					else if (sche.TARGET[i].node == "HOSTGROUP")
						group.Add(sche.TARGET[i].id);
				}
			}
			schedule.targethostId = host.ToArray();
			schedule.targetgroupId = group.ToArray();
			schedule.templateid = sche.REF[0].id;
			return schedule;
		}

		/// <summary>	 * 可変なUNITSCHEDULETIMEを元にScheduleTimeを生成 * </summary>
		public IEnumerable<ScheduleTime> ScheduleTimesCreate(UNITSCHEDULETIME time)
		{
			// Yields the cartesian product of all comma-separated fields; for example, MONTH "1,7"
			// with HOUR "0,12" gives four combinations for each mix of the other fields, and isOK
			// filters them.
			foreach (var s_year in time.YEAR.Split(','))
			{
				foreach (var s_mon in time.MONTH.Split(','))
				{
					foreach (var s_day in time.DAYOFMONTH.Split(','))
					{
						foreach (var s_dayofweek in time.DAYOFWEEK.Split(','))
						{
							foreach (var s_hour in time.HOUR.Split(','))
							{
								foreach (var s_min in time.MIN.Split(','))
								{
									ScheduleTime item = new ScheduleTime(s_year,s_mon,s_day,s_dayofweek,s_hour,s_min);
									if (item.isOK())
									{
                                        yield return item;
									}
								}
							}
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// スケジュールリストからスケジュールアイテムへ変換
		/// </summary>
		public IEnumerable<ScheduleItem> CreateItems(IModule.UNITSCHEDULE schedule)
		{
			// Unlike ExtractScedule, this yields one item for every valid time, with no range
			// check, and it runs lazily.
			foreach (var time in ScheduleTimesCreate(schedule.TIME[0]))
			{
				var item = ScheduleItemCreate(schedule);
				item.time = time;
				yield return item;
			}
		}
	}
}
