/*
 * Drives the wizard page that copies a recipe together with the sub-recipes it includes. The page
 * shows one editable row per recipe, lets the user switch code auto-generation, and runs the copy
 * when the wizard finishes. When the page is activated with pending changes, it loads the rows
 * from the server, clears the data groups the selective copy left out, and assigns customers. It
 * then builds the grid through CopyRecipesWithIncludesHelper. On finish it runs a series of
 * checks, calls one of two copy API functions, and stores the returned recipe back into the shared
 * copy context.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Newtonsoft.Json;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

public class ChangeRecipeAndSubRecipesFieldsViewModel : WizardPageViewModelBase, IWizardFinisher
{
    /// <summary>
    /// Shared with the other wizard pages. It supplies the source and target recipes, the copy
    /// method and the selection items, and its TargetEntity is replaced with the server's result
    /// after the copy.
    /// </summary>
    private readonly FormulaCopyContext<Recipe> _copyContext;
    /// <summary>
    /// Built with this view model. It provides the customer lists, the grid context, code
    /// auto-generation, error output and the customer assignment for sub-recipes.
    /// </summary>
    private readonly CopyRecipesWithIncludesHelper _copyRecipesWithIncludesHelper;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// Filled by the reason-for-change dialog in OnFinish, then passed into the copy arguments in
    /// ExecuteCopy.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange;

    /// <summary>
    /// Holds the main recipe plus its included sub-recipes. OnActivated replaces the whole
    /// collection when there are pending changes.
    /// </summary>
    private NorrorelObservableCollection<CopyRecipeDto> _copyItems;
    public NorrorelObservableCollection<CopyRecipeDto> CopyItems
    {
        get => _copyItems;
        set
        {
            if (Equals(_copyItems, value))
            {
                return;
            }

            _copyItems = value;
            OnPropertyChanged(nameof(CopyItems));
        }
    }

    private INorrorelGridContext gridContext;
    /// <summary>
    /// The setter ignores an equal value, so OnActivated assigns null and then the old instance to
    /// force a property-changed notification.
    /// </summary>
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

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Recipe.TranslateToken;

    private bool _permissionInformationVisible;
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

    private bool _isCodeAutoGenerationSelected;
    /// <summary>
    /// The setter only raises the notification. Pushing the flag onto the rows and rebuilding the
    /// grid happens in IsCodeAutoGenerationSelectedChanged.
    /// </summary>
    public bool IsCodeAutoGenerationSelected
    {
        get => _isCodeAutoGenerationSelected;
        set
        {
            if (_isCodeAutoGenerationSelected == value)
            {
                return;
            }

            _isCodeAutoGenerationSelected = value;
            OnPropertyChanged(nameof(IsCodeAutoGenerationSelected));
        }
    }

    private bool _codeGenerationSwitchVisible;
    /// <summary>
    /// Shown only when recipes are set to auto-generate codes and the client is allowed to override
    /// that.
    /// </summary>
    public bool CodeGenerationSwitchVisible
    {
        get => _codeGenerationSwitchVisible;
        private set
        {
            if (_codeGenerationSwitchVisible == value)
            {
                return;
            }

            _codeGenerationSwitchVisible = value;
            OnPropertyChanged(nameof(CodeGenerationSwitchVisible));
        }
    }

    private bool _isCodeAutoGenerationSwitchEnabled;
    public bool IsCodeAutoGenerationSwitchEnabled
    {
        get => _isCodeAutoGenerationSwitchEnabled;
        private set
        {
            if (_isCodeAutoGenerationSwitchEnabled == value)
            {
                return;
            }

            _isCodeAutoGenerationSwitchEnabled = value;
            OnPropertyChanged(nameof(IsCodeAutoGenerationSwitchEnabled));
        }
    }

    private bool _isCodePlaceholderFieldVisible;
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

    public ChangeRecipeAndSubRecipesFieldsViewModel(FormulaCopyContext<Recipe> copyContext)
    {
        _copyContext = copyContext;

        _copyRecipesWithIncludesHelper = new CopyRecipesWithIncludesHelper(this);

        // ApplicationSettings is read in OnFinish to decide whether to ask for a reason for
        // change.
        _applicationSettings = new ApplicationSettings(ClientContext);
        ReasonForChange = new AuditTrailReasonForChange();
        Header = BestmixToken.Field_CopyMultiple.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The auto-generation flags are set before the helper collections load. OnActivated relies
        // on both the flags and those collections.
        IsCodeAutoGenerationSelected = CodeGenerationHelper.IsAutoGenerationSetForDomainType(ClientContext, BestmixDomainType.Recipe.Name);
        CodeGenerationSwitchVisible = CodeGenerationHelper.CanOverrideAutoGeneration(ClientContext) && IsCodeAutoGenerationSelected;
        IsCodeAutoGenerationSwitchEnabled = true;
        await _copyRecipesWithIncludesHelper.InitializeCollections();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Rows are rebuilt only when there are pending changes. Otherwise the user's edits are
        // kept and only the template check below runs.
        if (HasPendingChanges)
        {
            // Sends the source recipe id and the copy-to-new-version flag, then deserialises the
            // JSON result into the copy rows.
            var response = await ExecuteFunction(ApiFunction.GetIncludedSubRecipesDataToCopy, new Recipe(), new FunctionArgument().WithIntList(new List<int> { _copyContext.SourceEntity.Id }).WithBool(_copyContext.TargetEntity.IsCopyToNewVersion));
            CopyItems = response.Result.Json.FromJson<NorrorelObservableCollection<CopyRecipeDto>>();

            if (_copyContext.IsSelectiveCopy)
            {
                // First throws if the selection items contain no Descriptions entry. The same
                // applies to GeneralData below.
                if (_copyContext.FormulaSelectionItems.First(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Descriptions.Name).IsSelected == false)
                {
                    CopyItems.ForEach(c =>
                    {
                        c.Description = new MultiLanguageText();
                        c.ExtendedDescription = new MultiLanguageText();
                    });
                }

                if (_copyContext.FormulaSelectionItems.First(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.GeneralData.Name).IsSelected == false)
                {
                    CopyItems.ForEach(c =>
                    {
                        // Setting the ids to zero drops the general data. For a customer-specific
                        // copy the customer is also cleared, except on rows marked
                        // IsInitialGeneralSubRecipe.
                        c.SiteId = c.AnimalTypeId = c.FolderId = 0;
                        if (_copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific && !c.IsInitialGeneralSubRecipe)
                        {
                            c.CustomerId = 0;
                        }
                    });
                }
            }

            if (_copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                CopyItems.ForEach(x => { x.IsCopyToCustomerSpecific = true; });
            }

            // Single requires exactly one main recipe row and throws when there are none or
            // several.
            var mainRec = CopyItems.Single(c => c.IsMainRecipe);
            // A customer id of -1 on the main row is replaced by the customer of the current
            // working data set.
            if (_copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific && mainRec.CustomerId == -1)
            {
                mainRec.CustomerId = new WorkingDataSet(ClientContext).CustomerId;
            }

            if (_copyContext.TargetEntity.IsCopyToNewVersion)
            {
                mainRec.Version = _copyContext.TargetEntity.Version;
            }

            // The main row can choose from all customers the helper offers. Sub-recipes get only
            // the entry matching the main recipe's customer, and only when that id is positive.
            foreach (var item in CopyItems)
            {
                if (item.IsMainRecipe)
                {
                    item.PossibleCustomers.AddRange(_copyRecipesWithIncludesHelper.CreateCustomers);
                }
                else if (mainRec.CustomerId > 0)
                {
                    item.PossibleCustomers.Add(_copyRecipesWithIncludesHelper.CreateCustomers.FirstOrDefault(x => x.Id == mainRec.CustomerId));
                }

                item.SetCollectionsForCopyItem(_copyContext.CopyMethod, _copyRecipesWithIncludesHelper);
                item.CheckSecurityProperties();
            }

            // The permission notice appears if any row is blocked by security.
            PermissionInformationVisible = CopyItems.Any(x => x.BlockedBySecurity);

            // The grid is rebuilt before the helper assigns the main recipe's customer to the
            // included sub-recipes.
            await IsCodeAutoGenerationSelectedChanged(IsCodeAutoGenerationSelected);
            await _copyRecipesWithIncludesHelper.SetCustomerForMainIncludedSubRecipes(mainRec);
        }

        // Runs on every activation. If the template changed on an earlier page, the main row takes
        // it and the grid context is cycled through null so the bound grid rebinds.
        var mainRecipeDto = CopyItems.First(x => x.IsMainRecipe);
        if (mainRecipeDto.TemplateId != _copyContext.TargetEntity.TemplateId)
        {
            mainRecipeDto.TemplateId = _copyContext.TargetEntity.TemplateId;
            var gridContext = GridContext;
            GridContext = null;
            GridContext = gridContext;
        }
    }

    /// <summary>
    /// Applies the auto-generation choice to every row, lets the helper update the codes, and then
    /// replaces the grid context so the columns match.
    /// </summary>
    public async Task IsCodeAutoGenerationSelectedChanged(bool isSelected)
    {
        CopyItems.ForEach(x => x.IsAutoGenerationSelected = isSelected);
        if (isSelected)
        {
            // The placeholder flag is set before the helper call when switching on, and after it
            // when switching off.
            IsCodePlaceholderFieldVisible = true;
            await _copyRecipesWithIncludesHelper.AutoGenerateCodeForIncludedChanged(CopyItems, true);
        }
        else
        {
            await _copyRecipesWithIncludesHelper.AutoGenerateCodeForIncludedChanged(CopyItems, false);
            IsCodePlaceholderFieldVisible = false;
        }

        // The placeholder column is requested only when auto-generation is on and the copy is not
        // to a new version.
        var contextHelperData = new CopyRecipesWithIncludesHelperDto(_copyContext.CopyMethod, CopyItems, IsCodePlaceholderFieldVisible && !_copyContext.TargetEntity.IsCopyToNewVersion, _copyContext.TargetEntity.IsCopyToNewVersion);

        GridContext = _copyRecipesWithIncludesHelper.CreateGridContext(contextHelperData);
    }

    /// <summary>
    /// Each failed check returns false so the wizard stays open. The copy runs only after every
    /// check and the optional dialog succeed.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        Errors.Clear();

        if (_copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
        {
            var mainRecipeDto = CopyItems.First(c => c.IsMainRecipe);
            // The target recipe takes the main row's customer before the server checks that the
            // product masters exist and have an active product.
            _copyContext.TargetEntity.CustomerId = mainRecipeDto.CustomerId;
            var productMasterResponse = await ExecuteSharedFunction(SharedFunction.FormulaCheckProductMasters, _copyContext.TargetEntity);
            if (productMasterResponse.Result.Bool == false)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_CopyNotPossibleBecauseProductMasterDoesNotExistOrHasNoActiveProduct,
                    BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue), MsgBoxButton.OK,
                    MsgBoxImage.Warning);
                return false;
            }
        }

        // Rows are de-duplicated by domain key. FindDomainKeyDuplicates then flags remaining key
        // clashes, and any invalid row stops the finish unless the copy is to a new version.
        var copyItems = CopyItems.DistinctBy(x => x.RecipeDomainKey).ToList();
        var copyItemsToCheck = copyItems.Where(x => x.Copy).ToList();
        copyItems.FindDomainKeyDuplicates();
        if (copyItems.Any(c => !c.IsValid) && !_copyContext.TargetEntity.IsCopyToNewVersion)
        {
            _copyRecipesWithIncludesHelper.PrintErrorResult();

            return false;
        }

        // Product master permissions are checked only when some row is ticked for copy and either
        // the copy is not selective or product masters were selected. Rows copied to a new version
        // are left out of the check.
        if (CopyItems.Any(x => x.Copy)
            && (!_copyContext.IsSelectiveCopy
                || _copyContext.IsSelectiveCopy
                && _copyContext.FormulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.ProductMasters.Name)?.IsSelected == true))
        {
            var recipesToCheck = copyItemsToCheck.Where(x => !x.IsCopyToNewVersion);
            if (recipesToCheck.Any() && !await new ProductMasterCopyPermissionsViewModelHelper(this).CheckProductMasterPermissions(recipesToCheck))
            {
                return false;
            }
        }

        // Without auto-generation, every row not blocked by security is sent with user-input
        // codes. With auto-generation, only the ticked rows are sent, and the origin comes from
        // the recipe code-generation setting.
        var codeOrigin = CodeOrigin.UserInput;
        var newCopyItems = copyItems.Where(x => !x.BlockedBySecurity);
        if (IsCodeAutoGenerationSelected)
        {
            // Generates codes for the ticked rows and passes the helper's OnCodeChanged as the
            // callback. A false result cancels the finish.
            if (!await _copyRecipesWithIncludesHelper.ExecuteCodeAutoGeneration(copyItemsToCheck, _copyRecipesWithIncludesHelper.OnCodeChanged))
            {
                return false;
            }

            codeOrigin = CodeGenerationHelper.AsEnum(CodeGenerationHelper.GetCreationTypeForDomainType(ClientContext, BestmixDomainType.Recipe.Name));
            newCopyItems = copyItemsToCheck;
        }

        if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
        {
            // The dialog edits the ReasonForChange object in place, which is why ExecuteCopy can
            // read it afterwards.
            var model = new ReasonForChangeViewModel(ReasonForChange, null);
            if (!await DialogProvider.ShowDialog(model, this))
            {
                return false;
            }
        }

        await ExecuteCopy(codeOrigin, newCopyItems);

        return true;
    }

    private async Task ExecuteCopy(CodeOrigin codeOrigin, IEnumerable<CopyRecipeDto> copyItems)
    {
        // A copy to a new version sends the source id and the rows in one argument. Any other copy
        // builds a FormulaCopyWithIncludedArg row by row.
        if (_copyContext.TargetEntity.IsCopyToNewVersion)
        {
            var itemArg1 = new RecipeCopyToNewVersionArg(_copyContext.SourceEntity.Id, true, null, ReasonForChange.ReasonForChange, copyItems.ToList());
            var response1 = await ExecuteFunction(ApiFunction.RecipeCopyWithIncludesToNewVersion, _copyContext.TargetEntity, itemArg1);
            _copyContext.TargetEntity = response1.Result.Json.FromJson<Recipe>();
        }
        else
        {
            var copyArg = new FormulaCopyWithIncludedArg
            {
                SelectionItems = _copyContext.FormulaSelectionItems,
                IsCopyToNewCustomer = _copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific
            };
            foreach (var copyItem in copyItems)
            {
                // Only the main recipe gets the target's working copy id. Its new-version flag is
                // passed only when it is also marked for copy to a new version.
                copyArg.AddCopyItem(copyItem, codeOrigin, copyItem.IsMainRecipe ? _copyContext.TargetEntity.WorkingCopyId : (int?)null, copyItem.IsMainRecipe && copyItem.IsCopyToNewVersion);
            }

            copyArg.SetReasonForChange(ReasonForChange);
            var response = await ExecuteFunction(ApiFunction.FormulaCopyWithIncludedToNew, new Recipe(), copyArg);
            // The target recipe in the shared context is replaced with the recipe the server
            // returns.
            _copyContext.TargetEntity = response.Result.Json.FromJson<Recipe>();
        }
    }

    /// <summary>
    /// The go-to-finish button uses the recipe display token, and the finish button reads Copy.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

    public NorrorelTranslateToken FinishButtonText => BestmixToken.UiLabel_Copy;

    /// <summary>
    /// False, so finishing is not offered early.
    /// </summary>
    public bool FinishFast => false;
}
