/*
 * Checks the swing constraints of a multiblend recipe's main formulas and collects error rows in a
 * result that is always returned as OK, even when errors were found. It needs the client-side
 * RecipeMultiblendSharedState passed in PassThroughObject, which supplies dimension data and main
 * formulas. A multi-dimension recipe is checked for the current and future dimensions from
 * FirstDimensionId; otherwise only CurrentDimensionId is checked. In each dimension, only main
 * formulas with SwingUseConstraints set whose recipe participates in the forecast are validated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendValidateSwingConstraints))]
public class RecipeMultiblendValidateSwingConstraints : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
  public override async System.Threading.Tasks.Task<FunctionResponse> Execute(FunctionArgument args)
  {
    // NOTE - Do not copy and reuse this kind of code it has been made possible by using client side code that is not serialized to the frontend!
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendValidateSwingConstraints)} requires {nameof(RecipeMultiblendSharedState)}");
    // A PassThroughObject of another type makes this cast throw InvalidCastException.
    RecipeMultiblendSharedState? sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

    // One error list gathers rows from all dimensions, so a formula checked in two dimensions can
    // add rows twice.
    RecipeMultiblendValidateSwingConstraintsResult result = new RecipeMultiblendValidateSwingConstraintsResult();
    RecipeMultiblendDimensionHelper dimHelper = new RecipeMultiblendDimensionHelper(Entity);
    var dimensionIds = Entity.IsMultiDimension ? dimHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId) : new List<int> { sharedState.CurrentDimensionId };

    foreach (var dimensionId in dimensionIds)
    {
      var dimData = await sharedState.Dimensions.GetDimensionData(dimensionId);
      var forecastHelper = new Helpers.Multiblend.MultiblendForecastHelper(Entity, dimData.ForecastList);
      // Participation counts valid main formulas in use with enough forecast.
      var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, onLoad: false, optimizationOnly: false);
      // Ignore non-main formulas and non-swing mains in formula loop
      var mainFormulas = (from mainFormula in await sharedState.Dimensions.GetMainFormulas(Entity, dimensionId) where mainFormula.SwingUseConstraints && recipeIdsThatParticipate.Contains(mainFormula.RecipeId) select mainFormula);
      foreach (var mainFormula in mainFormulas)
      {
        // Appends rows to result.FormulaErrors instead of returning a value.
        HasValidSwingConstraints(mainFormula, result.FormulaErrors);
      }
    }

    return FunctionResponse.Ok(result);
  }


  /// <summary>
  /// Compares each active swing range with its own bounds and with the matching regular constraint
  /// of the formula. Each problem adds a row with the formula's TypedId and a token for materials,
  /// external materials or nutrients, so one constraint can add two rows.
  /// </summary>
  private void HasValidSwingConstraints(FormulaData mainFormula, List<FormulaMessageRow> errorMsg)
  {
    // Only active swing constraints are kept, keyed by MaterialTypedId; ToDictionary throws if two
    // active entries share a key.
    var materialConstraints = mainFormula.SwingConstraints.MaterialConstraints.Where(x => x.Active).ToDictionary(x => x.MaterialTypedId);
    var externalMaterialConstraints = mainFormula.SwingConstraints.ExternalMaterialConstraints.Where(x => x.Active).ToDictionary(x => x.ExternalConstraintId);
    // Only OnProduct nutrient constraints are kept, keyed by Id, which the swing nutrient loop
    // matches against NutrientId.
    var nutrientConstraints = mainFormula.NutrientConstraints.Where(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name).ToDictionary(x => x.Id);
    var swingNutrientConstraints = mainFormula.SwingConstraints.NutrientConstraints.Where(x => x.Active).ToList();

    foreach (MaterialConstraint materialConstraint in mainFormula.MaterialConstraints)
    {
      // Material constraints without an active swing counterpart are skipped.
      SwingMaterialConstraint? swingMaterialConstraint = materialConstraints.GetValueForKey(materialConstraint.MaterialTypedId);
      if (swingMaterialConstraint != null)
      {
        if (swingMaterialConstraint.Minimum > swingMaterialConstraint.Maximum)
        {
          errorMsg.Add(new FormulaMessageRow(mainFormula.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMaterialValidationError)));
        }

        // The overlap test applies only to Amount and AmountRecipe constraints; other types get
        // just the inverted range check.
        if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name || materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
        {
          // Flags a swing range that does not reach the formula's range: with formula Minimum 10
          // and Maximum 20, a swing Minimum of 25 fails on 25 > 20 and a swing Maximum of 5 fails
          // on 5 < 10.
          if (swingMaterialConstraint.Minimum > materialConstraint.Maximum || swingMaterialConstraint.Minimum > materialConstraint.UpperLimit || swingMaterialConstraint.Maximum < materialConstraint.Minimum || swingMaterialConstraint.Maximum < materialConstraint.LowerLimit)
          {
            errorMsg.Add(new FormulaMessageRow(mainFormula.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMaterialValidationError)));
          }
        }
      }
    }

    foreach (ExternalMaterialConstraint externalConstraint in mainFormula.ExternalMaterialConstraints)
    {
      SwingExternalMaterialConstraint? swingExternalConstraint = externalMaterialConstraints.GetValueForKey(externalConstraint.Id);
      if (swingExternalConstraint != null)
      {
        if (swingExternalConstraint.Minimum > swingExternalConstraint.Maximum)
        {
          errorMsg.Add(new FormulaMessageRow(mainFormula.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeExternalMaterialConstraintValidationError)));
        }
        // Only AmountMain external constraints get the overlap test against the formula's bounds
        // and limits.
        if (externalConstraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name)
        {
          if (swingExternalConstraint.Minimum > externalConstraint.Maximum || swingExternalConstraint.Minimum > externalConstraint.UpperLimit || swingExternalConstraint.Maximum < externalConstraint.Minimum || swingExternalConstraint.Maximum < externalConstraint.LowerLimit)
          {
            errorMsg.Add(new FormulaMessageRow(mainFormula.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeExternalMaterialConstraintValidationError)));
          }
        }
      }
    }

    foreach (SwingNutrientConstraint nutrient in swingNutrientConstraints)
    {
      // Unlike materials, a swing nutrient's inverted range is flagged even with no matching
      // OnProduct constraint.
      if (nutrient.Minimum > nutrient.Maximum)
      {
        errorMsg.Add(new FormulaMessageRow(mainFormula.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNutrientValidationError)));
      }
      NutrientConstraint? mainNutrient = nutrientConstraints.GetValueForKey(nutrient.NutrientId);
      if (mainNutrient != null)
      {
        if (nutrient.Minimum > mainNutrient.Maximum || nutrient.Minimum > mainNutrient.UpperLimit || nutrient.Maximum < mainNutrient.Minimum || nutrient.Maximum < mainNutrient.LowerLimit)
        {
          errorMsg.Add(new FormulaMessageRow(mainFormula.Model.TypedId, new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNutrientValidationError)));
        }
      }
    }
  }

}
