/*
 * Turns the solver's list of sub-optimal constraints into display rows for an infeasible formula.
 * Each constraint's RelaxType selects a translate token, and that token's Name becomes the row's
 * message key. The four nutrient kinds (absolute, on product, on DM, on ref) choose a "Total"
 * variant when the entity is a Ration. Constraints named in the optional no-relax list are matched
 * by entity id, relax type and domain key, and their rows are marked as not relaxable. An unknown
 * relax type throws, and MixingSystemMinMaxConstraint yields no row.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaInfeasibleConstraintsHelper
{
    /// <summary>
    /// Returns one row per sub-optimal constraint in input order, except skipped ones; a null
    /// no-relax list means every row is marked relaxable.
    /// </summary>
    public List<FormulaInfeasibleConstraintRow> CreateFormulaInfeasibleConstraintRows(
        DomainObject entity, List<SubOptimalConstraint> subOptimalConstraints, List<FormulaNoRelaxConstraint>? formulaNoRelaxConstraints)
    {
        // Groups the no-relax entries by formula id into sets of (RelaxType, DomainKeyConstraint)
        // pairs, so each later check is one dictionary lookup plus one set lookup; duplicate pairs
        // collapse into one set entry, and the whole value stays null when the list is null.
        var relaxConstraintsCombinations = formulaNoRelaxConstraints
            ?.GroupBy(x => x.FormulaTypedId)
            .ToDictionary(x => x.Key, x => x.Select(y => (y.RelaxType, y.DomainKeyConstraint)).ToHashSet());

        var result = new List<FormulaInfeasibleConstraintRow>();

        foreach (var subConstraint in subOptimalConstraints)
        {
            // The default arm throws, which aborts the whole method, so any RelaxType added later
            // must get an arm here; the entity type is only consulted for the four nutrient kinds
            // that have a Ration "Total" variant.
            var infeasibleConstraintTypeToken = subConstraint.RelaxType switch
            {
                RelaxType.MaterialConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleMaterialConstraint,
                RelaxType.LotConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleLotConstraint,
                RelaxType.ThresholdConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleThresholdConstraint,
                RelaxType.MaxCapacityConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleMaxCapacityConstraint,
                RelaxType.RoundingFactor => BestmixToken.ErrMsg_OptimizeInfeasibleRoundingFactorConstraint,
                RelaxType.NutrientAbsoluteConstraint => entity is Ration
                    ? BestmixToken.ErrMsg_OptimizeInfeasibleNutrientTotalAbsoluteConstraint
                    : BestmixToken.ErrMsg_OptimizeInfeasibleNutrientAbsoluteConstraint,
                RelaxType.NutrientOnProductConstraint => entity is Ration
                    ? BestmixToken.ErrMsg_OptimizeInfeasibleNutrientTotalOnProductConstraint
                    : BestmixToken.ErrMsg_OptimizeInfeasibleNutrientOnProductConstraint,
                RelaxType.NutrientOnDMConstraint => entity is Ration
                    ? BestmixToken.ErrMsg_OptimizeInfeasibleNutrientTotalOnDMConstraint
                    : BestmixToken.ErrMsg_OptimizeInfeasibleNutrientOnDMConstraint,
                RelaxType.NutrientOnRefConstraint => entity is Ration
                    ? BestmixToken.ErrMsg_OptimizeInfeasibleNutrientTotalOnRefConstraint
                    : BestmixToken.ErrMsg_OptimizeInfeasibleNutrientOnRefConstraint,
                RelaxType.TotalNutrientInConcentrateConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientTotalInConcentrateConstraint,
                RelaxType.NutrientBasisAbsoluteConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientBasisAbsoluteConstraint,
                RelaxType.NutrientBasisOnProductConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientBasisOnProductConstraint,
                RelaxType.NutrientBasisOnDMConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientBasisOnDMConstraint,
                RelaxType.NutrientBasisOnRefConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientBasisOnRefConstraint,
                RelaxType.ConcentrateNutrientAbsoluteConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientConcentrateAbsoluteConstraint,
                RelaxType.ConcentrateNutrientOnProductConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientConcentrateOnProductConstraint,
                RelaxType.ConcentrateNutrientOnDMConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientConcentrateOnDMConstraint,
                RelaxType.ConcentrateNutrientOnRefConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleNutrientConcentrateOnRefConstraint,
                RelaxType.ConcentrateRatioNutrientConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleConcentrateRatioNutrientConstraint,
                RelaxType.ConsolidatedMaterialConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleConsolidatedMaterialConstraint,
                RelaxType.SumConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleInternalMaterialSumConstraint,
                RelaxType.RatioConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleInternalMaterialRatioConstraint,
                RelaxType.MainSumConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleInternalMaterialMainSumConstraint,
                RelaxType.MainRatioConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleInternalMaterialMainRatioConstraint,
                RelaxType.MainCombConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleInternalMaterialMainCombConstraint,
                RelaxType.MainNutrientAbsoluteConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleInternalMaterialMainNutrientContributionConstraint,
                RelaxType.ExternalSumConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleExternalMaterialSumConstraint,
                RelaxType.ExternalRatioConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleExternalMaterialRatioConstraint,
                RelaxType.ExternalCombConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleExternalMaterialCombConstraint,
                RelaxType.MinMaxConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleDeclarationMinMaxConstraint,
                RelaxType.NonWaterMinMaxConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleDeclarationNonWaterMinMaxConstraint,
                RelaxType.PriorityConstraint => BestmixToken.ErrMsg_OptimizeInfeasibleDeclarationPriorityConstraint,
                RelaxType.MixingSystemMinMaxConstraint => null, // not present anymore in file, no longer used in optimizer
                _ => throw new Exception("Infeasible constraint type unknown"),
            };
            // A null token comes only from the MixingSystemMinMaxConstraint arm; such constraints
            // get no row.
            if (infeasibleConstraintTypeToken == null)
            {
                continue; //in file but no longer in this software
            }
            // True only when the dictionary is non-empty, has an entry for this constraint's
            // EntityTypedId, and that entry holds the same relax type and domain key. Example: a
            // no-relax entry (formula 7, MaterialConstraint, "M1") and a sub-constraint with the
            // same three values give true.
            var hasConstraintNoRelax = !relaxConstraintsCombinations.IsNullOrEmpty()
                && relaxConstraintsCombinations!.GetValueOrDefault(subConstraint.EntityTypedId)?.Contains((subConstraint.RelaxType, subConstraint.DomainKeyConstraint)) == true;

            // The last argument is the negation of the no-relax match, so in the example above the
            // row is created with false.
            var row = new FormulaInfeasibleConstraintRow(
                subConstraint.EntityTypedId,
                infeasibleConstraintTypeToken.Name,
                subConstraint.ConstraintDetailInfo,
                subConstraint.RelaxType,
                subConstraint.DomainKeyConstraint,
                !hasConstraintNoRelax);
            result.Add(row);
        }
        return result;
    }
}
