/*
 * Manages a grid's empty-state views: named candidate states, the current one, a size and a hold
 * switch. It raises property-change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;

namespace Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;

public interface IManageGridControlEmptyStates : INotifyPropertyChanged
{
    Dictionary<string, IEmptyStateViewDto> PossibleStates { get; set; }
    IEmptyStateViewDto CurrentState { get; set; }
    /// <summary>
    /// Receives the grid context and a bool; the bool's meaning is not named by the signature.
    /// </summary>
    Action<INorrorelGridContext, bool> DetermineCurrentState { get; set; }
    void UpdateState(NorrorelViewEmptyState state);
    /// <summary>
    /// stateName is a string, the same key type as PossibleStates. The method returns the concrete
    /// manager for chaining, and buttons default to null.
    /// </summary>
    NorrorelGridControlEmptyStatesManager WithPropertiesForState(string stateName, NorrorelTranslateToken title, NorrorelTranslateToken description, List<DialogButton> buttons = null);

    bool HoldCurrentState { get; set; }
    
    EEmptyStatesViewSize ViewSize { get; set; }
}
