/*
 * Describes an entity-selection view model over TList list objects that keeps one selected item
 * and an observable collection of selected items. It exposes its folder navigation and lets
 * callers set check states by entity id, filter, repopulate and save the selection to user
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

public interface ISelectEntityViewModel<TList> : IViewModelWithSelectedItem where TList : class, IListObject
{
    NorrorelObservableCollection<TList> SelectedItems { get; }
    /// <summary>
    /// Hides the base interface's SelectedItem with a member typed as TList.
    /// </summary>
    new TList SelectedItem { get; }
    Action<TList> OnItemSelected { set; }
    Func<Task> EntitySelectionUpdated { set; }
    List<TList> Entities { get; }
    IFolderNavigationViewModel<TList> FolderNavigation { get; }
    Task ApplyCheckedStateForSelection(IReadOnlyCollection<int> selection);
    void ClearSelection();
    void ApplyFilter(NorrorelFilter<TList> filter);
    bool VerifyCheckedStateForSelection(IEnumerable<int> idsToVerify);
    void Repopulate(List<TList> entities);
    void SaveSelectionInUserSettings();
}
