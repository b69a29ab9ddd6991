/*
 * Changes the constraint type of one material's constraint on the formula, rescales its stored
 * minimum and maximum to suit the new type, and returns the material's composition amount as shown
 * under that type. The material info is first found by domain key or created and added. A factor
 * is then built from the old type, the type name is set, and the factor is completed from the new
 * type before both bounds are multiplied by it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(FormulaSetFeedingSheetConstraintType))]
public class FormulaSetFeedingSheetConstraintType : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var materialTypedId = args.TypedId;
        var isConcentrateConstraints = args.Bool ?? false;
        var constraintTypeName = args.String;

        this.RequireCondition(materialTypedId != null, "materialTypedId cannot be empty");

        // The key comes from a temporary MaterialInfo built from the same id and concentrate flag,
        // so the lookup and the creation below share one key and repeated calls reuse one entry.
        var formulaMaterialInfo = Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialTypedId, isConcentrateConstraints).DomainKey);
        if (formulaMaterialInfo == null)
        {
            formulaMaterialInfo = new MaterialInfo(materialTypedId, isConcentrateConstraints);
            Entity.FormulaMaterialInfos.Add(formulaMaterialInfo);
        }

        double convertedFromBaseUnit;
        // First half of the factor, from the type before the change: an absolute type converts 1
        // from base to the unit system, and a relative type multiplies by 100 to turn the stored
        // fraction into percent.
        if (formulaMaterialInfo.ConstraintType.IsAbsoluteConstraint())
        {
            var materialUnitsConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            convertedFromBaseUnit = materialUnitsConverter.ConvertValueFromBaseToUnitSystem(1d).Value;
        }
        else
        {
            convertedFromBaseUnit = 100;
        }

        //set constraint type value here
        formulaMaterialInfo.ConstraintTypeName = constraintTypeName;
        // Same check, but after the name is set, so this half follows the new type; relative to
        // relative gives 100 × 0.01 = 1 and leaves the bounds unchanged, while relative to
        // absolute gives 100 × the unit-to-base value of 1.
        if(formulaMaterialInfo.ConstraintType.IsAbsoluteConstraint())
        {
            var materialUnitsConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var value = 1d;
            var changeToBaseValue = materialUnitsConverter.ConvertValueFromUnitSystemToBase(value).Value;
            convertedFromBaseUnit *= changeToBaseValue;
        }
        else
        {
            convertedFromBaseUnit *= 0.01;
        }
        formulaMaterialInfo.Minimum = formulaMaterialInfo.Minimum * convertedFromBaseUnit;
        formulaMaterialInfo.Maximum = formulaMaterialInfo.Maximum * convertedFromBaseUnit;

        var formula = Entity;
        // For concentrate constraints on a formula formulated as concentrate with no
        // ConcentrateRecipeId, the composition comes from the first included sub formula marked
        // IsConcentrate; if there is none, formula is null and the null-conditional chain passes
        // null to the helper.
        if (Entity.FormulateAsConcentrate && isConcentrateConstraints)
        {
            if (Entity.ConcentrateRecipeId == null)
            {
                formula = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
            }
        }

        var compositionValue = formula?.Composition?.GetByDomainKey(formulaMaterialInfo.DomainKey);
        var visualValue = VisualAmountOnTypeHelper.VisualAmountOnType(constraintTypeName, compositionValue);

        await Task.FromResult(true);
        return FunctionResponse
            .Ok()
            .WithJsonObject(visualValue);
    }
}
