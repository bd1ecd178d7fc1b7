/*
 * Loads a factory-builder plugin from an assembly file by class name; implementations of the two
 * abstract members then supply a command context factory and a name.
 */
using System;

namespace IModule
{
	/// <summary>
	/// Description of CommandContextFactoryBuilder.
	/// </summary>
	public abstract class CommandContextFactoryBuilder
	{
		public abstract CommandContextFactory newCommandContextFactory();
		public abstract string Name { get; }
        
		public static CommandContextFactoryBuilder newCommandContextFactoryBuilder(string assemblyName,string className) {
            CommandContextFactoryBuilder builder=null;
			try {
				System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(assemblyName);
				string basename = typeof(CommandContextFactoryBuilder).FullName;
				Type type =asm.GetType(className);
	            // Only the immediate BaseType is compared, so a class that derives through an
	            // intermediate subclass is not accepted and null is returned; an unknown className
	            // makes GetType return null, and the general catch then prints the error message
	            // and null is returned too.
	            if (type.IsClass && type.IsPublic && !type.IsAbstract &&  type.BaseType == typeof(CommandContextFactoryBuilder)) {
					builder = (CommandContextFactoryBuilder)asm.CreateInstance(className);
				}
			}
			catch (System.IO.FileNotFoundException) {
				System.Console.Error.WriteLine(@"アセンブリ {0} が見つかりません。", assemblyName);
			} catch (Exception e) {
				System.Console.Write(e.Message);
			}
			return builder;
		}
	}
}
