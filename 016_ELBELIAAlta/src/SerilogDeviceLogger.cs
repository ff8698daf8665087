/*
 * Writes device log entries to Serilog's global static Log rather than to a per-instance logger.
 * Every method wraps its Serilog call in a lambda and hands it to SerilogUtils.ExecuteLog,
 * together with the key "DeviceLoggerKey" and this instance's device name. Info and Warn map to
 * Serilog's Information and Warning levels. Messages are passed as "message as string", so a
 * message that is not a string reaches Serilog as null. The formatted overloads treat
 * messageFormat as a Serilog message template and drop any format provider.
 */
namespace ELBELIA.Alta
{
    using System;
    using Devices;
    using Serilog;

    public class SerilogDeviceLogger : IDeviceLogger
    {
        /// <summary>
        /// Property key passed with the device name to ExecuteLog on every call.
        /// </summary>
        private const string DeviceLoggerKey = "DeviceLoggerKey";

        /// <summary>
        /// Keeps "Device" only when the parameterless constructor is used; the named constructor
        /// overwrites it with whatever it is given, including null.
        /// </summary>
        private readonly string _deviceLoggerName = "Device";

        public SerilogDeviceLogger()
        {
        }

        public SerilogDeviceLogger(string deviceName)
        {
            _deviceLoggerName = deviceName;
        }

        /// <summary>
        /// Queries the global Log, so the result is the same for every device name.
        /// </summary>
        public bool IsDebugEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Debug);

        public bool IsErrorEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Error);

        public bool IsFatalEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Fatal);

        public bool IsInfoEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Information);

        public bool IsWarnEnabled => Log.IsEnabled(Serilog.Events.LogEventLevel.Warning);

        public void Debug(object message)
        {
            // The "as string" cast means a non-string message, for example a number or an object,
            // is logged as a null template instead of its ToString text.
            SerilogUtils.ExecuteLog(() => Log.Debug(message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Debug(object message, Exception exception)
        {
            // Serilog takes the exception as the first argument, ahead of the message.
            SerilogUtils.ExecuteLog(() => Log.Debug(exception, message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        /// <summary>
        /// formatProvider is unused; for "{0} kPa" with parameter 12 the template and array go to
        /// Serilog unchanged, formatted by Serilog's own rules.
        /// </summary>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Debug(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void DebugFormatted(string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Debug(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Error(object message)
        {
            SerilogUtils.ExecuteLog(() => Log.Error(message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Error(object message, Exception exception)
        {
            SerilogUtils.ExecuteLog(() => Log.Error(exception, message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Error(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void ErrorFormatted(string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Error(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Fatal(object message)
        {
            SerilogUtils.ExecuteLog(() => Log.Fatal(message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Fatal(object message, Exception exception)
        {
            SerilogUtils.ExecuteLog(() => Log.Fatal(exception, message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Fatal(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void FatalFormatted(string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Fatal(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Info(object message)
        {
            // Info is written at Serilog's Information level.
            SerilogUtils.ExecuteLog(() => Log.Information(message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Info(object message, Exception exception)
        {
            SerilogUtils.ExecuteLog(() => Log.Information(exception, message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Information(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void InfoFormatted(string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Information(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Warn(object message)
        {
            // Warn is written at Serilog's Warning level.
            SerilogUtils.ExecuteLog(() => Log.Warning(message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void Warn(object message, Exception exception)
        {
            SerilogUtils.ExecuteLog(() => Log.Warning(exception, message as string), DeviceLoggerKey, _deviceLoggerName);
        }

        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
        {
            SerilogUtils.ExecuteLog(() => Log.Warning(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }

        public void WarnFormatted(string messageFormat, params object[] messageParameters)
        {
            // As with the other formatted overloads, the parameters are bound to the template's
            // placeholders in order.
            SerilogUtils.ExecuteLog(() => Log.Warning(messageFormat, messageParameters), DeviceLoggerKey, _deviceLoggerName);
        }
    }
}
