/*
 * Reverses the file-URL form that MainForm.AddPhotos stores in album manifests.
 */
using System;

namespace jalvivik.shared.utils
{
    public static class FilenameHelper
    {
        /// <summary>
        /// 将 file:///C|/a/b.jpg 形式的地址还原为本地路径 C:\a\b.jpg
        /// </summary>
        public static string DecodeFileName(string filename)
        {
            string localPath = filename;
            localPath = localPath.Replace("/", "\\");
            localPath = localPath.Replace("|", ":");
            // After both replacements the prefix is "file:\\\", which is eight characters, so
            // removing them leaves "C:\a\b.jpg". Input shorter than eight characters makes Remove
            // throw.
            localPath = localPath.Remove(0, 8);

            return localPath;
        }
    }
}
