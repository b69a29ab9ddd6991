/*
 * Sets up and tears down the recipe edit screen around its entity's lifecycle. After open it
 * creates the workflow command, validator, audit session, change subscriptions, version locks and
 * status combo. Before save the packaging sets can cancel it, and composition remarks are synced.
 * Before close uncommitted pull commands are deleted, handlers detached and version locks
 * released. Change notifications from optimization, equations, material composition and constraint
 * changes all reach FormulaChanged. FormulaChanged forwards them to the compare-recipe dialog when
 * it is shown and then resets the included-ingredient flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel:FormulaEditViewModel<Recipe>,ICanSaveAs
{
    public override async Task OnAfterEntityOpened()
    {
        SavedDomainKey=Entity!.DomainKey;
        if (HasWorkflowAttached)
        {
            this.NotifyOfPropertyChange("WorkflowButtonToken");
            // The ??= keeps the command that already exists, so a second open does not create
            // another one.
            WorkflowButtonCommand ??= CommandBuilder.CreateAsync(OpenWorkflowVisualizationScreen);
        }

        this.NotifyOfPropertyChange(() => HasWorkflowAttached);
        await base.OnAfterEntityOpened();
        // A recipe with a push-pull framework cannot be edited inside a dimension, so the user
        // sees an error and the screen asks to close.
        if (Wds.DimensionId.HasValue && Entity!.PushPullFrameworkId.HasValue)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PushPullFrameworkDimensionNotPossible, BestmixToken.UiLabel_PushPullFramework, MsgBoxButton.OK, MsgBoxImage.Error, false, false, MsgBoxResult.Yes);
            await TryCloseAsync(default(bool?));
        }

        // This is true only when the user may update, the screen is not in view mode, and the
        // recipe was not opened as a multiblend main or sub recipe. It is ANDed with the
        // application setting to decide whether the validator enforces recipe statuses.
        bool result = HasAccessUpdate && !IsViewMode && !FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
        Validator=new RecipeValidator(this, RecipeTemplate, Wds.DataLanguageId, HasFunctionShowPrices, _applicationSettings.UseRecipeStatuses & result);
        if (!IsViewMode)
        {
            // An audit session starts only in edit mode. The task is kept so that OnDeactivated
            // can tell whether there is a session to stop.
            _startAuditSessionTask = _auditSessionHelper.StartRecipeSession([Entity!.Id]);
        }

        // Constraint changes are routed to FormulaChanged. The handler is detached again before a
        // refresh and before close.
        Entity!.ChangeManagement.FormulaChanges.ChangeOccurred += OnConstraintsChanged;
        if (ShouldShowRecipeVersionControl && !IsClosed && RecipeVersionsSwitchState!=null)
        {
            // Sibling versions are locked only when editing outside a dimension view.
            if (!IsViewMode && !IsInDimensionView)
            {
                await LockVersions();
            }

            RecipeVersionsSwitchState.CurrentVersionChanged += OnCurrentRecipeVersionChanged;
            RecipeVersionsSwitchState.VersionsChanged += OnRecipeVersionsChanged;
            await RecipeVersionsSwitchState.SetVersions(null);
            RecipeVersionsSwitchState.SetCurrentVersion(Entity!.Id);
        }

        ShouldShowRecipeStatusControl=EnableRecipeStatusControlDisplay();
        if (ShouldShowRecipeStatusControl)
        {
            RecipeStatusComboFormContext = CreateStatusComboFormContext();
            // Only recipe-status statuses the user may update are loaded, sorted by Sequence. They
            // are then narrowed by the StatusId security property for update, and the entity's
            // current status is preselected.
            ApiFilter f = ApiFilter.ForField("DomainSubTypeName", BestmixStatusType.RecipeStatus.Name);
            List<ListStatus> statuses = ((await ApiClient.GetListObjects<ListStatus>(f, false)).Where((ListStatus x) => x.HasUpdatePermission).OrderBy((ListStatus x) => x.Sequence)).ToList();
            statuses = Permissions.FilterForGivenDomainTypeSecurityProperty(statuses, Entity!.GetMappedDomainType(), "StatusId", EntityPermission.Update, new HashSet<string> { Entity!.PermissionVersionName });
            List<ComboFormItem> items = statuses.Select((ListStatus x) => new ComboFormItem(x.Id, x.ValueOnList, x.DisplayValue, x.SetDefaultVersion)).ToList();
            await RecipeStatusComboFormContext!.SetItems(items, Entity!.StatusId!.Value);
        }

        SetFrameworkViewModel();
        if (HasWorkflowAttached)
        {
            // The workflow is read through the domain object cache and wrapped in a helper bound
            // to this screen.
            Domain.DomainObjects.Workflow l = await SharedBusinessServices!.DomainObjectCache.Cache<Domain.DomainObjects.Workflow>(Entity!.WorkflowId!.Value, true);
            WorkflowHelper = new WorkflowViewModelHelper(this, l);
        }

        await SetWorkflowActions();
    }

    public async Task LockVersions()
    {
        _entityLockHelper = new EntityLockHelper();
        // Locks every version id except the opened one. For example, versions {10, 11, 12} with 11
        // opened lock 10 and 12.
        List<NorrorelTypedId> entityIdsToLock = RecipeVersionsSwitchState!.RecipeVersionIds.Except(new int[1] { Entity!.Id }).Select((int x) => new NorrorelTypedId
        {
            DomainTypeName = DomainType.Name,
            Id = x
        }).ToList();
        LockResultWithViewMode cancelLocking = await _entityLockHelper.CreateLockGroupOrShowMdcWithViewMode(EntityLockActionType.EditingRecipe, entityIdsToLock, this);
        // CloseEditView switches to view mode and then closes. GoToViewMode stays open read-only,
        // EntitiesLocked needs nothing more, and any other value throws.
        switch (cancelLocking)
        {
            case LockResultWithViewMode.CloseEditView:
                // View mode is set on both the view model and its controller.
                IsViewMode=(Controller.IsViewMode=true);
                await TryCloseAsync(default(bool?));
                break;
            case LockResultWithViewMode.GoToViewMode:
                {
                    IsViewMode=(Controller.IsViewMode=true);
                    break;
                }
            case LockResultWithViewMode.EntitiesLocked:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        // The packaging sets can cancel the save, but only when they are the recipe-specific view
        // model. A false result stops the save before remarks are synced or the base runs.
        if (FormulaPackagingSetsViewModel is RecipePackagingSetsViewModel formulaPackagingSetsViewModel && !(await formulaPackagingSetsViewModel.OnBeforeEntitySave()))
        {
            return false;
        }

        // Composition remarks are written into the formula before the base save runs.
        CompositionRemarkHelper.SyncCompositionRemarksInFormula(Entity);
        return await base.OnBeforeEntitySave();
    }

    public override async Task OnBeforeEntityClosed()
    {
        // Pull commands that were never committed are deleted on the server when the screen
        // closes. The list is then cleared so they are not sent again.
        if (Entity!.UncommittedPullCommandIds.IsNotNullOrEmpty())
        {
            await ApiClient.ExecuteFunction(ApiFunction.DeleteFormulaPushPullCommands, Entity, new FunctionArgument().WithIntList(Entity!.UncommittedPullCommandIds));
            Entity!.UncommittedPullCommandIds.Clear();
        }

        Entity!.ChangeManagement.FormulaChanges.ChangeOccurred -= OnConstraintsChanged;
        // Locks exist only if LockVersions ran, which is why the helper is checked for null.
        if (RecipeVersionsSwitchState != null)
        {
            if (_entityLockHelper != null)
            {
                await _entityLockHelper.UnlockEntityGroup();
            }

            RecipeVersionsSwitchState.CurrentVersionChanged -= OnCurrentRecipeVersionChanged;
            RecipeVersionsSwitchState.VersionsChanged -= OnRecipeVersionsChanged;
        }

        await base.OnBeforeEntityClosed();
    }

    public override Task OnBeforeEntityRefreshed()
    {
        // Detaches the constraint handler before the entity is replaced by a refresh, as
        // OnBeforeEntityClosed does on close.
        Entity!.ChangeManagement.FormulaChanges.ChangeOccurred -= OnConstraintsChanged;
        return base.OnBeforeEntityRefreshed();
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();
        if (IsCompareRecipeShown && CompareRecipeDialog != null)
        {
            // The open compare dialog receives the refreshed entity so it compares against current
            // data.
            await CompareRecipeDialog.OnAfterEntityRefreshed(Entity!, Controller.TranslatedEnumHelper!);
        }
    }

    private void OnConstraintsChanged(object? sender, SingleFormulaChanges changes)
    {
        FormulaChanged();
    }

    protected override async void OnMaterialCompositionChanged(object sender, EventArgs args)
    {
        // Allergens and claims are recalculated before the base handler runs. Both are then
        // flagged dirty after the change notification.
        await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, Entity);
        base.OnMaterialCompositionChanged(sender, args);
        FormulaChanged();
        Entity!.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);
        Entity!.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Claims);
    }

    protected override async Task OnAfterOptimized(bool success, OptimizationType optimizationType)
    {
        await base.OnAfterOptimized(success, optimizationType);
        // A failed optimization leaves the formula untouched, so no change is reported.
        if (success)
        {
            FormulaChanged();
        }
    }

    protected override async Task OnAfterEquationsExecuted(bool success)
    {
        await base.OnAfterEquationsExecuted(success);
        if (!success)
        {
            return;
        }

        // After successful equations, claims are refreshed and allergens and claims are flagged
        // dirty.
        FormulaChanged();
        (FormulaClaimsViewModel as IFormulaClaimsViewModel)?.RefreshClaims();
        Entity!.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);
        Entity!.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Claims);
    }

    protected override IEnumerable<Formula> GetRelatedFormulasForEvaluationEquation()
    {
        // The linked active product is evaluated too only if all of these hold: the recipe can use
        // products, the product is not from a reference, its analysis values are dirty, and the
        // user can read it. It then takes the recipe's evaluation equation id; otherwise nothing
        // extra is evaluated.
        if (Entity!.CanUseProduct(SharedBusinessServices!.Context.Permissions) && LinkedActiveProduct != null && !ActiveProductIsFromReference && LinkedActiveProduct.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.AnalysisValues) && Permissions.HasDataPermission(LinkedActiveProduct, EntityPermission.Read))
        {
            LinkedActiveProduct.EvaluationEquationId = Entity!.EvaluationEquationId;
            return [LinkedActiveProduct];
        }

        return Array.Empty<Formula>();
    }

    protected override void OnAfterEvaluationEquationExecuted(FunctionResponse response, Formula formula)
    {
        // After the product evaluates successfully, its analysis is updated from the recipe and
        // the dirty flag is cleared. GetRelatedFormulasForEvaluationEquation then skips it until
        // it becomes dirty again.
        if (formula==LinkedActiveProduct&&response.Success)
        {
            UpdateProductAnalysis(Entity!);
            LinkedActiveProduct.ChangeManagement.FormulaChanges.ClearDirty(SingleFormulaChanges.AnalysisValues);
        }
    }

    public override async Task OnAfterIncludedIngredientEdited(int ingredientId)
    {
        // Set before the base call, so a FormulaChanged raised afterwards passes true to the
        // compare dialog.
        IncludedIngredientEdited=true;
        await base.OnAfterIncludedIngredientEdited(ingredientId);
    }

    public override void FormulaChanged()
    {
        if (IsCompareRecipeShown && CompareRecipeDialog != null)
        {
            CompareRecipeDialog!.OnFormulaChanged(IncludedIngredientEdited);
        }

        // Reset after every notification, so the flag covers only the next change.
        IncludedIngredientEdited=false;
    }

    public override async Task OnDeactivated(bool close)
    {
        // The compare dialog and audit session are closed only when the screen closes, not when it
        // is just deactivated.
        if (close)
        {
            if (IsCompareRecipeShown && CompareRecipeDialog != null)
            {
                await CompareRecipeDialog
                    .TryCloseAsync();
            }

            // Mirrors the start in OnAfterEntityOpened: only screens that started a session have
            // one to stop.
            if (_startAuditSessionTask != null)
            {
                await _auditSessionHelper.StopSession();
            }
        }

        await base.OnDeactivated(close);
    }

    protected override void GetUserSettings()
    {
        // A missing or null setting counts as true, so both equations run automatically by
        // default.
        AutomaticRunEvaluationEquation=UserSettingsService!.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>()??true;
        AutomaticRunFinancialEquation=UserSettingsService!.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>()??true;
    }

    protected override async Task<IEnumerable<ListProductMaster>> GetProductMasters()
    {
        IList<ListProductMaster> productMasters = await ApiClient.GetListObjects<ListProductMaster>();
        // The set holds this recipe's id plus every included sub-recipe id. A product master with
        // a null RecipeId is compared as 0.
        HashSet<int> allRecipeIds = Enumerable.Append(from x in Entity!.IncludedSubRecipes
                                                      select x.Id, Entity!.Id).ToHashSet();
        return productMasters.Where((ListProductMaster x) => allRecipeIds.Contains(x.RecipeId.GetValueOrDefault()));
    }

    public override List<NorrorelFormTemplateSetting> GetPropertySettings()
    {
        // The edit screen uses the template's intermediate screen settings for the recipe domain
        // type.
        return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaFormFieldKey>(RecipeTemplate!.TemplateSettings.IntermediateScreenSettings, BestmixDomainType.Recipe);
    }

    protected override async Task ShowAuditTrail()
    {
        // The audit trail dialog shares this screen's tab manager.
        RecipeAuditTrailViewModel recipeAuditTrailViewModel = new RecipeAuditTrailViewModel(Entity!, Controller.TranslatedEnumHelper!, _swingVisualValueHelper)
        {
            TabManager = base.TabManager
        };
        await DialogProvider!.ShowDialog(recipeAuditTrailViewModel, this);
    }

    protected override async Task ShowFormulaSelections()
    {
        RecipeSelectionsDialogViewModel recipeSelectionsDialogViewModel = new RecipeSelectionsDialogViewModel(Entity!);
        await DialogProvider!.ShowWindow(recipeSelectionsDialogViewModel, true, this);
    }
}
