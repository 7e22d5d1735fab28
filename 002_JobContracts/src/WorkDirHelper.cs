using System;
using System.IO;

namespace JobContracts
{
    public sealed class WorkDirHelper
    {
        public static string WorkDirectoryPath { get; private set; }

		static WorkDirHelper()
        {
            // Machine-wide folder, e.g. C:\ProgramData\Dratedex\Utilities2 on a default install.
            // Creation failures are swallowed so the static initializer never throws.
            WorkDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("Dratedex", "Utilities2"));
            if (!Directory.Exists(WorkDirectoryPath))
            {
                try
                {
                    Directory.CreateDirectory(WorkDirectoryPath);
                }
                catch { }
            }
        }

        public static DirectoryInfo GetWorkDirectory(bool tryCreateIfNotExists = true)
        {
            return GetDirectoryInternal(WorkDirectoryPath, tryCreateIfNotExists);
        }

        /// <summary>
        /// An empty relativePath yields the work folder itself.
        /// </summary>
        public static DirectoryInfo GetSubDirectory(string relativePath, bool tryCreateIfNotExists = true)
        {
            return GetDirectoryInternal(GetFullPath(relativePath), tryCreateIfNotExists);
        }

        /// <summary>
        /// Returns null rather than throwing when the path is invalid or creation fails. Also
        /// returns null when the folder is absent and creating it was not requested.
        /// </summary>
        private static DirectoryInfo GetDirectoryInternal(string path, bool tryCreateIfNotExists)
        {
            DirectoryInfo directoryInfo;
            try
            {
                var dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    directoryInfo = dirInfo;
                }
                else if (tryCreateIfNotExists)
                {
                    dirInfo.Create();
                    directoryInfo = dirInfo;
                }
                else
                {
                    directoryInfo = null;
                }
            }
            catch
            {
                directoryInfo = null;
            }

            return directoryInfo;
        }

        /// <summary>
        /// True only if the folder already exists or was just created. Any exception gives false.
        /// </summary>
        public static bool WorkDirectoryExists(bool tryCreateIfNotExists = true)
        {
            try
            {
                {
                    if (Directory.Exists(WorkDirectoryPath))
                    {
                        return true;
                    }

                    if (tryCreateIfNotExists)
                    {
                        Directory.CreateDirectory(WorkDirectoryPath);
                        return true;
                    }

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static string GetFullPath(string relativePath)
        {
            return Path.Combine(WorkDirectoryPath, relativePath);
        }
    }
}
