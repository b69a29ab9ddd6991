/*
 * Assigns a measure to one material across the recipe and its related formulas, then recomputes
 * the visual quantity shown for it. Related formulas are found starting from the given parent
 * formula. In each one that holds the material, the composition entry gets the measure id. A null
 * measure clears the visual quantity. Otherwise the quantity unit is dropped and the main absolute
 * amount is converted through the material's measure value, density and factor100. Each formula
 * whose entry was touched is marked as a changed sub formula.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using System.Linq;
using System.Threading.Tasks;
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeSetMeasure))]
public class RecipeSetMeasure : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<RecipeSetMeasureArg>();
        Ensure.That(arg != null, $"SharedFunction {nameof(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeSetMeasure)} requires RecipeSetMeasureArg");
        // Without an explicit parent, the search for related formulas starts from the recipe
        // itself.
        var parentFormulaTypedId = arg.ParentFormulaTypedId ?? Entity.GetTypedId();
        var materialTypedId = arg.MaterialTypedId;
        var measureId = arg.MeasureId;

        var formulasList = CreateRelatedFormulasHelper.Create(BusinessServices)
            .DetermineRelatedFormulas(Entity, parentFormulaTypedId, false, true, true);

        var formulaHelper = new FormulaHelper(BusinessServices);

        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        // The factor is computed once for the recipe and reused for every related formula in the
        // loop.
        var factor100 = formulaHelper.ApplyFactor100(Entity, Entity, 1, true);
        var quantityHelper = new RecipeMaterialQuantityHelper(BusinessServices);
        var defaultDensityNutrientId = new ApplicationSettings(BusinessServices.Context).SystemNutrientDensityId;
        foreach (var relatedFormula in formulasList)
        {
            // The variable is reused to hold the current related formula's typed id, which comes
            // from Item1. The loop works on that formula from here on.
            parentFormulaTypedId = relatedFormula.Item1;
            var subFormula = Entity.GetSelfOrSubFormula(parentFormulaTypedId);
            var material_Composition_Value = subFormula?.Composition.FirstOrDefault(x =>
                x.MaterialTypedId == materialTypedId);
            // Related formulas that do not contain the material are skipped and are not marked
            // changed.
            if (material_Composition_Value == null)
                continue;

            material_Composition_Value.MeasureId = measureId;

            // Clearing the measure also clears the visual quantity, and the formula is still
            // marked changed.
            if (!measureId.HasValue)
            {
                material_Composition_Value.VisualQuantity = null;
                ((Recipe)Entity).SetChangedSubFormula(parentFormulaTypedId, true, nameof(Execute));
                continue;
            }
            
            // A measure and a quantity unit are exclusive on an entry, so choosing a measure drops
            // the quantity unit.
            material_Composition_Value.QuantityUnitId = null;
            var visualAmountAbsoluteMain = material_Composition_Value.VisualAmountAbsoluteMain;

            IHasMeasures materialWithMeasures;
            // Materials that are not ingredients are looked up as sub formulas of this recipe.
            // Ingredients are read from the formula cache by id.
            if (!materialTypedId.IsIngredient())
                materialWithMeasures = (IHasMeasures)Entity.GetSubFormula(materialTypedId);
            else
                materialWithMeasures = Entity.FormulaRelatedData?.FormulaCache?.IngredientsById?.GetValueForKey(materialTypedId.Id);

            var materialDensity = await FormulaDensityHelper.GetMaterialDensityForFormula(BusinessServices, Entity, materialWithMeasures, defaultDensityNutrientId);
            // The measure value is the one the material defines for the chosen measure id.
            var measureValue = materialWithMeasures.MeasureValues.First(x => x.MeasureId == measureId);

            // The main absolute amount is converted using the measure value, the material density
            // and factor100.
            material_Composition_Value.VisualQuantity = await quantityHelper
                .CalculateVisualQuantityForMeasure(visualAmountAbsoluteMain, measureValue, materialDensity,
                    factor100);

            ((Recipe)Entity).SetChangedSubFormula(parentFormulaTypedId, true, nameof(Execute));
        }

        return FunctionResponse.Ok();
    }
}
