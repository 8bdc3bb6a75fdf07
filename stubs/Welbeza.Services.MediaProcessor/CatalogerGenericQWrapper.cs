// Stand-in for the cataloger's thumbnail renderer (CatalogerGenericQWrapper): no rendering here, the
// source file is copied to the thumbnail's destination name.
using System.IO;

namespace Welbeza.Services.MediaProcessor
{
    public class CatalogerGenericQWrapper
    {
        public void GenerateThumbnailFile(MediaProcessorHelper.FileAttributes FileAttributesObj)
        {
            string str_Destination = FileAttributesObj.DstName.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(str_Destination)));
            File.Copy(FileAttributesObj.CurrentFileName.Replace('\\', Path.DirectorySeparatorChar), str_Destination, true);
        }
    }
}
