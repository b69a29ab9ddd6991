/*
 * Drives a wizard page where the user picks an existing formula to copy a source formula into, and
 * for recipes chooses how sub-recipes are handled. OnInitialized reads the FormulaCopyContext from
 * the copy context, decides through a server multilevel check whether the copy-action choice is
 * offered, and maps that choice onto the context's CustomCopyType. For selective copies it also
 * builds a tree of selection items and restores the saved choices. CreateFormContext supplies the
 * form fields, EvaluatePage and OnLeave check locks, selection and copy rules, and
 * CreateAndSetTargetEntity asks the server for the resulting target entity. On deactivation the
 * chosen action and the selection are written back to user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using Newtonsoft.Json;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

/// <summary>
/// Renders with the view of the generic select-entity page instead of a view resolved from this
/// class's own name.
/// </summary>
[UseViewFromAttribute(typeof(Common.SelectEntityToCopyToViewModel<,>))]
public class SelectFormulaToCopyToViewModel<TFormula, TList> :
    Common.SelectEntityToCopyToViewModel<TFormula, TList>, IHasInfoMessage
    where TFormula : Formula
    where TList : class, IListObject
{
    /// <summary>
    /// Used only in EvaluatePage to find lock conflicts on the target formula and its sub-recipes.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Set in OnInitialized by casting CopyContext; the other members read it after that point.
    /// </summary>
    private FormulaCopyContext<TFormula> _formulaCopyContext;
    /// <summary>
    /// Decides whether the copy-action field is added to the form and whether SaveUserSettings
    /// stores the chosen action.
    /// </summary>
    private bool _bestmixCopyToExistingTypeIsVisible;
    private string _bestmixCopyToExistingTypeName;
    private bool _infoMessageCompositionConstraintsIsVisible;
    private bool _infoMessageNutrientConstraintsIsVisible;
    private bool _infoMessageDeclarationSettingsIsVisible;
    private bool _infoMessageListOfIngredientSettingsIsVisible;
    
    /// <summary>
    /// When true, OnLeave skips the CustomerId rule that would otherwise block the copy.
    /// </summary>
    public bool ContainsOnlyCustomerBaseMaterials { get; }

    public FormulaCopyContext<TFormula> FormulaCopyContext
    {
        get => _formulaCopyContext;
        set
        {
            if (Equals(_formulaCopyContext, value))
            {
                return;
            }

            _formulaCopyContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Private and set only in OnInitialized, so nothing outside this class can show or hide the
    /// copy-action field.
    /// </summary>
    private bool BestmixCopyToExistingTypeIsVisible
    {
        get => _bestmixCopyToExistingTypeIsVisible;
        set
        {
            if (_bestmixCopyToExistingTypeIsVisible == value)
            {
                return;
            }

            _bestmixCopyToExistingTypeIsVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the Name of a BestmixCopyToExistingType. Changes made through the form go through
    /// OnCopyToExistingTypeEdited, which turns the name into a CustomCopyType.
    /// </summary>
    public string BestmixCopyToExistingTypeName
    {
        get => _bestmixCopyToExistingTypeName;
        set
        {
            if (string.Equals(_bestmixCopyToExistingTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _bestmixCopyToExistingTypeName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gates the update-sub-recipes option both in the lookup's option list and when a saved choice
    /// is restored in OnInitialized.
    /// </summary>
    public bool HasFunctionPermissionCopyToExistingAndUpdateSubRecipes =>
        Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission
            .RecipeFunction_ActionCopyToExistingRecipeAndUpdateSubRecipes);

    /// <summary>
    /// Each of the four flag setters also raises a change for MessagePanelIsVisible, because that
    /// property is computed and raises nothing itself.
    /// </summary>
    public bool InfoMessageCompositionConstraintsIsVisible
    {
        get => _infoMessageCompositionConstraintsIsVisible;
        set
        {
            if (_infoMessageCompositionConstraintsIsVisible == value)
            {
                return;
            }

            _infoMessageCompositionConstraintsIsVisible = value;
            OnPropertyChanged(() => MessagePanelIsVisible);
            OnPropertyChanged();
        }
    }

    public bool InfoMessageNutrientConstraintsIsVisible
    {
        get => _infoMessageNutrientConstraintsIsVisible;
        set
        {
            if (_infoMessageNutrientConstraintsIsVisible == value)
            {
                return;
            }

            _infoMessageNutrientConstraintsIsVisible = value;
            OnPropertyChanged(() => MessagePanelIsVisible);
            OnPropertyChanged();
        }
    }

    public bool InfoMessageDeclarationSettingsIsVisible
    {
        get => _infoMessageDeclarationSettingsIsVisible;
        set
        {
            if (_infoMessageDeclarationSettingsIsVisible == value)
            {
                return;
            }

            _infoMessageDeclarationSettingsIsVisible = value;
            OnPropertyChanged(() => MessagePanelIsVisible);
            OnPropertyChanged();
        }
    }

    public bool InfoMessageListOfIngredientSettingsIsVisible
    {
        get => _infoMessageListOfIngredientSettingsIsVisible;
        set
        {
            if (_infoMessageListOfIngredientSettingsIsVisible == value)
            {
                return;
            }

            _infoMessageListOfIngredientSettingsIsVisible = value;
            OnPropertyChanged(() => MessagePanelIsVisible);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True as soon as any one of the four info-message flags is set.
    /// </summary>
    public bool MessagePanelIsVisible =>
        InfoMessageCompositionConstraintsIsVisible || 
        InfoMessageNutrientConstraintsIsVisible || 
        InfoMessageDeclarationSettingsIsVisible ||
        InfoMessageListOfIngredientSettingsIsVisible;

    /// <summary>
    /// Stays null unless the copy is selective, and SaveUserSettings uses that null to skip saving
    /// the selection.
    /// </summary>
    private string _selectionUserSettingsKey;

    protected string SelectionUserSettingsKey
    {
        get => _selectionUserSettingsKey;
        set
        {
            if (string.Equals(_selectionUserSettingsKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _selectionUserSettingsKey = value;
            OnPropertyChanged();
        }
    }

    public SelectFormulaToCopyToViewModel(
        CopyContext<TFormula> copyContext,
        ITabManager tabManager,
        Norrorel.Framework.DynamicQueries.NorrorelFilter<TList> entityFilter,
        EntityLockHelper entityLockHelper,
        bool containsOnlyCustomerBaseMaterials) : base(copyContext, tabManager, entityFilter)
    {
        _entityLockHelper = entityLockHelper;
        ContainsOnlyCustomerBaseMaterials = containsOnlyCustomerBaseMaterials;
        // Restores the last saved copy action. When the stored value deserializes to null, Recipe
        // is used.
        this.BestmixCopyToExistingTypeName = ((IUserSettingsVault) this.UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsRecipe_CopyToExistingTypeName.Name).FromJson<string>() ?? BestmixCopyToExistingType.Recipe.Name;
    }

    public override async Task OnInitialized()
    {
        FormulaCopyContext = CopyContext as FormulaCopyContext<TFormula>;
        // The && chain short-circuits, so the server check runs only for a non-selective copy
        // whose source is a ListRecipe. The choice is offered only when FormulaCheckMultilevel
        // then returns false. Its first flag is true only for a recipe-to-ration copy.
        BestmixCopyToExistingTypeIsVisible = !FormulaCopyContext.IsSelectiveCopy &&
                                             FormulaCopyContext.SourceEntity is ListRecipe &&
                                             (await this.ExecuteFunction(ApiFunction.FormulaCheckMultilevel,
                                                 CopyContext.TargetEntity, new FormulaCheckMultiLevelArg(
                                                     CopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation,
                                                     true,
                                                     FormulaCopyContext.SourceEntity.Id), null)).Result.Bool == false;
        // When the field is hidden, the plain Recipe action is forced, so an earlier saved
        // sub-recipe action has no effect.
        if (BestmixCopyToExistingTypeIsVisible == false)
        {
            await OnCopyToExistingTypeEdited(BestmixCopyToExistingType.Recipe.Name);
        }
        else
        {
            // && binds tighter than ||, so this reads as (permission and saved UpdateSubRecipes)
            // or saved ReplaceSubRecipes. A saved RecipeAndReplaceSubRecipes is restored whatever
            // the permission. A saved RecipeAndUpdateSubRecipes without the permission falls back
            // to Recipe.
            if (HasFunctionPermissionCopyToExistingAndUpdateSubRecipes &&
                BestmixCopyToExistingTypeName == BestmixCopyToExistingType.RecipeAndUpdateSubRecipes.Name ||
                BestmixCopyToExistingTypeName == BestmixCopyToExistingType.RecipeAndReplaceSubRecipes.Name)
            {
                await OnCopyToExistingTypeEdited(BestmixCopyToExistingTypeName);
            }
            else
            {
                await OnCopyToExistingTypeEdited(BestmixCopyToExistingType.Recipe.Name);
            }
        }

        // The copy type is settled before base initialization runs.
        await base.OnInitialized();

        if (CopyContext.IsSelectiveCopy)
        {
            IsTreeViewVisible = true;
            SelectiveFormulaCopyHelper<TFormula> formulaCopyHelper = new(this);
            // Recipe-to-ration copies and other selective copies save their selections under
            // separate keys, so one never restores the other's choices.
            SelectionUserSettingsKey =
                CopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation
                    ? UserSettingKey.UserSettingsFormula_SelectiveCopyRecipeToRation.Name
                    : UserSettingKey.UserSettingsFormula_SelectiveCopy.Name;

            // The hierarchy is built for the name of the target entity's mapped domain type.
            FormulaCopyContext.FormulaSelectionItems = formulaCopyHelper
                .CreateHierarchy(FormulaCopyContext, FormulaCopyContext.TargetEntity.GetMappedDomainType().Name, 
                    SelectiveFormulaCopyHelper<TFormula>.FormulaSelectionItemPopulationType.Default);

            // Saved selections are applied before sequencing and building the tree, so the tree
            // opens with the user's previous choices.
            await formulaCopyHelper.ApplyUserSetting(SelectionUserSettingsKey, FormulaCopyContext.FormulaSelectionItems);

            formulaCopyHelper.SetSequence(FormulaCopyContext.FormulaSelectionItems);
            // The tree is fed the items ordered by the DisplaySequence values that SetSequence
            // just assigned.
            GridContext = formulaCopyHelper.CreateTreeViewContext(FormulaCopyContext.FormulaSelectionItems
                .OrderBy(x => x.DisplaySequence), FormulaCopyContext);
            formulaCopyHelper.SetInfoTokenVisibility(FormulaCopyContext.FormulaSelectionItems);
        }
    }

    public override async Task<INorrorelFormContext> CreateFormContext()
    {
        var formContext = new NorrorelFormContext<SelectFormulaToCopyToViewModel<TFormula, TList>>(null);
    
        // Hämtar entiteter beroende på kopieringstyp
        var entities = CopyContext.CustomCopyType switch
        {
            CustomCopyType.CopyRecipeToRation => await GetFilteredEntitiesForCopyToRation(),
            CustomCopyType.CopyFromEntity => await GetFilteredEntitiesForCopyFromEntity(),
            _ => await GetFilteredEntities()
        };

        // Required lookup for the target entity, offering the list chosen above. Picking an entity
        // calls OnEntitySelected.
        formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.UiLabel_EntityToCopyTo.WithParams(DomainType.TranslateToken.TokenTranslatedValue), 
            x => x.SelectedEntity, entities, EntityFilter, null, OnEntitySelected)
            .WithIsRequired(true).WithDisplayWidth(DisplayWidth.Form);
    
        // The option list passed in depends on
        // HasFunctionPermissionCopyToExistingAndUpdateSubRecipes, so users without it are not
        // offered update-sub-recipes.
        if (BestmixCopyToExistingTypeIsVisible)
        {
            formContext.AddFieldEnumLookup(BestmixToken.UiLabel_CopyAction, x => x.BestmixCopyToExistingTypeName,
                BestmixCopyToExistingType.GetAllWithPermission(HasFunctionPermissionCopyToExistingAndUpdateSubRecipes, true), OnCopyToExistingTypeEdited, DisplayWidth.Field300);
        }

        // Field bindings such as x => x.SelectedEntity resolve against this view model.
        formContext.DynamicEntity = () => this;
        return formContext;
    }

    /// <summary>
    /// Maps an action name to the context's CustomCopyType. Recipe keeps CopyRecipeToRation and
    /// otherwise sets CopyFormulaToFormula. Any name without a case throws NotImplementedException.
    /// The awaited completed task only gives the method the async shape the lookup callback needs.
    /// </summary>
    private async Task OnCopyToExistingTypeEdited(string copyToExistingTypeName)
    {
        BestmixCopyToExistingTypeName = copyToExistingTypeName;
        switch (BestmixCopyToExistingTypeName)
        {
            case nameof(BestmixCopyToExistingType.Recipe):
                if (FormulaCopyContext.CustomCopyType != CustomCopyType.CopyRecipeToRation)
                {
                    this.FormulaCopyContext.CustomCopyType = CustomCopyType.CopyFormulaToFormula;
                }

                break;
            case nameof(BestmixCopyToExistingType.RecipeAndReplaceSubRecipes):
                this.FormulaCopyContext.CustomCopyType =
                    CustomCopyType.CopyClusterToExisting;
                break;
            case nameof(BestmixCopyToExistingType.RecipeAndUpdateSubRecipes):
                this.FormulaCopyContext.CustomCopyType =
                    CustomCopyType.RecipeCopyToExistingWithUpdatingSubRecipes;
                break;
            default:
                throw new NotImplementedException("Type " + copyToExistingTypeName + " is not expected did you forget to extend it?");
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Takes one of three paths. Selective copies merge the chosen items on the server. A
    /// non-selective recipe-to-ration copy builds from the selected ration's working copy.
    /// Everything else uses the base behaviour.
    /// </summary>
    public override async Task CreateAndSetTargetEntity()
    {
        if (FormulaCopyContext?.IsSelectiveCopy ?? false)
        {
            // Carries the source id, the selected target id and the selection items. It is shared
            // by both selective branches.
            var selectiveCopyArg = new FormulaSelectiveCopyArg(CopyContext.SourceEntity.Id, SelectedEntity.Id,
                FormulaCopyContext.FormulaSelectionItems, false);

            if (FormulaCopyContext?.CustomCopyType == CustomCopyType.CopyRecipeToRation)
            {
                // Resets the target to the backup first. The ration-specific values are then
                // applied through the shared function, and the selection items are enriched,
                // before the server call.
                CopyContext.TargetEntity.OverwriteFrom(CopyContext.BackupEntity);
                await ExecuteSharedFunction(SharedFunction.SetValuesWhenCopyToRation, CopyContext.TargetEntity);
                SelectiveFormulaCopyHelper<TFormula>.EnrichCopyArgumentForCopyRecipeToRation(
                    FormulaCopyContext.FormulaSelectionItems);
                var copyResponse = await this.ExecuteFunction(ApiFunction.CopyRecipeToRationSelectiveToExisting,
                    FormulaCopyContext.TargetEntity, selectiveCopyArg);
                FormulaCopyContext.TargetEntity = copyResponse.Result.Json.FromJson<TFormula>();
            }
            else
            {
                // The non-ration selective call sends a fresh instance of the page's domain object
                // type instead of the current target. The target is then replaced from the JSON
                // response.
                var copyResponse = await this.ExecuteFunction(ApiFunction.FormulaCopySelectiveToExisting,
                    Activator.CreateInstance(DomainType.DomainObjectType) as IDomainObject, selectiveCopyArg);
                FormulaCopyContext.TargetEntity = copyResponse.Result.Json.FromJson<TFormula>();
            }

            // Built after the target has been replaced, so the copy argument refers to the entity
            // returned by the server.
            FormulaCopyContext.CopyArgument = CreateCopyArgument();
        }
        else if (FormulaCopyContext?.IsSelectiveCopy == false &&
                 FormulaCopyContext?.CustomCopyType == CustomCopyType.CopyRecipeToRation)
        {
            // Copies the selected ration from its working copy, then applies that ration's
            // template. A null TemplateId is sent as 0.
            var copyFromWorkingCopyArg = new CreateCopyFromWorkingCopyArg(SelectedEntity.Id, true, false, false);
            var copyResponse = await this.ExecuteFunction(NorrorelApiFunction.CreateCopyFromWorkingCopy,
                FormulaCopyContext.TargetEntity, copyFromWorkingCopyArg);
            FormulaCopyContext.TargetEntity = copyResponse.Result.Json.FromJson<TFormula>();
            var arg = new FormulaSetTemplateArg((SelectedEntity as ListRation).TemplateId ?? 0, true);
            await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetTemplate, FormulaCopyContext.TargetEntity, arg);
        }
        else
        {
            await base.CreateAndSetTargetEntity();
        }
    }


    /// <summary>
    /// Runs the checks in order, and any failure returns false so the wizard stays on this page.
    /// Only when all pass does the base decide.
    /// </summary>
    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        if (SelectedEntity != null && FormulaCopyContext.CustomCopyType == CustomCopyType.CopyClusterToExisting)
        {
            FormulaCopyClusterToExistingArg arg;
            arg = new FormulaCopyClusterToExistingArg(FormulaCopyContext.SourceEntity.Id, SelectedEntity.Id);

            // A new Recipe serves as the entity for the cluster validation call. Only the source
            // and target ids in the argument identify the formulas.
            var validateCopyClustertToExistingResult = await this.ExecuteFunction(ApiFunction.FormulaValidateCopyClusterToExisting, new Recipe(), arg);
            if (validateCopyClustertToExistingResult.Result.Json.FromJson<FormulaValidateCopyClusterToExistingResult>().ValidationFailed)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotCopyBecauseTheRecipesDoNotContainTheSameSubRecipesOnTheSameLevel,
                    BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural));
                return false;
            }
        }

        // Blocks when the source's CustomerId is not -1 but the selected target's is, unless
        // ContainsOnlyCustomerBaseMaterials is set. This failure goes to Errors instead of a
        // message box.
        if (SelectedEntity != null && ((IHasCustomerId)FormulaCopyContext.SourceEntity).CustomerId != -1 && ((IHasCustomerId)SelectedEntity).CustomerId == -1 && !this.ContainsOnlyCustomerBaseMaterials)
        {
            this.Errors.Add(BestmixToken.ErrMsg_YouCannotCopyARecipeWithCustomerSpecificItemsToAGeneralRecipe);
            return false;
        }

        // Applies only to recipe-to-ration copies with OtherCompositionConstraints selected. The
        // copy is refused when the target holds any non-ingredient material, or when the
        // multilevel check returns false. The server check runs only if the composition test
        // passed.
        if ((SelectedEntity != null && FormulaCopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation && FormulaCopyContext.FormulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.OtherCompositionConstraints.Name)?.IsSelected == true) && 
            (((Formula)FormulaCopyContext.TargetEntity).Composition.Any(x => x.MaterialTypeName != BestmixDomainType.Ingredient.Name) ||
            ((await this.ExecuteFunction(ApiFunction.FormulaCheckMultilevel, FormulaCopyContext.TargetEntity, new FormulaCheckMultiLevelArg(true, false, FormulaCopyContext.SourceEntity.Id), null)).Result.Bool == false)))
        {
            this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlyCopyASingleLevelRecipe, BestmixToken.UiLabel_Copy);
            return false;
        }

        return await base.OnLeave(direction);
    }

    public override async Task OnDeactivated(bool close)
    {
        // Settings are saved on every deactivation, closing or not, after the base has run.
        await base.OnDeactivated(close);
        SaveUserSettings();
    }

    private void SaveUserSettings()
    {
        // Tuples compare by value, so duplicate (Id, IsSelected) pairs collapse into one entry.
        HashSet<Tuple<int, bool?>> userSettingValues = new();

        // A null item list saves an empty list rather than throwing.
        foreach (FormulaSelectionItem item in FormulaCopyContext.FormulaSelectionItems ?? Enumerable.Empty<FormulaSelectionItem>())
        {
            userSettingValues.Add(new Tuple<int, bool?>(item.Id, item.IsSelected));
        }

        if (BestmixCopyToExistingTypeIsVisible)
        {
            ((IUserSettingsVault) this.UserSettingsService.Data).SetValueForKey(UserSettingKey.UserSettingsRecipe_CopyToExistingTypeName.Name, BestmixCopyToExistingTypeName.ToJson());
        }
        // For non-selective copies the key is null and no selection is stored.
        if (SelectionUserSettingsKey != null)
        {
            ((IUserSettingsVault) this.UserSettingsService.Data).SetValueForKey(SelectionUserSettingsKey, userSettingValues.ToList().ToJson());
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        // An uninitialized page fails before Errors is cleared, so earlier errors remain visible.
        if (!await base.EvaluatePage() || !this.IsInitialized)
        {
            return false;
        }
        // Clearing here also removes any error that OnLeave added earlier.
        Errors.Clear();
        if(CopyContext.TargetEntity is Formula targetFormula)
        {
            // The lock list starts with the target's own typed id, then adds its sub-recipe ids.
            // The helper hydrates the list before conflicts are checked.
            var recipeDimensionsToLock = new List<NorrorelTypedId>{ ((DomainObject)targetFormula).GetTypedId() };
            recipeDimensionsToLock.AddRange(targetFormula.GetSubRecipeIdsToLock(false));
            _entityLockHelper.HydrateRecipeDimensionsToLock(targetFormula, recipeDimensionsToLock);
            if (await _entityLockHelper.CheckForLockConflicts(EntityLockActionType.CopyingItems, recipeDimensionsToLock, this))
            {
                // Recipes get the recipe-locked label, and any other formula gets the
                // ration-locked label.
                Errors.Add(targetFormula is Recipe ? BestmixToken.UILabel_RecipeIsLocked : BestmixToken.UILabel_RationIsLocked);
            }
        }
        if (FormulaCopyContext.IsSelectiveCopy)
        {
            // An item whose IsSelected is null counts as not selected.
            if (!FormulaCopyContext.FormulaSelectionItems.Any(x => x.IsSelected.GetValueOrDefault()))
            {
                Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            }
        }

        // The page is valid only when no lock or selection error was collected.
        return !Errors.Any();
    }

    /// <summary>
    /// Combines the current target, the selection items and the copy type. It is called only after
    /// the server has returned the new target.
    /// </summary>
    private ICopyArgument CreateCopyArgument()
    {
        return CopyFormulaArgument.CreateCopyToExistingSelectiveArgument(
            FormulaCopyContext.TargetEntity, FormulaCopyContext.FormulaSelectionItems, FormulaCopyContext.CustomCopyType);
    }
}
