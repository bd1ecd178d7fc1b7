using belnoria.LV.Commands;
using IModule;

namespace belnoria.LV
{
	/// <summary>
	/// CommandContextを作る工場
	/// </summary>
	class DefaultCommandContextFactory : IModule.CommandContextFactory
	{
		public override IModule.CommandContext newCommandContext(IModule.CommandQueueItem detaildata, string standarddirectory, string workdirectory)
		{
			return new IModule.CommandContext(detaildata.variable, standarddirectory, workdirectory); 
		}

		public override IModule.Serializer<IModule.CommandContext> newContextSerializer()
		{
			return new IModule.Serializer<IModule.CommandContext>();
		}
	}
}
