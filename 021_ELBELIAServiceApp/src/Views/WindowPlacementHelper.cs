/*
 * Stores a window's placement as JSON in the application settings and restores it on the next run.
 * The constructor hooks Closing to save and SourceInitialized to restore. SourceInitialized is
 * used because the native handle exists by then, before the window is shown, and both Win32 calls
 * need that handle. Each handler unhooks itself after it runs once. The nested class copies the
 * native placement struct into plain properties that Json.NET can serialize, and converts them
 * back.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Interop;
using DrawingPoint = System.Drawing.Point;
using DrawingRect = System.Drawing.Rectangle;

namespace ELBELIA.ServiceApp.Views
{
    public class WindowPlacementHelper
    {
	    private readonly Window _window;

		public WindowPlacementHelper(Window window)
		{
			_window = window;
		    _window.Closing += WhenClosing;
		    _window.SourceInitialized += WhenSourceInitialized;
		}

		///<summary>
		/// Save the current position of the window.
		/// Usually, you don't need to call this directly as it will be automatically called when the window is closed.
		///</summary>
		public void SaveWindowPosition()
		{
			// Any failure is swallowed, so saving can never disrupt closing the window.
			try
			{
				var placement = default(Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT);
				// Win32 requires length to be set to the struct size before GetWindowPlacement is
				// called.
				placement.length = (uint)System.Runtime.InteropServices.Marshal.SizeOf(placement);
				if (!Windows.Win32.PInvoke.GetWindowPlacement(new Windows.Win32.Foundation.HWND(new WindowInteropHelper(_window).Handle), ref placement))
				{
					// Unable to get placement
					return;
				}
                var serialized = SerializableWindowsPlacement.FromNative(placement);
			    // The placement is written as indented JSON and saved at once.
			    Properties.Settings.Default.WindowPlacement = JsonConvert.SerializeObject(serialized, Formatting.Indented);
			    Properties.Settings.Default.Save();
			}
			catch
			{
				// Ignore
			}
		}

		private void RestoreWindowPosition()
		{
            // On the first run, or after the setting is cleared, the window keeps its default
            // position.
            if (String.IsNullOrEmpty(Properties.Settings.Default.WindowPlacement)) return;
            try
            {
                var serialized = JsonConvert.DeserializeObject<SerializableWindowsPlacement>(Properties.Settings.Default.WindowPlacement);
                var placement = serialized.ToNative();
                if (placement.rcNormalPosition.Width == 0 || placement.rcNormalPosition.Height == 0)
                {
                    // Will result in an uninitialized window.
                    return;
                }
                // ToNative does not set length, so it is filled in here before SetWindowPlacement.
                placement.length = (uint)System.Runtime.InteropServices.Marshal.SizeOf(placement);
                Windows.Win32.PInvoke.SetWindowPlacement(new Windows.Win32.Foundation.HWND(new WindowInteropHelper(_window).Handle), placement);
            }
			catch (Exception ex)
			{
				// App.Logger may be null. In that case the failure is dropped without being
				// logged.
				App.Logger?.Warn("Failed to restore window position", ex);
                // Ignore
            }			
		}

		private void WhenClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SaveWindowPosition();		
			// Unhooking ensures the placement is saved only once per window.
			_window.Closing -= WhenClosing;
		}

		private void WhenSourceInitialized(object sender, EventArgs e)
		{
			RestoreWindowPosition();
			_window.SourceInitialized -= WhenSourceInitialized;
		}

		internal class SerializableWindowsPlacement
		{
			/// <summary>
			/// Enum fields are stored as uint and the native rectangle is stored as a
			/// System.Drawing.Rectangle, so Json.NET sees only plain types.
			/// </summary>
			public static SerializableWindowsPlacement FromNative(Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT placement)
			{
				return new SerializableWindowsPlacement
				{
					Flags = (uint)placement.flags,
					ShowCmd = (uint)placement.showCmd,
					MinPosition = placement.ptMinPosition,
					MaxPosition = placement.ptMaxPosition,
					NormalPosition = (System.Drawing.Rectangle)placement.rcNormalPosition
				};
            }
			/// <summary>
			/// This is the reverse of FromNative, casting the uints back to their enums. It leaves
			/// length unset for the caller to fill in.
			/// </summary>
			public Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT ToNative()
			{
				return new Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT
				{
					flags = (Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT_FLAGS)this.Flags,
					showCmd = (Windows.Win32.UI.WindowsAndMessaging.SHOW_WINDOW_CMD)this.ShowCmd,
					ptMinPosition = this.MinPosition,
					ptMaxPosition = this.MaxPosition,
					rcNormalPosition = this.NormalPosition
				};
			}
			
			public uint Flags { get; set; }
			public DrawingPoint MaxPosition { get; set; }
            public DrawingPoint MinPosition { get; set; }
			public DrawingRect NormalPosition { get; set; }
			public uint ShowCmd { get; set; }
		}
	}
}
