// Stand-in for the application server's infrastructure web service proxy (ALInfrastructureWS.asmx):
// the callers in this repository only set its header and URL.
using System;

namespace Welbeza.WebServices.ALInfrastructureWS
{
    public class ALServiceHeader
    {
        public ulong SessionID;
        public ulong UserID;
        public string Language;
        public string TenantName;
    }

    public class InfrastructureService : ALWebServiceClient
    {
        public ALServiceHeader ALServiceHeaderValue;
    }
}
