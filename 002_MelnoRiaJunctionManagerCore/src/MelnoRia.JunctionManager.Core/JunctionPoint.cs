/*
 * Creates, reads and removes directory links. On Windows these are NTFS mount-point reparse
 * points, written and read with DeviceIoControl; on other systems they are symbolic links made
 * through libc. GetTarget picks the platform path and returns null for anything that is not such a
 * link, and Exists builds on it. Create resolves the target, checks that it exists, clears
 * whatever occupies the link path when overwriting is allowed, and then writes the link.
 */
namespace MelnoRia.JunctionManager.Core
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Creates, reads and removes junction points (directory links).
    /// </summary>
    public static class JunctionPoint
    {
        private const uint MountPointTag = 0xA0000003;
        private const uint SetReparsePointCode = 0x000900A4;
        private const uint GetReparsePointCode = 0x000900A8;
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint BackupSemanticsAndOpenReparsePoint = 0x02000000 | 0x00200000;
        /// <summary>
        /// Written before the target in the substitute name and stripped again when a target is
        /// read back.
        /// </summary>
        private const string NonParsedPrefix = @"\??\";

        /// <summary>
        /// Evaluated once per process; GetTarget and Create branch on it.
        /// </summary>
        private static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static bool Exists(string path)
        {
            // Any readable link counts, whichever directory it targets.
            return GetTarget(path) != null;
        }

        public static string GetTarget(string path)
        {
            return IsWindows ? ReadMountPoint(path) : ReadLink(path);
        }

        public static void Create(string path, string target, bool overwrite)
        {
            // A relative target is resolved against the current directory, so the link always
            // stores an absolute path.
            target = Path.GetFullPath(target);
            if (!Directory.Exists(target))
                throw new IOException("The target directory does not exist: " + target);

            if (Exists(path))
            {
                if (!overwrite)
                    throw new IOException("A junction point already exists at " + path);
                Delete(path);
            }
            else if (Directory.Exists(path))
            {
                // A real directory is replaced only when overwrite is set and the directory is
                // empty. For example, a directory holding one file throws even with overwrite
                // true.
                if (!overwrite || Directory.GetFileSystemEntries(path).Length > 0)
                    throw new IOException("A directory already exists at " + path);
                Directory.Delete(path);
            }

            if (IsWindows)
                WriteMountPoint(path, target);
            else
                MakeLink(path, target);
        }

        public static void Delete(string path)
        {
            // removes the link only, what the target holds stays
            Directory.Delete(path);
        }

        #region Windows: NTFS mount-point reparse points

        private static string ReadMountPoint(string path)
        {
            // Paths that are not directories carrying the reparse-point attribute return null
            // without being opened.
            if (!Directory.Exists(path) || (File.GetAttributes(path) & FileAttributes.ReparsePoint) == 0)
                return null;

            // 16 KiB is the largest size reparse data can have, so any reparse point fits.
            var buffer = new byte[16 * 1024];
            using (var handle = OpenReparsePoint(path, GenericRead))
            {
                int returned;
                if (!DeviceIoControl(handle, GetReparsePointCode, null, 0, buffer, buffer.Length, out returned, IntPtr.Zero))
                    throw new IOException("Unable to read the reparse point at " + path, new Win32Exception());
            }

            // The first four bytes hold the reparse tag; reparse points of any other tag return
            // null.
            if (BitConverter.ToUInt32(buffer, 0) != MountPointTag)
                return null;

            // The substitute name's byte offset sits at byte 8 and its byte length at byte 10,
            // both counted from byte 16. For example, offset 0 and length 20 decode bytes 16 to
            // 35, which is ten UTF-16 characters.
            string target = Encoding.Unicode.GetString(buffer, 16 + BitConverter.ToUInt16(buffer, 8), BitConverter.ToUInt16(buffer, 10));
            return target.StartsWith(NonParsedPrefix) ? target.Substring(NonParsedPrefix.Length) : target;
        }

        private static void WriteMountPoint(string path, string target)
        {
            // The link must exist as an empty directory before reparse data can be attached to it;
            // Create has already removed anything that stood there.
            Directory.CreateDirectory(path);

            // REPARSE_DATA_BUFFER: tag, data length, reserved, then the substitute and print names' offsets
            // and lengths, then both names, each ending with a null character
            byte[] substitute = Encoding.Unicode.GetBytes(NonParsedPrefix + target);
            byte[] print = Encoding.Unicode.GetBytes(target);
            // The buffer is a 16-byte header plus both names, each followed by a two-byte null
            // that the new array leaves as zeros. For a 10-character target the print name is 20
            // bytes, the substitute name 28 bytes, and the buffer 16+28+2+20+2 = 68 bytes.
            var buffer = new byte[16 + substitute.Length + 2 + print.Length + 2];
            BitConverter.GetBytes(MountPointTag).CopyTo(buffer, 0);
            // The data length excludes the 8 bytes of tag, length and reserved field: 68 - 8 = 60.
            BitConverter.GetBytes((ushort)(buffer.Length - 8)).CopyTo(buffer, 4);
            // The substitute name's offset at bytes 8 and 9 stays 0, so that name starts right at
            // byte 16.
            BitConverter.GetBytes((ushort)substitute.Length).CopyTo(buffer, 10);
            // The print name starts after the substitute name and its null: 28 + 2 = 30, which is
            // byte 46 of the buffer.
            BitConverter.GetBytes((ushort)(substitute.Length + 2)).CopyTo(buffer, 12);
            BitConverter.GetBytes((ushort)print.Length).CopyTo(buffer, 14);
            substitute.CopyTo(buffer, 16);
            print.CopyTo(buffer, 16 + substitute.Length + 2);

            bool done;
            int error;
            using (var handle = OpenReparsePoint(path, GenericWrite))
            {
                int returned;
                done = DeviceIoControl(handle, SetReparsePointCode, buffer, buffer.Length, null, 0, out returned, IntPtr.Zero);
                // The error is read right after the call, before the handle is closed.
                error = Marshal.GetLastWin32Error();
            }

            if (!done)
            {
                // The directory created above is removed on failure, so no empty directory is left
                // where the link should be.
                Directory.Delete(path);
                throw new IOException("Unable to create the junction point at " + path, new Win32Exception(error));
            }
        }

        private static SafeFileHandle OpenReparsePoint(string path, uint access)
        {
            // Backup semantics allow opening a directory, and opening the reparse point itself
            // keeps the call from following the link to its target.
            SafeFileHandle handle = CreateFile(path, access, FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero,
                FileMode.Open, BackupSemanticsAndOpenReparsePoint, IntPtr.Zero);
            // Win32Exception without an argument picks up the last error that CreateFile set.
            if (handle.IsInvalid)
                throw new IOException("Unable to open the reparse point at " + path, new Win32Exception());
            return handle;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, FileShare share, IntPtr security,
            FileMode mode, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] inBuffer, int inSize,
            byte[] outBuffer, int outSize, out int returned, IntPtr overlapped);

        #endregion

        #region Linux and other Unix systems: directory symbolic links

        // These systems have no junction points. Here a directory symbolic link, made and read through
        // libc's symlink and readlink, stands in for the junction, so that the mappings work the same way.

        private static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            // readlink returns the byte count without a terminating null, or -1 when the path is
            // not a link or cannot be read; -1 yields null.
            long length = readlink(path, buffer, (IntPtr)buffer.Length).ToInt64();
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        private static void MakeLink(string path, string target)
        {
            // The link's parent directory is created first because symlink needs it; the link path
            // itself must still be free, which Create has ensured.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (symlink(target, path) != 0)
                throw new IOException("Unable to create the link at " + path + ", error " + Marshal.GetLastWin32Error());
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        #endregion
    }
}
