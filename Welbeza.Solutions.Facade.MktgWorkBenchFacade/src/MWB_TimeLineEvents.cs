namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <summary>
    /// What changed on a project, deliverable or task; UpdateTask, UpdateDeliverable and UpdateProject
    /// recalculate the timeline for it.
    /// </summary>
    public enum MWB_TimeLineEvents
    {
        None,
        ProcessUpdateEvent,
        Approve,
        CANCEL,
        ADD_WORKERS,
        ActivityStepUpdated,
        StepDurationUpdated,
        DiscussionEnded,
        PredecessorAdded,
        PredecessorAdded_StartOnEntry,
        PredecessorRemoved_StartOnEntry
    }
}
