/*
 * Sets the stored value of one extra-ingredient entry on a product master from the value the user
 * sees. It reads the material id, the shown value and the value type name from the JSON argument.
 * It then finds the entry for that material and writes the type name onto it. Finally it converts
 * the shown value into stored form, using whichever of the percentual, batch or nutrient flags the
 * entry reports.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.ProductMasters;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.ProductMasters;

[ExecutesSharedFunction("ProductMasterSetExtraIngredientValue")]
public class ProductMasterSetExtraIngredientValue : BestmixSharedFunctionExecutor<ProductMaster>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var setExtraIngredientValueArg = args.Json.FromJson<SetExtraIngredientValueArg>();

        var materialTypedId = setExtraIngredientValueArg.MaterialTypedId;
        var visualValue = setExtraIngredientValueArg.VisualValue;
        var valueTypeName = setExtraIngredientValueArg.ValueTypeName;

        // The first entry whose MaterialTypedId matches is the one changed.
        var extraIngredientValue = Entity.ExtraIngredientValues.FirstOrDefault(x => x.MaterialTypedId == materialTypedId);

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        var unitSystemId = new WorkingDataSet(BusinessServices.Context).UnitSystem.CompositionUnitId;

        // The type name is written before the branch below, which reads the entry's type flags.
        extraIngredientValue.ValueTypeName = valueTypeName;

        if (extraIngredientValue.IsPercentual)
        {
            // A percentage is stored as a fraction, so a shown 2.5 becomes 0.025.
            extraIngredientValue.Value = visualValue / 100;
        }
        else if (extraIngredientValue.IsBatch)
        {
            // A batch value is taken to be in the working data set's composition unit and
            // converted to the base unit.
            extraIngredientValue.Value = unitConverter.ConvertValueFromUnitToBase(visualValue, unitSystemId);
        }
        else if (extraIngredientValue.IsNutrient)
        {
            var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);
            // NutrientId must hold a value for a nutrient entry; reading Value on an empty
            // nullable throws InvalidOperationException.
            extraIngredientValue.Value = unitNutrientConverter.ConvertValueFromUnitSystemWeightBaseToBase(visualValue, extraIngredientValue.NutrientId!.Value);
        }
        else
        {
            // On this path the entry keeps its new type name while Value stays as it was.
            throw new NotImplementedException("Type " + valueTypeName + " is not implemented yet.");
        }

        return FunctionResponse.Ok();
    }
}
