/*
 * Builds the global Serilog logger from flags found in the process command line: a console sink
 * always, a daily rolling compact-JSON file sink when requested, and a minimum level picked from
 * the verbose and debug flags, then assigns it to Log.Logger.
 */
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Compact;

namespace Belbeno.Oik.Web.Util;

public static class LoggingUtil
{
    /// <summary>
    /// Cast one step above Fatal, the highest defined level, so a source overridden to it emits no
    /// events.
    /// </summary>
    private const LogEventLevel LevelAliasOff = (LogEventLevel) 6;
    
    public static void Initialize()
    {
        const string logTemplate = "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}";
        string cmdLine = Environment.CommandLine;

        // Flags are matched as substrings anywhere in the command line, not parsed as separate
        // arguments.
        bool logVerbose = cmdLine.Contains("--Log:Verbose");
        bool logDebug = cmdLine.Contains("--Log:Debug");

        LoggerConfiguration loggerConfiguration = new LoggerConfiguration()
            .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
            .Enrich.FromLogContext()
            .WriteTo.Console(LogEventLevel.Verbose, logTemplate);

        bool logToFile = cmdLine.Contains("--Log:File");
        if (logToFile)
        {
            LogEventLevel minLogLevel = LogEventLevel.Verbose;
            // Files roll daily and also at 1 GiB (1024*1024*1024 bytes), keeping at most 31 files.
            loggerConfiguration = loggerConfiguration.WriteTo.File(
                new CompactJsonFormatter(), Path.Combine(CoreVars.LogsFolder, "log-.json"),
                minLogLevel, 1024 * 1024 * 1024, rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 31);
        }

        // Verbose wins when both flags are present; with neither flag, hosting sources are
        // silenced.
        if (logVerbose)
        {
            loggerConfiguration = loggerConfiguration
                .MinimumLevel.Verbose()
                .MinimumLevel.Override("Microsoft.Extensions.Hosting", LogEventLevel.Verbose)
                .MinimumLevel.Override("Microsoft.Hosting", LogEventLevel.Verbose);
        }
        else if (logDebug)
        {
            loggerConfiguration = loggerConfiguration
                .MinimumLevel.Debug()
                .MinimumLevel.Override("Microsoft.Extensions.Hosting", LogEventLevel.Debug)
                .MinimumLevel.Override("Microsoft.Hosting", LogEventLevel.Debug);
        }
        else
        {
            loggerConfiguration = loggerConfiguration
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft.Extensions.Hosting", LevelAliasOff)
                .MinimumLevel.Override("Microsoft.Hosting", LevelAliasOff);
        }

        Log.Logger = loggerConfiguration.CreateLogger();
    }
}
