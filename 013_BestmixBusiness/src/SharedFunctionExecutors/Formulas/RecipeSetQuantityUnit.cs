/*
 * Assigns a quantity unit to one material across the recipe and its related formulas, then
 * recomputes the visual quantity. For each related formula that holds the material, the entry
 * takes the unit id. A null unit clears the visual quantity. Otherwise the measure is dropped and
 * the main absolute amount is converted to the unit using factor100. Each formula whose entry was
 * touched is marked as a changed sub formula.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using System.Linq;
using System.Threading.Tasks;
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeSetQuantityUnit))]
public class RecipeSetQuantityUnit : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<RecipeSetQuantityUnitArg>();
        Ensure.That(arg != null, $"SharedFunction {nameof(SharedFunction.RecipeSetQuantityUnit)} requires RecipeSetQuantityUnitArg");
        var parentFormulaTypedId = arg.ParentFormulaTypedId ?? Entity.GetTypedId();
        var materialTypedId = arg.MaterialTypedId;
        var quantityUnitId = arg.QuantityUnitId;

        var formulasList = CreateRelatedFormulasHelper.Create(BusinessServices)
            .DetermineRelatedFormulas(Entity, parentFormulaTypedId, false, true, true);

        // The factor comes from the static display helper, is computed once for the recipe, and is
        // shared by every related formula.
        var factor100 = FormulaCompositionDisplayHelper.ApplyFactor100(Entity, Entity, 1, true);

        var quantityHelper = new RecipeMaterialQuantityHelper(BusinessServices);
        foreach (var relatedFormula in formulasList)
        {
            // The variable now holds the current related formula's typed id from Item1.
            parentFormulaTypedId = relatedFormula.Item1;
            var subFormula = Entity.GetSelfOrSubFormula(parentFormulaTypedId);

            var material_Composition_Value = subFormula?.Composition.FirstOrDefault(x =>
                x.MaterialTypedId == materialTypedId);
            // Related formulas without this material are skipped and are not marked changed.
            if (material_Composition_Value == null)
                continue;

            // The main absolute amount is captured before the unit is assigned, and the conversion
            // below starts from it.
            var visualAmountAbsoluteMain = material_Composition_Value.VisualAmountAbsoluteMain;
            material_Composition_Value.QuantityUnitId = quantityUnitId;

            // Clearing the unit also clears the visual quantity, and the formula is still marked
            // changed.
            if (!quantityUnitId.HasValue)
            {
                material_Composition_Value.VisualQuantity = null;
                ((Recipe)Entity).SetChangedSubFormula(parentFormulaTypedId, true, nameof(Execute));
                continue;
            }

            // A quantity unit and a measure are exclusive on an entry, so choosing a unit drops
            // the measure.
            material_Composition_Value.MeasureId = null;
            // The visual quantity is recomputed by converting the main absolute amount to the
            // chosen unit with factor100.
            material_Composition_Value.VisualQuantity = await quantityHelper
                .CalculateVisualQuantityForQuantityUnit(visualAmountAbsoluteMain, quantityUnitId, factor100);

            ((Recipe)Entity).SetChangedSubFormula(parentFormulaTypedId, true, nameof(Execute));
        }

        return FunctionResponse.Ok();
    }
}
