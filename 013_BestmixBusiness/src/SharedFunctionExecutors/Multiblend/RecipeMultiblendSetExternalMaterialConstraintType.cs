/*
 * Changes the constraint type name of one external material constraint on a formula held in the
 * client-side shared multiblend state. For multi-dimension recipes it copies the change to the
 * same formula in the other listed dimensions. Execute resolves the formula and constraint in the
 * current dimension, then UpdateExternalConstraintType sets the name and, for Sum constraints,
 * recomputes the stored limits by dividing the visual values by a type-dependent factor. Before a
 * copy in another dimension is updated, CalculateMinMaxVisualValues fills in its visual values
 * from the stored ones when all six are empty.
 */
#region Includes
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Attributes;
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
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
#endregion Includes

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendSetExternalMaterialConstraintType), false)]

    public sealed class RecipeMultiblendSetExternalMaterialConstraintType : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        #region Public

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state is passed as a pass-through object that is only usable in a client
            // context, so execution fails outright anywhere else.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetExternalMaterialConstraintType requires RecipeMultiblendSharedState");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            
            var d = args.Json.FromJson<FormulaDataSetExternalMaterialConstraintTypeArg>();
            Ensure.That(d != null, "SharedFunction RecipeMultiblendSetExternalMaterialConstraintType requires FormulaDataSetExternalMaterialConstraintTypeArg");
            var formulaTypedId = d.FormulaTypedId;
            var constraintId = d.ConstraintId;
            var constraintTypeName = d.ConstraintTypeName;

            // Syncing comes before any dimension data is read, so the lookups below work on the
            // synced state.
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
            var formula = dimensionData.Formulas.GetValueForKey(formulaTypedId);
            var externalConstraint = formula.ExternalMaterialConstraints.Find(constraintId);
            // The current dimension is changed here, before the multi-dimension checks, so it
            // stays changed even when the use-flag check below returns Fail.
            await UpdateExternalConstraintType(formula, externalConstraint, constraintTypeName);

            if (Entity.IsMultiDimension)
            {           
                // Ids are collected from the first dimension onward, and all of them must share
                // the same use flags. Otherwise nothing is copied and a translated error token is
                // returned.
                var dimensionIdsToUpdate = new RecipeMultiblendDimensionHelper(Entity).GetSetOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
                var useDimensionConstraints = RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, dimensionIdsToUpdate);
                if (!useDimensionConstraints)
                {
                    return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));
                }

                // Helpers and unit converters are built once and reused for every other dimension
                // in the loop.
                var visualValuesHelper = new FormulaDataVisualValuesHelper (BusinessServices);
                var compositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, visualValuesHelper);
                UnitConverterComposition unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
                UnitConverterNutrient unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();

                var externalConstraintsById = sharedState.ExternalConstraintsById;
                var dimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
                // The change is copied only when the current dimension does not use its own
                // composition constraints; otherwise the other dimensions are left untouched.
                if (!dimension.UseDimensionCompositionConstraints) 
                {
                    var affectedDimensionIdsForOptimizableRecipeId = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId;
                    var currentAndFutureDimensionIds = affectedDimensionIdsForOptimizableRecipeId.GetValueForKey(formulaTypedId.Id); // Recipes may exist only in Current Dimension
                    // A null entry means no dimensions are recorded for the recipe, and a single
                    // id means it exists only in the current dimension; either way nothing is
                    // copied.
                    if (currentAndFutureDimensionIds is not null && currentAndFutureDimensionIds.Count > 1)
                    {
                        foreach (var dimensionId in currentAndFutureDimensionIds.Where(id => id != currentDimensionId))
                        {
                            // Dimensions that lack this formula are skipped.
                            if ((await sharedState.Dimensions.GetDimensionData(dimensionId)).Formulas.TryGetValue (formulaTypedId, out var formulaOtherDimension))
                            {
                                externalConstraint = formulaOtherDimension.ExternalMaterialConstraints.Find(constraintId);
                                // Constraints with no definition in that dimension keep their old
                                // type name.
                                if (externalConstraint.HasConstraintDefined)
                                {
                                    // When all visual values are null, they are filled first.
                                    // Otherwise the Sum recompute in UpdateExternalConstraintType
                                    // would divide nulls and clear every stored limit.
                                    if (ShouldCalculateMinMaxVisualValues(externalConstraint))
                                    {
                                        CalculateMinMaxVisualValues(formulaOtherDimension, externalConstraint, visualValuesHelper, compositionAmountsHelper, unitConverterComposition, unitConverterNutrient);
                                    }

                                    await UpdateExternalConstraintType(formulaOtherDimension, externalConstraint, constraintTypeName);
                                }
                            }
                        }
                    }
                }
            }
            return FunctionResponse.Ok();
        }

        /// <summary>
        /// True only when all six visual fields are null; if even one is set, the visual side is
        /// left as it is.
        /// </summary>
        private bool ShouldCalculateMinMaxVisualValues(ExternalMaterialConstraint externalConstraint)
        {
            return externalConstraint.VisualMinimum == null && externalConstraint.VisualMaximum == null && externalConstraint.VisualLowerLimit == null
                && externalConstraint.VisualUpperLimit == null && externalConstraint.VisualRootMinimum == null && externalConstraint.VisualRootMaximum == null;
        }

        private void CalculateMinMaxVisualValues(FormulaData formula, ExternalMaterialConstraint constraint, FormulaDataVisualValuesHelper visualValuesHelper, FormulaDataCalculateCompositionAmountsHelper compositionAmountsHelper,
            UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
        {
            // Stored limits are scaled into visual ones by multiplying, which is the inverse of
            // the division in UpdateExternalConstraintType. For Sum constraints the factor also
            // passes through ApplyFactor100, falling back to 1 on null. For example, Minimum 0.2
            // with factor 100 gives VisualMinimum 20, and a null Maximum gives a null
            // VisualMaximum.
            var factor = compositionAmountsHelper.MaterialConstraintFactor(formula, formula, constraint.ExtraConstraintTypeName, constraint.ConstraintType, unitConverterComposition, unitConverterNutrient);
            if (constraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            {
                factor = visualValuesHelper.ApplyFactor100(formula, factor, constraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1;
            }
            constraint.VisualMinimum = constraint.Minimum * factor;
            constraint.VisualMaximum = constraint.Maximum * factor;
            constraint.VisualLowerLimit = constraint.LowerLimit * factor;
            constraint.VisualUpperLimit = constraint.UpperLimit * factor;
            constraint.VisualRootMinimum = constraint.RootMinimum * factor;
            constraint.VisualRootMaximum = constraint.RootMaximum * factor;
        }

        private async Task UpdateExternalConstraintType(FormulaData formula, ExternalMaterialConstraint constraint, string constraintTypeName)
        {
            // The constraint is re-read by id from the formula, so the instance edited is the one
            // the formula holds.
            constraint = formula.ExternalMaterialConstraints.Find(constraint.Id);
            constraint.ConstraintTypeName = constraintTypeName;

            // Only Sum constraints rescale their stored limits; other types change just the name.
            // The name is set before the factor is computed. For example, VisualMinimum 50 with
            // factor 100 stores Minimum 0.5.
            if (constraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
            {
                var factor = await ExternalMaterialConstraintFactor(constraint, formula);
                constraint.Minimum = constraint.VisualMinimum / factor;
                constraint.Maximum = constraint.VisualMaximum / factor;
                constraint.LowerLimit = constraint.VisualLowerLimit / factor;
                constraint.UpperLimit = constraint.VisualUpperLimit / factor;
                constraint.RootMinimum = constraint.VisualRootMinimum / factor;
                constraint.RootMaximum = constraint.VisualRootMaximum / factor;
            }
        }

        private async Task<double?> ExternalMaterialConstraintFactor(ExternalMaterialConstraint constraint, FormulaData formula)
        {
            var constraintType = constraint.ConstraintType;

            var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
            var factor = default(double?);
            // Absolute constraints take the value 1 converted from base to the composition unit
            // system, while all other types take the formula's composition display factor.
            if (constraintType.IsAbsoluteConstraint())
            {
                var converter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
                factor = converter.ConvertValueFromBaseToUnitSystem(1);
            }
            else
            {
                factor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(formula);
            }
            // ApplyFactor100 then adjusts the factor using the IsAbsOrDmConstraint flag. A null
            // result falls back to 1, so the caller's divisions always have a factor.
            factor = visualValuesHelper.ApplyFactor100(formula, factor, constraintType.IsAbsOrDmConstraint());
            return factor ?? 1;
        }
        #endregion
    }
}
