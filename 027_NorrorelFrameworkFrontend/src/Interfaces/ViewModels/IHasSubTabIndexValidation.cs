/*
 * Exposes sub-tab error flags as a jagged array, and fields by tab and sub-tab index.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHasSubTabIndexValidation
{
    int SelectedSubTabIndex { get; }

    bool[][] SubTabErrors { get; }

    List<string> GetFieldsOnSubTab(int tabIndex,
        int subTabIndex);
}
