/*
 * Drives the edit screen for a compliance framework, which has four tabs: general, settings,
 * conditions and used entities. When an entity opens, OnAfterEntityOpened builds the used-entities
 * grid and attaches a ComplianceFrameworkValidator. It then checks the user's rights on the stored
 * conditions and settings filters and closes the screen if either check fails; otherwise it
 * creates the settings part and the conditions query control. Before each validation,
 * OnBeforeValidate writes the filters from both query controls back into the entity as JSON, so
 * those controls are what gets saved. Pending-change checks combine both controls' change flags
 * with the base check, and after a save both controls are reset to no changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Provides view model logic for managing compliance frameworks in edit mode, including
    /// tab navigation and query definition control support.
    /// </summary>
    /// <remarks>This view model coordinates the loading and validation of compliance framework data
    /// and manages the state of embedded query definition controls. It is designed
    /// for use in frontend scenarios where users need to manage and update compliance frameworks through a
    /// tabbed interface.</remarks>
    public class ComplianceFrameworkEditViewModel : EditViewModelBase<ComplianceFramework>, IHasTabIndexValidation
    {
        /// <summary>
        /// SelectedTabIndex is compared with these indexes in OnInitialized, TabChanged,
        /// OnAfterEntityRefreshed and GetFieldsOnTab, so they must follow the tab order used by the
        /// view.
        /// </summary>
        private const int _tabIndexGeneral = 0;
        private const int _tabIndexSettings = 1;
        private const int _tabIndexConditions = 2;
        private const int _tabIndexUsedEntities = 3;

        private int _selectedTabIndex;
        private ComplianceFrameworkSettingsViewModel? _complianceFrameworkSettingsViewModel;
        private INorrorelGridContext? _usedEntitiesGridContext;
        private QueryDefinitionControlViewModel? _conditionsQueryDefinitionControlViewModel;
        /// <summary>
        /// Used by Distinct in SetUsedEntitiesAndCreateGridContext so that an entity referenced by
        /// both filters is listed once.
        /// </summary>
        private readonly UsedEntityComparer _usedEntityComparer = new UsedEntityComparer();

        /// <summary>
        /// Error per tab visible on tab index
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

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

        public ComplianceFrameworkSettingsViewModel? SettingsViewModel
        {
            get => _complianceFrameworkSettingsViewModel;
            set
            {
                if (Equals(_complianceFrameworkSettingsViewModel, value)) return;

                _complianceFrameworkSettingsViewModel = value;
                OnPropertyChanged(nameof(SettingsViewModel));
            }
        }

        public INorrorelGridContext? UsedEntitiesGridContext
        {
            get => _usedEntitiesGridContext;
            set
            {
                if (Equals(_usedEntitiesGridContext, value)) return;

                _usedEntitiesGridContext = value;
                OnPropertyChanged(nameof(UsedEntitiesGridContext));
            }
        }

        /// <summary>
        /// Recomputed from the permissions on every read; no change notification is raised for it.
        /// </summary>
        public bool UsedEntitiesVisible
        {
            get
            {
                return Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.ComplianceFramework_TabUsedItems);
            }
        }

        public QueryDefinitionControlViewModel? ConditionsQueryDefinitionControlViewModel
        {
            get => _conditionsQueryDefinitionControlViewModel;
            set
            {
                if (Equals(_conditionsQueryDefinitionControlViewModel, value)) return;

                _conditionsQueryDefinitionControlViewModel = value;
                OnPropertyChanged(nameof(ConditionsQueryDefinitionControlViewModel));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // A new entity opens on the general tab, where its header fields are filled in; an
            // existing one opens directly on the settings tab.
            SelectedTabIndex = IsNewlyCreatedEntity ? _tabIndexGeneral : _tabIndexSettings;
        }

        /// <summary>
        /// Handler for the validator's BeforeValidate event, subscribed in OnAfterEntityOpened. It
        /// takes the filter DTOs from the settings and conditions query controls, casts each to
        /// ComplianceFrameworkFilterGroup, wraps it in a ComplianceFrameworkFilter and stores it as
        /// JSON on Entity. The entity parameter is not used. It needs both query controls to exist,
        /// and they are created only after the rights checks in OnAfterEntityOpened pass.
        /// </summary>
        private void OnBeforeValidate(object sender, ComplianceFramework entity)
        {
            var settingsFilter = new ComplianceFrameworkFilter((ComplianceFrameworkFilterGroup)SettingsViewModel.SettingsQueryDefinitionControlViewModel.GetFilterDto());
            var conditionsFilter = new ComplianceFrameworkFilter((ComplianceFrameworkFilterGroup)ConditionsQueryDefinitionControlViewModel.GetFilterDto());

            Entity.SetSettingsFilterJson(settingsFilter);
            Entity.SetConditionsFilterJson(conditionsFilter);

            // Makes each control mark its own incomplete or invalid rows, alongside the field
            // errors the validator records on the entity.
            SettingsViewModel.SettingsQueryDefinitionControlViewModel.ShowValidationErrors();
            ConditionsQueryDefinitionControlViewModel.ShowValidationErrors();
        }

        public override async Task OnAfterEntityOpened()
        {
            // The base call runs first so that Entity is loaded before the grid, validator and
            // controls read it.
            await base.OnAfterEntityOpened();

            // Builds the grid from the used entities currently stored on the entity. The list is
            // recomputed from the filters only when the used-entities tab is shown.
            UsedEntitiesGridContext = (Entity?.UsedEntities).CreateUsedEntitiesGridContext();

            var validator = new ComplianceFrameworkValidator(this, ApiClient.ListObjectCache, Permissions);
            // The handler is attached before the validator is assigned, so every validation,
            // including the one in OnBeforeEntitySave, first copies the current filters into the
            // entity.
            validator.BeforeValidate += OnBeforeValidate;
            Validator = validator;

            // Both checks always run. If either returns false, a message is shown and the screen
            // closes before the settings part and the conditions control are created.
            var hasRightsOnConditionsFilter = await validator.ValidateSelectedItemsRights(Entity.ConditionsFilter.FilterGroup);
            var hasRightsOnSettingsFilter = await validator.ValidateSelectedItemsRights(Entity.SettingsFilter.FilterGroup);

            if (!hasRightsOnConditionsFilter || !hasRightsOnSettingsFilter)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_OpenComplianceFrameworkFilterEntitiesInsufficientRights, BestmixDomainType.ComplianceFramework.TranslateToken, MsgBoxButton.OK, MsgBoxImage.Information);
                await TryCloseAsync();
                return;
            }

            SettingsViewModel = new ComplianceFrameworkSettingsViewModel();
            // The settings part is registered with this view model before Initialize builds its
            // form contexts and its settings query control.
            AddEditViewModelParts([SettingsViewModel]);
            await SettingsViewModel.Initialize();

            await LoadConditionsQueryDefinitionControl();
        }

        /// <summary>
        /// Returns false to cancel the save when validation leaves errors. An incomplete query is
        /// detected by matching the error token name among Entity.FieldErrors and gets its own
        /// message; any other error falls back to the generic save-failed message.
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            await Validator!.Validate(Entity);

            if (HasValidationErrors)
            {
                var query = Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name);
                if (query)
                {
                    DialogProvider.ShowMessageBox(this, message: BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Information);
                }
                else
                {
                    ShowSaveFailedMessage(Entity);
                }
                return false;
            }

            return true;
        }

        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            // Resetting both controls after a save stops HasPendingChanges from reporting the
            // saved queries as still changed.
            SettingsViewModel?.SettingsQueryDefinitionControlViewModel.SetStateToNoChanges();
            ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
        }

        public override async Task OnAfterEntityRefreshed()
        {
            await base.OnAfterEntityRefreshed();

            // The used-entities list is rebuilt only while its tab is selected; otherwise
            // TabChanged rebuilds it when the user switches to the tab.
            if (SelectedTabIndex == _tabIndexUsedEntities)
            {
                SetUsedEntitiesAndCreateGridContext();
            }
        }

        public void TabChanged()
        {
            if (SelectedTabIndex == _tabIndexUsedEntities)
            {
                SetUsedEntitiesAndCreateGridContext();
            }
        }

        /// <summary>
        /// Reads the used entities from the settings and conditions filter JSON, both as
        /// ProductQueryDefinition references. It concatenates the two lists, removes duplicates
        /// with the comparer, replaces Entity.UsedEntities and rebuilds the grid. For example, if
        /// settings reference A and B and conditions reference B and C, and the comparer treats the
        /// two B entries as equal, the result is A, B, C in that order, because Distinct keeps
        /// first occurrences.
        /// </summary>
        private void SetUsedEntitiesAndCreateGridContext()
        {
            var enrichValues = FilterReferenceHelper.GetUsedEntities(Entity.SettingsFilterJson!, BestmixQueryDefinitionType.ProductQueryDefinition.Name);
            var enrichValuesFromQueryNotInRoleAuthorization = FilterReferenceHelper.GetUsedEntities(Entity.ConditionsFilterJson!, BestmixQueryDefinitionType.ProductQueryDefinition.Name);

            var uniqueUsedEntities = enrichValues.Concat(enrichValuesFromQueryNotInRoleAuthorization).Distinct(_usedEntityComparer);

            Entity.UsedEntities = new NorrorelObservableCollection<UsedEntity>(uniqueUsedEntities);
            UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext();
        }

        private bool HasChangesInQuery()
        {
            // Without update rights, or in view mode, query edits never count as changes.
            if (!HasAccessUpdate || IsViewMode)
                return false;

            // A query control that has not been created counts as unchanged.
            var hasChangesInSettingsQuery = SettingsViewModel.SettingsQueryDefinitionControlViewModel?.HasChanges ?? false;
            var hasChangesConditionsQuery = ConditionsQueryDefinitionControlViewModel?.HasChanges ?? false;

            return hasChangesInSettingsQuery || hasChangesConditionsQuery;
        }

        public override async Task<bool> HasPendingChanges()
        {
            // When a query has changed, the base check is skipped; it runs only when neither query
            // has changed.
            bool hasChanges = HasChangesInQuery();

            if (!hasChanges)
            {
                hasChanges = await base.HasPendingChanges();
            }

            return hasChanges;
        }

        /// <summary>
        /// Tells the tab validation which entity fields belong to each tab, so that errors can be
        /// flagged per tab. The general tab uses the fields bound in the header form, and the
        /// settings and conditions tabs each map to their filter property. The used-entities tab
        /// and any other index get an empty list, so no errors are ever shown for them.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            if (tabIndex == _tabIndexGeneral)
            {
                return TabValidator.GetBoundFields(HeaderFormContext);
            }

            if (tabIndex == _tabIndexSettings)
            {
                return new List<string> { nameof(ComplianceFramework.SettingsFilter) };
            }

            if (tabIndex == _tabIndexConditions)
            {
                return new List<string> { nameof(ComplianceFramework.ConditionsFilter) };
            }

            return new List<string>();
        }

        private async Task LoadConditionsQueryDefinitionControl()
        {
            var factory = await QueryViewModelFactory.CreateInstance(this, () => false, BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition, false);
            var mapper = factory.CreateViewModelToDtoMapper();

            // When the control supplies new filter JSON, the callback stores it on the entity and
            // then reloads the control from the entity's ConditionsFilter, so the control shows
            // what the entity now holds.
            ConditionsQueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(this, factory, mapper, BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition, async json =>
            {
                Entity.SetConditionsFilterJson(json);
                await ConditionsQueryDefinitionControlViewModel.LoadFilter(Entity.ConditionsFilter!);
            }, true);

            await ConditionsQueryDefinitionControlViewModel.LoadFilter(Entity.ConditionsFilter!);
            // The initial load is marked as unchanged so that HasChanges reflects only edits made
            // afterwards.
            ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
        }
    }
}
