/*
 * Keeps a formula's composition in step with its material constraints, fills in external material
 * constraints from a cache, and flattens a nested recipe into a list of leaf composition values
 * with scaled amounts. UnmixComposition starts a recursion that follows recipe-base entries into
 * sub-formulas looked up through the main formula, carrying a running amount factor and
 * evaporation factor down the tree. MapToCompositionValueWithCustomerSite turns each leaf into an
 * output row. GetIngredientsWithCustomerSite walks the same tree through material constraints to
 * collect ingredient keys. Every sub-formula lookup goes through the main formula, so nested
 * formulas must be reachable from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        /// <summary>
        /// Syncs only the given formula, with no recursion: entries without a matching constraint
        /// are dropped unless the formula is a Product, and each constraint lacking an entry gets a
        /// new percentage-based entry.
        /// </summary>
        public void UpdateMaterialsInCompositionOnMainLevel(Formula formula)
        {
            if (!(formula is Product))
            {
                // The matches are copied with ToList first, so the removal does not enumerate the
                // collection it is changing.
                formula.Composition.RemoveRange(formula.Composition.Where(x => formula.MaterialConstraints.GetByDomainKey(x.DomainKey) == null).ToList());
            }

            foreach (var materialConstraint in formula.MaterialConstraints)
            {
                if (formula.Composition.GetByDomainKey(materialConstraint.DomainKey) == null)
                {
                    formula.Composition.Add(new CompositionValue(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate) { AmountBaseName = BestmixAmountBase.Percentage.Name });
                }
            }
        }

        /// <summary>
        /// Same sync as the main-level version, but new entries also take CloneFromId, and each
        /// recipe-base constraint leads into its sub-formula, so the whole tree below this formula
        /// is updated.
        /// </summary>
        public void UpdateMaterialsInComposition(Formula mainFormula, Formula formula)
        {
            if (!(formula is Product))
            {
                formula.Composition.RemoveRange(formula.Composition.Where(x => formula.MaterialConstraints.GetByDomainKey(x.DomainKey) == null).ToList());
            }

            foreach (var materialConstraint in formula.MaterialConstraints)
            {
                if (formula.Composition.GetByDomainKey(materialConstraint.DomainKey) == null)
                {
                    formula.Composition.Add(new CompositionValue(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate) { AmountBaseName = BestmixAmountBase.Percentage.Name, CloneFromId = materialConstraint.CloneFromId });
                }

                if (materialConstraint.IsRecipeBase)
                {
                    var subFormula = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
                    UpdateMaterialsInComposition(mainFormula, subFormula);
                }
            }
        }

        /// <summary>
        /// For each main formula and each of its included sub-formulas, gives one external material
        /// constraint for every cached external constraint, reusing existing rows that match by Id
        /// and creating defaults for the rest.
        /// </summary>
        private async Task FillMissingExternalConstraints(List<Formula> mainFormulas)
        {
            if (mainFormulas.Any())
            {
                var externalConstraints = await _businessServices.DomainObjectCache.Cache<ExternalConstraint>(true);
                foreach (var formula in mainFormulas.Concat(mainFormulas.SelectMany(x => x.IncludedSubFormulas, (x, y) => y)))
                {
                    // This is a left outer join: DefaultIfEmpty yields null where the formula has
                    // no row for a cached constraint. A formula holding two rows with the same Id
                    // produces two results. Results are ordered by constraint Id.
                    var externalMaterialConstraints = externalConstraints.SelectMany(externalConstraint => formula.ExternalMaterialConstraints.Where(externalMaterialConstraint => externalMaterialConstraint.Id == externalConstraint.Id).DefaultIfEmpty(), (externalConstraint, externalMaterialConstraint) => new { externalConstraint, externalMaterialConstraint }).OrderBy(fgd => fgd.externalConstraint.Id).Select(a =>
                        {
                            var externalConstraint = a.externalConstraint;
                            // A missing row gets the Absolute type when the cached constraint is a
                            // Ratio constraint, and AmountMain otherwise.
                            var externalMaterialConstraint = a.externalMaterialConstraint ?? new ExternalMaterialConstraint
                            {
                                Id = a.externalConstraint.Id,
                                ConstraintTypeName = a.externalConstraint.ExtraConstraintType == BestmixExternalMaterialConstraintType.Ratio ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name
                            };

                            return new
                            {
                                externalConstraint,
                                externalMaterialConstraint
                            };
                        })
                        .ToList();

                    externalMaterialConstraints.ForEach(x => { x.externalMaterialConstraint.ExtraConstraintTypeName = x.externalConstraint.ExtraConstraintType.Name; });
                    // Matched rows are removed and the joined rows appended, so rows whose Id has
                    // no cached constraint stay at the front, and the rest follow in Id order.
                    formula.ExternalMaterialConstraints.RemoveAll(x => externalMaterialConstraints.Any(y => y.externalConstraint.Id == x.Id));
                    formula.ExternalMaterialConstraints.AddRange(externalMaterialConstraints.Select(x => x.externalMaterialConstraint));
                }
            }
        }

        /// <summary>
        /// Starts the recursion with factor 1, evaporation factor 1, no main id, no main name, no
        /// overlay price and not a concentrate. The composition defaults to the main formula's own.
        /// </summary>
        public List<CompositionValueWithCustomerSite> UnmixComposition(Formula mainFormula, Formula formula, bool alsoRejected = false, IEnumerable<CompositionValue> composition = null, Dictionary<Formula, Formula> formulaUsedIn = null, Func<Formula, CompositionValue, bool> unmixRecipeBaseValidator = null, bool forceFullUnmix = false)
        {
            if (composition == null)
            {
                composition = mainFormula.Composition;
            }

            return UnmixCompositionRecursive(mainFormula, alsoRejected, formula, composition, new List<CompositionValueWithCustomerSite>(), 1, null, null, null, false, 1d, formulaUsedIn: formulaUsedIn, unmixRecipeBaseValidator: unmixRecipeBaseValidator, forceFullUnmix: forceFullUnmix);
        }

        /// <summary>
        /// Appends leaf rows to unmixedComposition and returns that same list. Example: a top-level
        /// recipe-base entry of 40 whose absolute sub-formula sums to 200 with evaporation factor 1
        /// gives divider 200 and child factor 1 * 40 / 200 = 0.2, so a child entry of 50 yields
        /// Value 10.
        /// </summary>
        private List<CompositionValueWithCustomerSite> UnmixCompositionRecursive(Formula mainFormula, bool alsoRejected, Formula formula, IEnumerable<CompositionValue> composition, List<CompositionValueWithCustomerSite> unmixedComposition, double? factor, int? mainId, string mainMaterialTypeName, double? overlayPrice, bool isConcentrate, double evaporationFactor, Dictionary<Formula, Formula> formulaUsedIn = null, Func<Formula, CompositionValue, bool> unmixRecipeBaseValidator = null, bool forceFullUnmix = false)
        {
            // Evaporation factors multiply along the path. The overlay price is kept from the
            // nearest ancestor that set one.
            evaporationFactor *= formula.EvaporationFactor;
            overlayPrice ??= formula.OverlayPrice;
            unmixRecipeBaseValidator ??= (_, _) => true;
            // ToDictionary throws if two constraints with an enzyme model share a DomainKey.
            var enzymeModels = formula.MaterialConstraints.Where(x => x.EnzymeModel != null)
                .ToDictionary(x => x.DomainKey, x => x.EnzymeModel);

            foreach (var compositionValue in composition)
            {
                if (compositionValue.IsRecipeBase)
                {
                    // A recipe base with no or zero absolute amount is skipped entirely, with no
                    // row and no expansion, unless alsoRejected is set.
                    if (!alsoRejected && compositionValue.AmountAbsolute is null or 0)
                    {
                        continue;
                    }

                    var continueUnmix = unmixRecipeBaseValidator.Invoke(mainFormula, compositionValue);

                    if (continueUnmix)
                    {
                        var subFormula = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                        // A sub-formula that allows manual analysis is emitted as one row rather
                        // than expanded.
                        if (subFormula.AllowManualAnalysis)
                            continueUnmix = false;
                        // Both operands are plain bools, so | gives the same result as ||. When
                        // forceFullUnmix expands an entry that continueUnmix rejected, that entry
                        // is also added as its own row below. forceFullUnmix is not passed to the
                        // nested call, so it only acts at the first level.
                        if (continueUnmix | forceFullUnmix)
                        {
                            // Only the first parent found for each sub-formula is recorded.
                            formulaUsedIn?.GetOrAddValueForKey(subFormula, () => formula);
                            var divider = 1d;
                            if (subFormula.IsConcentrate || subFormula.HasAbsoluteComposition)
                            {
                                // Dividing the summed absolute amounts by the evaporation factor
                                // scales the parent's amount over the sub-formula's batch. A zero
                                // sum falls back to 1 to avoid dividing by zero.
                                divider = subFormula.Composition.Sum(x => x.AmountAbsolute ?? 00) / subFormula.EvaporationFactor;
                                if (divider == 0d)
                                {
                                    divider = 1;
                                }
                            }
                            // The first recipe base on the path fixes mainId and
                            // mainMaterialTypeName. For a concentrate sub-formula they stay null
                            // unless the main formula has a ConcentrateRecipeId, which leaves a
                            // deeper level free to set them. A null factor or amount makes the
                            // child factor null.
                            UnmixCompositionRecursive(mainFormula, alsoRejected, subFormula, subFormula.Composition, unmixedComposition, factor * compositionValue.AmountAbsolute / divider, mainId ?? (subFormula.IsConcentrate ? mainFormula.ConcentrateRecipeId == null ? default(int?) : compositionValue.Id : compositionValue.Id), mainMaterialTypeName ?? (subFormula.IsConcentrate ? mainFormula.ConcentrateRecipeId == null ? null : compositionValue.MaterialTypeName : compositionValue.MaterialTypeName), overlayPrice, isConcentrate || subFormula.IsConcentrate, evaporationFactor, formulaUsedIn: formulaUsedIn, unmixRecipeBaseValidator: unmixRecipeBaseValidator);

                        }
                    }

                    if (!continueUnmix)
                    {
                        var compositionValueWithCustomerSite = MapToCompositionValueWithCustomerSite(compositionValue, formula.GetTypedId(), factor, isConcentrate, mainId, mainMaterialTypeName,
                            evaporationFactor, formula.CustomerId, formula.SiteId, enzymeModels.GetValueForKey(compositionValue.DomainKey), overlayPrice);
                        unmixedComposition.Add(compositionValueWithCustomerSite);
                    }
                }
                else
                {
                    var compositionValueWithCustomerSite = MapToCompositionValueWithCustomerSite(compositionValue, formula.GetTypedId(), factor, isConcentrate, mainId, mainMaterialTypeName,
                        evaporationFactor, formula.CustomerId, formula.SiteId, enzymeModels.GetValueForKey(compositionValue.DomainKey), overlayPrice);
                    unmixedComposition.Add(compositionValueWithCustomerSite);
                }
            }

            return unmixedComposition;
        }

        public CompositionValueWithCustomerSite MapToCompositionValueWithCustomerSite(CompositionValue compositionValue,
            NorrorelTypedId formulaTypedId,
            double? factor,
            bool isConcentrate,
            int? mainId,
            string mainMaterialTypeName,
            double evaporationFactor,
            int customerId,
            int siteId,
            EnzymeModel enzymeModel,
            double? overlayPrice)
        {
            // If either the amount or the factor is null, both Value and ValueOutgoing are null.
            // ValueOutgoing divides by the accumulated evaporation factor, so a factor of 0.8
            // turns 10 into 12.5.
            var amount = compositionValue.AmountAbsolute * factor;
            return new CompositionValueWithCustomerSite
            {
                FormulaTypedId = formulaTypedId,
                Id = compositionValue.Id,
                MaterialTypeName = compositionValue.MaterialTypeName,
                IsConcentrate = compositionValue.IsConcentrate || isConcentrate,
                MainId = mainId ?? compositionValue.Id,
                MainMaterialTypeName = mainMaterialTypeName ?? compositionValue.MaterialTypeName,
                Value = amount,
                ValueOutgoing = amount / evaporationFactor,
                CustomerId = customerId,
                SiteId = siteId,
                CompositionValue = compositionValue,
                EnzymeModel = enzymeModel,
                RecipeOverlayPrice = overlayPrice
            };
        }

        /// <summary>
        /// Collects (material id, customer id, site id, formula typed id) tuples. Tuple equality
        /// compares values, so the set removes repeats of the same ingredient in the same formula.
        /// </summary>
        public HashSet<Tuple<int, int, int, NorrorelTypedId>> GetIngredientsWithCustomerSite(Formula mainFormula)
        {
            HashSet<Tuple<int, int, int, NorrorelTypedId>> ingredients = new();

            void GetIngredientsWithCustomerSiteRecursive(Formula formula)
            {
                foreach (var materialConstraint in formula.MaterialConstraints)
                {
                    if (materialConstraint.IsIngredient)
                    {
                        ingredients.Add(new Tuple<int, int, int, NorrorelTypedId>(materialConstraint.Id, formula.CustomerId, formula.SiteId, formula.GetTypedId()));
                    }
                    else
                    {
                        // Any constraint that is not an ingredient is resolved through the main
                        // formula and walked recursively.
                        GetIngredientsWithCustomerSiteRecursive(mainFormula.GetSelfOrSubFormula(materialConstraint.MaterialTypedId));
                    }
                }
            }

            GetIngredientsWithCustomerSiteRecursive(mainFormula);
            return ingredients;
        }

        /// <summary>
        /// Delegates to FormulaCompositionDisplayHelper so callers can reach the check through this
        /// helper.
        /// </summary>
        public bool IsOnBatchWeight(Formula formula)
        {
            return FormulaCompositionDisplayHelper.IsOnBatchWeight(formula);
        }

    }
}
