/*
 * Declares a builder that hands out the host, group, host-group, job-template and schedule
 * managers, each of which has an Init method. The job factory builds queue items either from a
 * template with a host, or with host and group ids passed back through out parameters, and the
 * schedule reader takes a last time and the current time.
 */
using System;
using System.Collections.Generic;

namespace IModule
{
    public interface IManagerBuilder
    {
        IHostManager     GetHostmanager();
        IGroupManager    GetGroupmanager();
        IScheduleReader  GetScheduleReader();
        IJobFactory      GetTemplatemanager();
        IHostGroupManager GetHostGroupManager();
    }
    
    public interface IHostManager {
    	HostInfo newHostInfo(int hostid);
		HostInfo GetHostInfo(int hostid);
		List<int> HostIdList();
		void Init();
    }
    
    public interface IGroupManager {
    	void Init();
    }
    public interface IHostGroupManager {
    	int[] GetGroupHost(int groupid) ;
    	void Init() ;
    }
    
    public interface IJobFactory {
    	void Init();
        JobQueueItem GetJob(int job, HostInfo host,int id);
        JobQueueItem GetJob2(int templateid, out string[] hostIds, out string[] groupIds);
    }
    
    public interface IScheduleReader {
		void Init();
        ScheduleItem[] ExtractScedule(DateTime lastTime, DateTime now);
    }
}
