/*
 * Defines a one-way WCF service contract whose single operation prints the received text to the
 * console with a "client:" prefix.
 */
using System;

using System.ServiceModel;
using PBACKConsole;


namespace PBACKConsole
{
    [ServiceContract]
    public interface IHost
    {
        [OperationContractAttribute(IsOneWay = true)]
        void Say(string text);
    }

    public class WCFHost : IHost
    {
        public void Say(string text)
        {
            Console.WriteLine("client:" + text);
        }
    }
}
