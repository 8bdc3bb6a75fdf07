/*
 * Decides whether a workflow activity may run or finish by reading XML process documents through
 * XPathNavigator. The checks cover the activity's finish mode, its start flag, its subflow link,
 * and the state of its incoming transitions. CheckTRCondition is the entry for readiness. It
 * applies the activity's JOIN or SPLIT restrictions to the statuses of the predecessor activities
 * and, if that gate passes, calls CheckForTransitionCondition. That method evaluates each incoming
 * transition's CONDITION list through ValidateCondition and folds the results left to right with
 * AND/OR. ValidateCondition fetches the live field value through relationship and facet-type
 * lookups and a hierarchical search. No instance state is written; every result depends only on
 * the documents passed in and on the services called.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Data;
using System.Collections;
using System.IO;
using Welbeza.Framework;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns true only when ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE reads
        /// AUTOMATIC or AUTOMANUAL, ignoring case. A missing or childless information node, a
        /// missing FINISHMODE, an empty value or any other mode all return false. For example,
        /// "automanual" gives true and "MANUAL" gives false.
        /// </summary>
        private bool CheckActivityFinishMode(XPathNavigator ActivityNode)
        {
            XPathNavigator ActivityInformationNode = null;
            XPathNavigator FinishModeNode = null;

            // The path is relative to the activity node passed in, so the caller must position the
            // navigator on the activity element itself and not on an ancestor.
            ActivityInformationNode = ActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");

            if ((ActivityInformationNode != null) && (ActivityInformationNode.HasChildren))
            {
                FinishModeNode = ActivityInformationNode.SelectSingleNode("FINISHMODE");
                if ((FinishModeNode != null) && (!string.IsNullOrEmpty(FinishModeNode.Value)))
                {
                    // Both sides are upper-cased before comparing, so the stored mode may use any
                    // letter case.
                    if(((FinishModeNode.Value.ToUpper() == "AUTOMATIC") || (FinishModeNode.Value.ToUpper() == "AUTOMANUAL")))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }              
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decides whether an activity may start. It checks the activity's transition restrictions
        /// against the status of the activities on its incoming transitions, recording the outcome
        /// in bCondTypeJoin. Only if that flag ends true are the conditions on those incoming
        /// transitions evaluated through CheckForTransitionCondition, whose result becomes the
        /// return value. The flag is never reset between restrictions, so a restriction whose type
        /// or condition type matches no branch leaves the value set by an earlier one.
        /// </summary>
        private bool CheckTRCondition(XPathNavigator ActivityNode, XPathNavigator Root_InputProcessDoc)
        {
            XPathNavigator TRforActivityNode = null;
            XPathNavigator InputProcessTransitionNode = null;
            XPathNavigator FromActivityNode = null;
            XPathNavigator InputFromActivityNode = null;
            XPathNavigator TRforActivity = null;
            XPathNodeIterator TRIterator = null;
            XPathNodeIterator ActivityIterator = null;
            string TRType = null;
            string CondType = null;
            string ActivityID = null;
            string ActivityStatus = null;
            bool bCondTypeJoin = false;
            bool bCheckConditionStatus = false;

            // ACTIVITYID must exist under the activity node, or reading Value on the null result
            // throws NullReferenceException. The ID is placed inside single quotes in the XPath
            // filters below to match incoming transitions.
            ActivityID = ActivityNode.SelectSingleNode("ACTIVITYID").Value;
            TRforActivityNode = ActivityNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY");

            // With restrictions present, each one chooses the rule applied to the predecessors.
            // Without them, the else branch applies the all-predecessors-finished rule directly,
            // the same rule as a JOIN of type AND.
            if ((TRforActivityNode != null) && (TRforActivityNode.HasChildren))
            {
                // Restrictions are visited in document order and all share bCondTypeJoin, so the
                // last restriction that sets the flag decides the gate. For example, a JOIN OR
                // that sets true followed by a SPLIT whose predecessor is still open ends false.
                TRIterator = TRforActivityNode.Select("TRANSITIONRESTRICTION");
                while (TRIterator.MoveNext())
                {
                    TRforActivity = TRIterator.Current;
                    TRType = TRforActivity.SelectSingleNode("TRANSITIONRESTRICTIONTYPENAME").Value;
                    // JOIN reads TRANSITIONRESTRICTIONTYPE as OR or AND to choose how the
                    // predecessors combine. Any other condition type leaves the flag unchanged.
                    // TRANSITIONRESTRICTIONTYPENAME and, for JOIN, TRANSITIONRESTRICTIONTYPE must
                    // be present, or Value on null throws.
                    if (TRType.ToUpper() == "JOIN")
                    {
                        CondType = TRforActivity.SelectSingleNode("TRANSITIONRESTRICTIONTYPE").Value;
                        // Only the first PROCESS_TRANSITION element anywhere below the input
                        // document's root is searched, so transitions kept in a second such
                        // element are not considered.
                        InputProcessTransitionNode = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");
                        if ((InputProcessTransitionNode != null) && (InputProcessTransitionNode.HasChildren))
                        {
                            // Selects every transition whose TOACTIVITY is this activity, meaning
                            // its incoming edges. When none match, Count is zero and the flag
                            // keeps its earlier value.
                            ActivityIterator = InputProcessTransitionNode.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + ActivityID + "']");
                            if (ActivityIterator.Count > 0)
                            {
                                // OR rule: a single finished predecessor is enough. The loop only
                                // ever sets the flag to true and never clears it, so predecessors
                                // still running do not undo an earlier true.
                                if (CondType.ToUpper() == "OR")
                                {
                                    while (ActivityIterator.MoveNext())
                                    {
                                        InputFromActivityNode = ActivityIterator.Current;
                                        FromActivityNode = InputFromActivityNode.SelectSingleNode("FROMACTIVITY/ACTIVITY");
                                        // A predecessor flagged as the start or end activity
                                        // counts as satisfied whatever its status. Both
                                        // STARTACTIVITY and ENDACTIVITY must exist under
                                        // FROMACTIVITY/ACTIVITY, or Value on null throws
                                        // NullReferenceException.
                                        if ((FromActivityNode.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE") && (FromActivityNode.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE"))
                                        {
                                            ActivityStatus = FromActivityNode.SelectSingleNode("STATUS").Value;
                                            // Only COMPLETED and CANCELLED, in any letter case,
                                            // count as finished, so a cancelled branch does not
                                            // block the join.
                                            if ((ActivityStatus.ToUpper() == "COMPLETED") || (ActivityStatus.ToUpper() == "CANCELLED"))
                                            {
                                                bCondTypeJoin = true;
                                            }
                                        }
                                        else
                                        {
                                            bCondTypeJoin = true;
                                        }
                                    }
                                }
                                else if (CondType.ToUpper() == "AND")
                                {
                                    // AND rule: every incoming predecessor must be finished, or be
                                    // a start or end activity. The first unfinished one sets false
                                    // and stops the scan. For example, predecessors Start,
                                    // A=COMPLETED and B=RUNNING give true, true, then false with a
                                    // break.
                                    while (ActivityIterator.MoveNext())
                                    {
                                        InputFromActivityNode = ActivityIterator.Current;
                                        FromActivityNode = InputFromActivityNode.SelectSingleNode("FROMACTIVITY/ACTIVITY");
                                        if ((FromActivityNode.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE") && (FromActivityNode.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE"))
                                        {
                                            ActivityStatus = FromActivityNode.SelectSingleNode("STATUS").Value;
                                            if ((ActivityStatus.ToUpper() == "COMPLETED") || (ActivityStatus.ToUpper() == "CANCELLED"))
                                            {
                                                bCondTypeJoin = true;
                                            }
                                            else
                                            {
                                                // Breaking here keeps a later finished predecessor
                                                // from turning the flag back to true, which a plain
                                                // loop would do because each iteration overwrites
                                                // the flag.
                                                bCondTypeJoin = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Start and end predecessors are skipped as satisfied.
                                            // The continue has no further effect because it is
                                            // already the last statement in the loop body.
                                            bCondTypeJoin = true;
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (TRType.ToUpper() == "SPLIT")
                    {
                        // SPLIT applies the same rule as a JOIN of type AND: all incoming
                        // predecessors must be finished. TRANSITIONRESTRICTIONTYPE is not read for
                        // it.
                        InputProcessTransitionNode = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");
                        if ((InputProcessTransitionNode != null) && (InputProcessTransitionNode.HasChildren))
                        {
                            ActivityIterator = InputProcessTransitionNode.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + ActivityID + "']");
                            if (ActivityIterator.Count > 0)
                            {
                                while (ActivityIterator.MoveNext())
                                {
                                    InputFromActivityNode = ActivityIterator.Current;
                                    FromActivityNode = InputFromActivityNode.SelectSingleNode("FROMACTIVITY/ACTIVITY");
                                    if ((FromActivityNode.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE") && (FromActivityNode.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE"))
                                    {
                                        ActivityStatus = FromActivityNode.SelectSingleNode("STATUS").Value;
                                        if ((ActivityStatus.ToUpper() == "COMPLETED") || (ActivityStatus.ToUpper() == "CANCELLED"))
                                        {
                                            bCondTypeJoin = true;
                                        }
                                        else
                                        {
                                            bCondTypeJoin = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        bCondTypeJoin = true;
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no restrictions the activity waits for every incoming predecessor, using
                // the same break-on-first-unfinished scan. An activity with no incoming
                // transitions keeps the initial false and so is never reported ready.
                InputProcessTransitionNode = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");
                if ((InputProcessTransitionNode != null) && (InputProcessTransitionNode.HasChildren))
                {
                    ActivityIterator = InputProcessTransitionNode.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + ActivityID + "']");

                    if (ActivityIterator.Count > 0)
                    {
                        while (ActivityIterator.MoveNext())
                        {
                            InputFromActivityNode = ActivityIterator.Current;
                            FromActivityNode = InputFromActivityNode.SelectSingleNode("FROMACTIVITY/ACTIVITY");
                            if ((FromActivityNode.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE") && (FromActivityNode.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE"))
                            {
                                ActivityStatus = FromActivityNode.SelectSingleNode("STATUS").Value;
                                if ((ActivityStatus.ToUpper() == "COMPLETED") || (ActivityStatus.ToUpper() == "CANCELLED"))
                                {
                                    bCondTypeJoin = true;
                                }
                                else
                                {
                                    bCondTypeJoin = false;
                                    break;
                                }
                            }
                            else
                            {
                                bCondTypeJoin = true;
                                continue;
                            }
                        }
                    }
                }
            }

            // The predecessor gate must pass first. Only then are the data conditions on the
            // incoming transitions evaluated, and their combined result becomes the return value.
            if (bCondTypeJoin == true)
            {
                bCheckConditionStatus = CheckForTransitionCondition(ActivityID, Root_InputProcessDoc);
                if (bCheckConditionStatus == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Evaluates the conditions attached to the transitions that lead into ActivityID and
        /// returns one boolean. Transitions are processed in document order and each one overwrites
        /// bResult, so the value returned is that of the last matching transition. A transition
        /// without TRANSITION_CONDITION content yields true. If no transition matches, the result
        /// is false.
        /// </summary>
        private bool CheckForTransitionCondition(string ActivityID, XPathNavigator Root_InputProcessDoc)
        {
            string ExpressionType = null;
            int iCount = 0;
            int iTranisitonCondCount = 0;
            bool bResult = false;
            Hashtable ExpTypes = null;
            Hashtable ResTypes = null;

            XPathNavigator InputProcessTransitionNode = null;
            XPathNavigator InputProcessConditionNode = null;
            XPathNavigator InputTransitionNode = null;
            XPathNavigator InputTransitionCondNode = null;
            XPathNavigator TranConditionNode = null;
            XPathNavigator Condition = null;
            XPathNodeIterator ActivityIterator = null;
            XPathNodeIterator ConditionIterator = null;

            // Both tables are cleared for each transition. Sequence numbers must therefore be
            // unique within the conditions of one transition, since a repeated key makes
            // Hashtable.Add throw ArgumentException.
            ExpTypes = new Hashtable();
            ResTypes = new Hashtable();

            // The same first PROCESS_TRANSITION element and incoming-edge filter as
            // CheckTRCondition are used, so both methods see the same set of transitions.
            InputProcessTransitionNode = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");
            if ((InputProcessTransitionNode != null) && (InputProcessTransitionNode.HasChildren))
            {
                ActivityIterator = InputProcessTransitionNode.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + ActivityID + "']");
                if (ActivityIterator.Count > 0)
                {
                    while (ActivityIterator.MoveNext())
                    {
                        InputTransitionNode = ActivityIterator.Current;
                        // Each incoming transition may carry its own TRANSITION_CONDITION block.
                        // Blocks are not combined across transitions; the next transition simply
                        // replaces the result.
                        InputTransitionCondNode = InputTransitionNode.SelectSingleNode("TRANSITION_CONDITION");
                        if ((InputTransitionCondNode != null) && (InputTransitionCondNode.HasChildren))
                        {
                            ConditionIterator = InputTransitionCondNode.Select("CONDITION");
                            // Two or more conditions go through the sequence-numbered AND/OR fold.
                            // Exactly one condition, or a block with children but no CONDITION
                            // element, takes the else branch.
                            if (ConditionIterator.Count > 1)
                            {
                                // iCount is captured before MoveNext consumes the iterator, and it
                                // bounds the fold loop below.
                                iCount = ConditionIterator.Count;
                                ExpTypes.Clear();
                                ResTypes.Clear();
                                iTranisitonCondCount = 0;
                                while (ConditionIterator.MoveNext())
                                {
                                    Condition = ConditionIterator.Current;
                                    // Every condition is evaluated up front, before any combining,
                                    // so each ValidateCondition call and its service lookups run
                                    // even when the outcome is already settled.
                                    bResult = ValidateCondition(ActivityID, Condition, Root_InputProcessDoc);

                                    // A present SEQUENCENUMBER must parse as an int, or
                                    // Convert.ToInt32 throws FormatException. A missing one takes
                                    // the previous number plus one, so the sequence 1, missing,
                                    // missing becomes 1, 2, 3. The counter is reset for each
                                    // transition, so unnumbered conditions start again from one.
                                    TranConditionNode = Condition.SelectSingleNode("SEQUENCENUMBER");
                                    if ((TranConditionNode != null) && (!string.IsNullOrEmpty(TranConditionNode.Value)))
                                    {
                                        iTranisitonCondCount = Convert.ToInt32(TranConditionNode.Value);
                                    }
                                    else
                                    {
                                        iTranisitonCondCount = iTranisitonCondCount + 1;
                                    }
                                    // Results and expression types are keyed by the same sequence
                                    // number, and the fold below looks them up by the integers 1,
                                    // 2, 3 and so on. Numbering that does not start at 1 leaves
                                    // ExpTypes[1] null, and ToString on it throws
                                    // NullReferenceException.
                                    ResTypes.Add(iTranisitonCondCount, bResult);
                                    InputProcessConditionNode = Condition.SelectSingleNode("EXPRESSIONTYPE");

                                    if ((InputProcessConditionNode != null) && (!string.IsNullOrEmpty(InputProcessConditionNode.Value)))
                                    {
                                        ExpressionType = InputProcessConditionNode.Value;
                                    }
                                    else
                                    {
                                        // A missing EXPRESSIONTYPE becomes "None". It matches
                                        // neither AND nor OR, so no link to the next condition is
                                        // applied from this one.
                                        ExpressionType = "None";
                                    }

                                    ExpTypes.Add(iTranisitonCondCount, ExpressionType);
                                }

                                // Left-to-right fold with no operator precedence: the
                                // EXPRESSIONTYPE of condition i joins the running result to
                                // condition i+1, and the last condition's type is never read. For
                                // example, 1=true AND, 2=false OR, 3=true gives (true AND
                                // false)=false, then false OR true=true, which is ((1 AND 2) OR
                                // 3).
                                for (int i = 1; i < iCount; i++)
                                {
                                    // The first pair seeds the running result from conditions 1
                                    // and 2. For i equal to 1, the block below then reapplies the
                                    // same operator to the seed and condition 2, which leaves the
                                    // value unchanged for both AND and OR.
                                    if (i == 1)
                                    {
                                        switch (ExpTypes[i].ToString().ToUpper())
                                        {
                                            case "AND":
                                                // ResTypes holds boxed bools, whose ToString gives
                                                // "True" or "False", so comparing the upper-cased
                                                // text with "TRUE" tests the stored bool.
                                                if (ResTypes[i].ToString().ToUpper() == "TRUE" && ResTypes[i + 1].ToString().ToUpper() == "TRUE")
                                                {
                                                    bResult = true;
                                                }
                                                else
                                                {
                                                    bResult = false;
                                                }
                                                break;
                                            case "OR":
                                                if ((ResTypes[i].ToString().ToUpper() == "TRUE") || (ResTypes[i + 1].ToString().ToUpper() == "TRUE"))
                                                {
                                                    bResult = true;
                                                }
                                                else
                                                {
                                                    bResult = false;
                                                }
                                                break;
                                            // If condition 1 is neither AND nor OR, the seed is
                                            // not set and bResult keeps the value
                                            // ValidateCondition gave the last condition iterated.
                                            default:
                                                break;
                                        }
                                    }

                                    // A link is applied only when both sequence numbers exist.
                                    // With numbering 1, 2, 5, the steps at i=2, 3 and 4 are
                                    // skipped, and the loop stops at iCount-1, so condition 5 is
                                    // never folded in.
                                    if ((ExpTypes.Contains(i) == true) && (ExpTypes.Contains(i + 1) == true))
                                    {
                                        ExpressionType = ExpTypes[i].ToString();
                                        switch (ExpressionType.ToUpper())
                                        {
                                            case "AND":
                                                if ((bResult == true) && (ResTypes[i + 1].ToString().ToUpper() == "TRUE"))
                                                {
                                                    bResult = true;
                                                }
                                                else
                                                {
                                                    bResult = false;
                                                }
                                                break;
                                            case "OR":
                                                // OR becomes true once the running result or the
                                                // next condition is true, and otherwise stays false.
                                                // Once true, it remains true for this step.
                                                if ((bResult == false) && (ResTypes[i + 1].ToString().ToUpper() == "TRUE"))
                                                {
                                                    bResult = true;
                                                }
                                                else if (bResult == true)
                                                {
                                                    bResult = true;
                                                }
                                                else
                                                {
                                                    bResult = false;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With one condition its own result stands. The break on false
                                // matters only if more conditions were present. With no CONDITION
                                // element the loop body never runs, and bResult keeps the value
                                // left by the previous transition.
                                while (ConditionIterator.MoveNext())
                                {
                                    Condition = ConditionIterator.Current;
                                    bResult = ValidateCondition(ActivityID, Condition, Root_InputProcessDoc);
                                    if (bResult == false)
                                    {
                                        bResult = false;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A transition without a condition block is unconditional and passes.
                            // Because results are overwritten, it can still replace a false from
                            // an earlier transition.
                            bResult = true;
                        }
                    }
                }
            }
            // A false result, including the case of no incoming transitions, leads
            // CheckTRCondition to report the activity as not ready.
            return bResult;
        }

        /// <summary>
        /// Tests one CONDITION against live data. It maps SCHEMAID to a field through the process's
        /// relationship and facet type, reads that field's current value for this workflow process,
        /// and compares it with CONDITIONVALUE using OPERATOR and the field's type. Any missing
        /// piece, any service error message, an unknown operator or an unsupported field type
        /// leaves the result false. Conversion failures are not caught and reach the caller as
        /// exceptions.
        /// </summary>
        private bool ValidateCondition(string ActivityID, XPathNavigator Condition, XPathNavigator Root_InputProcessDoc)
        {
            string ErrorMessage = null;
            string SchemaID = null;
            string RelationshipName = null;
            string OutputMessage = null;
            string TransisitonCondExpr = null;
            string FieldName = null;
            string FieldType = null;
            string WFProcessID = null;
            string ComparingValue = null;
            string Operator = null;            
            string[] ConValues = null;
            string StrConValues1 = null;
            string StrConValues2 = null;
            string HierarchyOutputData = null;
            bool bResult = false;

            StringBuilder strBuilder = null;
            StringBuilder XPathStringBuilder = null;

            StringReader InputStringReader = null;
            XPathDocument InputRelationshipXML = null;
            XPathDocument InputFacetTypeXML = null;
            XPathDocument XmlDocInput = null;            
            XPathNavigator Condition_SchemaIDNode = null;
            XPathNavigator InputProcessInformation_RDFRelNode = null;
            XPathNavigator RelationshipNode = null;
            XPathNavigator RelationshipTypeNode = null;
            XPathNavigator RelationshipFacetTypIDNode = null;
            XPathNavigator RelationshipFacetTypeNode = null;
            XPathNavigator RelationshipContainsTypeIDNode = null;
            XPathNavigator FacetTypeNavigator = null;
            XPathNavigator FieldNameNode = null;

            XPathNavigator ReturnNode = null;
            XPathNavigator Root_ProcessInformationNode = null;

            OMInterface objOMInterface = null;

            strBuilder = new StringBuilder();
            // The interface is built from the user, language and tenant settings of this instance,
            // so the hierarchical search runs in that user's and tenant's context.
            objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);

            // Only a non-empty SCHEMAID makes a condition testable. When it is present, OPERATOR
            // and CONDITIONVALUE must also exist, or reading Value on null throws
            // NullReferenceException.
            Condition_SchemaIDNode = Condition.SelectSingleNode("SCHEMAID");
            if ((Condition_SchemaIDNode != null) && (!string.IsNullOrEmpty(Condition_SchemaIDNode.Value)))
            {
                SchemaID = Condition_SchemaIDNode.Value;
                Operator = Condition.SelectSingleNode("OPERATOR").Value;
                ComparingValue = Condition.SelectSingleNode("CONDITIONVALUE").Value;
            }

            if (SchemaID != null)
            {
                // The relationship name comes from the first PROCESS_INFORMATION element in the
                // input document. The same name is used both to read the relationship type and as
                // the RELATIONSHIP in the search request.
                Root_ProcessInformationNode = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_INFORMATION");
                if ((Root_ProcessInformationNode != null) && (Root_ProcessInformationNode.HasChildren))
                {
                    InputProcessInformation_RDFRelNode = Root_ProcessInformationNode.SelectSingleNode("RDFRELATIONSHIPNAME");
                    if ((InputProcessInformation_RDFRelNode != null) && (!string.IsNullOrEmpty(InputProcessInformation_RDFRelNode.Value)))
                    {
                        RelationshipName = InputProcessInformation_RDFRelNode.Value;
                        // GetTypeDetails signals success with a null return and delivers the XML
                        // in OutputMessage. Any non-null message ends the evaluation with false.
                        ErrorMessage = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelationshipName, out OutputMessage);
                        if (ErrorMessage == null)
                        {
                            InputStringReader = new StringReader(OutputMessage);
                            InputRelationshipXML = new XPathDocument(InputStringReader);
                            RelationshipNode = InputRelationshipXML.CreateNavigator();
                            RelationshipTypeNode = RelationshipNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                            RelationshipFacetTypIDNode = RelationshipNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                            RelationshipFacetTypeNode = RelationshipNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                            RelationshipContainsTypeIDNode = RelationshipNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

                            // The facet type that holds the condition's field is taken from the
                            // relationship's CONTAINERTYPEID. Without that ID the evaluation ends
                            // with false.
                            if ((RelationshipFacetTypIDNode != null) && (!string.IsNullOrEmpty(RelationshipFacetTypIDNode.Value)))
                            {

                                ErrorMessage = GetTypeDetails("FACETTYPE", "READBYID", "FACETTYPEID", RelationshipFacetTypIDNode.Value, out OutputMessage);
                                if (ErrorMessage == null)
                                {
                                    InputStringReader = new StringReader(OutputMessage);
                                    InputFacetTypeXML = new XPathDocument(InputStringReader);
                                    FacetTypeNavigator = InputFacetTypeXML.CreateNavigator();
                                    // SchemaID is placed unquoted, so XPath compares the text node
                                    // with it as a number. A stored SCHEMAID of "012" therefore
                                    // matches a condition value of 12, and only the first matching
                                    // FIELD is used.
                                    ReturnNode = FacetTypeNavigator.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[SCHEMAID/text() = " + SchemaID + "]");
                                    if (ReturnNode != null)
                                    {
                                        FieldName = ReturnNode.SelectSingleNode("FIELDNAME").Value;
                                        FieldType = ReturnNode.SelectSingleNode("FIELDTYPE").Value;
                                        // WORKFLOWPROCESSID is read as a direct child of the
                                        // navigator passed in, unlike the descendant lookups
                                        // above, so the caller's navigator position matters. A
                                        // missing node throws NullReferenceException.
                                        WFProcessID = Root_InputProcessDoc.SelectSingleNode("WORKFLOWPROCESSID").Value;

                                        XPathStringBuilder = new StringBuilder();
                                        // Builds a search request for the workflow process entity
                                        // through the named relationship, filtered on
                                        // WORKFLOWPROCESSID equal to this process. Placeholder {0}
                                        // takes the relationship name and {1} the process ID, both
                                        // inserted as raw text.
                                        XPathStringBuilder.AppendFormat("<SEARCH>\r\n\t                                                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t                                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                                                        <TARGETENTITY>\r\n\t\t                                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n\t\t                                                                        <SELECTLIST>\r\n\t\t\t                                                                        <EXPRESSION>\r\n\t\t\t\t                                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t\t                                                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t\t                                                                        </EXPRESSION>\r\n\t\t                                                                        </SELECTLIST>\r\n\t\t                                                                        <RELATIONSHIP NAME='{0}'/>\r\n\t\t                                                                        <FILTERLIST>\r\n\t\t\t                                                                        <FILTER>\r\n\t\t\t\t                                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t                                                                        <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                                                        <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n\t\t\t\t                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                                                        <FILTERID>1</FILTERID>\r\n\t\t\t                                                                        </FILTER>\r\n\t\t                                                                        </FILTERLIST>\r\n\t                                                                        </TARGETENTITY>\r\n                                                                        </SEARCH>", RelationshipName, WFProcessID);
                                        // HierarchyOutputData is filled through ref. As with
                                        // GetTypeDetails, a null return means success, and
                                        // anything else yields false.
                                        ErrorMessage = objOMInterface.GetHierarchialData(XPathStringBuilder.ToString(), ref HierarchyOutputData);
                                        if (ErrorMessage == null)
                                        {
                                            InputStringReader = new StringReader(HierarchyOutputData);
                                            XmlDocInput = new XPathDocument(InputStringReader);
                                            RelationshipNode = XmlDocInput.CreateNavigator();
                                            // FieldName is used as an element name under
                                            // descendant::, so only the first element with that
                                            // name anywhere in the result is compared. An empty or
                                            // missing value yields false.
                                            strBuilder.AppendFormat("descendant::{0}", FieldName);
                                            FieldNameNode = RelationshipNode.SelectSingleNode(strBuilder.ToString());
                                            if ((FieldNameNode != null) && (!string.IsNullOrEmpty(FieldNameNode.Value)))
                                            {
                                                TransisitonCondExpr = FieldNameNode.Value;
                                                // Operator names must match these spellings exactly
                                                // after upper-casing. Any other operator leaves
                                                // bResult false. Within each operator, a field type
                                                // not listed under it also gives false.
                                                switch (Operator.ToUpper())
                                                {
                                                    case "EQUAL_TO":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) == Convert.ToInt32(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) == Convert.ToDouble(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) == Convert.ToDateTime(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "STRING":
                                                                // string.Equals is ordinal and case-sensitive, so
                                                                // "Open" does not equal "open".
                                                                if (TransisitonCondExpr.Equals(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "BOOLEAN":
                                                                // Convert.ToBoolean accepts only "True" or "False"
                                                                // in any case, with surrounding white space allowed.
                                                                // Any other text, such as "1", throws
                                                                // FormatException.
                                                                if (Convert.ToBoolean(TransisitonCondExpr) == Convert.ToBoolean(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    case "NOT_EQUAL_TO":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) != Convert.ToInt32(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) != Convert.ToDouble(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) != Convert.ToDateTime(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "STRING":
                                                                if (!(TransisitonCondExpr.Equals(ComparingValue)))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "BOOLEAN":
                                                                if (Convert.ToBoolean(TransisitonCondExpr) != Convert.ToBoolean(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    // The ordering operators handle only INTEGER, FLOAT
                                                    // and DATETIME. A STRING or BOOLEAN field with them
                                                    // gives false.
                                                    case "LESS_THAN":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) < Convert.ToInt32(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) < Convert.ToDouble(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) < Convert.ToDateTime(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    // The stored operator must use this exact spelling,
                                                    // GRETAR_THAN, to be recognised. The same holds for
                                                    // GRETAR_THAN_EQUAL_TO.
                                                    case "GRETAR_THAN":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) > Convert.ToInt32(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) > Convert.ToDouble(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) > Convert.ToDateTime(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    case "LESS_THAN_EQUAL_TO":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) <= Convert.ToInt32(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) <= Convert.ToDouble(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) <= Convert.ToDateTime(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    case "GRETAR_THAN_EQUAL_TO":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) >= Convert.ToInt32(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) >= Convert.ToDouble(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) >= Convert.ToDateTime(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    case "BETWEEN":
                                                        // CONDITIONVALUE holds both bounds separated by
                                                        // $AND$, and both bounds are inclusive. For example,
                                                        // "10$AND$20" splits into "10" and "20", so 10, 15
                                                        // and 20 pass and 21 fails. A value without the
                                                        // separator yields a single entry, and ConValues[1]
                                                        // then throws IndexOutOfRangeException.
                                                        ConValues = ComparingValue.Split(new string[] { "$AND$" }, 2, StringSplitOptions.RemoveEmptyEntries);
                                                        StrConValues1 = ConValues[0];
                                                        StrConValues2 = ConValues[1];
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(TransisitonCondExpr) >= Convert.ToInt32(StrConValues1)
                                                                    && Convert.ToInt32(TransisitonCondExpr) <= Convert.ToInt32(StrConValues2))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "FLOAT":
                                                                if (Convert.ToDouble(TransisitonCondExpr) >= Convert.ToDouble(StrConValues1)
                                                                    && Convert.ToDouble(TransisitonCondExpr) <= Convert.ToDouble(StrConValues2))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(TransisitonCondExpr) >= Convert.ToDateTime(StrConValues1)
                                                                    && Convert.ToDateTime(TransisitonCondExpr) <= Convert.ToDateTime(StrConValues2))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    // LIKE on a STRING field is an exact, case-sensitive
                                                    // match, the same as EQUAL_TO. Characters in
                                                    // CONDITIONVALUE get no pattern meaning.
                                                    case "LIKE":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "STRING":
                                                                if(TransisitonCondExpr.Equals(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;
                                                    // CONTAINS is an ordinal, case-sensitive substring
                                                    // test. For example, "Approved by manager" contains
                                                    // "manager" but not "Manager".
                                                    case "CONTAINS":
                                                        switch (FieldType.ToUpper())
                                                        {
                                                            case "STRING":
                                                                if (TransisitonCondExpr.Contains(ComparingValue))
                                                                {
                                                                    bResult = true;
                                                                }
                                                                break;

                                                        }
                                                        break;

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every path that does not reach a successful comparison returns the initial false.
            return bResult;
        }

        /// <summary>
        /// Returns true only when the activity's STARTACTIVITY element reads TRUE in any letter
        /// case. A missing or empty element, or any other value, returns false.
        /// </summary>
        private bool CheckStarActivity(XPathNavigator ActivityNode)
        {
            XPathNavigator TRConditionNode = null;

            TRConditionNode = ActivityNode.SelectSingleNode("STARTACTIVITY");
            if ((TRConditionNode != null) && (!string.IsNullOrEmpty(TRConditionNode.Value)))
            {
                if (TRConditionNode.Value.ToUpper() == "TRUE")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reports whether the activity is implemented as a subflow and, if so, passes out the
        /// linked process's ID and status. Both out values are assigned on every path and are null
        /// whenever the result is false. This happens when IMPLEMENTATIONTYPE is missing or is not
        /// SUBFLOW, or when SUBFLOWACTIVITY/WORKFLOWPROCESS is missing or has no children.
        /// </summary>
        private bool CheckWhetherSubflowActivity(XPathNavigator ActivityNode, out string SubFlowProcessID, out string SubFlowProcessStatus)
        {
            XPathNavigator ActivityImplementTypeNode = null;
            XPathNavigator SubflowProcessNode = null;

            string ActivityImplementType = null;

            ActivityImplementTypeNode = ActivityNode.SelectSingleNode("IMPLEMENTATIONTYPE");
            if ((ActivityImplementTypeNode != null) && (!string.IsNullOrEmpty(ActivityImplementTypeNode.Value)))
            {
                ActivityImplementType = ActivityImplementTypeNode.Value;
                if (ActivityImplementType.ToUpper() == "SUBFLOW")
                {
                    // The subflow counts only when the embedded WORKFLOWPROCESS element has
                    // content. An empty element is treated the same as a non-subflow activity.
                    SubflowProcessNode = ActivityNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                    if ((SubflowProcessNode != null) && (SubflowProcessNode.HasChildren))
                    {
                        // WORKFLOWPROCESSID and STATUS must both exist under the subflow process.
                        // If either is missing, Value on null throws NullReferenceException
                        // instead of returning false.
                        SubFlowProcessID = SubflowProcessNode.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        SubFlowProcessStatus = SubflowProcessNode.SelectSingleNode("STATUS").Value;
                        return true;
                    }
                    else
                    {
                        SubFlowProcessID = null;
                        SubFlowProcessStatus = null;
                        return false;
                    }
                }
                else
                {
                    SubFlowProcessID = null;
                    SubFlowProcessStatus = null;
                    return false;
                }
            }
            else
            {
                SubFlowProcessID = null;
                SubFlowProcessStatus = null;
                return false;
            }
        }                        
    }
}
