/*
 * Implements IDebugLog as a logger that accepts every call and throws it away. Each Debug, Info,
 * Warn, Error and Fatal overload, plain or formatted, has an empty body, so messages, exceptions,
 * format strings and parameters are never read or formatted. Each Is...Enabled property still
 * returns true, so callers that check a level before logging will build their messages in full,
 * only for them to be dropped. ViewContextHub uses an instance as its fallback when no logger has
 * been assigned.
 */
using System;

namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Define Class <c>DebugLogger</c> implementation interface <c>IDebugLog</c> as a default logger that discards all messages.
  /// </summary>
  /// <seealso cref="IDebugLog"/>
  internal class DebugLogger : IDebugLog
  {
    /// <summary>
    /// The message is ignored and not checked, so null is accepted like any other value.
    /// </summary>
    public void Debug(object message)
    {
    }

    public void Debug(object message, Exception exception)
    {
    }

    public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
    {
    }

    public void DebugFormatted(string messageFormat, params object[] messageParameters)
    {
    }

    public void Error(object message)
    {
    }

    public void Error(object message, Exception exception)
    {
    }

    public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
    {
    }

    public void ErrorFormatted(string messageFormat, params object[] messageParameters)
    {
    }

    public void Fatal(object message)
    {
    }

    public void Fatal(object message, Exception exception)
    {
    }

    public void FatalFormatted(IFormatProvider formatProvider, string messageFormat,
      params object[] messageParameters)
    {
    }

    public void FatalFormatted(string messageFormat, params object[] messageParameters)
    {
    }

    public void Info(object message)
    {
    }

    public void Info(object message, Exception exception)
    {
    }

    public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
    {
    }

    public void InfoFormatted(string messageFormat, params object[] messageParameters)
    {
    }

    public void Warn(object message)
    {
    }

    public void Warn(object message, Exception exception)
    {
    }

    public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
    {
    }

    public void WarnFormatted(string messageFormat, params object[] messageParameters)
    {
    }

    /// <summary>
    /// Reports true even though debug output is discarded, so guarded logging code runs and its
    /// result is lost.
    /// </summary>
    public bool IsDebugEnabled
    {
      get { return true; }
    }

    public bool IsErrorEnabled
    {
      get { return true; }
    }

    public bool IsFatalEnabled
    {
      get { return true; }
    }

    public bool IsInfoEnabled
    {
      get { return true; }
    }

    public bool IsWarnEnabled
    {
      get { return true; }
    }
  }
}
