/*
 * Abstract base view model for the parameters part of a formula edit screen, generic over the
 * formula type. On initialization it creates an InputResultParametersViewModel, builds its input
 * and result parameter grids with edit permissions taken from the read-only state and the abstract
 * permission flags, loads the automatic financial equation user setting, builds the
 * general-parameters form and activates the default tab. The form is assembled in a fixed order,
 * with virtual hooks where subclasses insert their own fields. Field callbacks send edits through
 * shared functions or the FormulaViewModelHelper of the owning FormulaEditViewModel, then refresh
 * composition and analysis and mark change-management flags dirty. An entity refresh repeats the
 * grid, form and tab steps while reusing the existing grid view model.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments.Formulas;


namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Subclasses supply tab visibility, default-tab activation and the price and result-parameter
/// permission flags. TFormula must be a Formula that is also a domain object.
/// </summary>
public abstract class FormulaParameterViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>, IHasSubTabIndexActiveItemValidation
  where TFormula : Formula, IDomainObject
{

  /// <summary>
  /// When false, the swing-constraint and swing-period fields are removed from the general form
  /// after template settings are applied.
  /// </summary>
  private readonly bool _showSwingFields;
  /// <summary>
  /// Created once in the constructor from the client context. Only EnablePackaging is read, and it
  /// decides whether recipes get a packaging material price list field.
  /// </summary>
  private readonly ApplicationSettings _appSettings;

  /// <summary>
  /// Fixed length of ten, more than the three tab constants below; nothing in this class writes to
  /// it.
  /// </summary>
  public bool[] TabErrors { get; } = new bool[10];
  /// <summary>
  /// Of these tab indexes, only SettingsTabIndex is mapped to fields in GetFieldsOnSubTab.
  /// </summary>
  protected const int InputParameterTabIndex = 0;
  protected const int ResultParameterTabIndex = 1;
  protected const int SettingsTabIndex = 2;
  public abstract bool IsInputParameterTabVisible { get; }
  public abstract bool IsResultParameterTabVisible { get; }
  public abstract bool IsSettingsTabVisible { get; }

  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;
  /// <summary>
  /// Resolved from TFormula on each access; its Image is used for the field information dialog of
  /// the autocorrect checkbox.
  /// </summary>
  public NorrorelDomainType DomainType => NorrorelDomainType.GetByType(typeof(TFormula));
  /// <summary>
  /// Fixed at construction: true only when the formula was opened from a multiblend main recipe or
  /// sub recipe.
  /// </summary>
  public bool IsReadOnly { get; }
  /// <summary>
  /// Default false; subclasses override it to lock the pricelist lookup through its dynamic
  /// read-only check.
  /// </summary>
  public virtual bool IsPriceReadOnly => false;

  /// <summary>
  /// Computed on every read rather than stored, so NotifyReferenceNutrientOrValueUpdated must
  /// announce it after the entity's reference nutrient data changes.
  /// </summary>
  public bool IsReferenceNutrientValueReadOnly => Entity.HasInvalidReferenceNutrient || IsReadOnly;
  public bool IsOptimizeMinPricePerRefNutrReadOnly => Entity.HasInvalidReferenceNutrientAndValue || IsReadOnly;

  /// <summary>
  /// Cached copy of the entity's flag. The reference nutrient setters compare it with the entity
  /// afterwards, and a difference forces the composition grid to be rebuilt.
  /// </summary>
  public bool HasValidReferenceNutrientAndValue
  {
    get;
    private set
    {
      if (field == value) return;

      field = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Written only by the SelectedSubTabIndex setter, so it holds the tab that was left.
  /// </summary>
  public int PreviousSelectedSubTabIndex
  {
    get;
    set
    {
      if (field == value) return;

      field = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// The old index is stored before the new one, so going from tab 2 to tab 0 leaves Previous at 2
  /// and Selected at 0.
  /// </summary>
  public int SelectedSubTabIndex
  {
    get => _selectedSubTabIndex;
    set
    {
      if (_selectedSubTabIndex == value) return;

      PreviousSelectedSubTabIndex = _selectedSubTabIndex;
      _selectedSubTabIndex = value;
      OnPropertyChanged();

      // Flips the boolean on every real tab change, so anything watching the flag sees a change
      // whatever its current value.
      FormulaEditViewModel.TabErrorStateToogle = !FormulaEditViewModel.TabErrorStateToogle;
    }
  }

  /// <summary>
  /// Replaced as a whole by CreateAndSetGeneralParametersFormContext; assigning the same instance
  /// raises no notification.
  /// </summary>
  public NorrorelFormContext<TFormula> GeneralParametersFormContext
  {
    get;
    set
    {
      if (Equals(field, value)) return;

      field = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Loaded from user settings in OnInitialized and sent as the boolean argument with every price
  /// and pricelist change.
  /// </summary>
  public bool AutomaticRunFinancialEquation
  {
    get;
    set
    {
      if (field == value) return;

      field = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Null until OnInitialized creates it, which is why the members that use it check IsInitialized
  /// or use a null-conditional call.
  /// </summary>
  public InputResultParametersViewModel<TFormula> InputResultParametersViewModel
  {
    get;
    private set
    {
      if (Equals(field, value)) return;

      field = value;
      OnPropertyChanged();
    }
  }

  public FormulaEditViewModel<TFormula> FormulaEditViewModel { get; }

  /// <summary>
  /// Exact type comparison, so a type derived from Product does not count as a product here.
  /// </summary>
  protected bool IsProduct => typeof(TFormula) == typeof(Product);

  protected FormulaEditController Controller { get; }

  /// <summary>
  /// Awaited by ExecuteSetValueTaskIfNeeded; nothing in this class assigns it.
  /// </summary>
  protected Task SetValueTask
  {
    get;
    set
    {
      if (Equals(field, value)) return;

      field = value;
      OnPropertyChanged();
    }
  }

  #region Private fields
  private int _selectedSubTabIndex;
  #endregion

  /// <summary>
  /// showSwingFields defaults to true, keeping the swing fields in the general form.
  /// </summary>
  protected FormulaParameterViewModel(FormulaEditController controller, FormulaEditViewModel<TFormula> formulaEditViewModel, bool showSwingFields = true)
  {
    Controller = controller;
    FormulaEditViewModel = formulaEditViewModel;
    IsReadOnly = FormulaEditViewModel.FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);

    _showSwingFields = showSwingFields;

    _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
  }

  /// <summary>
  /// Both properties are computed from the entity, so their change must be raised explicitly after
  /// the reference nutrient or its value changes.
  /// </summary>
  public void NotifyReferenceNutrientOrValueUpdated()
  {
    NotifyOfPropertyChange(nameof(IsReferenceNutrientValueReadOnly));
    NotifyOfPropertyChange(nameof(IsOptimizeMinPricePerRefNutrReadOnly));
  }

  /// <summary>
  /// Does nothing before initialization, because the grid view model does not exist yet.
  /// </summary>
  public async Task RefreshParameters()
  {
    if (IsInitialized)
    {
      await BuildInputResultParameters();
    }
  }

  /// <summary>
  /// Pushes the controller's ShowReference setting into both the input grid and the result grid.
  /// </summary>
  public void ShowReference()
  {
    if (!IsInitialized) return;

    InputResultParametersViewModel.InputParametersFromTemplateViewModel.ShowReferenceFields = Controller.ShowReference;
    InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ShowReferenceFields = Controller.ShowReference;
  }

  /// <summary>
  /// The null-conditional call makes this a no-op before OnInitialized has created the grid view
  /// model.
  /// </summary>
  public void RefreshGridData()
  {
    InputResultParametersViewModel?.RefreshGridData();
  }

  /// <summary>
  /// Order matters: base initialization provides Entity, the grid view model must exist before its
  /// parameters are built, and the default tab is activated last.
  /// </summary>
  public override async Task OnInitialized()
  {
    await base.OnInitialized();

    // The input-grid and result-grid user template keys are each passed twice. SetParameterValue
    // is given as the callback for cell edits.
    InputResultParametersViewModel = new InputResultParametersViewModel<TFormula>(
      Entity, FormulaEditViewModel.FormulaRelatedTemplate,
      Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_InputParametersGrid),
      Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ResultParametersGrid),
      Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_InputParametersGrid),
      Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ResultParametersGrid),
      FormulaEditViewModel.OnParameterValueChanged, true,
      SetParameterValue);

    await BuildInputResultParameters();

    // Recipes read the recipe key and every other entity reads the ration key. A missing or null
    // stored value gives null from FromJson, so the setting falls back to true.
    AutomaticRunFinancialEquation = UserSettingsService.Data
      .GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name)
      .FromJson<bool?>() ?? true;

    await CreateAndSetGeneralParametersFormContext();

    // Seeds the cached validity flag that the reference nutrient setters compare against.
    HasValidReferenceNutrientAndValue = Entity.HasValidReferenceNutrientAndValue;

    // Activate the default tab
    ActivateDefaultTab();
  }

  /// <summary>
  /// When read-only, both permission sets are NoForAll. Otherwise the result-parameter permissions
  /// come from the four abstract flags, with the min/max flag used for both the third and fourth
  /// positions, and template columns get YesForAll. The second argument is false only for products.
  /// </summary>
  private async Task BuildInputResultParameters()
  {
    var editPermission = IsReadOnly ? ParametersFromTemplateViewModel.ParameterEditPermissions.NoForAll :
      new ParametersFromTemplateViewModel.ParameterEditPermissions(HasFunctionManageResultParameterValues, HasFunctionManageResultParameterTargets, HasFunctionManageResultParameterMinMax, HasFunctionManageResultParameterMinMax);

    var resultTemplateColumnEditPermission = IsReadOnly ? ParametersFromTemplateViewModel.ParameterEditPermissions.NoForAll :
      ParametersFromTemplateViewModel.ParameterEditPermissions.YesForAll;

    await InputResultParametersViewModel.BuildInputResultParameters(Controller.ShowReference, !IsProduct, editPermission, resultTemplateColumnEditPermission);
  }

  /// <summary>
  /// Routes grid cell edits to the shared push/pull helper together with the controller's cache
  /// helper and the current entity.
  /// </summary>
  private async Task SetParameterValue(ParameterValue parameterValue, ParameterType typeOfParameter, object? value, object? oldCellValue)
  {
    await FormulaPushPullFrameworkViewModelHelper.SetParameterValue(this, parameterValue, Controller.FormulaPushPullFrameworkCacheHelper, typeOfParameter, value, oldCellValue, Entity);
  }

  /// <summary>
  /// Requirements and the financial equation run only when the tab is deactivated without closing,
  /// and they finish before base deactivation.
  /// </summary>
  public override async Task OnDeactivated(bool close)
  {
    if (!close) await FormulaEditViewModel.ExecuteRequirementsAndFinancialEquationWhenNeeded();

    await base.OnDeactivated(close);
  }

  /// <summary>
  /// Repeats the initialization steps on the existing grid view model.
  /// AutomaticRunFinancialEquation is not reloaded.
  /// </summary>
  protected override async Task OnAfterEntityRefresh()
  {
    await base.OnAfterEntityRefresh();

    if (IsInitialized)
    {
      InputResultParametersViewModel.Entity = Entity;
      InputResultParametersViewModel.RefreshTemplate(FormulaEditViewModel.FormulaRelatedTemplate);
      await BuildInputResultParameters();

      await CreateAndSetGeneralParametersFormContext();

      // Activate the default tab
      ActivateDefaultTab();
    }
  }

  /// <summary>
  /// In the OnActivated() some tasks are stored in SetValueTask in case the formulation is changed
  /// By awaiting this task we are sure that for example the average components are updated shown in the grid, etc.
  /// Use this if e.g. you want to refresh the grid
  /// </summary>
  public async Task ExecuteSetValueTaskIfNeeded()
  {
    if (SetValueTask != null) await SetValueTask;
  }

  /// <summary>
  /// Builds a new context on every call. Fields are added in this order: pricelist and the
  /// price-list hook (only when prices are shown), ration total weight, batch weight, net batch
  /// weight, hook 1, reference nutrient fields, the post-reference-nutrient hook, cost fields,
  /// autocorrect, hook 2. The context is published only after template settings and swing removal.
  /// </summary>
  public async Task CreateAndSetGeneralParametersFormContext()
  {
    var ctx = new NorrorelFormContext<TFormula>(this);

    if (HasFunctionShowPrices)
    {
      // When the formula is opened from a formula, project or multiblend, or the entity is a
      // product, the pricelist is shown as read-only text. Otherwise AddPricelistToFormContext
      // adds an editable lookup.
      if (FormulaEditViewModel.FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Formula, FormulaOpenedFrom.Project,
            FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe) || IsProduct)
      {
        ctx.AddFieldText(BestmixToken.Field_Pricelist, x => x.IngredientPricelist)
          .WithIsReadOnly(true)
          .WithIsOneWayBinding(true)
          .WithKey(FormulaFormFieldKey.Pricelist);

        // Only for recipes with packaging enabled; the cast gives access to the recipe-only
        // MaterialPriceList property.
        if (Entity is Recipe && _appSettings.EnablePackaging)
        {
          (ctx as NorrorelFormContext<Recipe>)!.AddFieldText(BestmixToken.Field_PackagingMaterialPricelist, x => x.MaterialPriceList)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormulaFormFieldKey.MaterialPriceList);
        }
      }
      else
      {
        await AddPricelistToFormContext(ctx);
      }
      // This hook sits inside the show-prices branch, so it is skipped when prices are hidden.
      await SetGeneralParametersFormContextAfterPricelist(ctx);
    }

    // The composition unit's description becomes the postfix of every weight field; if there is no
    // unit system, the postfix text is null.
    var unitSystem = new WorkingDataSet(ClientContext);
    var totalWeightUnit = unitSystem.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

    // Rations get exactly one total-weight field: the as-fed total when percentual, otherwise the
    // dry-matter total.
    if (Entity is Ration)
    {
      if (Entity.IsPercentual)
      {
        // The helper sets the weight using the solver optimization type, the returned result is
        // applied, and the view refreshes without rebuilding the composition grid.
        ctx.AddFieldNumeric(BestmixToken.Field_TotalWeight, x => x.VisualTotalWeight, DisplayWidth.s, async arg =>
        {
          var result = await FormulaEditViewModel.FormulaViewModelHelper.SetTotalWeight(arg, FormulaEditViewModel.GetSolverModelOptimizationType());
          await FormulaEditViewModel.OnAfterExecutedFormulaFunction(result);

          await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
        }).WithKey(FormulaFormFieldKey.TotalWeight).PostfixToken = NorrorelTranslateToken.FromText(totalWeightUnit);
        // The field is looked up by its property name string, and the null-forgiving operator
        // relies on the field just added having that name.
        ctx.GetField("VisualTotalWeight")!.NumberOfDecimals = 2;
      }

      if (!Entity.IsPercentual)
      {
        ctx.AddFieldNumeric(BestmixToken.Field_TotalWeightDM, x => x.VisualTotalWeightDM, DisplayWidth.s, async arg =>
        {
          var result = await FormulaEditViewModel.FormulaViewModelHelper.SetTotalWeightDM(arg);
          await FormulaEditViewModel.OnAfterExecutedFormulaFunction(result);

          await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
        }).WithKey(FormulaFormFieldKey.TotalWeightDM).PostfixToken = NorrorelTranslateToken.FromText(totalWeightUnit);
        ctx.GetField("VisualTotalWeightDM")!.NumberOfDecimals = 2;
      }
    }

    // Batch weight is always added. It is read-only when opened from a project or multiblend, and
    // for products.
    var batchWeightFormField = ctx.AddFieldNumeric(BestmixToken.Field_BatchWeight, x => x.VisualBatchWeight, DisplayWidth.s, SetBatchWeight)
      .WithKey(FormulaFormFieldKey.BatchWeight);
    batchWeightFormField.PostfixToken = NorrorelTranslateToken.FromText(totalWeightUnit);
    batchWeightFormField.NumberOfDecimals = 2;
    batchWeightFormField.IsReadOnly = FormulaEditViewModel.FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Project, FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe) || IsProduct;

    if (Entity is RecipeBase)
    {
      // Display-only; added for any RecipeBase entity.
      var netBatchWeightFormField = ctx.AddFieldNumeric(BestmixToken.Field_NetBatchWeight, x => (x as RecipeBase)!.VisualNetBatchWeight, DisplayWidth.s).WithIsReadOnly(true).WithKey(FormulaFormFieldKey.NetBatchWeight);
      netBatchWeightFormField.PostfixToken = NorrorelTranslateToken.FromText(totalWeightUnit);
      netBatchWeightFormField.NumberOfDecimals = 2;
    }

    // Hook 1 runs between the batch weight fields and the reference nutrient fields.
    await SetGeneralParametersForConcreteType1(ctx);

    if (IsProduct)
    {
      // For products both reference nutrient fields are read-only, one-way bound, and share the
      // ReferenceNutrient key.
      ctx.AddFieldText(BestmixToken.Field_ReferenceNutrient, x => x.ReferenceNutrient, DisplayWidth.m)
        .WithKey(FormulaFormFieldKey.ReferenceNutrient).WithIsReadOnly(true).WithIsOneWayBinding(true);

      ctx.AddFieldNumeric(BestmixToken.Field_ReferenceNutrientValue, x => x.VisualReferenceNutrientValue, DisplayWidth.s, SetReferenceNutrientValue)
        .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(FormulaFormFieldKey.ReferenceNutrient);
    }
    else
    {
      // All nutrients are fetched, and the filter limits the lookup to those with
      // CanBeReferenceNutrient set to true.
      var referenceNutrients = await ApiClient.GetListObjects<ListNutrient>();

      var nutrientFilter = new NorrorelFilter<ListNutrient>(x => x.CanBeReferenceNutrient, NorrorelFilterOperator.Equal_to, true);
      ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReferenceNutrient, x => x.ReferenceNutrient, referenceNutrients, nutrientFilter, NorrorelApiFunction.Nothing, SetReferenceNutrient)
        .WithKey(FormulaFormFieldKey.ReferenceNutrient).WithIsReadOnly(IsReadOnly);

      // Its read-only state is evaluated through the lambda, so it follows
      // IsReferenceNutrientValueReadOnly as the entity changes.
      ctx.AddFieldNumeric(BestmixToken.Field_ReferenceNutrientValue, x => x.VisualReferenceNutrientValue, DisplayWidth.s, SetReferenceNutrientValue)
        .WithKey(FormulaFormFieldKey.ReferenceNutrient)
        .WithDynamicIsReadOnly(() => IsReferenceNutrientValueReadOnly);

      ctx.AddFieldCheckBox(BestmixToken.Field_OptimizeMinPricePerRefNutr, x => x.OptimizeMinPricePerRefNutrFrontEnd, SetOptimizeMinPricePerRefNutr)
        .WithKey(FormulaFormFieldKey.OptimizePriceRefNutr).WithDynamicIsReadOnly(() => IsOptimizeMinPricePerRefNutrReadOnly);
    }

    // Runs after the reference nutrient and optimize fields and before the cost fields, whether or
    // not prices are shown.
    await SetGeneralParametersFormContextAfterOptimizeMinPricePerRefNutr(ctx);

    if (HasFunctionShowPrices)
    {
      // Built as "<currency> / <price weight unit>"; a missing part is concatenated as an empty
      // string, for example " / kg".
      var currencyPerWeightUnit = unitSystem.Currency?.DescriptionOrNoDescription + " / " + unitSystem.PriceWeightUnit?.DescriptionOrNoDescription;

      // Production cost, margin and added cost are read-only for products or in read-only mode,
      // and use the controller's price decimals.
      var productionCostField = ctx.AddFieldNumeric(BestmixToken.Field_ProductionCost, x => x.VisualProductionCost, DisplayWidth.s, SetProductionCost)
        .WithKey(FormulaFormFieldKey.ProductionCost).WithIsReadOnly(IsProduct || IsReadOnly);
      productionCostField.PostfixToken = NorrorelTranslateToken.FromText(currencyPerWeightUnit);
      productionCostField.NumberOfDecimals = Controller.PriceValuesDecimals;

      var marginField = ctx.AddFieldNumeric(BestmixToken.Field_Margin, x => x.VisualMargin, DisplayWidth.s, SetMargin)
        .WithKey(FormulaFormFieldKey.Margin).WithIsReadOnly(IsProduct || IsReadOnly);
      marginField.PostfixToken = NorrorelTranslateToken.FromText(currencyPerWeightUnit);
      marginField.NumberOfDecimals = Controller.PriceValuesDecimals;

      var addedCostField = ctx.AddFieldNumeric(BestmixToken.Field_AddedCost, x => x.VisualAddedCost, DisplayWidth.s, SetAddedCost)
        .WithKey(FormulaFormFieldKey.AddedCost).WithIsReadOnly(IsProduct || IsReadOnly);
      addedCostField.PostfixToken = NorrorelTranslateToken.FromText(currencyPerWeightUnit);
      addedCostField.NumberOfDecimals = Controller.PriceValuesDecimals;

      // The concentrate added-cost field appears only when the entity is formulated as a
      // concentrate.
      if (Entity.FormulateAsConcentrate)
      {
        var addedCostConcentrateField = ctx.AddFieldNumeric(BestmixToken.Field_AddedCostConcentrate, x => x.VisualAddedCostConcentrate, DisplayWidth.s, SetAddedCostConcentrate).WithKey(FormulaFormFieldKey.AddedCostConcentrate).WithIsReadOnly(IsProduct || IsReadOnly);
        addedCostConcentrateField.PostfixToken = NorrorelTranslateToken.FromText(currencyPerWeightUnit);
        addedCostConcentrateField.NumberOfDecimals = Controller.PriceValuesDecimals;
      }
    }

    // Only percentual non-product formulas get the autocorrect checkbox; its read-only state
    // follows IsReadOnly through a lambda.
    if (Entity.IsPercentual && !IsProduct)
    {
      ctx.AddFieldCheckBox(BestmixToken.Field_AutocorrectHighestAmount, x => x.AutocorrectHighestAmount, HandleAutocorrectHighestAmount)
        .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AutocorrectHighestAmount), BestmixToken.Field_AutocorrectHighestAmountInfo, this))
        .WithKey(FormulaFormFieldKey.AutocorrectHighestAmount).DynamicIsReadOnly = () => IsReadOnly;
    }

    await SetGeneralParametersForConcreteType2(ctx);

    // Bound through a lambda, so the context reads whatever Entity is current when it is
    // evaluated.
    ctx.DynamicEntity = () => Entity;

    // Applied after every field, including those added by hooks, so template settings also reach
    // subclass fields.
    ctx.ApplyTemplateSettings(FormulaEditViewModel.GetPropertySettings());

    if (!_showSwingFields)
    {
      // Runs after template settings, removing the swing-constraint and swing-period fields looked
      // up by expression and by name.
      List<INorrorelFormField> notAllowed = [ctx.GetField(x => x.SwingUseConstraints!), ctx.GetField("VisualSwingPeriod")!];
      ctx.FormFields.RemoveAll(notAllowed.Contains);
    }

    GeneralParametersFormContext = ctx;

    // Formatting is applied to the published context, which the reference nutrient setter reuses
    // later.
    await FormulaEditViewModel.FormulaViewModelHelper.SetReferenceNutrientValueFormatting(GeneralParametersFormContext);
  }

  /// <summary>
  /// Besides setting the value, this re-handles the active product master when the composition
  /// display override is OnBatchWeight, and always marks the other-properties change.
  /// </summary>
  public async Task SetBatchWeight(double? arg)
  {
    await FormulaEditViewModel.FormulaViewModelHelper.SetBatchWeight(arg);

    if (Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name)
    {
      await FormulaEditViewModel.HandleActiveProductMasterChanged(false);
    }

    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Recipe_OtherProperties);
  }

  /// <summary>
  /// Do not overwrite the DM contents in the middle of the recipe - so refresh it after the change
  /// </summary>
  /// <param name="arg"></param>
  public async Task SetDensity(double? arg)
  {
    // No field in this class binds to this method.
    await FormulaEditViewModel.FormulaViewModelHelper.SetDensity(arg);

    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Recipe_OtherProperties);

    await FormulaEditViewModel.BuildAnalysisButtons();
    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
  }

  /// <summary>
  /// Override method that is used by the recipe and product view models
  /// </summary>
  /// <param name="ctx"></param>
  internal virtual async Task SetGeneralParametersForConcreteType1(NorrorelFormContext<TFormula> ctx)
  {
    await Task.CompletedTask;
  }

  /// <summary>
  /// Override method is used by the recipe and product view models
  /// </summary>
  /// <param name="ctx"></param>
  internal virtual async Task SetGeneralParametersForConcreteType2(NorrorelFormContext<TFormula> ctx)
  {
    await Task.CompletedTask;
  }

  /// <summary>
  /// Override method is used by the ration, recipe and product view models
  /// </summary>
  /// <param name="ctx"></param>
  internal virtual async Task SetGeneralParametersFormContextAfterPricelist(NorrorelFormContext<TFormula> ctx)
  {
    await Task.CompletedTask;
  }

  /// <summary>
  /// Called at the start of AddPricelistToFormContext, so any source field a subclass adds comes
  /// before the pricelist lookup.
  /// </summary>
  protected virtual void AddPricelistSourceToFormContext(NorrorelFormContext<TFormula> ctx)
  {
  }

  internal virtual async Task SetGeneralParametersFormContextAfterOptimizeMinPricePerRefNutr(NorrorelFormContext<TFormula> ctx)
  {
    await Task.CompletedTask;
  }

  /// <summary>
  /// Adds an editable pricelist lookup filtered to base and entity-specific customer pricelists.
  /// Its static read-only state needs both IsReadOnly and IsPriceReadOnly, and the dynamic check
  /// follows IsPriceReadOnly alone.
  /// </summary>
  internal async Task AddPricelistToFormContext(NorrorelFormContext<TFormula> ctx)
  {
    AddPricelistSourceToFormContext(ctx);

    var ingredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();

    ctx.AddFieldForeignKeyLookup(
      this,
      this,
      BestmixToken.Field_Pricelist,
      x => x.IngredientPricelist,
      ingredientPricelists,
      CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true),
      NorrorelApiFunction.Nothing,
      async key =>
      {
        // Choosing the current pricelist again does nothing. Clearing the lookup sends a null id
        // to the shared function.
        if (Entity.IngredientPricelistId != key?.Id)
        {
          await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetIngredientPricelist, Entity, new FunctionArgument()
            .WithInt(key?.Id)
            .WithBool(AutomaticRunFinancialEquation)
          );

          await FormulaEditViewModel.OnAfterPricelistEdited();
          Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Backup_also_after_RunFinancialEquation_Recipe_UpdateIngredientAmounts_RunIngredientFinancialEquations);
        }
      }
    )
    .WithDisplayWidth(DisplayWidth.l)
    .WithIsReadOnly(IsReadOnly && IsPriceReadOnly)
    .WithKey(FormulaFormFieldKey.Pricelist)
    .WithDynamicIsReadOnly(() => IsPriceReadOnly);

    // Packaging material price list lookup for recipes with packaging enabled. Unlike the
    // ingredient pricelist, it passes no financial-equation flag and marks nothing dirty.
    if (Entity is Recipe recipe && _appSettings.EnablePackaging)
    {
      var materialPriceLists = await ApiClient.GetListObjects<ListMaterialPriceList>();
      (ctx as NorrorelFormContext<Recipe>)!.AddFieldForeignKeyLookup(
        this,
        this,
        BestmixToken.Field_PackagingMaterialPricelist,
        x => x.MaterialPriceList!,
        materialPriceLists,
        CommonFilters.CreateBaseAndSpecificCustomerFilter<ListMaterialPriceList>(Entity, true),
        NorrorelApiFunction.Nothing,
        async key =>
        {
          if (recipe.MaterialPriceListId != key?.Id)
          {
            await ExecuteSharedFunction<Recipe>(SharedFunction.RecipeSetMaterialPriceList, recipe, new FunctionArgument()
              .WithInt(key?.Id)
            );

            await FormulaEditViewModel.OnAfterMaterialPriceListEdited();
          }
        }
      )
        .WithDisplayWidth(DisplayWidth.l)
        .WithKey(FormulaFormFieldKey.MaterialPriceList);
    }

    // Refreshes the composition once the pricelist fields are added, if the composition view model
    // exists.
    if (FormulaEditViewModel.FormulaCompositionViewModel != null)
    {
      FormulaEditViewModel.FormulaCompositionViewModel.RefreshComposition();
    }
  }

  /// <summary>
  /// After the shared function runs, the cached validity is compared with the entity. A change, for
  /// example from invalid to valid, updates the cache and rebuilds the composition grid; otherwise
  /// the refresh keeps the grid.
  /// </summary>
  private async Task SetReferenceNutrient(ListNutrient? arg)
  {
    await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetReferenceNutrient, Entity, new FunctionArgument().WithInt(arg?.Id));

    var shouldRebuildCompositionGrid = false;
    if (HasValidReferenceNutrientAndValue != Entity.HasValidReferenceNutrientAndValue)
    {
      HasValidReferenceNutrientAndValue = Entity.HasValidReferenceNutrientAndValue;
      shouldRebuildCompositionGrid = true;
    }

    await FormulaEditViewModel.FormulaViewModelHelper.SetReferenceNutrientValueFormatting(GeneralParametersFormContext);

    await FormulaEditViewModel.BuildAnalysisButtons();
    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(shouldRebuildCompositionGrid);

    await FormulaEditViewModel.HandleActiveProductMasterChanged(false);

    NotifyReferenceNutrientOrValueUpdated();

    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Backup_also_after_RunFinancialEquation_Recipe_UpdateIngredientAmounts_RunIngredientFinancialEquations);
  }

  /// <summary>
  /// Same flow as SetReferenceNutrient, but it goes through the helper and neither reapplies value
  /// formatting nor marks a change flag.
  /// </summary>
  private async Task SetReferenceNutrientValue(double? arg)
  {
    await FormulaEditViewModel.FormulaViewModelHelper.SetRecipeReferenceNutrientValue(arg);

    var shouldRebuildCompositionGrid = false;
    if (HasValidReferenceNutrientAndValue != Entity.HasValidReferenceNutrientAndValue)
    {
      HasValidReferenceNutrientAndValue = Entity.HasValidReferenceNutrientAndValue;
      shouldRebuildCompositionGrid = true;
    }

    await FormulaEditViewModel.BuildAnalysisButtons();
    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(shouldRebuildCompositionGrid);

    await FormulaEditViewModel.HandleActiveProductMasterChanged(false);

    NotifyReferenceNutrientOrValueUpdated();
  }

  /// <summary>
  /// Production cost, margin, added cost and concentrate added cost all send the value and
  /// AutomaticRunFinancialEquation to their shared function, then refresh without rebuilding the
  /// grid.
  /// </summary>
  public async Task SetProductionCost(double? arg)
  {
    await ExecuteSharedFunction(SharedFunction.FormulaSetProductionCost, Entity, new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));

    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
  }

  public async Task SetMargin(double? arg)
  {
    await ExecuteSharedFunction(SharedFunction.FormulaSetMargin, Entity, new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));

    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
  }

  public async Task SetAddedCost(double? arg)
  {
    await ExecuteSharedFunction(SharedFunction.FormulaSetAddedCost, Entity, new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));

    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
  }

  public async Task SetAddedCostConcentrate(double? arg)
  {
    await ExecuteSharedFunction(SharedFunction.FormulaSetAddedCostConcentrate, Entity, new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));

    await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(false);
  }

  /// <summary>
  /// Property names checked during validation. The autocorrect name is taken from Recipe and is
  /// listed for every formula type.
  /// </summary>
  public override List<string> GetFieldsForValidation()
  {
    return
    [
      nameof(Formula.VisualProductionCost),
      nameof(Formula.IngredientPricelist),
      nameof(Formula.VisualTotalWeight),
      nameof(Formula.VisualBatchWeight),
      nameof(Formula.ReferenceNutrient),
      nameof(Formula.VisualReferenceNutrientValue),
      nameof(Formula.OptimizeMinPricePerRefNutrFrontEnd),
      nameof(Formula.VisualMargin),
      nameof(Formula.VisualAddedCost),
      nameof(Formula.VisualAddedCostConcentrate),
      nameof(Recipe.AutocorrectHighestAmount)
    ];
  }

  /// <summary>
  /// Only the settings tab maps to fields; any other index, for example 0, returns an empty list.
  /// </summary>
  public List<string> GetFieldsOnSubTab(int subTabIndex)
  {
    if (subTabIndex == SettingsTabIndex)
    {
      return GetFieldsForValidation();
    }
    return [];
  }

  /// <summary>
  /// The checkbox value is not used here; the callback only marks the backup change flag.
  /// </summary>
  private Task SetOptimizeMinPricePerRefNutr(bool x)
  {
    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Backup_also_after_RunFinancialEquation_Recipe_UpdateIngredientAmounts_RunIngredientFinancialEquations);
    return Task.CompletedTask;
  }

  /// <summary>
  /// The shared function's JSON result, when present, is deserialized and applied as an executed
  /// formula function result. The dirty flag is set either way.
  /// </summary>
  private async Task HandleAutocorrectHighestAmount(bool x)
  {
    var response = await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetAutocorrectHighestAmount, Entity, new FunctionArgument().WithBool(x));
    if (response.Result.Json != null)
    {
      var executedFormulaFunctionResult = response.Result.Json.FromJson<ExecutedFormulaFunctionResult>();

      await FormulaEditViewModel.OnAfterExecutedFormulaFunction(executedFormulaFunctionResult);
    }

    // Also store changes done with autocorrect highest amount
    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Backup_also_after_RunFinancialEquation_Recipe_UpdateIngredientAmounts_RunIngredientFinancialEquations);
  }

  /// <summary>
  /// Called at the end of OnInitialized and after each entity refresh.
  /// </summary>
  protected abstract void ActivateDefaultTab();

  /// <summary>
  /// Gates the pricelist fields, the pricelist hook and all cost fields.
  /// </summary>
  protected abstract bool HasFunctionShowPrices { get; }
  /// <summary>
  /// These three flags set the result-parameter edit permissions in BuildInputResultParameters when
  /// not read-only.
  /// </summary>
  protected abstract bool HasFunctionManageResultParameterValues { get; }
  protected abstract bool HasFunctionManageResultParameterTargets { get; }
  protected abstract bool HasFunctionManageResultParameterMinMax { get; }
}
