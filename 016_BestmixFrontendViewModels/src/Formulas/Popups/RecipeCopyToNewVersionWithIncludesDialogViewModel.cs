/*
 * Drives the dialog that copies a recipe together with its included sub-recipes into new versions.
 * After base initialization it fetches the copy rows according to Origin: either from the
 * in-memory recipe, sent as JSON, or from the database by id. The shared
 * CopyRecipesWithIncludesHelper first loads its lookup collections. Each row then gets its
 * customer choices and other collections, a security check and a row-state update. Last, the
 * permission notice is shown if any row is blocked, and the grid context is built over the
 * prepared rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy;

namespace Bestmix.Frontend.ViewModels.Formulas.Popups;

public class RecipeCopyToNewVersionWithIncludesDialogViewModel 
    : DialogViewModelBase, IHasWindowUserSetting, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Chooses where OnInitialized reads the copy rows from; any value outside these two makes
    /// OnInitialized throw InvalidOperationException.
    /// </summary>
    public enum DataOrigin
    {
        InMemoryData,
        DatabaseData
    }
    
    private DataOrigin _origin;
    private readonly int _mainRecipeId;
    /// <summary>
    /// Kept whole because the in-memory path serializes it and the customer step reads its
    /// CustomerId; its id is also held in _mainRecipeId for the database request.
    /// </summary>
    private readonly Recipe _mainRecipe;
    private readonly CopyRecipesWithIncludesHelper _copyRecipesWithIncludesHelper;

    public DataOrigin Origin
    {
        get => _origin;
        set => SetProperty(ref _origin, value);
    }
    
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CopyToNewVersionRecipesAndSubRecipes;

    public override NorrorelImage Image => BestmixDomainType.Recipe.Image;
    
    private bool _permissionInformationVisible;
    public bool PermissionInformationVisible
    {
        get => _permissionInformationVisible;
        private set => SetProperty(ref _permissionInformationVisible, value);
    }
    
    private NorrorelObservableCollection<CopyRecipeDto> _copyItems;
    public NorrorelObservableCollection<CopyRecipeDto> CopyItems
    {
        get => _copyItems;
        set => SetProperty(ref _copyItems, value);
    }

    private INorrorelGridContext _gridContext;
    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        private set => SetProperty(ref _gridContext, value);
    }

    public RecipeCopyToNewVersionWithIncludesDialogViewModel(Recipe mainRecipe, DataOrigin origin)
    {
        _mainRecipeId = mainRecipe.Id;
        _mainRecipe = mainRecipe;
        Origin = origin;
        
        UseModernStyle = false;
        
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            UserSettingKey.Recipe_CopyToNewVersionWithIncludes_Dialog, 
            defaultwidth: 800, 
            defaultheight: 600);
        
        ConfirmOverrideToken = NorrorelTranslateToken.Button_Copy;
        
        // The helper receives this view model and is reused for collections, row states and the
        // grid, so it is created here, before OnInitialized can use it.
        _copyRecipesWithIncludesHelper = new CopyRecipesWithIncludesHelper(this);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        FunctionResponse response;
        
        // Load all recipes we are copying 
        switch (Origin)
        {
            case DataOrigin.InMemoryData:
                // Get copy data (from memory)
                var jsonArg = new FunctionArgument().WithJsonObject(_mainRecipe);
                // The recipe itself travels as JSON instead of an id, so the request works on this
                // object's current state; both branches append the same true flag.
                response = await ExecuteFunction(ApiFunction.GetInMemoryIncludedSubRecipesDataToCopy, new Recipe(), jsonArg.WithBool(true));
                break;
            case DataOrigin.DatabaseData:
                // Get copy data (from Database)
                var idArg = new FunctionArgument().WithIntList([_mainRecipeId]);
                response = await ExecuteFunction(ApiFunction.GetIncludedSubRecipesDataToCopy, new Recipe(), idArg.WithBool(true));
                break;
            default:
                throw new InvalidOperationException($"Invalid {nameof(DataOrigin)}: {Origin} specified.");
        }

        // The result JSON is deserialized into the row collection, and assigning through the
        // property raises change notification for the bound view.
        CopyItems = response.Result.Json.FromJson<NorrorelObservableCollection<CopyRecipeDto>>()!;

        // Initialize all the properties on the helper class
        await _copyRecipesWithIncludesHelper.InitializeCollections();

        // Set necessary collections on the list
        foreach (var copyItem in CopyItems)
        {
            // the main must always use the collection extracted from the main
            if (copyItem.IsMainRecipe)
            {
                // CreateCustomers is read here, so InitializeCollections has to finish before this
                // loop starts.
                copyItem.PossibleCustomers.AddRange(_copyRecipesWithIncludesHelper.CreateCustomers);
            }
            // for the subrecipes a specific customer isn't specified - we keep the customer the same as the main so we only need to add that customer id to the collection
            else if (_mainRecipe.CustomerId > 0)
            {
                // Example: with CustomerId 42 a sub-recipe row gets only the entry whose Id is 42;
                // with CustomerId 0 or below it gets no customer entry at all.
                copyItem.PossibleCustomers.Add(_copyRecipesWithIncludesHelper.CreateCustomers.FirstOrDefault(x => x.Id == _mainRecipe.CustomerId)!);
            }
            
            copyItem.SetCollectionsForCopyItem(CopyMethod.CopyToNew, _copyRecipesWithIncludesHelper);
            copyItem.CheckSecurityProperties();

            // Update row state
            await _copyRecipesWithIncludesHelper.UpdateRowState(copyItem);
        }

        // Read only after every row has gone through its security check and row-state update in
        // the loop above.
        PermissionInformationVisible = CopyItems.Any(x => x.BlockedBySecurity);

        // Create grid context
        var gridContextHelperDto = new CopyRecipesWithIncludesHelperDto(CopyMethod.CopyToNew, CopyItems, false, true);
        // Built last so the grid is created over rows whose collections and row states are already
        // set.
        GridContext = _copyRecipesWithIncludesHelper.CreateGridContext(gridContextHelperDto);
    }
}
