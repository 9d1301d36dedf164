/*
 * Thin wrappers over Windows kernel32 calls. They load and free a native library by path and set
 * the extra directory the loader searches for DLLs.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace ATV71Dtm.Services.Common.Common
{
    public class LibraryManager
    {
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory")]
        private static extern bool SetDllDirectory(string lpPathName);

        public static IntPtr LibraryLoader(string wrapperPath)
        {
            if (!string.IsNullOrEmpty(wrapperPath) && File.Exists(wrapperPath))
            {
                // Skips the loader and returns IntPtr.Zero when the path is empty or names no
                // file. Otherwise it returns LoadLibrary's handle, which is zero if loading fails.
                return LoadLibrary(wrapperPath);
            }

            return IntPtr.Zero;
        }

        public static bool LibraryUnLoader(IntPtr hModule)
        {
            // A zero handle returns false at once, without calling FreeLibrary.
            return ((hModule != IntPtr.Zero)
                    && FreeLibrary(hModule));
        }

        public static void SetDllLoadingPath(string path)
        {
            // Changes the DLL search path for later loads in the whole process, so call it before
            // LibraryLoader when dependencies are in another folder.
            SetDllDirectory(path);
        }
    }
}
