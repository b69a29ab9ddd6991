/*
 * Builds a price comparison table for a formula across several ingredient price lists. Execute
 * clones the entity into _entity and filters the requested price list ids down to those whose
 * customer matches and that the user may read. It then builds a flat row collection: fixed total
 * rows first, then one row per composition material, with sub recipe materials placed depth-first
 * after their parent row. CalculatePrices switches the working clone to each price list in turn
 * through shared functions and reads the recalculated visual prices. It appends one
 * PriceComparisonValue per price list to every row, each compared against the values stored while
 * the reference price list was active.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// The attribute ties this executor to the FormulaComposePriceComparisonRows shared function,
    /// and the generic argument makes Entity a Formula.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaComposePriceComparisonRows))]
    public class FormulaComposePriceComparisonRows : BestmixSharedFunctionExecutor<Formula>
    {
        /// <summary>
        /// Working clone that the price list shared functions mutate; Entity is only read or
        /// cloned, so switching back to the original prices is done by recloning it.
        /// </summary>
        private Formula _entity;
        /// <summary>
        /// Keys of the synthetic total rows; CalculatePrices switches on these exact strings, and a
        /// total row with any other key throws ArgumentException.
        /// </summary>
        public const string PRICE_ROW_HIERARCHICAL_KEY = "PriceRow";
        public const string TOTAL_ROW_HIERARCHICAL_KEY = "TotalRow";
        public const string TOTAL_CONCENTRATE_ROW_HIERARCHICAL_KEY = "TotalConcentrateRow";
        public const string PRICE_CONCENTRATE_ROW_HIERARCHICAL_KEY = "PriceConcentrateRow";

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The single int is the reference price list; the int list holds the price lists to
            // compare, and null entries are dropped later.
            var referenceIngredientPricelistId = args.Int;
            var ingredientPricelistIds = args.IntList;
            // Cloning before any price list is applied keeps Entity unchanged, so CalculatePrices
            // can compare against it and restore from it.
            _entity = Entity.Clone();
            var compositionRowArg = await CalculatePriceComparisonCompositionRows(referenceIngredientPricelistId, ingredientPricelistIds);
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(compositionRowArg));
        }

        /// <summary>
        /// Returns the rows with their per-price-list values together with the filtered id list,
        /// whose order matches the order of every row's PriceComparisonValues.
        /// </summary>
        private async Task<FormulaPriceComparisonRowsArg> CalculatePriceComparisonCompositionRows(int? referenceIngredientPricelistId, List<int?> ingredientPricelistIds)
        {
            var hasAbsoluteComposition = _entity.HasAbsoluteComposition;
            //remove all no valid pricelists ids based on customerId and permission for current user
            var validOrderedPricelistIds = await GetValidOrderedPricelistIds(referenceIngredientPricelistId , ingredientPricelistIds);


            //Prepare Composition Rows
            var compositionRows = new PriceComparisonCompositionRowCollection();
            // The total rows without product on top exist only for an absolute composition, and
            // the concentrate variants only when formulating as concentrate.
            if (hasAbsoluteComposition)
            {
                compositionRows.Add(new PriceComparisonCompositionRow
                {
                    HierarchicalKey = TOTAL_ROW_HIERARCHICAL_KEY,
                    IsTotalRow = true,
                    HasAbsoluteComposition = true,
                });

                if(_entity.FormulateAsConcentrate)
                {
                    compositionRows.Add(new PriceComparisonCompositionRow
                    {
                        HierarchicalKey = TOTAL_CONCENTRATE_ROW_HIERARCHICAL_KEY,
                        IsTotalRow = true,
                        IsConcentrateTotalRow = true,
                        HasAbsoluteComposition = true,
                    });
                }
            }

            //higher order overrides concentrates so for those we need to use different results
            var priceRow = new PriceComparisonCompositionRow
            {
                HierarchicalKey = PRICE_ROW_HIERARCHICAL_KEY,
                IsTotalRow = true,
                HasAbsoluteComposition = false,
            };
            // The price row is added in every case, so every result has at least one total row.
            compositionRows.Add(priceRow);

            if (_entity.FormulateAsConcentrate)
            {
                compositionRows.Add(new PriceComparisonCompositionRow
                {
                    HierarchicalKey = PRICE_CONCENTRATE_ROW_HIERARCHICAL_KEY,
                    IsTotalRow = true,
                    IsConcentrateTotalRow = true,
                    HasAbsoluteComposition = false,
                });
            }

            // For a concentrate formulation the material rows come from the included sub formula
            // flagged IsConcentrate, and First requires one to exist.
            var formula = _entity.FormulateAsConcentrate ? _entity.IncludedSubFormulas.First(x => x.IsConcentrate) : _entity;
            // A null parent marks top-level materials, which HierarchicalKey may prefix with
            // "Concentrate|" instead of a parent key.
            AddRows(formula, null, compositionRows);

            // Prices are filled only after all rows exist, because child rows look up their parent
            // row by key during the calculation.
            await CalculatePrices(compositionRows, referenceIngredientPricelistId, validOrderedPricelistIds);
            return new FormulaPriceComparisonRowsArg
            {
                PriceComparisonCompositionRowCollection = compositionRows,
                IngredientPricelistIds = validOrderedPricelistIds
            };
        }

        /// <summary>
        /// Appends one row per material of the formula in MaterialConstraints.Sequence order and
        /// recurses into sub recipes, producing a depth-first, pre-order flat list.
        /// </summary>
        private void AddRows(Formula formula, PriceComparisonCompositionRow parentRow
            , PriceComparisonCompositionRowCollection compositionRows)
        {
            // Inner join on DomainKey: a composition value without a matching material constraint,
            // or the reverse, produces no row.
            foreach(var item in formula.Composition
                .Join(
                    formula.MaterialConstraints,
                    compositionValue => compositionValue.DomainKey,
                    materialConstraint => materialConstraint.DomainKey,
                    (compositionValue, materialConstraint) => new { compositionValue, materialConstraint })
                .OrderBy(a => a.materialConstraint.Sequence)
                .Select(a => (a.compositionValue, a.materialConstraint)))
            {
                var compositionValue = item.compositionValue;
                var materialConstraint = item.materialConstraint;

                var row = new PriceComparisonCompositionRow(compositionValue.MaterialTypedId, materialConstraint.IsEnzyme, materialConstraint.IsActiveProduct)
                {
                    HierarchicalKey = HierarchicalKey(parentRow, compositionValue, materialConstraint.IsRecipeBase),
                    ParentHierarchicalKey = parentRow?.HierarchicalKey,
                    VisualAmount = compositionValue.VisualAmountPercentageMainFE,
                    VisualAmountAbsolute = compositionValue.VisualAmountAbsoluteMainFE,
                    VisualAmountAbsoluteDM = compositionValue.VisualAmountAbsoluteDMMainFE,
                    VisualAmountPercentageConcentrate = compositionValue.VisualAmountPercentageConcentrate,
                    Amount = compositionValue.AmountAbsolute,
                    MaterialConstraint = materialConstraint,
                    CompositionValue = compositionValue,
                    PriceComparisonValues = [],
                    IngredientOverlayDescription = compositionValue.IngredientOverlayDescription,
                };
                // The row is added before its children, so in CalculatePrices a parent's value for
                // the current price list already exists when its children are processed.
                compositionRows.Add(row);

                if (materialConstraint.IsRecipeBase)
                {
                    // Sub recipe rows also keep the clone source id, the same substitution used
                    // when building their hierarchical key.
                    row.RecipeBaseCloneMaterialTypedId = GetCloneFromIdTypedId(true, materialConstraint.MaterialTypedId);

                    var subFormula = _entity.GetSubFormula(materialConstraint.MaterialTypedId);
                    row.ListIngredientPriceListId = subFormula?.IngredientPricelistId;
                    row.IsPriceOverlay = compositionValue.IsPriceOverlay;
                    // A blocked sub recipe still gets its own row, but its materials are listed
                    // only for users with the ignore-blocked-recipe permission.
                    if (!subFormula.BlockedRecipe ||
                        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                    {
                        AddRows(subFormula, row, compositionRows);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the lookup key used for parent links and reference values, for example parent key
        /// P and material part M give "P|M".
        /// </summary>
        private string HierarchicalKey(PriceComparisonCompositionRow parentRow, CompositionValue compositionValue, bool isRecipeBase)
        {
            var hierarchicalKeyPart = GetCloneFromIdTypedId(isRecipeBase, compositionValue.MaterialTypedId);

            // Nested rows inherit the full parent path, so the same material under two different
            // sub recipes gets distinct keys.
            if (parentRow!=null)
            {
                //a material of a sub recipe
                return $"{parentRow.HierarchicalKey}|{hierarchicalKeyPart}";
            }
            //a material of the main recipe
            if (!compositionValue.IsConcentrate)
            {
                return $"{hierarchicalKeyPart}";
            }

            // Top-level concentrate materials get a prefix so their keys differ from those of
            // non-concentrate materials with the same id.
            return $"Concentrate|{hierarchicalKeyPart}";
        }

        /// <summary>
        /// returns the original material 
        /// </summary>
        /// <param name="isRecipeBase"></param>
        /// <param name="materialTypedId"></param>
        /// <returns></returns>
        private NorrorelTypedId GetCloneFromIdTypedId(bool isRecipeBase, NorrorelTypedId materialTypedId)
        {
            // Zero means no clone source, so the id is returned unchanged; materials that are not
            // recipe bases always keep their own id.
            var cloneFromId =0;
            if (isRecipeBase)
            {
                var subFormula = _entity.GetSubFormula(materialTypedId);
                cloneFromId = subFormula.CloneFromId;
            }

            if(cloneFromId != 0)
            {
                // Only the numeric id is replaced, and the domain type name is kept.
                materialTypedId = NorrorelTypedId.Create(materialTypedId.DomainTypeName, cloneFromId);
            }

            return materialTypedId;
        }

        /// <summary>
        /// Returns the requested ids, reference first, keeping only price lists that exist, belong
        /// to the formula's customer or the system customer -1, and are readable by the current
        /// user.
        /// </summary>
        private async Task<List<int>> GetValidOrderedPricelistIds(int? referenceIngredientPricelistId,IEnumerable<int?> ingredientPricelistIds)
        {
            var orderedPricelistIds = new List<int>();
            if (referenceIngredientPricelistId.HasValue)
            {
                // The reference goes first so it is the first price list processed in
                // CalculatePrices and its values are stored before any comparison needs them.
                orderedPricelistIds.Add(referenceIngredientPricelistId.Value);
            }

            orderedPricelistIds.AddRange(ingredientPricelistIds.Where(x => x.HasValue).Select(x => x.Value));
            // Duplicates are removed, so each price list is applied once and a row key cannot be
            // stored twice in initialCostValues.
            orderedPricelistIds = orderedPricelistIds.Distinct().ToList();

            //remove all no valid ListPricelist based on customerId
            var possibleCustomers = new HashSet<int>()
            {
                _entity.CustomerId
            };

            // System defined price lists (customer -1) are always allowed; when the formula itself
            // is system defined, the set holds -1 only.
            if(_entity.CustomerId != -1)
            {
                possibleCustomers.Add(-1);
            }//System defined

            //remove all no valid pricelists with no permissions for the current user
            await BusinessServices.ListObjectCache.CacheListObjects<ListIngredientPricelist>(orderedPricelistIds);
            // The cache call first ensures the objects are loaded so this Get can read them;
            // missing entries are skipped by the null check below.
            var priceListsFromList = BusinessServices.ListObjectCache.Get<ListIngredientPricelist>(orderedPricelistIds);

            var allValidPricelistsId = new List<int>();
            foreach (var priceList in priceListsFromList)
            {
                // The customer check runs first so the asynchronous permission check is skipped
                // for price lists that are already excluded.
                var priceListHasValidPermissions = priceList != null && possibleCustomers.Contains(priceList.CustomerId);
                if (priceListHasValidPermissions)
                {
                    priceListHasValidPermissions = await BusinessServices.SecurityManager.HasEntityPermission(priceList, Norrorel.Framework.Enums.EntityPermission.Read);

                }
                if (priceListHasValidPermissions)
                {
                    allValidPricelistsId.Add(priceList.Id);
                }
            }
            // Filtering the ordered list rather than the cache result keeps the caller's order; if
            // the reference is filtered out, no reference values are ever stored.
            return orderedPricelistIds.Where(x => allValidPricelistsId.Contains(x)).ToList();
        }
        /// <summary>
        /// For each price list, applies it to _entity, then appends one value to every row in list
        /// order, so a row's value at index i belongs to the i-th price list id.
        /// </summary>
        private async Task CalculatePrices(IEnumerable<PriceComparisonCompositionRow> compositionRows, int? referenceIngredientPricelistId, IEnumerable<int> pricelistIds)
        {
            //# # prepare UnitConverter
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

            //# # Preserve Preise
            var initialCostValues = new Dictionary<string, Tuple<double?, double?, double?>>();


            // prices of the compositions will be cached by SharedFunctions.FormulaSetIngredientPricelistOverride they do not need to be load again
            foreach (var currentPricelistId in pricelistIds)
            {
                //back on the pricelist of the original formula: restore its prices instead of setting the pricelist again
                if (currentPricelistId == GetIngredientPricelist(Entity) && currentPricelistId != GetIngredientPricelist(_entity))
                {
                    // Returning to the original price list reclones Entity, restoring its own
                    // prices instead of reapplying the list; when _entity already uses it, it
                    // falls through to the branches below.
                    _entity = Entity.Clone();
                }
                else if (_entity.FormulateAsConcentrate)
                {
                    //Set concentrate pricelist
                    await ExecuteSharedFunction(SharedFunction.RationSetConcentrateIngredientPricelist, _entity, new FunctionArgument().WithInt(currentPricelistId).WithBool(false));
                }
                else
                {
                    // For a product, custom prices are cleared before its own price list is
                    // reapplied.
                    if (Entity is Product)
                    {
                        //Remove old custom price
                        if (currentPricelistId == GetIngredientPricelist(Entity))
                        {
                            _entity.Prices.Clear();
                        }
                    }
                    //Set right pricelist
                    await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelistOverride, _entity, new FunctionArgument().WithInt(currentPricelistId));
                }

                // Material cost of the whole formula, net of added cost, margin and production
                // cost, used as the denominator for each material's percentage share.
                var overallValue = (_entity.FormulateAsConcentrate
                        ? _entity.VisualConcentratePriceOnProductOnTop.VisualValue.ToNullableDouble() - _entity.VisualAddedCostConcentrate.GetValueOrDefault()
                        : (_entity.HasAbsoluteComposition ? _entity.VisualTotalPriceOnTop.VisualValue.ToNullableDouble() : _entity.VisualTotalPriceOnProductOnTop.VisualValue.ToNullableDouble()) - _entity.VisualAddedCost.GetValueOrDefault())
                    - _entity.VisualMargin.GetValueOrDefault()
                    - _entity.VisualProductionCost.GetValueOrDefault();

                // Same source of material prices as the rows were built from in
                // CalculatePriceComparisonCompositionRows.
                var composition = _entity.FormulateAsConcentrate ? _entity.IncludedSubFormulas.First(x => x.IsConcentrate).Composition : _entity.Composition;

                foreach (var compositionRow in compositionRows)
                {
                    var row = new PriceComparisonValue();
                    compositionRow.PriceComparisonValues.Add(row);

                    double? valuePrice, valueContribution, valuePricePercent, referenceValuePrice;
                    if (compositionRow.IsTotalRow)
                    {
                        // Each total row reads its own visual total, net of the matching added
                        // cost; margin and production cost are subtracted next.
                        var totalValueMaterials = compositionRow.HierarchicalKey switch
                        {
                            TOTAL_ROW_HIERARCHICAL_KEY => _entity.VisualTotalPriceOnTop.VisualValue.ToNullableDouble() - _entity.VisualAddedCost.GetValueOrDefault(),
                            TOTAL_CONCENTRATE_ROW_HIERARCHICAL_KEY => _entity.VisualConcentratePriceOnTop.VisualValue.ToNullableDouble() - _entity.VisualAddedCostConcentrate.GetValueOrDefault(),
                            PRICE_ROW_HIERARCHICAL_KEY => _entity.VisualTotalPriceOnProductOnTop.VisualValue.ToNullableDouble() - _entity.VisualAddedCost.GetValueOrDefault(),
                            PRICE_CONCENTRATE_ROW_HIERARCHICAL_KEY => _entity.VisualConcentratePriceOnProductOnTop.VisualValue.ToNullableDouble() - _entity.VisualAddedCostConcentrate.GetValueOrDefault(),
                            _ => throw new ArgumentException(),
                        };

                        valuePrice = (totalValueMaterials - _entity.VisualMargin.GetValueOrDefault() - _entity.VisualProductionCost.GetValueOrDefault());
                        //initial values
                        if (currentPricelistId == referenceIngredientPricelistId)
                        {
                            // Reference values are stored only while the reference price list is
                            // active; Add throws if a key repeats.
                            initialCostValues.Add(compositionRow.HierarchicalKey, new Tuple<double?, double?, double?>(valuePrice, null, null));
                        }
                        //always use the first price list as reference
                        referenceValuePrice = initialCostValues.GetValueForKey(compositionRow.HierarchicalKey)?.Item1;
                    }
                    else
                    {
                        PriceComparisonCompositionRow parentSubFormula = null;
                        bool isParentMaterialPriceOverlay = false;
                        // Sub recipe materials take their price from the parent sub formula's
                        // composition, which the parent row's key locates.
                        if (compositionRow.ParentHierarchicalKey != null)
                        {
                            parentSubFormula = compositionRows.FirstOrDefault(x => x.HierarchicalKey == compositionRow.ParentHierarchicalKey);
                            isParentMaterialPriceOverlay = parentSubFormula?.IsPriceOverlay == true;
                            // A parent with a price overlay yields no sub material price, and all
                            // differences for such rows are set to null below.
                            valuePrice = !isParentMaterialPriceOverlay
                                ? GetSubFormulaCompositionPrices(compositionRow.MaterialTypedId, parentSubFormula.MaterialTypedId) - _entity.VisualAddedCost.GetValueOrDefault()
                                : null;
                            // Contribution stays null if the parent has any value so far, for any
                            // price list, without ContributionAbs, which propagates nulls down
                            // nested sub recipes.
                            valueContribution = !isParentMaterialPriceOverlay && !parentSubFormula.PriceComparisonValues.Any(x => x.ContributionAbs == null) ? valuePrice : null;
                        }
                        else
                        {
                            valuePrice = composition.Find(compositionRow.MaterialTypedId, _entity.FormulateAsConcentrate).VisualPrice - _entity.VisualAddedCost.GetValueOrDefault();
                            valueContribution = valuePrice;
                        }

                        // Amount of the composition unit in one base unit, for example 1000 makes
                        // an absolute amount of 500 count as 0.5 of a base unit.
                        var recalcValueForSI = unitConverter.ConvertValueFromBaseToUnit(1, WorkingDataSet.UnitSystem.CompositionUnitId);

                        if (_entity.FormulateAsConcentrate)
                        {
                            // Concentrate contributions weight the price by the percentage share,
                            // otherwise by the absolute amount scaled to base units.
                            valueContribution = valueContribution * compositionRow.VisualAmountPercentageConcentrate;
                        }
                        else
                        {
                            valueContribution = valueContribution * (compositionRow.VisualAmountAbsolute / recalcValueForSI);
                        }

                        //total should always be relative an we use unit price like (eur/% or eur/kg)
                        if (!_entity.FormulateAsConcentrate && _entity.HasAbsoluteComposition)
                        {
                            // Absolute compositions convert to the price weight unit; relative
                            // ones are divided by 100 to turn a percentage amount into a fraction.
                            valueContribution = unitConverter.ConvertValueFromBaseToUnit(valueContribution, WorkingDataSet.PriceWeightUnitId);
                        }
                        else
                        {
                            //=> if relative then also normalize to % (no absolut composition)
                            valueContribution = valueContribution / 100;
                        }

                        // Share of this material in the overall cost, for example a contribution
                        // of 2 against an overall value of 8 gives 25.
                        valuePricePercent = (valueContribution / overallValue) * 100;

                        if (currentPricelistId == referenceIngredientPricelistId)
                        {
                            initialCostValues.Add(compositionRow.HierarchicalKey, new Tuple<double?, double?, double?>(valuePrice, valueContribution, valuePricePercent));
                        }
                        referenceValuePrice = initialCostValues.GetValueForKey(compositionRow.HierarchicalKey)?.Item1;
                        var referenceValueContribution = initialCostValues.GetValueForKey(compositionRow.HierarchicalKey)?.Item2;
                        var referenceValuePricePercent = initialCostValues.GetValueForKey(compositionRow.HierarchicalKey)?.Item3;

                        // Missing current or reference values count as zero in the differences.
                        var differenceAbs = valueContribution.GetValueOrDefault() - referenceValueContribution.GetValueOrDefault();
                        var differencePerc = valuePricePercent.GetValueOrDefault() - referenceValuePricePercent.GetValueOrDefault();

                        // A reference near zero gives null instead of a division, otherwise
                        // reference 4 and value 5 give a difference of 1 and 25 percent.
                        var percentualDifferenceAbs =
                            (referenceValueContribution.EqualsWithinTolerance(0)) ? null
                            : (differenceAbs / referenceValueContribution) * 100;

                        var percentualDifferencePerc =
                            (referenceValuePricePercent.EqualsWithinTolerance(0)) ? null
                            : (differencePerc / referenceValuePricePercent) * 100;


                        row.ContributionAbs = valueContribution;
                        row.ContributionPerc = valuePricePercent;
                        row.DifferenceAbs = !isParentMaterialPriceOverlay ? differenceAbs : null;
                        row.DifferencePerc = !isParentMaterialPriceOverlay ? differencePerc : null;
                        row.PercentualDifferenceAbs = !isParentMaterialPriceOverlay ? percentualDifferenceAbs : null;
                        row.PercentualDifferencePerc = !isParentMaterialPriceOverlay ? percentualDifferencePerc : null;

                    }

                    row.Price = valuePrice;
                    var differencePrice = valuePrice.GetValueOrDefault() - referenceValuePrice.GetValueOrDefault();
                    // Price difference is computed for total and material rows alike, with the
                    // same near-zero guard on the reference price.
                    var percentualDifferencePrice = referenceValuePrice.EqualsWithinTolerance(0) ? null : (differencePrice / referenceValuePrice) * 100;

                    row.DifferencePrice = differencePrice;
                    row.PercentualDifferencePrice = percentualDifferencePrice;
                }


            }
        }

        /// <summary>
        /// For a ration formulated as concentrate, the concentrate price list applies and falls
        /// back to the ordinary one when unset.
        /// </summary>
        private int? GetIngredientPricelist(Formula formula)
        {
            if (formula is Ration r && r.FormulateAsConcentrate)
            {
                return r.ConcentrateIngredientPricelistId ?? r.IngredientPricelistId;
            }
            return formula.IngredientPricelistId;
            
        }

        /// <summary>
        /// Looks up the included sub formula by the parent row's material id, then the sub
        /// material's visual price in its composition.
        /// </summary>
        private double? GetSubFormulaCompositionPrices(NorrorelTypedId subMaterialTypedId, NorrorelTypedId parentMaterialTypedId)
        {
            var subFormula = _entity.IncludedSubFormulas.FirstOrDefault(x => x.GetTypedId() == parentMaterialTypedId);
            var compositionValues = subFormula.Composition;
            return compositionValues
                .FirstOrDefault(x => x.MaterialTypedId == subMaterialTypedId)
                .VisualPrice;
        }

        /// <summary>
        /// Deserializes the JSON result of a shared function response into the given template type.
        /// </summary>
        private IFormulaTemplate GetTemplate<T>(FunctionResponse response) where T : IFormulaTemplate
          => response.Result.Json.FromJson<T>();
    }
}
