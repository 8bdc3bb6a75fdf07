/*
 * Inserts connecting transitions into a deliverable process XML so that a transition between two
 * activities is not left cut off from the rest of the flow. ensureValidTransition takes the source
 * and destination of a given transition. If nothing leads into the destination, it adds a
 * transition from the start activity to it. If nothing leaves the source, it adds one from the
 * source to the end activity. Each added transition is written twice: as a compact string returned
 * through an out parameter, and as a node in the process document whose activity links hold full
 * ACTIVITY elements. getPredecessors reads that nested form back to list the activities that lead
 * into a given activity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Web.Services.Protocols;
using FluorineFx;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {

        /// <summary>
        /// function to ensure valid transition since collaboration prevention can disable all transition since start activity canot have predecessor and 
        ///         end activity cannot have successor. hence it will automatically add the required transition from the start activity to the destination activity
        ///         and from the source activity to the end activity
        /// </summary>
        /// <param name="xmlNode_DeliverableProcess">The XmlDocument (as an XmlNode object) for the process version's input file.</param>
        /// <param name="TransitionNode">The XmlDocument (as an XmlNode object) for the transition version's input file.</param>
        /// <param name="str_AddPredecessor">Out string for transitionnode predecessor</param>
        /// <param name="str_AddSuccessor">Out string for transitionnode successor</param>
        /// <param name="str_InputFileModified">input file modification flag</param>
        /// <returns>the error returned while generating a unique id, or null when none occurred</returns>
        private string ensureValidTransition(XmlNode xmlNode_DeliverableProcess, XmlNode TransitionNode, out string str_AddPredecessor, out string str_AddSuccessor, ref string str_InputFileModified)
            {
                // Filled by GetUniqueID through ref, then reused for both added transitions, so
                // the second call overwrites the first ID.
                ulong ul_TransitionID = 0;
                // Holds the text returned by GetUniqueID, where null or empty means success; it is
                // also the method's return value.
                string str_UniqueID = null;
  
                string FromActivity = null;
                string ToActivity = null;

                 StringBuilder sb_AddTransition;
                 XPathNavigator nav_StartActivity;
                 XPathNavigator nav_EndActivity;
                 PMFacadeClass oPMFacade;
                 XmlNode newNode_Transition;
                 XmlNode xnodeFromActivity;
                 XmlNode xnodeToActivity;
                 XmlNode nodeSourceActivity;
                 XmlNode newChildElement;
                 StringBuilder sb_NewTransition;
                  XmlNode graphicsInfo;
                  string NewTransitionGraphicsInfo = null;
                XmlNode destinationActivity;
                
            
                try
                {
                    // Built from this instance's session, user, tenant and language, and used here
                    // only to draw new transition IDs.
                    oPMFacade = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    // Out parameters must be set on every path; a null value tells the caller that
                    // no transition of that kind was added.
                    str_AddPredecessor = null;
                    str_AddSuccessor = null;
                    sb_NewTransition = new StringBuilder(100);
                // Created from the owner document but never attached. It serves as a scratch
                // PROCESS_TRANSITION wrapper, so a full transition can be passed to
                // UpdateGraphicsInfoBasedOnTransitionChanges and its GRAPHICSINFO read back at
                // TRANSITION/GRAPHICSINFO.
                newChildElement= xmlNode_DeliverableProcess.OwnerDocument.CreateElement("PROCESS_TRANSITION");
                   

                    // make the process start activity the predecessor of the destination activity
                    ToActivity = TransitionNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                    // Both IDs are read before anything is added. If either path is missing,
                    // SelectSingleNode returns null and reading InnerText throws.
                    FromActivity = TransitionNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                          
                    // Builds the compact form of each added transition, which is returned through
                    // the out parameters.
                    sb_AddTransition = new StringBuilder(100);

                    // A count of zero means no transition yet leads into the destination. For
                    // example, for a transition from 12 to 15 with nothing entering 15, a
                    // transition from the start activity to 15 is added.
                    if (xmlNode_DeliverableProcess.SelectNodes("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID/text()='" + ToActivity + "']").Count == 0)
                    {
                        // The start activity is found only by the exact text 'True' in
                        // STARTACTIVITY.
                        nav_StartActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='True']").CreateNavigator();
                        if (nav_StartActivity != null)
                        {
                            // On success the new ID is written into ul_TransitionID and the
                            // returned text is null or empty; any other text is an error message.
                            str_UniqueID = oPMFacade.GetUniqueID(ref ul_TransitionID);
                            if (String.IsNullOrEmpty(str_UniqueID))
                            {
                                // The destination's full ACTIVITY element is fetched so it can be
                                // embedded in the scratch transition.
                                destinationActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + ToActivity + "]");
                                    
                                // The scratch version embeds complete ACTIVITY elements on both
                                // sides. This is the form that is handed to the graphics update.
                                sb_NewTransition.Append(@"<TRANSITION Operation='New'>
                                                        <TRANSITIONID>" + ul_TransitionID.ToString() + @"</TRANSITIONID><TRANSITIONNAME>From Activity " +
                                                 ALSolutionCommon.TrimAndReplaceSpecialChars(nav_StartActivity.SelectSingleNode("ACTIVITYNAME").Value)
                                                + @" To Activity " + ALSolutionCommon.TrimAndReplaceSpecialChars(TransitionNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYNAME").InnerText)
                                                + @"</TRANSITIONNAME><FROMACTIVITY TYPE='RELATION' >" + nav_StartActivity.OuterXml + @"</FROMACTIVITY><TOACTIVITY TYPE='RELATION' >"
                                                + destinationActivity.OuterXml + @"</TOACTIVITY>
                                                    </TRANSITION>");

                                // Setting InnerXml replaces whatever the wrapper held before, so
                                // it contains only this transition.
                                newChildElement.InnerXml = sb_NewTransition.ToString();
                                UpdateGraphicsInfoBasedOnTransitionChanges(ref newChildElement);
                                graphicsInfo = newChildElement.SelectSingleNode("TRANSITION/GRAPHICSINFO");
                                // If no GRAPHICSINFO was produced, the value stays null, and
                                // concatenating null adds nothing to the compact string.
                                if (graphicsInfo != null)
                                    NewTransitionGraphicsInfo = graphicsInfo.OuterXml;
                                 
                                // The compact form keeps Operation='New' and TYPE='RELATION' but
                                // holds only IDs in the relations. With start activity 1, it reads
                                // FROMACTIVITY 1 and TOACTIVITY 15.
                                sb_AddTransition.Append(@"<TRANSITION Operation='New'>
                                                <TRANSITIONID>" + ul_TransitionID.ToString() + @"</TRANSITIONID><TRANSITIONNAME>From Activity " +
                                                    ALSolutionCommon.TrimAndReplaceSpecialChars(nav_StartActivity.SelectSingleNode("ACTIVITYNAME").Value)
                                                 + @" To Activity " + ALSolutionCommon.TrimAndReplaceSpecialChars(TransitionNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYNAME").InnerText) + @"</TRANSITIONNAME>"
                                                 + NewTransitionGraphicsInfo +
                                                @"<FROMACTIVITY TYPE='RELATION' >" + nav_StartActivity.SelectSingleNode("ACTIVITYID").Value + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION' >" +
                                                ToActivity + @"</TOACTIVITY>
                                            </TRANSITION>");                                
                                
                                // Set only when a transition is actually added; otherwise the
                                // caller's value is left as it was.
                                str_InputFileModified = "TRUE";
                                str_AddPredecessor = sb_AddTransition.ToString();

                                // Appending through InnerXml reparses the whole PROCESS_TRANSITION
                                // content, so its existing children are replaced by newly parsed
                                // nodes.
                                xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_TRANSITION").InnerXml += str_AddPredecessor;

                                
                                // The appended node is found again by its fresh ID. Removing its
                                // attributes drops Operation='New' from the document copy, while
                                // the out string keeps it.
                                newNode_Transition = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TRANSITIONID='" + ul_TransitionID.ToString() + "']");
                                newNode_Transition.Attributes.RemoveAll();
                  

                                                                
            
                                // FROMACTIVITY currently holds the start activity's ID as text.
                                // That ID is used to find the full ACTIVITY element, which then
                                // replaces the text. This gives the
                                // FROMACTIVITY/ACTIVITY/ACTIVITYID shape that the checks above and
                                // getPredecessors query.
                                xnodeFromActivity = newNode_Transition.SelectSingleNode("FROMACTIVITY");
                                nodeSourceActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + xnodeFromActivity.InnerText + "']");
                                    
                                xnodeFromActivity.InnerText = "";
                                xnodeFromActivity.InnerXml = nodeSourceActivity.OuterXml;
                                // TYPE='RELATION' is removed from the document copy only.
                                xnodeFromActivity.Attributes.RemoveAll();


                                // The same replacement is done for the destination, using the ID
                                // in ToActivity.
                                xnodeToActivity = newNode_Transition.SelectSingleNode("TOACTIVITY");
                                nodeSourceActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + xnodeToActivity.InnerText + "']");

                                xnodeToActivity.InnerText = "";
                                xnodeToActivity.InnerXml = nodeSourceActivity.OuterXml;                           

                                xnodeToActivity.Attributes.RemoveAll();

                            }
                    
                            else
                            {
                                // An ID error stops the method here. No transition is added, the
                                // successor check is skipped, and both out strings stay null.
                                return str_UniqueID;
                            }
                        }
                    }


                    // Reset so that the successor transition cannot reuse the predecessor's
                    // GRAPHICSINFO when the graphics update produces none for it.
                    NewTransitionGraphicsInfo = null;

                    // make the process end activity the successor of the source activity
                    if (xmlNode_DeliverableProcess.SelectNodes("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text()='" + FromActivity + "']").Count == 0)
                        {
                            // The mirror case: if no transition yet leaves the source activity,
                            // the source is linked to the activity whose ENDACTIVITY is exactly
                            // 'True'.
                            nav_EndActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']").CreateNavigator();
                            if (nav_EndActivity != null)
                            {
                                // Gives the successor transition its own ID, overwriting the one
                                // used for the predecessor.
                                str_UniqueID = oPMFacade.GetUniqueID(ref ul_TransitionID);
                                if (String.IsNullOrEmpty(str_UniqueID))
                                {
                                    destinationActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + FromActivity + "]");
                                    // The builder may still hold the predecessor transition.
                                    // Without clearing it, both transitions would be parsed into
                                    // the scratch wrapper together.
                                    sb_NewTransition.Remove(0, sb_NewTransition.Length);
                                    sb_NewTransition.Append(@"<TRANSITION Operation='New'>
                                                        <TRANSITIONID>" + ul_TransitionID.ToString() + @"</TRANSITIONID><TRANSITIONNAME>From Activity " +
                                                 ALSolutionCommon.TrimAndReplaceSpecialChars(TransitionNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYNAME").InnerText)
                                                + @" To Activity " + ALSolutionCommon.TrimAndReplaceSpecialChars(nav_EndActivity.SelectSingleNode("ACTIVITYNAME").Value)
                                                + @"</TRANSITIONNAME><FROMACTIVITY TYPE='RELATION' >" + destinationActivity.OuterXml + @"</FROMACTIVITY><TOACTIVITY TYPE='RELATION' >"
                                                + nav_EndActivity.OuterXml + @"</TOACTIVITY>
                                                    </TRANSITION>");

                                    newChildElement.InnerXml = sb_NewTransition.ToString();
                                    UpdateGraphicsInfoBasedOnTransitionChanges(ref newChildElement);
                                    graphicsInfo = newChildElement.SelectSingleNode("TRANSITION/GRAPHICSINFO");
                                    if (graphicsInfo != null)
                                        NewTransitionGraphicsInfo = graphicsInfo.OuterXml;

                                    // Cleared for the same reason; otherwise str_AddSuccessor
                                    // would also contain the predecessor string.
                                    sb_AddTransition.Remove(0, sb_AddTransition.Length);
                                    sb_AddTransition.Append(@"<TRANSITION Operation='New'>
                                                <TRANSITIONID>" + ul_TransitionID.ToString() + @"</TRANSITIONID><TRANSITIONNAME>From Activity " +
                                                    ALSolutionCommon.TrimAndReplaceSpecialChars(TransitionNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYNAME").InnerText)
                                                 + @" To Activity " + ALSolutionCommon.TrimAndReplaceSpecialChars(nav_EndActivity.SelectSingleNode("ACTIVITYNAME").Value) + @"</TRANSITIONNAME>"
                                                 + NewTransitionGraphicsInfo +
                                                @"<FROMACTIVITY TYPE='RELATION' >" + FromActivity + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION' >" +
                                                nav_EndActivity.SelectSingleNode("ACTIVITYID").Value + @"</TOACTIVITY>
                                            </TRANSITION>");

                                    // Same flag as in the predecessor branch, so it ends up "TRUE"
                                    // if either transition was added.
                                    str_InputFileModified = "TRUE";
                                    str_AddSuccessor = sb_AddTransition.ToString();

                                    // Only the successor string is appended here, because the
                                    // predecessor was already added to the document above.
                                    xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_TRANSITION").InnerXml += str_AddSuccessor;


                                    // Found again by the second ID, and Operation='New' is dropped
                                    // from the document copy.
                                    newNode_Transition = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TRANSITIONID='" + ul_TransitionID.ToString() + "']");
                                    newNode_Transition.Attributes.RemoveAll();
                              


                                    // The source ID text is replaced by the full source ACTIVITY
                                    // element, matching the predecessor case.
                                    xnodeFromActivity = newNode_Transition.SelectSingleNode("FROMACTIVITY");
                                    nodeSourceActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + xnodeFromActivity.InnerText + "']");

                                    xnodeFromActivity.InnerText = "";
                                    xnodeFromActivity.InnerXml = nodeSourceActivity.OuterXml;
                                    xnodeFromActivity.Attributes.RemoveAll();


                                    // The end activity's ID text is replaced by its full ACTIVITY
                                    // element.
                                    xnodeToActivity = newNode_Transition.SelectSingleNode("TOACTIVITY");
                                    nodeSourceActivity = xmlNode_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + xnodeToActivity.InnerText + "']");

                                    xnodeToActivity.InnerText = "";
                                    xnodeToActivity.InnerXml = nodeSourceActivity.OuterXml;
                                    xnodeToActivity.Attributes.RemoveAll();


                                }
                                else
                                {
                                    // By this point a predecessor transition may already be in the
                                    // document and in str_AddPredecessor. Only the successor is
                                    // missing when the error is returned.
                                    return str_UniqueID;
                                }
                            }
                        }
                    // Returns null when no ID was requested, or the null or empty success text
                    // from the last GetUniqueID call.
                    return str_UniqueID;

                    
              }
                catch (Exception ex)
                {
                    // Any exception reaches the caller, and by then the process document may
                    // already hold one added transition.
                    throw ex;
                }
       }

        /// <summary>
        /// function used to retrieve all predeccessors of a given activity during deliverable transition revision
        /// </summary>
        /// <param name="xpathNav_DeliverableProcess"> xpathNavigator created from the deliverable process xml</param>
        /// <param name="str_SubFlowActivityID">ID of the activity whose predecessors are to be retrieved</param>
        /// <returns>string representation of the process activity node having the activity's predecessors other than the start activity</returns>
        private string getPredecessors(XPathNavigator xpathNav_DeliverableProcess,string str_SubFlowActivityID)
        {
            XPathNavigator nav_ProcessActivity=null;
            XPathNavigator nav_TransitionActivity=null;
            XPathNavigator nav_Current=null;
            XPathNodeIterator iter_Transition = null;
            string str_FromActivityId = null;
            StringBuilder sb_ReturnString=null;

            try
            {
                // The wrapper makes the result a single element even when there are no
                // predecessors; in that case it is "<PROCESS_ACTIVITY></PROCESS_ACTIVITY>".
                sb_ReturnString = new StringBuilder(1000);
                sb_ReturnString.Append("<PROCESS_ACTIVITY>");
                nav_ProcessActivity = xpathNav_DeliverableProcess.SelectSingleNode("PROCESS_ACTIVITY");
                nav_TransitionActivity = xpathNav_DeliverableProcess.SelectSingleNode("PROCESS_TRANSITION");
                // Matches only transitions whose TOACTIVITY holds a nested ACTIVITY element, which
                // is the document form ensureValidTransition produces.
                iter_Transition = nav_TransitionActivity.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + str_SubFlowActivityID + "']");
                while (iter_Transition.MoveNext())
                {
                    str_FromActivityId = iter_Transition.Current.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value;
                    // Looks up the full activity record for each source ID. If no activity has
                    // that ID, nav_Current is null and the next line throws.
                    nav_Current = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" + str_FromActivityId + "']");
                    // ToUpper excludes the start activity whether its flag is "True", "TRUE" or
                    // "true". Two transitions from the same source add that activity twice.
                    if (nav_Current.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE")
                    {
                        sb_ReturnString.Append(nav_Current.OuterXml);
                    }
                }
                sb_ReturnString.Append("</PROCESS_ACTIVITY>");
                return sb_ReturnString.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
