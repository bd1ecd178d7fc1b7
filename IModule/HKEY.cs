/*
 * Holds the numeric handle values of the predefined Windows registry root keys, for calls that
 * take the root as an unsigned 32-bit number.
 */
using System;

namespace IModule
{
    public class HKEY
    {
        public static UInt32 HKEY_CLASSES_ROOT = 0x80000000;
        public static UInt32 HKEY_CURRENT_USER = 0x80000001;
        public static UInt32 HKEY_LOCAL_MACHINE = 0x80000002;
        public static UInt32 HKEY_USERS = 0x80000003;
        public static UInt32 HKEY_CURRENT_CONFIG = 0x80000005;
        public static UInt32 HKEY_DYN_DATA = 0x80000006;
    }
}
