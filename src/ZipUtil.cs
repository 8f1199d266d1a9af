using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ionic.Zip;

public static class ZipUtil
{
    /// <summary>
    /// The basePath will be removed from the documentPath.
    /// For example. If basePath=c:\temp\ and documentDir=c:\temp\doc\material\images\ then
    /// entryPath will be: doc\material\images\
    /// </summary>
    public static void Create(string fileName, string basePath, IList<string> documentPaths, string pathPrefix = "")
    {
        using (ZipFile zip = new ZipFile())
        {
            foreach (string path in documentPaths)
            {
                FileInfo fi = new FileInfo(path);
                // basePath is removed by plain text replace, so it must match
                // DirectoryInfo.FullName exactly, including case and separators.
                string entryPath = pathPrefix + fi.Directory.FullName.Replace(basePath, string.Empty);

                zip.AddFile(path, entryPath);
            }

            zip.Save(fileName);
        }
    }

    // add standart directories
    // in that case full path is unnecessary
    public static void Create(string fileName, IList<string> dirs)
    {
        using (var zip = new ZipFile())
        {
            foreach (var path in dirs)
            {
                // Each directory goes in under its own name only, so the full path is not kept.
                zip.AddDirectory(path, new DirectoryInfo(path).Name);
            }

            zip.Save(fileName);
        }
    }
}
