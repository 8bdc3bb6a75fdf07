/*
 * Wraps the route operations of the ALUtilityWS web service for one user session. The constructor
 * turns the session values into a service header and attaches it to a single Utility proxy that
 * every method reuses. Each public method looks up the service URL again, points the proxy at it,
 * forwards its XML or ID, and hands back the service's returned string unchanged. When no URL is
 * found it returns a fixed message instead of calling the service. Exceptions from the lookup or
 * the call propagate to the caller.
 */
using SandBox;
using System;

#region Webservice Namespaces
using Welbeza.WebServices.ALUtilityWS;
#endregion

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public class MyRouteFacade:BaseFacade
    {
        #region Declaration Section

        private ALServiceHeader RequestHeader;
        private Utility UtilObj;
        #endregion

        #region Public Constructor
        private string WebServiceUrl = "";
        /// <summary>
        /// SessionID and UserID go through Convert.ToUInt64, so a non-numeric or negative value
        /// throws FormatException or OverflowException here and no instance is created; a null
        /// string converts to 0.
        /// </summary>
        public MyRouteFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage):base(SessionID,  UserID,  TenantName,  CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            UtilObj = new Utility();

            // The header is attached once here, so every later call on this instance carries the
            // same session, user, tenant and language.
            UtilObj.ALServiceHeaderValue = RequestHeader;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// InputXML is passed by reference so the service can replace it, and the caller sees
        /// whatever text the service wrote back. The missing-URL message is returned as plain text
        /// through the same string result as the service's own return value.
        /// </summary>
        public string CreateRoute(ref string InputXML)
        {
            string Error = null;
            try
            {
                // The URL is fetched on every call rather than in the constructor, so the field
                // and the proxy's Url always hold the value from the latest call.
                WebServiceUrl = GetWebServiceURL("ALUtilityWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    UtilObj.Url = WebServiceUrl;
                    Error = UtilObj.CreateRoute(ref InputXML);

                }
                else
                {
                    return "Search Webservice not found";
                }

                return Error;
            }
            catch (Exception exc)
            {
                throw exc;
            }
           
        }

        public string GetAllRoutes(string InputXML, out string RouteCollectionXML)
        {
            string Error = null;
            try
            {
                // The out parameter is cleared first so that it is assigned before the early
                // return for a missing URL.
                RouteCollectionXML = null;


                WebServiceUrl = GetWebServiceURL("ALUtilityWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    UtilObj.Url = WebServiceUrl;
                    // The service fills the result through its ref parameter, which is the
                    // caller's out variable.
                    Error = UtilObj.GetAllRoutes(InputXML, ref RouteCollectionXML);

                }
                else
                {
                    return "Search Webservice not found";
                }

                return Error;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public string GetRoute(string InputXML, out string RouteCollectionXML)
        {
            string Error = null;
            try
            {
                RouteCollectionXML = null;


                WebServiceUrl = GetWebServiceURL("ALUtilityWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    UtilObj.Url = WebServiceUrl;
                    Error = UtilObj.GetRoute(InputXML, ref RouteCollectionXML);

                }
                else
                {
                    return "Search Webservice not found";
                }

                return Error;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public string DeleteRoute(string RouteID)
        {
            string Error = null;
            try
            {


                WebServiceUrl = GetWebServiceURL("ALUtilityWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    UtilObj.Url = WebServiceUrl;
                    Error = UtilObj.DeleteRoute(RouteID);

                }
                else
                {
                    return "Search Webservice not found";
                }

                return Error;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public string UpdateRoute(ref string InputXML)
        {
            string Error = null;
            try
            {


                WebServiceUrl = GetWebServiceURL("ALUtilityWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    UtilObj.Url = WebServiceUrl;
                    Error = UtilObj.UpdateRoute(ref InputXML);

                }
                else
                {
                    return "Search Webservice not found";
                }

                return Error;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion




    }


}
