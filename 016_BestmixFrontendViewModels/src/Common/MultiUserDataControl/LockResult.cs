/*
 * Lock outcomes; the view-mode variant replaces cancelling with closing or viewing.
 */
namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;

public enum LockResult
{
    EntitiesLocked,
    CancelCurrentAction
}

public enum LockResultWithViewMode
{
    EntitiesLocked,
    CloseEditView,
    GoToViewMode
}
