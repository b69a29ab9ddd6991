/*
 * Runs the list-of-ingredients part of the recipe declaration screen. InitializeListOfIngredients
 * loads the declaration tree rows from the API and wraps them in a navigation tree. It stops if
 * any declaration set lacks a water ingredient. Otherwise it initialises or updates the entity's
 * ingredient settings through a shared function and reselects the row remembered in user settings.
 * Each row selection fetches a labeling component for that row, which feeds a settings form and
 * one of two detail grid contexts. Flags such as SettingsAndDetailsVisible, SplitCategoryIsVisible
 * and the selected sub-tab are shared state that these steps set for one another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
    {
        public const string PriorityColumnNameIdentifier = "Priority";

        private bool _recalculateToOneHundred;
        private bool _isRecipeDeclarationInitialized;
        private bool _isDeclareAsModified;
        private IEnumerable<ListDeclarationIngredient> _prefetchedDeclarationIngredients;
        private Dictionary<int, string> _viewModeUserSetting;
        private ApplicationSettings _appSettings;
        private readonly RecipeTemplate _recipeTemplate;
        /// <summary>
        /// The values 0 and 1 match the SelectedTabIndex values that InitializeListOfIngredients
        /// returns to when it has to leave this tab.
        /// </summary>
        private const int TabIndexSettings = 0;
        private const int TabIndexRecipeDeclaration = 1;
        private const int TabIndexListOfIngredients = 2;
        private const int TabIndexRecipeLabels = 3;
        private FormulaOpenedFrom _formulaOpenedFrom;
        private Task _initializeSettingsTab;

        private NorrorelFormContext<LabelingComponentDto> _settingsFormContext;
        public NorrorelFormContext<LabelingComponentDto> SettingsFormContext
        {
            get
            {
                return _settingsFormContext;
            }
            set
            {
                // An equal value returns early, so bound views get a PropertyChanged notification
                // only on a real change; the other hand-written setters below follow the same
                // pattern.
                if (object.Equals((object)_settingsFormContext, (object)value))
                {
                    return;
                }
                _settingsFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SettingsFormContext)));
            }
        }
        private Dictionary<int, DeclarationIngredient> _selectedDeclarationIngredients;

        public Dictionary<int, DeclarationIngredient> SelectedDeclarationIngredients
        {
            get
            {
                return _selectedDeclarationIngredients;
            }
            set
            {
                if (object.Equals((object)_selectedDeclarationIngredients, (object)value))
                {
                    return;
                }
                _selectedDeclarationIngredients = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedDeclarationIngredients)));
            }
        }
        private Dictionary<int, DeclarationCategory> _selectedDeclarationCategories;

        public Dictionary<int, DeclarationCategory> SelectedDeclarationCategories
        {
            get
            {
                return _selectedDeclarationCategories;
            }
            set
            {
                if (object.Equals((object)_selectedDeclarationCategories, (object)value))
                {
                    return;
                }
                _selectedDeclarationCategories = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedDeclarationCategories)));
            }
        }

        public override NorrorelTranslateToken NoDetailsToken
        {
            get
            {
                // The click-a-row prompt is given only when the tree has rows; with no rows there
                // is nothing to click, so the empty token is returned.
                if (!(TreeViewRows).IsNullOrEmpty())
                {
                    return BestmixToken.Field_ClickInTheLeftPaneOnCompositionComponent.WithParamsToLower(BestmixDomainType.LabelDefinition.TranslateToken);
                }
                return NorrorelTranslateToken.Empty;
            }
        }

        public NorrorelUserSettingKey Recipe_ListOfIngredientsViewKey => UserSettingKey.Recipe_ListOfIngredientsView;

        private IControlUserSetting _listOfIngredientsViewUserSettings;
        public IControlUserSetting ListOfIngredientsViewUserSettings
        {
            get
            {
                return _listOfIngredientsViewUserSettings;
            }
            set
            {
                if (object.Equals((object)_listOfIngredientsViewUserSettings, (object)value))
                {
                    return;
                }
                _listOfIngredientsViewUserSettings = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ListOfIngredientsViewUserSettings)));
            }
        }
        private bool _settingsAndDetailsVisible;

        public bool SettingsAndDetailsVisible
        {
            get
            {
                return _settingsAndDetailsVisible;
            }
            set
            {
                if (_settingsAndDetailsVisible == value)
                {
                    return;
                }
                _settingsAndDetailsVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SettingsAndDetailsVisible)));
            }
        }

        /// <summary>
        /// Re-evaluated on each read, so the UseForOptimization field follows the current function
        /// permission instead of a cached value.
        /// </summary>
        public bool IsUseForOptimizationReadOnly => !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageUseForOptimization);

        private int _selectedSubTabIndex;

        public int SelectedSubTabIndex
        {
            get
            {
                return _selectedSubTabIndex;
            }
            set
            {
                if (_selectedSubTabIndex == value)
                {
                    return;
                }
                _selectedSubTabIndex = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSubTabIndex)));
            }
        }

        /// <summary>
        /// Sub-tab indices inside the list-of-ingredients tab; GetOrCreateLabelingComponent
        /// switches to the details sub-tab whenever a row with a layout component is loaded.
        /// </summary>
        private const int TabIndexListOfIngredientsSettings = 0;
        private const int TabIndexListOfIngredientsDetails = 1;

        /// <summary>
        /// Last sub-tab index handled by OnSelectedSubTabIndexChanged, used to ignore notifications
        /// that do not change the tab.
        /// </summary>
        private int _previousSelectedSubTabIndex;

        public async Task InitializeListOfIngredients()
        {
            // Re-entry guard: a second call while one is still awaiting returns at once instead of
            // loading and rebuilding the tree twice.
            if (IsInitializingListOfIngredients)
            {
                return;
            }
            IsInitializingListOfIngredients = true;
            // Cleared in finally, so the early return for a missing water ingredient or an
            // exception from an awaited call cannot leave later initialisations returning at once.
            try
            {
                // The details panel starts hidden and is shown again only if a selected row turns
                // out to have a layout component.
                IsBlocked = false;
                SettingsAndDetailsVisible = false;
                ListOfIngredientsViewUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, Recipe_ListOfIngredientsViewKey.Name));
                await GetOrCreateTreeViewRows();
                // The navigation context must exist before RefreshDeclaration, because
                // SelectInitialRow writes its SelectedItem.
                CreateListIngredientNavigationContext();
                // A declaration set without a water ingredient blocks the whole tab. After the
                // message, the user is sent back to the tab they came from, either 0 or 1, and
                // that tab is reinitialised; any other previous index leaves the tab selection
                // unchanged.
                if (TreeViewRows.Any(x => x.DeclarationSetIsMissingWaterIngredient))
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotContinueBecauseThereIsNowWaterDeclarationIngredient,
                        BestmixDomainType.DeclarationIngredient.TranslateToken, MsgBoxButton.OK, MsgBoxImage.Warning,false, false, MsgBoxResult.Yes);
                    if (PreviousSelectedTabIndex == 0)
                    {
                        SelectedTabIndex = 0;
                        await OnActivated();
                    }
                    else if (PreviousSelectedTabIndex == 1)
                    {
                        SelectedTabIndex = 1;
                        await InitializeRecipeDeclaration();
                    }
                    return;
                }
                // Reset once the tab has loaded successfully.
                PreviousSelectedTabIndex = 0;
                await RefreshDeclaration();
                // SelectInitialRow has already fetched a component for the chosen row; this
                // fetches it again so SelectedLabelingComponent matches the final
                // SelectedTreeViewRow.
                SelectedLabelingComponent = await GetOrCreateLabelingComponent();
                if (SettingsAndDetailsVisible)
                {
                    CreateSettingsFormContext();
                }
            }
            finally
            {
                IsInitializingListOfIngredients = false;
            }
        }

        private async Task RefreshDeclaration()
        {
            // An entity with no ingredient settings (null or empty) has them created from the
            // current tree rows; otherwise the existing settings are updated against the same
            // rows.
            if (Entity.ListIngredientsSettings == null || Entity.ListIngredientsSettings.Count == 0)
            {
                await ExecuteSharedFunction(SharedFunction.RecipeInitializeListOfIngrendients, Entity, new FunctionArgument().WithJsonObject((object)TreeViewRows));
            }
            else
            {
                await ExecuteSharedFunction(SharedFunction.RecipeUpdateLabelDefinitionCompositionComponents, Entity, new FunctionArgument().WithJsonObject((object)TreeViewRows));
            }
            // Row selection runs only after the shared function, so the labeling component is
            // fetched against the refreshed entity.
            await SelectInitialRow();
        }

        public void OnSelectedSubTabIndexChanged()
        {
            // Repeated notifications for the same index do nothing, so the grid is not rebound
            // needlessly.
            if (SelectedSubTabIndex == _previousSelectedSubTabIndex)
            {
                _previousSelectedSubTabIndex = SelectedSubTabIndex;
                return;
            }
            _previousSelectedSubTabIndex = SelectedSubTabIndex;
            // ActiveGridContext is captured before anything is cleared. It is set back after a
            // null assignment, so the bound grid sees a change and rebinds on the newly shown
            // sub-tab. IsDefaultGridContext decides which of the two properties is used.
            NorrorelGridContext<ListOfIngredientDetailRow> previousGridContext = ActiveGridContext;
            if (IsDefaultGridContext)
            {
                DetailsGridContext = null;
                DetailsGridContext = previousGridContext;
            }
            else
            {
                DetailsGridContextWithGridBands = null;
                DetailsGridContextWithGridBands = previousGridContext;
            }
        }

        private void CreateListIngredientNavigationContext()
        {
            var grid = GridContextBuilder.CreateTreeContext<ListIngredientsSettingsLabelDefinitionTreeViewRow>();
            // A lambda rather than a copy, so the tree shows whatever list TreeViewRows holds
            // later, including after GetOrCreateTreeViewRows replaces it.
            grid.DynamicItems = () => TreeViewRows;
            // The grid calls the one-argument overload, which does not force a reload when the
            // user clicks the row that is already selected.
            grid.SelectedItemChanged = SelectedHierarchyItemChanged;
            ListIngredientNavigationContext = grid;
        }

        private async Task GetOrCreateTreeViewRows()
        {
            // Product masters are loaded lazily, only the first time or when the list is empty.
            if (ProductMasterLabelDefinitionRows.IsNullOrEmpty())
            {
                await LoadProductMasters();
            }
            // Only rows marked Use that are actual rows are sent to the API, which returns the
            // tree rows as JSON.
            var response = await ExecuteFunction(ApiFunction.RecipeGetDeclarationTreeViewRows, Entity, new FunctionArgument().WithJsonObject((object)ProductMasterLabelDefinitionRows.Where(x => x.Use && x.IsActualRow)));
            TreeViewRows = response.Result.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
        }

        private async Task SelectInitialRow()
        {
            // A missing stored value becomes an empty string, so the comparison below never meets
            // null.
            string storedTreeViewRow = UserSettingsService.Data.GetValueForKey(UserSettingKey.Recipe_Edit_Declaration_TreeView.Name) ?? string.Empty;
            ListIngredientsSettingsLabelDefinitionTreeViewRow itemToSelect = TreeViewRows.FirstOrDefault(tvr => tvr.UserSettingValue == storedTreeViewRow);
            if (itemToSelect == null)
            {
                // Fallback when the stored row no longer exists: the first row with a parent,
                // which skips root rows. If the tree is empty, itemToSelect stays null and the
                // handler below returns without doing anything.
                itemToSelect = TreeViewRows.FirstOrDefault(x => x.ParentId.HasValue);
            }
            ListIngredientNavigationContext.SelectedItem = itemToSelect;
            // Forced, so the component is loaded even when SelectedTreeViewRow already holds an
            // equal row from an earlier visit.
            await SelectedHierarchyItemChanged(itemToSelect, true);
        }

        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg)
        {
            await SelectedHierarchyItemChanged(arg, false);
        }

        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg, bool force)
        {
            if (arg == null) return;

            if (!force)
            {
                // Rows are compared by UserSettingValue, not by reference, so a re-created row
                // object for the same node does not trigger a reload.
                if (arg.UserSettingValue == SelectedTreeViewRow?.UserSettingValue) return;
            }

            SelectedTreeViewRow = arg;
            // The tree row must be assigned before this call, because GetOrCreateLabelingComponent
            // reads SelectedTreeViewRow.
            SelectedLabelingComponent = await GetOrCreateLabelingComponent();
            NotifyOfPropertyChange(() => IsDefaultGridContext);
            NotifyOfPropertyChange(() => IsPriorityRuleVisible);

            // SettingsAndDetailsVisible was just set by GetOrCreateLabelingComponent, so the form
            // and grids are rebuilt only for rows with a layout component.
            if (SettingsAndDetailsVisible)
            {
                // Column settings of both existing grids are saved before the grids are replaced,
                // so layout changes are not lost.
                DetailsGridContext?.SaveUserSettings?.Invoke();
                DetailsGridContextWithGridBands?.SaveUserSettings?.Invoke();
                CreateSettingsFormContext();
                CreateDetailRows();
                IsUseForOptimizationChecked = SelectedLabelingComponent.UseForOptimization;

                // The rehydrated-weight QUID rule uses the grid with bands; every other rule uses
                // the default details grid.
                if (SelectedLabelingComponent.QuidRule != BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
                {
                    DetailsGridContext = CreateDetailsGridContext(true);
                }
                else
                {
                    DetailsGridContextWithGridBands = CreateDetailsGridContext(true);
                }
            }
            if (arg != null)
            {
                // The selection is stored so the next SelectInitialRow can restore this row.
                UserSettingsService.Data.SetValueForKey(UserSettingKey.Recipe_Edit_Declaration_TreeView.Name, arg.UserSettingValue);
            }
        }


        private async Task<LabelingComponentDto> GetOrCreateLabelingComponent()
        {
            // Callers always get a non-null object: an empty DTO when there is no selected row or
            // when the row has no layout component.
            LabelingComponentDto labelingComponentDto = new LabelingComponentDto();
            if (SelectedTreeViewRow != null)
            {
                if (SelectedTreeViewRow.LayoutComponentId.HasValue)
                {
                    SettingsAndDetailsVisible = true;
                    // Switching to the details sub-tab here also goes through
                    // OnSelectedSubTabIndexChanged if the view calls it on change.
                    SelectedSubTabIndex = TabIndexListOfIngredientsDetails;
                    // Both the layout component id and the whole row are sent; the shared function
                    // returns the component as JSON.
                    var json = await ExecuteSharedFunction(SharedFunction.RecipeGetOrCreateLabelingSettingComponent, Entity,
                        new FunctionArgument().WithInt(SelectedTreeViewRow.LayoutComponentId.Value).WithJsonObject((object)SelectedTreeViewRow));
                    labelingComponentDto = json.Result.Json.FromJson<LabelingComponentDto>();
                    // The split-category checkbox is shown only when the component is declared as
                    // ingredients and categories.
                    SplitCategoryIsVisible = labelingComponentDto.DeclareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name;
                    return labelingComponentDto;
                }
            }

            if (SelectedTreeViewRow != null)
            {
                // Root rows hide the panel. A child row without a layout component leaves
                // visibility as it was, which InitializeListOfIngredients has already reset to
                // false.
                if (!SelectedTreeViewRow.ParentId.HasValue)
                {
                    SettingsAndDetailsVisible = false;
                }
            }

            return labelingComponentDto;
        }

        private void CreateSettingsFormContext()
        {
            var stfc = new NorrorelFormContext<LabelingComponentDto>();
            // Building the form always makes the settings panel visible, even when called straight
            // from InitializeListOfIngredients.
            SettingsAndDetailsVisible = true;
            stfc.AddFieldText(BestmixToken.Field_DeclarationSet, x => x.DeclarationSet.DescriptionOrNoDescription, DisplayWidth.W300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);
            stfc.AddFieldText(BestmixToken.Field_AlternativeSet, x => x.AlternativeSet.DescriptionOrNoDescription, DisplayWidth.W300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);
            // Shown but never editable: the enabled state is a constant false.
            stfc.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintValue).WithDynamicIsEnabled(() => false).WithIsOneWayBinding(true);
            stfc.AddFieldText(BestmixToken.Field_QuidRule, x => x.QuidRuleDisplayValue, DisplayWidth.W300).WithIsOneWayBinding(true).WithIsReadOnly(true);
            // DeclareAs, SplitCategory and UseForOptimization are the only fields with edit
            // handlers; all other fields are read-only, one-way displays.
            stfc.AddFieldEnumLookup(BestmixToken.Field_DeclareAs, x => x.DeclareAs, NorrorelEnum.GetAll<LayoutComponentDeclareAs>(),
                OnDeclareAsEdited, DisplayWidth.W300);

            stfc.AddFieldCheckBox(BestmixToken.Field_SplitCategory, x => x.SplitCategory, OnSplitCategoryEdited)
                .WithDynamicIsVisible(() => SplitCategoryIsVisible)
                .WithIsOneWayBinding(true);

            stfc.AddFieldCheckBox(BestmixToken.Field_UseForOptimization, x => x.UseForOptimization, OnUseOptimizationEdited)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Field_UseForOptimization,
                        BestmixToken.Field_ExtraConstraintsUsedWhenOptimizing, this))
                .WithDynamicIsReadOnly(() => IsUseForOptimizationReadOnly);

            // The entity is assigned after all fields are defined. The form binds to the current
            // SelectedLabelingComponent object, so the caller must set that property before
            // calling this method.
            stfc.Entity = SelectedLabelingComponent;
            SettingsFormContext = stfc;
        }

        /// <summary>
        /// Set by GetOrCreateLabelingComponent from the component's DeclareAs value; the settings
        /// form reads it dynamically to show the split-category field.
        /// </summary>
        public bool SplitCategoryIsVisible
        {
            get
            {
                return _splitCategoryIsVisible;
            }
            set
            {
                if (_splitCategoryIsVisible == value)
                {
                    return;
                }
                _splitCategoryIsVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SplitCategoryIsVisible)));
            }
        }
        private bool _splitCategoryIsVisible;
    }
}
