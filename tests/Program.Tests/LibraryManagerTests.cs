/*
 * Tests loading and freeing a native library through LibraryManager, using a library file that
 * sits next to the test binaries. One test checks the file against its own MD5 hash before loading
 * it. Another shows that a bare file name loads only after SetDllLoadingPath points at its folder.
 * A third covers the failure values.
 */
namespace Program.Tests
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using ATV71Dtm.Services.Common.Common;
    using Xunit;

    public class LibraryManagerTests
    {
        [Fact]
        public void ACheckedNativeLibrary_IsLoadedAndFreed()
        {
            string libraryPath = Path.Combine(AppContext.BaseDirectory, "Kernel32.dll.so");
            // The expected hash is taken from the same file, so validation should pass whenever
            // ChecksumValidator accepts a matching hash in the list.
            byte[] libraryHash = MD5.HashData(File.ReadAllBytes(libraryPath));

            Assert.True(ChecksumValidator.ValidateChecksum(libraryPath, new[] { libraryHash }));
            IntPtr handle = LibraryManager.LibraryLoader(libraryPath);
            Assert.NotEqual(IntPtr.Zero, handle);
            Assert.True(LibraryManager.LibraryUnLoader(handle));
        }

        [Fact]
        public void ALibraryNamedWithoutDirectory_IsLoadedFromTheDllLoadingPath()
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Kernel32.dll.so"), Path.Combine(directory, "wrapper.so"));
            string currentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(directory);

            // The file is in the current directory, yet a bare name still gives a zero handle
            // before a loading path is set.
            Assert.Equal(IntPtr.Zero, LibraryManager.LibraryLoader("wrapper.so"));
            LibraryManager.SetDllLoadingPath(directory);
            IntPtr handle = LibraryManager.LibraryLoader("wrapper.so");
            // Clearing the path with null and restoring the directory resets process-wide state
            // that other tests share.
            LibraryManager.SetDllLoadingPath(null);
            Directory.SetCurrentDirectory(currentDirectory);

            Assert.NotEqual(IntPtr.Zero, handle);
            Assert.True(LibraryManager.LibraryUnLoader(handle));
        }

        [Fact]
        public void AMissingPathOrAZeroHandle_Fails()
        {
            Assert.Equal(IntPtr.Zero, LibraryManager.LibraryLoader(Path.Combine(AppContext.BaseDirectory, "missing.so")));
            // A zero handle gives false rather than an exception.
            Assert.False(LibraryManager.LibraryUnLoader(IntPtr.Zero));
        }
    }
}
