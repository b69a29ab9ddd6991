/*
 * Holds the tab, blocking and product-master state of the recipe declaration view model, and the
 * startup and activation logic that fills them. The constructor captures the recipe template and
 * where the formula was opened from. Those two values decide which sub-tabs are visible and which
 * tab opens first. OnInitialized starts InitializeSettingsTab, picks the default tab while that
 * task is still running, then awaits it. InitializeSettingsTab works out the blocked state,
 * compendium-rule access, grid layout, product masters and the compendium-rule grid contexts.
 * OnActivated repeats the blocked check on each activation and reloads the list of ingredients
 * when that tab is showing.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Utilities;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
{
      /// <summary>
      /// Positions that SelectedTabIndex and PreviousSelectedTabIndex take. ActivateDefaultTab maps
      /// the template's default sub-tab name onto one of these four values.
      /// </summary>
      private const int DeclarationSettingsTabIndex = 0;
      private const int RecipeDeclarationTabIndex = 1;
      private const int ListOfIngredientsTabIndex = 2;
      private const int RecipeLabelsTabIndex = 3;

      private string blockingReasons = BestmixRecipeDeclarationViewMode.Composition.Name;
      private NorrorelObservableCollection<ProductMasterLabelDefinitionRow> productMasterLabelDefinitionRows = [];

      private bool _isInitializingListOfIngredients;
      /// <summary>
      /// Like every setter here, it returns early when the value is unchanged, so PropertyChanged
      /// is raised only on a real change.
      /// </summary>
      public bool IsInitializingListOfIngredients
      {
            get => _isInitializingListOfIngredients;
            private set
            {
                  if (_isInitializingListOfIngredients == value)
                  {
                        return;
                  }

                  _isInitializingListOfIngredients = value;
                  OnPropertyChanged(nameof(IsInitializingListOfIngredients));
            }
      }

      private bool _isBlocked;
      /// <summary>
      /// Set only through SetCurrentView in this file. While it is true, OnActivated returns before
      /// loading the list of ingredients.
      /// </summary>
      public bool IsBlocked
      {
            get => _isBlocked;
            set
            {
                  if (_isBlocked == value)
                  {
                        return;
                  }

                  _isBlocked = value;
                  OnPropertyChanged(nameof(IsBlocked));
            }
      }

      private NorrorelTranslateToken _blockedToken;
      /// <summary>
      /// Reason shown for a blocked recipe. SetCurrentView does not touch it when it clears
      /// IsBlocked, so it keeps the last reason it was given.
      /// </summary>
      public NorrorelTranslateToken BlockedToken
      {
            get => _blockedToken;
            set
            {
                  if (Equals(_blockedToken, value))
                  {
                        return;
                  }

                  _blockedToken = value;
                  OnPropertyChanged(nameof(BlockedToken));
            }
      }

      /// <summary>
      /// False only for the two Multiblend origins. It gates the preview and three of the four
      /// sub-tab visibilities; the list of ingredients is not gated by it.
      /// </summary>
      public bool IsNotOpenedFromMultiblend => _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
      public bool IsPreviewVisible => IsNotOpenedFromMultiblend;

      private bool _hasAccessCompendiumRules;
      public bool HasAccessCompendiumRules
      {
            get => _hasAccessCompendiumRules;
            private set
            {
                  if (_hasAccessCompendiumRules == value)
                  {
                        return;
                  }

                  _hasAccessCompendiumRules = value;
                  OnPropertyChanged(nameof(HasAccessCompendiumRules));
            }
      }

      /// <summary>
      /// A null ProductMasters makes the lifted comparison false, so the context shows only with
      /// two or more masters. For example, one master gives 1 &gt; 1, which is false.
      /// </summary>
      public bool ShowProductMastersContext => ProductMasters?.Count > 1;

      private NorrorelMenuItemCollection _productMasterButtons;
      public NorrorelMenuItemCollection ProductMasterButtons
      {
            get => _productMasterButtons;
            private set
            {
                  if (Equals(_productMasterButtons, value))
                  {
                        return;
                  }

                  _productMasterButtons = value;
                  OnPropertyChanged(nameof(ProductMasterButtons));
            }
      }

      public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Declaration;
      public NorrorelTranslateToken SelectionsToken => BestmixToken.Navigation_Selections;
      public NorrorelTranslateToken CompendiumRulesToken => BestmixDomainType.CompendiumRule.TranslateTokenPlural;

      private ListProductMaster _selectedProductMaster;
      /// <summary>
      /// InitializeSettingsTab sets this to the first loaded master when compendium rules are in
      /// use.
      /// </summary>
      public ListProductMaster SelectedProductMaster
      {
            get => _selectedProductMaster;
            set
            {
                  if (Equals(_selectedProductMaster, value))
                  {
                        return;
                  }

                  _selectedProductMaster = value;
                  OnPropertyChanged(nameof(SelectedProductMaster));
            }
      }

      private NorrorelTranslateToken _selectedProductMastersDisplayValue;
      public NorrorelTranslateToken SelectedProductMastersDisplayValue
      {
            get => _selectedProductMastersDisplayValue;
            set
            {
                  if (Equals(_selectedProductMastersDisplayValue, value))
                  {
                        return;
                  }

                  _selectedProductMastersDisplayValue = value;
                  OnPropertyChanged(nameof(SelectedProductMastersDisplayValue));
            }
      }

      private IControlUserSetting? _declarationGridUserSettings;
      public IControlUserSetting? DeclarationGridUserSettings
      {
            get => _declarationGridUserSettings;
            set
            {
                  if (Equals(_declarationGridUserSettings, value))
                  {
                        return;
                  }

                  _declarationGridUserSettings = value;
                  OnPropertyChanged(nameof(DeclarationGridUserSettings));
            }
      }

      private IControlUserSetting? _compendiumRulesGridUserSettings;
      public IControlUserSetting? CompendiumRulesGridUserSettings
      {
            get => _compendiumRulesGridUserSettings;
            set
            {
                  if (Equals(_compendiumRulesGridUserSettings, value))
                  {
                        return;
                  }

                  _compendiumRulesGridUserSettings = value;
                  OnPropertyChanged(nameof(CompendiumRulesGridUserSettings));
            }
      }

      private string? _declarationGridRows;
      /// <summary>
      /// Row layout for the declaration grid, chosen in InitializeSettingsTab: "*,Auto,*" gives
      /// three rows when compendium rules are available, and "*" gives a single row. The comparison
      /// is ordinal, so only an exact string change notifies.
      /// </summary>
      public string? DeclarationGridRows
      {
            get => _declarationGridRows;
            private set
            {
                  if (string.Equals(_declarationGridRows, value, StringComparison.Ordinal))
                  {
                        return;
                  }

                  _declarationGridRows = value;
                  OnPropertyChanged(nameof(DeclarationGridRows));
            }
      }

      private string? _compendiumRulesGridColumns;
      public string? CompendiumRulesGridColumns
      {
            get => _compendiumRulesGridColumns;
            private set
            {
                  if (string.Equals(_compendiumRulesGridColumns, value, StringComparison.Ordinal))
                  {
                        return;
                  }

                  _compendiumRulesGridColumns = value;
                  OnPropertyChanged(nameof(CompendiumRulesGridColumns));
            }
      }

      public bool CanEditSelections => !IsViewMode;

      private NorrorelGridContext<ProductMasterLabelDefinitionRow> _productMasterLabelDefinitionsContext;
      public NorrorelGridContext<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionsContext
      {
            get => _productMasterLabelDefinitionsContext;
            set
            {
                  if (Equals(_productMasterLabelDefinitionsContext, value))
                  {
                        return;
                  }

                  _productMasterLabelDefinitionsContext = value;
                  OnPropertyChanged(nameof(ProductMasterLabelDefinitionsContext));
            }
      }

      private INorrorelGridContext _productMastersContext;
      public INorrorelGridContext ProductMastersContext
      {
            get => _productMastersContext;
            private set
            {
                  if (Equals(_productMastersContext, value))
                  {
                        return;
                  }

                  _productMastersContext = value;
                  OnPropertyChanged(nameof(ProductMastersContext));
            }
      }

      private INorrorelGridContext _compendiumRulesContext;
      public INorrorelGridContext CompendiumRulesContext
      {
            get => _compendiumRulesContext;
            private set
            {
                  if (Equals(_compendiumRulesContext, value))
                  {
                        return;
                  }

                  _compendiumRulesContext = value;
                  OnPropertyChanged(nameof(CompendiumRulesContext));
            }
      }

      private NorrorelFilter<ProductMasterCompendiumRuleRow> _productMasterFilter;
      /// <summary>
      /// Restricts compendium-rule rows by ProductMasterId. InitializeSettingsTab sets it to the
      /// first master's id. The rules context reads it through a getter, so replacing it takes
      /// effect there.
      /// </summary>
      public NorrorelFilter<ProductMasterCompendiumRuleRow> ProductMasterFilter
      {
            get => _productMasterFilter;
            private set
            {
                  if (Equals(_productMasterFilter, value))
                  {
                        return;
                  }

                  _productMasterFilter = value;
                  OnPropertyChanged(nameof(ProductMasterFilter));
            }
      }

      public NorrorelObservableCollection<ProductMasterLabelDefinitionRow> ProductMasterLabelDefinitionRows
      {
            get => productMasterLabelDefinitionRows;
            set
            {
                  if (Equals(productMasterLabelDefinitionRows, value))
                  {
                        return;
                  }

                  productMasterLabelDefinitionRows = value;
                  OnPropertyChanged(nameof(ProductMasterLabelDefinitionRows));
            }
      }

      private NorrorelObservableCollection<ProductMasterCompendiumRuleRow> _productMasterCompendiumRules;
      public NorrorelObservableCollection<ProductMasterCompendiumRuleRow> ProductMasterCompendiumRules
      {
            get => _productMasterCompendiumRules;
            set
            {
                  if (Equals(_productMasterCompendiumRules, value))
                  {
                        return;
                  }

                  _productMasterCompendiumRules = value;
                  OnPropertyChanged(nameof(ProductMasterCompendiumRules));
            }
      }

      private IList<ListProductMaster>? _productMasters;
      /// <summary>
      /// Consumed through a getter by ProductMastersContext, so that context always reads the
      /// current list.
      /// </summary>
      public IList<ListProductMaster>? ProductMasters
      {
            get => _productMasters;
            set
            {
                  if (Equals(_productMasters, value))
                  {
                        return;
                  }

                  _productMasters = value;
                  // ShowProductMastersContext is computed from this list, so it must be announced
                  // too, or bindings to it would keep the old count.
                  OnPropertyChanged(nameof(ShowProductMastersContext));
                  OnPropertyChanged(nameof(ProductMasters));
            }
      }

      private int _selectedTabIndex;
      /// <summary>
      /// Read after initialization and on activation to decide whether the list of ingredients has
      /// to be loaded.
      /// </summary>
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

      private int _previousSelectedTabIndex;
      public int PreviousSelectedTabIndex
      {
            get => _previousSelectedTabIndex;
            set
            {
                  if (_previousSelectedTabIndex == value)
                  {
                        return;
                  }

                  _previousSelectedTabIndex = value;
                  OnPropertyChanged(nameof(PreviousSelectedTabIndex));
            }
      }

      /// <summary>
      /// Visibility comes from the template's sub-tab settings. Any null link in the chain compares
      /// unequal to true, so a missing template or missing settings hides the tab. The
      /// list-of-ingredients tab ignores the Multiblend origin, which matches ActivateDefaultTab
      /// forcing that tab for Multiblend.
      /// </summary>
      public bool SettingsIsVisible => IsNotOpenedFromMultiblend && _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.DeclarationSettings.Name) == true;
      public bool RecipeDeclarationIsVisible => IsNotOpenedFromMultiblend && _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.RecipeDeclaration.Name) == true;
      public bool IsListOfIngredientsTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.ListOfIngredients.Name) == true;

      public bool RecipeLabelsIsVisible => IsNotOpenedFromMultiblend && _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.RecipeLabels.Name) == true;

      /// <summary>
      /// The explicit cast throws InvalidCastException if the controller's related template is not
      /// a RecipeTemplate.
      /// </summary>
      public RecipeDeclarationViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom)
      {
            _recipeTemplate = (RecipeTemplate)controller.FormulaRelatedTemplate;
            _formulaOpenedFrom = formulaOpenedFrom;
      }

      /// <summary>
      /// Deletes only after the user confirms with Yes. The selected ids go to the API in one call
      /// with an empty Recipe as the entity. Local removal and the grid refresh run only after the
      /// awaited call returns, so an exception from it leaves the list unchanged.
      /// </summary>
      private async Task DeleteRecipeLabel(NorrorelObservableCollection<RecipeLabel> selectedItems)
      {
            if (DialogProvider.ShowMessageBox(this.ParentViewModel, BestmixToken.MsgBox_DeleteRecipeLabels, // Are you sure that you want to delete the selected RecipeLabels?
                      BestmixToken.MsgBox_DeleteRecipeLabelsTitle,
                      MsgBoxButton.YesNo, MsgBoxImage.Warning) == true)
            {
                  await ExecuteFunction(ApiFunction.RecipeDeleteRecipeLabels,
                        new Recipe(),new FunctionArgument().WithIntList(selectedItems.Select(x => x.Id)));
                  // Removes from the bound RecipeLabels collection, not from the selection being
                  // enumerated.
                  selectedItems.ForEach(x => RecipeLabels.Remove(x));
                  RecipeLabelsGridContext.RefreshData();
            }
      }

      /// <summary>
      /// InitializeSettingsTab runs synchronously up to its first await that does not complete at
      /// once. Everything before that point is finished when ActivateDefaultTab runs. The tab check
      /// at the end of the task sees whatever index is set when execution reaches it.
      /// </summary>
      public override async Task OnInitialized()
      {
            await base.OnInitialized();

            _initializeSettingsTab = InitializeSettingsTab();

            // Runs between starting and awaiting the settings task, so the tab is chosen without
            // waiting for product masters to load.
            ActivateDefaultTab();

            // OnInitialized completes only after settings initialization, including any
            // list-of-ingredients load it triggers.
            await _initializeSettingsTab;
      }

      private void ActivateDefaultTab()
      {
            // For Multiblend, the list of ingredients is the only meaningful tab, so it is forced.
            // The previous index is set to the settings tab, and OnSelectedTabIndexChanged is not
            // called on this path.
            if (!IsNotOpenedFromMultiblend)
            {
                  SelectedTabIndex = ListOfIngredientsTabIndex;
                  PreviousSelectedTabIndex = DeclarationSettingsTabIndex;
                  return;
            }

            // Cases compare against member identifiers through nameof, so a returned name matches
            // only when it equals that identifier text exactly. Any other name falls to the
            // default branch.
            var defaultSubTabKey = _recipeTemplate.TemplateSettings.SubTabSettings.GetDefaultSubTabName(FormulaTabKey.Declaration.Name);

            switch (defaultSubTabKey)
            {
                  case nameof(FormulaSubTabKey.DeclarationSettings):
                        SelectedTabIndex = DeclarationSettingsTabIndex;
                        PreviousSelectedTabIndex = DeclarationSettingsTabIndex;
                        break;
                  case nameof(FormulaSubTabKey.RecipeDeclaration):
                        SelectedTabIndex = RecipeDeclarationTabIndex;
                        PreviousSelectedTabIndex = RecipeDeclarationTabIndex;
                        break;
                  case nameof(FormulaSubTabKey.ListOfIngredients):
                        SelectedTabIndex = ListOfIngredientsTabIndex;
                        PreviousSelectedTabIndex = ListOfIngredientsTabIndex;
                        break;
                  case nameof(FormulaSubTabKey.RecipeLabels):
                        SelectedTabIndex = RecipeLabelsTabIndex;
                        PreviousSelectedTabIndex = RecipeLabelsTabIndex;
                        break;
                  default:// -1 resultiert in select first item.
                        SelectedTabIndex = -1;
                        PreviousSelectedTabIndex = -1;
                        break;
            }

            // Called once after both indexes are set, including for -1, so the change handling
            // runs even when the setters raised nothing because the value was unchanged.
            OnSelectedTabIndexChanged();
      }

      private async Task InitializeSettingsTab()
      {
            // Kept in the shared field for the other parts of the view model.
            _appSettings = new ApplicationSettings(ClientContext);

            // Runs first so the blocked state is known before any grid or context is built.
            SetCurrentView();

            // The compendium flag is read from a separate new ApplicationSettings instance, and
            // every later compendium step depends on it.
            HasAccessCompendiumRules = new ApplicationSettings(ClientContext).UseCompendiumRules;

            // The middle Auto row exists only when the compendium section is shown.
            DeclarationGridRows = HasAccessCompendiumRules ? "*,Auto,*" : "*";

            DeclarationGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_DeclarationGrid);

            // Buttons and the label-definition context are created before the product masters
            // load.
            CreateProductMasterButtons();
            CreateProductMasterLabelDefinitionsContext();
            await LoadProductMasters();

            if (HasAccessCompendiumRules)
            {
                  // The getter lambda makes the context read ProductMasters each time, and
                  // SelectedProductMasterChanged is the callback handed to it.
                  ProductMastersContext = RecipeCompendiumRulesViewModelHelper.CreateProductMastersContext(()=> ProductMasters,SelectedProductMasterChanged);

                  if (ProductMasters.IsNotNullOrEmpty())
                  {
                        // With no masters the filter is not assigned here and keeps its current
                        // value.
                        ProductMasterFilter = new NorrorelFilter<ProductMasterCompendiumRuleRow>(x => x.ProductMasterId, [ProductMasters.First().Id]);
                  }
                  // Both rows and filter are passed as getters, so later reassignment of either
                  // property is picked up without rebuilding the context.
                  var rulesContext = RecipeCompendiumRulesViewModelHelper.CreateCompendiumRulesContext(() => ProductMasterCompendiumRules, () => ProductMasterFilter, UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_CompendiumRulesGridDetails));
                  // Attached before the context is published through the property, so bindings
                  // receive a fully configured context.
                  rulesContext.WithEmptyStatesManager(GetEmptyStateManager());
                  CompendiumRulesContext = rulesContext;

                  // Selects the first master in the grid and mirrors it in SelectedProductMaster
                  // and the display token. With no masters, a placeholder label is shown instead.
                  if (ProductMasters.IsNotNullOrEmpty())
                  {
                        var firstProductMaster = ProductMasters.First();
                        ProductMastersContext.Select(firstProductMaster.Id);
                        SelectedProductMaster = firstProductMaster;
                        SelectedProductMastersDisplayValue = firstProductMaster.DisplayToken;
                  }
                  else
                  {
                        SelectedProductMastersDisplayValue = BestmixToken.UILabel_NoProductMasterSelectedYet;
                  }
            }

            // Loads the list of ingredients only if ActivateDefaultTab has already selected that
            // tab when execution reaches this check.
            if (SelectedTabIndex == ListOfIngredientsTabIndex)
            {
                  await InitializeListOfIngredients();
            }
      }

      public override async Task OnActivated()
      {
            // Jedesmal neu prüfen ob Recipe als blocked konfiguriert ist
            SetCurrentView();

            // A blocked recipe never loads the list of ingredients. Its BlockedToken explains why.
            if (IsBlocked)
            {
                  return;
            }

            if (SelectedTabIndex == ListOfIngredientsTabIndex)
            {
                  await InitializeListOfIngredients();
            }
      }

      /// <summary>
      /// Blocked included recipes are checked before materials without permission. If both apply,
      /// the blocked-recipes token is shown, because the first branch returns.
      /// </summary>
      private void SetCurrentView()
      {
            if (HasBlockedRecipes())
            {
                  IsBlocked = true;
                  BlockedToken = BestmixToken.UILabel_BlockedRecipesListOfIngredients; // Rezeptur mit locked Rezepturen
                  return;
            }

            if (Entity.HasMaterialsWithoutPermission)
            {
                  IsBlocked = true;
                  BlockedToken = BestmixToken.UILabel_BlockedMaterialsListOfIngredients; // Rezeptur mit gesperrten Rohstoffen
                  return;
            }

            IsBlocked = false;
      }

      private bool HasBlockedRecipes()
      {
            // Holding the ignore permission short-circuits the check, so the helper is not called
            // at all for such users.
            return !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) && BlockedRecipeHelper.HasBlockedIncludedFormulas(Entity);
      }

      /// <summary>
      /// Before initialization this does nothing, because InitializeSettingsTab performs the first
      /// load.
      /// </summary>
      public async Task ReloadProductMasters()
      {
            if (IsInitialized)
            {
                  await LoadProductMasters();
            }
      }

      #region Globals

      /// <summary>
      /// Builds a new manager on each call, with two possible states keyed by the empty-state names
      /// that DetermineCurrentStateCallback looks up.
      /// </summary>
      private NorrorelGridControlEmptyStatesManager GetEmptyStateManager()
            => new NorrorelGridControlEmptyStatesManager()
            {
                  ViewSize = EEmptyStatesViewSize.Default,
                  DetermineCurrentState = DetermineCurrentStateCallback,
                  PossibleStates =
                  {
                        {
                              CompendiumRuleEmptyState.NoItemsAvailable.Name, new EmptyStateViewDto
                              {
                                    EmptyState = NorrorelViewEmptyState.Empty,
                                    Image = CompendiumRuleEmptyState.NoItemsAvailable.Image,
                                    Title = CompendiumRuleEmptyState.NoItemsAvailable.TranslateToken
                              }
                        },
                        {
                              CompendiumRuleEmptyState.NoCompendiumRulesSelected.Name, new EmptyStateViewDto
                              {
                                    EmptyState = NorrorelViewEmptyState.Empty,
                                    Image = CompendiumRuleEmptyState.NoCompendiumRulesSelected.Image,
                                    Title = CompendiumRuleEmptyState.NoCompendiumRulesSelected.TranslateToken
                              }
                        }
                  }
            };

      private void DetermineCurrentStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
      {
            // The choice depends on ProductMasterLabelDefinitionRows, not on the compendium rows.
            // An empty label list gives NoItemsAvailable, and any rows give
            // NoCompendiumRulesSelected.
            ctx.EmptyStatesManager.CurrentState = !ProductMasterLabelDefinitionRows.Any()
                  ? ctx.EmptyStatesManager.PossibleStates.GetValueForKey(CompendiumRuleEmptyState.NoItemsAvailable.Name)
                  : ctx.EmptyStatesManager.PossibleStates.GetValueForKey(CompendiumRuleEmptyState.NoCompendiumRulesSelected.Name);

            // True only when a state was found and that state asks to be held. A missing key
            // leaves CurrentState null, which gives false.
            ctx.EmptyStatesManager.HoldCurrentState = ctx.EmptyStatesManager.CurrentState?.EmptyState.HoldCurrentState == true;
      }
      #endregion
}
