/*
 * Log severities in ascending order: Info 0, Warn 1, Error 2.
 */
using System.Runtime.CompilerServices;

namespace PelleDor.LoggerUtils
{
    internal enum LogLevelEnum
    {
        Info = 0,
        Warn = 1,
        Error = 2
    }
}
