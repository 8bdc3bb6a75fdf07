/*
 * Builds an XML fragment describing each activity in a task definition that embeds a sub-process:
 * the performers, hours, durations, contributors and resource requests chosen for its existing
 * activities, plus the route or discussion tasks added under it with their transitions. The single
 * method reads three XPath documents. The task definition supplies the sub-processes with their
 * activities and transitions, the grid state document supplies column values per row keyed by
 * activity id, and the grid data document lists the tasks added under each sub-process activity.
 * Posted form fields supply chosen contributors and checkbox states. The optional dictionary maps
 * template activity ids to comma-separated candidate ids, and the first candidate is consumed on
 * each use. Each sub-process is assembled in its own activity and transition builders, which are
 * merged into the result only when activity XML was produced.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Text;
using System.Security;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;
using System.Collections.Generic;
using Welbeza.Solutions.Facade.NotificationFacade;
using FluorineFx;
using System.Web;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    #region Class MktgWorkBenchFacadeClass
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
         #region Method GetRolesXMLForCreateDeliverable
        /// <summary>
        /// Returns a fragment rooted at WORKFLOWPROCESS/PROCESS_ACTIVITY, or an empty string when
        /// xpDocTaskDef has no top-level activity carrying a SUBFLOWINFORMATION/WORKFLOWPROCESS.
        /// ht_ActList may be null. When it is given, its entries are rewritten as candidate ids are
        /// consumed, so the caller sees the shortened lists afterwards and a second call continues
        /// where this one stopped.
        /// </summary>
        public string GetRolesXMLForCreateDeliverable(XPathDocument xpDocTaskDef, XPathDocument xpDoc_GridDataXml, XPathDocument xpDoc_GridStateXml, HttpRequest HttpReqObj, string PageClientID, Dictionary<string, string> ht_ActList)
        {

            // sbProcessXML collects the whole result. sbActsXML and sbTransitionXML are recreated
            // for every sub-process and copied into sbProcessXML when that sub-process is
            // finished.
            StringBuilder sbProcessXML = default(StringBuilder);
            StringBuilder sbActsXML = default(StringBuilder);
            StringBuilder sbTransitionXML = default(StringBuilder);

            XPathNavigator xpNavProcess = default(XPathNavigator);
            XPathNavigator xpNavSubProc = default(XPathNavigator);
            XPathNavigator xpNavActPerfType = default(XPathNavigator);
            XPathNavigator xpNavGridActState = default(XPathNavigator);
            XPathNavigator xpNavGridActState_Row = default(XPathNavigator);
            XPathNavigator xpNavGridActState_Node = default(XPathNavigator);
            XPathNavigator xpNavGridData = default(XPathNavigator);
            XPathNavigator xpNavGridData_Row = default(XPathNavigator);
            XPathNavigator xpNavStartAct = default(XPathNavigator);
            XPathNavigator xpNavEndAct = default(XPathNavigator);
            XPathNodeIterator xpNodeIter_SubProc = default(XPathNodeIterator);
            XPathNodeIterator xpNodeIter_ActPerfType = default(XPathNodeIterator);
            XPathNodeIterator xpNodeIter_GridActState_Row = default(XPathNodeIterator);
            XPathNodeIterator xpNodeIter_GridData_Row = default(XPathNodeIterator);
            string strProcessActId = null;
            string strSubProcId = null;
            string strPackageRefId = null;
            string strPerfId = null;
            string strPerfType = null;
            string strUserGrpCntry = null;
            string strUserGrpState = null;
            string strUserGrpGroupId = null;
            string strGroupPerfId = null;
            string strResCatPerfId = null;
            string strSelOptID = null;
            string strSelGrpId = null;
            string strActId = null;
            string strTitle = null;
            string strDuration = null;
            string strHours = null;
            string strPerfHours = null;
            string strResponseBreadcrumbs = null;
            string strInstructions = null;
            string strComments = null;
            string strResReqComments = null;
            string strActPerfId = null;
            string strStartActivityID = null;
            string strEndActivityID = null;
            // Comma-terminated list of added task ids that will be chained one after another when
            // the route method is sequential. It is cleared at the start of every sub-process.
            string strTransitionActivitiesSequential = string.Empty;
            string strTransition = null;
            string strAppType = null;
            // These hold the pieces of the PERFORMERTYPE column value, split first on $DDTREE$ and
            // then on $AL$, and of the posted contributor selection split on $ALGRP$.
            string[] arrPartialSplitter_One = null;
            string[] arrPartialSplitter_Two = null;
            string[] arrPartialSplitter_Three = null;
            // SetActPerfType is set only when a resource category was chosen for the current
            // activity, and decides whether an ACTIVITY_RESOURCEREQUEST block follows its
            // performer types. IsPerformerTyp turns true once any added task of a sub-process has
            // a non-empty performer type, and then triggers the closing end-activity entry.
            bool SetActPerfType = false;
            bool IsPerformerTyp = false;            
            long strminutes;
            ulong lngActPerfTypeId = 0;
            // lngLastPerfActTypId keeps the PERFORMERTYPEID written for the selected resource
            // category, so the resource request emitted after the performer loop can refer back to
            // that performer type.
            ulong lngLastPerfActTypId = 0;
            ulong lngActInfoID = 0;
            PMFacadeClass objPMFacade = null;
            // Sequence number given to the next added task. It is recomputed for every sub-process
            // and advanced after each added task is written.
            int intInc = 0;
            Localization objLocalization = null;
            // Keeps the template activity id from the task definition while strActId may be
            // replaced by a candidate id taken from ht_ActList.
            string strTempActId = null;
            

            sbProcessXML = new StringBuilder(100);
            // PMFacadeClass converts day counts to minutes and Localization turns displayed
            // numbers into the standard number format. Both are created once and reused for every
            // row.
            objPMFacade = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            objLocalization = new Localization(TenantName);


            // One navigator per input document: the task definition, the grid state rows, and the
            // grid data tree of added tasks.
            xpNavProcess = xpDocTaskDef.CreateNavigator();
            xpNavGridActState = xpDoc_GridStateXml.CreateNavigator();
            xpNavGridData = xpDoc_GridDataXml.CreateNavigator();

            //get the list of subprocess
            xpNodeIter_SubProc = xpNavProcess.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/WORKFLOWPROCESS]");
            // When no activity embeds a sub-process, nothing at all is appended, not even the root
            // wrapper, so the method returns an empty string.
            if (xpNodeIter_SubProc.Count > 0)
            {
                // The root wrapper is opened once here and closed after the last sub-process. It
                // is emitted even if no sub-process contributes an ACTIVITY.
                sbProcessXML.Append(@"<WORKFLOWPROCESS>
                                                    <PROCESS_ACTIVITY TYPE='RELATION'>");

                while (xpNodeIter_SubProc.MoveNext())
                {
                    // The sequential queue belongs to one sub-process only, so it is emptied
                    // before each one is processed.
                    strTransitionActivitiesSequential = string.Empty;
                    //get ProcessId

                    strProcessActId = xpNodeIter_SubProc.Current.SelectSingleNode("ACTIVITYID").Value;
                    // ACTIVITYID, WORKFLOWPROCESSID and PACKAGEREFID must exist, because .Value is
                    // read directly on the selected node and a missing node would raise a
                    // NullReferenceException.
                    xpNavSubProc = xpNodeIter_SubProc.Current.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/WORKFLOWPROCESS");
                    strSubProcId = xpNavSubProc.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    strPackageRefId = xpNodeIter_SubProc.Current.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PACKAGEREFID").Value;
                    // The start and end activities are recognised by the exact text 'True' in
                    // STARTACTIVITY and ENDACTIVITY. Either may be null if no activity is marked.
                    xpNavStartAct = xpNavSubProc.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='True']");
                    xpNavEndAct = xpNavSubProc.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']");

                    // The process type returned here selects the routing handling below, the
                    // default task titles and the transition pattern for added tasks.
                    strAppType = getProcessType(xpNavSubProc);

                    // Only ROUTE and MULTI-FILEROUTE processes ask GetRouteMethod for their
                    // routing mode, passing the start activity id, so a start activity must exist
                    // for them. Every other type, discussions included, is treated as
                    // SIMULTANEOUS.
                    if (strAppType.ToUpper() == "ROUTE" || strAppType.ToUpper() == "MULTI-FILEROUTE")
                        strTransition = GetRouteMethod(xpNavSubProc, xpNavStartAct.SelectSingleNode("ACTIVITYID").Value);
                    else
                        strTransition = "SIMULTANEOUS";

                    // Two is added to the count of activities that are neither start nor end. With
                    // three such activities intInc becomes 5, so added tasks take 5, 6 and so on,
                    // and the end activity entry written later takes the number after the last
                    // task.
                    intInc = xpNavSubProc.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='False' and ENDACTIVITY='False']").Count;
                    intInc = intInc + 2;
                    
                    // Existing activities of the sub-process that have at least one PERFORMER are
                    // revisited to record what was chosen for them in the grid. Their XML goes
                    // into a fresh sbActsXML.
                    xpNodeIter_ActPerfType = xpNavSubProc.Select("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMER/PERFORMER]");
                    sbActsXML = new StringBuilder(100);
                    //get activity perf types
                    if (xpNodeIter_ActPerfType.Count > 0)
                    {
                        while (xpNodeIter_ActPerfType.MoveNext())
                        {

                            xpNavActPerfType = xpNodeIter_ActPerfType.Current;

                            // Every per-activity value is cleared, so a value parsed for the
                            // previous activity cannot leak into this activity's XML.
                            strGroupPerfId = string.Empty;
                            strSelGrpId = string.Empty;
                            strSelOptID = string.Empty;
                            strUserGrpGroupId = string.Empty;
                            strResCatPerfId = string.Empty;
                            strUserGrpState = string.Empty;
                            strInstructions = string.Empty;
                            strDuration = string.Empty;
                            strHours = string.Empty;
                            strComments = string.Empty;
                            strResReqComments = string.Empty;
                            lngLastPerfActTypId = 0;
                           
                            strActId = xpNavActPerfType.SelectSingleNode("ACTIVITYID").Value;

                            // The template id is saved before any substitution, because the
                            // ACTIVITY element is keyed by it while grid lookups use the possibly
                            // substituted strActId.
                            strTempActId = strActId;

                            //get the List of Candidates ID
                            if (ht_ActList != null)
                            {
                                
                                // TryGetValue leaves ActIDsList null when the template id has no
                                // entry, and the empty check then keeps the template id.
                                string ActIDsList = null;
                                ht_ActList.TryGetValue(strActId, out ActIDsList);
                                
                                if (!string.IsNullOrEmpty(ActIDsList))
                                {
                                    // If the entry is "12,34,56", strActId becomes 12 and "34,56"
                                    // is stored back, so the next activity with the same template
                                    // id gets 34. A single id without a comma is used as is and
                                    // left in the dictionary, so it is reused every time.
                                    if (ActIDsList.Contains(","))
                                    {
                                        string[] ActIDsArray = ActIDsList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                        strActId = ActIDsArray[0];
                                        // The first occurrence of the chosen id is cut out, and
                                        // the comma left in front is dropped by the StartsWith
                                        // check.
                                        ActIDsList = ActIDsList.Remove(ActIDsList.IndexOf(ActIDsArray[0]), ActIDsArray[0].Length);
                                        if (ActIDsList.StartsWith(","))
                                            ActIDsList = ActIDsList.Substring(1);
                                        
                                        // Remove followed by Add stores the shortened list under
                                        // the same key. Add alone would throw, because the key is
                                        // already present.
                                        ht_ActList.Remove(strTempActId);
                                        ht_ActList.Add(strTempActId, ActIDsList);
                                    }
                                    else
                                        strActId = ActIDsList;
                                }
                            }
                           
                            // The grid state row is looked up by the id without quotes, so the
                            // XPath compares @Id as a number. An activity without a row produces
                            // no XML here.
                            xpNavGridActState_Row = xpNavGridActState.SelectSingleNode("ROWCOLLECTION/ROW[@Id=" + strActId + "]");
                            //get values from row
                            if (xpNavGridActState_Row != null)
                            {
                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='PERFORMERTYPE']");
                                if (xpNavGridActState_Node != null)
                                {
                                    // As a traced case, "x$DDTREE$GROUP$AL$g1$AL$y$AL$p7" splits
                                    // into the kind GROUP, the selected id g1 and the performer id
                                    // p7. Without $DDTREE$, the second part is empty, the kind
                                    // becomes empty and neither case below applies.
                                    strPerfType = xpNavGridActState_Node.GetAttribute("Value", "");

                                    arrPartialSplitter_One = strPerfType.Split(new string[] { "$DDTREE$" }, StringSplitOptions.None);
                                    string arrPartialSplitter_OneSplitData = arrPartialSplitter_One.Length > 1 ? arrPartialSplitter_One[1] : string.Empty;
                                    arrPartialSplitter_Two = arrPartialSplitter_OneSplitData.Split(new string[] { "$AL$" }, StringSplitOptions.None);
                                    
                                    strUserGrpCntry = arrPartialSplitter_Two[0];

                                    // The GROUP and RESOURCECAT kinds index piece 3, so their
                                    // values need at least four $AL$ pieces, or an
                                    // IndexOutOfRangeException is thrown. Any other kind leaves
                                    // both performer ids empty, and then no performer of this
                                    // activity is marked selected.
                                    switch (strUserGrpCntry.ToUpper())
                                    {
                                        case "GROUP":

                                            strGroupPerfId = arrPartialSplitter_Two[3];
                                            strSelGrpId = arrPartialSplitter_Two[1];

                                            // The posted field Value_{PageClientID}_{strActId}
                                            // carries the chosen contributor. An empty value or
                                            // "0" means none; otherwise the text before the first
                                            // $ALGRP$ becomes the contributor id.
                                            strSelOptID = HttpReqObj.Form["Value_" + PageClientID + "_" + strActId];

                                            if (!string.IsNullOrEmpty(strSelOptID) && strSelOptID != "0")
                                            {
                                                arrPartialSplitter_Three = strSelOptID.Split(new string[] { "$ALGRP$" }, StringSplitOptions.None);
                                                strUserGrpGroupId = arrPartialSplitter_Three[0];
                                            }

                                            break;
                                        case "RESOURCECAT":

                                            // For a resource category, piece 3 is the performer id
                                            // to mark, and piece 1 is the chosen category. A
                                            // non-empty category is what later triggers the
                                            // resource request.
                                            strResCatPerfId = arrPartialSplitter_Two[3];
                                            strUserGrpState = arrPartialSplitter_Two[1];

                                            break;
                                    }


                                }

                                // A missing column keeps the empty default, so each column read
                                // here is optional.
                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='INSTRUCTIONS']");
                                if (xpNavGridActState_Node != null)
                                    strInstructions = xpNavGridActState_Node.GetAttribute("Value", "");

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='DURATION']");
                                if (xpNavGridActState_Node != null)
                                {
                                    // The displayed day count is normalised by Localization and
                                    // parsed with Convert.ToInt64, which throws on text that is
                                    // not a whole number. PMFacadeClass then converts it to
                                    // minutes, and the minutes are what DURATION carries. Without
                                    // the column, DURATION stays empty.
                                    strDuration = xpNavGridActState_Node.GetAttribute("Value", "");
                                    objLocalization.ConvertDisplayNumberToStdFormat(ref strDuration);
                                    strminutes = objPMFacade.ConvertDaysToMinutes(Convert.ToInt64(strDuration));
                                    strDuration = strminutes.ToString();
                                }

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='HOURS']");
                             
                                if (xpNavGridActState_Node != null)
                                    strHours= xpNavGridActState_Node.GetAttribute("Value", "");

                                // Normalisation runs even when the HOURS column is missing, in
                                // which case strHours is still the empty string set above.
                                objLocalization.ConvertDisplayNumberToStdFormat(ref strHours);

                                strResponseBreadcrumbs = HttpReqObj.Form["chk_" + strActId];
                                // A ticked HTML checkbox without a value attribute posts "on", and
                                // an unticked one posts nothing. The chk_ field is therefore
                                // reduced to 1 or 0.
                                strResponseBreadcrumbs = strResponseBreadcrumbs == "on" ? "1" : "0";

                                // Cleared per activity, so a resource request is written only when
                                // this activity's own performer loop finds the selected category.
                                SetActPerfType = false;


                                xpNodeIter_GridActState_Row = xpNavActPerfType.Select("ACTIVITY_PERFORMER/PERFORMER");

                                // The outer selection already requires an
                                // ACTIVITY_PERFORMER/PERFORMER child, so this count is positive
                                // for every activity that reaches here.
                                if (xpNodeIter_GridActState_Row.Count > 0)
                                {
            #region "Activity Info"           
                                    // Instructions pass through
                                    // ALCommon.TrimAndReplaceSpecialChars. Hours use
                                    // SecurityElement.Escape, which replaces the five XML special
                                    // characters with entities. Duration and breadcrumb values are
                                    // inserted as produced above.
                                    sbActsXML.AppendFormat(@"<ACTIVITY ActivityDefinitionID='{0}'>
                                                                                <INSTRUCTIONS>{1}</INSTRUCTIONS>", strTempActId,Welbeza.ALCommon.TrimAndReplaceSpecialChars( strInstructions) );

                                    sbActsXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                            <ACTIVITYINFORMATION>
                                                                <DURATION>" + strDuration + @"</DURATION>
                                                                <HOURS>" + SecurityElement.Escape(strHours) + @"</HOURS>
                                                                <RESPONSEBREADCRUMBS>" + strResponseBreadcrumbs + @"</RESPONSEBREADCRUMBS>
                                                            </ACTIVITYINFORMATION>
                                                        </ACTIVITY_INFORMATION>");

            #endregion
                                    // One PERFORMERTYPE element is written for each performer
                                    // defined on the activity in the task definition, in document
                                    // order.
                                    sbActsXML.Append("<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>");
                                    while (xpNodeIter_GridActState_Row.MoveNext())
                                    {

                                        strPerfId = xpNodeIter_GridActState_Row.Current.SelectSingleNode("PERFORMERID").Value;
                                        strPerfType = xpNodeIter_GridActState_Row.Current.SelectSingleNode("PERFORMERTYPE").Value;
                                        // A performer whose id equals the performer id parsed from
                                        // the grid, for a group or a resource category, is marked
                                        // ISSELECTED 1. Its comments come from the grid's COMMENTS
                                        // column and are also kept for the resource request. Other
                                        // performers keep the COMMENTS from the task definition
                                        // and get 0.
                                        if (strPerfId == strGroupPerfId || strPerfId == strResCatPerfId)
                                        {

                                            xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='COMMENTS']");
                                            if (xpNavGridActState_Node != null) strComments = xpNavGridActState_Node.GetAttribute("Value", "");
                                            strActPerfId = "1";
                                            strResReqComments = strComments;
                                        }
                                        else
                                        {
                                            xpNavGridData_Row = xpNodeIter_GridActState_Row.Current.SelectSingleNode("COMMENTS");
                                            if (xpNavGridData_Row != null) strComments = xpNavGridData_Row.Value;

                                            strActPerfId = "0";
                                        }

                                        // Performer hours come from the task definition's
                                        // performer node, not from the grid row. A missing HOURS
                                        // node keeps the previous value of strPerfHours.
                                        xpNavGridData_Row = xpNodeIter_GridActState_Row.Current.SelectSingleNode("HOURS");
                                        if (xpNavGridData_Row != null) strPerfHours = xpNavGridData_Row.Value;

                                        // lngActPerfTypeId is refreshed through GenerateUniqueID
                                        // before each performer type is written, and that value
                                        // becomes its PERFORMERTYPEID.
                                        Welbeza.ALCommon.GenerateUniqueID(ref lngActPerfTypeId);

                                        sbActsXML.AppendFormat(@"<PERFORMERTYPE ResourceDefinitionID='{0}'>
                                                                    <PERFORMERTYPEID>{1}</PERFORMERTYPEID>
                                                                    <TYPE>{2}</TYPE>
                                                                    <HOURS>{3}</HOURS>
                                                                    <COMMENTS>{4}</COMMENTS>
                                                                    <ISSELECTED>{5}</ISSELECTED>",
                                                            strPerfId,
                                                            lngActPerfTypeId,
                                                            strPerfType,
                                                            SecurityElement.Escape(strPerfHours),
                                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strComments),
                                                            strActPerfId);

                                        // The task definition's TYPE is compared as GROUP or
                                        // RESOURCECATEGORY, while the grid value names the
                                        // category kind RESOURCECAT.
                                        if (strPerfType.ToUpper() == "GROUP")
                                        {
                                            sbActsXML.AppendFormat(@"<PERFORMERTYPE_GROUP TYPE='RELATION'>{0}</PERFORMERTYPE_GROUP>", strPerfId);
                                            // The chosen group is attached only to the performer
                                            // that matched the group performer id, and only when a
                                            // group was actually chosen.
                                            if (!string.IsNullOrEmpty(strSelGrpId) && strPerfId == strGroupPerfId)
                                            {
                                                sbActsXML.AppendFormat(@"<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDGROUP>", SecurityElement.Escape(strSelGrpId));
                                            }

                                        }
                                        else if (strPerfType.ToUpper() == "RESOURCECATEGORY")
                                        {
                                            sbActsXML.AppendFormat(@"<PERFORMERTYPE_RESCAT TYPE='RELATION'>{0}</PERFORMERTYPE_RESCAT>", strPerfId);
                                            if (!string.IsNullOrEmpty(strUserGrpState) && strPerfId == strResCatPerfId)
                                            {
                                                // Only the matching resource category remembers its
                                                // PERFORMERTYPEID and raises SetActPerfType. If
                                                // several performers match, the last one's id is
                                                // used.
                                                lngLastPerfActTypId = lngActPerfTypeId;

                                                sbActsXML.AppendFormat(@"<PERFORMERTYPE_SELECTEDRESCAT TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDRESCAT>", SecurityElement.Escape(strUserGrpState));

                                                SetActPerfType = true;
                                            }

                                        }

                                        sbActsXML.Append("</PERFORMERTYPE>");
                                    }
                                    sbActsXML.Append("</ACTIVITY_PERFORMERTYPE>");

                                    // The same contributor id is written as both contributor and
                                    // primary contributor. It is present only for a GROUP row with
                                    // a non-zero posted selection.
                                    if (!string.IsNullOrEmpty(strUserGrpGroupId))
                                    {
                                        sbActsXML.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_CONTRIBUTOR>
                                                       <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>", SecurityElement.Escape(strUserGrpGroupId));
                                    }

                                    if (SetActPerfType)
                                    {
            #region "Res req for Ass Group"
                                        // The resource request covers a single day, today, for
                                        // both FROMDATE and TODATE. It allocates the activity's
                                        // hours as a draft WORKBENCH_EXECUTION request and links
                                        // to the chosen category and to the PERFORMERTYPEID
                                        // remembered for it.
                                        sbActsXML.AppendFormat(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                    <RESOURCEREQUEST>
                                                                        <FROMDATE>
                                                                            <DAY>{0}</DAY>
                                                                            <MONTH>{1}</MONTH>
                                                                            <YEAR>{2}</YEAR>
                                                                        </FROMDATE>
                                                                        <TODATE>                                
                                                                            <DAY>{3}</DAY>
                                                                            <MONTH>{4}</MONTH>
                                                                            <YEAR>{5}</YEAR>
                                                                        </TODATE>
                                                                        <ALLOCATION>{6}</ALLOCATION>
                                                                        <UNITOFMEASURE>HOURS</UNITOFMEASURE>
                                                                        <STATUS>DRAFT</STATUS>
                                                                        <REQUESTTYPE>WORKBENCH_EXECUTION</REQUESTTYPE>
                                                                        <COMMENTS>{7}</COMMENTS>
                                                                        <RESCAT_RESREQUEST TYPE='RELATION' PARENTID='True'>{8}</RESCAT_RESREQUEST>                                
                                                                        <PERFORMERTYPE_RESREQUEST TYPE='RELATION' PARENTID='True'>{9}</PERFORMERTYPE_RESREQUEST>                                
                                                                    </RESOURCEREQUEST>
                                                                </ACTIVITY_RESOURCEREQUEST>",
                                                                DateTime.Today.Day,
                                                                DateTime.Today.Month,
                                                                DateTime.Today.Year,
                                                                DateTime.Today.Day,
                                                                DateTime.Today.Month,
                                                                DateTime.Today.Year,
                                                                SecurityElement.Escape(strHours),
                                                                Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strResReqComments),
                                                                SecurityElement.Escape(strUserGrpState),
                                                                lngLastPerfActTypId);
            #endregion

                                    }


                                    // The ACTIVITY is closed only inside the performer branch, so
                                    // every element opened above is balanced for each activity
                                    // written.
                                    sbActsXML.Append("</ACTIVITY>");
                                }
                            }
                        }
                        
                    }

                    // Transitions for this sub-process are collected separately, so they can be
                    // wrapped in PROCESS_TRANSITION only when any exist.
                    sbTransitionXML = new StringBuilder(100);

                    // strUserGrpCntry is reused here to hold an XPath. The added tasks are the
                    // ROUTE, DISCUSSION or MULTI-FILEROUTE child gridnodes of the gridnode whose
                    // id equals the sub-process activity id, compared as a number.
                    strUserGrpCntry = "griddata/gridnode[@id=" + strProcessActId + "]/gridnode[@TaskType='ROUTE' or @TaskType='DISCUSSION' or @TaskType='MULTI-FILEROUTE']";
                    xpNodeIter_GridData_Row = xpNavGridData.Select(strUserGrpCntry);

                    // Without such added tasks this block is skipped entirely: no added
                    // activities, no end-activity entry, and none of the existing transitions are
                    // copied.
                    if (xpNodeIter_GridData_Row.Count > 0)
                    {
                        //get All Tasks ID in Sequence Order                                    
                        if (xpNavStartAct != null)
                        {
                            // The start and end ids are the endpoints used by the per-task
                            // transitions built below.
                            strStartActivityID = xpNavStartAct.SelectSingleNode("ACTIVITYID").Value;
                        }


                        if(xpNavEndAct != null)
                        {
                            strEndActivityID = xpNavEndAct.SelectSingleNode("ACTIVITYID").Value;
                        }

                        // Cleared once per sub-process, not per row, so a single added task with a
                        // performer type is enough to emit the end activity entry.
                        IsPerformerTyp = false;
                        while (xpNodeIter_GridData_Row.MoveNext())
                        {
                            strGroupPerfId = string.Empty;
                            strSelGrpId = string.Empty;
                            strSelOptID = string.Empty;
                            strUserGrpGroupId = string.Empty;
                            strResCatPerfId = string.Empty;
                            strUserGrpState = string.Empty;
                            strInstructions = string.Empty;
                            strComments = string.Empty;
                            strDuration = string.Empty;
                            strTitle = string.Empty;

                            // The grid node id serves as the grid state key, the form field
                            // suffix, and the ACTIVITYID of the new activity.
                            strActId = xpNodeIter_GridData_Row.Current.GetAttribute("id", "");

                            xpNavGridActState_Row = xpNavGridActState.SelectSingleNode("ROWCOLLECTION/ROW[@Id=" + strActId + "]");

                            // Cleared per added task, so only a task whose own resource category
                            // is non-empty writes a resource request.
                            SetActPerfType = false;
                            //get values from row
                            if (xpNavGridActState_Row != null)
                            {
                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='INSTRUCTIONS']");
                                if (xpNavGridActState_Node != null) strInstructions = xpNavGridActState_Node.GetAttribute("Value", "");

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='COMMENTS']");
                                if (xpNavGridActState_Node != null) strComments = xpNavGridActState_Node.GetAttribute("Value", "");

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='DURATION']");
                                if (xpNavGridActState_Node != null) {
                                    strDuration = xpNavGridActState_Node.GetAttribute("Value", "");
                                    objLocalization.ConvertDisplayNumberToStdFormat(ref strDuration);
                                    strminutes = objPMFacade.ConvertDaysToMinutes(Convert.ToInt64(strDuration));
                                    strDuration = strminutes.ToString();
                                
                                }

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='HOURS']");
                                if (xpNavGridActState_Node != null) 
                                { 
                                    // The task's HOURS serves both as activity hours and as
                                    // performer hours, and the two copies are normalised
                                    // separately below.
                                    strHours = xpNavGridActState_Node.GetAttribute("Value", "");

                                    strPerfHours = strHours;
                                }

                                objLocalization.ConvertDisplayNumberToStdFormat(ref strPerfHours);

                                objLocalization.ConvertDisplayNumberToStdFormat(ref strHours);

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='TITLE']");
                                if (xpNavGridActState_Node != null) strTitle = xpNavGridActState_Node.GetAttribute("Value", "");

                                // Same checkbox convention as for existing activities: "on"
                                // becomes 1, anything else becomes 0.
                                strResponseBreadcrumbs = HttpReqObj.Form["chk_" + strActId];
                                strResponseBreadcrumbs = strResponseBreadcrumbs == "on" ? "1" : "0";

                                xpNavGridActState_Node = xpNavGridActState_Row.SelectSingleNode("COLUMN[@Name='PERFORMERTYPE']");
                                
                                if (xpNavGridActState_Node != null)
                                {


                                    strPerfType = xpNavGridActState_Node.GetAttribute("Value", "");

                                    // Only rows with a non-empty PERFORMERTYPE become activities.
                                    // The same emptiness decides below whether the row gets
                                    // transitions.
                                    if (!string.IsNullOrEmpty(strPerfType))
                                    {

                                        IsPerformerTyp = true;

                                        arrPartialSplitter_One = strPerfType.Split(new string[] { "$DDTREE$" }, StringSplitOptions.None);

                                        // A value without $DDTREE$ becomes SYSTEMUSERS, which
                                        // falls into the default case and makes the performer a
                                        // User.
                                        if (arrPartialSplitter_One.Length > 1)
                                        {
                                            string arrPartialSplitter_OneSplitData = arrPartialSplitter_One[1];
                                            arrPartialSplitter_Two = arrPartialSplitter_OneSplitData.Split(new string[] { "$AL$" }, StringSplitOptions.None);

                                            strUserGrpCntry = arrPartialSplitter_Two[0];
                                        }
                                        else
                                            strUserGrpCntry = "SYSTEMUSERS";



                                        // Each case rewrites strPerfType into the TYPE text
                                        // written below: Group, ResourceCategory or User. Unlike
                                        // the loop over existing activities, only piece 1 is
                                        // indexed here, so two $AL$ pieces are enough.
                                        switch (strUserGrpCntry.ToUpper())
                                        {
                                            case "GROUP":

                                                strSelGrpId = arrPartialSplitter_Two[1];

                                                // The posted selection follows the same rule as
                                                // above: empty or "0" means no contributor,
                                                // otherwise the part before $ALGRP$ is used.
                                                strSelOptID = HttpReqObj.Form["Value_" + PageClientID + "_" + strActId];

                                                if (!string.IsNullOrEmpty(strSelOptID) && strSelOptID != "0")
                                                {
                                                    arrPartialSplitter_Three = strSelOptID.Split(new string[] { "$ALGRP$" }, StringSplitOptions.None);
                                                    strUserGrpGroupId = arrPartialSplitter_Three[0];
                                                    
                                                }

                                                strPerfType = "Group";

                                                break;
                                            case "RESOURCECAT":

                                                strUserGrpState = arrPartialSplitter_Two[1];
                                                strPerfType = "ResourceCategory";

                                                break;

                                            default:

                                                strPerfType = "User";
                                                // For users, the whole posted value is the
                                                // contributor id, and "0" is turned into empty so
                                                // that no contributor elements are written.
                                                strUserGrpGroupId = HttpReqObj.Form["Value_" + PageClientID + "_" + strActId];
                                                if (strUserGrpGroupId == "0")
                                                    strUserGrpGroupId = string.Empty;
                                                break;
                                        }

                                        // With no TITLE column text, a contributor chosen and a
                                        // discussion process, the title is the localized
                                        // MWB_DiscussionWith text, a space, and the posted field
                                        // {PageClientID}_{id}. Other process types use
                                        // MWB_ApprovalBy. Without a contributor, only the
                                        // localized text is used.
                                        if (string.IsNullOrEmpty(strTitle))
                                        {
                                            if (!string.IsNullOrEmpty(strUserGrpGroupId))
                                            {
                                                if (strAppType.ToUpper() == "DISCUSSION")
                                                    strTitle = Welbeza.Localization.GetString("ALResource", TenantName, "MWB_DiscussionWith") + " " + HttpReqObj.Form[PageClientID + "_" + strActId];
                                                else
                                                    strTitle = Welbeza.Localization.GetString("ALResource", TenantName, "MWB_ApprovalBy") + " " + HttpReqObj.Form[PageClientID + "_" + strActId];

                                            }
                                            else
                                            {
                                                if (strAppType.ToUpper() == "DISCUSSION")
                                                    strTitle = Welbeza.Localization.GetString("ALResource", TenantName, "MWB_DiscussionWith");
                                                else
                                                    strTitle = Welbeza.Localization.GetString("ALResource", TenantName, "MWB_ApprovalBy");

                                            }

                                        }

                                        // The ACTIVITYINFORMATIONID of each added task is
                                        // refreshed through GenerateUniqueID.
                                        Welbeza.ALCommon.GenerateUniqueID(ref lngActInfoID);

                                        // Added tasks are written as new manual tasks with
                                        // ActivityDefinitionID 0, neither start nor end. The
                                        // format arguments are ordered id, instructions, sequence
                                        // number, then title, which fills the {3} placeholder in
                                        // ACTIVITYNAME.
                                        sbActsXML.AppendFormat(@"<ACTIVITY ActivityDefinitionID='0'>
                                                            <ACTIVITYID>{0}</ACTIVITYID>
                                                            <ACTIVITYNAME>{3}</ACTIVITYNAME>
                                                            <STATUS>New</STATUS>
                                                            <STARTACTIVITY>False</STARTACTIVITY>
                                                            <ENDACTIVITY>False</ENDACTIVITY>
                                                            <ACTIVITYTYPE>Implementation</ACTIVITYTYPE>
                                                            <IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>
                                                            <TASKTYPE>TaskManual</TASKTYPE>
                                                            <INSTRUCTIONS>{1}</INSTRUCTIONS>
                                                            <SEQUENCENUMBER>{2}</SEQUENCENUMBER>
                                                          ",
                                            strActId,
                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strInstructions),
                                            intInc,
                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strTitle));

                                        // PACKAGEDEFINITIONID and PROCESSDEFINITIONID, read from
                                        // the subflow information, tie the new task to its
                                        // sub-process. The task starts automatically and finishes
                                        // manually.
                                        sbActsXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                        <ACTIVITYINFORMATION>
                                                            <ACTIVITYINFORMATIONID>" + lngActInfoID + @"</ACTIVITYINFORMATIONID>
                                                            <STARTMODE>Automatic</STARTMODE>
                                                            <FINISHMODE>Manual</FINISHMODE>
                                                            <STARTDATELOCKED>0</STARTDATELOCKED>
                                                            <PACKAGEDEFINITIONID>" + strPackageRefId + @"</PACKAGEDEFINITIONID>
                                                            <PROCESSDEFINITIONID>" + strSubProcId + @"</PROCESSDEFINITIONID>
                                                            <ACTIVITYDEFINITIONID>0</ACTIVITYDEFINITIONID>
                                                            <DURATION>" + strDuration + @"</DURATION>
                                                            <HOURS>" + SecurityElement.Escape(strHours) + @"</HOURS>
                                                            <RESPONSEBREADCRUMBS>" + strResponseBreadcrumbs + @"</RESPONSEBREADCRUMBS>
                                                        </ACTIVITYINFORMATION>
                                                   </ACTIVITY_INFORMATION>");

                                        // Each added task gets exactly one performer type. It is
                                        // always marked selected and allows every type.
                                        Welbeza.ALCommon.GenerateUniqueID(ref lngActPerfTypeId);

                                        sbActsXML.Append("<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>");
                                        sbActsXML.AppendFormat(@"<PERFORMERTYPE>
                                                    <PERFORMERTYPEID>{0}</PERFORMERTYPEID>
                                                    <TYPE>{1}</TYPE>
                                                    <HOURS>{2}</HOURS>
                                                    <COMMENTS>{3}</COMMENTS>
                                                    <ISSELECTED>1</ISSELECTED>
                                                    <ALLOWEDTYPE>ALL</ALLOWEDTYPE>",
                                                            lngActPerfTypeId,
                                                            strPerfType,
                                                            SecurityElement.Escape(strPerfHours),
                                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strComments));

                                        // For groups, the chosen group id is written as
                                        // PERFORMERTYPE_GROUP and, when non-empty, again as
                                        // PERFORMERTYPE_SELECTEDGROUP. For resource categories,
                                        // the category id fills both roles, and only a non-empty
                                        // one leads to a resource request.
                                        if (strPerfType.ToUpper() == "GROUP")
                                        {
                                            sbActsXML.AppendFormat(@"<PERFORMERTYPE_GROUP TYPE='RELATION'>{0}</PERFORMERTYPE_GROUP>", SecurityElement.Escape(strSelGrpId));
                                            if (!string.IsNullOrEmpty(strSelGrpId))
                                            {
                                                sbActsXML.AppendFormat(@"<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDGROUP>", SecurityElement.Escape(strSelGrpId));
                                            }

                                        }
                                        else if (strPerfType.ToUpper() == "RESOURCECATEGORY")
                                        {
                                            sbActsXML.AppendFormat(@"<PERFORMERTYPE_RESCAT TYPE='RELATION'>{0}</PERFORMERTYPE_RESCAT>", SecurityElement.Escape(strUserGrpState));
                                            if (!string.IsNullOrEmpty(strUserGrpState))
                                            {
                                                sbActsXML.AppendFormat(@"<PERFORMERTYPE_SELECTEDRESCAT TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDRESCAT>", SecurityElement.Escape(strUserGrpState));
                                                SetActPerfType = true;
                                            }

                                        }

                                        sbActsXML.Append("</PERFORMERTYPE>");
                                        sbActsXML.Append("</ACTIVITY_PERFORMERTYPE>");
                                    
                                        // Contributor elements are written only when a group
                                        // selection or a user value other than "0" was posted.
                                        if (!string.IsNullOrEmpty(strUserGrpGroupId))
                                        {
                                            sbActsXML.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_CONTRIBUTOR>
                                                       <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>", SecurityElement.Escape(strUserGrpGroupId));
                                        }

                                        if (SetActPerfType)
                                        {
            #region "Res req for Ass Group"
                                            // Unlike the request for existing activities, this one
                                            // uses the performer hours and grid comments, and
                                            // refers directly to the PERFORMERTYPEID generated
                                            // just above.
                                            sbActsXML.AppendFormat(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                    <RESOURCEREQUEST>
                                                                        <FROMDATE>
                                                                            <DAY>{0}</DAY>
                                                                            <MONTH>{1}</MONTH>
                                                                            <YEAR>{2}</YEAR>
                                                                        </FROMDATE>
                                                                        <TODATE>                                
                                                                            <DAY>{3}</DAY>
                                                                            <MONTH>{4}</MONTH>
                                                                            <YEAR>{5}</YEAR>
                                                                        </TODATE>
                                                                        <ALLOCATION>{6}</ALLOCATION>
                                                                        <UNITOFMEASURE>HOURS</UNITOFMEASURE>
                                                                        <STATUS>DRAFT</STATUS>
                                                                        <REQUESTTYPE>WORKBENCH_EXECUTION</REQUESTTYPE>
                                                                        <COMMENTS>{7}</COMMENTS>
                                                                        <RESCAT_RESREQUEST TYPE='RELATION'  PARENTID='True'>{8}</RESCAT_RESREQUEST>                                
                                                                        <PERFORMERTYPE_RESREQUEST TYPE='RELATION' PARENTID='True'>{9}</PERFORMERTYPE_RESREQUEST>                                
                                                                    </RESOURCEREQUEST>
                                                                </ACTIVITY_RESOURCEREQUEST>",
                                            DateTime.Today.Day,
                                            DateTime.Today.Month,
                                            DateTime.Today.Year,
                                            DateTime.Today.Day,
                                            DateTime.Today.Month,
                                            DateTime.Today.Year,
                                            SecurityElement.Escape(strPerfHours),
                                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strComments),
                                            SecurityElement.Escape(strUserGrpState),
                                            lngActPerfTypeId);
            #endregion
                                        }

                                        sbActsXML.Append("</ACTIVITY>");
                                        // The number advances only after an activity is written,
                                        // so rows without a performer type do not use up a
                                        // sequence number.
                                        intInc++;
                                    }

                                    // The switch key is empty when the performer type is empty, so
                                    // such rows add no transitions. Otherwise the process type
                                    // selects the pattern.
                                    switch (string.IsNullOrEmpty(strPerfType) ? string.Empty : strAppType.ToUpper())
                                    {

                                        case "ROUTE":
                                        case "MULTI-FILEROUTE":
                                             // strTransition is compared here exactly as
                                             // GetRouteMethod returned it. In simultaneous mode,
                                             // added tasks 7 and 8 give start to 7, 7 to end,
                                             // start to 8 and 8 to end. Any other mode queues the
                                             // id for the chain built after the loop.
                                             if (strTransition == "SIMULTANEOUS")
                                             {
                                                 sbTransitionXML.AppendFormat(@"<TRANSITION>
                                                                            <FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>
                                                                            <TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>
                                                                        </TRANSITION>", strStartActivityID, strActId);

                                                 sbTransitionXML.AppendFormat(@"<TRANSITION>
                                                                            <FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>
                                                                            <TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>
                                                                        </TRANSITION>", strActId, strEndActivityID);
                                             }
                                             else
                                             {
                                                 strTransitionActivitiesSequential += strActId + ",";
                                             }
                                            break;
                                        // Discussions always use the parallel pattern: one edge
                                        // from the start activity and one to the end activity per
                                        // task.
                                        case "DISCUSSION":
                                             sbTransitionXML.AppendFormat(@"<TRANSITION>
                                                                        <FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>
                                                                        <TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>
                                                                    </TRANSITION>", strStartActivityID, strActId);
                                             sbTransitionXML.AppendFormat(@"<TRANSITION>
                                                                        <FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>
                                                                        <TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>
                                                                    </TRANSITION>", strActId, strEndActivityID);

                                            break;

                                    }
                                }
                            }
                        }

                        // The end activity is re-stated with the sequence number after the last
                        // added task. This needs xpNavEndAct to exist, since its ACTIVITYID is
                        // read directly.
                        if (IsPerformerTyp)
                        {

                            sbActsXML.AppendFormat(@"<ACTIVITY ActivityDefinitionID='{0}'>                                                        
                                                        <SEQUENCENUMBER>{1}</SEQUENCENUMBER>
                                                      </ACTIVITY>", xpNavEndAct.SelectSingleNode("ACTIVITYID").Value, intInc);


                        }


                        // The routing mode decides how existing transitions are carried over. This
                        // switch compares the upper-cased value, while the per-task check above
                        // compares it exactly.
                        switch (strTransition.ToUpper())
                        {
                            case "SEQUENTIAL":

                                // RemoveEmptyEntries drops the empty piece left after the trailing
                                // comma, so "7,8," gives two ids.
                                string[] SequentialActivityIDs = strTransitionActivitiesSequential.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                                if (SequentialActivityIDs.Length > 0)
                                {
                                    XPathNavigator xpNavTransitions = default(XPathNavigator);


                                    // The existing transition entering the end activity is
                                    // located. Its source becomes the head of the chain, and its
                                    // TRANSITIONID is reused for the edge from that source to the
                                    // first queued task. If no such transition exists, no
                                    // transitions are written in this mode.
                                    xpNavTransitions = xpNavSubProc.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITYID='" + xpNavEndAct.SelectSingleNode("ACTIVITYID").Value + "']");

                                    if (xpNavTransitions != null)
                                    {
                                        // strTransition is reused to hold the source activity id.
                                        // This is harmless, because the switch has already chosen
                                        // this case.
                                        strTransition = xpNavTransitions.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value;


                                        // With an existing edge A to E labelled T1 and queued
                                        // tasks 7 and 8, the output is T1 from A to 7, then 7 to
                                        // 8, then 8 to E, followed by every other existing
                                        // transition.
                                        sbTransitionXML.AppendFormat(@"<TRANSITION TransitionDefinitionID='{0}'>
                                                                        <FROMACTIVITY TYPE='RELATION'>                                                                            
                                                                                <ACTIVITYID>{1}</ACTIVITYID>                                                                            
                                                                        </FROMACTIVITY>
                                                                        <TOACTIVITY TYPE='RELATION'>                                                                            
                                                                                <ACTIVITYID>{2}</ACTIVITYID>                                                                            
                                                                        </TOACTIVITY>
                                                                    </TRANSITION>", xpNavTransitions.SelectSingleNode("TRANSITIONID").Value, strTransition, SequentialActivityIDs[0]);

                                        if (SequentialActivityIDs.Length > 1)
                                        {

                                            // Each queued task is linked to the one before it, in
                                            // the order the grid listed them.
                                            for (int ActivityIndex = 1; ActivityIndex <= SequentialActivityIDs.Length - 1; ActivityIndex++)
                                            {

                                                sbTransitionXML.AppendFormat(@"<TRANSITION>
                                                                                <FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>
                                                                                <TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>
                                                                            </TRANSITION>", SequentialActivityIDs[ActivityIndex - 1], SequentialActivityIDs[ActivityIndex]);

                                            }

                                        }

                                        // This always holds inside the length check above, so the
                                        // last queued task is always linked to the end activity.
                                        if (SequentialActivityIDs.Length >= 1)
                                        {
                                            sbTransitionXML.AppendFormat(@"<TRANSITION>
                                                                                <FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>
                                                                                <TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>
                                                                            </TRANSITION>", SequentialActivityIDs[SequentialActivityIDs.Length - 1], strEndActivityID);
                                        }

                                      System.Xml.XPath.XPathNodeIterator xpNodeIterator = default(System.Xml.XPath.XPathNodeIterator);


                                        // Every existing transition except the redirected one is
                                        // copied with its id, source and target. The original edge
                                        // into the end activity is therefore replaced rather than
                                        // duplicated.
                                        xpNodeIterator = xpNavSubProc.Select("PROCESS_TRANSITION/TRANSITION[TRANSITIONID/text() != '" + xpNavTransitions.SelectSingleNode("TRANSITIONID").Value + "']");

                                        foreach (System.Xml.XPath.XPathNavigator xpNavTransition in xpNodeIterator)
                                        {
                                            sbTransitionXML.AppendFormat(@"<TRANSITION TransitionDefinitionID='{0}'>
                                                                            <FROMACTIVITY TYPE='RELATION'>                                                                            
                                                                                    <ACTIVITYID>{1}</ACTIVITYID>                                                                            
                                                                            </FROMACTIVITY>
                                                                            <TOACTIVITY TYPE='RELATION'>                                                                            
                                                                                    <ACTIVITYID>{2}</ACTIVITYID>                                                                            
                                                                            </TOACTIVITY>
                                                                        </TRANSITION>", xpNavTransition.SelectSingleNode("TRANSITIONID").Value, xpNavTransition.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value, xpNavTransition.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value);
                                        }


                                    }

                                }

                                break;
                            case "SIMULTANEOUS":

                                // Existing transitions are copied unchanged for the three
                                // task-bearing process types, alongside the start and end edges
                                // already added for each task.
                                if (strAppType.ToUpper() == "ROUTE" || strAppType.ToUpper() == "MULTI-FILEROUTE" || strAppType.ToUpper() == "DISCUSSION")
                                {
                                    System.Xml.XPath.XPathNodeIterator xpNodeIterator_1 = default(System.Xml.XPath.XPathNodeIterator);


                                    xpNodeIterator_1 = xpNavSubProc.Select("PROCESS_TRANSITION/TRANSITION");

                                    foreach (System.Xml.XPath.XPathNavigator xpNavTransition in xpNodeIterator_1)
                                    {
                                        // Copied transitions keep their TransitionDefinitionID and
                                        // wrap the ids in ACTIVITYID elements. New edges put the
                                        // ids directly inside FROMACTIVITY and TOACTIVITY.
                                        sbTransitionXML.AppendFormat(@"<TRANSITION TransitionDefinitionID='{0}'>
                                                                            <FROMACTIVITY TYPE='RELATION'>                                                                            
                                                                                    <ACTIVITYID>{1}</ACTIVITYID>                                                                            
                                                                            </FROMACTIVITY>
                                                                            <TOACTIVITY TYPE='RELATION'>                                                                            
                                                                                    <ACTIVITYID>{2}</ACTIVITYID>                                                                            
                                                                            </TOACTIVITY>
                                                                        </TRANSITION>", xpNavTransition.SelectSingleNode("TRANSITIONID").Value, xpNavTransition.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value, xpNavTransition.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value);
                                    }
                                }

                                break;
                        }
                    }

                
                    // A sub-process that produced no activity XML is left out entirely, and any
                    // transitions built for it are discarded with it.
                    if (sbActsXML.Length > 0)
                    {

                        // The sub-process is nested as ACTIVITY, then SUBFLOWACTIVITY, then
                        // WORKFLOWPROCESS, keyed by the outer activity id and the nested process
                        // id.
                        sbProcessXML.AppendFormat("<ACTIVITY ActivityDefinitionID='{0}'>", strProcessActId);

                        sbProcessXML.Append(@"           <SUBFLOWACTIVITY TYPE='RELATION'>");

                        sbProcessXML.AppendFormat(@"         <WORKFLOWPROCESS ProcessDefinitionID='{0}'>", strSubProcId);


                        sbProcessXML.Append(@"                   <PROCESS_ACTIVITY TYPE='RELATION'>");



                        sbProcessXML.Append(sbActsXML.ToString());

                        sbProcessXML.Append("                    </PROCESS_ACTIVITY>");

                        // PROCESS_TRANSITION is written only when at least one transition was
                        // produced for this sub-process.
                        if (sbTransitionXML.Length > 0)
                        {
                            sbProcessXML.Append(@"                   <PROCESS_TRANSITION TYPE='RELATION'>");

                            sbProcessXML.Append(sbTransitionXML.ToString());

                            sbProcessXML.Append("                    </PROCESS_TRANSITION>");
                        }
                                            
                        sbProcessXML.Append("               </WORKFLOWPROCESS>");

                        sbProcessXML.Append("           </SUBFLOWACTIVITY>");

                        sbProcessXML.Append("   </ACTIVITY>");

                    }

                }


                // Closes the root wrapper opened before the sub-process loop, so the fragment is
                // well-formed even when no sub-process contributed an ACTIVITY.
                sbProcessXML.Append(@"</PROCESS_ACTIVITY>
                                            </WORKFLOWPROCESS>");



            }

            // Returns the empty string when no sub-process was found, otherwise the complete
            // fragment.
            return sbProcessXML.ToString();
        }

        
        #endregion

    }
    #endregion
}
