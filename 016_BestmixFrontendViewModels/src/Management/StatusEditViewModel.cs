/*
 * Provides the edit form for a status entity and the grid of its per-action settings.
 * OnInitialized builds the settings grid once; its rows are read lazily from Settings, which
 * OnAfterEntityOpened rebuilds for each opened entity from all known actions merged with the
 * entity's saved settings. HasPendingChanges compares the enabled entries of that working
 * collection with the saved ones. On save, the default-version rule is checked first, then the
 * base checks, and only then is the working collection written back to the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class StatusEditViewModel : EditViewModelBase<Status>, IHasTabIndexValidation
    {
        #region enum

        /// <summary>
        /// Only this tab index is mapped to fields by GetFieldsOnTab; any other index yields an
        /// empty list.
        /// </summary>
        private const int TabIndexGeneral = 0;

        #endregion

        #region fields

        private int _selectedTabIndex;
        private INorrorelGridContext _settingsContext;
        private StatusSettingCollection _settings;

        #endregion

        #region properties

        /// <summary>
        /// Fixed at ten per-tab error flags, more than the single tab mapped in GetFieldsOnTab.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Compared by subtype name; it controls the default-version checkbox's visibility and
        /// whether ValidateSetDefaultVersion applies.
        /// </summary>
        public bool IsRecipeStatus =>
            this.Entity?.DomainSubTypeName == BestmixStatusType.RecipeStatus.Name;

        public INorrorelGridContext SettingsContext
        {
            get => _settingsContext;
            private set
            {
                if (Equals(_settingsContext, value))
                {
                    return;
                }

                _settingsContext = value;
                OnPropertyChanged(nameof(SettingsContext));
            }
        }

        public StatusSettingCollection Settings
        {
            get => _settings;
            private set
            {
                if (Equals(_settings, value))
                {
                    return;
                }

                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        #endregion

        #region methods

        #region life cycle methods

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The grid reads its rows through DynamicItems, so replacing Settings on each open is
            // picked up without rebuilding this context.
            SettingsContext = this.CreateSettingsContext();
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();
            // Each opened entity starts on the general tab.
            this.SelectedTabIndex = TabIndexGeneral;
            Settings = this.CreateSettings();
            // A null flag becomes false so the checkbox and ValidateSetDefaultVersion see a
            // definite value.
            if (Entity.SetDefaultVersion is null)
            {
                Entity.SetDefaultVersion = false;
            }
        }

        public override async Task<bool> OnBeforeEntitySave()
        {
            // Runs before the base checks; on failure a message is shown and the base save checks
            // are not reached.
            if (!ValidateSetDefaultVersion())
            {
                return false;
            }

            if (!await base.OnBeforeEntitySave())
            {
                return false;
            }

            // The working collection replaces the entity's settings only after both checks pass.
            Entity.StatusSettings = Settings;
            return true;
        }

        #endregion

        #region form context methods

        public override Task CustomizeHeaderFormContext(NorrorelFormContext<Status> formContext)
        {
            formContext
                .AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue, Norrorel.Framework.Enums.DisplayWidth.Width_300)
                .WithIsReadOnly()
                .WithIsOneWayBinding();

            formContext
                .AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Sequence, Norrorel.Framework.Enums.DisplayWidth.Width_150);

            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
            // Both flags must be on; otherwise the checkbox is never added, even for recipe
            // statuses.
            if (applicationSettings.UseRecipeVersions && applicationSettings.UseRecipeStatuses)
            {
                // Show this only if flag is enabled.
                formContext.
                    AddFieldCheckBox(BestmixToken.Field_SetDefaultVersion, x => x.SetDefaultVersion)
                    .WithDynamicIsVisible(() => IsRecipeStatus);
            }

            return Task.CompletedTask;
        }

        public override async Task<bool> HasPendingChanges()
        {
            // New entities skip the settings comparison and rely on the base check alone.
            if (Entity.IsNew)
            {
                return await base.HasPendingChanges();
            }


            // Only enabled entries count, compared in order: saved enabled [A, B] against current
            // enabled [A] reports a change, while toggling nothing but disabled rows does not.
            bool changedSettings = !this.Entity.StatusSettings.Where(x => x.IsEnabled)
                .SequenceEqual(this.Settings.Where(x => x.IsEnabled), new StatusSettingComparer());
            if (changedSettings)
            {
                return true;
            }

            return await base.HasPendingChanges();
        }

        public List<string> GetFieldsOnTab(int tabIndex)
        {
            if (tabIndex == TabIndexGeneral)
            {
                // Only the header form's bound fields belong to the general tab.
                return this.TabValidator.GetBoundFields(this.HeaderFormContext);
            }

            return [];
        }

        #endregion

        #region settings

        private INorrorelGridContext CreateSettingsContext()
        {
            NorrorelGridContext<StatusSetting> settingsContext = new NorrorelGridContext<StatusSetting>();
            // Each row shows the translated action name, with a checkbox bound to IsEnabled.
            settingsContext.AddFieldLabel(BestmixToken.Navigation_Actions, x => x.Action.TranslateToken.TokenTranslatedValue).WithWidthInPixels(400);
            settingsContext.AddFieldCheckBox(BestmixToken.Navigation_Enable, x => x.IsEnabled);
            settingsContext.DynamicItems = () => this.Settings;
            return settingsContext;
        }

        private StatusSettingCollection CreateSettings()
        {
            // This action set fixes the rows: on edit each action takes IsEnabled from the saved
            // setting with the same name, actions with no saved setting start disabled, and saved
            // settings for actions outside the set are dropped.
            IEnumerable<StatusSettingAction> allActions;
            // Without recipe versions the version-related actions get no rows.
            if (!Formula.UseRecipeVersions)
            {

                allActions = StatusSettingAction.GetAll().Except(StatusSettingAction.GetRecipeVersionActions());
            }
            else
            {
                allActions = StatusSettingAction.GetAll();
            }

            if (Entity.IsNew)
            {
                // A new status starts with every action enabled except
                // IgnoreStatusPermissionForWorkflow.
                return new StatusSettingCollection(allActions.Select(x =>
                {
                    if (x != StatusSettingAction.IgnoreStatusPermissionForWorkflow)
                    {
                        return new StatusSetting(x, true);
                    }

                    return new StatusSetting(x, false);
                }));
            }

            // On edit the setting exists for some actions, but not for all of them.
            // Use the existing settings and create new ones if they don't exist in the list.
            return new StatusSettingCollection(allActions
                .Select(action => new
                {
                    action,
                    savedSetting = this.Entity.StatusSettings.FirstOrDefault(x => x.ActionName == action.Name)
                })
                .Select(a => new StatusSetting(a.action, a.savedSetting?.IsEnabled ?? false))
            );
        }

        #endregion

        #region save

        private bool ValidateSetDefaultVersion()
        {
            // Only recipe statuses are subject to this rule.
            if (!this.IsRecipeStatus)
            {
                return true;
            }

            if (this.Entity.SetDefaultVersion != null)
            {
                // If this status can be used to set the default version, then it should have the save as default version action enabled,
                // since otherwise it will cause unwanted behaviour while executing the workflow.
                if (Entity.SetDefaultVersion.Value)
                {
                    // A status that sets the default version must also have SaveAsDefaultVersion
                    // enabled.
                    if (!this.Settings.First(x => x.Action == StatusSettingAction.SaveAsDefaultVersion).IsEnabled)
                    {
                        // The answer to the message box is not read; the method returns false
                        // whatever is chosen.
                        DialogProvider.ShowMessageBox(
                            this,
                            BestmixToken.MsgBox_YouCannotSaveTheStatus,
                            NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
                            MsgBoxButton.None_Yes_No,
                            MsgBoxImage.Information);

                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #endregion
    }
}
