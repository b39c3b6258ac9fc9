/*
 * Lists experiment states; each unnumbered member continues from the member before it, so Opened
 * is 4 and Draft is 9.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public enum ExperimentStatus
    {
        Active = 0,
        Closed = 1,
        ApplicationLocked = 3,
        Opened,
        Running,
        New,
        SavedAs,
        Reserved = 2,
        NoStatus = 8,
        Draft,
        NotCompleted,
        SetupBeingEdited,
        UnderProcessing,
        Completed,
        DataReviewRequired,
        Default,
        Loaded,
        Ongoing,
        SetupCompleted
    }
}
