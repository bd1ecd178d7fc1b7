/*
 * Creates job commands by class name from plugins found in this assembly's folder, and initializes
 * each with its job directory and context before returning it.
 */
using System.Collections.Generic;
using System.IO;
using IModule;
namespace belnoria.LV
{
	/// <summary>
	/// プラグインのDLLからクラス名のコマンドを作り、ディレクトリとコンテキストで初期化する。
	/// </summary>
	public class DefaultJobCommandFactory : JobCommandFactory
	{
		/// <summary>
		/// The plugin search runs once per factory instance, when it is constructed.
		/// </summary>
		private Dictionary<string, PluginInfo<JobCommand>> comInfo =
			PluginInfo<JobCommand>.Find(Path.GetDirectoryName(typeof(DefaultJobCommandFactory).Assembly.Location));

		public JobCommand newJobCommand(string className, string jobdirectory, CommandContext context)
		{
			PluginInfo<JobCommand> info;
			// An unknown class name yields null rather than an exception.
			if (!comInfo.TryGetValue(className, out info))
			{
				return null;
			}
			JobCommand command = info.CreateInstance();
			command.Initialize(jobdirectory, context);
			return command;
		}
		public string Name
		{
			get
			{
				return "DefaultJobCommandFactory";
			}
		}
	}
}
