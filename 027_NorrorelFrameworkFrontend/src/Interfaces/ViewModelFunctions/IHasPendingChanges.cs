namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// Screens that can hold edits not yet stored, so closing or navigating away can first ask the user
/// whether to keep them.
/// </summary>
public interface IHasPendingChanges
{
    /// <summary>
    /// Check if this screen has pending changes that are not yet persisted to the database
    /// </summary>
    Task<bool> HasPendingChanges();

    /// <summary>
    /// Handle the chased from this screen. Start by query the user if the changes that are not persisted should
    /// be persisted or not
    /// </summary>
    /// <param name="confirmAction">If the user click on Yes write in the dialog then these action will excecute (optional)</param>
    /// <param name="denyAction">If the user click on No write in the dialog then these action will excecute (optional), but not other than the - 
    /// stored functionality</param>
    Task<bool> HandlePendingChanges(Func<Task> confirmAction = null,
        Func<Task> denyAction = null);
}
