using System;
using System.IO;
using JobContracts;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class JobContractsTests
    {
        [Fact]
        public void SubDirectoryIsCreatedWhenAskedAndNullOtherwise()
        {
            string name = "test-" + Guid.NewGuid();
            // Passing false only looks the folder up; the unique name means it cannot exist yet.
            Assert.Null(WorkDirHelper.GetSubDirectory(name, false));
            DirectoryInfo created = WorkDirHelper.GetSubDirectory(name);
            try
            {
                Assert.True(Directory.Exists(created.FullName));
                // Subdirectories are direct children of the work directory.
                Assert.Equal(WorkDirHelper.GetWorkDirectory().FullName, created.Parent.FullName);
            }
            finally
            {
                created.Delete();
            }
        }

        [Fact]
        public void InstallPathsLieBesideTheLibrary()
        {
            string libraryFolder = Path.GetDirectoryName(typeof(InstallDirHelper).Assembly.Location);
            // Relative names resolve against the library's own folder, not the current directory.
            Assert.Equal(Path.Combine(libraryFolder, "data.txt"), InstallDirHelper.GetFullPath("data.txt"));
        }

        [Fact]
        public void MissingIdsAreWrittenAsDefaultsAndStoredIdsAreRead()
        {
            // Writes under HKEY_LOCAL_MACHINE, so the test needs rights to write there; false
            // avoids an exception when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Dratedex\K", false);
            try
            {
                var ids = KittieHelper.GetGuidAndVendorId();
                // Absent values read as these defaults, and the vendor id is written back to the
                // registry.
                Assert.Equal("notInitialized", ids.Item1);
                Assert.Equal("Dratedex", ids.Item2);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dratedex\K\", true))
                {
                    Assert.Equal("Dratedex", key.GetValue("VendorId"));
                    key.SetValue("GUID", "machine-1");
                }
                Assert.Equal("machine-1", KittieHelper.GetGuidAndVendorId().Item1);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Dratedex\K", false);
            }
        }

        [Fact]
        public void UpdateVersionIsReadFromTheUpdateFile()
        {
            string path = WorkDirHelper.GetFullPath(KittieHelper.UpdateFileName);
            File.Delete(path);
            // A missing file gives 0.0.0 but an empty file gives null; the two cases differ.
            Assert.Equal(new Version(0, 0, 0), KittieHelper.GetKittieVersion());
            File.WriteAllText(path, "");
            try
            {
                Assert.Null(KittieHelper.GetKittieVersion());
                File.WriteAllText(path, "1.2.3");
                Assert.Equal(new Version(1, 2, 3), KittieHelper.GetKittieVersion());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
