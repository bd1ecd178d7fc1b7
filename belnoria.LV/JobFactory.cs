/*
 * Builds job queue items from the job templates in colony.xml. Init reloads only when the file's
 * write time changes, indexing every TEMPLATE in the UNIT tree by numeric id. GetJob creates a job
 * for one host and fills one context shared by all the job's commands. That context holds command
 * and template parameters plus host and id values, and the method also registers exception
 * handlers. GetJob2 builds the same job without a host and returns the template's target host and
 * group ids for the caller to resolve.
 */
namespace belnoria.LV
{
	using System;
	using System.Collections.Generic;
    using System.IO;
    using IModule;

    public class JobFactory : IJobFactory {
        private static string xmlfile = "colony.xml";
        private readonly string xmlpath;
        public JobFactory() {
            this.xmlpath = Path.Combine(StaticStrings.ExecPath, xmlfile);
        }

        DateTime filetime = DateTime.MinValue;
        public void Init() {
            // Same write-time check as in HostGroupManager. The first call always loads because
            // filetime starts at MinValue.
            if (File.GetLastWriteTime(this.xmlpath) == filetime) return;
            UNIT colony = UNIT.DeSerialize(this.xmlpath);

            this.TemplateManagerBuild(colony); 
            filetime = File.GetLastWriteTime(this.xmlpath);
        }

		public JobFactory(IModule.UNIT colony)
		{
			this.TemplateManagerBuild(colony);
		}

        /// <summary>
        /// Keyed by the parsed template id. Duplicate ids make Add throw, and GetTemplate throws
        /// KeyNotFoundException for an unknown id.
        /// </summary>
        private Dictionary<int, UNITTEMPLATE> templates;

		private void TemplateManagerBuild(IModule.UNIT colony)
		{
			templates = new Dictionary<int, UNITTEMPLATE>();
                
            this.AddTemplateList(colony);
		}

		private void AddTemplateList(IModule.UNIT unit)
		{
			if (unit.TEMPLATE != null)
			{
				foreach (IModule.UNITTEMPLATE template in unit.TEMPLATE)
				{
					int id = int.Parse(template.id);
					templates.Add(id,template);
					
				}
			}
			if (unit.UNIT1 != null)
			{
				foreach (IModule.UNIT u in unit.UNIT1)
				{
					this.AddTemplateList(u);
				}
				
			}
		}

		private UNITTEMPLATE GetTemplate(int id)
		{
			return templates[id];
		}
		
        private int jobnumber;
        private int wholejobnumber;
        public IModule.JobQueueItem GetJob(int templateid, IModule.HostInfo host, int id)
		{
			IModule.UNITTEMPLATE template = GetTemplate(templateid);
			// The same id serves as both the job id and its family id.
			IModule.JobQueueItem job = new IModule.JobQueueItem(id);
			job.familyId = id;
			job.templateid = templateid;
			job.targetid = host.id;
			job.name = template.name;
            job._override = template.@override;
            
			IModule.CommandContext commonContext = new IModule.CommandContext();
			
			foreach(IModule.COMMAND c in template.COMMAND)
			{
				IModule.CommandQueueItem com = new IModule.CommandQueueItem();
				com.name = c.name;
				com.className = c.@class;
				// Each command's directory is its command name.
				com.directory = c.name;
				job.AddCommand(com);

				if (c.PARAMETER != null)
				{
					foreach(IModule.PARAMETER param in c.PARAMETER)
					{
						// Parameters from every command go into the one context, so any command
						// can read another's values.
						commonContext.Put(param.name, param.Value);
					}
				}
				
			}
			
			if (template.PARAMETER != null)
			{
				foreach(IModule.PARAMETER param in template.PARAMETER)
				{
					// Template-level parameters are put after all command parameters.
					commonContext.Put(param.name, param.Value);
				}
			}

			if (template.EXCEPTION != null)
			{
				// Only the first EXCEPTION element is read. Each catch handler is keyed by its
				// class attribute.
				if (template.EXCEPTION[0].CATCH != null)
				{
					foreach (IModule.UNITTEMPLATEEXCEPTIONCATCH t in template.EXCEPTION[0].CATCH)
					{
						IModule.ExceptionCatch ec = t.Create();
						job.catches.Add(t.@class, ec);
					}
				}
				if (template.EXCEPTION[0].DEFAULT != null)
				{
					// Only the first DEFAULT element is used, and it is registered under the key
					// "default".
					IModule.UNITTEMPLATEEXCEPTIONCATCH d = template.EXCEPTION[0].DEFAULT[0];
					IModule.ExceptionCatch ec = d.Create();

					job.catches.Add("default", ec);
				}

			}
			// The HostInfo object itself goes into the context, alongside the numeric target,
			// template and family ids.
			commonContext.Put("host", host);
			// The date is formatted as year, month and day, each followed by a Japanese unit
			// character.
			commonContext.Put("NowDate", DateTime.Now.ToString("yyyy年MM月dd日"));
			commonContext.Put("TargetId",job.targetid);
			commonContext.Put("TemplateId",job.templateid);
			commonContext.Put("FamilyId",job.familyId);
			job.context = commonContext;

			return job;
		}

