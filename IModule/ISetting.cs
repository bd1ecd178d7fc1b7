/*
 * Declares the settings source: an Init reporting success, job and operator counts, job lifetime,
 * log output, and status rotation interval.
 */
using System;
using System.Xml.Serialization;
using IModule;

namespace IModule {
	#region インターフェース定義部
	public interface ISetting {
		bool Init();
		int GetJobNumber();
		int GetOperatorNumber();
		TimeSpan GetJobTTL();
		string GetOutputLog();
		TimeSpan GetStatusRotate();
	}
	#endregion
	#region クラス定義部
	#endregion
	#region メソッド定義部
	#endregion
}
