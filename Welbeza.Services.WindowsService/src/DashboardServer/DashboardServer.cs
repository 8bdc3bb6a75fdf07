#region Using
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
using Welbeza.Services.WindowsService.DashboardGenerator;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;
using IDashboardServer;

#endregion

namespace Welbeza.Services.WindowsService.DashboardServer
{
    /// <summary>
    /// Inherit from MarshalByRefObject in order to prevent the remote object
    /// from going out of scope after 5 minutes of inactivity
    /// </summary>
    public class DashboardServer : MarshalByRefObject, IDashboardServer.IDashboardServer
    {
        #region Declarations
        private DashboardGenerator.DashboardGenerator DashboardGeneratorobj;
        private PageGenerator PageGeneratorObj;
        private ChannelGenerator ChannelGeneratorObj;
        private CacheManager CacheManagerObj;
        #endregion

     
        #region Constructor
        /// <summary>
        /// Sets the threadpool size and Prepare the generator objects.
        /// </summary>
        public DashboardServer()
        {
            string ErrorXml = null, Exceptionxml = null;
            ALEngineError ErrorObj = null;
            try
            {
                // ThreadPoolSize must be present and numeric; a missing key makes ToString throw
                // and a non-numeric value makes ToInt32 throw, so the server cannot be constructed
                // at all.
                Int32 newMaxThreads = Convert.ToInt32(ConfigurationManager.AppSettings["ThreadPoolSize"].ToString());

                // The maximum is set before the minimum because SetMinThreads fails when the
                // minimum would exceed the current maximum. The same value is used for both worker
                // and completion-port threads.
                ThreadPool.SetMaxThreads(newMaxThreads, newMaxThreads);
                // Pinning the minimum to the maximum keeps the pool at full size from the start,
                // so bursts of generator work do not wait for the pool's gradual thread injection.
                ThreadPool.SetMinThreads(newMaxThreads, newMaxThreads);

                // Each generator gets its own configured count from app settings. All four keys
                // must be present and numeric or construction fails.
                DashboardGeneratorobj = new DashboardGenerator.DashboardGenerator(Convert.ToInt32(ConfigurationManager.AppSettings["DashboardsToGenerate"].ToString()));
                PageGeneratorObj = new PageGenerator(Convert.ToInt32(ConfigurationManager.AppSettings["DashboardPagesToGenerate"].ToString()));
                ChannelGeneratorObj = new ChannelGenerator(Convert.ToInt32(ConfigurationManager.AppSettings["DashboardChannelsToGenerate"].ToString()));
                // One CacheManager is shared by every request on this server object, because each
                // context is handed this same field.
                CacheManagerObj = new CacheManager();
            }
            catch (Exception ex)
            {
                ErrorObj = new ALEngineError();
                // ErrorXml is always null here, so only the exception XML below carries the
                // failure details.
                ErrorObj.AppendError("DASHBOARDGENERATOR_DASHBOARDSERVER_FAILED", GetType().ToString(), "DashboardServer Constructor", null, ErrorXml);
                Exceptionxml = ALEngineError.PrepareExceptionXML(ex);
                // No tenant is known during construction, so the log entry is filed under a fixed
                // placeholder tenant name.
                ExceptionTracing.LogError("DummyTenantName", Exceptionxml);
                // Rethrowing with "throw ex" resets the exception's stack trace to this line. The
                // log entry above keeps the full trace.
                throw ex;
            }
        }
        #endregion

        #region Methods

        #region Overriden Method

        /// <summary>
        /// Override method to extend the life time of the remote object
        /// Client sponsorship not included as much sub method cannot handle this
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // Leases can only be changed while in the Initial state. Once the object is
            // registered, the lease becomes active and these properties can no longer be set.
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // Initially lease for 24 hours. 
                lease.InitialLeaseTime = TimeSpan.FromHours(24.0);

                // Time nedded by client to begin a sponsored call, so that the remote object's lifetime
                // can be extended. Additionally, this keeps alive unsponsored remote objects that have 
                // not had or cannot have sponsors registered.
                lease.SponsorshipTimeout = TimeSpan.FromMinutes(2.0);

                // Amount of time the life time is extended each time a call is made on a
                // remote object marked for tracking.
                lease.RenewOnCallTime = TimeSpan.FromSeconds(1.0);
            }

