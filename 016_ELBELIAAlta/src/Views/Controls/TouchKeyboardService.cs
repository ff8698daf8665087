using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace ELBELIA.Alta.Views.Controls
{
    /// <summary>
    /// Show and Hide both issue the same Toggle call, so the direction depends on the keyboard's
    /// current state. _lastKnownState, fed by UpdateState, lets a request that matches the known
    /// state return without toggling.
    /// </summary>
    internal class TouchKeyboardService
    {
        /// <summary>
        /// 200 ms in ticks: 200 × 10,000 = 2,000,000 ticks, compared against differences of
        /// DateTime.UtcNow.Ticks.
        /// </summary>
        private const long DebounceIntervalTicks = TimeSpan.TicksPerMillisecond * 200;
        private readonly IntPtr _hwnd;

        /// <summary>
        /// null means unknown. It is reset to null after every toggle, so the already-shown and
        /// already-hidden shortcuts only apply once UpdateState reports the real visibility.
        /// </summary>
        private bool? _lastKnownState;
        /// <summary>
        /// Starts at 0, so the first request is never debounced.
        /// </summary>
        private long _lastToggleTicksUtc;

        public TouchKeyboardService(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        /// <summary>
        /// Shows the on-screen keyboard.
        /// </summary>
        /// <returns>True if the keyboard was shown successfully; otherwise, false.</returns>
        public bool Show()
        {
            try
            {
                if (_lastKnownState == true) return true; // Already shown

                // De-bounce: ignore requests that arrive too quickly after the previous one.
                long now = DateTime.UtcNow.Ticks;
                // A request within 200 ms of the last toggle reports success without toggling,
                // e.g. a Hide 50 ms after a Show is ignored.
                if (now - _lastToggleTicksUtc < DebounceIntervalTicks)
                {
                    return true; // Swallow spurious events.
                }

                // If TabTip is neither running nor startable, no toggle is attempted and false is
                // returned.
                if (EnsureTabTipRunning() == false) return false;

                // Get the runtime COM type for UIHostNoLaunch.
                Guid clsid = Guid.Parse("4CE576FA-83DC-4F88-951C-9D0782B4E376");
                Type tipType = Type.GetTypeFromCLSID(clsid);
                // A null type is reported as failure instead of being thrown.
                if (tipType == null)
                {
                    return false;
                }

                ITipInvocation tipInvocation = null;
                try
                {
                    // Create an instance of the COM object.
                    object instance = Activator.CreateInstance(tipType);
                    tipInvocation = instance as ITipInvocation;
                    if (tipInvocation == null)
                    {
                        return false;
                    }

                    // Toggle the on-screen keyboard.
                    tipInvocation.Toggle(_hwnd);

                    // Stamped after Toggle returns, so the debounce window is measured from the
                    // completed toggle.
                    _lastToggleTicksUtc = DateTime.UtcNow.Ticks;
                    _lastKnownState = null;
                    return true;
                }
                finally
                {
                    // Release the COM object to avoid memory leaks.
                    if (tipInvocation != null)
                    {
                        try
                        {
                            // Done in finally so the COM reference is also released when Toggle
                            // throws.
                            Marshal.ReleaseComObject(tipInvocation);
                        }
                        catch
                        {
                            // Ignore errors during release
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including COM activation errors, is logged and turned into false
                // instead of propagating to the caller.
                Trace.WriteLine($"TouchKeyboardService: Failed to show keyboard via ITipInvocation: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Hides the on-screen keyboard.
        /// </summary>
        /// <returns>True if the keyboard was hidden successfully; otherwise, false.</returns>
        public bool Hide()
        {
            try
            {
                // Unlike Show, Hide does not check or start TabTip before toggling.
                if (_lastKnownState == false) return true; // Already hidden

                // De-bounce: ignore requests that arrive too quickly after the previous one.
                long now = DateTime.UtcNow.Ticks;
                if (now - _lastToggleTicksUtc < DebounceIntervalTicks)
                {
                    return true; // Swallow spurious events.
                }

                // Get the runtime COM type for UIHostNoLaunch.
                Guid clsid = Guid.Parse("4CE576FA-83DC-4F88-951C-9D0782B4E376");
                Type tipType = Type.GetTypeFromCLSID(clsid);
                if (tipType == null)
                {
                    return false;
                }

                ITipInvocation tipInvocation = null;
                try
                {
                    // Create an instance of the COM object.
                    object instance = Activator.CreateInstance(tipType);
                    tipInvocation = instance as ITipInvocation;
                    if (tipInvocation == null)
                    {
                        return false;
                    }

                    // Toggle the on-screen keyboard.
                    tipInvocation.Toggle(_hwnd);

                    _lastToggleTicksUtc = DateTime.UtcNow.Ticks;
                    _lastKnownState = null;
                    return true;
                }
                finally
                {
                    // Release the COM object to avoid memory leaks.
                    if (tipInvocation != null)
                    {
                        try
                        {
                            Marshal.ReleaseComObject(tipInvocation);
                        }
                        catch
                        {
                            // Ignore errors during release
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TouchKeyboardService: Failed to hide keyboard via ITipInvocation: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Call with the observed keyboard visibility. This is the only place _lastKnownState
        /// becomes true or false.
        /// </summary>
        public void UpdateState(bool isVisible)
        {
            _lastKnownState = isVisible;
        }

        /// <summary>
        /// Ensures the TabTip.exe process is running.  If it is not running the method attempts to start it.
        /// </summary>
        /// <returns>True if the process is running (either already or after launch attempt); otherwise, false.</returns>
        private bool EnsureTabTipRunning()
        {
            // Only the process name is checked; any process named TabTip counts as running.
            var process = Process.GetProcessesByName("TabTip").FirstOrDefault();
            if (process != null)
            {
                return true;
            }

            try
            {
                string path = @"C:\Program Files\Common Files\Microsoft Shared\Ink\TabTip.exe";
                var psi = new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                // The launched process is not waited on, so TabTip may still be starting when
                // Toggle runs.
                Process.Start(psi);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TouchKeyboardService: Failed to start TabTip.exe: " + ex.Message);
                return false;
            }
        }
    } // End of: internal class TouchKeyboardService
} // End of: namespace HM.Alta.Views.Controls
