/*
 * Supplies the job framework with a builder named DefaultCommandFactoryBuilder that returns a new
 * DefaultJobCommandFactory on each call.
 */
using IModule;
namespace belnoria.LV
{
	public class DefaultCommandFactoryBuilder : JobCommandFactoryBuilder
	{
		public DefaultCommandFactoryBuilder() {
			
		}
		public override JobCommandFactory newJobCommandFactory()
		{
			return new DefaultJobCommandFactory();
		}
		public override string Name
		{
			get
			{
				return "DefaultCommandFactoryBuilder";
			}
		}
	}
}
