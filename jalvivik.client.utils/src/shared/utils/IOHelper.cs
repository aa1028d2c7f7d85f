/*
 * Creates a directory, and by default wipes any existing one first.
 */
using System;
using System.IO;

namespace cp.shared.utils
{
    public static class IOHelper
    {
        /// <summary>
        /// 创建目录，已存在时先删除再创建
        /// </summary>
        public static void CreateDirectory(string path)
        {
            // The one-argument form always recreates, so an existing folder loses all of its
            // contents.
            CreateDirectory(path, true);
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="path">目录</param>
        /// <param name="recreate">已存在时是否删除后重新创建（清空）</param>
        public static void CreateDirectory(string path, bool recreate)
        {
            if (Directory.Exists(path))
            {
                if (!recreate)
                    return;
                // The recursive delete removes every file and subfolder before the empty directory
                // is made again.
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
        }
    }
}
