/*
 * Manages a list view's empty states. Unlike the grid manager, DetermineCurrentState takes no
 * arguments and there is no WithPropertiesForState builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;

namespace Norrorel.Framework.Frontend.Classes.ListView.EmptyStates;

public interface IManageListViewEmptyStates : INotifyPropertyChanged
{
    Dictionary<string, IEmptyStateViewDto> PossibleStates { get; set; }
    IEmptyStateViewDto CurrentState { get; set; }
    Action DetermineCurrentState { get; set; }
    void UpdateState(NorrorelViewEmptyState state);

    bool HoldCurrentState { get; set; }
    
    EEmptyStatesViewSize ViewSize { get; set; }
}
