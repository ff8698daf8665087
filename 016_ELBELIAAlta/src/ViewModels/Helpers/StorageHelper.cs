/*
 * Reports free space on the C: drive and formats byte counts as short strings with 1024-based unit
 * suffixes.
 */
using System;
using System.IO;
using System.Linq;

namespace ELBELIA.Alta.ViewModels.Helpers
{
	public static class StorageHelper
	{
		private static DriveInfo _cDrive;

		private static DriveInfo CDrive
		{
			// A null result is not cached, so when no C: drive exists the drive list is searched
			// again on every call.
			get { return _cDrive ?? (_cDrive = GetCDrive()); }
		}

		private static DriveInfo GetCDrive()
		{
			return DriveInfo.GetDrives().FirstOrDefault(drive => drive.Name == "C:\\");
		}

		public static long GetAvailableFreeSpace()
		{
			DriveInfo drive = CDrive;

			// With no C: drive the space is reported as Int64.MaxValue, so callers never see a
			// shortage.
			return drive != null ? drive.AvailableFreeSpace : Int64.MaxValue;
		}

		const long KB = 1024;
		const long MB = KB * KB;
		const long GB = KB * MB;
		const long TB = KB * GB;
		const long PB = KB * TB;
		const long EB = KB * PB;

		public static string GetBytesReadable(long bytes)
		{
			long absolute_i = (bytes < 0 ? -bytes : bytes);
			string suffix;
			double readable;
			if (absolute_i >= EB)
			{
				suffix = "EB";
				readable = (bytes >> 50);
			}
			else if (absolute_i >= PB)
			{
				suffix = "PB";
				readable = (bytes >> 40);
			}
			else if (absolute_i >= TB)
			{
				suffix = "TB";
				readable = (bytes >> 30);
			}
			else if (absolute_i >= GB)
			{
				suffix = "GB";
				readable = (bytes >> 20);
			}
			else if (absolute_i >= MB)
			{
				suffix = "MB";
				readable = (bytes >> 10);
			}
			else if (absolute_i >= KB)
			{
				suffix = "KB";
				readable = (bytes);
			}
			else
			{
				return bytes.ToString("0B"); // Byte
			}
			// Each branch shifts ten bits short of its unit, so this division keeps one fraction
			// digit: 1,572,864 >> 10 = 1536, and 1536 / 1024 = 1.5 gives "1.5MB".
			readable = (readable / 1024);

			return readable.ToString("0.#") + suffix;
		}
	}
}
