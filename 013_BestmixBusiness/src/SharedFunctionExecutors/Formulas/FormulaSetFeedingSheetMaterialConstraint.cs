/*
 * Stores a value typed on the feeding sheet as a material's minimum or maximum constraint,
 * converted to the scale the formula keeps. The material info is found by domain key or created
 * and added. The typed value is then scaled by a factor chosen from the constraint type, and the
 * field name picks which bound gets it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(FormulaSetFeedingSheetMaterialConstraint))]
public class FormulaSetFeedingSheetMaterialConstraint : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var materialTypedId = args.TypedId;
        var isConcentrateConstraints = args.Bool ?? false;
        var fieldName = args.String;
        var visualValue = args.Double;

        this.RequireCondition(materialTypedId != null, "materialTypedId cannot be empty");

        var formulaMaterialInfo = Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialTypedId, isConcentrateConstraints).DomainKey);
        if (formulaMaterialInfo == null)
        {
            formulaMaterialInfo = new MaterialInfo(materialTypedId, isConcentrateConstraints);
            Entity.FormulaMaterialInfos.Add(formulaMaterialInfo);
        }

        double convertedFromBaseUnit;
        // An absolute type converts from the unit system to base; any other type treats the input
        // as percent, so 25 becomes 25 × 0.01 = 0.25.
        if (formulaMaterialInfo.ConstraintType.IsAbsoluteConstraint())
        {
            var materialUnitsConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            convertedFromBaseUnit = materialUnitsConverter.ConvertValueFromUnitSystemToBase(1d).Value;
        }
        else
        {
            convertedFromBaseUnit = 0.01;
        }

        var value = visualValue * convertedFromBaseUnit;

        // A field name other than Minimum or Maximum changes neither bound, yet a newly created
        // material info stays added and Ok is still returned.
        switch (fieldName)
        {
            case nameof(MaterialInfo.Minimum):
                formulaMaterialInfo.Minimum = value;
                break;
            case nameof(MaterialInfo.Maximum):
                formulaMaterialInfo.Maximum = value;
                break;
        }
        return FunctionResponse.Ok();
    }
}
