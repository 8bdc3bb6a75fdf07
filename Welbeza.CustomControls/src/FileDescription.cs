/*
 * Holds a file number and its description as two public strings, filled by the constructor.
 */
namespace Welbeza.CustomControls
{
    public class FileDescription
    {
        public string FileNumber;
        public string FileDesc;
        /// <summary>
        /// Stores both arguments unchanged; null or empty values are accepted.
        /// </summary>
        public FileDescription(string _fileNumber, string _fileDesc)
        {
            FileNumber = _fileNumber;
            FileDesc = _fileDesc;
        }
    }
}
