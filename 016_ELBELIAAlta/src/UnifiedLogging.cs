using System.IO;
using DorneBex.Core.IO;
using Serilog;

namespace ELBELIA.Alta;

/// <summary>
/// One Serilog set-up for the application's log files.
/// </summary>
public static class UnifiedLogging
{
    /// <summary>
    /// Logs to "<paramref name="applicationName"/>-yyyyMMdd.log" in <paramref name="logDirectory"/>, one file a day,
    /// the last 31 kept. With <paramref name="setAsDefault"/> the logger becomes <see cref="Log.Logger"/>.
    /// </summary>
    public static ILogger ConfigureSerilog(DirectoryPath logDirectory, string applicationName, bool setAsDefault)
    {
        var logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .Enrich.FromLogContext()
            .Enrich.WithProperty("Application", applicationName)
            .WriteTo.File(Path.Combine(logDirectory.FullPath, applicationName + "-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 31,
                shared: true)
            .CreateLogger();

        if (setAsDefault)
        {
            Log.Logger = logger;
        }

        return logger;
    }
}
