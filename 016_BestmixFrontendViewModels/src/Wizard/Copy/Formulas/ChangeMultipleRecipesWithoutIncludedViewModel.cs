/*
 * Copies several recipes in one batch. It builds one grid row per target recipe from the copy
 * context, subscribes a validator to each recipe, and shows the rows in a grid whose columns
 * depend on the copy method and on code auto-generation. Initialize must run before customer or
 * auto-generation changes reach the rows, and Cleanup disposes the validators it created. Save
 * validates (filling generated codes first when auto-generation is on), checks product-master
 * permissions, sets the code origin, may ask for a reason for change, then calls the API once per
 * recipe and shows a success dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Validation;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static Bestmix.Frontend.ViewModels.Helpers.CodeGenerationHelper;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

public class ChangeMultipleRecipesWithoutIncludedViewModel : ViewModelBase
{
    /// <summary>
    /// One validator per row, built by CreateValidators; it stays null until Initialize runs.
    /// </summary>
    private List<IValidator<Recipe>> _validators;
    
    private readonly NorrorelFilter<ListCustomer> _customerFilter;
    /// <summary>
    /// Set only at the end of Initialize. It stops a second initialization, and until it is set,
    /// customer and auto-generation changes are not applied to rows.
    /// </summary>
    private bool _initialized;
    
    private readonly ApplicationSettings _applicationSettings;
    
    /// <summary>
    /// Shared with the reason dialog in Save, which copies its text onto every target recipe when
    /// the application setting asks for a reason.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange;
    
    private CopyMultipleHelper _copyMultipleHelper;
    public CopyMultipleHelper CopyMultipleHelper
    {
        get => _copyMultipleHelper;
        set
        {
            if (Equals(_copyMultipleHelper, value))
            {
                return;
            }
            
            _copyMultipleHelper = value;
            OnPropertyChanged(nameof(CopyMultipleHelper));
        }
    }
    
    /// <summary>
    /// Supplies the target recipes keyed by an int. That key becomes each row's code argument and
    /// is also passed with each copy API call.
    /// </summary>
    public CopyMultipleContext<Recipe> CopyMultipleContext { get; }
    
    private NorrorelGridContext<CopyMultipleRow<Recipe>> _gridContext;
    public NorrorelGridContext<CopyMultipleRow<Recipe>> GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value))
            {
                return;
            }
            
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }
    
    private List<CopyMultipleRow<Recipe>> _copiedEntities;
    public List<CopyMultipleRow<Recipe>> CopiedEntities
    {
        get => _copiedEntities;
        set
        {
            if (Equals(_copiedEntities, value))
            {
                return;
            }
            
            _copiedEntities = value;
            OnPropertyChanged(nameof(CopiedEntities));
        }
    }
    
    private bool _isCodeAutoGenerationSelected;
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
    
    /// <summary>
    /// The flag is only stored here; codes are switched later in CreateRows, once rows exist.
    /// </summary>
    public ChangeMultipleRecipesWithoutIncludedViewModel(CopyMultipleContext<Recipe> copyMultipleContext, NorrorelFilter<ListCustomer> customerFilter, bool isCodeAutoGenerationSelected)
    {
        _customerFilter = customerFilter;
        _applicationSettings = new ApplicationSettings(ClientContext);
        
        CopyMultipleContext = copyMultipleContext;
        IsCodeAutoGenerationSelected = isCodeAutoGenerationSelected;
        
        CopyMultipleHelper = new CopyMultipleHelper(this);
        
        ReasonForChange = new AuditTrailReasonForChange();
    }
    
    /// <summary>
    /// The order is required: rows must exist before validators subscribe to their entities, and
    /// validation runs before the grid is built so rows already carry their validity.
    /// </summary>
    public async Task Initialize()
    {
        if (_initialized)
        {
            return;
        }
            
        await CreateRows();
        
        CreateValidators();
        
        foreach (IValidator<Recipe> x in _validators)
        {
            await x.Validate(x.SubscriptionEntity);
        }
        
        await CreateGridContext();
        
        _initialized = true;
    }
    
    /// <summary>
    /// Before initialization only the flag is stored, and CreateRows applies it later.
    /// </summary>
    public async Task IsCodeAutoGenerationSelectedChanged(bool selected)
    {
        IsCodeAutoGenerationSelected = selected;
        
        if (_initialized)
        {
            await OnAutoGenerationSwitched(IsCodeAutoGenerationSelected);
        }
    }
    
    public async Task OnCustomerChanged(ListCustomer selectedCustomer)
    {
        if (!_initialized)
        {
            return;
        }

        // A null selection is sent to the shared function as customer id 0.
        int customerId = selectedCustomer?.Id ?? 0;
        
        foreach (CopyMultipleRow<Recipe> row in CopiedEntities)
        {
            await ExecuteSharedFunction(SharedFunction.FormulaSetCustomer, row.Entity, new FunctionArgument()
                .WithInt(customerId));
            
            // The shared function changes the entity in place, so the row is told to refresh
            // bindings on Entity.
            row.NotifyOfPropertyChange(nameof(CopyMultipleRow<>.Entity));
        }
    }   
     
    public void Cleanup()
    {
        _validators.ForEach(x => x.Dispose());
    }

    private async Task CreateGridContext()
    {
        // The customer column is editable only when the copy method is not CopyToNew and the
        // context does not mark the customer read-only. The grid also depends on the
        // auto-generation flag, which is why it is rebuilt on every switch.
        NorrorelGridContext<CopyMultipleRow<Recipe>> gridContext =
            await CopyMultipleHelper.CreateFormulaGridContext<Recipe, ListRecipeTemplate>(() => CopiedEntities, r => r.Entity.RecipeTemplate, _customerFilter,
                CopyMultipleContext.CopyMethod != CopyMethod.CopyToNew && !CopyMultipleContext.CustomerIsReadOnly, CopyMultipleContext.CopyMethod, IsCodeAutoGenerationSelected);

        gridContext.GetField(x => x.IsValid).WithToken(NorrorelTranslateToken.Field_Result);
    
        GridContext = gridContext;
    }

    private async Task CreateRows()
    {
        // Rows share the Recipe objects held in TargetEntities, so later edits through rows change
        // those same objects.
        CopiedEntities = new List<CopyMultipleRow<Recipe>>();
        
        foreach (var (code, entity) in CopyMultipleContext.TargetEntities)
        {
            CopyMultipleRow<Recipe> row = new CopyMultipleRow<Recipe>(Permissions, entity, code);
            
            CopiedEntities.Add(row);
        }

        // Applied here rather than in the constructor because the rows to update only exist now.
        if (IsCodeAutoGenerationSelected)
        {
            await OnAutoGenerationSwitched(true);
        }
    }
    
    private void CreateValidators()
    {
        List<IValidator<Recipe>> validators = [];

        foreach (CopyMultipleRow<Recipe> row in CopiedEntities)
        {
            Validator<Recipe> validator = new Validator<Recipe>(this).AddDefaultRules();
            validators.Add(validator);
            validator.Subscribe(row.Entity);
            // Row validity is refreshed after each validation of its entity; CheckForErrors reads
            // it through IsValid.
            validator.EntityValidated += (_, _, _) =>
            {
                row.UpdateValidity();
            };
        }

        _validators = validators;
    }

    private async Task OnAutoGenerationSwitched(bool isCodeAutoGenerationSelected)
    {
        // The grid is rebuilt first because its columns depend on the new flag.
        await CreateGridContext();
        
        foreach (CopyMultipleRow<Recipe> row in CopiedEntities ?? new List<CopyMultipleRow<Recipe>>())
        {
            if (row.Entity is not ISupportsAutogeneratedCode entity)
            {
                continue;
            }

            entity.IsAutoGenerationSelected = isCodeAutoGenerationSelected;
            // When on, the code shows the generated code or the translated placeholder if none
            // exists yet. When off, it reverts to the row's InitialCode.
            entity.Code = isCodeAutoGenerationSelected ? (entity.GeneratedCode ?? CodeFieldPlaceholder.TokenTranslatedValue) : row.InitialCode;
        }
    }
    
    public async Task<bool> Save()
    {
        if (IsCodeAutoGenerationSelected)
        {
            List<ISupportsAutogeneratedCode> entitiesToProcess = CopiedEntities.Select(x=>x.Entity).OfType<ISupportsAutogeneratedCode>()
                .Where(x=>x.GeneratedCode.IsNullOrEmpty()).ToList();
            
            FillTemporaryCodes(entitiesToProcess);

            if (!await CheckForErrors())
            {
                ApplyCodeGenerationPlaceholder(entitiesToProcess);
                return false;
            }
        
            await FillCodeGeneratedResults(entitiesToProcess, ClientContext, BestmixDomainType.Recipe.Name);

            if (!await CheckForErrors())
            {
                CopiedEntities.ForEach(x => x.AutoGeneratedCode = x.Entity.Code);
                return false;
            }
        }
        else if (!await CheckForErrors())
        {
            return false;
        }
        
        // The permission check runs only once validation has passed.
        ProductMasterCopyPermissionsViewModelHelper productMastersProductMasterHelper = new ProductMasterCopyPermissionsViewModelHelper(this);
        
        if (!await productMastersProductMasterHelper.CheckProductMastersPermissions(CopiedEntities))
        {
            return false;
        }
        
        // Rows hold the same Recipe objects as TargetEntities, so this origin reaches the entities
        // that ExecuteCopy sends.
        SetCodeOrigin();
        
        // AC 1.2.1.0 Audit trail reden van wijziging 
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
        {
            ReasonForChangeViewModel viewModel = new ReasonForChangeViewModel(ReasonForChange);
            
            // Cancelling the dialog ends Save with nothing copied, although the code origin has
            // already been set.
            if (!await DialogProvider.ShowDialog(viewModel, this))
            {
                return false;
            }
            
            foreach (KeyValuePair<int, Recipe> entity in CopyMultipleContext.TargetEntities)
            {
                entity.Value.ReasonForChange = ReasonForChange.ReasonForChange;
            }
        }

        if (!await ExecuteCopy())
        {
            return false;
        }
    
        DialogProvider.ShowHideableDialog(this, BestmixDomainType.Recipe.TranslateTokenPlural,
            BestmixToken.MsBox_SuccesfullyCopied.WithParams(BestmixDomainType.Recipe.TranslateTokenPlural),
            BestmixToken.MsBox_CopyMultipleItems.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken));
        
        return true;
    }
    
    private async Task<bool> ExecuteCopy()
    {
        // For customer-specific copies, every recipe's product master is checked first, so a
        // single failure stops the batch before anything is copied. The copies then run one by one
        // and stop at the first failure, leaving earlier copies in place.
        if (CopyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
        {
            foreach (KeyValuePair<int, Recipe> entity in CopyMultipleContext.TargetEntities)
            {
                bool? hasCustomerActiveProductMaster = (await ExecuteSharedFunction(SharedFunction.FormulaCheckProductMasters, entity.Value, new FunctionArgument())).Result.Bool;

                if (hasCustomerActiveProductMaster == false)
                {
                    DialogProvider.ShowMessageBox(this,
                        BestmixToken.ErrMsg_CopyNotPossibleBecauseProductMasterDoesNotExistOrHasNoActiveProduct,
                        BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue), MsgBoxButton.Ok, MsgBoxImage.Error, false, false,
                        MsgBoxResult.Cancel);
                    
                    return false;
                }
            }
            
            foreach (KeyValuePair<int, Recipe> item in CopyMultipleContext.TargetEntities)
            {
                FunctionResponse response = await ExecuteFunction(ApiFunction.FormulaCopyCustomerSpecificToNewSpecific, item.Value,
                    new FunctionArgument().WithInt(item.Key));

                if (!response.Success)
                {
                    return response.Success;
                }
            }

            return true;
        }
        
        // Every other copy method saves each recipe with a default copy argument. The HashSet
        // drops repeated ids before dimensions are refreshed once for all copied recipes.
        HashSet<int> copiedFormulaIds = new HashSet<int>();

        foreach (KeyValuePair<int, Recipe> item in CopyMultipleContext.TargetEntities)
        {
            CopyRecipeArgument copyArgument = new CopyRecipeArgument { IsDefaultCopyArgument = true, IsSaveAs = false, DirectSaveOfDimensions = false };
            FunctionResponse response = await ExecuteFunction(ApiFunction.SaveCopyFormulaMultiple, item.Value,
                new FunctionArgument().WithInt(item.Key).WithJsonObject(GenericCopyArgument.Create(copyArgument, copyArgument.GetType().ToJson())));

            // A failing recipe stops the loop; recipes copied before it remain, and the dimension
            // refresh is skipped.
            if (!response.Success)
            {
                return false;
            }
            
            // A successful response is expected to carry the new recipe id.
            copiedFormulaIds.Add(response.Result.Int!.Value);
        }
        
        List<int> recipeIds = new List<int>();

        recipeIds.AddRange(copiedFormulaIds);
        
        // A blank Recipe serves only as the call's entity argument. The refresh response is not
        // checked, so this method returns true whatever it reports.
        await ExecuteFunction(ApiFunction.FormulaRefreshDimensionAfterCopy, new Recipe(),
            new FormulaRefreshDimensionAfterCopyArg
            {
                RecipeIds = recipeIds, 
                RationIds = []
            });

        return true;
    }
    
    private void SetCodeOrigin()
    {
        // With auto-generation on, the origin comes from the creation type configured for the
        // recipe domain type; otherwise it is Manual.
        CodeOrigin origin = IsCodeAutoGenerationSelected ? CodeGenerationHelper.AsEnum(CodeGenerationHelper.GetCreationTypeForDomainType(ClientContext, BestmixDomainType.Recipe.Name)) : CodeOrigin.Manual;

        foreach(CopyMultipleRow<Recipe> row in CopiedEntities)
        {
            if (row.Entity is not ISupportsAutogeneratedCode entity)
            {
                continue;
            }

            entity.EntityCodeOrigin = origin;
        }
    }
   
    /// <summary>
    /// Re-runs every validator, then flags duplicate domain keys among the rows before IsValid is
    /// read. One invalid row fails the whole batch with a single message.
    /// </summary>
    private async Task<bool> CheckForErrors()
    {
        foreach (IValidator<Recipe> validator in _validators)
        {
            await validator.Validate(validator.SubscriptionEntity);
        }
        
        CopiedEntities.FindDomainKeyDuplicates();
        
        if (CopiedEntities.Any(x => x.IsValid == false))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CopyMultiple_SomeItemsYouHaveSelectedCannotBeCreated.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken), 
                BestmixToken.Field_CopyMultiple.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural), MsgBoxButton.Ok, MsgBoxImage.Error, false, false,
                MsgBoxResult.Cancel);
            
            return false;
        }
        
        return true;
    }
}
