using System;
using JobContracts;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // Through ?., a null id pair or work directory prints as an empty value.
            var ids = KittieHelper.GetGuidAndVendorId();
            Console.WriteLine("Install folder: " + InstallDirHelper.InstallDirectoryPath);
            Console.WriteLine("Work folder: " + WorkDirHelper.GetWorkDirectory()?.FullName);
            Console.WriteLine("Machine id: " + ids?.Item1);
            Console.WriteLine("Vendor id: " + ids?.Item2);
            Console.WriteLine("Update version: " + KittieHelper.GetKittieVersion());
        }
    }
}
