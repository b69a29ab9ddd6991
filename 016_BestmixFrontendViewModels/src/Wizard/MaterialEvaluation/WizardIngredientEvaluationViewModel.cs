/*
 * Drives one material evaluation wizard page for a formula. In one mode the user picks ingredients
 * and edits their constraints, type, prices and storage loss; in the other the calculated result
 * is shown read-only. Both modes share a SharedMaterialEvaluation: on activation the page adopts
 * its Configuration, hooks field-error and validator handling, and runs the subclass's row
 * calculation when the matching pending-change flag is set. Grid edits go through shared functions
 * that change the Configuration and then call SetPendingChanges, which raises the flags the next
 * activation checks. OnInitialized must complete before OnActivated, because activation uses the
 * validator it creates.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.MaterialEvaluation;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainConstants;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;

namespace Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation
{
    /// <summary>
    /// Base page for both the ingredient step and the result step; the constructor flag picks the
    /// mode, and subclasses supply the price permission, the composition decimals and the row
    /// calculation function.
    /// </summary>
    public abstract class WizardIngredientEvaluationViewModel<TFormula> : WizardPageViewModelBase, IHasSelection
        where TFormula : Formula
    {
        private readonly TFormula _formula;
	    private readonly SharedMaterialEvaluation _sharedState;
	    private readonly string _pageName;
	    /// <summary>
	    /// Decimals for price columns, read once from the user setting in the constructor, with 2
	    /// when the setting is absent.
	    /// </summary>
	    private readonly int _priceNumberOfDecimals;
	    private readonly bool _functionalityAfterCalculatingResult;
        private readonly WorkingDataSet _wds;
	    /// <summary>
	    /// Guards the customer description lookup so it runs at most once per page instance,
	    /// whatever customer id is passed later.
	    /// </summary>
	    private bool _customerDescriptionsLoaded = false;
		
	    private INorrorelGridContext _ingredientEvaluationGridContext;
	    public INorrorelGridContext IngredientEvaluationGridContext
	    {
		    get => _ingredientEvaluationGridContext;
		    private set
		    {
			    if (Equals(_ingredientEvaluationGridContext, value))
				    return;
			    _ingredientEvaluationGridContext = value;
			    OnPropertyChanged();
		    }
	    }
				
	    private NorrorelMenuItemCollection _ingredientPlusButtonMenuItems;
	    public NorrorelMenuItemCollection IngredientPlusButton
	    {
		    get => _ingredientPlusButtonMenuItems;
		    private set
		    {
			    if (Equals(_ingredientPlusButtonMenuItems, value))
				    return;
			    _ingredientPlusButtonMenuItems = value;
			    OnPropertyChanged();
		    }
	    }
			
	    /// <summary>
	    /// The wizard shows the calculated-result label in result mode and the plural ingredient
	    /// label otherwise.
	    /// </summary>
	    public override NorrorelTranslateToken DisplayToken => _functionalityAfterCalculatingResult ? BestmixToken.UiLabel_CalculatedResult : BestmixDomainType.Ingredient.TranslateTokenPlural;
	    protected virtual bool HasPermissionToShowPricesOnFormula { get; }
	    protected virtual int CompositionNumberOfDecimals { get; }
	    /// <summary>
	    /// Throws unless a subclass overrides it; OnActivated calls it whenever the page's
	    /// pending-change flag is set.
	    /// </summary>
	    protected virtual NorrorelSharedFunction MaterialEvaluationCalculateWizardRows => throw new NotImplementedException("MaterialEvaluationCalculateWizardRows should have been overriden!");
				
	    private Configuration _configuration;
	    public Configuration Configuration
	    {
		    get => _configuration;
		    private set
		    {
			    if (Equals(_configuration, value))
				    return;
			    _configuration = value;
			    OnPropertyChanged();
		    }
	    }
	    public ConfigurationObjectIndex ObjectIndex => ConfigurationObjectIndex.Custom;
        /// <summary>
        /// Storage loss decimals taken from the configuration's StorageLoss parameter; they are
        /// copied onto every grid row so the storage loss column formats each cell with them.
        /// </summary>
        private int _parameterNumberOfDecimalsOnGrid;
		
	    private IValidator _validator;
	    /// <summary>
	    /// Stays null until a formula with a customer id above -1 has ingredients added; it is
	    /// passed to AddMaterialEvaluationIngredients as is.
	    /// </summary>
	    private Dictionary<int, string> _customerMaterialDescriptions;
		
	    public WizardIngredientEvaluationViewModel(TFormula formula, SharedMaterialEvaluation sharedState, bool functionalityAfterCalculatingResult)
	    {
		    _formula = formula;
		    _functionalityAfterCalculatingResult = functionalityAfterCalculatingResult;
		    Header = _functionalityAfterCalculatingResult ? BestmixToken.UiLabel_CalculatedResult : BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixDomainType.Ingredient.TranslateTokenPlural.TokenTranslatedValue);
		    _sharedState = sharedState;
		    // OnActivated compares this name with the two token names to decide which
		    // recalculation runs on this page.
		    _pageName = _functionalityAfterCalculatingResult ? BestmixToken.UiLabel_CalculatedResult.Name : BestmixDomainType.Ingredient.TranslateTokenPlural.Name;
	        // Used only to read the currency description for the advantage column in result mode.
	        _wds = new WorkingDataSet(ClientContext);
			var functionReadPricesForListObjects = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // The stored setting is JSON, so a stored 3 becomes 3 decimals here.
            _priceNumberOfDecimals = functionReadPricesForListObjects == null ? 2 : functionReadPricesForListObjects.FromJson<int>();
        }

	    public override async Task OnInitialized()
	    {
		    await base.OnInitialized();
		    // The validator is needed by OnActivated and OnLeave, so it must exist before the
		    // first activation.
		    await CreateValidator();
	    }
			
	    public override async Task OnActivated()
		{
			// Handlers are rewired only when the shared state holds a different Configuration
			// instance; reactivating with the same instance must not subscribe twice.
			if (!ReferenceEquals(Configuration, _sharedState.Configuration))
			{
				// Detaching from the previous configuration keeps its error changes from
				// refreshing this page's errors.
				if (Configuration != null)
					Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
			
				Configuration = _sharedState.Configuration;
			
				Configuration.FieldErrors.CollectionChanged += FieldErrorsChanged;
				_validator.Subscribe(Configuration, SubscriptionMode.RemoveWhenDisposed);
				
				// Copies the overall pending flag after a configuration swap, so the result page
				// recalculates if anything changed before it was adopted.
				_sharedState.HasMaterialEvaluationPendingChanges = _sharedState.HasPendingChanges;
				// With no StorageLoss parameter the grid falls back to 2 decimals, and every row
				// is updated right away.
				_parameterNumberOfDecimalsOnGrid = Configuration.Settings.StorageLoss?.NumberOfDecimals ?? 2;
				UpdateNumberOfDecimalsOnGrid();
			}
			
			// Snapshot of the previous value; if the StorageLoss decimals changed since the last
			// activation without a configuration swap (for example 2 before, 4 now), the rows are
			// updated at the end of this method.
			var currentParameterNumberOfDecimalsOnGrid = _parameterNumberOfDecimalsOnGrid;
			_parameterNumberOfDecimalsOnGrid = Configuration.Settings.StorageLoss?.NumberOfDecimals ?? 2;
			
			// The ingredient step recalculates rows without optimization; the result step
			// recalculates with optimization.
			if (_pageName == BestmixDomainType.Ingredient.TranslateTokenPlural.Name)
			{
				if (_sharedState.HasIngredientsStepPendingChanges)
				{
					// Inside this branch the flag is true, so prices on rows with pending changes
					// are always recalculated here.
					var forceRecalculatePricesOnBlobsWithPendingChanges = _sharedState.HasIngredientsStepPendingChanges;
					await ExecuteSharedFunction(MaterialEvaluationCalculateWizardRows,
						Configuration,
						new FormulaCalculateMaterialEvaluationRowsArg<TFormula>(_formula, shouldOptimizationBePerformed: false, forceRecalculatePricesOnBlobsWithPendingChanges));
					// Cleared only after the calculation finishes, so an exception leaves the flag
					// set for the next activation.
					_sharedState.HasIngredientsStepPendingChanges = false;
				}
			}
			else if (_pageName == BestmixToken.UiLabel_CalculatedResult.Name)
			{
				if (_sharedState.HasMaterialEvaluationPendingChanges)
				{
					// This passes the ingredient-step flag, which is false whenever the ingredient
					// page has already run its own recalculation and cleared it.
					var forceRecalculatePricesOnBlobsWithPendingChanges = _sharedState.HasIngredientsStepPendingChanges;
					await ExecuteSharedFunction(MaterialEvaluationCalculateWizardRows,
						Configuration,
						new FormulaCalculateMaterialEvaluationRowsArg<TFormula>(_formula, shouldOptimizationBePerformed: true, forceRecalculatePricesOnBlobsWithPendingChanges));
					_sharedState.HasMaterialEvaluationPendingChanges = false;
				}
			}
			
			if (IngredientPlusButton == null && !_functionalityAfterCalculatingResult)
			{
				// Built once and only in ingredient mode; without the add permission
				// CreatePlusButton returns null and an empty menu collection is used instead.
				IngredientPlusButton = CreatePlusButton()?.Pipe(x => new NorrorelMenuItemCollection(x)) ?? new NorrorelMenuItemCollection();
			}
			
			// The grid is built once; later configuration swaps still show because DynamicItems
			// reads the current Configuration each time.
			IngredientEvaluationGridContext ??= await BuildIngredientEvaluationGridContext();
			
			if (currentParameterNumberOfDecimalsOnGrid != _parameterNumberOfDecimalsOnGrid)
                UpdateNumberOfDecimalsOnGrid();
		}

	    public override Task<bool> EvaluatePage()
	    {
		    // Errors are rebuilt from scratch, so the page passes only when
		    // GetIngredientStepValidationErrors finds nothing.
		    Errors.Clear();
		    Errors.AddRange(GetIngredientStepValidationErrors());

		    var result = !Errors.Any();
		    return Task.FromResult(result);
	    }
			
	    public override async Task<bool> OnLeave(WizardPageDirection direction)
	    {
		    // Full configuration validation runs only when moving forward; going back never
		    // triggers it.
		    if (direction == WizardPageDirection.Next)
		    {
			    await _validator.Validate(Configuration);
		    }
		    // Always returns true, so this method itself never blocks leaving the page.
		    return true;
	    }
			
	    private async Task CreateValidator()
	    {
		    var ingredients = await ApiClient.GetListObjects<ListParameter>();
		    _validator = new Business.Validators.ConfigurationValidator(this, ingredients);
	    }
	    
	    private void FieldErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
	    {
		    // Only removals trigger a refresh, so errors shown on the page are recomputed when a
		    // field error goes away but not when one is added.
		    if (e.Action == NotifyCollectionChangedAction.Remove)
		    {
			    Errors.Clear();
			    Errors.AddRange(GetIngredientStepValidationErrors());
		    }
	    }
	    
	    private void UpdateNumberOfDecimalsOnGrid()
	    {
		    // Every row in the ingredient collection gets the same decimals; rows added later are
		    // handled in OnAddedIngredientsSelected.
		    foreach (var blob in Configuration.Settings.MaterialEvaluationIngredientCollection)
			    blob.StorageLossNumberOfDecimalsOnGrid = _parameterNumberOfDecimalsOnGrid;
	    }
    
	    public override Task Cleanup()
	    {
		    // Configuration may still be null if the page was never activated.
		    if (Configuration != null)
		    {
			    Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
		    }
		    _validator?.Dispose();
		    return Task.CompletedTask;
	    }
	    
	    /// <summary>
	    /// Checks two rules: at least one ingredient must be selected, and rows with a referential
	    /// constraint type require the formula to have a ReferenceNutrientId.
	    /// </summary>
	    private IEnumerable<NorrorelTranslateToken> GetIngredientStepValidationErrors()
	    {
		    var errors = new List<NorrorelTranslateToken>();
		    // Reads the shared state's configuration directly, which matches Configuration once
		    // the page has been activated.
		    if (_sharedState.Configuration.Settings.MaterialEvaluationIngredientCollection.Count == 0)
		    {
			    errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(nameof(Ingredient)));
		    }
		    
		    // The referential set is computed once and checked against each row's MaterialType.
		    var refMaterialTypes = BestmixFormulaMaterialConstraintType.GetReferential();
		    
		    if (_sharedState.Configuration.Settings.MaterialEvaluationIngredientCollection.Any(x => refMaterialTypes.Contains(x.MaterialType)))
		    {
			    if (!_formula.ReferenceNutrientId.HasValue)
			    {
				    errors.Add(BestmixToken.UILabel_MaterialWithTypeReferenceNotAllowed);
			    }
		    }
		    return errors;
	    }
	    
	    /// <summary>
	    /// Columns depend on the mode and on the price permission; ingredient mode adds editable
	    /// cells and a remove context menu, result mode adds the calculated columns.
	    /// </summary>
	    private Task<NorrorelGridContext<MaterialEvaluationIngredient>> BuildIngredientEvaluationGridContext()
	    {
		    var ctx = new NorrorelGridContext<MaterialEvaluationIngredient>();
				
		    // Both constraint columns name the minimum and maximum fields in their decorator
		    // setup, since each cell's decoration depends on both values.
		    var fieldChangedDestinations = new Expression<Func<MaterialEvaluationIngredient, object>>[]
		{
			x => x.VisualMinimum,
			x => x.VisualMaximum
		};
		    
		    ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
		    ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
		    if (_functionalityAfterCalculatingResult)
		    {
			    // Extended description exists only in result mode and starts hidden.
			    ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
				    .WithIsVisible(false);
		    }
		    ctx.AddFieldNumeric(BestmixToken.Field_DM, 
				    x => x.VisualDMMaterial,
				    isEditable: false,
				    numberOfDecimals: CompositionNumberOfDecimals);
		    // Minimum edits are forwarded with the property name so the shared function knows
		    // which bound was changed.
		    ctx.AddFieldNumeric(BestmixToken.Field_Minimum, 
				    x => x.VisualMinimum,
				    isEditable: !_functionalityAfterCalculatingResult,
				    numberOfDecimals: CompositionNumberOfDecimals,
				    onGridCellUserEdited: async arg =>
				    {
					    await SetMaterialConstraintValue(arg, nameof(MaterialEvaluationIngredient.VisualMinimum));
				    })
			    .WithDecorator(x => ConstraintsDecorator(x, nameof(MaterialEvaluationIngredient.VisualMinimum)), fieldChangedDestinations);
		    ctx.AddFieldNumeric(BestmixToken.Field_Maximum, 
				    x => x.VisualMaximum,
				    isEditable: !_functionalityAfterCalculatingResult,
				    numberOfDecimals: CompositionNumberOfDecimals,
				    onGridCellUserEdited: async arg =>
				    {
					    await SetMaterialConstraintValue(arg, nameof(MaterialEvaluationIngredient.VisualMaximum));
				    })
			    .WithDecorator(x => ConstraintsDecorator(x, nameof(MaterialEvaluationIngredient.VisualMinimum)), fieldChangedDestinations);
				
		    // The type lookup offers only the constraint types allowed for material evaluation;
		    // changes go through OnConstraintTypeChanged.
		    ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type,
				    x => x.MaterialType,
				    BestmixFormulaMaterialConstraintType.GetForMaterialEvaluation(),
				    OnConstraintTypeChanged,
				    false)
			    .WithIsEditable(!_functionalityAfterCalculatingResult);
		  
		    // Without the permission no price columns are added at all.
		    if (HasPermissionToShowPricesOnFormula)
		    {
				    // Result mode shows prices after storage loss correction read-only; ingredient
				    // mode shows prices before correction as editable cells.
				    if (_functionalityAfterCalculatingResult)
				    {
					    ctx.AddFieldNumeric(BestmixToken.Field_Price, 
							    x => x.VisualPriceAfterStorageLossCorrection,
							    isEditable: false,
							    numberOfDecimals: _priceNumberOfDecimals);
					    ctx.AddFieldNumeric(BestmixToken.Field_PriceOnPercentDM, 
							    x => x.VisualPriceOnPercentDMAfterStorageLossCorrection,
							    isEditable: false,
							    numberOfDecimals: _priceNumberOfDecimals);
				    }
				    else
				    {
					    ctx.AddFieldNumeric(BestmixToken.Field_Price, 
							    x => x.VisualPriceBeforeStorageLossCorrection,
							    isEditable: true,
							    numberOfDecimals: _priceNumberOfDecimals,
							    onGridCellUserEdited: x => RecalculateVisualPrice(x, nameof(MaterialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection)));
					    ctx.AddFieldNumeric(BestmixToken.Field_PriceOnPercentDM, 
							    x => x.VisualPriceOnPercentDMBeforeStorageLossCorrection,
							    isEditable: true,
							    numberOfDecimals: _priceNumberOfDecimals,
							    onGridCellUserEdited: x => RecalculateVisualPrice(x, nameof(MaterialEvaluationIngredient.VisualPriceOnPercentDMBeforeStorageLossCorrection)))
						    .WithDynamicIsReadonly<MaterialEvaluationIngredient>(x => x.IsVisualPriceOnPercentDMReadonly);
				    }
		    }
		    ctx.AddFieldNumeric(BestmixToken.Field_StorageLoss, 
				    x => x.StorageLossVisualValue,
				    isEditable: !_functionalityAfterCalculatingResult,
				    numberOfDecimals: null, onGridCellUserEdited: _ =>
				    {
					    // A storage loss edit only marks pending changes; the recalculation
					    // happens on the next activation.
					    SetPendingChanges();
					    return Task.CompletedTask;
				    })
			    .WithDynamicNumberOfDecimals<MaterialEvaluationIngredient>(x => x.StorageLossNumberOfDecimalsOnGrid);
		    if (_functionalityAfterCalculatingResult)
		    {
			    ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.OptimizationStatusName);
			    var currency = _wds.Currency.DescriptionOrNoDescription;
			    // Reads the same price decimals setting as the constructor, again with a fallback
			    // of 2.
			    var financingDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name) is { } priceDecimalsSetting ? priceDecimalsSetting.FromJson<int>() : 2;
			    ctx.AddFieldNumeric(BestmixToken.Field_Advantage.WithParams(currency), x => x.VisualPriceAdvantage, false,financingDecimals);
			    ctx.AddFieldNumeric(BestmixToken.Field_Weight, x => x.VisualIngredientWeight, false,CompositionNumberOfDecimals);
			    ctx.AddFieldNumeric(BestmixToken.Field_PercentageDM, x => x.VisualPercentageDM, false,CompositionNumberOfDecimals);
			    ctx.AddFieldNumeric(BestmixToken.Field_RelativePrice, x => x.VisualRelativePrice, false,financingDecimals);
		    }
				
		    if (!_functionalityAfterCalculatingResult)
		    {
			    // Remove is offered only in ingredient mode, bound to the context menu and the
			    // Delete key.
			    ctx.ContextMenuItems = new NorrorelMenuItemCollection();
			    var removeCaption = BestmixToken.Button_RemoveEntities.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
			    var removeCommand = CommandBuilder.CreateAsync(async o =>
			    {
				    await RemoveMaterialsFromGrid(ctx.SelectedItems);
				    // Selection is cleared after removal; it is also cleared when the user
				    // declines the confirmation.
				    ctx.SelectedItems.Clear();
			    }, null, Key.Delete);

			    ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(removeCaption, NorrorelImage.Delete, removeCommand, () => true));
		    }
				
		    // The lambda reads Configuration at call time rather than capturing one collection.
		    ctx.DynamicItems = () => Configuration.Settings.MaterialEvaluationIngredientCollection;

		    // Each mode stores its grid layout under its own user setting key; both keys use the
		    // Ration type name.
		    var keyPartner = _functionalityAfterCalculatingResult ? UserSettingKey.GetOrCreateKeyForMaterialEvaluationWizardStepResult(BestmixDomainType.Ration.Name) :
					    UserSettingKey.GetOrCreateKeyForMaterialEvaluationWizardStepIngredients(BestmixDomainType.Ration.Name);
		    ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(keyPartner);

		    return Task.FromResult(ctx);
	    }
	    
	    private Task RecalculateVisualPrice(RowCellValue arg, string priceTypeName)
	    {
		    SetPendingChanges();
		    // The row is assumed to be a MaterialEvaluationIngredient; the edited property name
		    // tells the shared function which price column changed.
		    var ingredientId = (arg.CurrentRow as MaterialEvaluationIngredient)!.MaterialId;
		    return ExecuteSharedFunction(SharedFunction.RecalculateVisualPriceForIngredient,
			    Configuration,
			    new MaterialEvaluationRecalculateIngredientVisualPricesArg(ingredientId, priceTypeName));
	    }
	    
	    private Task OnConstraintTypeChanged(MaterialEvaluationIngredient row, BestmixFormulaMaterialConstraintType constraintType)
	    {
		    SetPendingChanges();
		    // The constraint type is sent by name together with the row's material id.
		    return ExecuteSharedFunction(SharedFunction.SetConstraintType,
			    Configuration,
			    new FunctionArgument().WithInt(row.MaterialId).WithString(constraintType.Name));
	    }

	    /// <summary>
	    /// Adding ingredients fetches their visual prices for the formula's pricelist, site and
	    /// customer, loads customer descriptions when needed, picks the default constraint type,
	    /// adds the rows, and then sets their storage loss decimals.
	    /// </summary>
	    private async Task OnAddedIngredientsSelected(List<int> ingredientIds)
	    {
		    SetPendingChanges();

		    // Prices come back as JSON keyed by ingredient id and are passed on to the add
		    // function.
		    var response = await ExecuteSharedFunction(SharedFunction.MaterialEvaluationCalculateVisualPricesForAddedIngredients, _formula,
					    new FormulaCalculateIngredientVisualPricesArg(ingredientIds, _formula.FormulaIngredientPricelistId, _formula.SiteId, _formula.CustomerId));
		    var ingredientPricesDictionary = response.Result.Json.FromJson<Dictionary<int, MaterialEvaluationVisualPriceData>>();

		    // Customer descriptions are fetched only when CustomerId is above -1.
		    if (_formula.CustomerId > -1)
		    {
			    await InitializeCustomerSpecificMaterialDescriptions(_formula.CustomerId);
		    }
				
		    // Percentual formulas use a separate default constraint type setting; the value is
		    // passed as read and may be null.
		    var defaultConstraintType = _formula.IsPercentual ? 
				    UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name) : 
				    UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name);
		    
		    await ExecuteSharedFunction(SharedFunction.AddMaterialEvaluationIngredients, Configuration,
					    new MaterialEvaluationIngredientsToAddDataArg(ingredientIds, _formula.FormulaIngredientPricelistId, _customerMaterialDescriptions, ingredientPricesDictionary, defaultConstraintType));
				
		    // Only the newly added rows, matched by Id against the selected ids, get the current
		    // decimals; existing rows keep theirs.
		    Configuration.Settings.MaterialEvaluationIngredientCollection
				    .Where(x => ingredientIds.Contains(x.Id))
				    .ForEach(x => x.StorageLossNumberOfDecimalsOnGrid = _parameterNumberOfDecimalsOnGrid);
	    }
	    
	    private async Task InitializeCustomerSpecificMaterialDescriptions(int formulaCustomerId)
	    {
		    if (!_customerDescriptionsLoaded)
		    {
			    // Called with an empty Ingredient as the target object and the customer id as the
			    // only argument.
			    var response = await ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(formulaCustomerId));
			    _customerMaterialDescriptions = response.Result.Json.FromJson<Dictionary<int, string>>();
			    _customerDescriptionsLoaded = true;
		    }
	    }

	    private Task RemoveMaterialsFromConfiguration(List<int> ingredientIds)
	    {
		    // Marks pending changes before the shared function removes the given ids from the
		    // ingredient collection.
		    SetPendingChanges();
		    return ExecuteSharedFunction(SharedFunction.RemoveIdsFromMaterialEvaluationIngredientsObjectCollection,
			    Configuration, new FunctionArgument().WithIntList(ingredientIds));
	    }
	    
	    private async Task<IEnumerable<ListIngredient>> GetIngredients()
	    {
		    // Asks the API for ingredients with read permission, no enzyme type and customer id
		    // -1.
		    var filter = new ApiFilter
		    {
			    { "HasReadPermission", "true" },
			    { nameof(ListIngredient.EnzymeTypeName), null },
			    { nameof(ListIngredient.CustomerId), (-1).ToString() }
		    };
		    // Ingredients already used as ingredient constraints in the formula are excluded from
		    // the selection list.
		    var ingredientIdsFromComposition = _formula.MaterialConstraints.Where(x => x.IsIngredient).Select(x => x.Id);
		    
		    var ingredients = await ApiClient.GetListObjects<ListIngredient>(filter);
		    return ingredients.Where(x => !ingredientIdsFromComposition.Contains(x.Id)).ToList();
	    }
			
	    private NorrorelGridCellDecoration ConstraintsDecorator(RowCellValue rowCellValue, string propertyName)
	    {
		    // Both bounds are read from the row so the restrictions decorator can compare them for
		    // the given column.
		    var mei = (MaterialEvaluationIngredient)rowCellValue.CurrentRow;
		    
		    // Ingredient screen values
		    var visualMin = mei.VisualMinimum;
		    var visualMax = mei.VisualMaximum;
		    
		    return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(propertyName, visualMin, visualMax, null, null, null, mei));
	    }
	    
	    private async Task SetMaterialConstraintValue(RowCellValue rowCellValue, string nameOfProperty)
	    {
		    // A cell value that is not a double becomes null, which is passed on as the constraint
		    // value.
		    var constraintValue = rowCellValue.CellValue as double?;
		    var mei = rowCellValue.CurrentRow as MaterialEvaluationIngredient;
		    // The absolute flag is derived from the row's material type and sent with the value.
		    var isAbsoluteConstraint = BestmixFormulaMaterialConstraintTypeExt.IsAbsoluteConstraint(mei.MaterialType);
		    var arg = new MaterialEvaluationValueArg(mei.Id, nameOfProperty, constraintValue, isAbsoluteConstraint);
		    await ExecuteSharedFunction(SharedFunction.SetMaterialEvaluationIngredientConstraint, Configuration, arg);
		    // Pending changes are set only after the shared function completes.
		    SetPendingChanges();
	    }
	    
	    private async Task RemoveMaterialsFromGrid(System.Collections.IList selectedItems)
	    {
		    // An empty selection does nothing and shows no dialog.
		    if (selectedItems.Count > 0)
		    {
				    // Removal happens only when the user confirms the Yes/No message box.
				    if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedIngredients, BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Yes).Value)
				    {
					    // Selected rows are read through IHasId, so only their ids are passed on.
					    var itemsToRemove = selectedItems.Cast<IHasId>().Select(x => x.Id).ToList();
					    await RemoveMaterialsFromConfiguration(itemsToRemove);
					    SetPendingChanges();
				    }
		    }
	    }
	    
	    private NorrorelMenuItem CreatePlusButton()
	    {
			// Rations and other formula types are checked against different add-ingredient
			// permissions.
			var permission = _formula is Ration ? BestmixFunctionPermission.RationEdit_Tab_AddIngredient : BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient;
			if (!Permissions.HasFunctionPermission(permission, false))
				return null;
			    
			// The flyout loads its choices through GetIngredients, so ingredients already in the
			// composition are not offered.
			var selectIngredientPlusButton = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>(GetIngredients);
			selectIngredientPlusButton.ActOnAsyncNotification = true;
			// Selected entities are reduced to their ids and passed to OnAddedIngredientsSelected.
			selectIngredientPlusButton.EntitiesSelected += async (_, args) => await OnAddedIngredientsSelected(args.Entities.Select(x => x.Id).ToList());

		    return NorrorelPlusButtonBuilder.Create(BestmixToken.UILabel_Add.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), selectIngredientPlusButton);
	    }
	    
	    private void SetPendingChanges()
	    {
		    // Sets both flags, so the overall pending state and the result page's recalculation
		    // are marked together.
		    _sharedState.HasMaterialEvaluationPendingChanges = _sharedState.HasPendingChanges = true;
	    }
    }
}
