/*
 * Manages a product master's extra ingredient values on behalf of a host view model. It builds the
 * form for choosing the action, the grid whose columns depend on that action, and the plus-button
 * flyouts that add ingredients or, when the whole composition is replaced, other product masters.
 * Each edit runs as an API or shared function on ProductMaster through the host view model. The
 * grid reads ProductMaster.ExtraIngredientValues through a lambda, so it shows the state left by
 * each call. Initialize has to be awaited first, because the ingredient flyout and the
 * overlay-description updates read the ingredient list it caches.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductMasters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Holds the product master and the host view model, and delegates every server call, dialog,
/// permission check and user setting to that host.
/// </summary>
public class ExtraIngredientsViewModelHelper

{
    /// <summary>
    /// When true, the action options are limited to the post-processing set, the chosen action is
    /// also stored as a user setting, and the grid uses the Product_ExtraIngredientsGrid layout key
    /// instead of the product master one.
    /// </summary>
    private readonly bool _fromPostProcessing;
    /// <summary>
    /// Chooses between the ration and recipe permissions that gate the two add flyouts.
    /// </summary>
    private readonly bool _isRationContext;
    /// <summary>
    /// Cache of site-filtered ingredients with their customer overlay descriptions. It stays null
    /// until Initialize has run SetIngredientsWithOverlays.
    /// </summary>
    private List<IngredientWithCustomerOverlay> _ingredientsWithOverlays;

    /// <summary>
    /// When not null, the ingredient-to-be-replaced lookup offers only these ingredient ids. Null
    /// means no restriction.
    /// </summary>
    private List<int> _ingredientIdsInComposition;

    public ProductMaster ProductMaster { get; set; }
    public ViewModelBase ViewModelBase { get; set; }

    /// <summary>
    /// The action as a plain string, compared with the action names and with the switch cases in
    /// CreateIngredientsGridContext. It starts from ProductMaster.ExtraIngredientActionName and is
    /// updated only in SelectIngredientAction.
    /// </summary>
    public string SelectedIngredientActionName { get; set; }

    /// <summary>
    /// Filled when the grid is built for the non-nutrient actions and reassigned to every row, so
    /// the rows and the Type column share one list. It stays null if only the nutrient actions have
    /// built the grid.
    /// </summary>
    private List<BestmixExtraIngredientValueType> PossibleValueTypes { get; set; }

    /// <summary>
    /// Switches the helper into material mode: codes with images, a site column, the product master
    /// flyout and different add/remove texts.
    /// </summary>
    private bool IsReplaceEntireComposition
    {
        get { return SelectedIngredientActionName == nameof(BestmixExtraIngredientAction.ReplaceEntireComposition); }
    }

    /// <summary>
    /// Only stores its arguments and makes no server calls. The action name is copied from the
    /// product master here, so the grid can be built for the stored action.
    /// </summary>
    public ExtraIngredientsViewModelHelper(ProductMaster productMaster, ViewModelBase viewModelBase, bool fromPostProcessing = false, List<int> ingredientIdsInComposition = null, bool isRationContext = false)
    {
        ProductMaster = productMaster;
        ViewModelBase = viewModelBase;
        _fromPostProcessing = fromPostProcessing;
        _ingredientIdsInComposition = ingredientIdsInComposition;
        _isRationContext = isRationContext;

        SelectedIngredientActionName = ProductMaster.ExtraIngredientActionName;
    }

    /// <summary>
    /// The cache has to be filled before the descriptions are calculated, because the second step
    /// reads it.
    /// </summary>
    public async Task Initialize()
    {
        await SetIngredientsWithOverlays();
        // Need to refresh, because ProductMaster still doesn't know about the overlay description
        await CalculateIngredientOverlayDescriptions();
    }

    /// <summary>
    /// Builds a form with one required enum lookup bound to ExtraIngredientActionName. A change is
    /// first checked by CheckActionChangeConfirmedByUser and then handled by
    /// SelectIngredientAction.
    /// </summary>
    public NorrorelFormContext<ProductMaster> CreateActionFormContext()
    {
        NorrorelFormContext<ProductMaster> formCtx = new NorrorelFormContext<ProductMaster>();
        // Post-processing offers a reduced action list; otherwise every action is offered.
        var options = _fromPostProcessing ? BestmixExtraIngredientAction.GetForPostProcessing() : BestmixExtraIngredientAction.GetAll();
        var actionField = formCtx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Action, x => x.ExtraIngredientActionName, options, SelectIngredientAction, DisplayWidth.Auto)
            .WithIsRequired(true)
            .WithCheckIsNewValueValid(CheckActionChangeConfirmedByUser);
        // The information dialog is added only when the host is
        // ProductMasterExtraIngredientsViewModel, and it is shown only while that host's
        // ShowInformationDialog is true.
        if (ViewModelBase is ProductMasterExtraIngredientsViewModel vm)
        {
            actionField.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.ProductMaster
                , BestmixToken.Tooltip_FieldAction.WithParams(BestmixExtraIngredientAction.AddAsPartMaterialsAreProportionallyAdjusted.TranslateToken)
                , BestmixToken.UiLabel_ActionMaterialsProportionallyAdjusted, ViewModelBase))
                .WithDynamicInformationDialogIsVisible(() => vm.ShowInformationDialog);
        }
        // A lambda rather than a fixed value, so the form always reads the current ProductMaster
        // property.
        formCtx.DynamicEntity = () => ProductMaster;
        return formCtx;
    }

    /// <summary>
    /// Returns whether the new action may be applied. With no values there is nothing to lose and
    /// no dialog is shown.
    /// </summary>
    private bool CheckActionChangeConfirmedByUser(object oldValue, object newValue)
    {
        // if the user has already selected materials, we may need to warn him that the materials will be lost
        if (!ProductMaster.ExtraIngredientValues.Any())
        {
            return true;
        }
        // GetValueOrDefault turns a null dialog result into false, so closing the box without
        // answering keeps the old action.
        if (!ViewModelBase.DialogProvider.ShowMessageBox( ViewModelBase, BestmixToken.MsgBox_ChangeActionSelectionWillBeLost, BestmixToken.MsgBox_ChangeActionTitle ).GetValueOrDefault()) { return false; }
        return true;
    }

    /// <summary>
    /// Applies a new action: it updates the server state, then rebuilds the grid and the add button
    /// for the new action, and in post-processing it stores the choice.
    /// </summary>
    private async Task SelectIngredientAction(string selectedIngredientActionName) 
    {
        SelectedIngredientActionName = selectedIngredientActionName;

        // The ids are taken before the chain runs, so the removal targets every value that existed
        // under the old action.
        var ingredientTypedIds = ProductMaster.ExtraIngredientValues.Select(x => x.MaterialTypedId).ToList();
        // Sets the new action and then removes all existing values in one chained execution, so
        // the list is empty after any action change.
        await ViewModelBase
                .ChainFunction(ApiFunction.ProductMasterSetExtraIngredientAction, new FunctionArgument().WithString(selectedIngredientActionName))
                .ChainFunction(ApiFunction.ProductMasterRemoveExtraIngredientValues, new ProductMasterRemoveExtraIngredientValuesArg(ingredientTypedIds))
                .Execute(ProductMaster);

        // The host must implement IProductMasterExtraIngredientValuesGrid, because the cast result
        // is used without a check.
        var productMasterExtraIngredientValuesGrid = ViewModelBase as IProductMasterExtraIngredientValuesGrid;
        // The grid is rebuilt because its columns and PossibleValueTypes depend on the new action.
        productMasterExtraIngredientValuesGrid.IngredientsGridContext = await CreateIngredientsGridContext();

        if (ViewModelBase is ProductMasterExtraIngredientsViewModel vm)
        {
            // The flyouts differ per action, since product masters can only be added when
            // replacing the whole composition. A null plus button leaves an empty button
            // collection.
            var plusButton = CreatePlusButton();
            vm.Buttons = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
            vm.SelectedIngredientActionName = selectedIngredientActionName;
        }

        // When we're in post processing, we also need to save this selection as user setting, otherwise
        // it would be forgotten after opening and saving.
        if (_fromPostProcessing)
        {
            ViewModelBase.UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsPostProcessing_AddExtraIngredientAction.Name, selectedIngredientActionName);
        }
    }

    /// <summary>
    /// Returns null when the permissions allow no flyout, so no button is shown. The label says
    /// material in replace mode and ingredient otherwise.
    /// </summary>
    public NorrorelMenuFlyoutButton? CreatePlusButton()
    {
        var token = IsReplaceEntireComposition ? BestmixToken.UiLabel_AddMaterial : BestmixToken.UiLabel_AddIngredient;
        ISelectModelsFromSearchableFlyoutViewModel[] flyouts = CreateSearchableMaterialsFlyoutViewModels();
        if (flyouts.Length == 0) { return null; }
        return NorrorelPlusButtonBuilder.Create(token, flyouts);
    }

    /// <summary>
    /// The ingredient flyout is always tried, and the product master flyout only in replace mode.
    /// Flyouts refused for lack of permission come back null and are dropped, so the array holds
    /// zero to two entries.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
    {
        var flyouts = new List<ISelectModelsFromSearchableFlyoutViewModel?>();
        flyouts.Add(CreateSearchableIngredientsFlyoutViewModel());
        if (IsReplaceEntireComposition)
        {
            flyouts.Add(CreateSearchableProductMastersFlyoutViewModel());
        }
        return flyouts.Where(x => x != null).ToArray();
    }

    /// <summary>
    /// Returns null without the add-ingredient permission for the current context. Otherwise it
    /// returns a flyout listing the cached ingredients, which adds the selection through the API.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel? CreateSearchableIngredientsFlyoutViewModel()
    {
        var permission = _isRationContext ? BestmixFunctionPermission.RationEdit_Tab_AddIngredient : BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient;
        if (!ViewModelBase.Permissions.HasFunctionPermission(permission)) { return null; }

        // The loader returns the cache, so opening the flyout does not query the server again.
        // This relies on Initialize having run.
        ISelectModelsFromSearchableFlyoutViewModel vm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<IngredientWithCustomerOverlay>(async () => await GetIngredientsWithOverlays());
        vm.Filter = GetIngredientFilter();
        vm.EntitiesSelected += async (sender, args) => 
        {
            var ids = args.Entities.Select(x => x.Id);
            // Selected ids become Ingredient typed ids, the form the add function takes.
            var ingredientTypedIds = args.Entities.Select(x => NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, x.Id)).ToList();
            await ViewModelBase.ExecuteFunction(ApiFunction.ProductMasterAddExtraIngredientValues, ProductMaster, new ProductMasterAddExtraIngredientValuesArg(ingredientTypedIds));
            // This overload is synchronous and runs after the add call, so the new values are
            // already in ExtraIngredientValues. It fills their overlay descriptions from the
            // cache.
            CalculateIngredientOverlayDescriptions(ids.ToList());

            // Problem is that these are now different objects than the ones we give to the grid.
            // Reset possible value types to the ones of the grid
            ProductMaster.ExtraIngredientValues.ForEach(x => x.PossibleValueTypes = PossibleValueTypes);
        };
        return vm;
    }

    /// <summary>
    /// Returns null without the add-active-product permission. Otherwise it returns a flyout of
    /// product masters shown with the active product image and token.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel? CreateSearchableProductMastersFlyoutViewModel()
    {
        var permission = _isRationContext ? BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct : BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct;
        if (!ViewModelBase.Permissions.HasFunctionPermission(permission)) { return null; }

        ISelectModelsFromSearchableFlyoutViewModel vm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListProductMasterWrapper>(async () => await GetListProductMasterWrappers()
            ,image: BestmixDomainType.ActiveProduct.Image
            ,displayToken: BestmixDomainType.ActiveProduct.TranslateToken);
        vm.Filter = FilterProductMasters();
        vm.EntitiesSelected += async (sender, args) => 
        {
            // The ids use the ProductMaster domain type, so they can be compared with the typed
            // ids built from existing rows' Product.ProductMasterId.
            var materialTypedIds = args.Entities.Select(x => NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, x.Id)).ToList();

            // Don't allow same product master twice
            // I think it's currently not possible to add same product twice because it makes the grid readonly, but
            // this might change in the future
            if (ProductMaster.ExtraIngredientValues.Any(x => x.Product != null && materialTypedIds.Contains(NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, x.Product.ProductMasterId))))
            {
                // A single duplicate rejects the whole selection. For example, picking A and B
                // while A is already present adds neither, shows a warning and returns.
                ViewModelBase.DialogProvider.ShowMessageBox(ViewModelBase, BestmixToken.MsgBox_Composition_MultipleVersionsOfSameProduct,
                    BestmixToken.Field_ProductVersion, MsgBoxButton.OK, MsgBoxImage.Warning);
                return;
            }

            await ViewModelBase.ExecuteFunction(ApiFunction.ProductMasterAddExtraIngredientValues, ProductMaster, new ProductMasterAddExtraIngredientValuesArg(materialTypedIds));
            // Problem is that these are now different objects than the ones we give to the grid.
            // Reset possible value types to the ones of the grid
            ProductMaster.ExtraIngredientValues.ForEach(x => x.PossibleValueTypes = PossibleValueTypes);
        };
        return vm;
    }

    /// <summary>
    /// Applies the base and customer filter and excludes the product master being edited, so it
    /// cannot be added to its own composition.
    /// </summary>
    private NorrorelFilter<FormulaListProductMasterWrapper> FilterProductMasters()
    {
        var filter = CommonFilters.CreateBaseAndSpecificCustomerFilter<FormulaListProductMasterWrapper>(ProductMaster);
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.IsNotEqualTo, ProductMaster.Id);
        return filter;
    }

    /// <summary>
    /// Loads all product masters and wraps each by id.
    /// </summary>
    private async Task<List<FormulaListProductMasterWrapper>> GetListProductMasterWrappers()
    {
        var productMasters = await ViewModelBase.ApiClient.GetListObjects<ListProductMaster>();
        // Don't filter on customer, because site and customer are independant of active material
        return productMasters.Select(r => new FormulaListProductMasterWrapper(r.Id))
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    /// <summary>
    /// Is keeping previously calculated ingredient overlay descriptions, so we don't have to ask again to the service
    /// </summary>
    private async Task SetIngredientsWithOverlays()
    {
        // Ingredients are first limited to the product master's site, then one call fetches the
        // overlay descriptions for its customer as JSON mapping ingredient id to description. That
        // call runs against a new Ingredient instance, not the product master.
        var allIngredients = await FilterHelper.FilterIngredientsBySite(await ViewModelBase.ApiClient.GetListObjects<ListIngredient>(), ProductMaster?.SiteId ?? -2);
        var response = await ViewModelBase.ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(ProductMaster.CustomerId));
        var overlayDictionary = response.Result.Json.FromJson<Dictionary<int, string>>();
        // Builds one wrapper per site-filtered ingredient, with the overlay description looked up
        // by its id.
        _ingredientsWithOverlays = allIngredients.Select(x => new IngredientWithCustomerOverlay(x.Id, overlayDictionary.GetValueForKey(x.Id))).ToList();
    }

    /// <summary>
    /// Returns the cache without a server call. The awaited completed task only keeps the async
    /// signature the flyout loader expects.
    /// </summary>
    private async Task<List<IngredientWithCustomerOverlay>> GetIngredientsWithOverlays()
    {
        await Task.CompletedTask;
        return _ingredientsWithOverlays;
    }
     
    /// <summary>
    /// Combines the base and customer filter with an EnzymeTypeName-based filter on ListIngredient
    /// using And.
    /// </summary>
    private NorrorelFilter<IngredientWithCustomerOverlay> GetIngredientFilter()
    {
        var filter = CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientWithCustomerOverlay>(ProductMaster);
        var enzymeFilter = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);
        var compositeFilter = new NorrorelFilter<IngredientWithCustomerOverlay>(NorrorelBooleanOperator.And, filter, enzymeFilter);
        return compositeFilter;
    }

    /// <summary>
    /// Builds the grid: common columns, action-specific columns, a remove context menu, empty
    /// states, saved layout and live items. An action name that matches no case throws
    /// NotImplementedException.
    /// </summary>
    public async Task<NorrorelGridContext<ExtraIngredientValue>> CreateIngredientsGridContext()
    {
        NorrorelGridContext<ExtraIngredientValue> ctx = new NorrorelGridContext<ExtraIngredientValue>();
        var appSettings = new ApplicationSettings(ViewModelBase.ClientContext);

        if (IsReplaceEntireComposition)
        {
            // In replace mode rows can be ingredients or product masters, so the generic material
            // code with its image is shown. Otherwise rows are ingredients and their code is used.
            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.MaterialCode, x => x.Image);
        }
        else
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        }

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.MaterialExtendedDescription).WithIsVisible(false);
        if (IsReplaceEntireComposition)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSiteDescription);
        }
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomerDescription);

        // The status column exists only when statuses are in use, and even then it starts hidden.
        if (appSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        WorkingDataSet dataSet = new WorkingDataSet(ViewModelBase.ClientContext);
        // The composition unit description is passed into the translated value type labels.
        var unit = dataSet.UnitSystem.CompositionUnit.DescriptionOrNoDescription;

        switch (SelectedIngredientActionName)
        {
            case "AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted":
            case "AddOnTopViaNutrientValueBatchWeightIsAdjusted":
                // Both nutrient actions offer a lookup of nutrients the user can read that are
                // quantitative. Changes go to SetNutrient, and the value's decimals follow the
                // nutrient's weight-base formatter.
                var nutrients = (await ViewModelBase.ApiClient.GetListObjects<ListNutrient>()).ToList();
                nutrients = nutrients.Where(x => x.HasReadPermission && x.IsQuantitative).ToList();
                ctx.AddFieldForeignKeyLookup(ViewModelBase, BestmixToken.Field_Nutrient, x => x.NutrientId, nutrients, null, null, SetNutrient, true);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, x => x.Nutrient.Sequence);
                ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
                ctx.AddFieldNumeric(BestmixToken.Field_ValueToAdd, x => x.VisualValue, x => x.IsNotNutrient, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, OnValueEdited)
                    .WithDecorator(x => Decorating(x, nameof(ExtraIngredientValue.VisualValue)));
                break;
            case "AddAsPartSelectedIngredientIsAdjusted":
                // Only the selected-ingredient action offers every value type. The other actions
                // use GetDefault.
                PossibleValueTypes = FormulaTranslatedEnumHelper.TranslateBestmixExtraIngredientValueTypeEnumsForProductMaster(BestmixExtraIngredientValueType.GetAll(), unit);
                ProductMaster.ExtraIngredientValues.ForEach(x => x.PossibleValueTypes = PossibleValueTypes);
                ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ValueTypeDto, PossibleValueTypes, null, null, true, SelectedItemChanged);
                // Decimals come from the composition-decimals user setting, read as JSON, and
                // default to 4 when the setting is missing.
                ctx.AddFieldNumeric(NorrorelTranslateToken.Value, x => x.VisualValue, true
                        , ViewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4, OnValueEdited)
                        .WithDecorator(x => Decorating(x, nameof(ExtraIngredientValue.VisualValue)));
                // Collaboration product masters (CustomerId -1) load only ingredients filtered
                // server-side to CustomerId -1; others load all of them. Both then keep only the
                // same customer or -1, without an enzyme type. For example, customer 7 keeps
                // ingredients with CustomerId 7 or -1.
                var ingredients = new List<ListIngredient>();
                // FilterObjectsType.Collaboration (CustomerId==-1) can only have ingredients with collaboration overlay
                if (ProductMaster.CustomerId == -1)
                {
                    ingredients = (await ViewModelBase.ApiClient.GetListObjects<ListIngredient>(ApiFilter.ForField("CustomerId", -1))).ToList();
                }
                else
                {
                    ingredients = (await ViewModelBase.ApiClient.GetListObjects<ListIngredient>()).ToList();
                }
                ingredients = ingredients.Where(x => x.CustomerId == ProductMaster.CustomerId || x.CustomerId == -1)
                                         .Where(x => x.EnzymeTypeName == null).ToList();

                if (_ingredientIdsInComposition != null)
                {
                    // Only keep the ingredients that are already in the composition
                    ingredients = ingredients.Where(x => _ingredientIdsInComposition.Contains(x.Id)).ToList();
                }

                // The lookup hides the ingredient whose Id equals the row's Id, so a row cannot
                // replace itself, and hides ingredients without read permission. Changes go to
                // SetIngredient.
                ctx.AddFieldForeignKeyLookup(ViewModelBase, BestmixToken.Field_IngredientToBeReplaced, x => x.IngredientToReplaceId, ingredients, null, null, SetIngredient, true)
                    .WithDynamicLookupFilter<ListIngredient, ExtraIngredientValue>(NorrorelBooleanOperator.And,
                                     filterLookupFieldBindingPath: x => x.Id,
                                     operation: NorrorelFilterOperator.IsNotEqualTo,
                                     dynamicfilterValueBindingPath: x => x.Id,
                                     parenthesisMode: NorrorelFilterFieldParenthesisMode.None)
                    .WithLookupFilter<ListIngredient>(NorrorelBooleanOperator.And,
                                    x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true
                                    , parenthesisMode: NorrorelFilterFieldParenthesisMode.None)
                    .WithDecorator(x => Decorating(x, nameof(ExtraIngredientValue.IngredientToReplaceId)));
                break;
            // These four actions share one column set, and their value column has no decorator.
            case "AddOnTopBatchWeightIsAdjusted":
            case "AddAsPartHighestAmountMaterialIsAdjusted":
            case "AddAsPartMaterialsAreProportionallyAdjusted":
            case "AddAsPartFloaterMaterialIsAdjusted":
                PossibleValueTypes = FormulaTranslatedEnumHelper.TranslateBestmixExtraIngredientValueTypeEnumsForProductMaster(BestmixExtraIngredientValueType.GetDefault(), unit);
                ProductMaster.ExtraIngredientValues.ForEach(x => x.PossibleValueTypes = PossibleValueTypes);
                ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ValueTypeDto, PossibleValueTypes, null, null, true, SelectedItemChanged);
                ctx.AddFieldNumeric(NorrorelTranslateToken.Value, x => x.VisualValue, true
                        , ViewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4, OnValueEdited);
                break;
            // Same columns as the default actions. The replace-mode code and site columns were
            // already added above.
            case "ReplaceEntireComposition":
                PossibleValueTypes = FormulaTranslatedEnumHelper.TranslateBestmixExtraIngredientValueTypeEnumsForProductMaster(BestmixExtraIngredientValueType.GetDefault(), unit);
                ProductMaster.ExtraIngredientValues.ForEach(x => x.PossibleValueTypes = PossibleValueTypes);
                ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ValueTypeDto, PossibleValueTypes, null, null, true, SelectedItemChanged);
                ctx.AddFieldNumeric(NorrorelTranslateToken.Value, x => x.VisualValue, true
                        , ViewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4, OnValueEdited);
                break;
            default:
                throw new NotImplementedException($"ExtraIngredientAction {SelectedIngredientActionName} hasn't been implemented yet.");
        }

        var removeButtonText = IsReplaceEntireComposition ? BestmixToken.Button_RemoveMaterials : BestmixToken.Button_RemoveIngredient;
        // The remove command works on the grid's current selection and is also bound to the Delete
        // key.
        ctx.ContextMenuItems.Add(new NorrorelMenuButton(removeButtonText, image: NorrorelImage.Delete, 
            command: ViewModelBase.CommandBuilder.CreateAsync(async (o) => await RemoveIngredient(ctx.SelectedItems), null, Key.Delete), () => true));

        // Without read permission on ingredients, the empty-state manager can show the permission
        // state.
        var hasIngredientReadPermission = ViewModelBase.Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, EntityPermission.Read);
        ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasIngredientReadPermission));
        // The saved grid layout is kept apart for post-processing and product master editing
        // through GetUserSettingKey.
        ctx.UserSettings = ViewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(GetUserSettingKey());
        // A lambda, so the grid follows the list as each function call changes it.
        ctx.DynamicItems = () => ProductMaster.ExtraIngredientValues;
        return ctx;
    }

    private NorrorelUserSettingKey GetUserSettingKey()
    {
        if (_fromPostProcessing)
        {
            return UserSettingKey.Product_ExtraIngredientsGrid;
        }
        else
        {
            return UserSettingKey.ProductMaster_ExtraIngredientsGrid;
        }
    }

    /// <summary>
    /// Sends the chosen value type by name for the edited row, identified by its material typed id.
    /// </summary>
    private async Task SelectedItemChanged(ExtraIngredientValue value, BestmixExtraIngredientValueType type)
    {
        var arg = new ProductMasterSetExtraIngredientValueTypeArg(value.MaterialTypedId, type.Name);
        await ViewModelBase.ExecuteFunction(ApiFunction.ProductMasterSetExtraIngredientValueType, ProductMaster, arg);
    }

    /// <summary>
    /// Removes the selected rows only after a Yes. No, or a closed dialog, leaves everything
    /// unchanged.
    /// </summary>
    private async Task RemoveIngredient(NorrorelObservableCollection<ExtraIngredientValue> ctxSelectedItems)
    {
        var ingredientTypedIds = ctxSelectedItems.Select(x => x.MaterialTypedId).ToList();
        var token = IsReplaceEntireComposition ? BestmixToken.MsgBox_RemoveMaterials : BestmixToken.MsgBox_RemoveSelectedIngredients;
        var title = IsReplaceEntireComposition ? BestmixToken.MsgBox_RemoveMaterialsTitle : BestmixToken.Button_RemoveIngredient;
        if (ViewModelBase.DialogProvider.ShowMessageBox(ViewModelBase, token, title, MsgBoxButton.YesNo, MsgBoxImage.Warning).GetValueOrDefault())
        {
            await ViewModelBase.ExecuteFunction(ApiFunction.ProductMasterRemoveExtraIngredientValues, ProductMaster, new ProductMasterRemoveExtraIngredientValuesArg(ingredientTypedIds));
        }
    }

    /// <summary>
    /// The cell value is cast to a nullable double and sent with the row's current value type name.
    /// It runs as a shared function rather than an API function.
    /// </summary>
    private async Task OnValueEdited(RowCellValue value)
    {
        var ingredient = value.CurrentRow.Cast<ExtraIngredientValue>();
        var number = (double?)value.CellValue;
        var arg = new SetExtraIngredientValueArg(ingredient.MaterialTypedId, number, ingredient.ValueTypeName);
        await ViewModelBase.ExecuteSharedFunction(SharedFunction.ProductMasterSetExtraIngredientValue, ProductMaster, arg);
    }

    /// <summary>
    /// Sends the row's material typed id and the chosen replacement ingredient id as a JSON object
    /// argument.
    /// </summary>
    private async Task SetIngredient(ExtraIngredientValue row, ListIngredient ingredient)
    {
        var arg = new SetExtraIngredientValueToReplaceArg(row.MaterialTypedId, ingredient.Id);
        await ViewModelBase.ExecuteFunction(ApiFunction.ProductMasterSetExtraIngredientValueToReplace, ProductMaster,
         new FunctionArgument().WithJsonObject(arg));
    }

    /// <summary>
    /// Sends the row's material typed id and the chosen nutrient id as a JSON object argument.
    /// </summary>
    private async Task SetNutrient(ExtraIngredientValue row, ListNutrient nutrient)
    {
        var arg = new SetExtraIngredientValueNutrientArg(row.MaterialTypedId, nutrient.Id);
        await ViewModelBase.ExecuteFunction(ApiFunction.ProductMasterSetExtraIngredientValueNutrient, ProductMaster,
         new FunctionArgument().WithJsonObject(arg));
    }

    /// <summary>
    /// Returns a light red cancel decoration with the required-value tooltip when a required cell
    /// is empty; otherwise null, meaning no decoration. Only three rule pairs are checked, so the
    /// floater nutrient action never gets a decoration.
    /// </summary>
    private NorrorelGridCellDecoration? Decorating(RowCellValue rowCell, string fieldName)
    {
        var extraIngredientValue = rowCell.CurrentRow.Cast<ExtraIngredientValue>();

        // if the user has removed the ingredientToReplace from the dropdown
        if (SelectedIngredientActionName == BestmixExtraIngredientAction.AddAsPartSelectedIngredientIsAdjusted.Name && fieldName == nameof(extraIngredientValue.IngredientToReplaceId))
        {
            // The ingredient-to-replace cell is flagged when a value is filled but no ingredient
            // is chosen.
            if (extraIngredientValue.Value.HasValue)
            {
                if (!extraIngredientValue.IngredientToReplaceId.HasValue)
                {
                    return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
                }
            }
        }

        // The inverse rule: the value cell is flagged when an ingredient to replace is chosen but
        // no value is filled.
        if (SelectedIngredientActionName == BestmixExtraIngredientAction.AddAsPartSelectedIngredientIsAdjusted.Name && fieldName == nameof(extraIngredientValue.VisualValue))
        {
            if (!extraIngredientValue.VisualValue.HasValue)
            {
                if (extraIngredientValue.IngredientToReplaceId.HasValue)
                {
                    return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
                }
            }
        }

        // For the on-top nutrient action, the value cell is flagged when its raw cell value is
        // null while a nutrient is chosen.
        if (SelectedIngredientActionName == BestmixExtraIngredientAction.AddOnTopViaNutrientValueBatchWeightIsAdjusted.Name && fieldName == nameof(extraIngredientValue.VisualValue))
        {
            if (rowCell.CellValue is null)
            {
                if (extraIngredientValue.NutrientId.HasValue)
                {
                    return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
                }
            }
        }

        return null;

    }

    /// <summary>
    /// We also want to update the ingredient <see cref="ExtraIngredientValue.IngredientOverlayDescription"/> on the <see cref="ExtraIngredientValue"/>
    /// </summary>
    private void CalculateIngredientOverlayDescriptions(List<int> ids)
    {
        // Updates only ingredient rows whose ids are in the given list. A row whose id is missing
        // from the cache gets a null description.
        foreach (var extraIngredientValue in ProductMaster.ExtraIngredientValues.Where(x => x.IsIngredient && ids.Contains(x.Id)))
        {
            extraIngredientValue.IngredientOverlayDescription = _ingredientsWithOverlays.FirstOrDefault(x => x.Id == extraIngredientValue.Id)?.IngredientOverlayDescription;
        }

    }

    /// <summary>
    /// Recomputes the description for every ingredient row from the cache. Initialize calls it once
    /// the cache is filled.
    /// </summary>
    private async Task CalculateIngredientOverlayDescriptions()
    {
        var ingredientWithCustomerOverlays = await GetIngredientsWithOverlays();
        foreach (var extraIngredientValue in ProductMaster.ExtraIngredientValues.Where(x => x.IsIngredient))
        {
            extraIngredientValue.IngredientOverlayDescription = ingredientWithCustomerOverlays.FirstOrDefault(x => x.Id == extraIngredientValue.Id)?.IngredientOverlayDescription;
        }
    }
}
