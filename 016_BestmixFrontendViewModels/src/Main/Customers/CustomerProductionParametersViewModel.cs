/*
 * Edits one customer's production parameters for ingredients and recipes, shown in two grids. On
 * initialization it loads layout settings and builds two add-buttons whose flyouts attach chosen
 * ingredients or recipes to the customer. It then creates two grid contexts over the same
 * MaterialProductionProperties collection, split by material type, and loads a cached ingredient
 * overlay list. After a shared function recalculates visual rounding factors, overlay descriptions
 * are copied onto the rows. Edits to the threshold, capacity and rounding-factor cells each call a
 * server function for the edited row, and removal goes through a Yes/No dialog.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using DomainType = Bestmix.Domain.DomainTypes.BestmixDomainType;
using Bestmix.Domain.FunctionArguments.Customers;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using FilterHelper = Bestmix.Frontend.ViewModels.Helpers.FilterHelper;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

/// <summary>
/// Runs as a part of a customer edit screen. The setting-key properties dereference
/// CustomerEditViewModel, so they only work when Parent is a CustomerEditViewModel; otherwise the
/// `as` cast yields null.
/// </summary>
public class CustomerProductionParametersViewModel : EditViewModelPartBase<Customer>
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ProductionParameters;
    public CustomerEditViewModel CustomerEditViewModel => Parent as CustomerEditViewModel;
    /// <summary>
    /// Each read asks the parent for the template key again, so the key follows the parent's
    /// current template rather than being stored here.
    /// </summary>
    public NorrorelUserSettingKey ProductionParametersIngredientLayoutControlSettingKey =>
        CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_ProductionParametersIngredientLayoutControl);
    
    public NorrorelUserSettingKey ProductionParametersRecipeLayoutControlSettingKey =>
        CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_ProductionParametersRecipeLayoutControl);

    private IControlUserSetting _productionParametersIngredientLayoutControlUserSettings;
    /// <summary>
    /// Like the other observable properties below, the Equals check skips assignment and change
    /// notification when the new value equals the current one.
    /// </summary>
    public IControlUserSetting ProductionParametersIngredientLayoutControlUserSettings
    {
        get => _productionParametersIngredientLayoutControlUserSettings;
        set
        {
            if (Equals(_productionParametersIngredientLayoutControlUserSettings, value))
            {
                return;
            }

            _productionParametersIngredientLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(ProductionParametersIngredientLayoutControlUserSettings));
        }
    }

    private IControlUserSetting _productionParametersRecipeLayoutControlUserSettings;
    public IControlUserSetting ProductionParametersRecipeLayoutControlUserSettings
    {
        get => _productionParametersRecipeLayoutControlUserSettings;
        set
        {
            if (Equals(_productionParametersRecipeLayoutControlUserSettings, value))
            {
                return;
            }

            _productionParametersRecipeLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(ProductionParametersRecipeLayoutControlUserSettings));
        }
    }
    
    private NorrorelMenuItemCollection _ingredientFormContextButtons;
    public NorrorelMenuItemCollection IngredientFormContextButtons
    {
        get => _ingredientFormContextButtons;
        set
        {
            if (Equals(_ingredientFormContextButtons, value))
            {
                return;
            }

            _ingredientFormContextButtons = value;
            OnPropertyChanged(nameof(IngredientFormContextButtons));
        }
    }

    private NorrorelMenuItemCollection _recipeFormContextButtons;
    public NorrorelMenuItemCollection RecipeFormContextButtons
    {
        get => _recipeFormContextButtons;
        set
        {
            if (Equals(_recipeFormContextButtons, value))
            {
                return;
            }

            _recipeFormContextButtons = value;
            OnPropertyChanged(nameof(RecipeFormContextButtons));
        }
    }

    public NorrorelUserSettingKey IngredientGridSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_ProductionParametersIngredientGrid);
    public NorrorelUserSettingKey RecipeGridSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Customer_Edit_ProductionParametersRecipeGrid);

    private NorrorelGridContext<MaterialProductionProperties> _ingredientGridContext;
    public NorrorelGridContext<MaterialProductionProperties> IngredientGridContext
    {
        get => _ingredientGridContext;
        set
        {
            if (Equals(_ingredientGridContext, value))
            {
                return;
            }

            _ingredientGridContext = value;
            OnPropertyChanged(nameof(IngredientGridContext));
        }
    }
    
    private NorrorelGridContext<MaterialProductionProperties> _recipeGridContext;
    public NorrorelGridContext<MaterialProductionProperties> RecipeGridContext
    {
        get => _recipeGridContext;
        set
        {
            if (Equals(_recipeGridContext, value))
            {
                return;
            }

            _recipeGridContext = value;
            OnPropertyChanged(nameof(RecipeGridContext));
        }
    }

    /// <summary>
    /// Filled by SetIngredientsWithOverlays during OnInitialized and read afterwards by the
    /// ingredient flyout and both SetIngredientOverlayDescriptionForRows overloads; it is null
    /// before that call.
    /// </summary>
    private List<IngredientWithCustomerOverlay> _ingredientsWithOverlays;
    private readonly ApplicationSettings _appSettings;

    public CustomerProductionParametersViewModel()
    {
        // Read when grid columns are built to decide whether the status and version columns exist.
        _appSettings = new ApplicationSettings(ClientContext);
    }
    
    /// <summary>
    /// The steps run in order: settings, buttons, grids, overlay cache, rounding recalculation,
    /// then row descriptions. The last step reads the cache filled two steps earlier.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        ProductionParametersIngredientLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductionParametersIngredientLayoutControlSettingKey);
        ProductionParametersRecipeLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductionParametersRecipeLayoutControlSettingKey);
        
        IngredientFormContextButtons = new NorrorelMenuItemCollection
        {
            CreateIngredientPlusButton()
        };
        RecipeFormContextButtons = new NorrorelMenuItemCollection
        {
            CreateRecipePlusButton()
        };
        // Both grids take their rows from Entity.MaterialProductionProperties (see DynamicItems),
        // so this fixed filter on MaterialTypeName is what separates ingredient rows from recipe
        // rows.
        IngredientGridContext = CreateGridContextForMaterial(new NorrorelFilter<MaterialProductionProperties>(x => x.MaterialTypeName, NorrorelFilterOperator.Equal, DomainType.Ingredient.Name), DomainType.Ingredient.Name, IngredientGridSettingKey);
        RecipeGridContext = CreateGridContextForMaterial(new NorrorelFilter<MaterialProductionProperties>(x => x.MaterialTypeName, NorrorelFilterOperator.Equal, DomainType.Recipe.Name), DomainType.Recipe.Name, RecipeGridSettingKey);

        // Must finish before SetIngredientOverlayDescriptionForRows, which looks rows up in
        // _ingredientsWithOverlays.
        await SetIngredientsWithOverlays();

        // The decimal count comes from the user's composition-decimals setting and falls back to 4
        // when no value is stored, so a user without the setting gets rounding factors computed
        // for 4 decimals.
        await ExecuteSharedFunction(SharedFunction.CustomerRecalculateProductionPropertiesVisualRoundingFactors, Entity, new FunctionArgument().WithInt(UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4));
        
        SetIngredientOverlayDescriptionForRows();
    }

    private NorrorelMenuFlyoutButton CreateIngredientPlusButton()
    {
        var buttonText = BestmixToken.UiLabel_AddIngredient;

        // The loader returns the list cached at initialization instead of querying again, so the
        // flyout shows the ingredients and overlays as they were when the screen opened.
        var selectFlyoutVm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<IngredientWithCustomerOverlay>(async () => await GetIngredientsWithOverlays());
        selectFlyoutVm.Filter = GetIngredientFilter();
        selectFlyoutVm.ActOnAsyncNotification = true;
        // After the server adds the selected ingredients, only rows whose IngredientId is among
        // the selected ids get their overlay description refreshed; other rows keep theirs.
        selectFlyoutVm.EntitiesSelected += async (sender, args) =>
        {
            var ids = args.Entities.Select(x => x.Id).ToList();
            await ExecuteFunction(ApiFunction.AddMaterialProductionPropertyToCustomer, Entity, new FunctionArgument().WithIntList(ids).WithEnum(DomainType.Ingredient));
            SetIngredientOverlayDescriptionForRows(ids);
        };
        return NorrorelPlusButtonBuilder.Create(buttonText, selectFlyoutVm);
    }

    private NorrorelFilter<IngredientWithCustomerOverlay> GetIngredientFilter()
    {
        var mainFilter = new List<INorrorelFilter>();
        
        // Keeps entries whose CustomerId is -1 or this customer's Id; the site filters are
        // combined with it by And, so an entry must pass both.
        mainFilter.Add(new NorrorelFilter<IngredientWithCustomerOverlay>(x => x.CustomerId, new List<int>() { -1, Entity.Id }));
        mainFilter.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());

        return new NorrorelFilter<IngredientWithCustomerOverlay>(NorrorelBooleanOperator.And, mainFilter);
    }

    private async Task SetIngredientsWithOverlays()
    {
        var allIngredients = await ApiClient.GetListObjects<ListIngredient>();

        // The function is invoked with a new Ingredient as its entity and the customer id as
        // argument; its JSON result is read as a map from ingredient id to overlay description.
        var functionResult = await ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(Entity.Id));
        var overlayDictionary = functionResult.Result.Json.FromJson<Dictionary<int, string>>();

        // Every listed ingredient gets an entry, whether or not the map holds a description for
        // its id.
        _ingredientsWithOverlays = allIngredients.Select(x => new IngredientWithCustomerOverlay(x.Id, overlayDictionary.GetValueForKey(x.Id))).ToList();
    }

    private async Task<List<IngredientWithCustomerOverlay>> GetIngredientsWithOverlays()
    {
        // Exists only so the method has an await; the result is the cached list, not a fresh
        // query.
        await Task.CompletedTask;
        return _ingredientsWithOverlays;
    }
    
    private NorrorelMenuFlyoutButton CreateRecipePlusButton()
    {
        var buttonText = BestmixToken.UiLabel_AddRecipe;

        var selectFlyoutVm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(async () => await GetListRecipe(), null, null, true);
        // Same customer rule as the ingredient flyout: recipes with CustomerId -1 or this
        // customer's Id.
        selectFlyoutVm.Filter = new NorrorelFilter<ListRecipe>(x => x.CustomerId, new List<int>() { -1, Entity.Id });
        selectFlyoutVm.EntitiesSelected += async (sender, args) =>
        {
            // Unlike the ingredient flyout, no overlay descriptions are refreshed after recipes
            // are added.
            await ExecuteFunction(ApiFunction.AddMaterialProductionPropertyToCustomer, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)).WithEnum(DomainType.Recipe));
        };
        return NorrorelPlusButtonBuilder.Create(buttonText, selectFlyoutVm);
    }
    
    private async Task<List<ListRecipe>> GetListRecipe()
    {
        // OrderByDescending on a bool puts true first, so recipes with a CustomerId other than -1
        // come first; for example a recipe with CustomerId 7 sorts above one with -1, and ties are
        // ordered by customer, site and code.
        return (await ApiClient.GetListObjects<ListRecipe>())
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Customer.DescriptionOrNoDescription)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    /// <summary>
    /// Builds the column set for one material type; materialTypeName selects which status setting
    /// applies and whether a version column is added.
    /// </summary>
    private NorrorelGridContext<MaterialProductionProperties> CreateGridContextForMaterial(NorrorelFilter<MaterialProductionProperties> materialFilter, string materialTypeName, NorrorelUserSettingKey gridSettingKey)
    {
        var ctx = new NorrorelGridContext<MaterialProductionProperties>();
        
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        // Recipe grids follow UseRecipeStatuses, ingredient grids follow UseStatuses; when
        // present, the status column starts hidden.
        if (materialTypeName == DomainType.Recipe.Name ? _appSettings.UseRecipeStatuses : _appSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.CompositionUnit.DescriptionOrNoDescription);
        // Threshold and capacity are editable only with HasAccessUpdate; their decimal count uses
        // the same user setting with a default of 4, and committed edits go to ThresholdEdited or
        // CapacityEdited.
        ctx.AddFieldNumeric(BestmixToken.Field_Threshold, x => x.VisualThreshold, HasAccessUpdate, UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4, ThresholdEdited);
        ctx.AddFieldNumeric(BestmixToken.Field_Capacity, x => x.VisualCapacity, HasAccessUpdate, UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4, CapacityEdited);
        // The mask accepts a leading sign or digit followed by any digits, dots or commas, so both
        // "+1,5" and "0.25" can be typed; the text is sent as-is to RoundingFactorEdited.
        ctx.AddFieldText(BestmixToken.Field_RoundingFactor, x => x.VisualRoundingFactor, HasAccessUpdate, RoundingFactorEdited).RegexMask = "[\\+\\-0-9][\\.\\,0-9]*";
        ctx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate);
        // The version column appears only in the recipe grid and only when recipe versions are
        // enabled.
        if (_appSettings.UseRecipeVersions && materialTypeName == DomainType.Recipe.Name)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        }
        
        var materialType = NorrorelDomainType.GetByName(materialTypeName);
        // The remove action is bound to the Delete key and enabled only with HasAccessUpdate. It
        // reads ctx.SelectedItems when it runs, so it acts on the rows selected at that moment.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(materialType.TranslateToken), NorrorelImage.Delete, CommandBuilder.CreateAsync(o => RemoveMaterial(ctx.SelectedItems, materialType), null, Key.Delete), () => HasAccessUpdate)
        {
            AutomationTokenParams = new List<NorrorelTranslateToken> { materialType.TranslateToken }
        });
        ctx.FixedFilter = materialFilter;
        // A lambda rather than a fixed list, so the grid reads the current Entity's collection
        // each time it refreshes.
        ctx.DynamicItems = () => Entity.MaterialProductionProperties;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
        // Ingredient update permission is the default, replaced by recipe update permission for
        // the recipe grid; it decides whether the empty-state views offer actions that need
        // access.
        var emptyStateHasAccess = Permissions.HasPermissionForGivenDomainType(DomainType.Ingredient, EntityPermission.Update);
        if (materialType == DomainType.Recipe)
        {
            emptyStateHasAccess = Permissions.HasPermissionForGivenDomainType(DomainType.Recipe, EntityPermission.Update);
        }
        ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(emptyStateHasAccess));

        return ctx;
    }

    /// <summary>
    /// With no selected rows nothing happens. The dialog defaults to No, and a null result counts
    /// as false, so closing it without answering removes nothing.
    /// </summary>
    private async Task RemoveMaterial(NorrorelObservableCollection<MaterialProductionProperties> rows, NorrorelDomainType materialType)
    {
        if (rows.Any())
        {
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveEntities.WithParams(materialType.TranslateToken), BestmixToken.MsgBox_RemoveEntitiesTitle.WithParams(materialType.TranslateToken), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.No).GetValueOrDefault())
            {
                var ids = rows.Select(x => x.Id);
                // All selected ids go in one call together with the material type, so the server
                // removes them as one request.
                await ExecuteFunction(ApiFunction.RemoveMaterialProductionPropertyFromCustomer, Entity, new FunctionArgument().WithIntList(ids).WithEnum(materialType));
            }
        }
    }

    /// <summary>
    /// Full pass used after initialization: each row gets the description of the cached ingredient
    /// with the same IngredientId, or null when none matches.
    /// </summary>
    private void SetIngredientOverlayDescriptionForRows()
    {
        var collection = Entity.MaterialProductionProperties;
        // An empty collection returns early, so no lookups are made.
        if (!collection.Any())
        {
            return;
        }

        foreach (var row in collection)
        {
            row.IngredientOverlayDescription = _ingredientsWithOverlays.FirstOrDefault(i => i.IngredientId == row.IngredientId)?.IngredientOverlayDescription;
        }
    }
    
    /// <summary>
    /// Partial pass used after adding ingredients: only rows whose IngredientId is in ids are
    /// updated, using the same lookup as the full pass.
    /// </summary>
    private void SetIngredientOverlayDescriptionForRows(List<int> ids)
    {
        var collection = Entity.MaterialProductionProperties;
        if (!collection.Any())
        {
            return;
        }

        foreach (var row in collection.Where(x => ids.Contains(x.IngredientId)))
        {
            row.IngredientOverlayDescription = _ingredientsWithOverlays.FirstOrDefault(i => i.IngredientId == row.IngredientId)?.IngredientOverlayDescription;
        }
    }

    /// <summary>
    /// The cell value is cast to double?, so a cleared cell is sent as null; the server finds the
    /// row's material by its MaterialTypedId.
    /// </summary>
    private async Task ThresholdEdited(RowCellValue arg)
    {
        var v = (double?)arg.CellValue;
        var row = (MaterialProductionProperties)arg.CurrentRow;
        await ExecuteFunction(ApiFunction.CustomerSetMaterialThreshold, Entity, new FunctionArgument().WithDouble(v).WithTypedId(row.MaterialTypedId));
    }
    
    /// <summary>
    /// Same flow as ThresholdEdited but calls the capacity function.
    /// </summary>
    private async Task CapacityEdited(RowCellValue arg)
    {
        var v = (double?)arg.CellValue;
        var row = (MaterialProductionProperties)arg.CurrentRow;
        await ExecuteFunction(ApiFunction.CustomerSetMaterialCapacity, Entity, new FunctionArgument().WithDouble(v).WithTypedId(row.MaterialTypedId));
    }
    
    /// <summary>
    /// The rounding factor is sent as the row's text value with its DomainKey, the property name
    /// and the composition-decimal count (default 4), rather than being parsed here.
    /// </summary>
    private async Task RoundingFactorEdited(RowCellValue arg)
    {
        var row = (MaterialProductionProperties)arg.CurrentRow;
        await ExecuteSharedFunction(SharedFunction.CustomerSetMaterialRoundingFactor, Entity, new SetCustomerProductionParametersSheetRoundingFactorDecimals(row.DomainKey, nameof(row.VisualRoundingFactor), row.VisualRoundingFactor, UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4));
    }
}
