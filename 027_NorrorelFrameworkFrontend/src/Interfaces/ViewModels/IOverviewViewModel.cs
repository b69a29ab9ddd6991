/*
 * Composes the contracts of an overview screen for one domain type: a button bar, access
 * properties, and creating, editing, viewing, copying, deleting and refreshing entities. It adds a
 * settable, nullable current folder, root folder selection, reloading of control user settings,
 * and reading the grid's selected list objects.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IOverviewViewModel : INorrorelViewModel,
    IHasButtonBar,
    ICanCreateNew,
    ICanEdit,
    ICanEditEntity,
    ICanDelete,
    ICanRefreshData,
    ICanCopy,
    IHasAccessProperties,
    IHasButtonBarAutomationID,
    ICanOpenViewMode
{
    IFolder? CurrentFolder { get; set; }
    NorrorelDomainType DomainType { get; }
    void RefreshControlUserSettings();

    /// <summary>
    /// Gets all selected entities in the overview grid for this domain overview. 
    /// </summary>
    List<IListObject> GetSelectedListObjects();

    void SelectRootFolder();
}
