/*
 * Edits one recipe of a multiblend project in a dialog that reuses the formula edit view. The
 * constructor stores the recipe prepared by the caller, the multiblend and the parent helper. It
 * builds a controller whose lock strategy uses the parent's locking group task. OnViewLoaded opens
 * the prepared recipe, and Save copies the edited entity back into that same object instead of
 * persisting it. For a copied recipe, SaveAndClose adds the recipe to the multiblend and marks the
 * solution phase dirty before the base close runs. Integer, limit and swing settings come from the
 * multiblend, so project settings decide how the recipe is optimized.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjectInterfaces;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

[UseViewFrom(typeof(FormulaEditViewModel<>))]
public sealed class RecipeMultiblendRecipeEditDialogViewModel : RecipeEditViewModel
{
    /// <summary>
    /// Caller's recipe instance: it is opened on load and overwritten on Save, so the caller sees
    /// the edits through this same reference.
    /// </summary>
    private readonly Recipe _initializedRecipe;
    private readonly RecipeMultiblend _multiblend;
    private readonly RecipeMultiblendViewModelHelper _parentViewModelHelper;
    /// <summary>
    /// Blocks a second Save while the overwrite runs; it is reset right after the copy so later
    /// saves proceed.
    /// </summary>
    private bool _alreadyConfirmed;
    private readonly int? _nutrientSelectionTableIdOverride;

    public RecipeMultiblendRecipeEditDialogViewModel(RecipeTemplate template,
                                                     Recipe initializedRecipe,
                                                     FormulaOpenedFrom formulaOpenedFrom,
                                                     RecipeMultiblend multiblend,
                                                     RecipeMultiblendViewModelHelper parentViewModelHelper,
                                                     int? nutrientSelectionTableIdOverride,
                                                     List<int> recipeVersionIds) : base(formulaOpenedFrom)
    {
        _initializedRecipe = initializedRecipe;
        _multiblend = multiblend;
        _parentViewModelHelper = parentViewModelHelper;
        _nutrientSelectionTableIdOverride = nutrientSelectionTableIdOverride;
        
        // Window size setting for included recipes, created at 800 by 600 when none exists yet.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.Multiblend_Edit_IncludedRecipe, 800, 600);

        // Building the controller also creates _entityLockHelper, which is tied to the parent's
        // locking group task, so this must run in the constructor before any lock is taken.
        Controller = CreateFormulaOpenedFromMultiblendController(
            this,
            template,
            BestmixUserSettingCategory.Recipe);

        if (ShouldShowRecipeVersionControl)
        {
            // Version ids are applied only when version control is shown; otherwise the list is
            // ignored.
            RecipeVersionsSwitchState.RecipeVersionIds = recipeVersionIds;
        }
    }

    /// <summary>
    /// Integer restrictions follow the multiblend project's flag, not the recipe's own setting.
    /// </summary>
    protected override bool ApplyIntegerConstraints
    {
        get
        {
            return _multiblend.UseLocalIntegerRestrictions;
        }
    }
    
    protected override bool ApplyLocalLowerUpperLimits
    {
        get
        {
            return _multiblend.UseLocalLowerUpperLimits;
        }
    }

    /// <summary>
    /// Entity is null before a recipe is opened, so null is passed as the formula's own swing
    /// setting until then.
    /// </summary>
    protected override bool? ApplySwingConstraintsOverride
    {
        get
        {
            //If applyswingconstraints is set for the multiblend project, this overrides the useconstraints setting in the formula
            return BestmixApplySwingConstraintsSetting.ApplySwingConstraintsToFormula(_multiblend.ApplySwingConstraintsSettingName, Entity?.SwingUseConstraints);
        }
    }

    /// <summary>
    /// The two flags give four labels. For example, integer constraints off with the swing warning
    /// shown gives the label naming both as left out, and both flags favourable give the plain
    /// label.
    /// </summary>
    protected override NorrorelTranslateToken GetOptimizeToken()
    {
        if (!OptimizeWithIntegerConstraints && ShowSwingOptimizeWarning)
        {
            return BestmixToken.Button_OptimizeRecipeWithoutIntegerAndSwingConstraints;
        }

        if (!OptimizeWithIntegerConstraints && !ShowSwingOptimizeWarning)
        {
            return BestmixToken.Button_OptimizeRecipeWithoutIntegerConstraints;
        }

        if (OptimizeWithIntegerConstraints && ShowSwingOptimizeWarning)
        {
            return BestmixToken.Button_OptimizeRecipeWithoutSwingConstraints;
        }

        return BestmixToken.Button_OptimizeRecipe;
    }

    public override Task OnViewLoaded()
    {
        return OpenEntity(_initializedRecipe);
    }

    /// <summary>
    /// Always true and never calls confirmAction or denyAction, so closing does not prompt.
    /// </summary>
    public override Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
    {
        //The data is copied into the initialized recipe in the save method.
        return Task.FromResult(true);
    }

    public override Task<bool> Save()
    {
        // On validation errors the failure message is shown and false is returned, leaving
        // _initializedRecipe untouched.
        if (HasValidationErrors)
        {
            ShowSaveFailedMessage(Entity, null);
            return Task.FromResult(false);
        }

        if (_alreadyConfirmed)
        {
            return Task.FromResult(false);
        }

        _alreadyConfirmed = true;

        // Copies the dialog's entity into the caller's recipe; nothing is written to storage here.
        _initializedRecipe.OverwriteFrom(Entity, false);

        _alreadyConfirmed = false;

        return Task.FromResult(true);
    }

    public override async Task SaveAndClose()
    {
        // The closing scope covers both adding the copy to the project and the base close.
        using (ClosingTracker.BeginClosing())
        {
            // Only for a recipe opened as a copy: its id is passed as a one-item list to the
            // add-recipes function, then the parent's solution phase is marked dirty.
            if (FormulaOpenedFrom == Enums.FormulaOpenedFrom.Copy)
            {
                await ExecuteSharedFunction(SharedFunction.RecipeMultiblendAddRecipes,
                    _multiblend,
                    new FunctionArgument().WithIntList([Entity.Id]));

                _parentViewModelHelper.ChangeManagement.ProjectPhase.MakeDirty(FormulaProjectPhase.Solution);
            }

            await base.SaveAndClose();
        }
    }

    private FormulaEditController CreateFormulaOpenedFromMultiblendController(
        IFormulaEditViewModel viewModel,
        IFormulaTemplate template,
        NorrorelUserSettingCategory userSettingCategory)
    {
        // The cast throws unless viewModel derives from ViewModelBase; here it is always this
        // instance.
        var viewModelBase = (ViewModelBase)viewModel;

        var ingredientOverlayDescriptionsForCustomerHelper = new GetIngredientOverlayDescriptionsForCustomerHelper(viewModelBase);

        _entityLockHelper = new EntityLockHelper();
        // The lock helper takes the parent's locking group id task, so locks for this recipe use
        // the same group as the project.
        _entityLockHelper.TransferLockGroupIdTask(_parentViewModelHelper.LockingGroupIdTask);

        return new FormulaEditController(viewModel,
                                         template,
                                         userSettingCategory,
                                         viewModelBase,
                                         ingredientOverlayDescriptionsForCustomerHelper)
        {
            FormulaEditLockStrategy = new RecipeMultiblendEditLockStrategy(_entityLockHelper)
        };
    }

    protected override async Task OnAfterOptimized(bool success, OptimizationType optimizationType)
    {
        await base.OnAfterOptimized(success, optimizationType);

        // Runs after every optimization, whether or not it succeeded, and records the recipe id in
        // the parent's collection.
        _parentViewModelHelper.RecipeIdsOptimizedAsSingleblend.Add(Entity.Id);
    }

    public override FormulaCompositionViewModel<Recipe> GetFormulaCompositionViewModel(ISharedFormula sharedFormula)
    {
        // Passes the nutrient selection override through unchanged; null means no override.
        return new RecipeCompositionViewModel(Controller,
                                              sharedFormula,
                                              FormulaOpenedFrom,
                                              RecipeSwingHelper,
                                              _parentViewModelHelper,
                                              _nutrientSelectionTableIdOverride);
    }

    public override FormulaParameterViewModel<Recipe> GetFormulaParameterViewModel()
    {
        // Swing constraints here come from the project template's setting name.
        // ApplySwingConstraintsOverride instead combines the multiblend's setting with the
        // recipe's own value.
        return new RecipeParameterViewModel(Controller,
                                            this,
                                            RecipeSwingHelper,
                                            BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_parentViewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName),
                                            new BestmixSharedBusinessServices(SharedBusinessServices));
    }
}
