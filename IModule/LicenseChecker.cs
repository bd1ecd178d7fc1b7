/*
 * Declares a single check method that takes the type to check.
 */
using System;

namespace IModule
{
    public interface LicenseChecker
    {
        void check(Type t);
    }
}
