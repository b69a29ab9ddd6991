/*
 * Sets one limit of an external material constraint from a value entered in display units, keeping
 * the visual value and a stored limit obtained by dividing by a factor. Execute applies the edit
 * to the formula in the current dimension of the client-side shared state. For multi-dimension
 * recipes whose current dimension does not use its own composition constraints, it repeats the
 * edit for the same formula and constraint in every other dimension listed for the recipe. The
 * factor is computed per formula, so one entered value can give different stored limits in
 * different dimensions.
 */
#region Includes

using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Threading.Tasks;

#endregion Includes

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendSetExternalMaterialConstraintValue), false)]
    public class RecipeMultiblendSetExternalMaterialConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        #region Public

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The pass-through shared state exists only on the client, so running in any other
            // context fails here.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetExternalMaterialConstraintValue requires RecipeMultiblendSharedState");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
             
            var d = args.Json.FromJson<FormulaDataSetExternalMaterialConstraintValueArg>();
            Ensure.That(d != null, "SharedFunction RecipeMultiblendSetExternalMaterialConstraintValue requires FormulaDataSetExternalMaterialConstraintValueArg");
            var formulaTypedId = d.FormulaTypedId;
            var constraintId = d.ConstraintId;
            var fieldName = d.FieldName;
            var newValue = d.NewValue;

            // Syncing comes before the dimension data is read, so the edits land on the synced
            // state.
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            var formula = dimensionData.Formulas.GetValueForKey(formulaTypedId);
            var externalConstraint = formula.ExternalMaterialConstraints.Find(constraintId);
            // The current dimension is edited before the use-flag check, so a Fail below leaves
            // this edit in place.
            await UpdateExternalConstraint(formula, externalConstraint, fieldName, newValue);

            if (Entity.IsMultiDimension)
            {
                var dimensionIdsToUpdate = new RecipeMultiblendDimensionHelper(Entity).GetSetOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
                // All dimensions from the first one onward must share the same use flags before
                // the value is copied to them.
                var useDimensionConstraints = RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, dimensionIdsToUpdate);
                if (!useDimensionConstraints)
                {
                    return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));
                }

                var externalConstraintsById = sharedState.ExternalConstraintsById;
                var dimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
                // With dimension-specific composition constraints, only the current dimension
                // receives the value.
                if (!dimension.UseDimensionCompositionConstraints) 
                {
                    var affectedDimensionIdsForOptimizableRecipeId = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId;
                    var currentAndFutureDimensionIds = affectedDimensionIdsForOptimizableRecipeId.GetValueForKey(formulaTypedId.Id); // Recipes may exist only in Current Dimension
                    // A null list or a list of just the current dimension means there is nothing
                    // to copy.
                    if (currentAndFutureDimensionIds is not null && currentAndFutureDimensionIds.Count > 1)
                    {
                        foreach (var dimensionId in currentAndFutureDimensionIds.Where(id => id != currentDimensionId))
                        {
                            // Unlike the type change, there is no HasConstraintDefined check here,
                            // so every copy of the formula that is found gets the value.
                            if ((await sharedState.Dimensions.GetDimensionData(dimensionId)).Formulas.TryGetValue(formulaTypedId, out var formulaOtherDimension))
                            {
                                externalConstraint = formulaOtherDimension.ExternalMaterialConstraints.Find(constraintId);
                                await UpdateExternalConstraint(formulaOtherDimension, externalConstraint, fieldName, newValue);
                            }
                        }
                    }
                }
            }
            return FunctionResponse.Ok();
        }

        private async Task UpdateExternalConstraint(FormulaData formula, ExternalMaterialConstraint constraint, string fieldName, double? newValue)
        {
            // The factor is computed before the switch whatever the field name is. A name matching
            // no case leaves the constraint unchanged.
            var factor = await ExternalMaterialConstraintFactor(constraint, formula);
            switch (fieldName)
            {
                // Each case pairs a visual field with its stored counterpart. The entered value is
                // kept as shown and divided by the factor for storage: 5 with factor 100 stores
                // 0.05, and a null value clears both fields.
                case "VisualMinimum": 
                    constraint.VisualMinimum = newValue;
                    constraint.Minimum = newValue / factor;
                    break;
                case "VisualMaximum": 
                    constraint.VisualMaximum = newValue;
                    constraint.Maximum = newValue / factor;
                    break;
                case "VisualLowerLimit": 
                    constraint.VisualLowerLimit = newValue;
                    constraint.LowerLimit = newValue / factor;
                    break;
                case "VisualUpperLimit": 
                    constraint.VisualUpperLimit = newValue;
                    constraint.UpperLimit = newValue / factor;
                    break;
                case "VisualRootMinimum": 
                    constraint.VisualRootMinimum = newValue;
                    constraint.RootMinimum = newValue / factor;
                    break;
                case "VisualRootMaximum": 
                    constraint.VisualRootMaximum = newValue;
                    constraint.RootMaximum = newValue / factor;
                    break;
            }
        }

        private async Task<double?> ExternalMaterialConstraintFactor(ExternalMaterialConstraint constraint, FormulaData formula)
        {
            // Helpers and unit converters are built on every call, so each dimension update
            // fetches them again.
            var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
            var compositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, visualValuesHelper);

            UnitConverterComposition unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
            UnitConverterNutrient unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();
            // This factor matches the one in CalculateMinMaxVisualValues: MaterialConstraintFactor
            // with the formula passed twice, then ApplyFactor100 with a fallback of 1 for Sum
            // constraints only. For other types the MaterialConstraintFactor result is returned
            // unchanged.
            var factor = compositionAmountsHelper.MaterialConstraintFactor(formula, formula, constraint.ExtraConstraintTypeName, constraint.ConstraintType, unitConverterComposition, unitConverterNutrient);
            if (constraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            {
                factor = visualValuesHelper.ApplyFactor100(formula, factor, constraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1;
            }

            return factor;
        }

        #endregion
    }
}
