// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. Status codes and the exception that carries them.
using System;

namespace System.Management
{
    /// <summary>WMI status codes (the real WBEM_E_* values) that the stand-in reports.</summary>
    public enum ManagementStatus
    {
        NotFound = unchecked((int)0x80041002),
        NotSupported = unchecked((int)0x8004100C),
        InvalidClass = unchecked((int)0x80041010),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E),
    }

    public class ManagementException : Exception
    {
        internal ManagementException(ManagementStatus errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ManagementStatus ErrorCode { get; private set; }
    }
}
