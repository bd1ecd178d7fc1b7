/*
 * Creates a new DefaultCommandContextFactory on each call, exposing that internal class through
 * this public builder type.
 */
using belnoria.LV.Commands;
using belnoria.LV;
using IModule;

namespace belnoria.LV
{
	public class DefaultCommandContextFactoryBuilder : IModule.CommandContextFactoryBuilder
	{
		public override string Name { get { return "DefaultCommandContextFactoryBuilder"; } }
		public override IModule.CommandContextFactory newCommandContextFactory()
		{
			return new DefaultCommandContextFactory ();
		}
	}
}
