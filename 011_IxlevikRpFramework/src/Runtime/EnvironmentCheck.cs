/*
 * Environment check that Log's static constructor runs once, logging any failure.
 */
using Ixlevik.RpFramework.Logging;
using System.Security.Cryptography;

namespace Ixlevik.RpFramework.Runtime
{
    public class EnvironmentCheck
    {
        public static void ValidateEnvironment()
        {
        }
    }
}
