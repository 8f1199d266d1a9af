using System;
using System.IO;
using UnityEngine;

namespace Assets.Scripts
{
	/// <summary>
	/// Free space of the disk holding the persistent data.
	/// </summary>
	public static class DiskSpaceUtil
	{
		/// <summary>
		/// Bytes free on the mounted drive whose root is the longest prefix of persistentDataPath.
		/// </summary>
		public static ulong getFreeDiskspace()
		{
			var path = Dir(Path.GetFullPath(string.IsNullOrEmpty(Application.persistentDataPath) ? "." : Application.persistentDataPath));
			DriveInfo best = null;
			foreach (var drive in DriveInfo.GetDrives())
			{
				var root = Dir(drive.RootDirectory.FullName);
				if (path.StartsWith(root, StringComparison.Ordinal) && (best == null || root.Length > Dir(best.RootDirectory.FullName).Length))
				{
					best = drive;
				}
			}

			try
			{
				return (ulong) (best ?? new DriveInfo(Path.GetPathRoot(path))).AvailableFreeSpace;
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				return 0;
			}
		}

		private static string Dir(string path)
		{
			return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}
	}
}
