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
            JobCommandFactoryBuilder jobCommandFactoryBufider = null;
            try
            {
                Assembly useAssembly = Assembly.LoadFrom(assemblyName);
                Type t2 = useAssembly.GetType(className);
                if (t2.IsClass && t2.IsPublic && !t2.IsAbstract && t2.BaseType == typeof(JobCommandFactoryBuilder))
                {
                    jobCommandFactoryBufider =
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
            return jobCommandFactoryBufider;
        }
    }

}
