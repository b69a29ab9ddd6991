/*
 * Tracks which empty-state view a grid shows when it has no rows, using a name-keyed dictionary of
 * state DTOs, the current DTO and a callback that picks it. The static factories register either
 * only Empty and NoResults or all default states, then fill each DTO's title and description
 * through WithPropertiesForState. The callback receives the grid context and whether filters are
 * active, then calls UpdateState on the context's manager. UpdateState looks up the DTO by state
 * name and copies that state's hold flag. While HoldCurrentState is true, both supplied callbacks
 * leave the current state alone, and the setters raise PropertyChanged only on a real change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Annotations;
using JetBrains.Annotations;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;

namespace Norrorel.Framework.Frontend.Classes.Grid.EmptyStates
{
    public class NorrorelGridControlEmptyStatesManager : IManageGridControlEmptyStates
    {
        /// <summary>
        /// Keyed by NorrorelViewEmptyState.Name; Dictionary.Add in the factories throws if two
        /// registered states share a name.
        /// </summary>
        private Dictionary<string, IEmptyStateViewDto> possibleStates = new Dictionary<string, IEmptyStateViewDto>();

        private IEmptyStateViewDto? currentState;
        /// <summary>
        /// Takes the grid context and whether grid filters are active, and is expected to settle
        /// CurrentState through UpdateState.
        /// </summary>
        private Action<INorrorelGridContext, bool> determineCurrentState;
        private bool holdCurrentState;
        private EEmptyStatesViewSize viewSize;

        /// <summary>
        ///     Use this function instead of having to create a lambda by calling NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback
        /// </summary>
        public static NorrorelGridControlEmptyStatesManager WithAllDefaultStatesAndPermissionCheck(bool hasPermission)
        {
            // The lambda captures hasPermission, so the permission result stays fixed for this
            // manager unless DetermineCurrentState is replaced.
            return WithAllDefaultStatesConfigured(
                (ctx, gridFiltersActive) => DetermineEntityGridCurrentEmptyStateCallback(ctx, gridFiltersActive, hasPermission),
                viewSize: EEmptyStatesViewSize.Large
            );
        }

        /// <summary>
        /// Registers only Empty and NoResults. Without a callback it falls back to the non-entity
        /// callback, which never picks Blocked.
        /// </summary>
        public static NorrorelGridControlEmptyStatesManager WithOnlyEmptyAndNoResultState(Action<INorrorelGridContext, bool>? determineCurrentStateCallback = null, EEmptyStatesViewSize viewSize = EEmptyStatesViewSize.Large, NorrorelTranslateToken customNoResultsToken = null)
        {
            var result = new NorrorelGridControlEmptyStatesManager {ViewSize = viewSize};
            result.DetermineCurrentState = determineCurrentStateCallback ?? DetermineNonEntityGridCurrentEmptyStateCallback;
            var allDefaults = new List<NorrorelViewEmptyState>
            {
                NorrorelViewEmptyState.Empty,
                NorrorelViewEmptyState.NoResults,
            };
            foreach (var currentViewState in allDefaults)
            {
                var dto = new EmptyStateViewDto
                {
                    EmptyState = currentViewState,
                    Image = currentViewState.Image
                };
                result.PossibleStates.Add(currentViewState.Name, dto);
            }

            // With a custom no-results token, that token becomes the NoResults title and the
            // description is the Empty token. Without one, the title is NoResults and the
            // description is AdaptYourFilter.
            return result
                .WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, NorrorelTranslateToken.NoGridItems,
                    NorrorelTranslateToken.Empty)
                .WithPropertiesForState(NorrorelViewEmptyState.NoResults.Name, customNoResultsToken ?? NorrorelTranslateToken.NoResults,
                    customNoResultsToken == null ? NorrorelTranslateToken.AdaptYourFilter : NorrorelTranslateToken.Empty);
        }

        /// <summary>
        /// Registers every state returned by GetAllDefault, then sets titles and descriptions for
        /// Empty, Blocked, NoResults and Error. The caller's callback is used exactly as given.
        /// </summary>
        public static NorrorelGridControlEmptyStatesManager WithAllDefaultStatesConfigured(Action<INorrorelGridContext, bool> determineCurrentStateCallback,
            EEmptyStatesViewSize viewSize = EEmptyStatesViewSize.Large)
        {
            var result = new NorrorelGridControlEmptyStatesManager {ViewSize = viewSize};
            result.DetermineCurrentState = determineCurrentStateCallback;
            var allDefaults = NorrorelViewEmptyState.GetAllDefault();
            foreach (var currentViewState in allDefaults)
            {
                var dto = new EmptyStateViewDto
                {
                    EmptyState = currentViewState,
                    Image = currentViewState.Image
                };
                result.PossibleStates.Add(currentViewState.Name, dto);
            }

            return result
                .WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, NorrorelTranslateToken.NoGridItems,
                    NorrorelTranslateToken.Empty)

                .WithPropertiesForState(NorrorelViewEmptyState.Blocked.Name, NorrorelTranslateToken.ContentBlocked,
                    NorrorelTranslateToken.NoPermissionForContent)

                .WithPropertiesForState(NorrorelViewEmptyState.NoResults.Name, NorrorelTranslateToken.NoResults,
                    NorrorelTranslateToken.AdaptYourFilter)

                .WithPropertiesForState(NorrorelViewEmptyState.Error.Name, NorrorelTranslateToken.Error,
                    NorrorelTranslateToken.Empty);
        }

        #region PropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public Dictionary<string, IEmptyStateViewDto> PossibleStates
        {
            get => possibleStates;
            set
            {
                // Dictionary does not override Equals, so only assigning the same instance skips
                // the notification.
                if (Equals(possibleStates, value))
                {
                    return;
                }

                possibleStates = value;
                OnPropertyChanged(nameof(PossibleStates));
            }
        }

        public IEmptyStateViewDto? CurrentState
        {
            get => currentState;
            set
            {
                if (Equals(currentState, value))
                {
                    return;
                }

                currentState = value;
                OnPropertyChanged(nameof(CurrentState));
            }
        }

        public Action<INorrorelGridContext, bool> DetermineCurrentState
        {
            get => determineCurrentState;
            set
            {
                // Delegate equality compares target and method, so assigning a delegate to the
                // same method on the same target raises no notification.
                if (Equals(determineCurrentState, value))
                {
                    return;
                }

                determineCurrentState = value;
                OnPropertyChanged(nameof(DetermineCurrentState));
            }
        }

        public bool HoldCurrentState
        {
            get => holdCurrentState;
            set
            {
                if (holdCurrentState == value)
                {
                    return;
                }

                holdCurrentState = value;
                // CallerMemberName supplies "HoldCurrentState" as the property name.
                OnPropertyChanged();
            }
        }

        public EEmptyStatesViewSize ViewSize
        {
            get => viewSize;
            set
            {
                if (viewSize == value)
                {
                    return;
                }

                viewSize = value;
                OnPropertyChanged();
            }
        }

        #region methods

        /// <summary>
        ///     Updates to the PossibleState with the matching GridState.
        ///     This should be used to change the current state in the <see cref="DetermineCurrentState" />> callback method.
        ///     This will be called by the view when the data is loaded and on change of anything that triggers a reload of the grid data.
        /// </summary>
        public void UpdateState(NorrorelViewEmptyState state)
        {
            // The DTO comes from PossibleStates, so only a state registered by a factory or added
            // to the dictionary can become current.
            this.CurrentState = possibleStates.GetValueForKey(state?.Name);

            // Copies the chosen state's own hold flag. With no current state it resets to false,
            // which lets the callbacks pick again.
            this.HoldCurrentState = this.CurrentState?.EmptyState.HoldCurrentState ?? false;
        }

        /// <summary>
        /// Overwrites all three display fields of a registered DTO, including Buttons, which
        /// becomes null when omitted. Returns this so calls can be chained.
        /// </summary>
        public NorrorelGridControlEmptyStatesManager WithPropertiesForState(string stateName, NorrorelTranslateToken title,
            NorrorelTranslateToken description, List<DialogButton>? buttons = null)
        {
            var dto = PossibleStates.GetValueForKey(stateName);
            dto.Title = title;
            dto.Description = description;
            dto.Buttons = buttons;
            return this;
        }

        /// <summary>
        ///     Use this method instead of creating your own to be notified if this get's changed
        /// </summary>
        public static void DetermineEntityGridCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive, bool hasPermission)
        {
            //Skip settings the state, already set an otherwise configured state since we can't determine the state anymore because empty states are rendered as a seperate view. Important to check to not skip resetting the state on a new view
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                // A held state is kept on every reload; only an UpdateState call from elsewhere,
                // or setting HoldCurrentState to false, releases it.
                return;
            }

            //First check if the user has any permission to view this content
            if (!hasPermission)
            {
                // Permission is tested before filters: with hasPermission false and filters
                // active, the result is Blocked, not NoResults.
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            //No result for current filter
            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            // Reached only when permission is granted and no filters are active.
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        ///     Use this method instead of creating your own to be notified if this get's changed
        /// </summary>
        public static void DetermineNonEntityGridCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            // Follows the same order as the entity callback without the permission step, so
            // Blocked is never chosen here.
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            //No result for current filter
            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        #endregion
    }
}
