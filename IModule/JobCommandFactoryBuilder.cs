/*
 * Abstract plugin type that names itself and creates a JobCommandFactory. The static helper loads
 * an assembly from a file path and instantiates the named class, returning null on any failure.
 */
using System;
using System.Reflection;
using System.IO;

namespace IModule
{
    public abstract class JobCommandFactoryBuilder
    {
        public abstract string Name { get; }
        public abstract JobCommandFactory newJobCommandFactory();


        public static JobCommandFactoryBuilder newJobCommandFactoryBuilder(String assemblyName, string className)
        {
            JobCommandFactoryBuilder jobCommandFactoryBuilder = null;
            try
            {
                Assembly useAssembly = Assembly.LoadFrom(assemblyName);
                Type type = useAssembly.GetType(className);
                // Only a public, concrete class whose direct base is this type is accepted, so a
                // subclass of a subclass yields null. An unknown class name makes type null, and
                // the resulting exception is caught below.
                if (type.IsClass && type.IsPublic && !type.IsAbstract && type.BaseType == typeof(JobCommandFactoryBuilder))
                {
                    jobCommandFactoryBuilder =
                        (JobCommandFactoryBuilder)useAssembly.CreateInstance(className);
                }
            }
            catch (FileNotFoundException)
            {
                Console.Error.WriteLine("アセンブリ {0} が見つかりません。", assemblyName);
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
            // Null here means the assembly was missing, the type was rejected, or creation threw;
            // the error text goes to the console only.
            return jobCommandFactoryBuilder;
        }
    }

}
