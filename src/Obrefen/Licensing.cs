using System;

namespace Obrefen
{
    public class Licensing
    {

        /// <summary>
        /// Returns CommonProgramFiles\Obrefen\&lt;GUID&gt; with spaces, hyphens and braces removed,
        /// so "{AB-CD}" becomes "ABCD". The folder is created if missing.
        /// </summary>
        public static string LicensePath(string UpgradeGUID)
        {
            string Path;
            UpgradeGUID = UpgradeGUID.Replace(" ", "").Replace("-", "").Replace("{", "").Replace("}", "");
            Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);
            Path = Path + Convert.ToString(System.IO.Path.DirectorySeparatorChar) + "Obrefen" + Convert.ToString(System.IO.Path.DirectorySeparatorChar) + UpgradeGUID;
            if (!System.IO.Directory.Exists(Path))
                System.IO.Directory.CreateDirectory(Path);
            return Path;

        }
    

    }
}
