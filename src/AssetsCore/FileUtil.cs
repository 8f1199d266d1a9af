using System.IO;

namespace AssetsCore
{
	public static class FileUtil
	{
		public static string StreamingPath(string fileName)
		{
			return Path(UnityEngine.Application.streamingAssetsPath + "/" + fileName);
		}

        /// <summary>
        /// Deleting a file that does not exist does nothing and raises no error.
        /// </summary>
        public static void Delete(string fileName) 
        {
            var fileInfo = new FileInfo(fileName);
            if(fileInfo.Exists) 
            {
                fileInfo.Delete();
            }
        }

		public static string Path(string path)
		{
			return "file://" + path;
		}

		public static void WriteAllBytes(string path, byte[] data)
		{
			File.WriteAllBytes(path, data);
		}

		public static void WriteAllText(string path, string text)
		{			
			File.WriteAllText(path, text);
		}

		public static void SetNoBackupFlagForDir(string directory)
		{
		}
	}
}