        /// <summary>
        /// Splits the template's TARGET entries into host ids and host group ids, ignoring other
        /// nodes. The returned job's context lacks the host, TargetId and FamilyId that GetJob
        /// adds.
        /// </summary>
        public IModule.JobQueueItem GetJob2(int templateid, out string[] hostIds, out string[] groupIds) {
			IModule.UNITTEMPLATE template = GetTemplate(templateid);

            List<string> hosts = new List<string>();
            List<string> hgroups = new List<string>();
            if (template.TARGET != null) {
				for (int i = 0; i < template.TARGET.Length; i++)
				{
					if (template.TARGET[i].node == "HOST")
					{
						hosts.Add(template.TARGET[i].id);
					}
					else if (template.TARGET[i].node == "HOSTGROUP")
					{
						hgroups.Add(template.TARGET[i].id);
					}
				}
			}
            hostIds = hosts.ToArray();
            groupIds = hgroups.ToArray();

			IModule.JobQueueItem job = new IModule.JobQueueItem();
			job.templateid = templateid;
			job.name = template.name;
            job._override = template.@override;
            
			IModule.CommandContext commonContext = new IModule.CommandContext();
			
			foreach(IModule.COMMAND c in template.COMMAND)
			{
				IModule.CommandQueueItem com = new IModule.CommandQueueItem();
				com.name = c.name;
				com.className = c.@class;
				com.directory = c.name;
				job.AddCommand(com);

				if (c.PARAMETER != null)
				{
					foreach(IModule.PARAMETER param in c.PARAMETER)
					{
						commonContext.Put(param.name, param.Value);
					}
				}
				
			}
			
			if (template.PARAMETER != null)
			{
				foreach(IModule.PARAMETER param in template.PARAMETER)
				{
					commonContext.Put(param.name, param.Value);
				}
			}

			if (template.EXCEPTION != null)
			{
				if (template.EXCEPTION[0].CATCH != null)
				{
					foreach (IModule.UNITTEMPLATEEXCEPTIONCATCH t in template.EXCEPTION[0].CATCH)
					{
						IModule.ExceptionCatch ec = t.Create();
						job.catches.Add(t.@class, ec);
					}
				}
				if (template.EXCEPTION[0].DEFAULT != null)
				{
					IModule.UNITTEMPLATEEXCEPTIONCATCH d = template.EXCEPTION[0].DEFAULT[0];
					IModule.ExceptionCatch ec = d.Create();

					job.catches.Add("default", ec);
				}

			}
			commonContext.Put("NowDate", DateTime.Now.ToString("yyyy年MM月dd日"));
			
			commonContext.Put("TemplateId",job.templateid);
			job.context = commonContext;

			return job;
		}
    }

}
