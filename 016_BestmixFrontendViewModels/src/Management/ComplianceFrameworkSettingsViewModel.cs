/*
 * Holds the settings part of the compliance framework edit screen;
 * ComplianceFrameworkEditViewModel creates it, registers it and calls Initialize. Initialize
 * builds three form contexts on the shared Entity: the active flag and compliance level, the
 * general check boxes, and the recipe minimal optimization status. It then loads the settings
 * query control and selects the first inner tab. The edit view model reads
 * SettingsQueryDefinitionControlViewModel to take the settings filter before validation, to detect
 * changes and to reset state after a save. A compliance level change is sent through an API
 * function instead of being set directly on the entity.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Norrorel.Framework.Enums;
using System;
using Norrorel.Framework.Core;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Represents the settings viewmodel for a ComplianceFramework, including general and recipe settings.
    /// </summary>
    public class ComplianceFrameworkSettingsViewModel : EditViewModelPartBase<ComplianceFramework>
    {
        private const int _tabIndexGeneral = 0;

        private int _selectedTabIndex;
        private INorrorelFormContext? _settingsFormContext;
        private INorrorelFormContext? _settingsGeneralFormContext;
        private INorrorelFormContext? _settingsRecipeFormContext;
        private QueryDefinitionControlViewModel? _productQueryDefinitionControlViewModel;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public INorrorelFormContext? SettingsFormContext
        {
            get => _settingsFormContext;
            set
            {
                if (Equals(_settingsFormContext, value)) return;

                _settingsFormContext = value;
                OnPropertyChanged(nameof(SettingsFormContext));
            }
        }

        public INorrorelFormContext? SettingsGeneralFormContext
        {
            get => _settingsGeneralFormContext;
            set
            {
                if (Equals(_settingsGeneralFormContext, value)) return;

                _settingsGeneralFormContext = value;
                OnPropertyChanged(nameof(SettingsGeneralFormContext));
            }
        }
        public INorrorelFormContext? SettingsRecipeFormContext
        {
            get => _settingsRecipeFormContext;
            set
            {
                if (Equals(_settingsRecipeFormContext, value)) return;

                _settingsRecipeFormContext = value;
                OnPropertyChanged(nameof(SettingsRecipeFormContext));
            }
        }

        public QueryDefinitionControlViewModel? SettingsQueryDefinitionControlViewModel
        {
            get => _productQueryDefinitionControlViewModel;
            set
            {
                if (Equals(_productQueryDefinitionControlViewModel, value)) return;

                _productQueryDefinitionControlViewModel = value;
                OnPropertyChanged(nameof(SettingsQueryDefinitionControlViewModel));
            }
        }

        public async Task Initialize()
        {
            // The compliance level lookup receives SetComplianceLevelName as its change handler.
            SettingsFormContext = CreateSettingsFormContext(SetComplianceLevelName);
            SettingsGeneralFormContext = CreateSettingsGeneralFormContext();
            SettingsRecipeFormContext = CreateSettingsRecipeFormContext();

            await LoadSettingsQueryDefinitionControl();

            // The inner tab is selected only after the query control has loaded.
            SelectedTabIndex = _tabIndexGeneral;
        }

        public NorrorelFormContext<ComplianceFramework> CreateSettingsGeneralFormContext()
        {
            var formContext = new NorrorelFormContext<ComplianceFramework>();

            // Both check boxes bind to flags inside Entity.Settings rather than to the entity
            // itself.
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_OnlyPositiveCompositionValues, x => x.Settings.OnlyPositiveCompositionValues);
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_FloaterDefined, x => x.Settings.FloaterDefined);

            formContext.Entity = Entity;

            return formContext;
        }

        public NorrorelFormContext<ComplianceFramework> CreateSettingsRecipeFormContext()
        {
            var formContext = new NorrorelFormContext<ComplianceFramework>();

            var minimalOptimizationStatusOptions = BestmixMinimalOptimizationStatus.GetAll();
            // The lookup displays Settings.MinimalOptimizationStatusName, and its callback writes
            // the chosen name straight back to that property; it returns a completed task because
            // no asynchronous work is done.
            formContext.AddFieldEnumLookup(BestmixToken.Field_MinimalOptimizationStatus, x => x.Settings.MinimalOptimizationStatusName!, minimalOptimizationStatusOptions, enumName => {
                Entity.Settings.MinimalOptimizationStatusName = enumName;
                return Task.CompletedTask;
            }, DisplayWidth.Small);

            formContext.Entity = Entity;

            return formContext;
        }

        private async Task LoadSettingsQueryDefinitionControl()
        {
            var factory = await QueryViewModelFactory.CreateInstance(this, () => false, BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition, true);
            var mapper = factory.CreateViewModelToDtoMapper();

            // When the control supplies new filter JSON, the callback stores it in the entity's
            // settings filter and then reloads the control from Entity.SettingsFilter, so the
            // control and the entity stay in step.
            SettingsQueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(this, factory, mapper, BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition, async json =>
            {
                Entity.SetSettingsFilterJson(json);
                await SettingsQueryDefinitionControlViewModel.LoadFilter(Entity.SettingsFilter!);
            }, true);

            await SettingsQueryDefinitionControlViewModel.LoadFilter(Entity.SettingsFilter!);
            // The initial load is marked as unchanged, so the edit view model's HasChangesInQuery
            // sees only later user edits.
            SettingsQueryDefinitionControlViewModel.SetStateToNoChanges();
        }

        /// <summary>
        /// The lookup displays ComplianceLevel.Name and passes each selection to
        /// selectedItemChanged. A null handler is accepted by this method's signature.
        /// </summary>
        public NorrorelFormContext<ComplianceFramework> CreateSettingsFormContext(Func<string, Task>? selectedItemChanged)
        {
            var formContext = new NorrorelFormContext<ComplianceFramework>();

            formContext.AddFieldCheckBox(BestmixToken.Field_Active, x => x.IsActive);
            
            var complianceLevelOptions = BestmixComplianceLevel.GetAll();
            formContext.AddFieldEnumLookup(BestmixToken.Field_ComplianceLevel, x => x.ComplianceLevel.Name, complianceLevelOptions, selectedItemChanged, DisplayWidth.Small);

            formContext.Entity = Entity;

            return formContext;
        }

        /// <summary>
        /// Looks up the compliance level by the selected name and runs the SetComplianceLevelName
        /// API function on Entity with that level as an enum argument. This method does not assign
        /// ComplianceLevel itself.
        /// </summary>
        private async Task SetComplianceLevelName(string arg)
        {
            await ExecuteFunction(ApiFunction.SetComplianceLevelName, Entity, new FunctionArgument()
                .WithEnum(BestmixComplianceLevel.GetByName(arg)));
        }
    }
}
