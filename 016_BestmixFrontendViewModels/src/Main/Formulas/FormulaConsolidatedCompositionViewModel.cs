/*
 * Builds and keeps up to date a grid of consolidated composition rows for the formula being
 * edited, along with a material view filter and the choice of composition layout. OnInitialized
 * chooses the layout and restores the saved material view before it builds the filter button. Tab
 * activation, optimization, post-processing and RefreshComposition all lead to
 * CreateConsolidatedComposition. That method creates the row collection and grid context on first
 * use, runs a shared function, merges the returned rows by DomainKey, rebinds them to the entity's
 * constraints, adds product data for recipes and reapplies the filter. Grid edits go back through
 * shared functions, and the Controller is told when a constraint changes. The previous-solution
 * flags are set while the grid context is built and are read again during the merge, so the
 * context has to exist before rows are merged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
  /// <summary>
  /// Base view model for the consolidated composition tab. A subclass supplies the grid setting key
  /// and the four function flags that decide which constraint and price columns exist and which can
  /// be edited.
  /// </summary>
  public abstract class FormulaConsolidatedCompositionViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>
    where TFormula : global::Bestmix.Domain.DomainObjects.Formulas.Formula
  {
    /// <summary>
    /// Unit text placed into the weight column headers. It is worked out once in the constructor
    /// and is empty when the working data set has no unit system or no composition unit.
    /// </summary>
    private readonly string _unitDescription;
    /// <summary>
    /// Shared formula state that records the last focused tab, screen section and grid. It may be
    /// null, and every use below checks for null first.
    /// </summary>
    private readonly ISharedFormula _sharedFormula;
    /// <summary>
    /// Where the formula was opened from. CreateConsolidatedCompositionContext uses it to choose
    /// the reference, dry matter and previous-solution column groups and the auto filter row
    /// toggle.
    /// </summary>
    private readonly FormulaOpenedFrom _formulaOpenedFrom;

    /// <summary>
    /// Set in CreateConsolidatedCompositionContext, so it stays false until the first grid context
    /// exists. It gates both the DM and Ref previous-solution columns and the copying of every
    /// previous-solution value while rows are merged.
    /// </summary>
    private bool _buildPreviousSolutionColumns;
    /// <summary>
    /// True unless the formula was opened from CreateProduct, Product or UsageInProject. It adds
    /// the absolute and percentage previous-solution columns.
    /// </summary>
    private bool _buildPreviousSolutionAmountMainColumns;
    /// <summary>
    /// Stays null until SetCurrentView reads the saved toggle option, and stays null if the view is
    /// blocked before that happens. OnTabActivated skips the tab-section bookkeeping while it is
    /// null.
    /// </summary>
    private HasCompositionToggleView? _toggleView;
    /// <summary>
    /// Optimization type passed into every cell decoration. It starts as Standard and only
    /// SetSolverModelOptimizationType replaces it.
    /// </summary>
    private OptimizationType _solverModelOptimizationType;

    /// <summary>
    /// User setting key whose settings CreateConsolidatedCompositionContext loads into the grid.
    /// </summary>
    public abstract NorrorelUserSettingKey ConsolidatedGridSettingKey { get; }

    private int _selectedTabIndex;
    /// <summary>
    /// Only SetCurrentView sets this in the code shown, to 1 for ViewSeven. SelectedTabChanged
    /// turns the index into a focused screen section.
    /// </summary>
    public int SelectedTabIndex
    {
      get => _selectedTabIndex;
      set
      {
        if (_selectedTabIndex == value)
          return;
        _selectedTabIndex = value;
        this.OnPropertyChanged(nameof(SelectedTabIndex));
      }
    }

    protected FormulaEditController Controller { get; }

    /// <summary>
    /// When false, the lower and upper limit columns are still built but are not editable.
    /// </summary>
    protected abstract bool HasFunctionManageLowerAndUpperLimits { get; }

    /// <summary>
    /// Adds the cost per unit, from and till columns when true.
    /// </summary>
    protected abstract bool HasFunctionShowPrices { get; }

    /// <summary>
    /// Decides whether the root minimum and maximum columns exist at all.
    /// </summary>
    protected abstract bool HasFunctionOptionRootOptimization { get; }

    /// <summary>
    /// Decides whether the root columns can be edited. It only matters when
    /// HasFunctionOptionRootOptimization is true.
    /// </summary>
    protected abstract bool HasFunctionColumnRootMinMax { get; }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

    private NorrorelTranslateToken _blockedToken;

    /// <summary>
    /// Message shown in the blocked view. SetCurrentView sets it to a text for blocked recipes or
    /// one for missing read permission on sub formulas.
    /// </summary>
    public NorrorelTranslateToken BlockedToken
    {
      get => _blockedToken;
      private set
      {
        if (Equals(_blockedToken, value))
          return;
        _blockedToken = value;
        this.OnPropertyChanged(nameof(BlockedToken));
      }
    }

    /// <summary>
    /// The six view keys below each ask the Controller for their template key every time they are
    /// read. SetCurrentView passes the key for the chosen view to GetOrCreateUserSetting.
    /// </summary>
    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewOne
    {
      get => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_ViewOne_NorrorelGrid);
    }

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewTwo
    {
      get => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_ViewTwo_NorrorelGrid);
    }

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewThree
    {
      get => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_ViewThree_NorrorelGrid);
    }

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewFour
    {
      get => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_ViewFour_NorrorelGrid);
    }

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewFive
    {
      get => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_ViewFive_NorrorelGrid);
    }

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewSix
    {
      get => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_ViewSix_NorrorelGrid);
    }

    /// <summary>
    /// Grid settings for view one. Like the other five below, it is loaded only when SetCurrentView
    /// chooses that view, so settings for views that were never shown stay unset.
    /// </summary>
    private IControlUserSetting _norrorelGridUserSettingViewOne;
    public IControlUserSetting NorrorelGridUserSettingViewOne
    {
      get => _norrorelGridUserSettingViewOne;
      set
      {
        if (Equals(_norrorelGridUserSettingViewOne, value))
          return;
        _norrorelGridUserSettingViewOne = value;
        this.OnPropertyChanged(nameof(NorrorelGridUserSettingViewOne));
      }
    }

    private IControlUserSetting _norrorelGridUserSettingViewTwo;
    public IControlUserSetting NorrorelGridUserSettingViewTwo
    {
      get => _norrorelGridUserSettingViewTwo;
      set
      {
        if (Equals(_norrorelGridUserSettingViewTwo, value))
          return;
        _norrorelGridUserSettingViewTwo = value;
        this.OnPropertyChanged(nameof(NorrorelGridUserSettingViewTwo));
      }
    }

    private IControlUserSetting _norrorelGridUserSettingViewThree;
    public IControlUserSetting NorrorelGridUserSettingViewThree
    {
      get => _norrorelGridUserSettingViewThree;
      set
      {
        if (Equals(_norrorelGridUserSettingViewThree, value))
          return;
        _norrorelGridUserSettingViewThree = value;
        this.OnPropertyChanged(nameof(NorrorelGridUserSettingViewThree));
      }
    }

    private IControlUserSetting _norrorelGridUserSettingViewFour;
    public IControlUserSetting NorrorelGridUserSettingViewFour
    {
      get => _norrorelGridUserSettingViewFour;
      set
      {
        if (Equals(_norrorelGridUserSettingViewFour, value))
          return;
        _norrorelGridUserSettingViewFour = value;
        this.OnPropertyChanged(nameof(NorrorelGridUserSettingViewFour));
      }
    }

    private IControlUserSetting _norrorelGridUserSettingViewFive;
    public IControlUserSetting NorrorelGridUserSettingViewFive
    {
      get => _norrorelGridUserSettingViewFive;
      set
      {
        if (Equals(_norrorelGridUserSettingViewFive, value))
          return;
        _norrorelGridUserSettingViewFive = value;
        this.OnPropertyChanged(nameof(NorrorelGridUserSettingViewFive));
      }
    }

    private IControlUserSetting _norrorelGridUserSettingViewSix;
    public IControlUserSetting NorrorelGridUserSettingViewSix
    {
      get => _norrorelGridUserSettingViewSix;
      set
      {
        if (Equals(_norrorelGridUserSettingViewSix, value))
          return;
        _norrorelGridUserSettingViewSix = value;
        this.OnPropertyChanged(nameof(NorrorelGridUserSettingViewSix));
      }
    }

    /// <summary>
    /// Resolved on each read with an as cast, so it is null when the parent is not a
    /// FormulaEditViewModel of the same formula type. OnTabActivated calls
    /// TryLoadCompositionViewModel through it.
    /// </summary>
    public FormulaEditViewModel<TFormula> FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<TFormula>;

    private ConsolidatedCompositionRowCollection _consolidatedComposition;
    /// <summary>
    /// Created empty on the first CreateConsolidatedComposition call and then updated in place. The
    /// grid context reads it through DynamicItems, so a newly assigned collection is picked up as
    /// well.
    /// </summary>
    public ConsolidatedCompositionRowCollection ConsolidatedComposition
    {
      get => _consolidatedComposition;
      set
      {
        if (Equals(_consolidatedComposition, value))
          return;
        _consolidatedComposition = value;
        this.OnPropertyChanged(nameof(ConsolidatedComposition));
      }
    }

    private NorrorelGridContext<ConsolidatedCompositionRow> _consolidatedCompositionContext;
    /// <summary>
    /// Built once by CreateConsolidatedCompositionContext. RefreshComposition sets it to null while
    /// the tab is inactive, so the next build creates the columns again from the current flags.
    /// </summary>
    public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext
    {
      get => _consolidatedCompositionContext;
      private set
      {
        if (Equals(_consolidatedCompositionContext, value))
          return;
        _consolidatedCompositionContext = value;
        this.OnPropertyChanged(nameof(ConsolidatedCompositionContext));
      }
    }

    private NorrorelFilterDropdownContext _consolidatedCompositionFilterDropdownContext;
    /// <summary>
    /// Filter dropdown behind the single filter button. CreateConsolidatedCompositionButtons builds
    /// it, and OnMaterialViewFilterFieldEdited changes its selected values.
    /// </summary>
    public NorrorelFilterDropdownContext ConsolidatedCompositionFilterDropdownContext
    {
      get => _consolidatedCompositionFilterDropdownContext;
      private set
      {
        if (Equals(_consolidatedCompositionFilterDropdownContext, value))
          return;
        _consolidatedCompositionFilterDropdownContext = value;
        this.OnPropertyChanged(nameof(ConsolidatedCompositionFilterDropdownContext));
      }
    }

    private NorrorelMenuItemCollection _consolidatedCompositionButtons;
    /// <summary>
    /// Holds just the material view filter button. OnMaterialViewFilterFieldEdited finds it again
    /// as the first NorrorelMenuFilterButton in this collection.
    /// </summary>
    public NorrorelMenuItemCollection ConsolidatedCompositionButtons
    {
      get => _consolidatedCompositionButtons;
      set
      {
        if (Equals(_consolidatedCompositionButtons, value))
          return;
        _consolidatedCompositionButtons = value;
        this.OnPropertyChanged(nameof(ConsolidatedCompositionButtons));
      }
    }

    private NorrorelTranslateToken _consolidatedCompositionFilterToolTip;
    public NorrorelTranslateToken ConsolidatedCompositionFilterToolTip
    {
      get => _consolidatedCompositionFilterToolTip;
      set
      {
        if (Equals(_consolidatedCompositionFilterToolTip, value))
          return;
        _consolidatedCompositionFilterToolTip = value;
        this.OnPropertyChanged(nameof(ConsolidatedCompositionFilterToolTip));
      }
    }

    private string _materialViewName = BestmixRecipeFilterMaterials.All.Name;
    /// <summary>
    /// Name of the chosen material view. It starts as the All view and is replaced in OnInitialized
    /// by any saved value. ApplyCompositionFilters compares it with the InComposition and Rejected
    /// names to build the fixed filter.
    /// </summary>
    public string MaterialViewName
    {
      get => _materialViewName;
      set
      {
        if (string.Equals(_materialViewName, value, StringComparison.Ordinal))
          return;
        _materialViewName = value;
        this.OnPropertyChanged(nameof(MaterialViewName));
      }
    }

    private NorrorelEnum _materialViewToken;
    /// <summary>
    /// Key under which the material view selection is stored in the dropdown's
    /// SelectedFilterValues. It is set when the buttons are built and read again in each filter
    /// edit.
    /// </summary>
    public NorrorelEnum MaterialViewToken
    {
      get => _materialViewToken;
      private set
      {
        if (Equals(_materialViewToken, value))
          return;
        _materialViewToken = value;
        this.OnPropertyChanged(nameof(MaterialViewToken));
      }
    }

    /// <summary>
    /// User data key under which the chosen material view name is saved and read back.
    /// </summary>
    protected NorrorelUserSettingKey UserSettingsKeyMaterialsFilter => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConsolidatedComposition_MaterialsFilter);

    private List<NorrorelGridTemplateSetting> _consolidatedCompositionGridTemplateSettings;
    /// <summary>
    /// Template settings applied to the grid after its user settings, at the end of
    /// CreateConsolidatedCompositionContext.
    /// </summary>
    protected List<NorrorelGridTemplateSetting> ConsolidatedCompositionGridTemplateSettings
    {
      get => _consolidatedCompositionGridTemplateSettings;
      set
      {
        if (Equals(_consolidatedCompositionGridTemplateSettings, value))
          return;
        _consolidatedCompositionGridTemplateSettings = value;
        this.OnPropertyChanged(nameof(ConsolidatedCompositionGridTemplateSettings));
      }
    }

    /// <summary>
    /// Passed as the editable flag for the Min, Max and Type columns. Product-only rows stay
    /// read-only whatever this returns.
    /// </summary>
    protected virtual bool IsConsolidatedCompositionEditable => true;

    private bool _showReferenceFields;
    /// <summary>
    /// Read by the visibility lambdas of every reference column, so changing it through
    /// ShowReference changes which columns are visible without rebuilding the grid.
    /// </summary>
    public bool ShowReferenceFields
    {
      get => _showReferenceFields;
      set
      {
        if (_showReferenceFields == value)
          return;
        _showReferenceFields = value;
        this.OnPropertyChanged(nameof(ShowReferenceFields));
      }
    }

    /// <summary>
    /// Only stores its arguments and derives the unit text. Views, buttons and the grid are built
    /// later, in OnInitialized and CreateConsolidatedComposition.
    /// </summary>
    protected FormulaConsolidatedCompositionViewModel(FormulaEditController controller, ISharedFormula sharedFormula, List<NorrorelGridTemplateSetting> consolidatedCompositionGridTemplateSettings, FormulaOpenedFrom formulaOpenedFrom)
    {
      Controller = controller;
      _sharedFormula = sharedFormula;
      ConsolidatedCompositionGridTemplateSettings = consolidatedCompositionGridTemplateSettings;

      // Each null-conditional step falls back to an empty string, so the header parameter is never
      // null.
      _unitDescription = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
      _formulaOpenedFrom = formulaOpenedFrom;
      // Standard until the solver reports a type through SetSolverModelOptimizationType.
      _solverModelOptimizationType = OptimizationType.Standard;
    }

    /// <summary>
    /// The material view has to be restored before CreateConsolidatedCompositionButtons runs,
    /// because that method preselects MaterialViewName in the filter dropdown.
    /// </summary>
    public override async Task OnInitialized()
    {
      await base.OnInitialized();
      SetCurrentView();

      // Try to restore last used material view
      var materialViewName = UserSettingsService.Data.GetValueForKey(UserSettingsKeyMaterialsFilter.Name);
      // When nothing is stored for the key, the All default from the field initializer stays in
      // place.
      if (materialViewName != null)
        MaterialViewName = materialViewName;
      CreateConsolidatedCompositionButtons();
      ShowReference();
    }

    /// <summary>
    /// SetCurrentView runs again on each activation, so a formula that has become blocked switches
    /// to the blocked view. Products are built from the historical shared function and every other
    /// formula from the current one.
    /// </summary>
    public override async Task OnTabActivated()
    {
      SetCurrentView();
      await FormulaEditViewModel.TryLoadCompositionViewModel();
      var historical = Entity is Product;
      await CreateConsolidatedComposition(historical);
      // Only a chosen view and a shared formula state allow the focus bookkeeping. The current
      // SelectedTabIndex is then reported as if the user had just picked that tab.
      if (_toggleView != null && _sharedFormula != null)
      {
        _sharedFormula.LastFocusedTabSection = EFocusedTabSection.ConsolidatedComposition;
        SelectedTabChanged(_toggleView.Value, SelectedTabIndex);
      }
    }

    /// <summary>
    /// Records the grid as the last one that had focus. The cast throws InvalidCastException for an
    /// object that does not implement INorrorelGridContext.
    /// </summary>
    public void OnGridControlGotFocus(object gridContext)
    {
      if (_sharedFormula != null)
      {
        _sharedFormula.LastGridThatHadFocus = (INorrorelGridContext)gridContext;
        _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaComposition;
      }
    }

    /// <summary>
    /// Only ViewSix and ViewSeven hold tabs that count here, and in ViewSeven the composition and
    /// analysis tabs sit one index later. For example, ViewSix with index 1 and ViewSeven with
    /// index 2 both give FormulaAnalysis. Any other view or index leaves the section unchanged.
    /// </summary>
    public void SelectedTabChanged(HasCompositionToggleView view, int tabIndex)
    {
      if (_sharedFormula == null)
        return;
      switch (view)
      {
        case HasCompositionToggleView.ViewSix:
          if (tabIndex == 0)
            _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaComposition;
          else if (tabIndex == 1)
            _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaAnalysis;
          break;
        case HasCompositionToggleView.ViewSeven:
          if (tabIndex == 1)
            _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaComposition;
          else if (tabIndex == 2)
            _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaAnalysis;
          break;
      }
    }

    /// <summary>
    /// The blocked checks run on every call and take priority over a chosen view. Otherwise the
    /// saved toggle option sets CurrentView and loads the grid settings for only that view.
    /// </summary>
    private void SetCurrentView()
    {
      if (HasBlockedRecipes)
      {
        BlockedToken = BestmixToken.UILabel_BlockedRecipesConsolidatedComposition;
        CurrentView = "ViewBlocked";
        return;
      }

      if (HasNoPermissionRecipes)
      {
        BlockedToken = BestmixToken.UILabel_NoPermissionRecipesConsolidatedComposition;
        CurrentView = "ViewBlocked";
        return;
      }

      // A view that is already chosen and not blocked is kept, so the user setting is read only on
      // the first call or when the view leaves the blocked state.
      if (CurrentView != null && CurrentView != "ViewBlocked")
        return;

      // Exact type comparison: Ration and Recipe get their own keys, and any other formula type,
      // including subclasses of those two, uses the product key.
      var userSettingKey = (typeof(TFormula) == typeof(Ration)) ? UserSettingKey.UserSettingsRation_CompositionToggleView : (typeof(TFormula) == typeof(Recipe)) ? UserSettingKey.UserSettingsRecipe_CompositionToggleView : UserSettingKey.UserSettingsProduct_CompositionToggleView;
      // A missing value gives ViewThree.
      var committedFormulaCompositionOption = UserSettingsService.Data.GetValueForKey(userSettingKey.Name).FromJson<int?>() ?? (int)HasCompositionToggleView.ViewThree; // to be on the safe side: default value (equals to the default for a new user)

      // The integer is cast without any check. The switch below throws ArgumentOutOfRangeException
      // for any stored number outside the seven views.
      _toggleView = (HasCompositionToggleView)committedFormulaCompositionOption;
      CurrentView = _toggleView.ToString();

      switch (committedFormulaCompositionOption)
      {
        case (int)HasCompositionToggleView.ViewOne:
          NorrorelGridUserSettingViewOne = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelGridUserSettingKeyViewOne);
          break;
        case (int)HasCompositionToggleView.ViewTwo:
          NorrorelGridUserSettingViewTwo = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelGridUserSettingKeyViewTwo);
          break;
        case (int)HasCompositionToggleView.ViewThree:
          NorrorelGridUserSettingViewThree = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelGridUserSettingKeyViewThree);
          break;
        case (int)HasCompositionToggleView.ViewFour:
          NorrorelGridUserSettingViewFour = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelGridUserSettingKeyViewFour);
          break;
        case (int)HasCompositionToggleView.ViewFive:
          NorrorelGridUserSettingViewFive = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelGridUserSettingKeyViewFive);
          break;
        case (int)HasCompositionToggleView.ViewSix:
          NorrorelGridUserSettingViewSix = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelGridUserSettingKeyViewSix);
          break;
        case (int)HasCompositionToggleView.ViewSeven:
          // ViewSeven loads no grid setting and opens on tab 1, which SelectedTabChanged maps to
          // the composition section.
          SelectedTabIndex = 1;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Nothing is rebuilt while the tab is inactive or the formula has blocked recipes. The next
    /// activation builds the rows anyway.
    /// </summary>
    public override async Task OnAfterOptimize()
    {
      var historical = Entity is Product;
      if (IsActive && !HasBlockedRecipes)
        await CreateConsolidatedComposition(historical);
    }

    /// <summary>
    /// Always uses the current, non-historical shared function, even for products.
    /// </summary>
    public async Task OnAfterPostProcessing()
    {
      if (IsActive)
        await CreateConsolidatedComposition(false);
    }

    /// <summary>
    /// Does nothing before initialization. While inactive it only drops the grid context, and the
    /// row collection is kept for the next build.
    /// </summary>
    public async Task RefreshComposition()
    {
      if (!IsInitialized)
        return;
      if (IsActive)
        await CreateConsolidatedComposition(false);
      else
        ConsolidatedCompositionContext = null;
    }

    public void ShowReference()
    {
      ShowReferenceFields = Controller.ShowReference;
    }

    /// <summary>
    /// Only stores the type. Cells pick it up the next time they are decorated.
    /// </summary>
    public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
    {
      _solverModelOptimizationType = solverModelOptimizationType;
    }

    /// <summary>
    /// A user with the ignore-blocked-recipe function permission never sees the blocked view,
    /// whatever the sub formulas contain.
    /// </summary>
    private bool HasBlockedRecipes
    {
      get
      {
        return
          !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) &&
          BlockedRecipeHelper.HasBlockedIncludedFormulas(Entity);
      }
    }

    /// <summary>
    /// Sub formulas with Id -1 are skipped. True when any other included sub formula lacks read
    /// permission, and false when the list is empty.
    /// </summary>
    private bool HasNoPermissionRecipes
    {
      get
      {
        return Entity.IncludedSubFormulas
          .Where(x => x.Id != -1)
          .Any(subFormula => !Permissions.HasDataPermission(subFormula, EntityPermission.Read));
      }
    }

    /// <summary>
    /// Builds one enum filter over all material views, with All as the default and the current
    /// MaterialViewName as the only selected value. The handler OnMaterialViewFilterFieldEdited
    /// receives later changes.
    /// </summary>
    private void CreateConsolidatedCompositionButtons()
    {
      var consolidatedCompositionButtons = new NorrorelMenuItemCollection();
      var filterContext = new NorrorelFilterDropdownContext();

      filterContext.AddEnumFilterCheckFieldsOr(BestmixRecipeFilterMaterials.GetAll(), BestmixRecipeFilterMaterials.GetByName(MaterialViewName), BestmixToken.UiLabel_FormulaMaterialView, OnMaterialViewFilterFieldEdited);

      filterContext.DefaultFilterValues.Add(BestmixRecipeFilterMaterials.All);
      MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;
      // The selection set for the material view key holds exactly one name here. The edit handler
      // keeps it that way.
      filterContext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
      filterContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

      ConsolidatedCompositionFilterDropdownContext = filterContext;

      var filterButton = new NorrorelMenuFilterButton(ConsolidatedCompositionFilterDropdownContext, null, true);
      // FilterEdited is called once when the button is built, as it is after each edit in
      // OnMaterialViewFilterFieldEdited.
      filterButton.Filtercontext.FilterEdited();
      consolidatedCompositionButtons.Add(filterButton);

      ConsolidatedCompositionButtons = consolidatedCompositionButtons;
    }

    /// <summary>
    /// Replaces the selection with the picked view, saves it to user data so OnInitialized can
    /// restore it, and reapplies the fixed grid filter. Runs synchronously and returns a completed
    /// task.
    /// </summary>
    private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
    {
      MaterialViewName = arg.FilterFieldName;
      // Clearing before adding keeps a single selected view in the set.
      ConsolidatedCompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
      ConsolidatedCompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

      UserSettingsService.Data.SetValueForKey(UserSettingsKeyMaterialsFilter.Name, MaterialViewName);
      Entity.ClearAlwaysShow();
      ApplyCompositionFilters();

      // First throws if the collection no longer holds a filter button.
      // CreateConsolidatedCompositionButtons always adds one.
      ConsolidatedCompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

      return Task.CompletedTask;
    }

    /// <summary>
    /// InComposition keeps rows with InComposition true and Rejected keeps rows with Rejected true.
    /// Any other name, such as All, sets a filter with no fields.
    /// </summary>
    private void ApplyCompositionFilters()
    {
      var fixedFilter = new NorrorelFilter<ConsolidatedCompositionRow>();

      if (MaterialViewName == BestmixRecipeFilterMaterials.InComposition.Name)
      {
        fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.InComposition, NorrorelFilterOperator.Equals, true);
      }
      else if (MaterialViewName == BestmixRecipeFilterMaterials.Rejected.Name)
      {
        fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.Equals, true);
      }

      // With no grid context the filter is not stored anywhere. CreateConsolidatedComposition
      // creates the context before it calls this method.
      if (ConsolidatedCompositionContext != null)
        ConsolidatedCompositionContext.FixedFilter = fixedFilter;
    }

    /// <summary>
    /// Chooses historical from the formula passed in, but the shared function still runs on Entity.
    /// </summary>
    public async Task CreateConsolidatedComposition(Formula formula)
    {
      var historical = formula is Product;
      await CreateConsolidatedComposition(historical);
    }

    /// <summary>
    /// On the first call this creates the row collection and grid context. Building the context
    /// sets the previous-solution flags that the merge below reads.
    /// </summary>
    private async Task CreateConsolidatedComposition(bool historical)
    {
      if (ConsolidatedComposition == null)
        ConsolidatedComposition = new ConsolidatedCompositionRowCollection();

      if (ConsolidatedCompositionContext == null)
        ConsolidatedCompositionContext = CreateConsolidatedCompositionContext();

      // The historical variant serves products. Both variants return JSON rows for Entity.
      var result = historical
        ? await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaHistoricalConsolidatedComposition, Entity)
        : await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaConsolidatedComposition, Entity);

      // On failure the existing rows, constraint bindings and filter are left as they were.
      if (result.Success)
      {
        // Each deserialized row gets the Controller's translated enum token before the merge.
        var consolidateCompositionRows = result.Result.Json.FromJson<ConsolidatedCompositionRowCollection>();
        consolidateCompositionRows.ForEach(r => { r.TranslatedEnumKey = Controller.TranslatedEnumHelper.Token; });
        // DomainKey is the match key on both sides. For a matched pair, the last lambda copies the
        // listed amounts, flags and constraint from the new row onto the existing one, so the rows
        // bound to the grid keep their instances.
        ConsolidatedComposition.UpdateEntireCollection(
          consolidateCompositionRows,
          x => x.DomainKey,
          x => x.DomainKey,
          x => x,
          (consolidatedCompositionRowFrom, consolidatedCompositionRowTo) =>
          {
            consolidatedCompositionRowTo.MaterialId = consolidatedCompositionRowFrom.MaterialId;
            consolidatedCompositionRowTo.IsConcentrate = consolidatedCompositionRowFrom.IsConcentrate;
            consolidatedCompositionRowTo.IngredientOverlayDescription = consolidatedCompositionRowFrom.IngredientOverlayDescription;
            consolidatedCompositionRowTo.VisualAmountAbsolute = consolidatedCompositionRowFrom.VisualAmountAbsolute;
            consolidatedCompositionRowTo.VisualAmountAbsoluteDM = consolidatedCompositionRowFrom.VisualAmountAbsoluteDM;
            consolidatedCompositionRowTo.VisualAmountAbsoluteRef = consolidatedCompositionRowFrom.VisualAmountAbsoluteRef;
            consolidatedCompositionRowTo.VisualAmountPercentage = consolidatedCompositionRowFrom.VisualAmountPercentage;
            consolidatedCompositionRowTo.VisualAmountPercentageDM = consolidatedCompositionRowFrom.VisualAmountPercentageDM;
            consolidatedCompositionRowTo.VisualAmountPercentageRef = consolidatedCompositionRowFrom.VisualAmountPercentageRef;
            consolidatedCompositionRowTo.HasExtraConstraint = consolidatedCompositionRowFrom.HasExtraConstraint;
            consolidatedCompositionRowTo.ConsolidatedMaterialConstraint = consolidatedCompositionRowFrom.ConsolidatedMaterialConstraint;
            consolidatedCompositionRowTo.ReferenceVisualAmountAbsolute = consolidatedCompositionRowFrom.ReferenceVisualAmountAbsolute;
            consolidatedCompositionRowTo.ReferenceVisualAmountAbsoluteDM = consolidatedCompositionRowFrom.ReferenceVisualAmountAbsoluteDM;
            consolidatedCompositionRowTo.ReferenceVisualAmountAbsoluteRef = consolidatedCompositionRowFrom.ReferenceVisualAmountAbsoluteRef;
            consolidatedCompositionRowTo.ReferenceVisualAmountPercentage = consolidatedCompositionRowFrom.ReferenceVisualAmountPercentage;
            consolidatedCompositionRowTo.ReferenceVisualAmountPercentageDM = consolidatedCompositionRowFrom.ReferenceVisualAmountPercentageDM;
            consolidatedCompositionRowTo.ReferenceVisualAmountPercentageRef = consolidatedCompositionRowFrom.ReferenceVisualAmountPercentageRef;
            consolidatedCompositionRowTo.ReferenceVisualPercentageConcentrate = consolidatedCompositionRowFrom.ReferenceVisualPercentageConcentrate;

            // Previous-solution values are copied only when their columns exist. The flag comes
            // from the grid context built at the top of this method.
            if (_buildPreviousSolutionColumns)
            {
              consolidatedCompositionRowTo.PreviousSolutionVisualAmountAbsolute = consolidatedCompositionRowFrom.PreviousSolutionVisualAmountAbsolute;
              consolidatedCompositionRowTo.PreviousSolutionVisualAmountAbsoluteDM = consolidatedCompositionRowFrom.PreviousSolutionVisualAmountAbsoluteDM;
              consolidatedCompositionRowTo.PreviousSolutionVisualAmountAbsoluteRef = consolidatedCompositionRowFrom.PreviousSolutionVisualAmountAbsoluteRef;
              consolidatedCompositionRowTo.PreviousSolutionVisualAmountPercentage = consolidatedCompositionRowFrom.PreviousSolutionVisualAmountPercentage;
              consolidatedCompositionRowTo.PreviousSolutionVisualAmountPercentageDM = consolidatedCompositionRowFrom.PreviousSolutionVisualAmountPercentageDM;
              consolidatedCompositionRowTo.PreviousSolutionVisualAmountPercentageRef = consolidatedCompositionRowFrom.PreviousSolutionVisualAmountPercentageRef;
            }
          });
        // Rewires the merged rows to the entity's own ConsolidatedMaterialConstraint
        // instances, matched by DomainKey. Edits made in the grid then act on the entity's
        // constraints. Rows with no matching constraint keep the deserialized one.
        ConsolidatedComposition
          .Join(
            Entity.ConsolidatedMaterialConstraints,
            consolidatedCompositionRow => consolidatedCompositionRow.DomainKey,
            consolidatedMaterialConstraint => consolidatedMaterialConstraint.DomainKey,
            (consolidatedCompositionRow, consolidatedMaterialConstraint) =>
              new { consolidatedCompositionRow, consolidatedMaterialConstraint })
          .ForEach(x =>
          {
            x.consolidatedCompositionRow.ConsolidatedMaterialConstraint = x.consolidatedMaterialConstraint;
          });
        // Runs after the constraint rebinding and adds product-only rows to the collection.
        // ApplyCompositionFilters then runs last, so its fixed filter covers those rows too.
        GetProductsVisualAmountPercentage(ConsolidatedComposition);

        ApplyCompositionFilters();
      }
    }

    /// <summary>
    /// Only for recipes whose template uses products and whose user has the UseProducts feature. It
    /// fills each row's product percentage from the product compositions of the main recipe and
    /// every sub formula reached through includes.
    /// </summary>
    private void GetProductsVisualAmountPercentage(ConsolidatedCompositionRowCollection consolidatedCompositionRows)
    {
      if (Entity is Recipe && Entity.FormulaRelatedData.Template.UseProduct && Permissions.HasFeature(BestmixFeature.UseProducts))
      {
        var mainRecipe = Entity as Recipe;
        var allvisibleRecipesInComposition = new List<RecipeBase>();
        allvisibleRecipesInComposition.Add(mainRecipe);

        // Walks the list while adding to it, so sub formulas reached through nested includes are
        // visited too. For example, if main includes A and B and A includes C: i=0 adds A and B,
        // i=1 adds C, i=2 and i=3 add nothing, and i=4 stops. A sub formula reached through two
        // includes is listed twice.
        for (int i = -1; ++i < allvisibleRecipesInComposition.Count;)
        {
          // Sub formulas are always looked up through the main recipe. Includes it cannot resolve
          // are dropped.
          var subFormulasVisibleInComposition = allvisibleRecipesInComposition[i].MaterialConstraints
            .Where(x => x.IsInclude)
            .Select(x => mainRecipe.GetSubFormula(x.MaterialTypedId))
            .Where(x => x != null);
          allvisibleRecipesInComposition.AddRange(subFormulasVisibleInComposition);
        }

        foreach (var consolidatedCompositionRow in consolidatedCompositionRows)
        {
          // Stays null unless some recipe's product composition holds a value for this material.
          // For example, 10 in main plus 5.5 in a sub formula gives 15.5, and no values gives null
          // rather than 0.
          double? materialInMaterialConstraintVisualAmountPercentage = null;
          foreach (var recipeInConstraints in allvisibleRecipesInComposition)
          {
            var productComposition = recipeInConstraints.FormulaRelatedData.ProductData?.ProductComposition;
            if (productComposition != null)
            {
              // SingleOrDefault throws if a single product composition lists the same material
              // twice.
              var recipeProductCompositionValue = productComposition.SingleOrDefault(x => x.MaterialTypedId == consolidatedCompositionRow.MaterialTypedId);
              if (recipeProductCompositionValue != null && recipeProductCompositionValue.VisualAmountPercentage != null)
              {
                materialInMaterialConstraintVisualAmountPercentage = (materialInMaterialConstraintVisualAmountPercentage ?? 0) + recipeProductCompositionValue.VisualAmountPercentage;
              }
            }
          }
          consolidatedCompositionRow.ProductVisualAmountPercentage = materialInMaterialConstraintVisualAmountPercentage;
        }

        // Uses the recipe list gathered above, so products of nested sub formulas also count.
        CreateRowsFromProducts(mainRecipe, allvisibleRecipesInComposition, consolidatedCompositionRows);
      }
    }

    /// <summary>
    /// Adds one read-only row for each ingredient material that appears in any product composition
    /// but not among the existing rows. Each new row's product percentage is the sum of all
    /// non-null values for that material.
    /// </summary>
    private void CreateRowsFromProducts(Recipe mainRecipe, List<RecipeBase> formulas, ConsolidatedCompositionRowCollection consolidatedCompositionRows)
    {
      // This query is lazy, but the ToDictionary that ends the loop source below runs it in full
      // before any row is added, so the new rows do not change the comparison.
      var materialIdTypedIds = consolidatedCompositionRows.Select(x => x.MaterialTypedId);
      var productRelatedData = formulas.Select(x => x.FormulaRelatedData);

      var productCompositionValues = new List<ProductCompositionValue>();

      foreach (var relatedData in productRelatedData)
      {
        if (relatedData.ProductData?.ProductComposition != null)
        {
          productCompositionValues.AddRange(relatedData.ProductData.ProductComposition.Where(x => x.IsIngredient));
        }
      }

      // Groups ingredient values by material, left-joins them to the materials already in the
      // rows, and keeps only the groups with no match. For example, with product ingredients X and
      // Y where only X has a row, the loop runs once, for Y.
      foreach (var productCompositionValuesByTypedId in productCompositionValues.GroupBy(x => x.MaterialTypedId).ToDictionary(x => x.Key, y => y.ToList())
        .GroupJoin(materialIdTypedIds, productCompositionValuesByTypedId => productCompositionValuesByTypedId.Key, consolidatedCompositionMaterial => consolidatedCompositionMaterial, (productCompositionValuesByTypedId, leftJoin) => new { productCompositionValuesByTypedId, leftJoin })
        .SelectMany(a => a.leftJoin.DefaultIfEmpty(), (a, materialTypedId) => new { a.productCompositionValuesByTypedId, materialTypedId })
        .Where(x => x.materialTypedId == null)
        .Select(x => x.productCompositionValuesByTypedId)
        .ToDictionary(x => x.Key, y => y.Value))
      {
        // Works like the sum in GetProductsVisualAmountPercentage: null when no value for the
        // material is non-null.
        double? materialVisualAmountPercentage = null;

        productCompositionValuesByTypedId.Value.ForEach(x =>
        {
          if (x.VisualAmountPercentage != null)
          {
            materialVisualAmountPercentage = (materialVisualAmountPercentage ?? 0) + x.VisualAmountPercentage;
          }
        });

        // The first value in the group supplies the material id and type name, and the constraint
        // type is AmountMain. IsProductOnlyMaterial makes the constraint and type columns
        // read-only for this row and keeps it out of ConstraintTypeReplace.
        var constraintTypeCategoryMaterial = new ConsolidatedCompositionRow
        {
          MaterialId = productCompositionValuesByTypedId.Value.First().MaterialId,
          MaterialTypeName = productCompositionValuesByTypedId.Value.First().MaterialTypeName,
          ConsolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(productCompositionValuesByTypedId.Value.First().MaterialTypeName, productCompositionValuesByTypedId.Value.First().MaterialId, false)
          {
            ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
          },
          ProductVisualAmountPercentage = materialVisualAmountPercentage,
          IsProductOnlyMaterial = true,
          RowColor = BestmixColor.ProductOnlyMaterial,
          AlternateRowColor = BestmixColor.ProductOnlyMaterial
        };

        consolidatedCompositionRows.Add(constraintTypeCategoryMaterial);
      }
    }

    /// <summary>
    /// Defines every column of the grid. Which groups exist depends on where the formula was opened
    /// from, the entity type, the reference nutrient, permissions and the abstract function flags.
    /// As side effects it sets the two previous-solution flags that the row merge reads.
    /// </summary>
    private NorrorelGridContext<ConsolidatedCompositionRow> CreateConsolidatedCompositionContext()
    {
      var ctx = new NorrorelGridContext<ConsolidatedCompositionRow>();
      var applicationSettings = new ApplicationSettings(ClientContext);
      ctx.AddFieldText(GridFieldKeys.FormulaCompositionGridFieldKey.Code, x => x.Ingredient.Code, false);
      //build columns relative to origin of the composition: editing/optimizing, comparing with another version/historical version, shown in analysis
      var internalEditing = _formulaOpenedFrom == FormulaOpenedFrom.Overview ||
                            _formulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving; //the user will perform optimizations or not the current operation requires changes Here;
      // Dry matter and reference nutrient columns are built unless the formula was opened from
      // CreateProduct or Product.
      var editionContext = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom
        .Product); // The formula is being opened from an edition context other than analysis (these contexts have the formula already optimized)
      // For example, UsageInProject turns off both flags, while Multiblend_MainRecipe keeps the
      // amount and percentage previous-solution columns but drops the DM and Ref ones.
      _buildPreviousSolutionAmountMainColumns = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product, FormulaOpenedFrom.UsageInProject);
      _buildPreviousSolutionColumns = _buildPreviousSolutionAmountMainColumns && _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
      ctx.AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Descr, x => x.Ingredient.DescriptionText);
      // The description column is rebound from Ingredient.DescriptionText to the row's
      // MaterialDescription.
      ctx.ReplaceFieldBindingPath(x => x.Ingredient.DescriptionText, x => x.MaterialDescription);
      ctx.AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.ExtDescr, x => x.Ingredient.ExtendedDescriptionText)
         .WithIsVisible(false);
      ctx.AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
      // The status column is added only when the application uses statuses, and it is hidden by
      // default.
      if (applicationSettings.UseStatuses)
      {
        ctx.AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Status,
          x => x.Ingredient.Status.DescriptionOrNoDescription)
          .WithIsVisible(false);
      }
      // The concentrate check box appears only for formulas formulated as concentrate, and it
      // cannot be sorted.
      if (Entity.FormulateAsConcentrate)
        ctx.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.IsConcentrate, x => x.IsConcentrate, false)
          .WithIsSortable(false);
      ctx.AddFieldCheckBox(BestmixToken.Field_ExtraConstraintHeader, x => x.HasExtraConstraint, false)
         .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.ExtraConstraint);
      //minmax
      Expression<Func<ConsolidatedCompositionRow, object>>[] rowsToRefreshWhenValueChange =
      {
        x => x.ConsolidatedMaterialConstraint.VisualMinimum,
        x => x.ConsolidatedMaterialConstraint.VisualMaximum,
        x => x.ConsolidatedMaterialConstraint.VisualLowerLimit,
        x => x.ConsolidatedMaterialConstraint.VisualUpperLimit,
        x => x.ConsolidatedMaterialConstraint.VisualRootMinimum,
        x => x.ConsolidatedMaterialConstraint.VisualRootMaximum,
        x => x.VisualAmountOnType,
        x => x.ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
        x => x.ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten
      };

      // Editable unless IsConsolidatedCompositionEditable is false, and read-only on product-only
      // rows. An edit calls SetRecipeConsolidatedMaterialValue with the constraint property name.
      // The decorator receives the shared list of bound properties declared above. Max and the
      // limit and root columns below follow the same pattern.
      ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.ConsolidatedMaterialConstraint.VisualMinimum, IsConsolidatedCompositionEditable,
          Controller.CompositionDecimals, arg => SetRecipeConsolidatedMaterialValue(nameof(ConsolidatedMaterialConstraint.VisualMinimum), arg))
        .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
        .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x, nameof(ConsolidatedMaterialConstraint.VisualMinimum)), rowsToRefreshWhenValueChange);

      ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.ConsolidatedMaterialConstraint.VisualMaximum, IsConsolidatedCompositionEditable,
          Controller.CompositionDecimals, arg => SetRecipeConsolidatedMaterialValue(nameof(ConsolidatedMaterialConstraint.VisualMaximum), arg))
        .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
        .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x, nameof(ConsolidatedMaterialConstraint.VisualMaximum)), rowsToRefreshWhenValueChange);

      // The limit columns take their editability from HasFunctionManageLowerAndUpperLimits instead
      // of IsConsolidatedCompositionEditable.
      ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.ConsolidatedMaterialConstraint.VisualLowerLimit, HasFunctionManageLowerAndUpperLimits,
          Controller.CompositionDecimals, arg => SetRecipeConsolidatedMaterialValue(nameof(ConsolidatedMaterialConstraint.VisualLowerLimit), arg))
        .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
        .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x,
          nameof(ConsolidatedMaterialConstraint.VisualLowerLimit)), rowsToRefreshWhenValueChange);

      ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.ConsolidatedMaterialConstraint.VisualUpperLimit, HasFunctionManageLowerAndUpperLimits,
          Controller.CompositionDecimals, arg => SetRecipeConsolidatedMaterialValue(nameof(ConsolidatedMaterialConstraint.VisualUpperLimit), arg))
        .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
        .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x,
          nameof(ConsolidatedMaterialConstraint.VisualUpperLimit)), rowsToRefreshWhenValueChange);

      // Both root columns are added only with the root optimization option, and
      // HasFunctionColumnRootMinMax decides whether they can be edited.
      if (HasFunctionOptionRootOptimization)
      {
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.RootMin, x => x.ConsolidatedMaterialConstraint.VisualRootMinimum, HasFunctionColumnRootMinMax,
            Controller.CompositionDecimals, arg => SetRecipeConsolidatedMaterialValue(nameof(ConsolidatedMaterialConstraint.VisualRootMinimum), arg))
          .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
          .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x,
            nameof(ConsolidatedMaterialConstraint.VisualRootMinimum)), rowsToRefreshWhenValueChange);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.RootMax, x => x.ConsolidatedMaterialConstraint.VisualRootMaximum, HasFunctionColumnRootMinMax,
            Controller.CompositionDecimals, arg => SetRecipeConsolidatedMaterialValue(nameof(ConsolidatedMaterialConstraint.VisualRootMaximum), arg))
          .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
          .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x,
            nameof(ConsolidatedMaterialConstraint.VisualRootMaximum)), rowsToRefreshWhenValueChange);
      }

      // Translated constraint types for the Type lookup, in DisplaySequence order.
      // ConstraintTypeReplace fetches them again without ordering.
      var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token)
        .OrderBy(x => x.DisplaySequence);
      var isRecipe = Entity is Recipe;
      // Recipes use the ingoing weight field keys and every other formula uses the on-weight keys,
      // for the main, reference and reference difference amount columns.
      NorrorelGridFieldKey enumAmountVisualAmountAbsoluteFieldKey = isRecipe ? GridFieldKeys.FormulaCompositionGridFieldKey.IngoingWeightUnitAbs : GridFieldKeys.FormulaCompositionGridFieldKey.OnWeightUnitAbs;
      NorrorelGridFieldKey enumAmountVisualAmountAbsoluteRefFieldKey = isRecipe ? GridFieldKeys.FormulaCompositionGridFieldKey.RefIngoingWeightUnitAbs : GridFieldKeys.FormulaCompositionGridFieldKey.RefOnWeightUnitAbs;
      NorrorelGridFieldKey enumAmountDiffVisualAmountAbsoluteRefFieldKey = isRecipe ? GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffIngoingWeightUnitAbs : GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffOnWeightUnitAbs;

      // The absolute amount column is always present and read-only, with the unit text placed into
      // its header.
      ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.WeightToken.WithParams(_unitDescription), x => x.VisualAmountAbsolute, false,
          Controller.CompositionDecimals)
        .WithFieldKey(enumAmountVisualAmountAbsoluteFieldKey);

      // Previous-solution amount and difference columns, marked with the previous-solution header
      // image.
      if (_buildPreviousSolutionAmountMainColumns)
      {
        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.PreviousSolutionWeightToken.WithParams(_unitDescription), x => x.PreviousSolutionVisualAmountAbsolute, false,
            Controller.CompositionDecimals)
          .WithHeaderImage(BestmixImage.PreviousSolution)
          .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolIngoingWeightUnitAbs);

        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.DiffWeightToken.WithParams(_unitDescription), x => x.PreviousSolutionDiffVisualAmountAbsolute, false,
            Controller.CompositionDecimals)
          .WithHeaderImage(BestmixImage.PreviousSolution)
          .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffIngoingWeightUnitAbs);
      }

      // The visibility lambda reads ShowReferenceFields each time instead of a captured value, so
      // ShowReference can show or hide these columns later.
      if (internalEditing)
      {
        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.WeightToken.WithParams(_unitDescription), x => x.ReferenceVisualAmountAbsolute, false,
            Controller.CompositionDecimals)
          .WithDynamicIsVisible(() => ShowReferenceFields)
          .WithHeaderImage(BestmixImage.Reference)
          .Key = enumAmountVisualAmountAbsoluteRefFieldKey;

        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.DiffWeightToken.WithParams(_unitDescription), x => x.DiffVisualAmountAbsolute, false,
            Controller.CompositionDecimals)
          .WithDynamicIsVisible(() => ShowReferenceFields)
          .WithHeaderImage(BestmixImage.Reference)
          .WithWidthInPixels(100)
          .Key = enumAmountDiffVisualAmountAbsoluteRefFieldKey;
      }

      // Dry matter amount columns, with their previous-solution and reference variants under the
      // same flags as the plain amount columns.
      if (editionContext)
      {
        ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(_unitDescription), x => x.VisualAmountAbsoluteDM, false,
            Controller.CompositionDecimals)
          .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.OnWeightUnitDm);
        if (_buildPreviousSolutionColumns)
        {
          ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(_unitDescription), x => x.PreviousSolutionVisualAmountAbsoluteDM, false,
              Controller.CompositionDecimals)
            .WithHeaderImage(BestmixImage.PreviousSolution)
            .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolOnWeightUnitDm);

          ctx.AddFieldNumeric(BestmixToken.Field_Diff_UnitDM.WithParams(_unitDescription), x => x.PreviousSolutionDiffVisualAmountAbsoluteDM, false,
              Controller.CompositionDecimals)
            .WithHeaderImage(BestmixImage.PreviousSolution)
            .WithWidthInPixels(50)
            .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffOnWeightUnitDm;
        }

        if (internalEditing)
        {
          ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(_unitDescription), x => x.ReferenceVisualAmountAbsoluteDM, false,
              Controller.CompositionDecimals)
            .WithDynamicIsVisible(() => ShowReferenceFields)
            .WithHeaderImage(BestmixImage.Reference)
            .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefOnWeightUnitDm;

          ctx.AddFieldNumeric(BestmixToken.Field_Diff_UnitDM.WithParams(_unitDescription), x => x.DiffVisualAmountAbsoluteDM, false,
              Controller.CompositionDecimals)
            .WithDynamicIsVisible(() => ShowReferenceFields)
            .WithHeaderImage(BestmixImage.Reference)
            .WithWidthInPixels(50)
            .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffOnWeightUnitDm;
        }

        if (Entity.HasValidReferenceNutrientAndValue)
        {
          var refValue = Entity.ReferenceNutrientAnalysisValue;
          int? nDecimalsOnAbs = Entity.HasAbsoluteComposition ? refValue?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals : refValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;

          ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.OnRef, x => x.VisualAmountAbsoluteRef, false, nDecimalsOnAbs);

          if (_buildPreviousSolutionColumns)
          {
            ctx.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.PreviousSolutionVisualAmountAbsoluteRef, false, nDecimalsOnAbs)
              .WithHeaderImage(BestmixImage.PreviousSolution)
              .WithWidthInPixels(25)
              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolOnRef);

            ctx.AddFieldNumeric(BestmixToken.Field_Diff_AbsoluteRef, x => x.PreviousSolutionDiffVisualAmountAbsoluteRef, false, nDecimalsOnAbs)
              .WithHeaderImage(BestmixImage.PreviousSolution)
              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffOnRef);
          }

          if (internalEditing)
          {
            ctx.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.ReferenceVisualAmountAbsoluteRef, false, nDecimalsOnAbs)
              .WithDynamicIsVisible(() => ShowReferenceFields)
              .WithHeaderImage(BestmixImage.Reference)
              .WithWidthInPixels(25)
              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.RefOnRef);

            ctx.AddFieldNumeric(BestmixToken.Field_Diff_AbsoluteRef, x => x.DiffVisualAmountAbsoluteRef, false, nDecimalsOnAbs)
              .WithDynamicIsVisible(() => ShowReferenceFields)
              .WithHeaderImage(BestmixImage.Reference)
              .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffOnRef;
          }
        }
      }

      // The percentage column is always present. Its header token comes from the Controller's enum
      // helper.
      ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken, x => x.VisualAmountPercentage, false,
          Controller.CompositionDecimals)
        .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatch);

      if (_buildPreviousSolutionAmountMainColumns)
      {
        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken, x => x.PreviousSolutionVisualAmountPercentage, false,
            Controller.CompositionDecimals)
          .WithHeaderImage(BestmixImage.PreviousSolution)
          .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatch);

        // The difference header reads batch or percentage according to the Controller's
        // ToBatchWeight.
        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight ? BestmixToken.Field_Diff_Batch : BestmixToken.Field_Diff_Percentage, x => x.PreviousSolutionDiffVisualAmountPercentage, false,
            Controller.CompositionDecimals)
          .WithHeaderImage(BestmixImage.PreviousSolution)
          .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatch);
      }

      if (internalEditing)
      {
        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken, x => x.ReferenceVisualAmountPercentage, false,
            Controller.CompositionDecimals)
          .WithDynamicIsVisible(() => ShowReferenceFields)
          .WithHeaderImage(BestmixImage.Reference)
          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatch;

        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight ? BestmixToken.Field_Diff_Batch : BestmixToken.Field_Diff_Percentage, x => x.DiffVisualAmountPercentage, false,
            Controller.CompositionDecimals)
          .WithDynamicIsVisible(() => ShowReferenceFields)
          .WithHeaderImage(BestmixImage.Reference)
          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffPercentBatch;
      }
      // Same condition as GetProductsVisualAmountPercentage. The product columns are hidden by
      // default until the user shows them.
      if (Entity is Recipe && Entity.FormulaRelatedData.Template.UseProduct && Permissions.HasFeature(BestmixFeature.UseProducts))
      {
        ctx.AddFieldNumeric(BestmixToken.Field_Product, x => x.ProductVisualAmountPercentage, false, Controller.CompositionDecimals)
          .WithIsVisible(false)
          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.Product;

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.DiffProductPercent, x => x.ProductDiffPercent, false,
          Controller.CompositionDecimals).WithIsVisible(false);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.DiffProductAbs, x => x.ProductDiffAbs, false,
          Controller.CompositionDecimals).WithIsVisible(false);
      }

      // Dry matter and reference nutrient percentage columns, under the same context and reference
      // flags as the amount columns above.
      if (editionContext)
      {
        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken, x => x.VisualAmountPercentageDM, false,
            Controller.CompositionDecimals)
          .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchDm);
        if (_buildPreviousSolutionColumns)
        {
          ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken, x => x.PreviousSolutionVisualAmountPercentageDM, false,
              Controller.CompositionDecimals)
            .WithHeaderImage(BestmixImage.PreviousSolution)
            .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchDm);

          ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight ? BestmixToken.Field_Diff_BatchDM : BestmixToken.Field_Diff_PercentageDM, x => x.PreviousSolutionDiffVisualAmountPercentageDM, false,
              Controller.CompositionDecimals)
            .WithHeaderImage(BestmixImage.PreviousSolution)
            .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatchDm);
        }

        if (internalEditing)
        {
          ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken, x => x.ReferenceVisualAmountPercentageDM, false,
              Controller.CompositionDecimals)
            .WithDynamicIsVisible(() => ShowReferenceFields)
            .WithHeaderImage(BestmixImage.Reference)
            .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatchDm;

          ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight ? BestmixToken.Field_Diff_BatchDM : BestmixToken.Field_Diff_PercentageDM, x => x.DiffVisualAmountPercentageDM, false,
              Controller.CompositionDecimals)
            .WithDynamicIsVisible(() => ShowReferenceFields)
            .WithHeaderImage(BestmixImage.Reference)
            .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffPercentBatchDm;
        }

        if (Entity.HasValidReferenceNutrientAndValue)
        {
          ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken, x => x.VisualAmountPercentageRef, false,
              Controller.CompositionDecimals)
            .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchRef);

          if (_buildPreviousSolutionColumns)
          {
            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken, x => x.PreviousSolutionVisualAmountPercentageRef, false,
                Controller.CompositionDecimals)
              .WithHeaderImage(BestmixImage.PreviousSolution)
              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchRef);

            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight ? BestmixToken.Field_Diff_BatchRef : BestmixToken.Field_Diff_PercentageRef, x => x.PreviousSolutionDiffVisualAmountPercentageRef, false,
                Controller.CompositionDecimals)
              .WithHeaderImage(BestmixImage.PreviousSolution)
              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatchRef);
          }

          if (internalEditing)
          {
            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken, x => x.ReferenceVisualAmountPercentageRef, false,
                Controller.CompositionDecimals)
              .WithDynamicIsVisible(() => ShowReferenceFields)
              .WithHeaderImage(BestmixImage.Reference)
              .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatchRef;
            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight ? BestmixToken.Field_Diff_BatchRef : BestmixToken.Field_Diff_PercentageRef, x => x.DiffVisualAmountPercentageRef, false,
                Controller.CompositionDecimals)
              .WithDynamicIsVisible(() => ShowReferenceFields)
              .WithHeaderImage(BestmixImage.Reference)
              .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffPercentBatchRef;
          }
        }
      }

      // Editable unless IsConsolidatedCompositionEditable is false, and read-only on product-only
      // rows. A single change goes to ConstraintTypeChanged, and a column-wide replace goes to
      // ConstraintTypeReplace with the grid's current selection.
      ctx.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, constraintTypes, null, (Expression<Func<ConsolidatedCompositionRow, object>>)null, IsConsolidatedCompositionEditable,
          ConstraintTypeChanged, false)
        .WithDynamicIsReadonly<ConsolidatedCompositionRow>(x => x.IsProductOnlyMaterial)
        .OnColumnReplaceValues = (items) => ConstraintTypeReplace(items, ctx.SelectedItems);

      // The amount on type is display only, but it uses the same restrictions decorator as the
      // constraint columns.
      ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.OnType, x => x.VisualAmountOnType, false,
          Controller.CompositionDecimals)
        .WithDecorator<ConsolidatedCompositionRow>(x => ConsolidatedMaterialRestrictionsDecorator(x, nameof(ConsolidatedCompositionRow.VisualAmountOnType)), rowsToRefreshWhenValueChange);

      // Price columns are added only with the show-prices function. Cost per unit uses the price
      // decimals and the other two use the composition decimals.
      if (HasFunctionShowPrices)
      {
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.CostPerUnit, x => x.ConsolidatedMaterialConstraint.VisualCostUnit, false,
          Controller.PriceValuesDecimals);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.From, x => x.ConsolidatedMaterialConstraint.VisualCostFrom, false,
          Controller.CompositionDecimals);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Till, x => x.ConsolidatedMaterialConstraint.VisualCostTill, false,
          Controller.CompositionDecimals);
      }
      // The lambda reads the property on each call, so a collection assigned later is still shown.
      ctx.DynamicItems = () => ConsolidatedComposition;
      ctx.EnableCustomRowColoring = true;
      ctx.ShowAutoFilterRow = false;
      // The auto filter row starts hidden, and the user can toggle it only for the origins listed.
      ctx.EnableHideUnhideAutoFilterRow = _formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Overview, FormulaOpenedFrom.Formula, FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe, FormulaOpenedFrom.Project, FormulaOpenedFrom.UsageInProject);
      var gridNorrorelUserSettingKey = ConsolidatedGridSettingKey;
      // Stored user settings are loaded first and the template settings are applied to the grid
      // after them.
      ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(gridNorrorelUserSettingKey);
      ctx.ApplyTemplateSettings(ConsolidatedCompositionGridTemplateSettings);
      return ctx;
    }

    /// <summary>
    /// The row takes the new type before the shared function runs. Only a successful call notifies
    /// the Controller, and the row already carries the new type either way.
    /// </summary>
    private async Task ConstraintTypeChanged(ConsolidatedCompositionRow row, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
      row.ConstraintType = constraintType;
      var args = new FormulaSetConsolidatedMaterialRestrictionTypeArg(row.MaterialId, row.IsConcentrate, constraintType.Name);

      var result = await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetConsolidatedMaterialRestrictionType, Entity, args);

      if (result.Success)
      {
        Controller.OnMaterialConstraintEdited(Entity);
      }
    }

    /// <summary>
    /// Handles edits to one constraint field across one or more rows inside a tracked request. The
    /// restore mode comes from the field name, and the push/pull helper may cancel the whole edit
    /// before anything is written. Otherwise each row's value is sent on its own, and the
    /// Controller is notified once at the end.
    /// </summary>
    private async Task SetRecipeConsolidatedMaterialValue(string fieldName, List<RowCellValue> args)
    {
      using (var trackRequest = StartRequest($"{GetType().Name}.SetRecipeConsolidatedMaterialValue"))
      {
        // Limits and MinMax modes read the matching override flag below. None means the field has
        // no such flag.
        FormulaPushPullRestoreMode pushPullRestoreMode = fieldName.DetermineRestoreMode();

        var rowCellValuesWithRows = new List<(RowCellValue arg, ConsolidatedCompositionRow row, bool showAllFrameworkValueOverridesInPushPullValues)>();

        foreach (var arg in args)
        {
          // Arguments whose current row is not a consolidated composition row are skipped.
          if (arg.CurrentRow is ConsolidatedCompositionRow row)
          {
            bool showAllFrameworkValueOverridesInPushPullValues = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(
              row.ConsolidatedMaterialConstraint, Controller.Formula is Recipe, pushPullRestoreMode);
            rowCellValuesWithRows.Add((arg, row, showAllFrameworkValueOverridesInPushPullValues));
          }
        }

        //Fix all edited rows
        var frameworkOverridingInfoForEditedRows = rowCellValuesWithRows
          .Select(x =>
          {
            IHasPushPullFrameworkVisualMinMaxLowerUpperLimit rowToClear = x.row.ConsolidatedMaterialConstraint;
            bool newIsPushPullValueOverriden;
            switch (pushPullRestoreMode)
            {
              case FormulaPushPullRestoreMode.Limits:
                newIsPushPullValueOverriden = x.row.ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten;
                break;
              case FormulaPushPullRestoreMode.MinMax:
                newIsPushPullValueOverriden = x.row.ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten;
                break;
              case FormulaPushPullRestoreMode.None:
                // Fields outside the limit and min/max pairs have no framework override flag, so
                // they are always treated as not overridden.
                newIsPushPullValueOverriden = false; //not enumerated
                break;
              default:
                // Any restore mode other than Limits, MinMax or None stops the whole edit before
                // any value is written.
                throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            return (x.arg, rowToClear, newIsPushPullValueOverriden, x.showAllFrameworkValueOverridesInPushPullValues);
          })
          .ToList();

        // A false result ends the edit before any value is sent and without notifying the
        // Controller.
        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(this, fieldName, frameworkOverridingInfoForEditedRows))
          return;

        //set the values
        foreach (var (arg, row, showAllFrameworkValueOverridesInPushPullValues) in rowCellValuesWithRows)
        {
          (ConsolidatedMaterialConstraint consolidatedMaterialConstraint, bool isDynamicFormulaRestriction) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForConsolidatedComposition(
            row.ConsolidatedMaterialConstraint, Controller.FormulaPushPullFrameworkCacheHelper, showAllFrameworkValueOverridesInPushPullValues, arg.CellValue, pushPullRestoreMode);

          // CellValue must be a boxed double or null, because unboxing to double? accepts nothing
          // else.
          var value = (double?)arg.CellValue;
          var args2 = new FormulaSetConsolidatedMaterialValueArg(row.MaterialId, row.IsConcentrate, fieldName, value, consolidatedMaterialConstraint, isDynamicFormulaRestriction);

          // The rows are sent one at a time in argument order, and the result of each call is not
          // checked here.
          await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetConsolidatedMaterialValue, Entity, args2);
        }

        // Notified once for the whole batch, even when only some shared function calls succeeded.
        Controller.OnMaterialConstraintEdited(Entity);
      }
    }

    /// <summary>
    /// Gathers the row's constraint values, with null-safe reads, and passes them with the field
    /// name to the shared restrictions decorator. A row without a constraint gets null values and
    /// false override flags.
    /// </summary>
    private NorrorelGridCellDecoration ConsolidatedMaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
      var model = (ConsolidatedCompositionRow)x.CurrentRow;

      var minimum = model.ConsolidatedMaterialConstraint?.VisualMinimum;
      var maximum = model.ConsolidatedMaterialConstraint?.VisualMaximum;
      var lowerLimit = model.ConsolidatedMaterialConstraint?.VisualLowerLimit;
      var upperLimit = model.ConsolidatedMaterialConstraint?.VisualUpperLimit;
      var rootMinimum = model.ConsolidatedMaterialConstraint?.VisualRootMinimum;
      var rootMaximum = model.ConsolidatedMaterialConstraint?.VisualRootMaximum;
      var valueOnType = model.VisualAmountOnType;
      bool isLimitsFrameworkValueOverwritten = model.ConsolidatedMaterialConstraint?.IsLimitsFrameworkValueOverwritten ?? false;
      int? limitsCommandId = model.ConsolidatedMaterialConstraint?.LimitsCommandId;
      bool isMinMaxFrameworkValueOverwritten = model.ConsolidatedMaterialConstraint?.IsMinMaxFrameworkValueOverwritten ?? false;
      int? minMaxCommandId = model.ConsolidatedMaterialConstraint?.MinMaxCommandId;
      // True only for recipe-based entities whose HasPushPullData is set.
      bool hasPushPullData = Entity is RecipeBase { HasPushPullData: true };

      // Carries the solver optimization type last set through SetSolverModelOptimizationType.
      var decoration = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, lowerLimit, upperLimit, valueOnType, model, null, null, null, null, null, null, null, true, null, null, null,
        null, isLimitsFrameworkValueOverwritten, limitsCommandId, isMinMaxFrameworkValueOverwritten, minMaxCommandId, hasPushPullData, true, null, null, rootMinimum, rootMaximum, _solverModelOptimizationType));
      return decoration;
    }

    /// <summary>
    /// Does nothing for a null or empty row list. Product-only rows are left out, and the dialog
    /// offers all translated types as both source and target. DoReplace applies each chosen change
    /// through ConstraintTypeChanged.
    /// </summary>
    private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<ConsolidatedCompositionRow> selectedRows)
    {
      if (rows != null && rows.Count > 0)
      {
        // This query is lazy, so the rows are filtered when DoReplace enumerates them rather than
        // here.
        var visibleRows = rows.Cast<ConsolidatedCompositionRow>().Where(r => !r.IsProductOnlyMaterial);
        var availableTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token);
        var dialogVm = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaConsolidatedMaterialConstraintType>(
          ((NorrorelGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type).TranslateToken, (changes) =>
          {
            return ReplaceCompositionTypeHelper.DoReplace<ConsolidatedCompositionRow, BestmixFormulaConsolidatedMaterialConstraintType>(changes, visibleRows, selectedRows, ConstraintTypeChanged);
          }, availableTypes, availableTypes, false, selectedRows.Count);
        await DialogProvider.ShowDialog(dialogVm);
      }
    }
  }
}
