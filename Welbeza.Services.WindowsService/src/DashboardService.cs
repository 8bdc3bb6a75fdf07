#region Using
using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using System.Threading;
#endregion

namespace Welbeza.Services.WindowsService
{
    /// <summary>
    /// The Windows service publishing DashboardServer as a well-known remoting object on a TCP
    /// channel bound to 127.0.0.1 (DashboardServerPort and DashboardServerURI from the configuration).
    /// </summary>
    public class DashboardService : ServiceBase
    {
        private TcpChannel DashboardChannel;

        public DashboardService()
        {
            ServiceName = "WelbezaDashboardService";
        }

        /// <summary>
        /// Runs under mono-service (or the service control manager); with -console it runs
        /// directly until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            DashboardService ServiceObj = new DashboardService();
            if (args.Length > 0 && args[0] == "-console")
            {
                ServiceObj.OnStart(args);
                Console.WriteLine("DashboardServer listening on tcp://127.0.0.1:" + ConfigurationManager.AppSettings["DashboardServerPort"] + "/" + ConfigurationManager.AppSettings["DashboardServerURI"]);
                Thread.Sleep(Timeout.Infinite);
            }
            else
            {
                ServiceBase.Run(ServiceObj);
            }
        }

        protected override void OnStart(string[] args)
        {
            IDictionary ChannelProperties = new Hashtable();
            ChannelProperties["name"] = "DashboardServer";
            ChannelProperties["port"] = ConfigurationManager.AppSettings["DashboardServerPort"];
            ChannelProperties["bindTo"] = "127.0.0.1";
            DashboardChannel = new TcpChannel(ChannelProperties, null, null);
            ChannelServices.RegisterChannel(DashboardChannel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(DashboardServer.DashboardServer), ConfigurationManager.AppSettings["DashboardServerURI"], WellKnownObjectMode.Singleton);
        }

        protected override void OnStop()
        {
            ChannelServices.UnregisterChannel(DashboardChannel);
        }
    }
}
