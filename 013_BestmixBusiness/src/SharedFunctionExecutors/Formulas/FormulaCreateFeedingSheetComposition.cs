/*
 * Builds the feeding sheet rows for a formula entity and returns them as a JSON object.
 * SetFeedingSheetComposition makes the rows by left-joining material constraints to composition
 * values and to the entity's material infos. It runs once for the formula itself, and again for
 * the first included concentrate sub formula when formulating as concentrate without a concentrate
 * recipe id. After all rows exist, SetFeedingSheetRecipeBaseInfo sets the blocked, fixed and
 * manual flags from the matching sub formulas. Resolving a balance row's constraint type writes
 * that type back into the entity's material infos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaCreateFeedingSheetComposition", false)]
    public class FormulaCreateFeedingSheetComposition : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var feedingSheetComposition = new FeedingSheetRowCollection();

            // When formulating as concentrate without a concentrate recipe id, concentrate
            // constraints are left out here, so the concentrate appears only through its sub
            // formula's rows added below. In every other case all constraints pass.
            await SetFeedingSheetComposition(
                this.Entity.MaterialConstraints.Where(x =>
                {
                    if (this.Entity.FormulateAsConcentrate)
                    {
                        if (!this.Entity.ConcentrateRecipeId.HasValue)
                        {
                            return !x.IsConcentrate;
                        }
                    }

                    return true;
                }),
                this.Entity.Composition,
                x => x.IsConcentrate,
                feedingSheetComposition);

            if (this.Entity.FormulateAsConcentrate)
            {
                if (!this.Entity.ConcentrateRecipeId.HasValue)
                {
                    // Only the first included sub formula flagged IsConcentrate is expanded; if
                    // there is none, no concentrate rows are added.
                    var subConcentrate = this.Entity.IncludedSubFormulas.FirstOrDefault(x => ((Domain.DomainObjects.Formulas.Formula)x).IsConcentrate);
                    if (subConcentrate != null)
                    {
                        // The predicate x => true marks every row from the sub concentrate as
                        // concentrate, whatever its own constraint says.
                        await SetFeedingSheetComposition(
                            ((Domain.DomainObjects.Formulas.Formula)subConcentrate).MaterialConstraints,
                            ((Domain.DomainObjects.Formulas.Formula)subConcentrate).Composition,
                            x => true,
                            feedingSheetComposition);
                    }
                }
            }

            // This runs last so the flags also reach the rows added from the sub concentrate.
            SetFeedingSheetRecipeBaseInfo(feedingSheetComposition);

            return FunctionResponse.Ok().WithJsonObject(feedingSheetComposition);
        }

        /// <summary>
        /// Flags rows that stand for included sub formulas; ingredient rows and rows with no
        /// matching sub formula get all three flags cleared.
        /// </summary>
        private void SetFeedingSheetRecipeBaseInfo(FeedingSheetRowCollection feedingSheetComposition)
        {
            foreach (var fsr in feedingSheetComposition)
            {
                if (fsr.IsIngredient == false)
                {
                    // Rows match sub formulas on typed id; a null IncludedSubFormulas gives null
                    // and falls to the reset branch.
                    var subFormula = this.Entity.IncludedSubFormulas?.FirstOrDefault(x => x.GetTypedId() == fsr.MaterialTypedId);
                    if (subFormula != null)
                    {
                        var subFormulaFormula = (Domain.DomainObjects.Formulas.Formula)subFormula;
                        // Blocked needs both a recipe base row and a blocked sub formula; fixed
                        // and manual need a recipe row whose sub formula's composition state name
                        // equals that state.
                        fsr.IsBlocked = fsr.IsRecipeBase && subFormulaFormula.BlockedRecipe;
                        fsr.IsFixed = fsr.IsRecipe && subFormulaFormula.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
                        fsr.IsManual = fsr.IsRecipe && subFormulaFormula.CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
                    }
                    else
                    {
                        fsr.IsFixed = fsr.IsManual = fsr.IsBlocked = false;
                    }
                }
                else
                {
                    fsr.IsFixed = fsr.IsManual = fsr.IsBlocked = false;
                }
            }
        }

        /// <summary>
        /// Appends one row per joined entry to the shared collection, and the isConcentrate
        /// predicate sets each row's concentrate flag.
        /// </summary>
        private async Task SetFeedingSheetComposition(
            IEnumerable<MaterialConstraint> materialConstraints,
            IEnumerable<CompositionValue> composition,
            Func<MaterialConstraint, bool> isConcentrate,
            FeedingSheetRowCollection feedingSheetComposition)
        {
            // Two left outer joins on DomainKey. A constraint with no composition value or
            // material info still yields one entry with null there. Several matches on either side
            // yield one entry per combination, so one constraint can give more than one row.
            var constraints = materialConstraints.GroupJoin(
                composition,
                materialConstraint => materialConstraint.DomainKey,
                compositionValue => compositionValue.DomainKey,
                (materialConstraint, leftJoined1) => new { materialConstraint, leftJoined1 })
                .SelectMany(
                    a => a.leftJoined1.DefaultIfEmpty(),
                    (a, compositionValue) => new { a, compositionValue })
                .GroupJoin(
                    this.Entity.FormulaMaterialInfos,
                    a => a.a.materialConstraint.DomainKey,
                    materialInfo => materialInfo.DomainKey,
                    (a, leftJoined2) => new { a, leftJoined2 })
                .SelectMany(
                    a => a.leftJoined2.DefaultIfEmpty(),
                    (a, materialInfo) => new { a.a.a.materialConstraint, a.a.compositionValue, materialInfo })
                .ToList();

            // The converter is built once per call and reused for every row's percentage factor.
            var unitConverterComposition =
                    await UnitConverterFactory.BuildUnitCompositionConverter(this.BusinessServices);

            var constraintTypes = BestmixFormulaMaterialConstraintType.GetFeedingSheet();

            feedingSheetComposition.AddRange(
                constraints.Select(x =>
                    {
                        // This stays null for non-balance rows, which then carry no constraint
                        // type name.
                        string constraintTypeName = null;

                        if (x.materialInfo?.Balance is true)
                        {
                            /*
                             * Balance-ingredienten zijn altijd required.
                             */
                            constraintTypeName = x.materialInfo?.ConstraintTypeName;
                            // Resolution order is the material info's type name, then the
                            // constraint's own type, then Absolute if the name found is not in the
                            // feeding sheet type list. For example, a constraint type outside
                            // GetFeedingSheet becomes Absolute.
                            if (constraintTypeName is null)
                            {
                                constraintTypeName = x.materialConstraint.ConstraintType.Name;
                            }

                            if (constraintTypeName is not null &&
                                !constraintTypes.Any(y => y.Name == constraintTypeName))
                            {
                                constraintTypeName = null;
                            }

                            if (constraintTypeName is null)
                            {
                                constraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name;
                            }

                            var materialInfo = x.materialInfo;

                            if (materialInfo is null)
                            {
                                materialInfo = new MaterialInfo(x.materialConstraint.MaterialTypedId, x.materialConstraint.IsConcentrate);
                                this.Entity.FormulaMaterialInfos.Add(materialInfo);
                            }

                            // Writes the resolved name back into the entity's material info, so
                            // the entity itself changes as rows are built.
                            materialInfo.ConstraintTypeName = constraintTypeName;
                        }

                        // This factor scales the minimum and maximum: the unit system value of
                        // base 1 for absolute constraint types, otherwise 100, so a stored minimum
                        // of 0.05 shows as 5.
                        var unitSystemFormulaPercentage = (x.materialInfo?.ConstraintType).IsAbsoluteConstraint() ?
                            unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value :
                            100;

                        // Minimum and maximum are null when no material info matched. The visible
                        // amount is chosen from the resolved type name and the joined composition
                        // value, which may be null.
                        var row = new FeedingSheetRow(
                            x.materialConstraint.Id,
                            x.materialConstraint.MaterialTypeName,
                            isConcentrate.Invoke(x.materialConstraint),
                            x.materialConstraint.IsEnzyme,
                            x.materialConstraint.IsActiveProduct,
                            x.materialInfo?.Balance is true,
                            x.materialInfo?.Minimum * unitSystemFormulaPercentage,
                            x.materialInfo?.Maximum * unitSystemFormulaPercentage,
                            constraintTypeName,
                            VisualAmountOnTypeHelper.VisualAmountOnType(constraintTypeName, x.compositionValue))
                        {
                            GetSubFormula = this.Entity.GetSubFormula,
                            IngredientOverlayDescription = x.materialConstraint.IngredientOverlayDescription,
                            RobotFeeding = x.materialInfo?.RobotFeeding ?? false
                        };

                        return row;
                    }));
        }
    }
}
