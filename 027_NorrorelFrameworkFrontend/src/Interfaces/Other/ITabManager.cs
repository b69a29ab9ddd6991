/*
 * Tracks docked tabs, held as Caliburn.Micro screens, and popped-out view models. It finds edit
 * tabs by entity type and id, and opens, closes, pops out and pops back in tabs. Two events report
 * a closed tab and a change in whether detail screens are open. Each lookup has a generic and a
 * Type-based overload.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Caliburn.Micro;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.Interfaces.Other;

public interface ITabManager
{
    IList<INorrorelViewModel> PoppedOutTabs { get; }
    IList<IScreen> Tabs { get; }

    bool AreDetailScreensOpen { get; }

    event EventHandler<TabClosedEventArgs> TabClosed;
    event Action DetailScreensStateChanged;
    INorrorelViewModel GetEditTab<T>(int id) where T : IDomainObject;
    INorrorelViewModel GetEditTab(Type type, int id);
    INorrorelViewModel GetPoppedOutTab<T>(int id) where T : IDomainObject;
    INorrorelViewModel GetPoppedOutTab(Type type, int id);

    Task ActivatePoppedOutTab(INorrorelViewModel vm);
    /// <summary>
    /// When no type and id are given, id is int.MinValue rather than a real entity id.
    /// </summary>
    Task OpenTab(INorrorelViewModel vm, NorrorelDomainType type = null, int id = int.MinValue);
    Task CloseTab(INorrorelViewModel vm);
    Task CloseOtherTabs(INorrorelViewModel vm);
    Task CloseAll();
    Task CloseAllTabs();
    Task CloseAllPoppedOutTabs();
    /// <summary>
    /// Takes the command builder as an argument to build the default buttons for the given tab.
    /// </summary>
    IList<NorrorelMenuItem> CreateDefaultTabButtons(INorrorelViewModel vm, ICommandBuilder commandBuilder);
    Task TryCloseContainer();
    Task TabWasClosed(INorrorelViewModel vm);
    Task WaitForClosingTabs();
    void PopOut(INorrorelViewModel vm);
    void PopIn(INorrorelViewModel vm);
    void UpdateConcurrentTab(INorrorelViewModel vm, int updatedId);
    bool IsEntityOpen<T>(int id) where T : IDomainObject;
}
