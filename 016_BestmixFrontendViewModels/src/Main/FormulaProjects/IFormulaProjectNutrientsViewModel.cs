/*
 * Declares the nutrients part of a formula project edit view, which also carries a nutrient
 * selection table. Hooks for pricelist, material value and constraint type changes each take a
 * formula typed id. Analysis changes name a nutrient id and a constraint type. Only the equation
 * and optimize hooks return tasks.
 */
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectNutrientsViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart, Bestmix.Frontend.ViewModels.Interfaces.IHasNutrientSelectionTable
    {
        void OnAfterPricelistChanged(Norrorel.Framework.Core.NorrorelTypedId formulaTypedId);

        void OnAfterSetFormulaMaterialValue(Norrorel.Framework.Core.NorrorelTypedId formulaTypedId);

        void OnAfterConstraintTypeChanged(Norrorel.Framework.Core.NorrorelTypedId formulaTypedId);

        void RefreshOnNextActivate();

        void FormulaAnalysisChanged(int nutrientId, Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType constraintType);

        System.Threading.Tasks.Task OnAfterExecuteEquation();

        System.Threading.Tasks.Task OnAfterOptimize();

        void OnAfterSiteFilterSelected(int siteId);
    }
}
