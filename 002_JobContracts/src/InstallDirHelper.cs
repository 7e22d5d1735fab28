using System.IO;
using System.Reflection;

namespace JobContracts
{
    public sealed class InstallDirHelper
    {
        private static string installDirectoryPath;

        public static string InstallDirectoryPath => installDirectoryPath;

        static InstallDirHelper()
        {
            // Folder of the assembly holding this class, not of the host process, resolved once
            // per AppDomain.
            installDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetFullPath(string relativePath)
        {
            return Path.Combine(installDirectoryPath, relativePath);
        }
    }
}
