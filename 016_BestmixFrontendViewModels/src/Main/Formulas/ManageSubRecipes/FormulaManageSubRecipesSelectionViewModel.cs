/*
 * A wizard page in which the user ticks materials in the main formula's composition to create or
 * merge a sub-recipe. OnInitialized builds a recipe or ration composition view model over the edit
 * controller's main formula and pre-ticks the rows already recorded in the shared settings.
 * OnFinish checks the ticked rows, may generate a code for the sub-recipe, and then writes the
 * selection and its parent formula back into the shared settings before calling their finish
 * callback. The shared settings object is both the source of the earlier selection and the place
 * the new one is stored.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes;

using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using System;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;




public class FormulaManageSubRecipesSelectionViewModel<TFormula, TFormulaTemplate> : WizardPageViewModelBase, IWizardFinisher
    where TFormula : Domain.DomainObjects.Formulas.Formula
    where TFormulaTemplate : FormulaTemplate
{
    private readonly FormulaManageSubRecipesSettings _sharedState;
    private readonly FormulaEditController _formulaEditController;

    private bool _isNew;
    private bool _isMerge;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_SelectSelection;

    public override async Task OnInitialized()

    {
        await base.OnInitialized();

        // The unit label falls back to an empty string when there is no unit system, no
        // composition unit or no description.
        var unit = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        var referenceExternalConstraintId = new ApplicationSettings(ClientContext).ReferenceExternalConstraintId;

        // The constraint description is looked up by id only when the setting has a value; it
        // stays null when the setting is empty or no list object matches.
        var referenceExternalConstraintDescription = referenceExternalConstraintId.HasValue ? (await ApiClient.GetListObjects<Domain.ListObjects.ListExternalConstraint>
            (ApiFilter.ForField("Id", referenceExternalConstraintId.Value)))
            .FirstOrDefault()?.DescriptionOrNoDescription : null;

        var formula=_formulaEditController.MainFormula;

        // The controller reuses the edit controller's view mode and cache helper, so the
        // composition shown here follows the same read-only state and cache as the main editor.
        var formulaManageSubRecipesSelectionController = new FormulaManageSubRecipesSelectionController(formula, _formulaEditController.FormulaRelatedTemplate, unit, referenceExternalConstraintDescription)
            {
                IsViewMode=_formulaEditController.IsViewMode,
                FormulaPushPullFrameworkCacheHelper=_formulaEditController.FormulaPushPullFrameworkCacheHelper
            };

        FormulaCompositionViewModel<TFormula> formulaCompositionViewModel;

        {

            // The heading token carries the formula's translated type name and its display value.
            var overruledCompositionToken = BestmixToken.UiLabel_ManageSubRecipeComposition.WithParams(
                NorrorelDomainType.GetByType(formula.GetType()).TranslateToken,
                formula.DisplayValue); ;

            // Only Recipe and Ration are handled; the two branches differ only in the view model
            // type, and merge mode only changes the FormulaOpenedFrom value passed on.
            switch (formula)
            {
                case Recipe recipe:

                    var recipeCompositionViewModel =
                        new RecipeCompositionViewModel(formulaManageSubRecipesSelectionController,null, 
                        _isMerge ? FormulaOpenedFrom.MergeSubRecipe : FormulaOpenedFrom.CreateSubRecipe)
                        {
                            Entity = recipe,
                            OverRuledCompositionViewName = BestmixFormulaCompositionView.TMR.Name,
                            OverruledCompositionToken = overruledCompositionToken,
                            ShowAnalysis = false
                        };
                    formulaCompositionViewModel = recipeCompositionViewModel as FormulaCompositionViewModel<TFormula>;
                    break;

                case Ration ration:

                    var rationCompositionViewModel =
                        new RationCompositionViewModel(formulaManageSubRecipesSelectionController,null,
                        _isMerge ? FormulaOpenedFrom.MergeSubRecipe : FormulaOpenedFrom.CreateSubRecipe)
                        {
                            Entity = ration,
                            OverRuledCompositionViewName = BestmixFormulaCompositionView.TMR.Name,
                            OverruledCompositionToken = overruledCompositionToken,
                            ShowAnalysis = false
                        };
                    formulaCompositionViewModel = rationCompositionViewModel as FormulaCompositionViewModel<TFormula>;
                    break;

                default:
                    // Any other formula type stops initialization before the composition view
                    // model is set.
                    throw new Exception("Unknown formula type");
            }



        }

        await formulaCompositionViewModel.OnInitialized();

        // Rows whose key tuple (parent formula, material, concentrate flag, customer id) equals a
        // stored selection are ticked. For example, a stored (parent A, material M, false, null)
        // ticks the row with that same tuple. This tuple has the same shape OnFinish stores, so
        // reopening the page restores the earlier choice.
        formulaCompositionViewModel.FormulaTotalCompositionControl.Composition.Join(
            _sharedState.SelectedMaterials,
            x => (x.ParentFormulaTypedId, x.MaterialTypedId, x.IsConcentrate, x.Customer?.Id),
            x => x,
            (x, y) => x).ForEach(x =>
            {
                x.Mix = true;
            });

        FormulaCompositionViewModel = formulaCompositionViewModel;
    }

    public NorrorelTranslateToken FinishButtonText
    {
        get
        {
            // The finish button says save for a new sub-recipe and update for an existing one.
            if (_isNew)
                return BestmixToken.Button_SaveOpenSubRecipe;
            return BestmixToken.Button_UpdateOpenSubRecipe;
        }
    }

    public bool FinishFast => false;

    public virtual async Task<bool> OnFinish()
    {
        // Errors are cleared first, so only the problems of this attempt stay shown.
        this.Errors.Clear();

        var materialsSelected = this.FormulaCompositionViewModel.FormulaTotalCompositionControl.Composition
            .Where(x => x.Mix)
            .ToList();

        if (!materialsSelected.Any())
        {
            this.Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        }
        else
        {

            // In merge mode a ticked blocked recipe, whether a full Formula or a ListRecipe row,
            // is refused unless the user has the ignore-blocked-recipe permission; when this error
            // is added, the level and customer checks below are skipped.
            if (this._isMerge && materialsSelected.Any(x => x.Material is Formula { BlockedRecipe: true } or Domain.ListObjects.Formulas.ListRecipe { BlockedRecipe: true })&&!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                this.Errors.Add(BestmixToken.MsgBox_CannotSelectBlockedMaterial);

            }
            else
            {
                // The first ticked row's parent sets the level that every other ticked row must
                // share. For example, rows under parents A, A and B fail this check.
                var firstLevel = materialsSelected.First().ParentFormulaTypedId; ;

                if (materialsSelected.Any(x => x.ParentFormulaTypedId != firstLevel))
                {
                    var token = _isMerge ? BestmixToken.UILabel_NeedsAllRecipesSameLevel : BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts;

                    this.Errors.Add(token);
                }

                // The sub-recipe's customer id is read once and compared with each ticked row
                // below.
                int customerId = _sharedState.SubRecipe.CustomerId;

                // A customer id of -1 marks a material with no customer, which fits any
                // sub-recipe; every other material must belong to the sub-recipe's customer.
                // A row with no customer object is treated like a material with no customer.
                if (!materialsSelected.All(x => x.Customer == null || Equals(x.Customer.Id, -1) || Equals(x.Customer.Id, customerId)))
                {
                    this.Errors.Add(BestmixToken.UILabel_InvalidMaterialsAccordingToCustomer);
                }


            }
        }

        // Code generation is tried only when the material checks raised no errors.
        var ok = !this.Errors.Any();

        if (ok)
        {
            ISupportsAutogeneratedCode entity;
            // Only sub-recipes that support generated codes and have auto generation selected are
            // handled; an existing generated code is kept, and only an empty one is filled.
            if ((entity = _sharedState.SubRecipe as ISupportsAutogeneratedCode) != null 
                && _sharedState.SubRecipe.IsAutoGenerationSelected)
            {
                if (entity.GeneratedCode.IsNullOrEmpty())
                    await CodeGenerationHelper.FillAutoGenerationResult(_sharedState.SubRecipe, ClientContext);
                await _sharedState.ValidateEntity();
                // Any field error after validation fails the finish. The message depends on
                // whether a code exists: with no code, generation itself failed; with a code, the
                // user is sent to the recipe step.
                if (_sharedState.SubRecipe.FieldErrors.Any())
                {
                    if (_sharedState.SubRecipe.Code.IsNullOrEmpty())
                        this.Errors.Add(BestmixToken.UiLabel_ErrorDuringCodeGeneration);
                    else
                        this.Errors.Add(BestmixToken.UILabel_CodeGeneratedCausedError_GoToRecipeStepForDetails);
                    ok = false;
                }
            }
        }
        // The code origin is set whether or not the checks passed.
        CodeGenerationHelper.TrySetCodeOrigin(_sharedState.SubRecipe, ClientContext);
        if (ok)
        {
            // The selection is stored as key tuples, the same shape OnInitialized joins on.
            this._sharedState.SelectedMaterials = materialsSelected
                .Select(x => (x.ParentFormulaTypedId, x.MaterialTypedId, x.IsConcentrate, x.Customer?.Id)).ToList();
            // The parent formula is found from the first tuple's parent id; the level check above
            // means every ticked row shares it. The final result is whatever the shared finish
            // callback returns.
            _sharedState.ParentFormula =
                this._formulaEditController.MainFormula.GetSelfOrSubFormula(this._sharedState.SelectedMaterials.First().Item1);
            ok = await this._sharedState.OnWizardFinish(this._sharedState, this._isMerge);
        }

        return ok;
    }



    #region Binding Properties

    private FormulaCompositionViewModel<TFormula> _formulaCompositionViewModel;

    public FormulaCompositionViewModel<TFormula> FormulaCompositionViewModel
    {
        get => _formulaCompositionViewModel;
        set
        {
            // Setting the same view model again raises no change notification.
            if (Equals(_formulaCompositionViewModel,value))
                return;
            _formulaCompositionViewModel = value;
            OnPropertyChanged();
        }
    }
    
    #endregion
    #region GoToFinishButtonText
    /// <summary>
    /// The go-to-finish text reuses the page's display token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    #endregion

    #region Constructor(s)

    public FormulaManageSubRecipesSelectionViewModel(
        FormulaManageSubRecipesSettings sharedState,
        FormulaEditController formulaEditController,
        bool isNew,
        bool isMerge
      )
    {
        // A null shared state throws at once, because both lifecycle methods rely on it; the edit
        // controller is stored without a check and is first used in OnInitialized.
        _sharedState = sharedState ?? throw new ArgumentNullException();
        _formulaEditController = formulaEditController;
        _isNew = isNew;
        _isMerge = isMerge;
        Header = BestmixToken.UiLabel_MaterialSelection;
    }

    #endregion

}
