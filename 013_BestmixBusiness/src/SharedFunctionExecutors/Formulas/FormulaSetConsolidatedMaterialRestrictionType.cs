/*
 * Changes the constraint type of a formula's consolidated material constraint for one ingredient,
 * and creates the constraint first when the formula has none for that ingredient and concentrate
 * flag. After the type is set, a display factor is chosen by whether the new type is absolute and
 * then adjusted by ApplyFactor100. The stored minimum, maximum, limits and root bounds are
 * recomputed from their visual values divided by that factor. Last, the formula's optimization is
 * marked invalid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetConsolidatedMaterialRestrictionType")]
    public class FormulaSetConsolidatedMaterialRestrictionType : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var funcArgs = args.Json.FromJson<FormulaSetConsolidatedMaterialRestrictionTypeArg>();
            var ingredientId = funcArgs.IngredientId;
            var isConcentrate = funcArgs.IsConcentrate;
            var constraintTypeName = funcArgs.ConstraintTypeName;
            var formulaHelper = new FormulaHelper(BusinessServices);
            var consolidatedMaterialConstraint = Entity.ConsolidatedMaterialConstraints.Find(ingredientId, isConcentrate);
            if (consolidatedMaterialConstraint == null)
            {
                // The AmountMain default is replaced by the requested type just below; adding the
                // object to the formula lets later lookups find it.
                consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(BestmixDomainType.Ingredient.Name, ingredientId, isConcentrate)
                {
                    ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
                };
                Entity.ConsolidatedMaterialConstraints.Add(consolidatedMaterialConstraint);
            }

            consolidatedMaterialConstraint.ConstraintTypeName = constraintTypeName;
            // Absolute types use the composition unit converter's value for 1.0 in base units,
            // while other types use the formula's composition display factor.
            double? factor = BestmixFormulaConsolidatedMaterialConstraintTypeExt.IsAbsoluteConstraint(consolidatedMaterialConstraint.ConstraintType)
                ? (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromBaseToUnitSystem(1.0)
                : formulaHelper.ApplyCompositionDisplayFactor(Entity, Entity);
            factor = formulaHelper.ApplyFactor100(Entity, Entity, factor, BestmixFormulaConsolidatedMaterialConstraintTypeExt.IsAbsOrDmConstraint(consolidatedMaterialConstraint.ConstraintType));
            // A null or zero factor skips the recompute and leaves the stored values as they were;
            // otherwise each stored value is visual / factor, e.g. a visual minimum of 5 with
            // factor 100 stores 0.05.
            if (factor.GetValueOrDefault() != 0)
            {
                consolidatedMaterialConstraint.Minimum = consolidatedMaterialConstraint.VisualMinimum / factor;
                consolidatedMaterialConstraint.Maximum = consolidatedMaterialConstraint.VisualMaximum / factor;
                consolidatedMaterialConstraint.LowerLimit = consolidatedMaterialConstraint.VisualLowerLimit / factor;
                consolidatedMaterialConstraint.UpperLimit = consolidatedMaterialConstraint.VisualUpperLimit / factor;
                consolidatedMaterialConstraint.RootMinimum = consolidatedMaterialConstraint.VisualRootMinimum / factor;
                consolidatedMaterialConstraint.RootMaximum = consolidatedMaterialConstraint.VisualRootMaximum / factor;
            }

            formulaHelper.SetOptimizationInvalid(Entity);
            return FunctionResponse.Ok();
        }
    }
}
