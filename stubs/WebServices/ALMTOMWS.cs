// Stand-in for the cataloger's MTOM web service (ALMTOMWS.asmx proxy): the mount point is a folder
// created on this machine.
using System;
using System.IO;
using Welbeza.AppServer;

namespace Welbeza.WebServices.ALMTOMWS
{
    public class ALMTOMService : ALWebServiceClient
    {
        /// <summary>Creates the mount-point folder; error XML when it exists already or cannot be made.</summary>
        public string CreateCatalogerMountPoint(string MountPoint)
        {
            try
            {
                if (Directory.Exists(MountPoint))
                {
                    return EntityStore.ErrorXML("MOUNTPOINT_EXISTS", "Mount point " + MountPoint + " already exists.");
                }
                Directory.CreateDirectory(MountPoint);
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("MOUNTPOINT_FAILED", exc.Message);
            }
        }
    }
}
