/*
 * Holds a scheduled job that is read from and written to XML, and hands its time checks to its
 * ScheduleTime. A static registry guarded by a lock counts active registrations per target,
 * template and family. Each Add increments a key's count and each Remove decrements it, dropping
 * the key at zero, so the two must be paired. exist checks that no other family holds the same
 * target and template.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;



namespace IModule {
    //FamilyID IdTemplateId IdTargetID
    public struct HibernateJobInfo {
        /// <summary>
        /// Used as a dictionary key. Default struct equality compares all three fields.
        /// </summary>
        public int targetid;
        public int templateid;
        public int familyid;

        public HibernateJobInfo(int target, int template, int family) {
            this.targetid = target;
            this.templateid = template;
            this.familyid = family;
        }
    }

    public class HibernateJob {

        /// <summary>
        /// The value is how many times the key was added and not yet removed.
        /// </summary>
        static Dictionary<HibernateJobInfo, int> jobs = new Dictionary<HibernateJobInfo, int>();
        static ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();


        #region jpbxmlfile

        public string jobxml;		//!< Job.xmlのパス

        public string jobfolder;	//!< Job.xmlのあるフォルダパス

 

        public ScheduleTime utime;	//!< スケジュールタイム

        public int templateid;
        public int targetid;

        #endregion jpbxmlfile

        public static HibernateJob Load(string xmlfile) {
            HibernateJob o;
            // The result of TryDeserialize is ignored, so the caller gets whatever it left in o.
            Serializer<HibernateJob>.TryDeserialize(xmlfile, out o);
            return o;
        }

        public void Save(string xmlfile) {
            Serializer<HibernateJob>.Serialize(this, xmlfile);
        }

        /// <summary>
        /// time_from～time_toのどこかの時点で実行されるのならtrue
        /// </summary>
        /// <param name="time_from"></param>
        /// <param name="time_to"></param>
        /// <returns></returns>
        public bool isTrue(DateTime time_from, DateTime time_to) {
            return utime.isTrue(time_from, time_to);
        }

        /// <summary>
        /// 1970/1/1～time_toの間に実行されたか（遅延を含めて再実行するかどうか）
        /// </summary>
        /// <param name="time_to"></param>
        /// <returns></returns>
        public bool isTrue(DateTime time_to) {
            // Single-run schedules are checked with isTrueOne first. A true result returns at
            // once; otherwise the general check decides.
            if (utime.onlyOne() && utime.isTrueOne(DateTime.MinValue, time_to)) return true;

            return utime.isTrue(DateTime.MinValue, time_to);
        }

        public static bool exist(int target, int template,int family) {
            rwLock.EnterReadLock();
            try {
                foreach (HibernateJobInfo item in jobs.Keys) {
                    // Returns false as soon as another family has the same target and template. An
                    // empty registry, or entries from the same family only, gives true.
                    if (item.targetid == target && item.templateid == template && item.familyid !=family) return false;
                }
                return true;
            }
            finally {
                rwLock.ExitReadLock();
            }
        }

        public static void Add(int target, int template, int family) {
            HibernateJobInfo key = new HibernateJobInfo(target, template,family);

            rwLock.EnterWriteLock();
            try {
                if (jobs.ContainsKey(key)) jobs[key]++;
                else jobs.Add(key, 1);
            }
            finally {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The parameter order is template, target, family, unlike Add's target, template, family.
        /// Callers must pass arguments in this order for the key to match.
        /// </summary>
        public static void Remove(int template,int target,int family) {
            HibernateJobInfo key = new HibernateJobInfo(target, template,family);

            rwLock.EnterWriteLock();
            try {
                // Removing a key that was never added is ignored, so a count never drops below
                // zero.
                if (jobs.ContainsKey(key)) { 
                    jobs[key]--;
                    if (jobs[key] == 0) jobs.Remove(key);
                
                }
            }
            finally {
                rwLock.ExitWriteLock();
            }
        }
    }
}
