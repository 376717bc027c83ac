// Stand-in for MpqLib's CArchive, which no registry serves: each call hands on to StormLib,
// the real MPQ library, from Debian's package libstorm9.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MpqLib.Mpq
{
    public class CArchive
    {
        const string StormLib = "libstorm.so.9";
        IntPtr Handle;

        [DllImport(StormLib)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SFileOpenArchive(string name, uint priority, uint flags, out IntPtr handle);

        [DllImport(StormLib)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SFileExtractFile(IntPtr handle, string name, string file, uint scope);

        [DllImport(StormLib)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SFileRemoveFile(IntPtr handle, string name, uint scope);

        [DllImport(StormLib)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SFileAddFileEx(IntPtr handle, string file, string name, uint flags, uint compression, uint compressionNext);

        [DllImport(StormLib)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SFileFlushArchive(IntPtr handle);

        [DllImport(StormLib)]
        static extern uint GetLastError();

        static void Check(bool done, string what)
        {
            if (!done)
            {
                throw new IOException("Could not " + what + ": StormLib error " + GetLastError());
            }
        }

        public CArchive(string path)
        {
            Check(SFileOpenArchive(path, 0, 0, out Handle), "open the map " + path);
        }

        public void ExportFile(string name, string file)
        {
            Check(SFileExtractFile(Handle, name, file, 0), "export " + name + " to " + file);
        }

        public void RemoveFile(string name)
        {
            Check(SFileRemoveFile(Handle, name, 0) && SFileFlushArchive(Handle), "remove " + name);
        }

        public void ImportFile(string file, string name, uint flags)
        {
            Check(SFileAddFileEx(Handle, file, name, flags, 0, 0) && SFileFlushArchive(Handle), "import " + file + " as " + name);
        }
    }
}
