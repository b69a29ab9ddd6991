/*
 * Writes one visual value of an ingredient's consolidated composition constraint in a main formula
 * of the current dimension, and derives the matching stored value. The field is chosen by its
 * property name. The stored value is the new value divided by a factor computed from the
 * constraint's current type, the formula, and the composition and nutrient unit converters. The
 * formula comes from client-side shared state, which is synced and whose dimension data is loaded
 * before the lookup. A missing constraint is created and added first, and the formula's typed id
 * is returned.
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
    /// Executor for setting a specific constraint value (min/max/lower/upper/rootMin/rootMax)
    /// in the consolidated composition of a RecipeMultiblend.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintValue))]
    public class RecipeMultiblendSetConsolidatedCompositionConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

            Ensure.NotNull(args.PassThroughObject,
                $"SharedFunction {nameof(SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintValue)} requires {typeof(RecipeMultiblendSharedState).Name}");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var parsedArgs = args.Json.FromJson<FormulaDataSetConsolidatedCompositionConstraintValueArg>();
            Ensure.That(parsedArgs != null,
                $"SharedFunction {nameof(SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintValue)} requires {nameof(FormulaDataSetConsolidatedCompositionConstraintValueArg)}");

            var formulaId = parsedArgs.FormulaId;
            var ingredientId = parsedArgs.IngredientId;
            var isConcentrate = parsedArgs.IsConcentrate;
            var fieldName = parsedArgs.FieldName;
            double? newValue = parsedArgs.NewValue;

            // Syncing and loading the dimension data come first because the formula lookup below
            // does not sync on its own.
            await sharedState.SyncDataForOptimization();
            var dimensionId = sharedState.CurrentDimensionId;
            await sharedState.Dimensions.GetDimensionData(dimensionId);

            // First() throws if formulaId has no main formula in this dimension.
            var formula = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, dimensionId, new List<int>() { formulaId }).First();

            // Find or create the constraint
            var constraint = formula.ConsolidatedMaterialConstraints.Find(ingredientId, isConcentrate);

            // The helpers and both unit converters are created once and reused by whichever switch
            // case runs.
            var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
            var formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, visualValuesHelper);
            var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
            var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();

            // A constraint created here keeps the type AmountMain, so the factor below is the
            // AmountMain factor, and only the chosen field receives a value.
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

            // A FieldName that matches no case changes nothing, yet the call still returns Ok, and
            // a constraint created above stays in the list.
            switch (fieldName)
            {
                case nameof(ConsolidatedMaterialConstraint.VisualMinimum):
                    // A null newValue clears both the visual and the stored value, since dividing
                    // a null double? yields null.
                    constraint.VisualMinimum = newValue;
                    // The factor is recomputed in each case from constraint.ConstraintType. For
                    // example, a new value of 20 with a factor of 100 stores 0.2, and with the
                    // fallback factor of 1 it stores 20.
                    constraint.Minimum = newValue / ConsolidatedMaterialConstraintFactor(constraint.ConstraintType, formulaDataCalculateCompositionAmountsHelper, formula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualMaximum):
                    constraint.VisualMaximum = newValue;
                    constraint.Maximum = newValue / ConsolidatedMaterialConstraintFactor(constraint.ConstraintType, formulaDataCalculateCompositionAmountsHelper, formula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualLowerLimit):
                    constraint.VisualLowerLimit = newValue;
                    constraint.LowerLimit = newValue / ConsolidatedMaterialConstraintFactor(constraint.ConstraintType, formulaDataCalculateCompositionAmountsHelper, formula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualUpperLimit):
                    constraint.VisualUpperLimit = newValue;
                    constraint.UpperLimit = newValue / ConsolidatedMaterialConstraintFactor(constraint.ConstraintType, formulaDataCalculateCompositionAmountsHelper, formula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualRootMinimum):
                    constraint.VisualRootMinimum = newValue;
                    constraint.RootMinimum = newValue / ConsolidatedMaterialConstraintFactor(constraint.ConstraintType, formulaDataCalculateCompositionAmountsHelper, formula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualRootMaximum):
                    constraint.VisualRootMaximum = newValue;
                    constraint.RootMaximum = newValue / ConsolidatedMaterialConstraintFactor(constraint.ConstraintType, formulaDataCalculateCompositionAmountsHelper, formula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                    break;
            }

            // Returns the typed id of the formula that was edited.
            return FunctionResponse.Ok(new FormulaDataSetConsolidatedCompositionConstraintValueResult(formula.GetTypedId()));
        }

        /// <summary>
        /// Gives the divisor between visual and stored constraint values for a constraint type. It
        /// takes the helper's material constraint factor, with the formula passed as both formula
        /// arguments, and adjusts it through ApplyFactor100 according to IsAbsOrDmConstraint for
        /// that type.
        /// </summary>
        private double ConsolidatedMaterialConstraintFactor(
            BestmixFormulaConsolidatedMaterialConstraintType constraintType,
            FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper,
            FormulaData formula,
            UnitConverterComposition unitConverterComposition,
            UnitConverterNutrient unitConverterNutrient,
            FormulaDataVisualValuesHelper visualValuesHelper)
        {
            double factor = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(formula, formula, constraintType, unitConverterComposition, unitConverterNutrient);
            // When ApplyFactor100 returns null, the factor falls back to 1, so the stored values
            // equal the visual ones.
            factor = visualValuesHelper.ApplyFactor100(formula, factor,
                BestmixFormulaConsolidatedMaterialConstraintTypeExt.IsAbsOrDmConstraint(constraintType)) ?? 1;
            return factor;
        }
    }
}
