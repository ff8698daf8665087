/*
 * Keeps the application to one running instance through a named mutex in the Global namespace.
 * LockSingleInstance waits up to the given timeout and records in a static flag whether it now
 * holds the mutex, and UnlockSingleInstance releases it only when that flag is set.
 */
using System;
using System.Threading;
using JS.Common.Logging;

namespace ELBELIA.Alta
{
  public static class AltaInstanceManager
  {
    private static bool _ownMutex;
    private static readonly Mutex SingleInstanceMutex = new Mutex(false, "Global\\{BB435C67-8511-40C5-9A8E-1C69E5706649}");

    public static bool LockSingleInstance(int timeout = 0)
    {
      try
      {
        _ownMutex = SingleInstanceMutex.WaitOne(timeout, false);
      }
      catch (AbandonedMutexException ex)
      {
        // If a previous holder ended without releasing, the mutex is released and taken again with
        // no wait; the result of that second attempt is returned.
        if (ex.Mutex != null)
          ex.Mutex.ReleaseMutex();
        _ownMutex = SingleInstanceMutex.WaitOne(TimeSpan.Zero, false);
        if (!_ownMutex)
          return false;
      }
      return _ownMutex;
    }

    public static void UnlockSingleInstance()
    {
      if (!_ownMutex)
        return;
      try
      {
        SingleInstanceMutex.ReleaseMutex();
      }
      catch (Exception ex)
      {
        if (ErrorLogger.Logger != null)
          ErrorLogger.Warn(ex.Message, ex);
      }
      finally
      {
        _ownMutex = false;
      }
    }

    public static string CurrentApplicationTwoLetterIsoLanguageName { get; set; }
  }
}
