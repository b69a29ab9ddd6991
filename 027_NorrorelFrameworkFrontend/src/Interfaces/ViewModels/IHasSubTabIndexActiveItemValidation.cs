namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

/// <summary>
/// Can be used to check if sub validation is ok during the check of the active sub Tab selected.
/// </summary>
public interface IHasSubTabIndexActiveItemValidation
{
    /// <summary>
    /// The previous index lets validation check the sub tab the user has just left.
    /// </summary>
    public int SelectedSubTabIndex { get; }
    public int PreviousSelectedSubTabIndex { get; }
    /// <summary>
    /// One flag per sub tab, indexed the same way as GetFieldsOnSubTab.
    /// </summary>
    public bool[] TabErrors { get; }
    List<string> GetFieldsOnSubTab(int subTabIndex);
}
