/*
 * Builds the XML fragments that place activities and the connectors between them on a process
 * diagram, and pushes a batch of activity status changes to storage and the process queues.
 * Activity graphics info is either completed from stored NodeGraphicsInfos or generated from
 * default sizes and coordinates, and the connector method reads those same element paths to derive
 * its start and end points. The status update runs in two passes over one table: the first builds
 * per-activity UPDATEDATA XML into an operation queue and runs service-task state changes
 * directly, then the whole queue is executed once. Only if that batch succeeds does the second
 * pass post status-change messages for manual tasks or complete the parent process. A private
 * helper sends a HandleError request for an instance to the media processor.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Messaging;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using log4net;
using Welbeza.Framework;
using Welbeza.Services.Engines; 

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns a GRAPHICSINFO element as a string: stored NodeGraphicsInfos from the activity
        /// node are copied and any missing size or coordinate attributes are filled from defaults,
        /// otherwise a complete default fragment is generated.
        /// </summary>
        public string GetActivityGraphicInformationNode(XPathNavigator InputActivityNode, bool IsStartActivity, bool IsEndActivity)
        {
            // Variable Declaration
            XPathNavigator TmpNode=null;
            StringBuilder ActivityGraphicsInfoNodes = null;
            string ActivityWidth=null;
            string ActivityHeight=null;

            // New Variable Declaration
            XmlDocument Document=null;
            XmlNode GraphicsInfoNode =null;
            XmlNode NodeGraphicsInfo =null;
            XmlNode Coordinates=null;


            ActivityGraphicsInfoNodes = new StringBuilder(30);

            // When both flags are true, the start-activity size wins because it is tested first; a
            // regular activity uses this instance's own ActivityWidth and ActivityHeight.
            if(IsStartActivity)
            {
                ActivityWidth = SA_Width;
                ActivityHeight = SA_Height;
            }
            else if(IsEndActivity)
            {
                ActivityWidth = EA_Width;
                ActivityHeight = EA_Height;
            }
            else
            {
                ActivityWidth = this.ActivityWidth;
                ActivityHeight = this.ActivityHeight;
            }
            
            // A null input navigator leaves TmpNode null, so it is handled the same as an activity
            // with no stored graphics info and gets the default template.
            if(InputActivityNode != null )
            {
                TmpNode = InputActivityNode.SelectSingleNode("NodeGraphicsInfos");
            }
            
            // An empty NodeGraphicsInfos element has no children and also falls through to the
            // default template.
            if(TmpNode != null && TmpNode.HasChildren)
            {
                Document				= new XmlDocument();
                GraphicsInfoNode		= Document.CreateElement("GRAPHICSINFO");
                // Setting InnerXml to the stored element's OuterXml makes NodeGraphicsInfos a
                // child of the new GRAPHICSINFO element, which is why the following path starts at
                // NodeGraphicsInfos.
                GraphicsInfoNode.InnerXml = TmpNode.OuterXml;
                // The stored info must contain a NodeGraphicsInfo with a Coordinates child; the
                // casts and attribute lookups below use these nodes without a null check.
                NodeGraphicsInfo		= GraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");

                // Only attributes that are absent, looked up in the empty namespace, are added, so
                // stored width, height and coordinates are kept as they are.
                if(NodeGraphicsInfo.Attributes.GetNamedItem("Width","") ==null )
                {
                    ((XmlElement)NodeGraphicsInfo).SetAttribute("Width",ActivityWidth.ToString());
                }
                if(NodeGraphicsInfo.Attributes.GetNamedItem("Height","") ==null )
                {
                    ((XmlElement)NodeGraphicsInfo).SetAttribute("Height",ActivityHeight.ToString());
                }

                Coordinates				= NodeGraphicsInfo.SelectSingleNode("Coordinates");

                if(Coordinates.Attributes.GetNamedItem("XCoordinate","") ==null )
                {
                    ((XmlElement)Coordinates).SetAttribute("XCoordinate",Activity_XCoord.ToString());
                }
                if(Coordinates.Attributes.GetNamedItem("YCoordinate","") ==null )
                {
                    ((XmlElement)Coordinates).SetAttribute("YCoordinate",Activity_YCoord.ToString());
                }       

                // Only the wrapper element's markup is returned; the XmlDocument serves just to
                // create the nodes and is never given a root.
                ActivityGraphicsInfoNodes.Append(GraphicsInfoNode.OuterXml);
            }
            else
            {
                // The verbatim string keeps its line breaks and indentation in the returned XML,
                // and the attribute values use single quotes so the fragment needs no escaping
                // inside the C# string.
                ActivityGraphicsInfoNodes.AppendFormat(@"<GRAPHICSINFO>
                                                    <NodeGraphicsInfos>
	                                                    <NodeGraphicsInfo Width='{0}' Height='{1}'>
		                                                    <Coordinates XCoordinate='{2}' YCoordinate='{3}'/>
	                                                    </NodeGraphicsInfo>
                                                    </NodeGraphicsInfos>
                                                 </GRAPHICSINFO>",ActivityWidth,ActivityHeight,Activity_XCoord,Activity_YCoord);
                
            }
            return ActivityGraphicsInfoNodes.ToString();
        }
        /// <summary>
        /// Builds ConnectorGraphicsInfos for an arc from the middle of the source activity's right
        /// edge to the middle of the destination's left edge, using the NodeGraphicsInfo sizes and
        /// Coordinates of both activities; returns an empty string when either input is null or has
        /// no children.
        /// </summary>
        public string GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(XPathNavigator SourceActivityGraphicsInfoNode,XPathNavigator DestActivityGraphicsInfoNode)
        {
            StringBuilder Arc_GraphicsInfoNode = null;

            XPathNavigator SC = null; // Source Coordinates
            XPathNavigator DC = null; // Destination Coordinates

            int SXCoordinate = 0;
            int SYCoordinate = 0;
            int DXCoordinate = 0;
            int DYCoordinate = 0;

            XPathNavigator SNNFC = null; // Source node graphics info
            XPathNavigator DNNFC = null; // Destination node graphics info

            int INCWidth =0;
            int INCHeight = 0;

            int DNCWidth = 0;
            int DNCHeight =0;

            Arc_GraphicsInfoNode = new StringBuilder(50);

            if(SourceActivityGraphicsInfoNode != null && DestActivityGraphicsInfoNode != null)
            {
                if(SourceActivityGraphicsInfoNode.HasChildren && DestActivityGraphicsInfoNode.HasChildren)
                {
                    // Both graphics infos must hold NodeGraphicsInfo with Coordinates, and each
                    // must carry numeric Width, Height, XCoordinate and YCoordinate attributes:
                    // GetAttribute yields an empty string for a missing attribute, which
                    // Convert.ToInt32 rejects with a FormatException.
                    SNNFC = SourceActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");
                    SC = SourceActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                    DC = DestActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                    DNNFC = DestActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");

                    SXCoordinate = Convert.ToInt32(SC.GetAttribute("XCoordinate",""));
                    SYCoordinate = Convert.ToInt32(SC.GetAttribute("YCoordinate",""));

                    INCWidth = Convert.ToInt32(SNNFC.GetAttribute("Width",""));
                    INCHeight = Convert.ToInt32(SNNFC.GetAttribute("Height",""));

                    DXCoordinate = Convert.ToInt32(DC.GetAttribute("XCoordinate",""));
                    DYCoordinate = Convert.ToInt32(DC.GetAttribute("YCoordinate",""));

                    DNCWidth = Convert.ToInt32(DNNFC.GetAttribute("Width",""));
                    DNCHeight = Convert.ToInt32(DNNFC.GetAttribute("Height",""));

                    // For example, a source at X=100, Y=50 with Width=80 and Height=40 gives the
                    // start point (180, 70); the height is halved with integer division, so a
                    // height of 41 also adds 20.
                    SXCoordinate = SXCoordinate + INCWidth;
                    SYCoordinate = SYCoordinate + INCHeight/2;

                    // The destination X is kept as its left edge; for a destination at X=300, Y=60
                    // with Height=40 the end point is (300, 80).
                    DYCoordinate = DYCoordinate + DNCHeight/2;

                    // The first Coordinates element is the arc's start point and the second its
                    // end point, in that order.
                    Arc_GraphicsInfoNode.AppendFormat(@"<ConnectorGraphicsInfos>
		                                            <ConnectorGraphicsInfo>
			                                            <Coordinates XCoordinate='{0}' YCoordinate='{1}'/>
			                                            <Coordinates XCoordinate='{2}' YCoordinate='{3}'/>
		                                            </ConnectorGraphicsInfo>
	                                            </ConnectorGraphicsInfos>
                                        ",SXCoordinate, SYCoordinate,DXCoordinate, DYCoordinate);
                }
            }

            return Arc_GraphicsInfoNode.ToString();
        }
		
		/// <summary>
		/// Sets ActivityStatus on every activity in ActIDTable, whose keys are activity IDs and
		/// whose values are navigators holding STATUS, TASKTYPE, ENDACTIVITY and optionally
		/// ACTIVITY_INFORMATION/ACTIVITYINFORMATION. Returns null on success or an error collection
		/// XML string.
		/// </summary>
		public string UpdateActivityStatus (Hashtable ActIDTable, string ActivityStatus, 
											string str_SolutionName, string ParentProcessID)
		{
			string interimResult				= null;
			OMInterface obj_OMIface				= null;
			OperationQueue objUpdtQ				= null;
			Operation objUpdtOperation;
			string updateXml					= null;
			XPathNavigator oPathNavigator		= null;
			XPathNavigator oNav					= null;
			string ActivityStatus_Temp			= null;
            string str_TaskType                 = null;
            string starttime                    = null;
			string duration						= null;
			ALEngineError objErrors				= null;
            string ActivityID                   = null;
            string ActID                        = null;

            bool isStartActivity                = false;
            bool isEndActivity                  = false;

            string endActId                     = string.Empty;
            string completedActId               = string.Empty;
            string finishedActId                = string.Empty;

            string RouteDefId                   = null;
            string PkgDefId                     = null;
            string ActDefId                     = null;
            bool finishActivityEvent            = false;
            
            // One builder is reused for every activity and cleared at the start of each iteration,
            // so each ACTIVITY element is built from scratch.
            StringBuilder statusUpdateXML		= new StringBuilder(100);

            obj_OMIface = new OMInterface(UserID, CurrentLanguage, TenantName);

            // The queue gathers the UPDATEDATA operations of the first pass so that all of them
            // are sent together through obj_OMIface after the loop.
            objUpdtQ = new OperationQueue(true);

            foreach (DictionaryEntry act in ActIDTable )
            {
                statusUpdateXML.Remove(0,statusUpdateXML.Length);

                oPathNavigator			= (XPathNavigator)act.Value;

                ActivityStatus_Temp		= oPathNavigator.SelectSingleNode("STATUS").Value;
                str_TaskType			= oPathNavigator.SelectSingleNode("TASKTYPE").Value;
				
				ActDefId				= string.Empty;
				PkgDefId				= string.Empty;
				RouteDefId				= string.Empty;
				ActivityStatus_Temp		= oPathNavigator.SelectSingleNode("STATUS").Value;
				str_TaskType			= oPathNavigator.SelectSingleNode("TASKTYPE").Value;

                // ActivityID and duration are reset just below so an activity without
                // ACTIVITYINFORMATION does not reuse the values of the previous entry in the
                // table.
                oNav					= oPathNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");

                ActivityID = string.Empty;
                duration = string.Empty;
                // STATUS, TASKTYPE and ENDACTIVITY are read through Value with no null check, so
                // every table entry must contain these child nodes.
                string ActivityFinishEvent = oPathNavigator.SelectSingleNode("ENDACTIVITY").Value;
                if (oNav != null)
                {
                    ActivityID			= oNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                    ActDefId			= oNav.SelectSingleNode("ACTIVITYDEFINITIONID").Value;
                    PkgDefId			= oNav.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                    RouteDefId			= oNav.SelectSingleNode("PROCESSDEFINITIONID").Value;
                    duration			= oNav.SelectSingleNode("DURATION").Value;
                }

                isStartActivity         = CheckStarActivity(oPathNavigator);
                isEndActivity           = CheckEndActivity(oPathNavigator);
                finishActivityEvent		= CheckActivityFinishMode(oPathNavigator);

                // These IDs hold only the last matching key in table order, so if several
                // activities are finish-mode or end activities, only the last one is singled out
                // in the second pass.
                if(finishActivityEvent)
                {
                    finishedActId		= act.Key.ToString();
                }
                if(isEndActivity)
                {
                    endActId			= act.Key.ToString();
                }

                // Each activity is written as an ACTIVITY element marked MODIFIED='TRUE' and keyed
                // by the table key, which the update operation uses to locate the record.
                statusUpdateXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                    <ACTIVITYID>" + act.Key.ToString() + "</ACTIVITYID>");

				// The requested status is compared in upper case, so "Active", "ACTIVE" and
				// "active" all take this branch.
				if (ActivityStatus.ToUpper() == "ACTIVE")
                {
                    // We need to Update the Start Date and End Date of the Starting Activity and End Activity
                    // to Actual Date here...

                    if(isEndActivity || isStartActivity)
                    {
                        // Start and end activities are not left active: they are stored as
                        // Completed with both actual start and end dates set to the current local
                        // time.
                        statusUpdateXML.Append("<STATUS>Completed</STATUS>");
                        statusUpdateXML.Append(@"<ACTUALSTARTDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
                                    +System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
                                    +System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+@"</SECOND></ACTUALSTARTDATE>");
                        statusUpdateXML.Append(@"<ACTUALENDDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
                                    +System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
                                    +System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+@"</SECOND></ACTUALENDDATE>");

                        // The completed duration and 100 percent done are written only when the
                        // activity has an ACTIVITYINFORMATION record to relate to.
                        if (!string.IsNullOrEmpty(ActivityID))
                            statusUpdateXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + ActivityID + @"</ACTIVITYINFORMATIONID>
                                                            <COMPLETEDDURATION>" + duration.ToString() + @"</COMPLETEDDURATION>
                                                            <PERCENTDONE>100</PERCENTDONE>
                                                        </ACTIVITYINFORMATION>
                                                    </ACTIVITY_INFORMATION>");
                    }
                    else if(finishActivityEvent)
                    {
                        // An activity whose finish mode check is true is also stored as Completed
                        // rather than Active.
                        statusUpdateXML.Append("<STATUS>Completed</STATUS>");
                    }
                    else
                    {
                        statusUpdateXML.Append("<STATUS>" + ActivityStatus + "</STATUS>");
                    }
                }
                else
                {
                    // Any requested status other than ACTIVE is stored unchanged, in the case the
                    // caller passed it.
                    statusUpdateXML.Append("<STATUS>" + ActivityStatus + "</STATUS>");
                }


                // Manual tasks get extra dates and start-mode data depending on the requested
                // status; ACTIVITYINFORMATION is read again here for its STARTMODE.
                if(str_TaskType.ToUpper() == "TASKMANUAL")
                {
                    oNav					= oPathNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                    if(oNav != null)
                    {
                        starttime			= oNav.SelectSingleNode("STARTMODE").Value;
                        ActivityID			= oNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                    }
                    // Both ACTIVE and SUBMISSION IN PROGRESS count as starting work on a manual
                    // task.
                    if(ActivityStatus.ToUpper() == "ACTIVE" ||
                        ActivityStatus.ToUpper() == "SUBMISSION IN PROGRESS" )
                    {
                        // An AUTOMANUAL start mode, or a finish-mode activity, has its STARTMODE
                        // rewritten to Manual, provided there is an ACTIVITYINFORMATION record.
                        if((starttime.ToUpper() == "AUTOMANUAL" || finishActivityEvent) && !string.IsNullOrEmpty(ActivityID))
                        {
                            statusUpdateXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                    <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                        <ACTIVITYINFORMATIONID>" + ActivityID + @"</ACTIVITYINFORMATIONID>
                                                        <STARTMODE>Manual</STARTMODE>");
                            // A finish-mode activity is completed at once, so its duration and 100
                            // percent done are recorded inside the same relation element.
                            if(finishActivityEvent)
                            {
                                statusUpdateXML.Append(@"<COMPLETEDDURATION>" + duration.ToString() + @"</COMPLETEDDURATION>
                                                            <PERCENTDONE>100</PERCENTDONE>");
                            }
                            statusUpdateXML.Append(@"</ACTIVITYINFORMATION>
                                                   </ACTIVITY_INFORMATION>");
                        }
                        // ActivityStatus_Temp is the status stored before this update; an activity
                        // coming off ONHOLD keeps its original actual start date instead of
                        // getting a new one.
                        if (ActivityStatus_Temp.ToUpper() != "ONHOLD" )
                        {
                            statusUpdateXML.Append(@"<ACTUALSTARTDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
                                +System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
                                +System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+"</SECOND></ACTUALSTARTDATE>");
                            // For a finish-mode activity the end date is written in the same step,
                            // so start and end both carry the current time.
                            if(finishActivityEvent)
                                statusUpdateXML.Append(@"<ACTUALENDDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
                                    +System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
                                    +System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+@"</SECOND></ACTUALENDDATE>");
                        }
						
                    }
                    else if(ActivityStatus.ToUpper() == "COMPLETED" 
                        || ActivityStatus.ToUpper() == "CANCELLED" )
                    {
                        // Completing or cancelling a manual task sets only the actual end date,
                        // leaving the stored start date as it was.
                        statusUpdateXML.Append(@"<ACTUALENDDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
                            +System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
                            +System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+@"</SECOND></ACTUALENDDATE>");
                    }
                }
				else if (isEndActivity)
				{
					// An end activity that is not a manual task gets both actual dates set to now
					// when it is completed or cancelled.
					if(ActivityStatus.ToUpper() == "COMPLETED" 
						|| ActivityStatus.ToUpper() == "CANCELLED" )
					{
						statusUpdateXML.Append(@"<ACTUALSTARTDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
							+System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
							+System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+@"</SECOND></ACTUALSTARTDATE>");
						statusUpdateXML.Append(@"<ACTUALENDDATE><DAY>"+System.DateTime.Now.Day+"</DAY><MONTH>"+System.DateTime.Now.Month+"</MONTH><YEAR>"
							+System.DateTime.Now.Year+"</YEAR><HOUR>"+System.DateTime.Now.Hour+"</HOUR><MINUTE>"
							+System.DateTime.Now.Minute+"</MINUTE><SECOND>"+System.DateTime.Now.Second+@"</SECOND></ACTUALENDDATE>");
					}
				}
				
                // Completion or cancellation records the full duration and 100 percent
                // done, whatever the task type.
                if((ActivityStatus.ToUpper() == "CANCELLED" || 
                    ActivityStatus.ToUpper() == "COMPLETED") && !string.IsNullOrEmpty(ActivityID))
                {
                    statusUpdateXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                            <ACTIVITYINFORMATIONID>" + ActivityID + @"</ACTIVITYINFORMATIONID>
                                                            <COMPLETEDDURATION>" + duration.ToString() + @"</COMPLETEDDURATION>
                                                            <PERCENTDONE>100</PERCENTDONE>
                                                        </ACTIVITYINFORMATION>
                                                    </ACTIVITY_INFORMATION>");
                }
                
                // The closing tag is appended for every activity, but only some of these fragments
                // are queued below.
                statusUpdateXML.Append("</ACTIVITY>");


                // Only manual tasks and start or end activities are queued for the batch update;
                // for other task types the XML built above is not used.
                if (str_TaskType.ToUpper() == "TASKMANUAL" 
						|| isEndActivity || isStartActivity)
                {
                    objUpdtOperation			= new Operation("ENTITY","UPDATEDATA");
                    objUpdtOperation.AddParameter("INPUTXML",statusUpdateXML.ToString());
                    objUpdtQ.AddOperation(objUpdtOperation);
                    objUpdtOperation			= null;
                }
            
                // Service tasks change state through ChangeActivityState immediately, one activity
                // at a time, with the key parsed as an unsigned 64-bit ID.
                if(str_TaskType.ToUpper() == "TASKSERVICE")
                {
                    interimResult = ChangeActivityState( Convert.ToUInt64(act.Key), ActivityStatus, false, true);

                    // A failing service task returns the error XML at once, so the queued batch is
                    // never executed and later activities in the table are not processed.
                    if(interimResult != null)
                    {
                        objErrors = new ALEngineError();
                        objErrors.AppendError("UPDATE_ACTIVITY_STATUS_FAILED",this.GetType().ToString(),"UpdateActivityStatus",null,interimResult);

                        interimResult = objErrors.ErrorCollectionXML;

                        return interimResult;
                    }
                }
            }
                        
            // All queued updates are executed in one call; updateXml is passed by ref so the
            // callee can replace it, and a null result is treated as success.
            updateXml = objUpdtQ.Xml;
            interimResult = obj_OMIface.Execute(ref updateXml);
            
            // When the batch fails, no queue messages are posted and the wrapped error is
            // returned.
            if(interimResult != null)
            {
                objErrors = new ALEngineError();
                objErrors.AppendError("UPDATE_ACTIVITY_STATUS_FAILED",this.GetType().ToString(),"UpdateActivityStatus",null,interimResult);

                interimResult = objErrors.ErrorCollectionXML;

                return interimResult;
            }
            else
            {
                // The second pass runs only after the batch update succeeded and re-reads each
                // activity's stored values to post status-change messages.
                statusUpdateXML.Remove(0,statusUpdateXML.Length);

                foreach (DictionaryEntry act in ActIDTable )
                {
                    oPathNavigator			= (XPathNavigator)act.Value;

                    ActDefId				= string.Empty;
                    PkgDefId				= string.Empty;
                    RouteDefId				= string.Empty;
                    ActivityStatus_Temp		= oPathNavigator.SelectSingleNode("STATUS").Value;
                    str_TaskType			= oPathNavigator.SelectSingleNode("TASKTYPE").Value;

                    oNav					= oPathNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                    if (oNav != null)
                    {
                        ActivityID			= oNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                        ActDefId			= oNav.SelectSingleNode("ACTIVITYDEFINITIONID").Value;
                        PkgDefId			= oNav.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                        RouteDefId			= oNav.SelectSingleNode("PROCESSDEFINITIONID").Value;
                        duration			= oNav.SelectSingleNode("DURATION").Value;
                    }
                    // Only manual tasks produce messages or process changes in this pass.
                    if (str_TaskType.ToUpper() == "TASKMANUAL")
                    {
                        // Activities other than the recorded end activity post a status-change
                        // message to the process queue.
                        if(completedActId != act.Key.ToString() && endActId != act.Key.ToString())
                        {
							// The recorded finish-mode activity is reported as moving from Active
							// to Completed on both queues, whatever status the caller requested.
							if (finishedActId == act.Key.ToString())
							{
								interimResult				= AddMessageToProcessQ(act.Key.ToString(), "ACTIVITY", "Active", "Completed", 
                                    PkgDefId, RouteDefId, ActDefId, str_SolutionName);
								interimResult				= AddMessageToProcessInfrastructureQ(act.Key.ToString(), "ACTIVITY", 
															"Active", "Completed",str_SolutionName,"ACTIVITY_STATUS_CHANGED",true);
							}
							else
							{
								// Other manual tasks report the move from their stored status to
								// the requested status.
								interimResult				= AddMessageToProcessQ(act.Key.ToString(), "ACTIVITY", ActivityStatus_Temp, ActivityStatus, 
                                    PkgDefId, RouteDefId, ActDefId, str_SolutionName);
							}

                        }
                        else if(endActId == act.Key.ToString() && ActivityStatus.ToUpper() == "ACTIVE")
                        {
                            // Activating the recorded end activity completes the parent process,
                            // whose ID must parse as an unsigned 64-bit number.
                            interimResult = ChangeProcessState(Convert.ToUInt64(ParentProcessID),"Completed",false,true);
                        }

                        // A failure here is wrapped with the activity ID, both statuses and the
                        // solution name and written to the log; the loop continues with the next
                        // activity.
                        if(interimResult != null)
                        {
                            StringDictionary oQueueErrStringDictionary		= new StringDictionary();
                            oQueueErrStringDictionary.Add("ACTIVITYID", act.Key.ToString());
                            oQueueErrStringDictionary.Add("PREVIOUS_STATUS", ActivityStatus_Temp);
                            oQueueErrStringDictionary.Add("NEW_STATUS", ActivityStatus);
                            oQueueErrStringDictionary.Add("SOLUTIONNAME", str_SolutionName);
                            oQueueErrStringDictionary.Add("MOREINFO", "Error while adding message to ProcessQ");
                            objErrors = new ALEngineError();
                            objErrors.AppendError("ACTIVITY_ADDMSGTOPROCQ_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,oQueueErrStringDictionary,null,interimResult);
                            interimResult = objErrors.ErrorCollectionXML;


                            // The error collection is turned into activity error XML before it is
                            // passed to AppendLog.
                            ActID = PrepareErrorXML (act.Key.ToString(), "ACTIVITY", null, interimResult);
            
                            AppendLog(ActID);
                        }
                    }
                }
            }

			// The value returned is whatever interimResult holds after the second pass: null when
			// the batch and the last message step gave no error, otherwise the error XML last
			// assigned.
			return interimResult;
		}
        /// <summary>
        /// Sends a HandleError request describing a status change of one instance to the media
        /// processor and returns the processor's response string.
        /// </summary>
        private string AddErrorMessageToProcessQ(	string str_InstanceID, 
													string str_InstanceType, 
													string str_PrevStatus, 
													string str_NewStatus,
                                                    string str_PackageDefID,
                                                    string str_ProcessDefID,
                                                    string str_ActivityDefID,
                                                    string str_SolutionName)		
		{

            MediaRequestRouter MR               = null;
            StringBuilder myXml					= new StringBuilder(100);
            string strValue                     = null;
            ulong requestId                    = 0;

            // The fragment is a flat run of elements with no root; the format arguments map in
            // order to instance ID, type, previous and new status, solution name, and the package,
            // process and activity definition IDs.
            myXml.AppendFormat("<INSTANCEID>{0}</INSTANCEID><INSTANCETYPE>{1}</INSTANCETYPE><PREVSTATUS>{2}</PREVSTATUS><NEWSTATUS>{3}</NEWSTATUS><SOLUTIONNAME>{4}</SOLUTIONNAME><PACKAGEDEFINITIONID>{5}</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>{6}</PROCESSDEFINITIONID><ACTIVITYDEFINITIONID>{7}</ACTIVITYDEFINITIONID><METHODNAME>HandleError</METHODNAME>",
                                    str_InstanceID,str_InstanceType,str_PrevStatus,str_NewStatus,
                                    str_SolutionName,str_PackageDefID,str_ProcessDefID,str_ActivityDefID);

            MR						= new MediaRequestRouter(TenantName,UserID.ToString(),SessionID.ToString(),CurrentLanguage,"PROCESSMANAGER");
            // Each request gets a fresh ID from UniqueID.Read, passed as a string with the
            // request.
            UniqueID.Read(ref requestId);
            // The request goes through a router built with this instance's tenant, user, session
            // and language, naming PROCESSMANAGER as both its source and its target.
            strValue				= MR.SendRequestToMediaProcessor(myXml.ToString(), "PROCESSMANAGER", requestId.ToString(), "");

            return strValue;
        }
    }
}
