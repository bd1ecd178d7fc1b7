/*
 * Default factory that supplies new, empty CommandContext instances and a serializer for them.
 * DefaultCommandContextFactoryBuilder creates it.
 */
using belnoria.LV.Commands;
using IModule;

namespace belnoria.LV
{
	/// <summary>
	/// CommandContextを作る工場
	/// </summary>
	class DefaultCommandContextFactory : IModule.CommandContextFactory
	{
		public IModule.CommandContext newCommandContext()
		{
			return new IModule.CommandContext(); 
		}

		public string Name { get { return "DefaultCommandContextFactory"; } }

		public IModule.Serializer<IModule.CommandContext> newContextSerializer()
		{
			return new IModule.Serializer<IModule.CommandContext>();
		}
	}
}
