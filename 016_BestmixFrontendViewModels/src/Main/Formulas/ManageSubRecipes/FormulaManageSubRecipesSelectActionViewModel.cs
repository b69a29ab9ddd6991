/*
 * Presents a button-bar dialog where the user chooses how the selected materials of a recipe or
 * ration become a sub-recipe: create, create customer-specific, update, merge into a new one,
 * merge into a customer-specific one, or merge into an existing one. Permissions are read in the
 * constructor before the buttons are built, because each button's visibility comes from them. Each
 * button first checks the material selection. If the check fails, it closes the dialog and shows a
 * message. Otherwise it starts a wizard through the helper and passes CreateOrUpdateSubRecipe as
 * the finishing callback. That callback runs the shared replace-or-merge function on the parent
 * formula and opens the included-recipe editor. It then keeps the result or restores the parent
 * from a clone taken before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionProperties;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes;

/// <summary>
/// Dialog view model whose buttons start the sub-recipe wizards through
/// FormulaManageSubRecipesWizardHelper, handing it CreateOrUpdateSubRecipe as the step that applies
/// what the wizard collected.
/// </summary>
public class FormulaManageSubRecipesSelectActionViewModel : ButtonBarDialogViewModelBase
{
    #region readonly fields

    private readonly FormulaManageSubRecipesWizardHelper _formulaManageSubRecipesWizardHelper;
    /// <summary>
    /// Template ids forwarded unchanged to the new-sub-recipe wizards; may be null.
    /// </summary>
    private readonly List<int>? _possibleRecipeTemplates;
    private readonly int? _defaultRecipeTemplateId;
    /// <summary>
    /// When false, CreateButtons adds none of the merge buttons.
    /// </summary>
    private readonly bool _allowMerge;
    /// <summary>
    /// Gates the two customer-specific buttons in CreateButtons.
    /// </summary>
    private readonly bool _isMainFormulaCustomerSpecific;
    private readonly ApplicationSettings _applicationSettings;
    private readonly ITabManager _tabManager;
    /// <summary>
    /// Read at click time for CustomerId; a value above -1 counts as a customer selected in the
    /// filter.
    /// </summary>
    private readonly WorkingDataSet _wds;

    #endregion

    #region private fields

    /// <summary>
    /// Supplies the parent formula changed in CreateOrUpdateSubRecipe and the lock strategy that is
    /// cleaned up after the create and merge wizards.
    /// </summary>
    private Bestmix.Frontend.ViewModels.Main.Formulas.Controller.FormulaEditController _controller;
    /// <summary>
    /// Invoked at the end of CreateOrUpdateSubRecipe when the included-recipe editor returned true.
    /// </summary>
    private Action _resetMixColumns;
    /// <summary>
    /// Awaited after the parent formula was overwritten from its clone, so the composition is
    /// rebuilt from the restored state.
    /// </summary>
    private Func<Task> _buildComposition;
    /// <summary>
    /// The same list instance is passed to the wizard helper; the selection checks read
    /// MaterialTypedId and ParentMaterialTypedId from it.
    /// </summary>
    private readonly List<(NorrorelTypedId MaterialTypedId, NorrorelTypedId ParentMaterialTypedId, bool IsConcentrate, int? IncludeFormulaInMixOrder)> _selectedMaterials;

    /// <summary>
    /// The six function flags are set in SetPermissions before CreateButtons reads them as
    /// visibility values.
    /// </summary>
    private bool _hasFunctionCreateRecipe;
    private bool _hasFunctionCreateCustomerSpecificSubRecipe;
    private bool _hasFunctionUpdateSubRecipe;
    private bool _hasFunctionMergeToNewSubRecipe;
    private bool _hasFunctionMergeToCustomerSpecificSubRecipe;
    private bool _hasFunctionMergeToExistingSubRecipe;
    /// <summary>
    /// Create permissions for general and customer-specific recipes; the create and merge-to-new
    /// buttons query these through their can-execute lambdas, so they are read when the command is
    /// evaluated.
    /// </summary>
    private bool _canCreateNewRecipe;
    private bool _canCreateNewCustomerRecipe;

    #endregion
    /// <summary>
    /// Title token of this dialog.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ManageSubRecipes;

    #region public properties

    /// <summary>
    /// These flag properties raise PropertyChanged only when the value really changes; assigning
    /// the same value again is silent.
    /// </summary>
    public bool HasFunctionCreateRecipe
    {
        get => _hasFunctionCreateRecipe;
        set
        {
            if (_hasFunctionCreateRecipe == value)
            {
                return;
            }
            _hasFunctionCreateRecipe = value;
            OnPropertyChanged(nameof(HasFunctionCreateRecipe));
        }
    }

    public bool HasFunctionCreateCustomerSpecificSubRecipe
    {
        get => _hasFunctionCreateCustomerSpecificSubRecipe;
        set
        {
            if (_hasFunctionCreateCustomerSpecificSubRecipe == value)
            {
                return;
            }
            _hasFunctionCreateCustomerSpecificSubRecipe = value;
            OnPropertyChanged(nameof(HasFunctionCreateCustomerSpecificSubRecipe));
        }
    }

    public bool HasFunctionUpdateSubRecipe
    {
        get => _hasFunctionUpdateSubRecipe;
        set
        {
            if (_hasFunctionUpdateSubRecipe == value)
            {
                return;
            }
            _hasFunctionUpdateSubRecipe = value;
            OnPropertyChanged(nameof(HasFunctionUpdateSubRecipe));
        }
    }

    public bool HasFunctionMergeToNewSubRecipe
    {
        get => _hasFunctionMergeToNewSubRecipe;
        set
        {
            if (_hasFunctionMergeToNewSubRecipe == value)
            {
                return;
            }
            _hasFunctionMergeToNewSubRecipe = value;
            OnPropertyChanged(nameof(HasFunctionMergeToNewSubRecipe));
        }
    }

    public bool HasFunctionMergeToCustomerSpecificSubRecipe
    {
        get => _hasFunctionMergeToCustomerSpecificSubRecipe;
        set
        {
            if (_hasFunctionMergeToCustomerSpecificSubRecipe == value)
            {
                return;
            }
            _hasFunctionMergeToCustomerSpecificSubRecipe = value;
            OnPropertyChanged(nameof(HasFunctionMergeToCustomerSpecificSubRecipe));
        }
    }

    public bool HasFunctionMergeToExistingSubRecipe
    {
        get => _hasFunctionMergeToExistingSubRecipe;
        set
        {
            if (_hasFunctionMergeToExistingSubRecipe == value)
            {
                return;
            }
            _hasFunctionMergeToExistingSubRecipe = value;
            OnPropertyChanged(nameof(HasFunctionMergeToExistingSubRecipe));
        }
    }

    public bool CanCreateNewRecipe
    {
        get => _canCreateNewRecipe;
        set
        {
            if (_canCreateNewRecipe == value)
            {
                return;
            }
            _canCreateNewRecipe = value;
            OnPropertyChanged(nameof(CanCreateNewRecipe));
        }
    }
    public bool CanCreateNewCustomerRecipe
    {
        get => _canCreateNewCustomerRecipe;
        set
        {
            if (_canCreateNewCustomerRecipe == value)
            {
                return;
            }
            _canCreateNewCustomerRecipe = value;
            OnPropertyChanged(nameof(CanCreateNewCustomerRecipe));
        }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// SetPermissions must run before CreateButtons: WithIsVisible receives the flag values
    /// themselves, not a lambda, so buttons built first would see every flag still false. The
    /// window user setting is created with 400 and 200 if none is stored.
    /// </summary>
    public FormulaManageSubRecipesSelectActionViewModel(ViewModelBase wizardOwner, Formula formula,
        List<int>? possibleRecipeTemplates, int? defaultRecipeTemplateId, bool allowMerge,
        Bestmix.Frontend.ViewModels.Main.Formulas.Controller.FormulaEditController controller,
        NorrorelFilter<ListCustomer> customerFilter, List<(NorrorelTypedId MaterialTypedId, NorrorelTypedId ParentMaterialTypedId, bool IsConcentrate, int? IncludeFormulaInMixOrder)> selectedMaterials, Action resetMixColumns,
        Func<Task> buildComposition, bool isMainFormulaCustomerSpecific, ITabManager tabManager, bool isConcentrate = false)
    {
        _possibleRecipeTemplates = possibleRecipeTemplates;
        _defaultRecipeTemplateId = defaultRecipeTemplateId;
        _allowMerge = allowMerge;
        _controller = controller;
        _resetMixColumns = resetMixColumns;
        _buildComposition = buildComposition;
        _isMainFormulaCustomerSpecific = isMainFormulaCustomerSpecific;
        _selectedMaterials = selectedMaterials;
        _formulaManageSubRecipesWizardHelper =
            new FormulaManageSubRecipesWizardHelper(this, wizardOwner, customerFilter, selectedMaterials, controller,
                isConcentrate);
        WindowUserSetting =
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_ManageSubRecipesWindow,
                400, 200);

        SetPermissions(formula);
        Buttons = CreateButtons();
        // These three are assigned after the buttons exist, which works because they are only read
        // once a button is clicked.
        _applicationSettings = new ApplicationSettings(ClientContext);
        _wds = new WorkingDataSet(ClientContext);
        _tabManager = TabManager;
    }


    #endregion

    #region private methods

    /// <summary>
    /// The runtime type picks the recipe or ration permission set; for any other Formula type the
    /// six function flags keep their default false and those buttons stay hidden. Both create flags
    /// are evaluated for every type and differ only in the permission version name, General or
    /// Customer.
    /// </summary>
    private void SetPermissions(Formula formula)
    {
        if (formula is Recipe)
        {
            SetPermissionsForRecipe();
        }
        else if (formula is Ration)
        {
            SetPermissionsForRation();
        }

        CanCreateNewRecipe = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe,
            EntityPermission.Create, false,
            new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
        
        CanCreateNewCustomerRecipe = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe,
            EntityPermission.Create, false,
            new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
    }

    /// <summary>
    /// Reads the same six flags as SetPermissionsForRation, but from the recipe function
    /// permissions.
    /// </summary>
    private void SetPermissionsForRecipe()
    {
        HasFunctionCreateRecipe =
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CreateRecipe, false);
        HasFunctionCreateCustomerSpecificSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_CreateCustomerSpecificSubRecipe, false);
        HasFunctionUpdateSubRecipe =
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_UpdateRecipe, false);
        HasFunctionMergeToNewSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_MergeToNewSubRecipe, false);
        HasFunctionMergeToCustomerSpecificSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_MergeToCustomerSpecificSubRecipe, false);
        HasFunctionMergeToExistingSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_MergeToExistingSubRecipe, false);
    }
    
    private void SetPermissionsForRation()
    {
        HasFunctionCreateRecipe =
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_CreateRecipe, false);
        HasFunctionCreateCustomerSpecificSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationFunction_CreateCustomerSpecificSubRecipe, false);
        HasFunctionUpdateSubRecipe =
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_UpdateRecipe, false);
        HasFunctionMergeToNewSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationFunction_MergeToNewSubRecipe, false);
        HasFunctionMergeToCustomerSpecificSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationFunction_MergeToCustomerSpecificSubRecipe, false);
        HasFunctionMergeToExistingSubRecipe =
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationFunction_MergeToExistingSubRecipe, false);
    }

    #endregion

    #region private methods

    /// <summary>
    /// Visibility is the permission flag captured now, while enabling is a lambda evaluated later.
    /// Create and merge-to-new enable on CanCreateNewRecipe, and the customer-specific pair on
    /// CanCreateNewCustomerRecipe. Update and merge-to-existing use their own function flag for
    /// both. Example: with allowMerge false and a main formula that is not customer-specific, only
    /// create and update are added.
    /// </summary>
    private NorrorelMenuItemCollection CreateButtons()
    {
        NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();

        buttons.Add(
            new NorrorelMenuButton(BestmixToken.UiLabel_CreateSubRecipe, NorrorelImage.CreateNew,
                CommandBuilder.CreateAsync(async () => { await ShowCreateSubRecipeWizard(); }), 
            () => CanCreateNewRecipe).WithIsVisible(HasFunctionCreateRecipe)
        );

        if (_isMainFormulaCustomerSpecific)
        {
            buttons.Add(
            new NorrorelMenuButton(BestmixToken.UiLabel_CreateCustomerSpecificSubRecipe, BestmixImage.CreateCustomerSpecific,
                CommandBuilder.CreateAsync(async () => { await ShowCreateCustomerSpecificSubRecipeWizard(); }), 
            () => CanCreateNewCustomerRecipe).WithIsVisible(HasFunctionCreateCustomerSpecificSubRecipe));
        }

        buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_UpdateSubRecipe, BestmixImage.UpdateExisting,
            CommandBuilder.CreateAsync(async () => { await ShowUpdateSubRecipeWizard(); }), () => HasFunctionUpdateSubRecipe).WithIsVisible(HasFunctionUpdateSubRecipe));
        
        // Merge buttons exist only when the caller allowed merging; the customer-specific merge
        // additionally needs a customer-specific main formula.
        if (_allowMerge)
        {
            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_MergeToNewSubRecipe, BestmixImage.MergeToNew,
                CommandBuilder.CreateAsync(async () => { await ShowMergeToNewSubRecipeWizard(); }), 
                () => CanCreateNewRecipe).WithIsVisible(HasFunctionMergeToNewSubRecipe));

            if (_isMainFormulaCustomerSpecific)
            {
                buttons.Add(
                    new NorrorelMenuButton(BestmixToken.UiLabel_MergeToCustomerSpecificSubRecipe, BestmixImage.MergeToCustomerSpecific,
                        CommandBuilder.CreateAsync(async () => { await ShowMergeToCustomerSpecificSubRecipeWizard(); }), 
                        () => CanCreateNewCustomerRecipe).WithIsVisible(HasFunctionMergeToCustomerSpecificSubRecipe));
            }

            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_MergeToExistingSubRecipe, BestmixImage.MergeToExisting,
                CommandBuilder.CreateAsync(async () => { await ShowMergeToExistingSubRecipeWizard(); }), 
                () => HasFunctionMergeToExistingSubRecipe).WithIsVisible(HasFunctionMergeToExistingSubRecipe));
        }

        return buttons;
    }
    
    private Task ShowCreateCustomerSpecificSubRecipeWizard()
    {
        // Runs the create path in customer-specific mode; CustomerId -1 gives false for the filter
        // flag, any value from 0 upward gives true.
        return ShowCreateSubRecipeWizard(true, _wds.CustomerId > -1);
    }
    
    private Task ShowMergeToCustomerSpecificSubRecipeWizard()
    {
        return ShowMergeToNewSubRecipeWizard(true);
    }

    /// <summary>
    /// The selection is validated first; on failure the dialog is closed before the message box is
    /// shown and no wizard starts. On success the wizard runs with isMerge false, and afterwards
    /// locks the controller no longer needs are released.
    /// </summary>
    private async Task ShowCreateSubRecipeWizard(bool isCustomerSpecific = false, bool isCustomerSelectedInFilter = false)
    {
        NorrorelTranslateToken noValidSelectionToken = BestmixToken.MsgBox_CreateSubRecipeNoValidMaterialSelection;
        NorrorelTranslateToken reasonToken = BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts;
        
        // Only the material ids are checked here; the parent ids are not tested on the create
        // path.
        if(!CheckIfMaterialOnSameLevelAndNotFromProduct(_selectedMaterials.Select(x => x.MaterialTypedId)))
        {
            await TryCloseAsync();
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.FromText(ErrorMessage(noValidSelectionToken, reasonToken)),
                BestmixToken.UiLabel_ManageSubRecipes);
            return;
        }
        await _formulaManageSubRecipesWizardHelper.ToNewSubRecipeWizard(_possibleRecipeTemplates,
            _defaultRecipeTemplateId, CreateOrUpdateSubRecipe, false, isCustomerSpecific, isCustomerSelectedInFilter);
        await _controller.FormulaEditLockStrategy.RemoveUnneededLocks();
    }


    private async Task ShowUpdateSubRecipeWizard()
    {
        NorrorelTranslateToken noValidSelectionToken = BestmixToken.MsgBox_UpdateSubRecipeNoValidMaterialSelection;
        NorrorelTranslateToken reasonToken = BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts;
        
        if(!CheckIfMaterialOnSameLevelAndNotFromProduct(_selectedMaterials.Select(x => x.MaterialTypedId)))
        {
            await TryCloseAsync();
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.FromText(ErrorMessage(noValidSelectionToken, reasonToken)),
                BestmixToken.UiLabel_ManageSubRecipes);
            return;
        }
        // Runs the existing-sub-recipe wizard with isMerge false after the same validation as
        // creation.
        await _formulaManageSubRecipesWizardHelper.ToExistingSubRecipeWizard(CreateOrUpdateSubRecipe, false);
    }

    /// <summary>
    /// Merging adds a second rule: every selected entry's parent must be recipe-based. Because of
    /// the else-if, only the first failing rule becomes the reason text. Customer-specific merges
    /// pass the filter state from _wds, while plain merges pass false for both customer flags.
    /// </summary>
    private async Task ShowMergeToNewSubRecipeWizard(bool isCustomerSpecific = false)
    {
        NorrorelTranslateToken noValidSelectionToken = BestmixToken.MsgBox_MergeToNewSubRecipeNoValidMaterialSelection;
        NorrorelTranslateToken? reasonToken = null;
        
        if(!CheckIfMaterialOnSameLevelAndNotFromProduct(_selectedMaterials.Select(x => x.MaterialTypedId)))
        {
            reasonToken = BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts;
        }
        else if (!CheckIfOnlyRecipesOrProducts())
        {
            reasonToken = BestmixToken.MsgBox_OnlyRecipesOrProductsCanBeSelected;
        }
        if(reasonToken is not null)
        {
            await TryCloseAsync();
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.FromText(ErrorMessage(noValidSelectionToken, reasonToken)),
                BestmixToken.UiLabel_ManageSubRecipes);
            return;
        }

        if (isCustomerSpecific)
        {
            await _formulaManageSubRecipesWizardHelper.ToNewSubRecipeWizard(_possibleRecipeTemplates,
                    _defaultRecipeTemplateId, CreateOrUpdateSubRecipe, true, true, _wds.CustomerId > -1);
        }
        else
        {
            await _formulaManageSubRecipesWizardHelper.ToNewSubRecipeWizard(_possibleRecipeTemplates,
                _defaultRecipeTemplateId, CreateOrUpdateSubRecipe, true, false, false);
        }

        await _controller.FormulaEditLockStrategy.RemoveUnneededLocks();
    }
    /// <summary>
    /// Uses the same two-rule validation as merge-to-new, then opens the existing-sub-recipe wizard
    /// with isMerge true and releases unneeded locks afterwards.
    /// </summary>
    private async Task ShowMergeToExistingSubRecipeWizard()
    {
        NorrorelTranslateToken noValidSelectionToken = BestmixToken.MsgBox_MergeToExistingSubRecipeNoValidMaterialSelection;
        NorrorelTranslateToken? reasonToken = null;
        
        if(!CheckIfMaterialOnSameLevelAndNotFromProduct(_selectedMaterials.Select(x => x.MaterialTypedId)))
        {
            reasonToken = BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts;
        }
        else if (!CheckIfOnlyRecipesOrProducts())
        {
            reasonToken = BestmixToken.MsgBox_OnlyRecipesOrProductsCanBeSelected;
        }
        if(reasonToken is not null)
        {
            await TryCloseAsync();
            DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.FromText(ErrorMessage(noValidSelectionToken, reasonToken)),
                BestmixToken.UiLabel_ManageSubRecipes);
            return;
        }
        await _formulaManageSubRecipesWizardHelper.ToExistingSubRecipeWizard(CreateOrUpdateSubRecipe, true);
        await _controller.FormulaEditLockStrategy.RemoveUnneededLocks();
    }

    /// <summary>
    /// Joins the two translated texts with a line break, with the general failure first and the
    /// reason on the second line.
    /// </summary>
    private string ErrorMessage(NorrorelTranslateToken noValidSelectionToken, NorrorelTranslateToken reasonToken)
    {
        return $"{noValidSelectionToken.TokenTranslatedValue}\n{reasonToken.TokenTranslatedValue}";
    }

    #region implementation

    /// <summary>
    /// The wizard helper calls this with its collected state. It returns false without side effects
    /// when no materials are selected or the shared function fails. Once the function succeeds it
    /// returns true, even if the user then cancels the editor and the parent is rolled back. A null
    /// RecipeToUpdateId marks a newly created sub-recipe, which may be deleted again on cancel.
    /// </summary>
    private async Task<bool> CreateOrUpdateSubRecipe(FormulaManageSubRecipesSettings sharedState, bool isMerge)
    {
        if (sharedState.SelectedMaterials is not null && sharedState.SelectedMaterials.Any())
        {
            int? recipeToUpdateId = sharedState.RecipeToUpdateId;
            bool createNewRecipe = recipeToUpdateId == null;

            Formula parentFormula = _controller.Formula;
            // The snapshot is taken before the server call so that a cancelled editor can restore
            // the parent's earlier state in the last step.
            var parentFormulaClone = parentFormula.Clone<Formula>();
            FormulaMaterialsArg formulaMaterialsArg =
                new FormulaMaterialsArg(sharedState.SelectedMaterials.Select(x => new FormulaMaterialArg(x.oriMatId, x.altMatId, x.isChange)).ToList());
            FormulaReplaceOrMergeMaterialsWithSubRecipeArg formulaReplaceOrMergeMaterialsWithSubRecipeArg =
                new FormulaReplaceOrMergeMaterialsWithSubRecipeArg(sharedState.SubRecipe, formulaMaterialsArg, false, false, isMerge)
                {
                    DefaultConstraintTypeName = GetDefaultConstraintTypeName(sharedState, parentFormula)
                };
            NorrorelSharedFunction sharedFunction = SharedFunction.FormulaReplaceOrMergeMaterialsWithSubRecipe;
            FunctionResponse result =
                await ExecuteSharedFunction(sharedFunction, parentFormula, formulaReplaceOrMergeMaterialsWithSubRecipeArg);
            if (result.Success)
            {
                // The success payload is JSON for an executed-formula result. The controller
                // processes it before the lookup below, which expects the sub-recipe among the
                // parent's included sub formulas.
                var executedFormulaFunctionResult = result.Result.Json.FromJson<ExecutedFormulaFunctionResult>();
                await _controller.OnAfterExecutedFormulaFunction(executedFormulaFunctionResult);
                _controller.OnMaterialConstraintEdited(parentFormula, SingleFormulaChanges.Unknown);


                // First throws if no included sub formula carries the wizard sub-recipe's
                // DomainKey. The two pricelist settings chosen in the wizard are copied onto that
                // included instance.
                var includedSubRecipe = parentFormula.IncludedSubFormulas.First(x =>
                    x.DomainKey == sharedState.SubRecipe.DomainKey);
                includedSubRecipe.IngredientPricelistIdOverride =
                    sharedState.SubRecipe.IngredientPricelistIdOverride;
                includedSubRecipe.FormulaIngredientPricelistId =
                    sharedState.SubRecipe.FormulaIngredientPricelistId;
                NorrorelTypedId typedId = includedSubRecipe.GetTypedId();
                // Captured now for the delete call further down; null when the sub-recipe has no
                // dimension.
                int? formulaDimensionId = includedSubRecipe.FormulaDimension?.Id;
                RecipeTemplate recipeTemplate = await SharedBusinessServices.DomainObjectCache.Cache<RecipeTemplate>(
                    includedSubRecipe.TemplateId,
                    true);
                FormulaEditViewModelFactory formulaEditViewModelFactory =
                    new FormulaEditViewModelFactory();
                IncludedRecipeEditDialogViewModel includedRecipeEditDialogViewModel =
                    formulaEditViewModelFactory.CreateIncludedRecipeEditDialogViewModelOpenedFromManageSubRecipe(_controller,
                        recipeTemplate, parentFormula, typedId, _tabManager);
                // With default site availability on, the sub-recipe id is sent before the editor
                // opens; otherwise site availability is only set after a kept creation further
                // down.
                if (_applicationSettings.RecipesDefaultSiteAvailability)
                {
                    await ExecuteFunction(ApiFunction.SetRecipesDefaultSiteAvailability,
                        new RecipeProductionProperty(),
                        new SetRecipesDefaultSiteAvailabilityArg(new List<int> { typedId.Id }));
                }

                // The cursor is reset before the modal editor opens so the user does not edit
                // under a wait cursor.
                WaitCursor.ResetToNormalCursor();

                // The editor's result decides the rollback at the end; false is handled as a
                // cancel there.
                var okIfSubrecipeFrameShown = await DialogProvider.ShowWindow(includedRecipeEditDialogViewModel,
                    true, this);
                if (createNewRecipe)
                {
                    // A new sub-recipe is deleted only when the editor returned false and save was
                    // never pressed. Example: save pressed and then the window closed with false
                    // keeps the recipe, but the parent is still restored from its clone below.
                    if (!okIfSubrecipeFrameShown && !includedRecipeEditDialogViewModel.UserPressedSaveButton)
                    {
                        await ExecuteFunction(ApiFunction.RecipeDeleteNewSubRecipe, parentFormula,
                            new RecipeDeleteNewSubRecipeArg(typedId.Id, typedId.DomainTypeName,
                                formulaDimensionId));
                    }
                    else
                    {
                        // Needed only when the default-availability call above was skipped; it
                        // makes the sub-recipe available at the parent formula's site.
                        if (!_applicationSettings.RecipesDefaultSiteAvailability)
                        {
                            await ExecuteFunction(ApiFunction.SetRecipesAvailableForSites,
                                new RecipeProductionProperty(),
                                new SetRecipesAvailableForSitesArg(new List<int> { typedId.Id },
                                    new List<int> { sharedState.ParentFormula.SiteId }));
                        }
                        // Site flags in the loaded constraints are only changed when the user may
                        // update RecipeProductionProperty for the parent's site.
                        if (Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(sharedState.ParentFormula.Site,
                            BestmixDomainType.RecipeProductionProperty, "SiteId",
                            sharedState.ParentFormula.SiteId.ToString(),
                            EntityPermission.Update, false, false))
                        {
                            // Collects typed ids of included sub recipes that are the new
                            // sub-recipe. A CloneFromId of 0 means the entry's own Id is compared;
                            // an entry with Id 57 and CloneFromId 12 is compared as 12.
                            var formulaTypedIds = parentFormula.IncludedSubRecipes
                                .Where(x =>
                                {
                                    int formulaId = x.CloneFromId == 0 ? x.Id : x.CloneFromId;
                                    return formulaId == typedId.Id && x.MaterialTypeName == typedId.DomainTypeName;
                                } )
                                .Select(x => x.GetTypedId())
                                .ToHashSet();
                
                            // Within included entries that stand for the main formula itself,
                            // found with the same id rule, every constraint pointing at one of
                            // those typed ids is marked available for the site.
                            parentFormula.IncludedSubRecipes
                                .Where(x =>
                                {
                                    int formulaId = x.CloneFromId == 0 ? x.Id : x.CloneFromId;
                                    int mainFormulaId =  sharedState.ParentFormula.CloneFromId == 0 ? sharedState.ParentFormula.Id : sharedState.ParentFormula.CloneFromId;
                                    return formulaId == mainFormulaId &&  x.MaterialTypeName == sharedState.ParentFormula.MaterialTypeName;
                                } )
                                .ForEach(x =>
                                {
                                        x.MaterialConstraints
                                            .Where(a => formulaTypedIds.Contains(a.MaterialTypedId))
                                            .ForEach(y => { y.AvailableForSite = true; });
                                });
                        }
                        // A linked product master is requested for the sub-recipe; when data comes
                        // back, the timestamp and master id are copied onto the included instance,
                        // and a null result leaves it unchanged.
                        if (_applicationSettings.AutomaticallyCreateProductMaster)
                        {
                            var result1 = await ApiClient.ExecuteTypedFunction<Recipe, RecipeCreateLinkedProductMasterForSubRecipeIfNeededResult>(
                                ApiFunction.RecipeCreateLinkedProductMasterForSubRecipeIfNeeded, new Recipe(), includedSubRecipe as Recipe);

                            if (result1 != null)
                            {
                                includedSubRecipe.Ts = result1.Timestamp;
                                ((Recipe)includedSubRecipe).ActiveProductProductMasterId = result1.ActiveProductProductMasterId;
                            }
                        }
                    }
                }

                // On cancel, the parent is overwritten with the clone from before the server call
                // and the composition is rebuilt; otherwise only the mix columns are reset.
                if (!okIfSubrecipeFrameShown)
                {
                    parentFormula.OverwriteFrom(parentFormulaClone);
                    await _buildComposition();
                }
                else
                {
                    _resetMixColumns();
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Absolute composition is tested first, so it wins over IsPercutual. Inside it, any selected
    /// entry with isChange picks the concentrate setting. Otherwise the key depends on whether the
    /// main formula has the PercentualRecipe subtype. Each branch falls back to a fixed type when
    /// the user setting is missing, and a formula that is neither absolute nor percentual gets
    /// null.
    /// </summary>
    private string? GetDefaultConstraintTypeName(FormulaManageSubRecipesSettings sharedState, Formula mainFormula)
    {
        if (mainFormula.HasAbsoluteComposition)
        {
            // The null-forgiving operator relies on CreateOrUpdateSubRecipe having already checked
            // SelectedMaterials for null and emptiness.
            if (sharedState.SelectedMaterials!.Any(x => x.isChange))
            {

                return UserSettingsService.Data.GetValueForKey(
                           UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name) ??
                       BestmixFormulaMaterialConstraintType.AmountConcentrate.Name;
            }

            // The PercentualRecipe subtype uses the recipe-absolute key; every other subtype uses
            // the ration key.
            var configKey = mainFormula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name ? UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name : UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name;
            return UserSettingsService.Data.GetValueForKey(
                configKey) ?? BestmixFormulaMaterialConstraintType.Absolute.Name;
        }

        if (mainFormula.IsPercentual)
        {
            // Same subtype split as in the absolute case, but with the percentual keys and Amount
            // as the fallback.
            var configKey = mainFormula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name ? UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name : UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name;
            return UserSettingsService.Data.GetValueForKey(
                configKey) ?? BestmixFormulaMaterialConstraintType.Amount.Name;
        }

        return null;
    }

    #endregion

    #endregion

    #region public, static methods

    /// <summary>
    /// Returns true only when the ids collapse to at most one distinct value and none of them is a
    /// product. Example: an empty sequence gives true, two equal non-product ids give true, and two
    /// different ids give false without any product check.
    /// </summary>
    public static bool CheckIfMaterialOnSameLevelAndNotFromProduct(IEnumerable<NorrorelTypedId> parentFormulaTypedIds)
    {
        if (parentFormulaTypedIds.Distinct().Count() <= 1)
        {
            return !parentFormulaTypedIds.Any(x => x.IsProduct());
        }

        return false;
    }

    #endregion

    #region private, static methods

    /// <summary>
    /// All returns true on an empty list, so an empty selection passes this check.
    /// </summary>
    private bool CheckIfOnlyRecipesOrProducts()
    {
        return _selectedMaterials.All(x => x.ParentMaterialTypedId.IsRecipeBase());
    }

    #endregion
}
