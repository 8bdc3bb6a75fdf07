#region Using
using System;
using System.IO;
using Ionic.Zip;
#endregion

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <summary>Password-protected zip archives (DotNetZip).</summary>
    public class ZipWrapper
    {
        /// <summary>
        /// Zips every file of SourceFolder (with its sub-folders) into TargetFolder\ZipFileName.zip,
        /// encrypted with Password when one is given.
        /// </summary>
        public void ZipFiles(string SourceFolder, string TargetFolder, string ZipFileName, string Password)
        {
            using (ZipFile obj_Zip = new ZipFile())
            {
                if (!string.IsNullOrEmpty(Password))
                    obj_Zip.Password = Password;
                obj_Zip.AddDirectory(SourceFolder, "");
                obj_Zip.Save(Path.Combine(TargetFolder, ZipFileName + ".zip"));
            }
        }
    }
}
