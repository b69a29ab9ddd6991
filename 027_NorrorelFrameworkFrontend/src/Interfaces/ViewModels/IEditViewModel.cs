/*
 * Composes what an entity editing screen needs: entity management, saving, closing, refreshing, a
 * button bar, window settings and header context. It adds a settable view-only mode and the domain
 * type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IEditViewModel : INorrorelViewModel,
    IManagesEntity,
    ICanSaveAndClose,
    ICanClose,
    ICanRefreshData,
    IHasButtonBar,
    IHasButtonBarAutomationID,
    IHasWindowUserSetting,
    IHasHeaderFormContext
{
    bool IsViewMode { get; set; }
    NorrorelDomainType DomainType { get; }
}
