/*
 * Drives the edit screen of a forecast list, a header form plus up to three tabs: recipe
 * forecasts, ration forecasts and selections of other forecast lists. The recipe and ration grids
 * both show the one ForecastValues collection, and each narrows it through a combined fixed
 * filter. That filter is built from a folder filter, a working-dataset filter and a view filter
 * ("All" or "WithValues"), and for recipes also a query filter from the filter control. Each
 * part's setter raises change notifications for the combined filter properties that include it.
 * OnInitialized builds the grids, folder trees and filter buttons. OnAfterEntityOpened then fills
 * ForecastValues from the entity, adds an empty row for every readable formula not yet present,
 * and builds the selection grid. Value changes, customer changes and subtype changes are sent to
 * backend functions rather than applied only in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Stocklists;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using JetBrains.Annotations;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main
{
    public class ForecastListEditViewModel : EditViewModelBase<ForecastList>, IHasEntityWithPermissionVersion, IHasTabIndexValidation
    {
        /// <summary>
        /// Tab positions used by SelectedTabIndex and GetFieldsOnTab; OnInitialized writes the same
        /// positions as the literals 1, 2 and 3.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexRecipes = 1;
        private const int TabIndexRations = 2;
        private const int TabIndexSelections = 3;
        /// <summary>
        /// Upper bound on non-deleted entries in Entity.ForecastListSelections, enforced in
        /// AddForecastListSelections.
        /// </summary>
        private const int MaxSelectedForecastList = 25;
        /// <summary>
        /// Joining with an empty separator simply concatenates the parts. For code "F1",
        /// description "Spring" and customer "C1" the result is "&lt;b&gt;F1 -
        /// Spring&lt;/b&gt;&lt;i&gt; (Customer C1)&lt;/i&gt;", where "Customer" is the translated
        /// field label. When CustomerId is -1, the italic part is an empty string.
        /// </summary>
        protected override string DetailLine
        {
            get
            {
                string str = string.Empty;
                string[] obj = ["<b>", base.Entity.Code + " - " + base.Entity.DescriptionOrNoDescription, "</b>",
                    base.Entity.CustomerId != -1 ? string.Join(str, "<i>",
                        $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {base.Entity.Customer?.DescriptionOrNoDescription})", "</i>") : string.Empty
                ];
                return string.Join(str, obj);
            }
        }

        /// <summary>
        /// Number of decimals shown in the forecast column of both formula grids; read from a user
        /// setting in OnInitialized, with 2 as the fallback.
        /// </summary>
        private int _forecastDecimals;

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Recipe forecasts exist only for lists of subtype General, and the tab also needs its
        /// function permission; a null Entity yields false.
        /// </summary>
        public bool IsRecipeForecastVisible => Entity?.DomainSubType == BestmixForecastListType.General && Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListEdit_Tab_RecipeForecast, false);

        /// <summary>
        /// Ration forecasts need the General subtype, both the Feed and ShowHidden features, and
        /// the tab's function permission.
        /// </summary>
        public bool IsRationForecastVisible => Entity?.DomainSubType == BestmixForecastListType.General && Permissions.HasFeature(BestmixFeature.Feed, false) && Permissions.HasFeature(BestmixFeature.ShowHidden, false)
                                                                                                        && Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListEdit_Tab_RationForecast, false);

        /// <summary>
        /// Selections of other lists are offered only for Consolidated lists, so this tab and the
        /// two formula tabs are never visible together.
        /// </summary>
        public bool IsSelectionForecastVisible => Entity?.DomainSubType == BestmixForecastListType.Consolidated && Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListEdit_Tab_SelectionsForecast, false);

        /// <summary>
        /// Stored grid settings for each forecast tab, fetched or created once in OnInitialized.
        /// </summary>
        public IControlUserSetting RecipeForecastGridUserSettings
        {
            get { return _recipeForecastGridUserSettings; }
            set
            {
                if (Equals(_recipeForecastGridUserSettings, value))
                {
                    return;

                }

                _recipeForecastGridUserSettings = value;
                OnPropertyChanged(nameof(RecipeForecastGridUserSettings));
            }
        }
        public IControlUserSetting RationForecastGridUserSettings
        {
            get { return _rationForecastGridUserSettings; }
            set
            {
                if (Equals(_rationForecastGridUserSettings, value))
                {
                    return;
                }

                _rationForecastGridUserSettings = value;
                OnPropertyChanged(nameof(RationForecastGridUserSettings));
            }
        }
        public IControlUserSetting SelectionForecastGridUserSettings
        {
            get { return _selectionForecastGridUserSettings; }
            set
            {
                if (Equals(_selectionForecastGridUserSettings, value))
                {
                    return;
                }

                _selectionForecastGridUserSettings = value;
                OnPropertyChanged(nameof(SelectionForecastGridUserSettings));
            }
        }

        /// <summary>
        /// Folder tree for recipes; its callback turns the chosen folder into
        /// ForecastRecipeFolderFilter.
        /// </summary>
        public FolderNavigationViewModel<ListRecipe> RecipeFolderNavigation
        {
            get { return _recipeFolderNavigation; }
            set
            {
                if (Equals(_recipeFolderNavigation, value))
                {
                    return;
                }

                _recipeFolderNavigation = value;
                OnPropertyChanged(nameof(RecipeFolderNavigation));
            }
        }
        /// <summary>
        /// Grid over ForecastValues whose fixed filter is ForecastRecipeFilter, created by
        /// CreateFormulaForecastContext.
        /// </summary>
        public NorrorelGridContext<ForecastValue> RecipeForecastContext
        {
            get { return _recipeForecastContext; }
            set
            {
                if (Equals(_recipeForecastContext, value))
                {
                    return;
                }

                _recipeForecastContext = value;
                OnPropertyChanged(nameof(RecipeForecastContext));
            }
        }

        /// <summary>
        /// Folder tree for rations; its callback turns the chosen folder into
        /// ForecastRationFolderFilter.
        /// </summary>
        public FolderNavigationViewModel<ListRation> RationFolderNavigation
        {
            get { return _rationFolderNavigation; }
            set
            {
                if (Equals(_rationFolderNavigation, value))
                {
                    return;
                }

                _rationFolderNavigation = value;
                OnPropertyChanged(nameof(RationFolderNavigation));
            }
        }
        /// <summary>
        /// Grid over the same ForecastValues collection as the recipe grid, narrowed by
        /// ForecastRationFilter instead.
        /// </summary>
        public NorrorelGridContext<ForecastValue> RationForecastContext
        {
            get { return _rationForecastContext; }
            set
            {
                if (Equals(_rationForecastContext, value))
                {
                    return;
                }

                _rationForecastContext = value;
                OnPropertyChanged(nameof(RationForecastContext));
            }
        }

        /// <summary>
        /// This part belongs to both combined filters, so both are announced as changed before the
        /// part itself.
        /// </summary>
        public NorrorelFilter<ForecastValue> ForecastWorkingDataSetFilter
        {
            get { return _forecastWorkingDataSetFilter; }
            set
            {
                if (Equals(_forecastWorkingDataSetFilter, value))
                {
                    return;
                }

                _forecastWorkingDataSetFilter = value;
                OnPropertyChanged(nameof(ForecastRecipeFilter));
                OnPropertyChanged(nameof(ForecastRationFilter));
                OnPropertyChanged(nameof(ForecastWorkingDataSetFilter));
            }
        }

        /// <summary>
        /// Only the recipe combined filter contains this part, so only ForecastRecipeFilter is
        /// re-announced.
        /// </summary>
        public NorrorelFilter<ForecastValue> ForecastRecipeFolderFilter
        {
            get { return _forecastRecipeFolderFilter; }
            set
            {
                if (Equals(_forecastRecipeFolderFilter, value))
                {
                    return;
                }

                _forecastRecipeFolderFilter = value;
                OnPropertyChanged(nameof(ForecastRecipeFilter));
                OnPropertyChanged(nameof(ForecastRecipeFolderFilter));
            }
        }

        public NorrorelFilter<ForecastValue> ForecastRationFolderFilter
        {
            get { return _forecastRationFolderFilter; }
            set
            {
                if (Equals(_forecastRationFolderFilter, value))
                {
                    return;
                }

                _forecastRationFolderFilter = value;
                OnPropertyChanged(nameof(ForecastRationFilter));
                OnPropertyChanged(nameof(ForecastRationFolderFilter));
            }
        }

        /// <summary>
        /// Rows whose FormulaId is in the filter control's query result; only the recipe grid uses
        /// it.
        /// </summary>
        public NorrorelFilter<ForecastValue> ForecastRecipeQueryFilter
        {
            get { return _forecastRecipeQueryFilter; }
            set
            {
                if (Equals(_forecastRecipeQueryFilter, value))
                {
                    return;
                }

                _forecastRecipeQueryFilter = value;
                OnPropertyChanged(nameof(ForecastRecipeFilter));
                OnPropertyChanged(nameof(ForecastRecipeQueryFilter));
            }
        }

        /// <summary>
        /// A new And filter is built on every read from the parts' current values. The grids read
        /// it through the expression passed as DynamicFixedFilter, and the part setters'
        /// notifications prompt that re-read.
        /// </summary>
        public NorrorelFilter<ForecastValue> ForecastRecipeFilter => new(NorrorelBooleanOperator.And, [this.ForecastRecipeFolderFilter, this.ForecastWorkingDataSetFilter, this.ForecastValueFilter, this.ForecastRecipeQueryFilter]);
        /// <summary>
        /// Same composition as the recipe filter but without the query filter, because the filter
        /// control is created for recipes only.
        /// </summary>
        public NorrorelFilter<ForecastValue> ForecastRationFilter => new(NorrorelBooleanOperator.And, [this.ForecastRationFolderFilter, this.ForecastWorkingDataSetFilter, this.ForecastValueFilter]);
        /// <summary>
        /// Single-button menus built by BuildFilterButtons; OnForecastFilterEdited and
        /// SetFilterButtonField reach the button as the first item.
        /// </summary>
        public NorrorelMenuItemCollection RecipeFilterButtons
        {
            get { return _recipeFilterButtons; }
            set
            {
                if (Equals(_recipeFilterButtons, value))
                {
                    return;
                }

                _recipeFilterButtons = value;
                OnPropertyChanged(nameof(RecipeFilterButtons));
            }
        }

        public NorrorelMenuItemCollection RationFilterButtons
        {
            get { return _rationFilterButtons; }
            set
            {
                if (Equals(_rationFilterButtons, value))
                {
                    return;
                }

                _rationFilterButtons = value;
                OnPropertyChanged(nameof(RationFilterButtons));
            }
        }

        /// <summary>
        /// View filter shared by both grids: an empty filter for "All" or a VisualValue HasValue
        /// test for "WithValues", set by ApplyForecastFilterView.
        /// </summary>
        public NorrorelFilter<ForecastValue> ForecastValueFilter
        {
            get { return _forecastValueFilter; }
            set
            {
                if (Equals(_forecastValueFilter, value))
                {
                    return;
                }

                _forecastValueFilter = value;
                OnPropertyChanged(nameof(ForecastRecipeFilter));
                OnPropertyChanged(nameof(ForecastRationFilter));
                OnPropertyChanged(nameof(ForecastValueFilter));
            }
        }

        /// <summary>
        /// Name of the chosen entity view filter, kept in step across both dropdowns and persisted
        /// under _forecastViewKey.
        /// </summary>
        public string ForecastFilterValueName
        {
            get { return _forecastFilterValueName; }
            private set
            {
                if (string.Equals(_forecastFilterValueName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _forecastFilterValueName = value;
                OnPropertyChanged(nameof(ForecastFilterValueName));
            }
        }

        /// <summary>
        /// Key into RecipeForecastFilterDropdownContext.SelectedFilterValues, assigned while that
        /// dropdown context is built.
        /// </summary>
        public NorrorelEnum RecipeForecastFilterValueToken
        {
            get { return _recipeForecastFilterValueToken; }
            private set
            {
                if (Equals(_recipeForecastFilterValueToken, value))
                {
                    return;
                }

                _recipeForecastFilterValueToken = value;
                OnPropertyChanged(nameof(RecipeForecastFilterValueToken));
            }
        }

        /// <summary>
        /// Key into RationForecastFilterDropdownContext.SelectedFilterValues, assigned while that
        /// dropdown context is built.
        /// </summary>
        public NorrorelEnum RationForecastFilterValueToken
        {
            get { return _rationForecastFilterValueToken; }
            private set
            {
                if (Equals(_rationForecastFilterValueToken, value))
                {
                    return;
                }

                _rationForecastFilterValueToken = value;
                OnPropertyChanged(nameof(RationForecastFilterValueToken));
            }
        }

        /// <summary>
        /// Kept so OnForecastFilterEdited can rewrite the recipe dropdown's selection when the
        /// ration dropdown changes the view.
        /// </summary>
        public NorrorelFilterDropdownContext RecipeForecastFilterDropdownContext
        {
            get { return _recipeForecastFilterDropdownContext; }
            private set
            {
                if (Equals(_recipeForecastFilterDropdownContext, value))
                {
                    return;
                }

                _recipeForecastFilterDropdownContext = value;
                OnPropertyChanged(nameof(RecipeForecastFilterDropdownContext));
            }
        }

        /// <summary>
        /// Kept so OnForecastFilterEdited can rewrite the ration dropdown's selection when the
        /// recipe dropdown changes the view.
        /// </summary>
        public NorrorelFilterDropdownContext RationForecastFilterDropdownContext
        {
            get { return _rationForecastFilterDropdownContext; }
            private set
            {
                if (Equals(_rationForecastFilterDropdownContext, value))
                {
                    return;
                }

                _rationForecastFilterDropdownContext = value;
                OnPropertyChanged(nameof(RationForecastFilterDropdownContext));
            }
        }

        /// <summary>
        /// PermissionVersionName depends on this flag, and the HasAccess properties fall back to
        /// it, so all of them are re-announced.
        /// </summary>
        public bool IsCustomerSpecific
        {
            get { return _isCustomerSpecific; }
            private set
            {
                if (_isCustomerSpecific == value)
                {
                    return;
                }

                _isCustomerSpecific = value;
                OnPropertyChanged(nameof(PermissionVersionName));
                OnPropertyChanged(nameof(HasAccessCreate));
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(HasAccessUpdate));
                OnPropertyChanged(nameof(IsCustomerSpecific));
            }
        }

        /// <summary>
        /// Set only through the two-argument constructor; together with IsCustomerSpecific it
        /// decides whether a new entity gets an editable customer lookup.
        /// </summary>
        public bool IsCustomerEnabled
        {
            get { return _isCustomerEnabled; }
            private set
            {
                if (_isCustomerEnabled == value)
                {
                    return;
                }

                _isCustomerEnabled = value;
                OnPropertyChanged(nameof(IsCustomerEnabled));
            }
        }

        /// <summary>
        /// Fallback permission version for the HasAccess checks and SetAllowedFolders when the
        /// entity gives none: the customer version when customer-specific, otherwise the general
        /// one.
        /// </summary>
        private string PermissionVersionName => !this.IsCustomerSpecific
            ? PermissionVersions.HasCustomerPermissionVersion.General.Name
            : PermissionVersions.HasCustomerPermissionVersion.Customer.Name;

        private int _selectedTabIndex;
        private NorrorelUserSettingKey _forecastViewKey;

        /// <summary>
        /// Chains to the parameterless constructor first, so Wds exists before the flags are set.
        /// </summary>
        public ForecastListEditViewModel(bool isCustomerSpecific, bool isCustomerEnabled) : this()
        {
            IsCustomerSpecific = isCustomerSpecific;
            IsCustomerEnabled = isCustomerEnabled;
        }

        /// <summary>
        /// Per-tab error flags; the array holds ten slots, more than the four tab indices defined
        /// here.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        public ForecastListEditViewModel()
        {
            // Wds supplies the consumption weight unit for new forecast rows and is handed to
            // OverviewForecastValueHelper after saving.
            Wds = new WorkingDataSet(ClientContext);
        }

        /// <summary>
        /// The entity's own permission version wins; PermissionVersionName is used only when the
        /// entity is null or has none.
        /// </summary>
        public override bool HasAccessCreate => Permissions.HasDataPermission(Entity, EntityPermission.Create, false, Entity?.PermissionVersionName ?? this.PermissionVersionName);

        public override bool HasAccessRead => Permissions.HasDataPermission(Entity, EntityPermission.Read, false, Entity?.PermissionVersionName ?? this.PermissionVersionName);

        public override bool HasAccessUpdate => Permissions.HasDataPermission(Entity, EntityPermission.Update, false, Entity?.PermissionVersionName ?? this.PermissionVersionName);

        /// <summary>
        /// The order matters. The grid contexts must exist before the filters they read are set,
        /// and the stored view name must be loaded before BuildFilterButtons preselects it in the
        /// dropdowns.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The setting is stored as JSON and parsed to int; a missing key gives null and falls
            // back to 2 decimals.
            _forecastDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 2;
            // New entities always start on the general tab. Otherwise the first visible forecast
            // tab is chosen: recipes (1), then rations (2), then selections (3), and 0 if none is
            // visible. For example, an existing Consolidated list cannot show recipe or ration
            // tabs, so it opens on 3 when the selections tab is permitted.
            SelectedTabIndex = !this.IsNewlyCreatedEntity && (this.IsRecipeForecastVisible || this.IsRationForecastVisible || this.IsSelectionForecastVisible)
                ? !this.IsRecipeForecastVisible
                    ? !this.IsRationForecastVisible
                        ? 3
                        : 2
                    : 1
                : 0;

            RecipeForecastGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ForecastList_Edit_RecipeForecastGrid);
            RationForecastGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ForecastList_Edit_RationForecastGrid);
            SelectionForecastGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ForecastList_Edit_SelectionForecastGrid);

            // The filter is passed as a lambda so the grid re-evaluates the current combined
            // filter rather than capturing one instance.
            RecipeForecastContext = CreateFormulaForecastContext(typeof(ListRecipe), () => ForecastRecipeFilter,
                UserSettingKey.ForecastList_Edit_RecipeForecastGridContext, _forecastDecimals);
            RationForecastContext = CreateFormulaForecastContext(typeof(ListRation), () => ForecastRationFilter,
                UserSettingKey.ForecastList_Edit_RationForecastGridContext, _forecastDecimals);
            // Builds the customer and site filter from the current working dataset; HandleAsync
            // repeats this when the customer key changes.
            ApplyForecastWorkingDataSetFilter();

            // The full recipe list feeds the folder tree; folder choices are routed to
            // FormulaFolderChanged together with the recipe grid and domain type.
            var recipes = await ApiClient.GetListObjects<ListRecipe>();
            RecipeFolderNavigation = new FolderNavigationViewModel<ListRecipe>(recipes, (token, folder, allFolderIds) =>
            {
                FormulaFolderChanged(token, folder, allFolderIds, RecipeForecastContext, BestmixDomainType.Recipe);
            });

            var rations = await ApiClient.GetListObjects<ListRation>();
            RationFolderNavigation = new FolderNavigationViewModel<ListRation>(rations, (token, folder, allFolderIds) =>
            {
                FormulaFolderChanged(token, folder, allFolderIds, RationForecastContext, BestmixDomainType.Ration);
            });

            // At this point the filter buttons are still null, so ApplyForecastFilterView only
            // sets ForecastValueFilter. SetFilterButtonField returns early for both menus.
            LoadForecastFilterValueFromUserSettings();
            ApplyForecastFilterView();

            // Built after the view name is loaded, because the dropdown contexts preselect
            // ForecastFilterValueName.
            RecipeFilterButtons = BuildFilterButtons(BestmixDomainType.Recipe.Name);
            RationFilterButtons = BuildFilterButtons(BestmixDomainType.Ration.Name);

            // Filter control over recipes; each change of its query result is turned into
            // ForecastRecipeQueryFilter by OnFilterControlQueryResultChanged.
            FilterControlViewModel = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Recipe, OnFilterControlQueryResultChanged, true, "ForecastListDetail", true);
        }

        /// <summary>
        /// Each activation refreshes the filter control's items, provided OnInitialized has already
        /// created it.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (this.FilterControlViewModel != null)
            {
                await this.FilterControlViewModel.RefreshFilterItems();
            }
        }

        /// <summary>
        /// Turns the query result into OR-ed FormulaId equality clauses. Duplicate ids collapse
        /// through the HashSet, so [4, 7, 4] gives FormulaId = 4 OR FormulaId = 7. A null result
        /// leaves an empty filter.
        /// </summary>
        private void OnFilterControlQueryResultChanged()
        {
            if (FilterControlViewModel == null)
            {
                return;
            }

            NorrorelFilter<ForecastValue> filter = new();

            HashSet<int> queryResults = FilterControlViewModel.QueryResult?.ToHashSet();

            queryResults?.ForEach(x => { filter.AddFilterField(NorrorelBooleanOperator.Or, y => y.FormulaId, NorrorelFilterOperator.Equals, x); });

            ForecastRecipeQueryFilter = filter;
        }

        /// <summary>
        /// Produces a menu holding one search button. Its dropdown context comes from the recipe
        /// builder when the name matches Recipe, and from the ration builder for any other name.
        /// </summary>
        private NorrorelMenuItemCollection BuildFilterButtons(string domainTypeName)
        {
            NorrorelMenuFilterButton searchButton = new(domainTypeName == BestmixDomainType.Recipe.Name ? CreateDropdownContextForRecipe() : CreateDropdownContextForRation(), null, true);

            // Same call that OnForecastFilterEdited makes after changing the selection, made once
            // here on the freshly built context.
            searchButton.Filtercontext.FilterEdited();

            return new NorrorelMenuItemCollection()
            {
                searchButton
            };
        }

        /// <summary>
        /// Offers every BestmixEntityViewFilter value, defaults to All and preselects the current
        /// view name. As a side effect it stores the token and context in properties that
        /// OnForecastFilterEdited later uses.
        /// </summary>
        private NorrorelFilterDropdownContext CreateDropdownContextForRecipe()
        {
            NorrorelFilterDropdownContext ctx = new();
            ctx.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(ForecastFilterValueName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Recipe),
                OnForecastFilterEdited);
            ctx.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
            RecipeForecastFilterValueToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Recipe);
            ctx.SelectedFilterValues.Add(RecipeForecastFilterValueToken, []);
            ctx.SelectedFilterValues[RecipeForecastFilterValueToken].Add(ForecastFilterValueName);
            RecipeForecastFilterDropdownContext = ctx;
            return RecipeForecastFilterDropdownContext;
        }

        /// <summary>
        /// Mirror of CreateDropdownContextForRecipe for the ration grid, with its own token and
        /// stored context.
        /// </summary>
        private NorrorelFilterDropdownContext CreateDropdownContextForRation()
        {
            NorrorelFilterDropdownContext ctx = new();
            ctx.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(ForecastFilterValueName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Ration),
                OnForecastFilterEdited);
            ctx.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
            RationForecastFilterValueToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Ration);
            ctx.SelectedFilterValues.Add(RationForecastFilterValueToken, []);
            ctx.SelectedFilterValues[RationForecastFilterValueToken].Add(ForecastFilterValueName);
            RationForecastFilterDropdownContext = ctx;
            return RationForecastFilterDropdownContext;
        }

        /// <summary>
        /// Handles an edit from either dropdown. A repeated value does nothing. Otherwise the new
        /// name is persisted under _forecastViewKey, which LoadForecastFilterValueFromUserSettings
        /// must already have set. Then both dropdowns are forced to the same single selection, so
        /// the recipe and ration tabs always show the same view.
        /// </summary>
        private Task OnForecastFilterEdited(FilterArgs arg)
        {
            if (ForecastFilterValueName == arg.FilterFieldName)
            {
                return Task.CompletedTask;
            }

            ForecastFilterValueName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(_forecastViewKey.Name, ForecastFilterValueName);

            RecipeForecastFilterDropdownContext.SelectedFilterValues[this.RecipeForecastFilterValueToken].Clear();
            RecipeForecastFilterDropdownContext.SelectedFilterValues[this.RecipeForecastFilterValueToken].Add(ForecastFilterValueName);
            RecipeFilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            RationForecastFilterDropdownContext.SelectedFilterValues[this.RationForecastFilterValueToken].Clear();
            RationForecastFilterDropdownContext.SelectedFilterValues[this.RationForecastFilterValueToken].Add(ForecastFilterValueName);
            RationFilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            ApplyForecastFilterView();

            return Task.CompletedTask;
        }

        /// <summary>
        /// A "WithValues" view adds a VisualValue HasValue condition, and "All" leaves the filter
        /// empty. Any other name also yields an empty filter and an empty button name, so
        /// SetFilterButtonField changes nothing.
        /// </summary>
        private void ApplyForecastFilterView()
        {
            NorrorelFilter<ForecastValue> filter = new();
            string buttonName = string.Empty;
            if (ForecastFilterValueName == BestmixEntityViewFilter.WithValues.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.VisualValue, NorrorelFilterOperator.HasValue, true);
                buttonName = BestmixEntityViewFilter.WithValues.Name;
            }
            else if (ForecastFilterValueName == BestmixEntityViewFilter.All.Name)
            {
                buttonName = BestmixEntityViewFilter.All.Name;
            }

            SetFilterButtonField(RecipeFilterButtons, buttonName);
            SetFilterButtonField(RationFilterButtons, buttonName);
            ForecastValueFilter = filter;
        }

        /// <summary>
        /// The key is built from the ForecastList category and stays in _forecastViewKey for later
        /// writes; a missing stored value falls back to All.
        /// </summary>
        private void LoadForecastFilterValueFromUserSettings()
        {
            _forecastViewKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ForecastList, UserSettingKey.UserSettingsForecastList_ForecastView.Name);
            var value = UserSettingsService.Data.GetValueForKey(_forecastViewKey.Name);
            ForecastFilterValueName = value ?? BestmixEntityViewFilter.All.Name;
        }

        /// <summary>
        /// Nothing happens for a null or empty menu or an empty field name.
        /// </summary>
        private void SetFilterButtonField(NorrorelMenuItemCollection filterButtons, string buttonFieldName)
        {
            if (filterButtons == null || !filterButtons.Any() || string.IsNullOrEmpty(buttonFieldName))
            {
                return;
            }

            // Only the first item of the collection is used, which must be a
            // NorrorelMenuFilterButton. BuildFilterButtons always creates the collection with
            // exactly one such button.
            NorrorelFilterDropdownField? button = ((NorrorelMenuFilterButton)filterButtons.First()).Filtercontext.FilterFields.FirstOrDefault(x => x.FieldName == buttonFieldName);

            // Only ever turns the matching field on; other fields of the dropdown are left as they
            // are.
            if (button != null && !(bool)button.EditValue)
            {
                button.EditValue = true;
            }
        }

        /// <summary>
        /// BuildSelectionContext runs last because the plus button it creates reads
        /// Entity.CustomerId.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // For stored entities the flag follows the data: a CustomerId of -1 means the list has
            // no customer.
            if (!this.IsNewlyCreatedEntity)
            {
                this.IsCustomerSpecific = Entity.CustomerId != -1;
            }

            // Only new entities have their folder checked against the folders the user may create
            // lists in.
            if (this.IsNewlyCreatedEntity)
            {
                await SetAllowedFolders();
            }

            // A fresh view-side collection gets a copy of the entity's values, and
            // FillMissingFormulas then appends empty rows for formulas that have none.
            ForecastValues = new OverwritableCollection<ForecastValue>();
            ForecastValues.OverwriteFrom(this.Entity.ForecastValues, false);
            await FillMissingFormulas();
            BuildSelectionContext();
        }

        /// <summary>
        /// For General lists the entity's forecast values are split by formula type into the
        /// persisted recipe and ration collections before the base class handles pending changes.
        /// </summary>
        public override Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
        {
            if (Entity.DomainSubType == BestmixForecastListType.General)
            {
                Entity.PersistedRecipeForecastListValues = new ForecastValueCollection(Entity.ForecastValues.Where(x => x.FormulaTypeName == BestmixDomainType.Recipe.Name));
                Entity.PersistedRationForecastListValues = new ForecastValueCollection(Entity.ForecastValues.Where(x => x.FormulaTypeName == BestmixDomainType.Ration.Name));

            }

            return base.HandlePendingChanges(confirmAction, denyAction);
        }

        /// <summary>
        /// Both formula lists are requested with HasReadPermission set to True. For a customer
        /// list, only formulas with CustomerId -1 or the list's own customer are kept.
        /// </summary>
        private async Task FillMissingFormulas()
        {
            var apiFilter = ApiFilter.ForField("HasReadPermission", "True");
            IList<ListRecipe> allRecipes = await ApiClient.GetListObjects<ListRecipe>(apiFilter);
            IList<ListRation> allRations = await ApiClient.GetListObjects<ListRation>(apiFilter);
            // New rows get the working dataset's consumption weight unit, or 0 when it has none.
            int recipeConsWeightUnitId = Wds.ConsumptionWeightUnitId ?? 0;

            if (this.Entity.CustomerId != -1)
            {
                allRecipes = allRecipes.Where(f => f.CustomerId == -1 || f.CustomerId == this.Entity.CustomerId).ToList();
                allRations = allRations.Where(f => f.CustomerId == -1 || f.CustomerId == this.Entity.CustomerId).ToList();
            }

            List<ForecastValue> values = [];
            // Ids already present in the entity or in ForecastValues are collected first, so a
            // second call after a customer change adds only the formulas still missing.
            var existingRecipeIds = new HashSet<int>(this.Entity.ForecastValues.Where(x => x.FormulaTypeName == "Recipe").Select(x => x.FormulaId));
            existingRecipeIds.AddRange(this.ForecastValues.Where(x => x.FormulaTypeName == "Recipe").Select(x => x.FormulaId));

            foreach (ListRecipe recipe in allRecipes)
            {
                // HashSet.Add returns false for an id already present, which also stops a formula
                // id repeated in the API list from being added twice. For example, with entity
                // recipe 5 and API recipes 5 and 8, only 8 is added.
                if (!existingRecipeIds.Add(recipe.Id))
                {
                    continue;
                }

                values.Add(new ForecastValue { FormulaId = recipe.Id, FormulaTypeName = "Recipe", ConsumptionWeightUnitId = recipeConsWeightUnitId });
            }

            var existingRationsIds = new HashSet<int>(this.Entity.ForecastValues.Where(x => x.FormulaTypeName == "Ration").Select(x => x.FormulaId));
            existingRationsIds.AddRange(this.ForecastValues.Where(x => x.FormulaTypeName == "Ration").Select(x => x.FormulaId));

            foreach (ListRation ration in allRations)
            {
                if (!existingRationsIds.Add(ration.Id))
                {
                    continue;
                }

                values.Add(new ForecastValue { FormulaId = ration.Id, FormulaTypeName = "Ration", ConsumptionWeightUnitId = recipeConsWeightUnitId });
            }

            // All new rows are appended in one call after both loops.
            this.ForecastValues.AddRange(values);
        }

        public List<ListFolder> AllowedFolders
        {
            get { return this._allowedFolders; }
            set
            {
                if (Equals(this._allowedFolders, value))
                {
                    return;
                }

                this._allowedFolders = value;
                OnPropertyChanged(nameof(AllowedFolders));
            }
        }

        /// <summary>
        /// Lists ForecastList folders that the user may create in under the entity's (or fallback)
        /// permission version, sorted by display value. The isCopyToExisting argument is not read
        /// in this body.
        /// </summary>
        public async Task SetAllowedFolders(bool isCopyToExisting = false)
        {
            var allFolders = await ApiClient.GetListObjects<ListFolder>();
            allFolders = [.. allFolders.Where(x => x.DomainTypeName == BestmixDomainType.ForecastList.Name)];

            allFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(allFolders, BestmixDomainType.ForecastList,
                nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId), EntityPermission.Create, [this.Entity.PermissionVersionName ?? this.PermissionVersionName]);

            AllowedFolders = [.. allFolders.OrderBy(x => x.DisplayValue)];

            HashSet<int> allowedFolderIds = [.. this.AllowedFolders.Select(f => (int)f.Id)];
            // When the entity's current folder is not among the allowed ones, the backend sets its
            // FolderId to null through SetForeignKey.
            if (!allowedFolderIds.Contains(this.Entity.FolderId))
            {
                _ = await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, this.Entity, new FunctionArgument().WithString("FolderId").WithInt(null));
            }

        }

        /// <summary>
        /// A concrete folder (non-null, HierarchicalId not -1) filters on that folder id, and
        /// otherwise the filter accepts any of allFoldersIds. Both branches also require
        /// FormulaTypeName to equal the domain type's name. The result goes to the recipe or ration
        /// folder filter depending on domainType.
        /// </summary>
        private void FormulaFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds, NorrorelGridContext<ForecastValue> context, NorrorelDomainType domainType)
        {
            NorrorelFilter<ForecastValue> filter = new();

            if (folder != null && folder.HierarchicalId != -1)
            {
                filter = new NorrorelFilter<ForecastValue>(x => ((Norrorel.Framework.DomainObjectInterfaces.IHasFolderId)x.Formula).FolderId, [folder.Id]);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.FormulaTypeName, NorrorelFilterOperator.Equals, domainType.Name);
                if (domainType == BestmixDomainType.Recipe)
                {
                    ForecastRecipeFolderFilter = filter;
                }
                else
                {
                    ForecastRationFolderFilter = filter;
                }
                return;
            }

            filter = new NorrorelFilter<ForecastValue>();
            filter.AddFilterOrFields(x => ((Norrorel.Framework.DomainObjectInterfaces.IHasFolderId)x.Formula).FolderId, allFoldersIds, false, true);
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.FormulaTypeName, NorrorelFilterOperator.Equals, domainType.Name);
            if (domainType == BestmixDomainType.Recipe)
            {
                ForecastRecipeFolderFilter = filter;
            }
            else
            {
                ForecastRationFolderFilter = filter;
            }
        }

        /// <summary>
        /// The customer lookup offers only customers for which the user may create forecast lists
        /// under the Customer permission version; changes go to CustomerChanged.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ForecastList> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // Here we add the field with the possibility to choose a customer
            if (this.IsCustomerSpecific && this.IsNewlyCreatedEntity && this.IsCustomerEnabled)
            {
                IList<ListCustomer> allCustomers = await ApiClient.GetListObjects<ListCustomer>();

                List<ListCustomer> allAllowedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty<ListCustomer>(
                    allCustomers, BestmixDomainType.ForecastList, nameof(Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId.CustomerId), EntityPermission.Create,
                    [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]);
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Customer,
                    x => x.Customer,
                    allAllowedCustomers,
                    new NorrorelFilter<ListCustomer>(), NorrorelApiFunction.Nothing, CustomerChanged);
            }
            else
            {
                // Otherwise we just add a read-only, one-way bound text field
                formContext.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.D300, null, null, null).WithIsReadOnly(true).WithIsOneWayBinding(true)
                    .WithDynamicIsVisible(() => this.IsCustomerSpecific);
            }

            // The list type can be chosen only while the entity is new; stored entities show it as
            // read-only text.
            if (IsNewlyCreatedEntity)
            {
                formContext.AddFieldEnumLookup(this, BestmixToken.Field_ForecastListType, x => x.DomainSubTypeName, BestmixForecastListType.GetAll(), NorrorelApiFunction.Nothing,
                    DomainSubTypeChanged);
            }
            else
            {
                formContext.AddFieldText(BestmixToken.Field_ForecastListType, n => n.DomainSubType.DisplayValue, DisplayWidth.D300, null, null, null).WithIsReadOnly(true)
                    .WithIsOneWayBinding(true);
            }
        }

        /// <summary>
        /// After the backend changes the subtype, the three tab-visibility flags are re-announced
        /// because each depends on DomainSubType.
        /// </summary>
        private async Task DomainSubTypeChanged(NorrorelEnum bestmixUnitType)
        {
            await ExecuteFunction(ApiFunction.SetForecastListDomainSubType, this.Entity, new FunctionArgument().WithString(bestmixUnitType.Name));
            NotifyOfPropertyChange(() => this.IsRecipeForecastVisible);
            NotifyOfPropertyChange(() => this.IsRationForecastVisible);
            NotifyOfPropertyChange(() => this.IsSelectionForecastVisible);
        }

        /// <summary>
        /// Rows whose formula belongs to a customer are collected before the call and sent as typed
        /// ids with the new customer id, which is null when the customer is cleared. Only on
        /// success are they removed locally, the missing formulas refilled for the new customer,
        /// and the plus button rebuilt so its filter uses the new CustomerId. Refresh runs either
        /// way.
        /// </summary>
        private async Task CustomerChanged(ListCustomer? arg)
        {
            List<ForecastValue> valuesToRemove = [.. this.ForecastValues.Where(f => ((Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId)f.Formula).CustomerId != -1)];
            if ((await this.ExecuteFunction(ApiFunction.SetCustomerForForecastList, this.Entity, new FunctionArgument()
                         .WithInt(arg?.Id)
                         .WithJsonObject(valuesToRemove.Select(v => v.FormulaTypedId).ToList()))).Success)
            {
                this.ForecastValues.RemoveRange(valuesToRemove);
                await this.FillMissingFormulas();

                this.SelectionForecastButtons = new NorrorelMenuItemCollection { this.CreatePlusButton() };
            }

            Refresh();
        }

        /// <summary>
        /// Columns come from the formula overview fields minus the ignored ones, then a unit label
        /// and an editable forecast column. Both formula grids use ForecastValues as items, so the
        /// fixed filter is the only per-grid restriction on that shared collection.
        /// </summary>
        public NorrorelGridContext<ForecastValue> CreateFormulaForecastContext(Type domainType, Expression<Func<INorrorelFilter>> forecastFilter,
            NorrorelUserSettingKey gridUserSettingsKey, int decimals)
        {
            NorrorelGridContext<ForecastValue> ctx = new();

            List<string> ignoredFormulaFields = [
                 NorrorelTranslateToken.Field_Type.Name,
                BestmixToken.Field_Template.Name,
                BestmixToken.Field_CompositionState.Name,
                BestmixToken.Field_ReportCustomer.Name,
                BestmixToken.Field_AsSubrecipe.Name,
                BestmixToken.Field_Forecast.Name];

            ctx.AddSubEntityOverviewFields(forecastValue => forecastValue.Formula, domainType, ignoredFormulaFields);
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
            // Cell edits go to OnFormulaForecastValueEdited, and column-wide replacement goes to
            // ReplaceForecastValues.
            ctx.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.VisualValue, true, decimals, OnFormulaForecastValueEdited).OnColumnReplaceValues = ReplaceForecastValues;
            ctx.DynamicItems = () => ForecastValues;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(gridUserSettingsKey);
            ctx.ShowAutoFilterRow = true;
            ctx.DynamicFixedFilter = forecastFilter;
            // The empty-state callback is chosen by type: ListRecipe gets the recipe permission
            // check, and any other type the ration one.
            if (domainType == typeof(ListRecipe))
            {
                ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineRecipeCurrentEmptyStateCallback));
            }
            else
            {
                ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineRationCurrentEmptyStateCallback));
            }

            return ctx;
        }

        /// <summary>
        /// The helper receives the working dataset, this view model and the saved entity before the
        /// base save handling runs.
        /// </summary>
        public override Task OnAfterEntitySaved()
        {
            OverviewForecastValueHelper.UpdateForecastValues(Wds, this, this.Entity);
            return base.OnAfterEntitySaved();

        }
        /// <summary>
        /// The order of checks sets the state. A held state is kept, and missing read permission on
        /// recipes means Blocked. Active grid filters or any view other than All mean NoResults,
        /// and otherwise the state is Empty.
        /// </summary>
        private void DetermineRecipeCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            bool permissionToLoadData = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe, EntityPermission.Read);
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!permissionToLoadData)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (gridFiltersActive || ForecastFilterValueName != BestmixEntityViewFilter.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// Same decision as the recipe callback, but the permission check is for rations.
        /// </summary>
        private void DetermineRationCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            bool permissionToLoadData = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ration, EntityPermission.Read);
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!permissionToLoadData)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (gridFiltersActive || ForecastFilterValueName != BestmixEntityViewFilter.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }


        /// <summary>
        /// Sends the edited row's typed formula id and its VisualValue to the backend.
        /// </summary>
        private Task OnFormulaForecastValueEdited(RowCellValue arg)
        {
            ForecastValue forecastValue = (ForecastValue)arg.CurrentRow;

            return this.ExecuteFunction(ApiFunction.SetForecastValue, new FunctionArgument().WithTypedId(forecastValue.FormulaTypedId).WithDouble(forecastValue.VisualValue));
        }

        /// <summary>
        /// A null or empty selection opens no dialog. On confirm, the replacement is applied in the
        /// backend to the entity. The new VisualValue and Value are then copied from
        /// Entity.ForecastValues into the matching view rows, found by a domain key built from type
        /// name and id. For example, replacing with 10 on recipe 3 and ration 3 updates two
        /// distinct rows.
        /// </summary>
        private async Task ReplaceForecastValues(IList rows)
        {
            if (rows != null && rows.Count > 0)
            {
                var replaceValueDialog = new ReplaceNumericalDialogViewModel(BestmixToken.Field_Forecast, ReplaceInputType.Decimal,
                    async (inputFields) =>
                    {
                        // Ids are taken from the rows when the dialog is confirmed, not when it
                        // opens.
                        var ids = rows.Cast<ForecastValue>().Select(x => x.FormulaTypedId).ToList();

                        await ExecuteSharedFunction(SharedFunction.ReplaceForecastValues, Entity,
                            new ReplaceForecastValuesArg(inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue, ids));
                        foreach (var formulaTypedId in ids)
                        {
                            var backendEntity = Entity.ForecastValues.Find(formulaTypedId.DomainTypeName, formulaTypedId.Id);
                            var entity = ForecastValues.GetByDomainKey(new ForecastValue { FormulaTypeName = formulaTypedId.DomainTypeName, FormulaId = formulaTypedId.Id }.DomainKey);
                            entity.VisualValue = backendEntity.VisualValue;
                            entity.Value = backendEntity.Value;
                        }
                    });

                await this.DialogProvider.ShowDialog(replaceValueDialog);
            }
        }


        /// <summary>
        /// Only a change of the working dataset's customer rebuilds the customer and site filter;
        /// other keys get only the base handling.
        /// </summary>
        public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken = default)
        {
            await base.HandleAsync(key, cancellationToken);

            if (key == BestmixWorkingDatasetKey.CustomerId)
            {
                ApplyForecastWorkingDataSetFilter();
            }
        }

        /// <summary>
        /// Uses its own WorkingDataSet instance rather than Wds. A CustomerId other than -2 keeps
        /// formulas whose CustomerId is -1 or that customer, so customer 12 keeps {-1, 12}. A
        /// SiteId other than -2 keeps formulas of that site, and a part left null is passed as null
        /// to the And combination.
        /// </summary>
        private void ApplyForecastWorkingDataSetFilter()
        {
            WorkingDataSet wds = new(this.ClientContext);
            var customerFilter = wds.CustomerId != -2 ? (NorrorelFilter<ForecastValue>)new NorrorelFilter<ForecastValue>(x => ((Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId)x.Formula).CustomerId, new List<int> { -1, wds.CustomerId }, false) : null;
            var siteFilter = wds.SiteId != -2 ? (NorrorelFilter<ForecastValue>)new NorrorelFilter<ForecastValue>(x => ((Bestmix.Domain.DomainObjectInterfaces.IHasSiteId)x.Formula).SiteId, wds.SiteId) : null;

            ForecastWorkingDataSetFilter = new NorrorelFilter<ForecastValue>(NorrorelBooleanOperator.And, siteFilter, customerFilter);
        }


        /// <summary>
        /// Called when an entity is opened; CustomerChanged replaces only the button, keeping the
        /// grid context.
        /// </summary>
        private void BuildSelectionContext()
        {
            this.SelectionForecastButtons = new NorrorelMenuItemCollection
            {
                CreatePlusButton()
            };
            SelectionForecastContext = CreateSelectionGridContext();
        }
        /// <summary>
        /// The flyout searches forecast lists of subtype General only. For a list without customer
        /// it also requires CustomerId -1. For customer 12 the filter becomes General AND
        /// (CustomerId = -1 OR CustomerId = 12). Entity.CustomerId is read once here, which is why
        /// CustomerChanged rebuilds the button.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            NorrorelDomainType domainType = BestmixDomainType.ForecastList;
            NorrorelTranslateToken tokenNewModelSearchFlyout = BestmixToken.UILabel_Add.WithParams(domainType?.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            ISelectModelsFromSearchableFlyoutViewModel searchFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(domainType);
            searchFlyout.ActOnAsyncNotification = true;

            NorrorelFilter<ListForecastList> filterForecastLists = new NorrorelFilter<ListForecastList>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixForecastListType.General.Name);
            if (Entity.CustomerId == -1)
            {
                filterForecastLists.AddFilterField(NorrorelBooleanOperator.And, x => x.CustomerId, NorrorelFilterOperator.Equals, -1);
            }
            else
            {
                NorrorelFilter<ListForecastList> customerSpecificFilter = new NorrorelFilter<ListForecastList>();
                customerSpecificFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.CustomerId, NorrorelFilterOperator.Equals, -1);
                customerSpecificFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.CustomerId, NorrorelFilterOperator.Equals, Entity.CustomerId);
                filterForecastLists = new NorrorelFilter<ListForecastList>(NorrorelBooleanOperator.And, filterForecastLists, customerSpecificFilter);
            }
            searchFlyout.Filter = filterForecastLists;

            // Chosen lists are handed over by id and pass through the cap and duplicate checks in
            // AddForecastListSelections.
            searchFlyout.EntitiesSelected += (sender, args) => AddForecastListSelections(args.Entities.Select(x => x.Id));
            return NorrorelPlusButtonBuilder.Create(tokenNewModelSearchFlyout, searchFlyout);
        }

        /// <summary>
        /// Removal is soft. Every selection with a matching SelectedForecastListId is marked
        /// deleted and stays in the collection, and the re-announced ForecastSelectionFilter hides
        /// it in the grid.
        /// </summary>
        private void RemoveForecastListSelections(NorrorelObservableCollection<ForecastListSelection> entitiesToRemove)
        {
            var entityToRemoveIds = entitiesToRemove.Select(e => e.SelectedForecastListId).ToHashSet();
            this.Entity.ForecastListSelections.Where(x => entityToRemoveIds.Contains(x.SelectedForecastListId)).ForEach(x => x.MarkAsDeleted());
            this.NotifyOfPropertyChange(() => this.ForecastSelectionFilter);
        }

        /// <summary>
        /// The non-deleted count is re-checked before each id, and once it reaches 25 the remaining
        /// ids are dropped without notice. With 24 active entries and three new ids, only the first
        /// is added.
        /// </summary>
        private void AddForecastListSelections(IEnumerable<int> entityIds)
        {
            foreach (int entityId in entityIds)
            {
                if (Entity.ForecastListSelections.Where(x => !x.IsDeleted).Count() >= MaxSelectedForecastList)
                {
                    break;
                }

                ForecastListSelection? existingEntity = this.Entity.ForecastListSelections.FirstOrDefault(x => x.SelectedForecastListId == entityId);

                // A deleted entry for the same list is revived with factor 1 instead of adding a
                // duplicate; an active one is left unchanged, keeping its factor.
                if (existingEntity != null)
                {
                    if (existingEntity.IsDeleted)
                    {
                        existingEntity.Factor = 1;
                        existingEntity.ShouldBeDeleted = false;
                    }
                }
                else
                {
                    this.Entity.ForecastListSelections.Add(new ForecastListSelection { SelectedForecastListId = entityId, Factor = 1 });
                }
            }

            this.NotifyOfPropertyChange(() => this.ForecastSelectionFilter);
        }

        /// <summary>
        /// Columns show the selected list's code, description, extended description (hidden by
        /// default) and customer, plus an editable factor.
        /// </summary>
        private NorrorelGridContext<ForecastListSelection> CreateSelectionGridContext()
        {
            NorrorelGridContext<ForecastListSelection> ctx = new();
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.SelectedForecastList.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.SelectedForecastList.DescriptionOrNoDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.SelectedForecastList.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.SelectedForecastList.Customer.DescriptionOrNoDescription);

            // The factor edit writes straight to the row object, with no backend call, unlike
            // forecast value edits.
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Factor, x => x.Factor, true, 2, x =>
            {
                ((ForecastListSelection)x.CurrentRow).Factor = Convert.ToDouble(x.CellValue);
                return Task.CompletedTask;
            });

            NorrorelTranslateToken tokenToShow = BestmixToken.Button_RemoveEntities.WithParams(BestmixDomainType.ForecastList.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            // The Delete key and the context menu entry both remove the grid's selected rows; the
            // menu entry is gated by HasAccessRead.
            ICommand command = CommandBuilder.Create(o => { this.RemoveForecastListSelections(ctx.SelectedItems); }, null, Key.Delete);
            ctx.ContextMenuItems =
            [
                new NorrorelMenuButton(tokenToShow, NorrorelImage.Delete, command, () => HasAccessRead)
            ];

            ctx.HideEntitiesBlockedBySecurity = true;
            // The read permission is evaluated once, when the context is built, and fixed into the
            // empty-state manager.
            bool permissionToLoadData = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.ForecastList, EntityPermission.Read);
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(permissionToLoadData));
            // Items include soft-deleted selections; the fixed filter below is what keeps them out
            // of view.
            ctx.DynamicItems = () => this.Entity.ForecastListSelections;
            ctx.DynamicFixedFilter = () => this.ForecastSelectionFilter;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ForecastList_Edit_SelectionForecastGridContext);
            ctx.ShowAutoFilterRow = true;
            return ctx;
        }

        /// <summary>
        /// Matches rows whose IsDeleted is false; a new instance is built on each read.
        /// </summary>
        public NorrorelFilter<ForecastListSelection> ForecastSelectionFilter => new(x => x.IsDeleted, false);
        private IControlUserSetting _recipeForecastGridUserSettings;
        private IControlUserSetting _rationForecastGridUserSettings;
        private IControlUserSetting _selectionForecastGridUserSettings;
        private FolderNavigationViewModel<ListRecipe> _recipeFolderNavigation;
        private NorrorelGridContext<ForecastValue> _recipeForecastContext;
        private FolderNavigationViewModel<ListRation> _rationFolderNavigation;
        private NorrorelGridContext<ForecastValue> _rationForecastContext;
        private NorrorelFilter<ForecastValue> _forecastWorkingDataSetFilter;
        private NorrorelFilter<ForecastValue> _forecastRecipeFolderFilter;
        private NorrorelFilter<ForecastValue> _forecastRationFolderFilter;
        private NorrorelFilter<ForecastValue> _forecastRecipeQueryFilter;
        private NorrorelMenuItemCollection _recipeFilterButtons;
        private NorrorelMenuItemCollection _rationFilterButtons;
        private NorrorelFilter<ForecastValue> _forecastValueFilter;
        private string _forecastFilterValueName;
        private NorrorelEnum _recipeForecastFilterValueToken;
        private NorrorelEnum _rationForecastFilterValueToken;
        private NorrorelFilterDropdownContext _recipeForecastFilterDropdownContext;
        private NorrorelFilterDropdownContext _rationForecastFilterDropdownContext;
        private bool _isCustomerSpecific;
        private bool _isCustomerEnabled;

        /// <summary>
        /// View-side working copy of the entity's forecast values plus the empty rows added for
        /// missing formulas; both formula grids display it.
        /// </summary>
        private OverwritableCollection<ForecastValue> _forecastValues;

        public OverwritableCollection<ForecastValue> ForecastValues
        {
            get
            {
                return this._forecastValues;
            }
            set
            {
                if (Equals(this._forecastValues, value))
                {
                    return;
                }

                this._forecastValues = value;
                OnPropertyChanged(nameof(ForecastValues));
            }
        }
        /// <summary>
        /// Created in the parameterless constructor and never replaced.
        /// </summary>
        private WorkingDataSet Wds { get; }
        private IFilterControlViewModel _filterControlViewModel;

        public IFilterControlViewModel FilterControlViewModel
        {
            get
            {
                return this._filterControlViewModel;
            }
            set
            {
                if (Equals(this._filterControlViewModel, value))
                {
                    return;
                }

                this._filterControlViewModel = value;
                OnPropertyChanged(nameof(FilterControlViewModel));
            }
        }

        private NorrorelGridContext<ForecastListSelection> _selectionForecastContext;
        private NorrorelMenuItemCollection _selectionForecastButtons;
        private List<ListFolder> _allowedFolders;

        public NorrorelGridContext<ForecastListSelection> SelectionForecastContext
        {
            get
            {
                return this._selectionForecastContext;
            }
            set
            {
                if (Equals(this._selectionForecastContext, value))
                {
                    return;
                }

                this._selectionForecastContext = value;
                OnPropertyChanged(nameof(SelectionForecastContext));
            }
        }

        public NorrorelMenuItemCollection SelectionForecastButtons
        {
            get
            {
                return this._selectionForecastButtons;
            }
            set
            {
                if (Equals(this._selectionForecastButtons, value))
                {
                    return;
                }

                this._selectionForecastButtons = value;
                OnPropertyChanged(nameof(SelectionForecastButtons));
            }
        }

        /// <summary>
        /// Only the general tab reports fields, namely those bound in the header form; every other
        /// tab index returns an empty list.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            return tabIndex == TabIndexGeneral ? base.TabValidator.GetBoundFields(base.HeaderFormContext) : [];
        }
    }
}
