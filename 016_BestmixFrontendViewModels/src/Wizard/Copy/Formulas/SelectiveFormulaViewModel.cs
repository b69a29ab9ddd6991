/*
 * Lets the user choose which parts of a formula are copied into the target entity, validates that
 * choice and applies it to the target. OnInitialized builds the selection items through
 * SelectiveFormulaCopyHelper, restores saved choices, orders them and binds them to a tree grid
 * whose selection changes are reported to the wizard. EvaluatePage checks the choice against the
 * copy type and entity locks. OnLeave clears the target's data for each unselected part and flags
 * the target for refresh. OnDeactivated saves the choices under a key that depends on the copy
 * type. All steps share FormulaCopyContext.FormulaSelectionItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

/// <summary>
/// Wizard page for one formula type; TFormula fixes the FormulaCopyContext it works on.
/// </summary>
public class SelectiveFormulaViewModel<TFormula> : WizardPageViewModelBase, Interfaces.IHasInfoMessage
    where TFormula : Formula, IDomainObject
{
    /// <summary>
    /// Created once in the constructor and used only by EvaluatePage to find sub-recipe locks.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;
    private FormulaCopyContext<TFormula> _formulaCopyContext;

    public FormulaCopyContext<TFormula> FormulaCopyContext
    {
        get => _formulaCopyContext;
        set
        {
            // Skips the change notification when the same context is assigned again.
            if (Equals(_formulaCopyContext, value)) return;
            _formulaCopyContext = value;
            OnPropertyChanged(nameof(FormulaCopyContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Selection;

    private INorrorelGridContext _gridContext;

    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    private bool _infoMessageCompositionConstraintsIsVisible;
    private bool _infoMessageNutrientConstraintsIsVisible;
    private bool _infoMessageDeclarationSettingsIsVisible;
    private bool _infoMessageListOfIngredientSettingsIsVisible;

    public bool InfoMessageCompositionConstraintsIsVisible
    {
        get => _infoMessageCompositionConstraintsIsVisible;
        set
        {
            if (_infoMessageCompositionConstraintsIsVisible == value) return;
            _infoMessageCompositionConstraintsIsVisible = value;
            // MessagePanelIsVisible has no setter and is derived from the four flags, so each flag
            // setter raises its change as well; without it a binding to the panel would not
            // refresh.
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageCompositionConstraintsIsVisible));
        }
    }

    public bool InfoMessageNutrientConstraintsIsVisible
    {
        get => _infoMessageNutrientConstraintsIsVisible;
        set
        {
            if (_infoMessageNutrientConstraintsIsVisible == value) return;
            _infoMessageNutrientConstraintsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageNutrientConstraintsIsVisible));
        }
    }

    public bool InfoMessageDeclarationSettingsIsVisible
    {
        get => _infoMessageDeclarationSettingsIsVisible;
        set
        {
            if (_infoMessageDeclarationSettingsIsVisible == value) return;
            _infoMessageDeclarationSettingsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageDeclarationSettingsIsVisible));
        }
    }

    public bool InfoMessageListOfIngredientSettingsIsVisible
    {
        get => _infoMessageListOfIngredientSettingsIsVisible;
        set
        {
            if (_infoMessageListOfIngredientSettingsIsVisible == value) return;
            _infoMessageListOfIngredientSettingsIsVisible = value;
            OnPropertyChanged(nameof(MessagePanelIsVisible));
            OnPropertyChanged(nameof(InfoMessageListOfIngredientSettingsIsVisible));
        }
    }

    /// <summary>
    /// True when at least one of the four info messages is shown.
    /// </summary>
    public bool MessagePanelIsVisible =>
        this.InfoMessageCompositionConstraintsIsVisible || this.InfoMessageNutrientConstraintsIsVisible ||
        this.InfoMessageDeclarationSettingsIsVisible || this.InfoMessageListOfIngredientSettingsIsVisible;

    /// <summary>
    /// Set in OnInitialized; the same key is used to load the choices there and to save them in
    /// SaveUserSettings.
    /// </summary>
    private string _selectionUserSettingsKey;

    protected string SelectionUserSettingsKey
    {
        get => _selectionUserSettingsKey;
        set
        {
            // Ordinal comparison, so keys differing only in case count as different and raise a
            // change.
            if (string.Equals(_selectionUserSettingsKey, value, System.StringComparison.Ordinal)) return;
            _selectionUserSettingsKey = value;
            OnPropertyChanged(nameof(SelectionUserSettingsKey));
        }
    }

    public SelectiveFormulaViewModel(FormulaCopyContext<TFormula> copyContext)
    {
        Header = BestmixToken.UILabel_ItemSelection;
        this.FormulaCopyContext = copyContext;
        _entityLockHelper = new EntityLockHelper();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        SelectiveFormulaCopyHelper<TFormula> selectiveFormulaCopyHelper = new SelectiveFormulaCopyHelper<TFormula>(this);
        // Copying a recipe to a ration uses its own key, so its saved choices are kept apart from
        // those of every other copy type.
        SelectionUserSettingsKey = FormulaCopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation
            ? Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsFormula_SelectiveCopyRecipeToRation.Name
            : Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsFormula_SelectiveCopy.Name;
        // The hierarchy must exist before the next steps, since ApplyUserSetting, SetSequence and
        // SetInfoTokenVisibility all work on these items.
        FormulaCopyContext.FormulaSelectionItems = selectiveFormulaCopyHelper.CreateHierarchy(
            this.FormulaCopyContext,
            FormulaCopyContext.TargetEntity.GetMappedDomainType().Name,
            SelectiveFormulaCopyHelper<TFormula>.FormulaSelectionItemPopulationType.Default);
        await selectiveFormulaCopyHelper.ApplyUserSetting(SelectionUserSettingsKey,
            FormulaCopyContext.FormulaSelectionItems);
        selectiveFormulaCopyHelper.SetSequence(FormulaCopyContext.FormulaSelectionItems);
        // Sorts by DisplaySequence, which SetSequence has just assigned, so the order of these
        // calls matters.
        this.GridContext = selectiveFormulaCopyHelper.CreateTreeViewContext(
            FormulaCopyContext.FormulaSelectionItems
                .OrderBy(x => x.DisplaySequence),
            FormulaCopyContext, SelectionChangedHandler);
        selectiveFormulaCopyHelper.SetInfoTokenVisibility(FormulaCopyContext.FormulaSelectionItems);
    }

    /// <summary>
    /// Runs on each selection change in the grid so the wizard re-evaluates its pending changes.
    /// </summary>
    private async Task SelectionChangedHandler()
    {
        await this.Wizard.TriggerPendingChanges();
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        // Saves on every deactivation, whether the page is closed or only left.
        SaveUserSettings();
    }

    private void SaveUserSettings()
    {
        // Tuple compares by value, so items with equal Id and IsSelected are stored once; for
        // example (5, true) twice gives one entry, while (5, true) and (5, false) are both kept.
        // The set is saved as a JSON list.
        HashSet<Tuple<int, bool?>> toSave = new();
        foreach (FormulaSelectionItem item in FormulaCopyContext.FormulaSelectionItems)
        {
            toSave.Add(new Tuple<int, bool?>(item.Id, item.IsSelected));
        }

        UserSettingsService.Data.SetValueForKey(SelectionUserSettingsKey, toSave.ToList().ToJson());
    }

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // A page that was never initialized has no selection items, so it passes without checks.
        if (IsInitialized is false)
        {
            return true;
        }

        // A null IsSelected counts as not copied; First throws if no composition constraints item
        // exists.
        bool compositionWillBeCopied =
            FormulaCopyContext.FormulaSelectionItems.First(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.OtherCompositionConstraints.Name).IsSelected ??
            false;

        // For a recipe-to-ration copy that includes composition, the target must be single level:
        // any non-ingredient material rejects it at once, and only when all are ingredients is
        // FormulaCheckMultilevel called, with false rejecting it. The rejection shows a message
        // box and returns false without adding to Errors.
        if (FormulaCopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation && compositionWillBeCopied &&
            (FormulaCopyContext.TargetEntity.Composition.Any(x =>
                 x.MaterialTypeName != BestmixDomainType.Ingredient.Name)
             || (await this.ExecuteFunction(ApiFunction.FormulaCheckMultilevel, FormulaCopyContext.TargetEntity,
                     (FunctionArgument)new FormulaCheckMultiLevelArg(true, false, FormulaCopyContext.SourceEntity.Id)))
             .Result.Bool is false))
        {
            this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlyCopyASingleLevelRecipe,
                BestmixToken.UiLabel_Copy, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Information, false, false,
                Norrorel.Framework.Frontend.Enums.MsgBoxResult.Yes);
            return false;
        }

        // IsSelected != true treats both null and false as unselected, so all items being null
        // also fails.
        if (FormulaCopyContext.FormulaSelectionItems.All(x => x.IsSelected != true))
        {
            Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            return false;
        }

        if (compositionWillBeCopied)
        {
            // Lock conflicts are checked only when composition is copied, the target is a Formula
            // and the copy does not go to a template.
            if (FormulaCopyContext.TargetEntity is Formula targetFormula &&
                FormulaCopyContext.CustomCopyType != CustomCopyType.ToTemplate)
            {
                List<NorrorelTypedId> subRecipeIdsToLock = targetFormula.GetSubRecipeIdsToLock().ToList();
                // Adds the recipe dimensions to the list before the conflict check, so those
                // entities are checked as well.
                this._entityLockHelper.HydrateRecipeDimensionsToLock(targetFormula, subRecipeIdsToLock);
                if (await _entityLockHelper.CheckForLockConflicts(EntityLockActionType.CopyingItems,
                        subRecipeIdsToLock, this))
                {
                    // The message depends on whether the target is a Recipe; any other Formula
                    // gets the ration message.
                    Errors.Add(targetFormula is Recipe ? BestmixToken.UILabel_RecipeIsLocked :
                        BestmixToken.UILabel_RationIsLocked);
                }
            }
        }

        // Passes only when neither the selection check nor the lock check added an error.
        return !Errors.Any();
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        await base.OnLeave(direction);
        //Apply changes to the target entity
        if (FormulaCopyContext.FormulaSelectionItems.First(
                x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.GeneralData.Name).IsSelected is false)
        {
            //General Data properties should be reset to their default values.
            bool keepExternalRecipeData = FormulaCopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific &&
                                          FormulaCopyContext.CustomCopyType != CustomCopyType.CopyRecipeToRation
                ? true
                : false;
            // keepExternalRecipeData is true only for CopyToNewCustomerSpecific when the copy is
            // not recipe-to-ration; the flag is passed to FormulaClearGeneralData.
            await this.ExecuteFunction(ApiFunction.FormulaClearGeneralData,
                FormulaCopyContext.TargetEntity,
                new FunctionArgument().WithBool(keepExternalRecipeData));
        }

        // First throws if the Descriptions item is missing; the cast assumes the target derives
        // from DomainObjectWithCodeDesc.
        if (FormulaCopyContext.FormulaSelectionItems.First(
                x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Descriptions.Name).IsSelected is false)
        {
            //Descriptions -> Description and ExtendedDescription properties should be reset.
            FormulaCopyContext.TargetEntity.Description = new MultiLanguageText();
            ((DomainObjectWithCodeDesc)FormulaCopyContext.TargetEntity).ExtendedDescription =
                new MultiLanguageText();
        }

        // A null IsSelected does not match "is false", so the memo is kept; the same holds for
        // every "is false" check here.
        if (FormulaCopyContext.FormulaSelectionItems.First(
                x => x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Memo.Name).IsSelected is false)
        {
            //Memo should be reset
            ((Formula)FormulaCopyContext.TargetEntity).Memo = null;
        }

        // Settings and Library are looked up with FirstOrDefault, so a missing item skips the
        // reset, whereas the other items use First and throw when missing.
        FormulaSelectionItem? settingsed = FormulaCopyContext.FormulaSelectionItems.FirstOrDefault(x =>
            x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Settings.Name);
        if (settingsed is not null && settingsed.IsSelected is false)
        {
            //Settings should be reset to their default values
            await this.ExecuteSharedFunction(SharedFunction.FormulaClearSettings,
                FormulaCopyContext.TargetEntity, new FunctionArgument());
        }


        // Recipe-to-ration always clears input result parameters with true, whatever is selected.
        // Otherwise, input result parameters selected without reference values clears with false;
        // input result parameters unselected clears with true; both selected, or a null state,
        // clears nothing.
        if (FormulaCopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation)
        {
            await this.ExecuteSharedFunction(SharedFunction.FormulaClearInputResultParameters,
                FormulaCopyContext.TargetEntity, new FunctionArgument().WithBool(true));
        }
        else if (FormulaCopyContext.FormulaSelectionItems.First(
                     x => x.FormulaSelectionItemName ==
                          BestmixFormulaSelectionItem.InputResultParameters.Name).IsSelected is true &&
                 FormulaCopyContext.FormulaSelectionItems.First(x => x.FormulaSelectionItemName
                                                                     == BestmixFormulaSelectionItem.ReferenceValues
                                                                         .Name).IsSelected is false)
        {
            await this.ExecuteSharedFunction(SharedFunction.FormulaClearInputResultParameters,
                FormulaCopyContext.TargetEntity, new FunctionArgument().WithBool(false));
        }
        else if (FormulaCopyContext.FormulaSelectionItems.First(x => x.FormulaSelectionItemName ==
                                                                     BestmixFormulaSelectionItem.InputResultParameters
                                                                         .Name).IsSelected is false)
        {
            await this.ExecuteSharedFunction(SharedFunction.FormulaClearInputResultParameters,
                FormulaCopyContext.TargetEntity, new FunctionArgument().WithBool(true));
        }

        // Same optional lookup as Settings: no Library item means no reset.
        FormulaSelectionItem? library = FormulaCopyContext.FormulaSelectionItems.FirstOrDefault(x =>
            x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Library.Name);
        if (library is not null && library.IsSelected is false)
        {
            //Library values should be reset
            await this.ExecuteSharedFunction(SharedFunction.FormulaClearLibraryValues,
                FormulaCopyContext.TargetEntity, new FunctionArgument());
        }

        //Force a refresh and recalculation on the target entity when this page is left. (since it could be a copy from one entity to the currently selected one)
        FormulaCopyContext.RefreshTargetEntity = true;
        // Returns true in every case, after each reset above has been awaited and the refresh flag
        // has been set.
        return true;
    }
}
