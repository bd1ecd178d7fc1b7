/*
 * Holds server limits and options, starting from built-in defaults that the first SERVER entry of
 * colony.xml can override. Init rereads the file only when its write time differs from the last
 * one seen. On any read error it resets that time so the next call retries, and returns false.
 */
using System;
using System.IO;
using IModule;

namespace belnoria.LV {
	public class ServerSetting: IModule.ISetting {

		private static string xmlfile = "colony.xml";
		private string xmlpath;
		private DateTime filetime = DateTime.MinValue;

		private int jobnumber = 5;
		private int operatornumber = 50;
		private TimeSpan jobTTL = new TimeSpan(1,0,0,0);
		private string OutputLog = "Default";
		private TimeSpan statusRotate = new TimeSpan(14, 0, 0, 0);

		public string GetOutputLog() {
			return OutputLog;
		}
		public int GetJobNumber(){
			return jobnumber;
		}

		public int GetOperatorNumber(){
			return operatornumber;
		}

		public TimeSpan GetJobTTL(){
			return jobTTL;
		}

		public TimeSpan GetStatusRotate() {
			return statusRotate;
		}

		public bool Init(){
			xmlpath = Path.Combine(StaticStrings.ExecPath, xmlfile);
			if (filetime != File.GetLastWriteTime(xmlpath)) {
				filetime = File.GetLastWriteTime(xmlpath);
				try	{
					UNIT colony = UNIT.DeSerialize(xmlpath);
					if (colony.SERVER != null){
						int val;
						// Each value is applied only if it parses, so a missing or malformed field
						// keeps its previous value, which is not necessarily the default.
						string opnum = colony.SERVER[0].OPERATOR;
						if (int.TryParse(opnum, out val)){
							operatornumber = val;
						}
						string jobnum = colony.SERVER[0].JOBNUM;
						if (int.TryParse(jobnum, out val)){
							jobnumber = val;
						}
						string ttl = colony.SERVER[0].JOBTTL;
						if (int.TryParse(ttl, out val)){
							// JOBTTL is in hours: 36 gives 1 day 12 hours; the default is one day.
							jobTTL = new TimeSpan(0,val,0,0);
						}
						string outputlog = colony.SERVER[0].OutputLog;
						if (!string.IsNullOrEmpty(outputlog)){
							OutputLog = outputlog;
						}
						string rotate = colony.SERVER[0].STATUSROTATE;
						if (int.TryParse(rotate, out val)){
							// STATUSROTATE is in days; the default is 14.
							statusRotate = new TimeSpan(val,0,0,0);
						}
					}
				}catch{
					// Values applied before the failure stay in effect.
					filetime = DateTime.MinValue;
					return false;
				}
			}
			return true;
		}
	}
}
