/*
 * Builds a family's backup folder path as Repository\pc\NowDate from the job context and reports
 * whether that folder already exists on disk.
 */
using System.IO;

namespace belnoria.LV
{
    public static class BackupJobQueueItem
    {
        /// <summary>
        /// ファミリのバックアップ先フォルダ（Repository\ホスト\NowDate）。あればtrue
        /// </summary>
        public static bool GetBackupFolder(IModule.JobQueueItem job, out string folder)
        {
            folder = null;
            object repository, host, now;
            if (!job.context.Get("Repository", out repository) || !job.context.Get("host", out host)
                || !job.context.Get("NowDate", out now))
            {
                return false;
            }
            folder = Path.Combine((string)repository, ((IModule.HostInfo)host).pc, (string)now);
            // When any key is missing, folder stays null; past that point folder is set even when
            // the directory does not exist and the result is false.
            return Directory.Exists(folder);
        }
    }
}
