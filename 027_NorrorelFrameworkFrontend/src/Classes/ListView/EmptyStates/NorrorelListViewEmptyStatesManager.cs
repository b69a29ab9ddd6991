/*
 * Keeps a name-keyed table of empty-state view descriptions for a list view and records which one
 * is current. The static factory fills the table from NorrorelViewEmptyState.GetAllDefault. It
 * then chains WithPropertiesForState to give the Empty, Blocked, NoResults and Error states their
 * title and description tokens. UpdateState picks the current entry by state name and copies that
 * state's hold flag. DetermineCurrentState is only stored here, and this class never invokes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using PropertyChanged;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Annotations;
using JetBrains.Annotations;

namespace Norrorel.Framework.Frontend.Classes.ListView.EmptyStates
{
    public class NorrorelListViewEmptyStatesManager : IManageListViewEmptyStates, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Keyed by state name. Dictionary.Add in the factory throws ArgumentException if two
        /// default states share a name.
        /// </summary>
        private Dictionary<string, IEmptyStateViewDto> _possibleStates = new Dictionary<string, IEmptyStateViewDto>();
        private IEmptyStateViewDto? _currentState;
        private Action? _determineCurrentState;
        private bool _holdCurrentState;
        private EEmptyStatesViewSize _viewSize;

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Dictionary<string, IEmptyStateViewDto> PossibleStates
        {
            get => _possibleStates;
            set => _possibleStates = value;
        }

        public IEmptyStateViewDto? CurrentState
        {
            get => _currentState;
            set => _currentState = value;
        }

        public Action? DetermineCurrentState
        {
            get => _determineCurrentState;
            set => _determineCurrentState = value;
        }

        public bool HoldCurrentState
        {
            get => _holdCurrentState;
            set => _holdCurrentState = value;
        }
        
        public EEmptyStatesViewSize ViewSize
        {
            get => _viewSize;
            set => _viewSize = value;
        }

        public void UpdateState(NorrorelViewEmptyState state)
        {
            CurrentState = PossibleStates.GetValueForKey(state?.Name);
            // This reads the entry chosen on the line above, so the two steps must stay in this
            // order. When no entry was found, the flag falls back to false.
            HoldCurrentState = CurrentState?.EmptyState.HoldCurrentState ?? false;
        }

        public static NorrorelListViewEmptyStatesManager WithAllDefaultStatesConfigured(Action? determineCurrentStateCallback, EEmptyStatesViewSize viewSize = EEmptyStatesViewSize.Small)
        {
            // ViewSize defaults to Small when the caller gives none.
            var listViewEmptyStatesManager = new NorrorelListViewEmptyStatesManager { ViewSize = viewSize };
            listViewEmptyStatesManager.DetermineCurrentState = determineCurrentStateCallback;
            foreach (var state in NorrorelViewEmptyState.GetAllDefault())
            {
                // Each default state is wrapped in a new dto that carries the state itself and a
                // copy of its image reference.
                var emptyState = new EmptyStateViewDto()
                {
                    EmptyState = state,
                    Image = state.Image
                };

                listViewEmptyStatesManager.PossibleStates.Add(state.Name, emptyState);
            }

            // Titles and descriptions are applied only after the table is filled, because
            // WithPropertiesForState looks entries up by name. Both Empty and Error use the Empty
            // token as their description, and no buttons are passed, so all four end up with null
            // Buttons.
            return listViewEmptyStatesManager
                .WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, NorrorelTranslateToken.NoGridItems, NorrorelTranslateToken.Empty)
                .WithPropertiesForState(NorrorelViewEmptyState.Blocked.Name, NorrorelTranslateToken.ContentBlocked, NorrorelTranslateToken.NoPermissionForContent)
                .WithPropertiesForState(NorrorelViewEmptyState.NoResults.Name, NorrorelTranslateToken.NoResults, NorrorelTranslateToken.AdaptYourFilter)
                .WithPropertiesForState(NorrorelViewEmptyState.Error.Name, NorrorelTranslateToken.Error, NorrorelTranslateToken.Empty);
        }

        public NorrorelListViewEmptyStatesManager WithPropertiesForState(string stateName, NorrorelTranslateToken title, NorrorelTranslateToken description, List<DialogButton>? buttons = null)
        {
            PossibleStates.GetValueForKey(stateName).Title = title;
            PossibleStates.GetValueForKey(stateName).Description = description;
            // Buttons defaults to null, so calling this again without buttons clears any buttons
            // set earlier for that state.
            PossibleStates.GetValueForKey(stateName).Buttons = buttons;

            return this;
        }
    }
}
