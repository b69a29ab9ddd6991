/*
 * Exposes the selected tab, per-tab error flags, and each tab's field names.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHasTabIndexValidation
{
    int SelectedTabIndex { get; }

    bool[] TabErrors { get; }

    List<string> GetFieldsOnTab(int tabIndex);
}
