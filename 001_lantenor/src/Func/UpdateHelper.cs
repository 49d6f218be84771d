/*
 * Finds a downloaded update package and starts the updater from an Update folder under the working
 * directory. RunUpdater copies Updater.exe and the zip library into that folder, then starts the
 * copy placed there. Every path is relative, so both methods depend on the process working
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DravaLio.WinPos.Func
{
    public class UpdateHelper
    {
        public static FileInfo GetUpdatePackage()
        {
            try
            {
                var filename = "UpdatePackage";

                if (!Directory.Exists(@"Update")) return null;

                var directoryInfo = new DirectoryInfo(@"Update");
                // Matches UpdatePackage with any extension. If several files match, the one
                // returned is whichever the directory listing yields first.
                return directoryInfo.GetFiles(filename + ".*", SearchOption.TopDirectoryOnly).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void RunUpdater()
        {
            if (!Directory.Exists("Update")) Directory.CreateDirectory("Update");

            var updaterFileName = @"Update\Updater.exe";

            if (File.Exists(updaterFileName)) File.Delete(updaterFileName);

            File.Copy("Updater.exe", updaterFileName);

            var dllNames = new List<string>
            {
                "Updater.exe",
                "ICSharpCode.SharpZipLib.dll"
            };

            foreach (var dllName in dllNames)
            {
                var path = @"Update\" + dllName;
                // File.Copy without overwrite throws when the target exists, so any earlier copy
                // is deleted first.
                if (File.Exists(path)) File.Delete(path);

                File.Copy(dllName, path);
            }

            Process.Start(updaterFileName);
        }
    }
}
