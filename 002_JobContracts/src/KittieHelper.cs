using System;
using System.IO;
using System.Text;
using Common.Core.Types.Tuples;
using Common.WinInterop.Helpers;
using Microsoft.Win32;

namespace JobContracts
{
    public static class KittieHelper
    {
        public static readonly string UpdateFileName = "G0XAWEF323F2O40954J3.bin";

        /// <summary>
        /// Returns the machine identifier and vendor id from HKLM. Returns null if the key can
        /// neither be opened nor created, or if anything throws.
        /// </summary>
        public static Common.Core.Types.Tuples.Tuple<string, string> GetGuidAndVendorId()
        {
            try
            {
                var regKey = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, @"SOFTWARE\Dratedex\K\", false);
                // The key is opened read-only first. Write access to SOFTWARE is requested only
                // when the key is absent.
                if (regKey == null)
                {
                    var softwareKey = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, @"SOFTWARE", true);
                    var newDratedexKey = RegistryHelper.SafeCreateSubKey(softwareKey, @"Dratedex\K\");
                    softwareKey?.Close();
                    if (newDratedexKey != null)
                    {
                        regKey = newDratedexKey;
                    }
                }
                if (regKey != null)
                {
                    // These defaults are returned when a value is absent, and writing them back is
                    // attempted.
                    var guid = "notInitialized";
                    var vendorId = "Dratedex";

                    var guidRegObject = RegistryHelper.SafeGetValue(regKey, "GUID");
                    if (guidRegObject != null)
                    {
                        guid = guidRegObject.ToString();
                    }
                    else
                    {
                        RegistryHelper.SafeSetValue(regKey, "GUID", guid);
                    }

                    var vendorIdRegObject = RegistryHelper.SafeGetValue(regKey, "VendorId");
                    if (vendorIdRegObject != null)
                    {
                        vendorId = vendorIdRegObject.ToString();
                    }
                    else
                    {
                        RegistryHelper.SafeSetValue(regKey, "VendorId", vendorId);
                    }

                    regKey.Close();
                    return new Common.Core.Types.Tuples.Tuple<string, string>(guid, vendorId);
                }

            }
            catch (Exception)
            {
                // ignored
            }
            return null;
        }

        public static Version GetKittieVersion()
        {
            Version version = null;
            // An empty relative path resolves to the work folder itself, which is created if
            // missing. Returns null when it cannot be obtained.
            var dir = WorkDirHelper.GetSubDirectory("");
            if (dir == null)
            {
                return null;
            }
            try
            {
                using (FileStream file = new FileStream(Path.Combine(dir.FullName, UpdateFileName), FileMode.Open, FileAccess.Read))
                {
                    var bytes = new byte[108];
                    int bytesRead = file.Read(bytes, 0, bytes.Length);
                    var strVersion = Encoding.UTF8.GetString(bytes, 0, bytesRead);
                    if (string.IsNullOrEmpty(strVersion))
                    {
                        return null;
                    }
                    version = new Version(strVersion);
                }
            }
            catch (Exception)
            {
            }
            // A missing file, read error or unparseable text gives 0.0.0 rather than null.
            return version ?? new Version("0.0.0");
        }

    }
}
