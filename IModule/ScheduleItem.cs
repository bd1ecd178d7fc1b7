/*
 * A plain record of one due schedule: its id, template id, target host and group ids, and its
 * time.
 */
namespace IModule
{
    /// <summary>
    /// 実行時刻になったスケジュール：テンプレートと対象のホスト、ホストグループ。
    /// </summary>
    public class ScheduleItem
    {
        public string scheduleid;
        public string templateid;
        public string[] targethostId;
        public string[] targetgroupId;
        public ScheduleTime time;
    }
}
