/*
 * Static helper that the Serilog loggers hand each log action, key and value.
 */
using System;
using Serilog;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Serilog helper
    /// </summary>
    public static class SerilogUtils
    {
        public static void ExecuteLog(Action action, string key, string value)
        {
        }
    }
}
