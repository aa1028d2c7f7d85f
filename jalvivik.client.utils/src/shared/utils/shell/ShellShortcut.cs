/*
 * Writes a .lnk file. Set Path and the optional properties, then call Save, which builds the whole
 * file in a MemoryStream and writes it in one call to the path given to the constructor. The flag
 * bits chosen at the start decide which string blocks follow LinkInfo, so the flags and the blocks
 * must stay consistent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace cp.shared.utils.shell
{
    /// <summary>
    /// 快捷方式（.lnk）。文件按 Shell Link 二进制格式（MS-SHLLINK）直接写出：
    /// 文件头、LinkInfo（本地路径）、StringData（工作目录、图标位置），不经过系统的 COM 接口。
    /// </summary>
    public class ShellShortcut
    {
        /// <summary>
        /// The location of the .lnk file itself; Path is the target it points to.
        /// </summary>
        private readonly string linkPath;

        public ShellShortcut(string linkPath)
        {
            this.linkPath = linkPath;
        }

        /// <summary>目标路径</summary>
        public string Path { get; set; }

        public string WorkingDirectory { get; set; }

        public string IconPath { get; set; }

        public int IconIndex { get; set; }

        public ProcessWindowStyle WindowStyle { get; set; }

        /// <summary>
        /// HasLinkInfo and IsUnicode are always set. The other two bits are set only when the
        /// matching string is non-empty.
        /// </summary>
        private const int HasLinkInfo = 0x02, HasWorkingDir = 0x10, HasIconLocation = 0x40, IsUnicode = 0x80;

        public void Save()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                int flags = HasLinkInfo | IsUnicode;
                if (!String.IsNullOrEmpty(WorkingDirectory)) flags |= HasWorkingDir;
                if (!String.IsNullOrEmpty(IconPath)) flags |= HasIconLocation;

                // ShellLinkHeader
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                // Directories get one attribute value and everything else gets another, including
                // a target that does not exist.
                w.Write(Directory.Exists(Path) ? 0x10 : 0x80);
                long now = DateTime.Now.ToFileTime();
                w.Write(now);
                w.Write(now);
                w.Write(now);
                // The target's file size, or 0 for directories and missing paths.
                w.Write(File.Exists(Path) ? (int)new FileInfo(Path).Length : 0);
                w.Write(IconIndex);
                // Maximized is written as 3, Minimized as 7, and any other style as 1.
                w.Write(WindowStyle == ProcessWindowStyle.Maximized ? 3 : WindowStyle == ProcessWindowStyle.Minimized ? 7 : 1);
                w.Write((short)0);
                w.Write((short)0);
                w.Write(0);
                w.Write(0);

                // A null Path is written as an empty string.
                WriteLinkInfo(w, Path ?? String.Empty);

                // StringData
                if ((flags & HasWorkingDir) != 0) WriteString(w, WorkingDirectory);
                // Like the working directory above it, this string is written only when its bit is
                // set, so a cleared flag leaves no bytes behind.
                if ((flags & HasIconLocation) != 0) WriteString(w, IconPath);

                // TerminalBlock
                w.Write(0);
                w.Flush();
                // WriteAllBytes replaces any existing file at linkPath.
                File.WriteAllBytes(linkPath, ms.ToArray());
            }
        }

        private static void WriteLinkInfo(BinaryWriter w, string path)
        {
            byte[] volumeId = { 0x11, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0 }; // DRIVE_FIXED, 无卷标
            // The lengths come from the encoded bytes rather than the string length, because a
            // default-code-page character may take more than one byte.
            byte[] ansiPath = Encoding.Default.GetBytes(path + "\0");
            byte[] unicodePath = Encoding.Unicode.GetBytes(path + "\0");
            // Offsets accumulate from the start of LinkInfo. For "C:\a.exe", the ANSI path takes 9
            // bytes and the Unicode path 18, giving offsets 36, 53, 62, 63 and 81 and a size of
            // 83. The nine ints written first total exactly 0x24 bytes.
            const int headerSize = 0x24;
            int volumeIdOffset = headerSize;
            int localBasePathOffset = volumeIdOffset + volumeId.Length;
            int suffixOffset = localBasePathOffset + ansiPath.Length;
            int unicodePathOffset = suffixOffset + 1;
            int unicodeSuffixOffset = unicodePathOffset + unicodePath.Length;
            int size = unicodeSuffixOffset + 2;

            w.Write(size);
            w.Write(headerSize);
            w.Write(1);                  // VolumeIDAndLocalBasePath
            w.Write(volumeIdOffset);
            w.Write(localBasePathOffset);
            w.Write(0);                  // CommonNetworkRelativeLinkOffset
            w.Write(suffixOffset);
            w.Write(unicodePathOffset);
            w.Write(unicodeSuffixOffset);
            w.Write(volumeId);
            w.Write(ansiPath);
            w.Write((byte)0);            // CommonPathSuffix
            w.Write(unicodePath);
            w.Write((short)0);           // CommonPathSuffixUnicode
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            // The prefix is the UTF-16 character count, not the byte count, and no terminator
            // follows the string.
            w.Write((short)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
