/*
 * Changes the constraint type of one ingredient's consolidated composition constraint in a main
 * formula of the current dimension, and rescales its stored limits to match. The formula comes
 * from client-side shared state handed over as a pass-through object, so that state is synced and
 * its dimension data loaded before the formula is read. A missing constraint is created and added
 * first. The stored bounds are then recomputed from the unchanged visual values, divided by the
 * factor for the new type, and the formula's typed id is returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Executor for setting the overall type of a consolidated composition constraint in the RecipeMultiblend.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintType))]
    public class RecipeMultiblendSetConsolidatedCompositionConstraintType : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

            Ensure.NotNull(args.PassThroughObject,
                $"SharedFunction {nameof(SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintType)} requires {typeof(RecipeMultiblendSharedState).Name}");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var parsedArgs = args.Json.FromJson<FormulaDataSetConsolidatedCompositionConstraintTypeArg>();
            Ensure.That(parsedArgs != null,
                $"SharedFunction {nameof(SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintType)} requires {nameof(FormulaDataSetConsolidatedCompositionConstraintTypeArg)}");

            var formulaId = parsedArgs.FormulaId;
            var ingredientId = parsedArgs.IngredientId;
            var isConcentrate = parsedArgs.IsConcentrate;
            var constraintTypeName = parsedArgs.ConstraintTypeName;

            var constraintType = BestmixFormulaConsolidatedMaterialConstraintType.GetByName(constraintTypeName);

            // Syncing must come before reading the current dimension id and loading its data,
            // because the formula lookup below uses the WithoutSyncData variant and relies on this
            // step.
            await sharedState.SyncDataForOptimization();
            var dimensionId = sharedState.CurrentDimensionId;
            await sharedState.Dimensions.GetDimensionData(dimensionId);

            // First() throws if no main formula in this dimension matches formulaId.
            var formula = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, dimensionId, new List<int>() { formulaId }).First();

            // Find or create the constraint
            var constraint = formula.ConsolidatedMaterialConstraints.Find(ingredientId, isConcentrate);

            var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
            var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
            var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();

            var formulaDataHelper = new FormulaDataHelper(BusinessServices, null);
            var formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, visualValuesHelper);

            // A new constraint starts as AmountMain with no values, and the line after this block
            // replaces its type with the requested one.
            if (constraint == null)
            {
                constraint = new ConsolidatedMaterialConstraint(
                    BestmixDomainType.Ingredient.Name,
                    ingredientId,
                    isConcentrate)
                {
                    ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
                };
                formula.ConsolidatedMaterialConstraints.Add(constraint);
            }

            constraint.ConstraintTypeName = constraintTypeName;

            double factor = formulaDataCalculateCompositionAmountsHelper
                .MaterialConstraintFactor(formula, formula, constraintType, unitConverterComposition, unitConverterNutrient);
            // A null result from ApplyFactor100 falls back to 1, which makes the stored values
            // equal to the visual ones.
            factor = visualValuesHelper.ApplyFactor100(formula, factor,
                BestmixFormulaConsolidatedMaterialConstraintTypeExt.IsAbsOrDmConstraint(constraintType)) ?? 1;

            // A zero factor skips the rescaling and leaves the stored values as they were, instead
            // of dividing by zero.
            if (factor != 0)
            {
                // The visual values are not touched and only the stored ones are derived from
                // them. For example, a VisualMinimum of 50 with a factor of 100 gives a Minimum of
                // 0.5, and a null visual value gives null.
                constraint.Minimum = constraint.VisualMinimum / factor;
                constraint.Maximum = constraint.VisualMaximum / factor;
                constraint.LowerLimit = constraint.VisualLowerLimit / factor;
                constraint.UpperLimit = constraint.VisualUpperLimit / factor;
                constraint.RootMinimum = constraint.VisualRootMinimum / factor;
                constraint.RootMaximum = constraint.VisualRootMaximum / factor;
            }

            // The typed id tells the caller which formula changed.
            return FunctionResponse.Ok(new FormulaDataSetConsolidatedCompositionConstraintTypeResult(formula.GetTypedId()));
        }
    }
}
