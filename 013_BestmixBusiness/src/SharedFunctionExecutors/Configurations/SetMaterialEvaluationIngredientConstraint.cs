/*
 * Sets the minimum or maximum constraint of one material in the configuration's material
 * evaluation ingredient collection. Relative input is a percentage and is divided by 100, so 25
 * becomes 0.25. Absolute input is converted from the unit system to base units. Any property name
 * other than VisualMinimum or VisualMaximum leaves the material unchanged.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Configurations;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations
{
    [ExecutesSharedFunction(nameof(SetMaterialEvaluationIngredientConstraint))]
    public class SetMaterialEvaluationIngredientConstraint : BestmixSharedFunctionExecutor<Configuration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            MaterialEvaluationValueArg customArgument = args.Json.FromJson<MaterialEvaluationValueArg>();

            string constraintPropertyName = customArgument.PropertyName;
            double? visualValue = customArgument.VisualValue;

            var materialEvaluationIngredientColl = this.Entity.Settings.MaterialEvaluationIngredientCollection;
            string materialKey = OverwritableObject.CreateDomainKey(customArgument.MaterialId);
            // The material is found by the domain key built from its id.
            var materialToUpdate = materialEvaluationIngredientColl.GetByDomainKey(materialKey);

            // The converter is built before the property name is checked, so it is created even
            // when no constraint is set.
            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(this.BusinessServices);

            if (constraintPropertyName == "VisualMinimum")
            {
                // A null visual value stays null on the relative path.
                materialToUpdate.Minimum = !customArgument.IsAbsoluteConstraint ? (visualValue / 100) : unitCompositionConverter.ConvertValueFromUnitSystemToBase(visualValue);
            }
            else if (constraintPropertyName == "VisualMaximum")
            {
                materialToUpdate.Maximum = !customArgument.IsAbsoluteConstraint ? (visualValue / 100) : unitCompositionConverter.ConvertValueFromUnitSystemToBase(visualValue);
            }

            return FunctionResponse.Ok();
        }
    }
}
