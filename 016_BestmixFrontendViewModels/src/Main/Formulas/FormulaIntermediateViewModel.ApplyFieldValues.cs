/*
 * Pushes edited form values for density, evaporation method, optimization target and concentrate
 * recipe onto the formula entity. Density, optimization target and recipe each go to a shared
 * function run on Entity, with the value wrapped in a FunctionArgument. The evaporation method
 * goes through SetEvaporationMethod instead and then raises change notifications.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaIntermediateViewModel<TFormula> :
        ViewModelBase,
        IHasEntity<TFormula>,
        IHasEntityWithPermissionVersion
        where TFormula : Formula
    {
        private async Task ApplyDensity(double? density)
        {
            await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetDensity, Entity, new FunctionArgument().WithDouble(density));
        }

        private async Task ApplyEvaporationMethod(BestmixFormulaEvaporationMethod evaporationMethod)
        {
            await SetEvaporationMethod(evaporationMethod);
            // Raised only after the awaited call completes, so bindings re-read ShowEvaporation
            // and ShowEvaporationTill once the new method is set.
            NotifyOfPropertyChange("ShowEvaporation");
            NotifyOfPropertyChange("ShowEvaporationTill");
        }

        private async Task ApplyOptimizationOn(BestmixFormulaOptimizationOn optimizationOn)
        {
            await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetOptimizationOn, Entity, new FunctionArgument().WithEnum(optimizationOn));
        }

        private async Task ApplyConcentrateRecipe(NorrorelFormField<ListRecipe> concentrateRecipe, ListRecipe recipe)
        {
            // Makes no call when the field is empty and the entity holds no recipe id, for example
            // when an already-empty field is cleared again.
            if (recipe == null && !Entity.ConcentrateRecipeId.HasValue)
            {
                return;
            }

            // recipe?.Id sends null when the field was cleared while the entity still has a
            // recipe.
            var response = await ExecuteSharedFunction<TFormula>(SharedFunction.RationSetConcentrateRecipe, Entity, new FunctionArgument().WithInt(recipe?.Id));
            if (!response.Success)
            {
                // When the call fails, the form field is emptied rather than left showing a recipe
                // the entity did not take.
                concentrateRecipe.Clear();
            }
        }
    }
}
