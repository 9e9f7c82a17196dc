using welrario.UI.Windows;
using welrario.UI.Windows.win32;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace welrario.UI
{
	public static class DpiHelper
	{
		/// <summary>
		/// Cached after the first read, because the designer state does not change within a
		/// process.
		/// </summary>
		private static bool? isInDesignMode;
		public static bool IsInDesignMode
		{
			get
			{
				if (!DpiHelper.isInDesignMode.HasValue)
				{
					DpiHelper.isInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
				}
				return DpiHelper.isInDesignMode.Value;
			}
		}

		/// <summary>
		/// On Windows 8.1 or later this throws Win32Exception when the query fails.
		/// </summary>
		public static ProcessDpiAwareness GetDpiAwareness()
		{
			// If Windows 8.1+:
			if (accelerlib.OSHelper.IsWindows8Point1OrGreater)
			{
				// Try and get the process awareness
				ProcessDpiAwareness awareness;
				// IntPtr.Zero asks about the current process.
				var result = NativeMethods.GetProcessDpiAwareness(System.IntPtr.Zero, out awareness);
				if (result != 0)
				{
					throw new Win32Exception(result);
				}

				return awareness;
			}
			// Elif Vista to Windows 8:
			if (accelerlib.OSHelper.IsWindowsVistaOrGreater)
			{
				// Check if we're System DPI aware
				var result = NativeMethods.IsProcessDPIAware();
				if (!result)
				{
					return ProcessDpiAwareness.DpiUnaware;
				}

				return ProcessDpiAwareness.SystemDpiAware;
			}
			// Else (XP or ealier):
			else
			{
				// We're always system DPI aware
				return ProcessDpiAwareness.SystemDpiAware;
			}
		}

		/// <summary>
		/// A change is attempted only while the process is unaware. Otherwise this returns true
		/// only if it is already per-monitor aware.
		/// </summary>
		public static bool TrySetPerMonitorDpiAware()
		{
			// Get the current awareness
			var dpiAwareness = DpiHelper.GetDpiAwareness();

			// If DPI is unaware:
			if (dpiAwareness == ProcessDpiAwareness.DpiUnaware)
			{
				// If Windows 8.1+:
				if (accelerlib.OSHelper.IsWindows8Point1OrGreater)
				{
					// Set process DPI awareness to Per-Monitor
					var result = NativeMethods.SetProcessDpiAwareness(ProcessDpiAwareness.PerMonitorDpiAware);
					// 0 is S_OK.
					return result == 0;
				}
				else
				{
					var result = NativeMethods.SetProcessDPIAware();
					// Non-zero is success.
					return result != 0;
				}
			}

			// Otherwise report whether we're already per-monitor aware
			return dpiAwareness == ProcessDpiAwareness.PerMonitorDpiAware;
		}
	}
}
