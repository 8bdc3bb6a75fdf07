/*
 * Produces the HTML for one dashboard channel on a thread-pool thread and reports the result
 * through the context's OutputData. Invoke reads the request's identifiers, optional encrypted
 * AdditionalInfo XML and a regenerate flag, then asks the cache manager for the channel's details
 * and definition. Unpublished channels get a localized placeholder. Cacheable, unpersonalised
 * channels are served from the shared cache or cleared out of it. Everything else is rendered by a
 * channel-type object built by DashboardAssembly and stored back in the cache when allowed.
 * Failures go through PrepareError and return, and the finally block wraps the errors into
 * ErrorXML and supplies fallback content.
 */
using System;
using System.Text;
using System.Xml;
using System.Threading;
using System.Configuration;
using Welbeza.Services.Engines;
using Welbeza.Diagnostic;
using Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    //class to handle the channel generation
    public class ChannelGenerator : Generator
    {
        /// <summary>
        /// Fallback HTML from the Channelgenerationfailed app setting; the finally block of Invoke
        /// puts it into ChannelContents when an error occurs before any content was added.
        /// </summary>
        string ErrorMessageHTML = null;

        /// <summary>
        /// The count goes to the Generator base class, which uses it as the limit on requests this
        /// generator runs at once before further ones are queued.
        /// </summary>
        public ChannelGenerator(int count) : base(count)
        {
            ErrorMessageHTML = System.Configuration.ConfigurationManager.AppSettings["Channelgenerationfailed"];
        }
        
        /// <summary>
        /// Runs on a pool thread through Generator.RunInvoke with a GeneratorThreadContextData as
        /// Context. Each early return still passes through the finally block, which turns a
        /// non-null ErrorMessage or a renderer ErrorXML into TD.OutputData.ErrorXML. A successful
        /// call leaves ChannelName and ChannelContents in OutputData, plus ChannelOutputParams and
        /// ChannelFiles when the renderer produced them.
        /// </summary>
        public override void Invoke(object Context)
        {
            //variable declaration
            GeneratorThreadContextData TD = null;
            ChannelBase DBChannel = null;
            ChannelContextData DBChannelContext = null; 
            InputParameters Param = null;
            TimeSpan TS;
            XmlDocument UserPersonalisationDOM = null;
            XmlNode AdditionalInfoNode = null;
            XmlNode AdditionalInfoRenditionNode = null;
            XmlNode ChannelDetails = null;
            XmlNode ChannelDefNode = null;
            XmlNode UserChannelPersonalisation = null;

            string DashboardID = null;
            string PageID = null;
            string ChannelID = null;
            string ChannelName = null;
            string ChannelType = null;
            string AdditionalInfoXML = null;
            string UniqueID = null;
            string ContentUniqueID = null;
            string OutputParamUniqueID = null;
            string ChannelUserPersonalisationXML = null;

            StringBuilder ChannelHTML = null;
            StringBuilder ChannelOutputParamsHTML = null;
            StringBuilder AllErrorString = null;

            bool CanCache = false;
            bool PersonalisedChannel = false;
            bool IsRemovable = false;
            bool CanPersonalise = false;
            bool DoExplicitGenerate = false;

            string ErrorMessage = null;
            string FromScreen = null;
            //to get channel content from midtier
            try
            {
                //assigning the cointex data to the local
                TD = (GeneratorThreadContextData)Context;
                // Default cache lifetime of 365 days; it is replaced only when the channel has
                // caching enabled and PrepareExpriationInterval recognises its interval label.
                TS = new TimeSpan(365, 0, 0, 0, 0);

                // A missing DashboardID, PageID, ChannelID or DoExplicitGenerate key throws here
                // and ends in the outer catch.
                DashboardID = TD.InputData["DashboardID"].ToString();
                PageID = TD.InputData["PageID"].ToString();
                ChannelID = TD.InputData["ChannelID"].ToString();
                AdditionalInfoXML = (string)TD.InputData["AdditionalInfo"];
                // Boolean.Parse accepts only the text True or False (any case, surrounding
                // whitespace allowed); a value such as "1" or "yes" throws a FormatException.
                DoExplicitGenerate = Boolean.Parse(TD.InputData["DoExplicitGenerate"].ToString());

                if (!string.IsNullOrEmpty(AdditionalInfoXML))
                {
                    try
                    {
                        UserPersonalisationDOM = new XmlDocument();
                        // The AdditionalInfo input arrives encrypted and is decrypted before
                        // parsing; a decryption or XML parse failure is caught just below and
                        // fails this channel.
                        AdditionalInfoXML = Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators.Helper.Decrypt(AdditionalInfoXML);
                        UserPersonalisationDOM.LoadXml(AdditionalInfoXML);
                        if (null != UserPersonalisationDOM.SelectSingleNode("AdditionalInfo"))
                        {
                            AdditionalInfoNode = UserPersonalisationDOM.SelectSingleNode("AdditionalInfo");
                            //screen from dashboards filter request, remove FromScreen from the XML Node
                            if (null != AdditionalInfoNode.SelectSingleNode("FromScreen") &&
                                !string.IsNullOrEmpty(AdditionalInfoNode.SelectSingleNode("FromScreen").InnerText))
                            {
                                FromScreen = AdditionalInfoNode.SelectSingleNode("FromScreen").InnerText;
                                // FromScreen only tells which screen sent the request, so it is
                                // taken out of the node before the node is used for the content
                                // cache key and handed to the renderer.
                                AdditionalInfoNode.RemoveChild(AdditionalInfoNode.SelectSingleNode("FromScreen"));
                                //If childnodes are there, dont set as null
                                if (!AdditionalInfoNode.HasChildNodes)
                                {
                                    // When FromScreen was the only child, both values are cleared
                                    // so the request counts as having no AdditionalInfo. That lets
                                    // the Calendar and SP_ExecutiveDashboard branch below build
                                    // the node from the user's saved personalisation instead.
                                    // Example:
                                    // <AdditionalInfo><FromScreen>MyDashboard</FromScreen></AdditionalInfo>
                                    // ends here with both null and FromScreen set to MyDashboard.
                                    AdditionalInfoNode = null;
                                    AdditionalInfoXML = null;
                                }
                            }
                        }
                    }
                    catch (Exception excep)
                    {
                        //if exception occured for any channel, the whole dashboard will fail
                        ErrorMessage = PrepareError(TD, excep, null, "Invoke");
                        // ErrorMessage is set before returning so the finally block still writes
                        // ErrorXML and the failure HTML.
                        return;
                    }
                }
                //Get the channel content from midtier only the channel is published
                //if not then send the unchained data
                TD.Cachemanger.GetChannelUniqueID(DashboardID, PageID, ChannelID, ref TD.InputData.Standardparameters, out UniqueID);
                // Naming the pool thread after the channel makes it identifiable in traces;
                // a thread's Name can be set only once, so a reused pool thread keeps its first name.
                if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = UniqueID;

                // Returns a non-empty string on failure. On success ChannelDetails carries the
                // CHANNEL* fields read below, and ChannelDefNode holds the channel definition
                // whose CONFIGURATION/PERSONALIZATION node affects caching.
                ErrorMessage = TD.Cachemanger.GetUserChannelDetailsbyID(DashboardID, PageID, ChannelID, out ChannelDetails, out ChannelDefNode,
                    ref TD.InputData.Standardparameters);

                if (!String.IsNullOrEmpty(ErrorMessage))
                {
                    ErrorMessage = PrepareError(TD, null, ErrorMessage, "Invoke");
                    return;
                }

                // If any CHANNEL* node read in this block is absent, SelectSingleNode returns null
                // and InnerText throws a NullReferenceException, which the outer catch reports.
                if (null != ChannelDetails)
                {
                    ChannelName = ChannelDetails.SelectSingleNode("CHANNELNAME").InnerText;
                    ChannelType = ChannelDetails.SelectSingleNode("CHANNELCHANNELTYPE").InnerText;

                    UserChannelPersonalisation = ChannelDetails.SelectSingleNode("PERSONALIZATION");

                    //check wether teh channel publication is status
                    if (!ChannelDetails.SelectSingleNode("CHANNELSTATUS").InnerText.Equals("Publish"))
                    {
                        // Only the exact status "Publish" proceeds. ChannelContents is added
                        // before the error check, so even when building the placeholder fails, the
                        // finally block finds the key present and does not replace it with the
                        // failure HTML.
                        TD.OutputData.Add("ChannelName", ChannelName);
                        ErrorMessage = PrepareChannelNotPublishedHTML(ref ChannelHTML, TD);
                        TD.OutputData.Add("ChannelContents", ChannelHTML);
                        if (ErrorMessage != null)
                        {
                            ErrorMessage = PrepareError(TD, null, ErrorMessage, "Invoke");
                            return;
                        }
                        else
                        {
                            return;
                        }
                    }

                    //check weather the channel data is cached
                    if (ChannelDetails.SelectSingleNode("CHANNELDOCACHING").InnerText.Equals("Yes"))
                    {
                        // Caching is enabled only for the exact value "Yes", and it is still
                        // subject to the personalisation checks and to the renderer's own
                        // DoChannelContentCaching below.
                        CanCache = true;
                        //get the content expiration interval
                        ErrorMessage = PrepareExpriationInterval(ChannelDetails.SelectSingleNode("CHANNELCACHEEXPIRATIONINTERVAL").InnerText,
                                                        out TS, TD);

                        if (ErrorMessage != null)
                        {
                            ErrorMessage = PrepareError(TD, null, ErrorMessage, "Invoke");
                            return;
                        }
                    }

                    //This will get the Additional info for CALENDER and SP Executive Dashboards.
                    if (ChannelType.Equals("Calendar") || ChannelType.Equals("SP_ExecutiveDashboard"))
                    {
                        // This personalisation XML is read from the cache manager after
                        // GetUserChannelDetailsbyID. It is used only when the request brought no
                        // AdditionalInfo of its own.
                        ChannelUserPersonalisationXML = TD.Cachemanger.ChannelUserPersonalizationXML;
                        if (String.IsNullOrEmpty(AdditionalInfoXML) && AdditionalInfoNode == null && !String.IsNullOrEmpty(ChannelUserPersonalisationXML))
                        {
                            UserPersonalisationDOM = new XmlDocument();
                            UserPersonalisationDOM.LoadXml(ChannelUserPersonalisationXML);
                            // Only this AdditionalInfoRendition element of the saved
                            // personalisation is used; if it is absent, AdditionalInfoNode stays
                            // null.
                            AdditionalInfoRenditionNode = UserPersonalisationDOM.SelectSingleNode("OBJECTPERSONALIZATION/OBJPERSONALIZATIONDETAILS/CONFIGURATION/DisplayLayout/AddtionalInfo/AdditionalInfoRendition");
                            if (null != AdditionalInfoRenditionNode)
                            {
                                // The new element is not attached to the document; it only carries
                                // a copy of the rendition's children for the cache key and the
                                // renderer.
                                AdditionalInfoNode = UserPersonalisationDOM.CreateElement("AddtionalInfo");
                                string Rendition = null;
                                if (AdditionalInfoRenditionNode.SelectSingleNode("Rendition") != null &&
                                    !string.IsNullOrEmpty(AdditionalInfoRenditionNode.SelectSingleNode("Rendition").InnerText))
                                {
                                    Rendition = AdditionalInfoRenditionNode.SelectSingleNode("Rendition").InnerText;
                                }
                                //requests from my calendars or my dashboard always get the complete rendition
                                if (!string.IsNullOrEmpty(FromScreen))
                                {
                                    // Example: FromScreen "MyCalendars" with a saved Rendition of
                                    // "OnlyContents" is rewritten to "Complete". The comparisons
                                    // are case-insensitive through ToUpper, and any other screen
                                    // keeps the saved rendition.
                                    if (FromScreen.ToUpper() == "MYCALENDARS" || FromScreen.ToUpper() == "MYDASHBOARD")
                                    {
                                        if (!string.IsNullOrEmpty(Rendition) && Rendition.ToUpper() == "ONLYCONTENTS")
                                        {
                                            AdditionalInfoRenditionNode.SelectSingleNode("Rendition").InnerText = "Complete";
                                        }
                                    }
                                }
                                // The copy is taken after the Rendition rewrite, so the change
                                // reaches AdditionalInfoNode; the rewrite lives only in this
                                // freshly loaded document.
                                AdditionalInfoNode.InnerXml = AdditionalInfoRenditionNode.InnerXml;
                            }
                        }
                    }

                    // AdditionalInfoNode is an input to the content key, next to the dashboard,
                    // page and channel IDs and the standard parameters.
                    TD.Cachemanger.GetChannelContentUniqueID(DashboardID, PageID, ChannelID, ref TD.InputData.Standardparameters, AdditionalInfoNode, out ContentUniqueID);
                    // The output parameters are cached next to the content under a derived key;
                    // for a content key K the second entry is K_OutputParams.
                    OutputParamUniqueID = ContentUniqueID + "_OutputParams";

                    //if the content is cached either invalidate it or return it; a personalised
                    //channel is never cached, so it is not served from the shared cache either
                    if (CanCache && ChannelDefNode.SelectSingleNode("CONFIGURATION/PERSONALIZATION") == null && UserChannelPersonalisation == null)
                    {
                        // An explicit regenerate clears both cache entries and then falls through
                        // to rendering, which stores fresh copies when caching applies.
                        if (DoExplicitGenerate)
                        {
                            // Either invalidation failing stops the channel with an error before
                            // anything is rendered.
                            ErrorMessage = TD.Cachemanger.InvalidateChannelContent(ContentUniqueID, ref TD.InputData.Standardparameters);
                            if (ErrorMessage != null)
                            {
                                ErrorMessage = PrepareError(TD, null, ErrorMessage, "Invoke");
                                return;
                            }
                            ErrorMessage = TD.Cachemanger.InvalidateChannelContent(OutputParamUniqueID, ref TD.InputData.Standardparameters);
                            if (ErrorMessage != null)
                            {
                                ErrorMessage = PrepareError(TD, null, ErrorMessage, "Invoke");
                                return;
                            }
                        }
                        else
                        {
                            // A null ChannelHTML with no error means a cache miss, and the code
                            // goes on to render the channel.
                            ErrorMessage = TD.Cachemanger.GetChannelContents(ContentUniqueID, out ChannelHTML, ref TD.InputData.Standardparameters);
                            if (ErrorMessage != null)
                            {
                                ErrorMessage = PrepareError(TD, null, ErrorMessage, "Invoke");
                                return;
                            }
                            // A hit returns straight away with the cached content, adding the
                            // cached output parameters only when that entry exists; the renderer
                            // is never created on this path.
                            if (ChannelHTML != null)
                            {
                                TD.OutputData.Add("ChannelName", ChannelName);
                                TD.OutputData.Add("ChannelContents", ChannelHTML);
                                ErrorMessage = TD.Cachemanger.GetChannelContents(OutputParamUniqueID, out ChannelOutputParamsHTML, ref TD.InputData.Standardparameters);
                                if (ChannelOutputParamsHTML != null)
                                {
                                    TD.OutputData.Add("ChannelOutputParams", ChannelOutputParamsHTML);
                                }
                                return;
                            }
                        }
                    }

                    //check whether the channel is removalble or peroslaizable
                    if (ChannelDetails.SelectSingleNode("CHANNELISREMOVABLE").InnerText.Equals("Yes"))
                    {
                        IsRemovable = true;
                    }
                    if (ChannelDetails.SelectSingleNode("CHANNELCANPERSONALIZE").InnerText.Equals("Yes"))
                    {
                        CanPersonalise = true;
                    }

                    //GENERIC PERSONALISATION FATURE 
                    if (ChannelDefNode.SelectSingleNode("CONFIGURATION/PERSONALIZATION") != null || UserChannelPersonalisation != null)
                    {
                        // A channel counts as personalised when its definition has
                        // CONFIGURATION/PERSONALIZATION or the user's details carry
                        // PERSONALIZATION; such a channel is neither read from nor written to the
                        // cache.
                        PersonalisedChannel = true;
                    }

                    //create the channel base and call the run metnod 
                    DBChannel = (ChannelBase)DashboardAssembly.CreateChannelInstance(ChannelType.ToUpper());
                    // The renderer comes from DashboardAssembly.CreateChannelInstance with the
                    // upper-cased channel type, which falls back to the DEFAULT entry for types
                    // without their own configuration. All the values the renderer needs are set
                    // on it before Run.
                    DBChannel.DashboardID = DashboardID;
                    DBChannel.PageID = PageID;
                    DBChannel.ChannelID = ChannelID;
                    DBChannel.ChannelName = ChannelName;
                    DBChannel.ChannelDisplayState = ChannelDetails.SelectSingleNode("CHANNELDISPLAYSTATE").InnerText;
                    DBChannel.UniqueID = UniqueID;
                    DBChannel.ChannelDefinitionNode = ChannelDefNode;
                    DBChannel.ChannelType = ChannelType;
                    DBChannel.ChannelIsRemovable = IsRemovable;
                    DBChannel.ChannelCanPersonalize = CanPersonalise;
                    DBChannel.UserPersonalizationNode = UserChannelPersonalisation;
                    DBChannel.AdditionalInfoNode = AdditionalInfoNode;
                    DBChannel.DoExplicitGenerate = DoExplicitGenerate;

                    // Caching needs all three conditions: the channel setting, no personalisation,
                    // and the renderer's own DoChannelContentCaching value, which a configured
                    // Fields entry can set. When caching is on, the renderer also gets the expiry
                    // TS; otherwise the flag is forced off so the store step below is skipped.
                    if (CanCache && !PersonalisedChannel && DBChannel.DoChannelContentCaching)
                    {
                        DBChannel.ExpriationInterval = TS;
                        DBChannel.DoChannelContentCaching = true;
                    }
                    else
                    {
                        DBChannel.DoChannelContentCaching = false;
                    }

                    //added for SP_ExecutiveDashboard channel
                    if (ChannelType.Equals("Calendar") || ChannelType.Equals("SP_ExecutiveDashboard"))
                    {
                        if (!String.IsNullOrEmpty(ChannelUserPersonalisationXML))
                        {
                            DBChannel.ChannelUserPersonalizationXML = ChannelUserPersonalisationXML;
                        }
                    }

                    // The renderer receives its own ChannelContextData built from this request's
                    // standard parameters and cache manager. After Run, its HTML, output
                    // parameters, files and ErrorXML are read back from the renderer and its
                    // context.
                    Param = new InputParameters(10, ref TD.InputData.Standardparameters);
                    DBChannelContext = new ChannelContextData(Param, 10, ref TD.Cachemanger);
                    DBChannel.Run(DBChannelContext);
                    ChannelHTML = DBChannel.ChannelHTML;

                    // OutputData is cast to a Dictionary to test for the ChannelFiles key; when
                    // the key is present, the renderer's files are forwarded unchanged to this
                    // generator's output.
                    if (((System.Collections.Generic.Dictionary<System.String, System.Object>)(DBChannelContext.OutputData)).ContainsKey("ChannelFiles"))
                    {
                        TD.OutputData.Add("ChannelFiles", ((System.Collections.Generic.Dictionary<System.String, System.Object>)(DBChannelContext.OutputData))["ChannelFiles"]);
                    }
                    // Output parameters are forwarded only when the renderer produced some text;
                    // an empty builder leaves ChannelOutputParamsHTML null, so nothing is cached
                    // for them either.
                    if (DBChannel.ChannelOutputParams.Length > 0)
                    {
                        ChannelOutputParamsHTML = DBChannel.ChannelOutputParams;
                        TD.OutputData.Add("ChannelOutputParams", ChannelOutputParamsHTML);
                    }
                    // Content with a renderer error is never cached, so a failed rendering is not
                    // served to later requests.
                    if (DBChannel.ErrorXML == null)
                    {
                        //cache the data only when caching was enabled for the channel above
                        if (DBChannel.DoChannelContentCaching)
                        {
                            //set the channel in cache
                            TD.Cachemanger.SetChannelContents(ContentUniqueID, ref ChannelHTML, TS, "<CID>" + ChannelID + "</CID>", ref TD.InputData.Standardparameters);
                            // Both entries get the same lifetime TS and the same tag built from
                            // the channel ID, for example <CID>42</CID> for channel 42.
                            if (ChannelOutputParamsHTML != null)
                            {
                                TD.Cachemanger.SetChannelContents(OutputParamUniqueID, ref ChannelOutputParamsHTML, TS, "<CID>" + ChannelID + "</CID>", ref TD.InputData.Standardparameters);
                            }
                        }
                    }
                }
                else
                {
                    // An unknown channel (or one the user may not read) fails like the others:
                    // ErrorXML is set and ChannelContents gets the configured failure HTML.
                    ErrorMessage = PrepareError(TD, new Exception("Channel Information returned is null"), null, "Invoke");
                    return;
                }
                // Reached only after rendering. These adds happen even when the renderer set
                // ErrorXML, so its HTML is still returned alongside the error XML.
                TD.OutputData.Add("ChannelName", ChannelName);
                TD.OutputData.Add("ChannelContents", ChannelHTML);
            }
            catch (Exception Excep)
            {
                // Any unexpected exception, such as a missing XML node or input key, is reported
                // here, and the finally block then writes the error XML.
                ErrorMessage = PrepareError(TD, Excep, null, "Invoke");
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns; with no error and no renderer
                // ErrorXML it leaves OutputData untouched.
                if ((DBChannel != null && DBChannel.ErrorXML != null) || ErrorMessage != null)
                {
                    // Example: ErrorMessage E and renderer error X give
                    // <CHANNELGENERATOR>E<CHANNELTYPEGENERATOR>X</CHANNELTYPEGENERATOR></CHANNELGENERATOR>;
                    // either part is left out when it is null.
                    AllErrorString = new StringBuilder(512);
                    AllErrorString.Append("<CHANNELGENERATOR>");
                    if (ErrorMessage != null)
                    {
                        AllErrorString.Append(ErrorMessage);
                    }
                    if (DBChannel != null && DBChannel.ErrorXML != null)
                    {
                        AllErrorString.Append(@"<CHANNELTYPEGENERATOR>" + DBChannel.ErrorXML + @"</CHANNELTYPEGENERATOR>");
                    }
                    AllErrorString.Append("</CHANNELGENERATOR>");

                    // Failure HTML is added only when no content was added earlier, so a
                    // placeholder or rendered HTML already present is kept.
                    if (!TD.OutputData.ContainsKey("ChannelContents"))
                    {
                        TD.OutputData.Add("ChannelContents", new StringBuilder(ErrorMessageHTML));
                    }
                    // Callers learn of the failure through this ErrorXML string, since Invoke
                    // itself returns nothing and does not rethrow.
                    TD.OutputData.ErrorXML = AllErrorString.ToString();
                }
            }
        }
        /// <summary>
        /// resolves the exipration time interval by returning the timespan object
        /// returns 365 days in case the time interval is not recognised
        /// </summary>
        /// <param name="TimeInterval">the configured time interval of the channel</param>
        /// <returns></returns>
        private string PrepareExpriationInterval(string TimeInterval, out TimeSpan ExpriationInterval, GeneratorThreadContextData MyThreadContextData)
        {
            // Returns null on the normal path. The out value starts at 365 days, so an empty or
            // unrecognised label such as "2 Hours" keeps the one-year lifetime.
            string ErrorMessage = null;
            ExpriationInterval = new TimeSpan(365, 0, 0, 0, 0);
            try
            {
                // Labels must match exactly, including case and spacing. Example: "6 Hours" gives
                // 06:00:00, and "1 Month" is taken as 30 days.
                switch (TimeInterval)
                {
                    case "5 Minutes":
                        ExpriationInterval = new TimeSpan(0, 0, 5, 0);
                        break;
                    case "15 Minutes":
                        ExpriationInterval = new TimeSpan(0, 0, 15, 0);
                        break;
                    case "30 Minutes":
                        ExpriationInterval = new TimeSpan(0, 0, 30, 0);
                        break;
                    case "1 Hour":
                        ExpriationInterval = new TimeSpan(0, 1, 0, 0);
                        break;
                    case "6 Hours":
                        ExpriationInterval = new TimeSpan(0, 6, 0, 0);
                        break;
                    case "12 Hours":
                        ExpriationInterval = new TimeSpan(0, 12, 0, 0);
                        break;
                    case "1 Day":
                        ExpriationInterval = new TimeSpan(1, 0, 0, 0);
                        break;
                    case "1 Month":
                        ExpriationInterval = new TimeSpan(30, 0, 0, 0);
                        break;
                }
            }
            catch (Exception Excep)
            {
                return PrepareError(MyThreadContextData, Excep, null, "PrepareExpriationInterval");
            }

            return ErrorMessage;
        }

        //returns the Channen not published html code
        private string PrepareChannelNotPublishedHTML(ref StringBuilder ChannelHTML, GeneratorThreadContextData MyThreadContextData)
        {
            string ErrorMessage = null;
            try
            {
                // The new builder replaces whatever ChannelHTML referred to, and the caller adds
                // it to ChannelContents.
                ChannelHTML = new StringBuilder(512);
                ChannelHTML.Append("<table>");
                ChannelHTML.Append("<tr>");
                ChannelHTML.Append(@"<td class=""ChannelSectionHeader"" style=""width: 100%; height:100%"">");
                // The displayed text is looked up in the ALResource resources for the request's
                // tenant and language, using the key held in the Channelnotpublish app setting.
                string chnlnotpublish = System.Configuration.ConfigurationManager.AppSettings["Channelnotpublish"];
                ChannelHTML.Append(Localization.GetStringByPath("ALResource", MyThreadContextData.InputData.Standardparameters.TenantName,
                                                                MyThreadContextData.InputData.Standardparameters.Language, chnlnotpublish));
                ChannelHTML.Append("</td>");
                ChannelHTML.Append("</tr>");
                ChannelHTML.Append("</table>");
            }
            catch (Exception Excep)
            {
                return PrepareError(MyThreadContextData, Excep, null, "PrepareChannelNotPublishedHTML");
            }
            return ErrorMessage;
        }

        /// <summary>
        /// Builds the error XML returned to Invoke, which keeps it in ErrorMessage for the finally
        /// block. An exception is first turned into exception XML and logged for the tenant. Each
        /// call then records DASHBOARDGENERATOR_CHANNELGENERATOR_FAILED with this class name, the
        /// calling function, and the exception or given error XML, and traces the result.
        /// </summary>
        private string PrepareError(GeneratorThreadContextData MyThreadContextData, Exception ExcepObj, string ErrorXml, string FunctionName)
        {
            string ErrorMessage = null;

            ALEngineError Err = new ALEngineError();
            if (ExcepObj != null)
            {
                ErrorMessage = ALEngineError.PrepareExceptionXML(ExcepObj);
                ExceptionTracing.LogError(MyThreadContextData.InputData.Standardparameters.TenantName, ErrorMessage);
            }
            Err.AppendError("DASHBOARDGENERATOR_CHANNELGENERATOR_FAILED", GetType().ToString(), FunctionName, ExcepObj, ErrorXml);
            // The exception XML built above is only logged; the value returned is the error
            // collection XML.
            ErrorMessage = Err.ErrorCollectionXML;
            ExceptionTracing.TraceLog(ErrorMessage, FunctionName, MyThreadContextData.InputData.Standardparameters.TenantName, DateTime.Now);
            return ErrorMessage;

        }

    }
}