            // Returning the lease, instead of null, keeps lifetime management in place. The object
            // can still expire after roughly 24 hours without calls.
            return lease;
        }
        #endregion

        #region IDashboardServer Methods

        /// <summary>
        /// Calls the main dashboard generator and returns the main dashboard
        /// Information with attachments
        /// </summary>
        /// <param name="DashboardName">The dashboard name to be generated</param>
        /// <param name="PageToGenerate">First or subsequent</param>
        /// <param name="DashboardHTML">The output Dashboard HTML</param>
        /// <param name="DashboardID">Output Dashboard ID</param>
        /// <param name="SessionID">ID of each session</param>
        /// <param name="UserID">Used ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="Language">Language used</param>
        /// <param name="AdditionalInfo">Additional Information</param>
        /// <returns>Error xml</returns>
        public string GenerateDashboard(string DashboardName, string PageToGenerate, out StringBuilder DashboardHTML, out string DashboardID, string SessionID, string UserID, string TenantName, string Language, string AdditionalInfo)
        {

            string ErrorXml = null;
            DashboardHTML = null;
            DashboardID = null;
            GeneratorThreadContextData MyThreadContextData = null;
            InputParameters InputData = null;
            XmlDocument FilesXmldoc = null;
            try
            {
                // The first argument is the input capacity: three named entries plus the standard
                // session, user, tenant and language values.
                InputData = new InputParameters(10, SessionID, UserID, TenantName, Language);
                // The pool thread is named for diagnostics. A thread's Name can be set only once,
                // so a connection thread serving a further call keeps its first name.
                if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "GenerateDashboard_" + PageToGenerate;
                InputData.Add("DashboardName", DashboardName);
                InputData.Add("PageToGenerate", PageToGenerate);
                InputData.Add("AdditionalInfo", AdditionalInfo);

                // The context shares the server's cache manager. Run hands the context to the
                // generator, and Wait blocks this remoting thread until the generator signals
                // completion.
                MyThreadContextData = new GeneratorThreadContextData(InputData, 10, ref CacheManagerObj);

                DashboardGeneratorobj.Run(MyThreadContextData);
                MyThreadContextData.Wait();
                // ErrorXML can be set while content is still returned, for example page HTML
                // replaced by the configured failure message, so outputs are copied even when
                // errors exist.
                ErrorXml = MyThreadContextData.OutputData.ErrorXML;
                if (MyThreadContextData.OutputData.ContainsKey("DashboardID"))
                {
                    DashboardID = (String)MyThreadContextData.OutputData["DashboardID"];
                }
                if (MyThreadContextData.OutputData.ContainsKey("DashboardContents"))
                {
                    DashboardHTML = (StringBuilder)MyThreadContextData.OutputData["DashboardContents"];
                }
                // The file list is copied into a fresh document before saving. The generator's
                // node belongs to another document and cannot be appended here directly.
                if (MyThreadContextData.OutputData.ContainsKey("DashboardFiles"))
                {
                    FilesXmldoc = new XmlDocument();
                    FilesXmldoc.AppendChild(FilesXmldoc.ImportNode((XmlNode)MyThreadContextData.OutputData["DashboardFiles"], true));
                    // The file name combines user, session and dashboard ID, so a repeated call in
                    // the same session overwrites the earlier list. A null DashboardID leaves an
                    // empty segment in the name.
                    FilesXmldoc.Save(GetTempFilePath("Dashboard_" + UserID + "_" + SessionID + "_" + DashboardID + ".xml"));
                    FilesXmldoc = null;
                }
                return ErrorXml;
            }
            catch (Exception ex)
            {
                // If construction of the context failed, MyThreadContextData is still null, and
                // PrepareError files the error under the constructor's placeholder tenant name.
                return PrepareError(MyThreadContextData, ex, ErrorXml, "GenerateDashboard");
            }
        }

        /// <summary>
        /// Calls the main dashboard generator and returns the main dashboard
        /// Information with attachments
        /// </summary>
        /// <param name="DashboardID">The Dashboard ID to be generated</param>
        /// <param name="PageID">The Page ID</param>
        /// <param name="PageHTML">Output Page HTML</param>
        /// <param name="PageName">Output Page Name</param>
        /// <param name="SessionID">ID of each session</param>
        /// <param name="UserID">Used ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="Language">Language used</param>
        /// <param name="AdditionalInfo">Additional Information</param>
        /// <returns>Error XML</returns>
        public string GenerateDashboardPage(string DashboardID, string PageID, out StringBuilder PageHTML, out string PageName, string SessionID, string UserID, string TenantName, string Language, string AdditionalInfo)
        {


            string ErrorXml = null;
            PageHTML = null;
            PageName = null;
            GeneratorThreadContextData MyThreadContextData = null;
            InputParameters InputData = null;
            XmlDocument FilesXmldoc = null;
            try
            {
                InputData = new InputParameters(10, SessionID, UserID, TenantName, Language);
                // Null IDs are replaced with "NULL" so the thread name and input map always hold a
                // string. The generator's ToString call on DashboardID would throw on null.
                if (DashboardID == null)
                {
                    DashboardID = "NULL";
                }
                if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "GenerateDashboardPage_" + DashboardID + "_" + PageID;
                InputData.Add("DashboardID", DashboardID);
                InputData.Add("PageID", PageID);
                InputData.Add("AdditionalInfo", AdditionalInfo);

                MyThreadContextData = new GeneratorThreadContextData(InputData, 10, ref CacheManagerObj);

                PageGeneratorObj.Run(MyThreadContextData);
                MyThreadContextData.Wait();
                ErrorXml = MyThreadContextData.OutputData.ErrorXML;

                if (MyThreadContextData.OutputData.ContainsKey("PageName"))
                {
                    PageName = (String)MyThreadContextData.OutputData["PageName"];
                }

                if (MyThreadContextData.OutputData.ContainsKey("PageContents"))
                {
                    PageHTML = (StringBuilder)MyThreadContextData.OutputData["PageContents"];
                }
                if (MyThreadContextData.OutputData.ContainsKey("PageFiles"))
                {
                    FilesXmldoc = new XmlDocument();
                    FilesXmldoc.AppendChild(FilesXmldoc.ImportNode((XmlNode)MyThreadContextData.OutputData["PageFiles"], true));
                    // Page file lists are keyed by PageID, not DashboardID, so pages with the same
                    // ID in different dashboards share one file within a session.
                    FilesXmldoc.Save(GetTempFilePath("Page_" + UserID + "_" + SessionID + "_" + PageID + ".xml"));
                    FilesXmldoc = null;
                }
                return ErrorXml;
            }
            catch (Exception ex)
            {
                return PrepareError(MyThreadContextData, ex, ErrorXml, "GenerateDashboardPage");
            }
        }

        /// <summary>
        /// Calls the main Channel generator and returns the main Channel
        /// Information with attachments
        /// </summary>
        /// <param name="DashboardID">The Dashboard ID to be generated</param>
        /// <param name="PageID">The Page ID</param>
        /// <param name="ChannelID">The Channel ID</param>
        /// <param name="ChannelHTML">Output Channel HTML</param>
        /// <param name="ChannelName">Output Channel Name</param>
        /// <param name="SessionID">ID of each session</param>
        /// <param name="UserID">Used ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="Language">Language used</param>
        /// <param name="AdditionalInfo">Additional Information</param>
        /// <param name="DoExplicitGenerate">Explicit / Idle Cache Refresh</param>
        /// <returns>Error XML</returns>
        public string GenerateDashboardChannel(string DashboardID, string PageID, string ChannelID, out StringBuilder ChannelHTML, out string ChannelName, string SessionID, string UserID, string TenantName, string Language, string AdditionalInfo, bool DoExplicitGenerate)
        {

            string ErrorXml = null;
            ChannelHTML = null;
            ChannelName = null;
            GeneratorThreadContextData MyThreadContextData = null;
            InputParameters InputData = null;
            XmlDocument FilesXmldoc = null;
            try
            {
                InputData = new InputParameters(10, SessionID, UserID, TenantName, Language);

                if (DashboardID == null)
                {
                    DashboardID = "NULL";
                }
                if (PageID == null)
                {
                    PageID = "NULL";
                }

                if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "GenerateDashboardChannel_" + DashboardID + "_" + PageID + "_" + ChannelID;

                MyThreadContextData = new GeneratorThreadContextData(InputData, 10, ref CacheManagerObj);

                // An explicit regeneration happens only when both the caller asks for it and the
                // cache manager allows it. Otherwise the channel is served as an idle cache
                // refresh.
                DoExplicitGenerate = DoExplicitGenerate && MyThreadContextData.Cachemanger.IsExplicitChannelGenerationAllowed;

                InputData.Add("DashboardID", DashboardID);
                InputData.Add("PageID", PageID);
                InputData.Add("ChannelID", ChannelID);
                InputData.Add("AdditionalInfo", AdditionalInfo);
                // The flag is stored as the string "True" or "False". The page generator stores a
                // bool for the same key, so readers of this key see both forms.
                InputData.Add("DoExplicitGenerate", DoExplicitGenerate.ToString());

                ChannelGeneratorObj.Run(MyThreadContextData);
                MyThreadContextData.Wait();

                ErrorXml = MyThreadContextData.OutputData.ErrorXML;

                if (MyThreadContextData.OutputData.ContainsKey("ChannelName"))
                {
                    ChannelName = (String)MyThreadContextData.OutputData["ChannelName"];
                }

                if (MyThreadContextData.OutputData.ContainsKey("ChannelContents"))
                {
                    ChannelHTML = (StringBuilder)MyThreadContextData.OutputData["ChannelContents"];
                }

                if (MyThreadContextData.OutputData.ContainsKey("ChannelFiles"))
                {
                    FilesXmldoc = new XmlDocument();
                    FilesXmldoc.AppendChild(FilesXmldoc.ImportNode((XmlNode)MyThreadContextData.OutputData["ChannelFiles"], true));
                    // Channel file lists are named by ChannelID alone, so the same channel
                    // rendered under different pages shares one file per session.
                    FilesXmldoc.Save(GetTempFilePath("Channel_" + UserID + "_" + SessionID + "_" + ChannelID + ".xml"));
                    FilesXmldoc = null;
                }

                return ErrorXml;
            }
            catch (Exception ex)
            {
                return PrepareError(MyThreadContextData, ex, ErrorXml, "GenerateDashboardChannel");
            }
        }

        /// <summary>
        /// Calls the main Cache Manager
        /// </summary>
        /// <param name="ToInvalidate">What we have to invalidate</param>
        /// <param name="UniqueIDList">The comma seperated Unique ids to be invalidated</param>
        /// <param name="SessionID">ID of each session</param>
        /// <param name="UserID">Used ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="Language">Language used</param>
        /// <returns>Error XML</returns>
        public string DoInvalidateCache(InvalidateCache ToInvalidate, string UniqueIDList, string SessionID, string UserID, string TenantName, string Language)
        {
            string ErrorXml = null;
            GeneratorThreadContextData MyThreadContextData = null;
            InputParameters InputData = null;

            try
            {
                InputData = new InputParameters(10, SessionID, UserID, TenantName, Language);
                MyThreadContextData = new GeneratorThreadContextData(InputData, 10, ref CacheManagerObj);
                StandardParameters StanderdData = MyThreadContextData.InputData.Standardparameters;
                // Invalidation runs synchronously on the calling thread. No generator is involved,
                // so the context exists only to carry the standard parameters for error reporting.
                ErrorXml = CacheManagerObj.DoInvalidateCache(ToInvalidate, UniqueIDList, ref StanderdData);
                return ErrorXml;
            }
            catch (Exception ex)
            {
                return PrepareError(MyThreadContextData, ex, ErrorXml, "DoInvalidateCache");
            }
        }
        #endregion

        #region Private Methods

        private static string GetTempFilePath(string FileName)
        {
            // Every caller builds the name from user, session and ID values, so rejecting invalid
            // file-name characters also rejects path separators. This stops an ID from pointing
            // the save outside the temp folder.
            if (FileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid characters in file name.");
            }
            return ALCommon.GetTempPath() + @"\" + FileName;
        }

        private string PrepareError(GeneratorThreadContextData MyThreadContextData, Exception ExcepObj, string ErrorXml, string FunctionName)
        {
            string Exceptionxml = null;
            ALEngineError ErrorObj = null;
            string TenantName = (MyThreadContextData == null) ? "DummyTenantName" : MyThreadContextData.InputData.Standardparameters.TenantName;
            ErrorObj = new ALEngineError();
            if (ExcepObj != null)
            {
                Exceptionxml = ALEngineError.PrepareExceptionXML(ExcepObj);
                // The exception is logged only when one exists. Error XML returned by a generator
                // is wrapped and traced below but not logged a second time here.
                ExceptionTracing.LogError(TenantName, Exceptionxml);
            }
            // The server-level error code wraps any inner error XML from the generator, so callers
            // receive a nested error collection.
            ErrorObj.AppendError("DASHBOARDGENERATOR_DASHBOARDSERVER_FAILED", GetType().ToString(), FunctionName, ExcepObj, ErrorXml);
            Exceptionxml = ErrorObj.ErrorCollectionXML;
            ExceptionTracing.TraceLog(Exceptionxml, FunctionName, TenantName, DateTime.Now);
            return Exceptionxml;
        }

        #endregion


        #endregion
    }
}
