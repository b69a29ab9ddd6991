/*
 * Lets the user copy several recipes together with their included sub recipes in one wizard step.
 * Initialize loads one copy row per recipe from the server, fills each row's customer choices and
 * collections, then applies the code auto-generation choice, which builds the grid. The two change
 * handlers do nothing until Initialize has finished. Save runs its checks one after another and
 * stops at the first that fails. ExecuteCopy then sends one copy call per main recipe, with that
 * recipe's sub recipe rows attached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using MsgBoxButton = Norrorel.Framework.Frontend.Enums.MsgBoxButton;
using MsgBoxImage = Norrorel.Framework.Frontend.Enums.MsgBoxImage;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

public class ChangeMultipleRecipesWithIncludedViewModel : ViewModelBase
{
    #region Fields

    /// <summary>
    /// Set only at the end of Initialize; it keeps Initialize from running twice and keeps the
    /// change handlers from touching CopyItems before it is loaded.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Supplies the source recipe ids, the copy method and the target entities keyed by origin
    /// recipe id, which Save and ExecuteCopy use.
    /// </summary>
    private readonly CopyMultipleContext<Recipe> _copyMultipleContext;
    private readonly CopyRecipesWithIncludesHelper _copyRecipesWithIncludesHelper;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Filled in by the reason dialog in Save and then attached to every copy call made by
    /// ExecuteCopy.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange;

    #endregion

    #region Properties

    private NorrorelObservableCollection<CopyRecipeDto> copyItems;

    public NorrorelObservableCollection<CopyRecipeDto> CopyItems
    {
        get => copyItems;
        set
        {
            if (Equals(copyItems, value))
            {
                return;
            }

            copyItems = value;
            OnPropertyChanged(nameof(CopyItems));
        }
    }

    private INorrorelGridContext gridContext;

    public INorrorelGridContext GridContext
    {
        get => gridContext;
        private set
        {
            if (Equals(gridContext, value))
            {
                return;
            }

            gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    private bool _permissionInformationVisible;
    private bool _isCodePlaceholderFieldVisible;

    public bool PermissionInformationVisible
    {
        get => _permissionInformationVisible;
        private set
        {
            if (_permissionInformationVisible == value)
            {
                return;
            }

            _permissionInformationVisible = value;
            OnPropertyChanged(nameof(PermissionInformationVisible));
        }
    }

    public bool IsCodePlaceholderFieldVisible
    {
        get => _isCodePlaceholderFieldVisible;
        private set
        {
            if (_isCodePlaceholderFieldVisible == value)
            {
                return;
            }

            _isCodePlaceholderFieldVisible = value;
            OnPropertyChanged(nameof(IsCodePlaceholderFieldVisible));
        }
    }
    #endregion

     #region Ctor

    /// <summary>
    /// The helper is given this view model; the application settings are read in Save to decide
    /// whether to ask for a reason for change.
    /// </summary>
    public ChangeMultipleRecipesWithIncludedViewModel(CopyMultipleContext<Recipe> copyMultipleContext)
    {
        _copyMultipleContext = copyMultipleContext;
        _copyRecipesWithIncludesHelper = new CopyRecipesWithIncludesHelper(this);
        _applicationSettings = new ApplicationSettings(ClientContext);
        ReasonForChange = new AuditTrailReasonForChange();
    }

    #endregion

    #region Functions

    public async Task Initialize(bool isCodeAutoGenerationSelected, ListCustomer selectedCustomer)
    {
        if (_isInitialized)
        {
            return;
        }

        // Must run before the loop below, which reads CreateCustomers from the helper.
        await _copyRecipesWithIncludesHelper.InitializeCollections();

        var result = await ExecuteFunction(ApiFunction.GetIncludedSubRecipesDataToCopy, new Recipe(),
            new FunctionArgument().WithIntList(_copyMultipleContext.SourceEntities.Select(x => x.Id)));

        CopyItems = result.Result.Json.FromJson<NorrorelObservableCollection<CopyRecipeDto>>();

        // Main rows indexed by recipe id so sub recipe rows can find their main row's customer;
        // each main recipe id is expected to appear only once.
        var mainRecipes = CopyItems.Where(x => x.IsMainRecipe).ToDictionary(x => x.RecipeId, x => x) ;
        
        foreach (var copyItem in CopyItems)
        {
            if (copyItem.IsMainRecipe)
            {
                // Main rows may pick from every customer the helper offers.
                copyItem.PossibleCustomers.AddRange(_copyRecipesWithIncludesHelper.CreateCustomers);
            }
            else if (copyItem.CustomerId > 0 && copyItem.MainRecipeId != null)
            {
                // Only sub recipe rows that have a customer and a main recipe get this single
                // entry, the customer of their main row as loaded.
                copyItem.PossibleCustomers.Add(_copyRecipesWithIncludesHelper.CreateCustomers.FirstOrDefault(x => x.Id == mainRecipes[copyItem.MainRecipeId.Value].CustomerId)); // Sub recipe can be assigned to a different customer. This will ensure that every sub recipe can be edited.
            }

            if (_copyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                copyItem.IsCopyToCustomerSpecific = true;
            }

            // Runs after IsCopyToCustomerSpecific is set, so the row sees the final flag together
            // with the copy method.
            copyItem.SetCollectionsForCopyItem(_copyMultipleContext.CopyMethod, _copyRecipesWithIncludesHelper);
            
            copyItem.CheckSecurityProperties();
        }

        // Must be set before the call below, or that method would return at its guard and no
        // GridContext would be built.
        _isInitialized = true;
        PermissionInformationVisible = CopyItems.Any(x => x.BlockedBySecurity);

        // The rows passed in are the same objects held in mainRecipes, so the loop below changes
        // them directly.
        await IsCodeAutoGenerationSelectedChanged(isCodeAutoGenerationSelected); // Replaces data in copy items. Should be done after items for origin grids are created.
        
        // if customer is selected - changed recipes (eg. living soil) - change their customers and update rows
        foreach (var mainRecipe in mainRecipes.Select(x=>x.Value).Where(mainRecipe=>selectedCustomer is not null && !(selectedCustomer.Id == mainRecipe.CustomerId)))
        {
            // For example, with selected customer 5, a main row with customer 3 becomes 5 and its
            // sub recipes and row state are updated; a row already on 5 is skipped. A null
            // customer changes nothing.
            mainRecipe.CustomerId = selectedCustomer.Id;
            await _copyRecipesWithIncludesHelper.SetCustomerForMainIncludedSubRecipes(mainRecipe);
            await _copyRecipesWithIncludesHelper.UpdateRowState(mainRecipe);
        }
    }

    /// <summary>
    /// The grid is rebuilt on every call because its layout depends on
    /// IsCodePlaceholderFieldVisible.
    /// </summary>
    public async Task IsCodeAutoGenerationSelectedChanged(bool isSelected)
    {
        // method is also called before _copyRecipesWithIncludesHelper initialization
        if (!_isInitialized)
        {
            return;
        }

        CopyItems.ForEach(x => x.IsAutoGenerationSelected = isSelected);

        if (isSelected)
        {
            // When enabling, the placeholder flag is shown before codes are generated; when
            // disabling, generated codes are removed first and the flag is hidden afterwards.
            IsCodePlaceholderFieldVisible = true;
            await _copyRecipesWithIncludesHelper.AutoGenerateCodeForIncludedChanged(CopyItems, true);
        }
        else
        {
            await _copyRecipesWithIncludesHelper.AutoGenerateCodeForIncludedChanged(CopyItems, false); // remove generated code in copy items 
            IsCodePlaceholderFieldVisible = false;
        }

        // This flow never copies to a new version, so that grid option is always false here.
        var grdHelper = new CopyRecipesWithIncludesHelperDto(_copyMultipleContext.CopyMethod, CopyItems, IsCodePlaceholderFieldVisible, isCopyToNewVersionWithSubRecipes: false);
        GridContext = _copyRecipesWithIncludesHelper.CreateGridContext(grdHelper);
    }

    /// <summary>
    /// Unlike Initialize, every main row is reassigned even if it already has this customer.
    /// </summary>
    public async Task OnCustomerChanged(ListCustomer selectedCustomer)
    {
        // method is also called before _copyRecipesWithIncludesHelper initialization
        if (!_isInitialized)
        {
            return;
        }

        foreach (var mainCopyItem in CopyItems.Where(x => x.IsMainRecipe))
        {
            // A cleared selection is stored as customer id -1.
            mainCopyItem.CustomerId = selectedCustomer?.Id ?? -1;
            await _copyRecipesWithIncludesHelper.SetCustomerForMainIncludedSubRecipes(mainCopyItem);
            await _copyRecipesWithIncludesHelper.UpdateRowState(mainCopyItem);
        }
    }

    /// <summary>
    /// Returns false at the first failed check or cancelled dialog, and nothing is copied in that
    /// case; returns true only after the copy has run.
    /// </summary>
    public async Task<bool> Save()
    {
        if (_copyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
        {
            foreach (var originIdAndTargetEntity in _copyMultipleContext.TargetEntities)
            {
                // Each target key is expected to match a main row; First throws if none does.
                var mainCopyItem = CopyItems.First(c => c.IsMainRecipe && c.RecipeId == originIdAndTargetEntity.Key);
                // The chosen customer is written onto the target entity first, so the product
                // master check runs against that customer.
                originIdAndTargetEntity.Value.CustomerId = mainCopyItem.CustomerId;
                var result = await ExecuteSharedFunction(SharedFunction.FormulaCheckProductMasters,
                    originIdAndTargetEntity.Value, new FunctionArgument());
                if (result.Result.Bool == false)
                {
                    DialogProvider.ShowMessageBox(this,
                        BestmixToken.ErrMsg_CopyNotPossibleBecauseProductMasterDoesNotExistOrHasNoActiveProduct,
                        BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue));

                    return false;
                }
            }
        }

        // in case of multiple occurrences we want only one
        var uniqueCopyItems = CopyItems.DistinctBy(x => x.RecipeDomainKeyWithMainId).ToList();
        var newCopyItems = uniqueCopyItems.Where(x => x.Copy).ToList();

        var helper = new ProductMasterCopyPermissionsViewModelHelper(this);
        // Built from all rows, not the de-duplicated list; rows using the Replace action are left
        // out and each recipe is checked once.
        var copiedCustomerSpecificRecipes = CopyItems
            .Where(x => x.Copy && x.ActionName != ReplaceSubRecipeAction.Replace.Name)
            .DistinctBy(x => x.RecipeDomainKey)
            .ToList();
        if (!await helper.CheckProductMasterPermissions(copiedCustomerSpecificRecipes))
        {
            return false;
        }

        // The placeholder field is visible exactly when auto-generation was last selected.
        var isGenerateCodeSelected = IsCodePlaceholderFieldVisible;

        // Stays at its default value when no codes are generated.
        var codeOrigin = default(CodeOrigin);
        // Without code generation, every de-duplicated row that is not blocked by security is
        // copied; with it, this is replaced by the rows marked Copy.
        var copyItems = uniqueCopyItems.Where(x => !x.BlockedBySecurity);

        if (isGenerateCodeSelected)
        {
            var checkResult = await _copyRecipesWithIncludesHelper.ExecuteCodeAutoGeneration(newCopyItems, _copyRecipesWithIncludesHelper.OnCodeChanged);

            if (!checkResult)
            {
                return false;
            }

            codeOrigin = CodeGenerationHelper.GetCreationTypeForDomainType(ClientContext, BestmixDomainType.Recipe.Name).AsEnum();
            copyItems = newCopyItems;
        }

        // The dialog edits ReasonForChange in place; cancelling aborts the whole save.
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
        {
            var dialog = new ReasonForChangeViewModel(ReasonForChange);

            var hasConfirmed = await DialogProvider.ShowDialog(dialog, this);
            if (hasConfirmed == false)
            {
                return false;
            }
        }

        // The success message is shown only after every copy call has been awaited.
        await ExecuteCopy(codeOrigin, copyItems);

        DialogProvider.ShowHideableDialog(this, BestmixDomainType.Recipe.TranslateTokenPlural,
            BestmixToken.MsBox_SuccesfullyCopied.WithParams(BestmixDomainType.Recipe.TranslateTokenPlural),
            BestmixToken.MsBox_CopyMultipleItems.WithParamsToLower(
                BestmixDomainType.Recipe.TranslateToken));

        return true;
    }

    /// <summary>
    /// Sends one server copy per distinct main recipe, with the main row linked to its target
    /// working copy and its sub recipe rows added after it.
    /// </summary>
    private async Task ExecuteCopy(CodeOrigin codeOrigin, IEnumerable<CopyRecipeDto> copyItems)
    {
        var copiedRecipes = new HashSet<string>();
        foreach (var mainCopyItem in copyItems.Where(x => x.IsMainRecipe))
        {
            var functionArgument = new FormulaCopyWithIncludedArg
            {
                IsCopyToNewCustomer = _copyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific
            };

            // TargetEntities is indexed by the main row's recipe id.
            functionArgument.AddCopyItem(mainCopyItem, codeOrigin, _copyMultipleContext.TargetEntities[mainCopyItem.RecipeId].WorkingCopyId);

            // recipe can be included multiple times with both main recipes
            // same sub recipe can be shared with 2 main recipes -> copy items have unique Main recipe ID
            if (copiedRecipes.Add(mainCopyItem.RecipeDomainKey))
            {
                // Children are taken from the same filtered rows and matched to this main row by
                // its recipe id.
                foreach (var child in copyItems.Where(x => x.MainRecipeId == mainCopyItem.RecipeId))
                {
                    functionArgument.AddCopyItem(child, codeOrigin);
                }
                
                functionArgument.SetReasonForChange(ReasonForChange);

                await ExecuteFunction(ApiFunction.FormulaCopyWithIncludedToNew,
                    new Recipe(),
                    functionArgument);
            }
        }
    }

    #endregion
}
