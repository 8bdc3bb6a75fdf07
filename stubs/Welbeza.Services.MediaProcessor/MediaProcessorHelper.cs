// Stand-in for the media processor's helper types (Welbeza.Services.MediaProcessor.MediaProcessorHelper):
// the file and session descriptions a thumbnail job is given.
namespace Welbeza.Services.MediaProcessor
{
    public class MediaProcessorHelper
    {
        public class SessionInfo
        {
            public ulong SessionID;
            public ulong UserID;
            public string TenantName;
            public string Language;
        }

        public class FileAttributes
        {
            public string ActualFileName;
            public string CurrentFileName;
            public string DataForkName;
            public string DstFormat;
            public string DstName;
            public int DstDPI;
            public int DstDepth;
            public int DstHeight;
            public int DstQuality;
            public int DstWidth;
            public string ExtraInformation;
            public SessionInfo SessionInfoObj;
        }
    }
}
