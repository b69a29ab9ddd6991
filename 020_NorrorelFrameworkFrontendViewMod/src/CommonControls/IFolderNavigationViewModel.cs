/*
 * Describes a disposable folder-navigation view model over TList list objects that also handles
 * EntityNotification and NorrorelWorkingDatasetKey messages through Caliburn.Micro's IHandle.
 * Check states flow both ways: callers push changes by entity id, and the settable
 * EntityCheckStateChanged callback sends changed ids and their new state outward.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

public interface IFolderNavigationViewModel<TList> : IHandle<EntityNotification>, IHandle<NorrorelWorkingDatasetKey>, IDisposable where TList : class, IListObject
{
    bool IsMultiSelect { get; }
    bool IsSelectionsEnabled { get; }

    bool IsHierarchicalEnabled { get; }

    void SetParentConductor(INorrorelViewModel vm);
    void ClearSelection();
    Task UpdateNavigationCheckStates(IReadOnlyCollection<int> changedEntityIds, bool selected);
    Func<List<int>, bool, Task> EntityCheckStateChanged { get; set; }
    /// <summary>
    /// The selection values default to null, so a caller may repopulate from the filtered entities
    /// alone.
    /// </summary>
    Task Repopulate(IList<TList> filteredEntities, IEnumerable<SelectionValue<TList>> filteredEntitySelectionValues = null);
    bool RootFolderIsChecked { get; }
    void SetCurrentHierarchical(string domainKey);
    void SelectRootFolder();
    void SelectFolders();
    void SetAskReasonForChange(bool askReasonForChange);
}
