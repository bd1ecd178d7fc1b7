/*
 * Loads an assembly from a file path and creates the named class as a LicenseCheckerBuilder,
 * returning null when loading or creation fails.
 */
using System;
using System.Reflection;
using System.IO;

namespace IModule
{
    public abstract class LicenseCheckerBuilder
    {
        public static LicenseCheckerBuilder newLicenseCheckerBuilder(String assemblyName, string className)
        {
            LicenseCheckerBuilder licenseCheckerBuilder = null;
            try
            {
                Assembly useAssembly = Assembly.LoadFrom(assemblyName);
                // There is no type check here, unlike the job factory builder. An unknown class
                // name makes CreateInstance return null, and a class of another type throws
                // InvalidCastException, which is caught below.
                licenseCheckerBuilder = (LicenseCheckerBuilder)useAssembly.CreateInstance(className);
            }
            catch (FileNotFoundException)
            {
                Console.Error.WriteLine("アセンブリ {0} が見つかりません。", assemblyName);
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
            return licenseCheckerBuilder;
        }
    }
}
