/*
 * Builds the flat, indexed row lists behind formula composition reports and reshapes them for
 * display. FillReportComposition walks one formula level and emits one row per material through
 * FillReportCompositionRow, which recurses into sub-formulas when they are expanded. A shared `ref
 * int index` numbers the rows, and each row records its level and its parent's index. Callers can
 * then call ConsolidateToHigherLevel to fold rows marked for consolidation into the level above,
 * and ApplySorting to sort while keeping children under their parents. Smaller helpers pick
 * nutrient ids, fill blank analysis values, translate constraint-type captions and compare report
 * control types without their version suffix.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Customers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Holds no state of its own; every member is static and works only on its arguments, several
    /// of which it changes in place.
    /// </summary>
    public static class DomainReportHelper
    {
        /// <summary>
        /// Assembly-qualified control type name. When CompareControlType compares it with another
        /// name and both contain "Version", only the text before "Version" has to match.
        /// </summary>
        public const string BestmixTableControl = "Bestmix.Frontend.Views.ReportControls.ReportTableControl, Bestmix.Frontend.Views, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
        public const string BestmixRationInterpolationControl = "Bestmix.Frontend.Views.ReportControls.ReportRationInterpolationControl, Bestmix.Frontend.Views, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

        /// <summary>
        /// A customer whose Id is -1 becomes null, so the report shows no customer. A null customer
        /// stays null, because `customer?.Id == -1` is false for null and the null is returned as
        /// it is.
        /// </summary>
        public static ListCustomer GetCustomerForReport(this ListCustomer customer)
        {
            if (customer?.Id == -1)
            {
                return null;
            }

            return customer;
        }


        /// <summary>
        /// Returns the existing entry for the nutrient, or a new blank one that carries the
        /// nutrient and unit system ids. The blank one has all five display values set to empty
        /// objects, so callers can read them without null checks. The new entry is not added to the
        /// collection.
        /// </summary>
        public static AnalysisValue GetAnalysisValue(int unitSystemId, AnalysisValueCollection analysis, int nutrientId)
        {
            var analysisValue = analysis.GetByNutrientId(nutrientId);
            if (analysisValue == null)
            {
                analysisValue = new AnalysisValue();
                analysisValue.NutrientId = nutrientId;
                analysisValue.UnitSystemId = unitSystemId;
                analysisValue.DisplayValueAbsolute = new AnalysisDisplayValue();
                analysisValue.DisplayValueOnDryMatter = new AnalysisDisplayValue();
                analysisValue.DisplayValueOnProduct = new AnalysisDisplayValue();
                analysisValue.DisplayValueOnReferenceNutrient = new AnalysisDisplayValue();
                analysisValue.DisplayValueInConcentrate = new AnalysisDisplayValue();
            }

            return analysisValue;
        }

        /// <summary>
        /// Both a missing collection and a missing remark for this nutrient and constraint name
        /// give an empty string instead of null.
        /// </summary>
        public static string GetAnalysisRemark(AnalysisRemarkValueCollection analysisRemark, int nutrientId, string nutrientConstraintName)
        {
            if (analysisRemark == null)
            {
                return string.Empty;
            }
            var analysisRemarkValue = analysisRemark.Find(nutrientId, nutrientConstraintName);
            if (analysisRemarkValue == null)
            {
                return string.Empty;
            }
            return analysisRemarkValue.Value;
        }

        /// <summary>
        /// Side effect first: entries without read permission are removed from the caller's
        /// analysis collection, and this happens even when all three flags are false. With no flag
        /// set, the distinct filtered ids are returned as given. Otherwise the ids found by each
        /// enabled criterion are pooled, and only filtered ids in that pool are kept, in their
        /// original order. Example: filtered [5,3,5,7], values on 3 and 7, a constraint only on 5,
        /// only showNutrientWithValues set → [3,7].
        /// </summary>
        public static List<int> GetNutrientIds(AnalysisValueCollection analysis, NutrientConstraintCollection nutrientConstraints, List<int> filteredNutrientIds, bool showNutrientWithValues, bool showNutrientWithConstraints, bool showNutrientWithReferenceValues)
        {
            analysis.RemoveAll(x => !x.HasReadPermission);

            if (!showNutrientWithValues && !showNutrientWithConstraints && !showNutrientWithReferenceValues)
            {
                return filteredNutrientIds.Distinct().ToList();
            }

            HashSet<int> nutrientIds = new();
            if (showNutrientWithValues)
            {
                // A nutrient qualifies through its product value or its supply value. A null
                // supply display counts as having no value, because `?.Value.HasValue == true` is
                // false for null.
                nutrientIds.AddRange(analysis.Where(x => x.DisplayValueOnProduct.Value.HasValue || x.DisplaySupplyValueOnProduct?.Value.HasValue == true).Select(x => x.NutrientId));
            }
            if (showNutrientWithConstraints)
            {
                nutrientIds.AddRange(nutrientConstraints.Where(x => x.HasConstraintWithoutApplyUse).Select(x => x.NutrientId));
            }
            if (showNutrientWithReferenceValues)
            {
                // Reference values qualify the same way, but both reference displays may be null
                // here.
                nutrientIds.AddRange(analysis.Where(x => x.ReferenceDisplayValueOnProduct?.Value.HasValue == true || x.ReferenceDisplaySupplyValueOnProduct?.Value.HasValue == true).Select(x => x.NutrientId));
            }

            // Distinct runs before the filter, so each id keeps the position of its first
            // occurrence in filteredNutrientIds.
            return filteredNutrientIds.Distinct().Where(x => nutrientIds.Contains(x)).ToList();
        }

        /// <summary>
        /// Appends the rows for one formula level to reportFormulaComposition and advances index,
        /// in three passes. First comes every material constraint, paired with its composition
        /// value or a blank one. Next come composition values that no constraint matches by
        /// DomainKey. Last come product composition entries that neither pass consumed. Rows for
        /// sub-formulas are added in between by the recursion in FillReportCompositionRow, which
        /// calls back here with level + 1. A blocked recipe without permission adds nothing and
        /// leaves index unchanged.
        /// </summary>
        public static void FillReportComposition<T>(
            Formula mainFormula,
            NorrorelTypedId formulaTypedId,
            bool expanded,
            CompositionValueCollection composition,
            List<ProductCompositionValue> productComposition,
            MaterialConstraintCollection materialConstraints,
            MaterialScrapValueCollection scrapValues,
            CompositionRemarkValueCollection compositonRemarks,
            NutrientDisplayFormatter referenceNutrientDisplayFormatter,
            Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues,
            int? dryMatterNutrientId,
            List<T> reportFormulaComposition,
            double percentageFactor,
            double batchFactor,
            double? percentageFactorInSubrecipe,
            double? batchFactorInSubrecipe,
            bool toBatchWeight,
            string displayTypeName,
            bool hasReportPricelistAssigned,
            int reportLangugageId,
            int unitSystemId,
            string? referenceExternalConstraintName,
            bool hasPermissionIgnoreBlockedRecipe,
            ref int index,
            int? siteId = null,
            int parentIndex = 0,
            int level = 0,
            bool applyMainMaterialInfos = true,
            bool isConcentrate = false,
            bool IsConcentrateTopLevel = false,
            CostPerUnitHelper? costPerUnitHelper = null) where T : ReportFormulaCompositionValue, new()
        {
            if (mainFormula.BlockedRecipe && !hasPermissionIgnoreBlockedRecipe)
                return;

            // The product composition lookup is built only for recipes or for concentrate
            // formulation, and only when parentIndex is 0. In every other case it stays empty, so
            // product lookups return null and the third pass adds no rows. ToDictionary throws if
            // two entries share a MaterialTypedId.
            Dictionary<NorrorelTypedId, ProductCompositionValue> productCompositionDic = null;
            if (mainFormula is Recipe || (mainFormula.FormulateAsConcentrate && isConcentrate) ||
                (mainFormula.FormulateAsConcentrate && IsConcentrateTopLevel))
            {
                if (parentIndex == 0 && productComposition != null)
                {
                    productCompositionDic = productComposition.ToDictionary(x => x.MaterialTypedId);
                }
            }
            productCompositionDic ??= new();

            // Rows inherit the main formula's site when no site is given; recursive calls pass the
            // sub-formula's own SiteId.
            siteId ??= mainFormula.SiteId;

            foreach (var materialConstraint in materialConstraints)
            {
                // The cost per unit is written onto the constraint object itself, and only for
                // recipes when a helper is supplied. Recursive calls pass no helper, so sub-levels
                // skip this step.
                if (costPerUnitHelper != null && mainFormula is Recipe recipe)
                    materialConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(materialConstraint.VisualCostUnit, recipe.ForecastValue);

                // A constraint with no composition value still gets a row, built on a fresh empty
                // CompositionValue.
                var compositionValue = composition.GetByDomainKey(materialConstraint.DomainKey) ?? new CompositionValue(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate);
                // GetProductCompositionValue removes each match from productCompositionDic, so
                // only unmatched entries reach the third pass.
                var productCompositionValue = GetProductCompositionValue(mainFormula, productCompositionDic, materialConstraint.MaterialTypedId, materialConstraint.IsRecipe, materialConstraint.IsProduct);
                var compositionRemarkValue = compositonRemarks.Find(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate) ?? new CompositionRemarkValue(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
                var materialScrapValue = scrapValues?.Find(materialConstraint.MaterialTypedId);
                index = FillReportCompositionRow(mainFormula, formulaTypedId, expanded, referenceNutrientDisplayFormatter, dryMatterValues, dryMatterNutrientId, reportFormulaComposition,
                    percentageFactor, batchFactor, percentageFactorInSubrecipe, batchFactorInSubrecipe, toBatchWeight, displayTypeName, hasReportPricelistAssigned, reportLangugageId, unitSystemId, index, parentIndex, level, materialConstraint, materialScrapValue, compositionValue,
                    productCompositionValue, compositionRemarkValue, materialConstraint.MaterialTypedId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, applyMainMaterialInfos, IsConcentrateTopLevel, siteId);
            }

            // Left anti-join: keeps composition values whose DomainKey matches no material
            // constraint. Their rows are built with a null constraint, so no constraint-type
            // override or sub-formula attachment applies to them.
            foreach (var compositionValue in composition.GroupJoin(materialConstraints, x => x.DomainKey, x => x.DomainKey, (compositionValue, leftJoined) => new { compositionValue, leftJoined }).SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, materialConstraint) => new { a, materialConstraint }).Where(a => a.materialConstraint == null).Select(a => a.a.compositionValue))
            {
                var productCompositionValue = GetProductCompositionValue(mainFormula, productCompositionDic, compositionValue.MaterialTypedId, compositionValue.IsRecipe, compositionValue.IsProduct);
                var materialScrapValue = scrapValues?.Find(compositionValue.MaterialTypedId);
                var compositionRemarkValue = compositonRemarks.Find(compositionValue.MaterialTypedId, compositionValue.IsConcentrate) ?? new CompositionRemarkValue(compositionValue.MaterialTypedId, compositionValue.IsConcentrate);
                index = FillReportCompositionRow(mainFormula, formulaTypedId, expanded, referenceNutrientDisplayFormatter, dryMatterValues, dryMatterNutrientId, reportFormulaComposition,
                    percentageFactor, batchFactor, percentageFactorInSubrecipe, batchFactorInSubrecipe, toBatchWeight, displayTypeName, hasReportPricelistAssigned, reportLangugageId, unitSystemId, index, parentIndex, level, null, materialScrapValue, compositionValue,
                     productCompositionValue, compositionRemarkValue, compositionValue.MaterialTypedId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, applyMainMaterialInfos, IsConcentrateTopLevel, siteId);
            }

            // Entries still in the dictionary belong to the product but to no composition line.
            // Those whose percentage is not greater than zero are left out.
            foreach (var productOnlyMaterial in productCompositionDic.Values.Where(x => x.VisualAmountPercentage > 0))
            {
                // A synthetic non-concentrate constraint, marked as used, gives the product-only
                // material a row and a material identity.
                var materialConstraint = new MaterialConstraint(productOnlyMaterial.MaterialTypeName, productOnlyMaterial.MaterialId, false)
                {
                    Use = true,
                    AvailableForSite = productOnlyMaterial.AvailableForSite
                };

                if (costPerUnitHelper != null && mainFormula is Recipe recipe)
                    materialConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(materialConstraint.VisualCostUnit, recipe.ForecastValue);

                // Only the price fields are carried over, and every amount is nulled. The row's
                // amounts therefore come from productOnlyMaterial, which is passed in as the
                // product composition value.
                var compositionValue = new CompositionValue(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate)
                {
                    VisualPrice = productOnlyMaterial.VisualPrice,
                    VisualPriceOnDM = productOnlyMaterial.VisualPriceOnDM,
                    VisualPriceOnPercentDM = productOnlyMaterial.VisualPriceOnPercentDM,
                    IngredientPriceSiteId = productOnlyMaterial.IngredientPriceSiteId,
                    IngredientPriceCustomerId = productOnlyMaterial.IngredientPriceCustomerId,
                    IsPriceOverlay = productOnlyMaterial.IsPriceOverlay,
                    IsPriceDefault = productOnlyMaterial.IsPriceDefault,
                    AmountBaseName = null,
                    ConstraintTypeName = null,
                    AmountAbsolute = null,
                    AmountOnBase = null,
                    VisualAmountPercentageMain = null,
                    VisualAmountAbsolute = null,
                    VisualAmountPercentage = null,
                };

                // Set after construction so that rows built from this constraint can be told apart
                // from rows built from real constraints.
                materialConstraint.IsProductOnlyMaterial = true;

                var compositionRemarkValue = compositonRemarks.Find(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate) ?? new CompositionRemarkValue(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
                var materialScrapValue = scrapValues?.Find(materialConstraint.MaterialTypedId);
                index = FillReportCompositionRow(mainFormula, formulaTypedId, expanded, referenceNutrientDisplayFormatter, dryMatterValues, dryMatterNutrientId, reportFormulaComposition,
                    percentageFactor, batchFactor, percentageFactorInSubrecipe, batchFactorInSubrecipe, toBatchWeight, displayTypeName, hasReportPricelistAssigned, reportLangugageId, unitSystemId, index, parentIndex, level, materialConstraint, materialScrapValue,
                    compositionValue, productOnlyMaterial, compositionRemarkValue, materialConstraint.MaterialTypedId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, applyMainMaterialInfos, IsConcentrateTopLevel, siteId);
            }
        }

        /// <summary>
        /// First tries a direct lookup by the material's typed id. If that fails for a recipe or
        /// product, it falls back to product entries whose RecipeId matches: the recipe's own id,
        /// or the RecipeId of the product's sub-formula. Example: material Product 12, whose
        /// sub-formula has RecipeId 40, and no key for Product 12 → the product entry with RecipeId
        /// 40 is returned. Any match is removed, so each entry serves at most one row.
        /// </summary>
        private static ProductCompositionValue GetProductCompositionValue(Formula mainFormula, Dictionary<NorrorelTypedId, ProductCompositionValue> productCompositionDic, NorrorelTypedId materialTypedId, bool isRecipe, bool isProduct)
        {
            ProductCompositionValue result = null;
            if (productCompositionDic.Values.Any())
            {
                result = productCompositionDic.GetValueForKey(materialTypedId);
                if (result == null && (isRecipe || isProduct))
                {
                    var productComponents = productCompositionDic.Values.Where(x => x.IsProduct).ToList();
                    if (productComponents.Any())
                    {
                        int? recipeId = null;
                        if (isRecipe)
                        {
                            recipeId = materialTypedId.Id;
                        }
                        else if (isProduct && mainFormula.GetSubFormula(materialTypedId) is Product p)
                        {
                            recipeId = p.RecipeId;
                        }
                        if (recipeId.HasValue)
                        {
                            result = productComponents.FirstOrDefault(x => x.RecipeId == recipeId);
                        }
                    }
                }

                if (result != null)
                {
                    // The key removed is the entry's own MaterialTypedId, which is the key it was
                    // stored under, so a fallback match is removed too.
                    productCompositionDic.Remove(result.MaterialTypedId);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds one row for a material, recurses into its sub-formula when expansion applies, and
        /// returns the last index used in that subtree. Print options from the main formula can
        /// hide the row, stop its expansion or mark it for consolidation. When the row is hidden,
        /// or when a needed sub-formula cannot be found, index comes back unchanged and no row is
        /// added.
        /// </summary>
        private static int FillReportCompositionRow<T>(
            Formula mainFormula,
            NorrorelTypedId formulaTypedId,
            bool expanded,
            NutrientDisplayFormatter referenceNutrientDisplayFormatter,
            Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues,
            int? dryMatterNutrientId,
            List<T> reportFormulaComposition,
            double percentageFactor,
            double batchFactor,
            double? percentageFactorInSubrecipe,
            double? batchFactorInSubrecipe,
            bool toBatchWeight,
            string displayTypeName,
            bool hasReportPricelistAssigned,
            int reportLangugageId,
            int unitSystemId,
            int index,
            int parentIndex,
            int level,
            MaterialConstraint materialConstraint,
            MaterialScrapValue materialScrapValue,
            CompositionValue compositionValue,
            ProductCompositionValue productCompositionValue,
            CompositionRemarkValue compositionRemarkValue,
            NorrorelTypedId materialTypedId,
            string? referenceExternalConstraintName,
            bool hasPermissionIgnoreBlockedRecipe,
            bool applyMainMaterialInfos,
            bool isConcentrateTopLevel,
            int? siteId
            ) where T : ReportFormulaCompositionValue, new()
        {
            // Only the Id is compared; the `level == 0` test keeps a sub-formula that shares the
            // main formula's Id from counting as the main formula.
            var isMainFormula = mainFormula.Id == formulaTypedId.Id && level == 0;
            var excluded = false;
            var consolidated = false;
            if (mainFormula.MainMaterialInfos.Any() && applyMainMaterialInfos)
            {
                // For the main formula the info key has a null parent type and id. At sub-levels
                // it carries the sub-formula's type and id, so the same material can have a
                // different print option under each parent.
                var domainType = isMainFormula ? null : formulaTypedId.DomainTypeName;
                int? domainObjectId = isMainFormula ? null : formulaTypedId.Id;
                var mainMaterialInfo = mainFormula.MainMaterialInfos.GetByDomainKey(new MainMaterialInfo(materialTypedId.DomainTypeName, materialTypedId.Id, compositionValue.IsConcentrate, domainType, domainObjectId).DomainKey);
                if (mainMaterialInfo != null)
                {
                    // Hide skips the row and its whole subtree. AsIngredient keeps the row but
                    // blocks expansion. Consolidate forces expansion and flags the row for
                    // ConsolidateToHigherLevel.
                    if (mainMaterialInfo.PrintOptionName == BestmixFormulaMaterialPrintOption.Hide.Name)
                        return index;

                    if (mainMaterialInfo.PrintOptionName == BestmixFormulaMaterialPrintOption.AsIngredient.Name)
                        excluded = true;

                    if (mainMaterialInfo.PrintOptionName == BestmixFormulaMaterialPrintOption.Consolidate.Name)
                        consolidated = true;
                }
            }

            string mainMaterialConstraintName = null;
            // At sub-levels the main formula may override the constraint type shown for a real
            // constraint. The key uses Product or Recipe according to the main formula's type,
            // with the sub-formula's id.
            if (level > 0 && mainFormula.MainMaterialConstraints.Any() && materialConstraint != null)
            {
                var mainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate,
                    mainFormula is Product ? BestmixDomainType.Product.Name : BestmixDomainType.Recipe.Name, formulaTypedId.Id).DomainKey);
                if (mainMaterialConstraint != null)
                {
                    mainMaterialConstraintName = mainMaterialConstraint.ConstraintTypeName;
                }
            }

            // At sub-levels the parent is always keyed as a Recipe with the sub-formula's id,
            // whatever the sub-formula's actual type.
            var parentFormulaTypedId = isMainFormula ? mainFormula.GetTypedId() : NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, formulaTypedId.Id);
            var isOwnMaterial = IsOwnMaterial(mainFormula.OwnMaterialValuesDictionary, compositionValue.MaterialTypedId, parentFormulaTypedId);
            // Dry-matter values normally come from the entry for this formula's id. Only
            // concentrate lines of a main formula formulated as concentrate without a
            // ConcentrateRecipeId use the -1 entry.
            var materialDryMatterValues = !mainFormula.FormulateAsConcentrate || mainFormula.ConcentrateRecipeId.HasValue || !compositionValue.IsConcentrate
                ? dryMatterValues.GetValueForKey(formulaTypedId.Id)
                : dryMatterValues.GetValueForKey(-1);
            // `&&` binds tighter than `||`: any product qualifies, but a recipe needs a positive
            // CloneFromId or a positive Id. Example: a recipe with Id 0 and CloneFromId 0 is never
            // expanded.
            var isRecipeOrProduct = materialTypedId.IsRecipe() && (compositionValue.CloneFromId > 0 || materialTypedId.Id > 0) || materialTypedId.IsProduct();
            var doExpand = (expanded || consolidated) && isRecipeOrProduct && !excluded;

            // Products always need their sub-formula attached, because the row's Product field is
            // read from materialConstraint.Formula. Expanded materials need it attached too. The
            // formula is cached on the constraint object, and when it cannot be found no row is
            // added.
            if (materialConstraint != null && (doExpand || materialTypedId.IsProduct()) && materialConstraint.Formula == null)
            {
                var formula = mainFormula.GetSubFormula(materialTypedId);
                if (formula == null)
                    return index;

                materialConstraint.Formula = formula;
            }

            // Pre-increment: the first row gets the caller's index + 1, and 0 stays free to mean
            // "no parent".
            AddReportFormulaComposition(level, ++index, parentIndex, reportFormulaComposition, compositionValue, productCompositionValue, referenceNutrientDisplayFormatter, materialDryMatterValues, dryMatterNutrientId, percentageFactor, batchFactor,
                    percentageFactorInSubrecipe, batchFactorInSubrecipe, displayTypeName, hasReportPricelistAssigned, reportLangugageId, unitSystemId, referenceExternalConstraintName, materialConstraint, materialScrapValue, mainMaterialConstraintName, isOwnMaterial, mainFormula is RecipeBase, consolidated, compositionRemarkValue, siteId);

            if (doExpand)
            {
                var subFormula = mainFormula.GetSubFormula(materialTypedId);

                // Blocked sub-recipes are expanded only with permission; otherwise only the row
                // itself remains.
                if (subFormula != null && (hasPermissionIgnoreBlockedRecipe || !subFormula.BlockedRecipe))
                {
                    // The main factors pass down unchanged; the sub factors come from the
                    // sub-formula's batch weight and are stored on the rows as the in-subrecipe
                    // factors.
                    var subPercentageFactor = GetPercentageFactor(subFormula.VisualBatchWeight ?? 0, toBatchWeight);
                    var subBatchFactor = GetBatchFactor(subFormula.VisualBatchWeight ?? 0, toBatchWeight);

                    // Children of a concentrate at the main level hang under this row's parent,
                    // level with it; all other children hang under the new row. Once this
                    // constraint is a concentrate, the concentrate flag stays set for every deeper
                    // level.
                    FillReportComposition(mainFormula, subFormula.GetTypedId(), expanded, subFormula.Composition, subFormula.FormulaRelatedData.ProductData?.ProductComposition, subFormula.MaterialConstraints, subFormula.MaterialScrapValues,
                    subFormula.CompositionRemark, referenceNutrientDisplayFormatter, dryMatterValues, dryMatterNutrientId, reportFormulaComposition,
                    percentageFactor, batchFactor, subPercentageFactor, subBatchFactor, toBatchWeight, displayTypeName, hasReportPricelistAssigned, reportLangugageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, ref index, subFormula.SiteId,
                    (isMainFormula && materialConstraint?.IsConcentrate == true) ? parentIndex : index, level + 1, applyMainMaterialInfos, false, (materialConstraint?.IsConcentrate ?? false) || isConcentrateTopLevel);
                }
            }

            return index;
        }

        /// <summary>
        /// True only for ingredient materials that have an own-values entry for this material and
        /// parent with isCost set. The isPrice flag is ignored, and a null dictionary gives false.
        /// </summary>
        private static bool IsOwnMaterial(Dictionary<(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId), (bool isCost, bool isPrice)> ownMaterialValuesDictionary, NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId)
        {
            return ownMaterialValuesDictionary != null && materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name && ownMaterialValuesDictionary.TryGetValue((materialTypedId, parentFormulaTypedId), out var priceValue) && priceValue.isCost;
        }

        /// <summary>
        /// With entityToBatch set the result is 100 / batchWeight, for example 2000 → 0.05;
        /// otherwise it is 1.
        /// </summary>
        public static double GetPercentageFactor(double batchWeight, bool entityToBatch)
        {
            if (!entityToBatch)
                return 1;

            return 100 / batchWeight;

        }

        /// <summary>
        /// The mirror of GetPercentageFactor: without entityToBatch the result is batchWeight /
        /// 100, for example 2000 → 20; otherwise it is 1. So one of the two factors is always 1.
        /// </summary>
        public static double GetBatchFactor(double batchWeight, bool entityToBatch)
        {
            if (entityToBatch)
                return 1;

            return batchWeight / 100;

        }

        /// <summary>
        /// Sorts the rows by the chosen level-1 and level-2 keys, then rebuilds the hierarchy from
        /// that order. Each level-0 row is followed depth-first by its children, which keep their
        /// sorted order. A missing DisplaySequence maps to int.MaxValue when ascending and to
        /// int.MinValue when descending, so rows without a sequence end up last either way.
        /// </summary>
        public static List<T> ApplySorting<T>(List<T> reportFormulaComposition, BestmixCompositionReportSortingMethod level1SortingMethod, bool isLevel1SortingAscending, BestmixCompositionReportSortingMethod level2SortingMethod, bool isLevel2SortingAscending) where T : ReportFormulaCompositionValue
        {
            var sortedList = reportFormulaComposition
                .OrderBy(x => 0,
                      isLevel1SortingAscending,
                      () => level1SortingMethod == BestmixCompositionReportSortingMethod.NoSort)
                .OrderBy(x => x.MaterialCode,
                      isLevel1SortingAscending,
                      () => level1SortingMethod == BestmixCompositionReportSortingMethod.Code)
                .OrderBy(x => x.MaterialDescription,
                      isLevel1SortingAscending,
                      () => level1SortingMethod == BestmixCompositionReportSortingMethod.Description)
                .OrderBy(x => x.MaterialExtendedDescription,
                      isLevel1SortingAscending,
                      () => level1SortingMethod == BestmixCompositionReportSortingMethod.ExtendedDescription)
                .OrderBy(x => x.Amount,
                      isLevel1SortingAscending,
                      () => level1SortingMethod == BestmixCompositionReportSortingMethod.Amount)
                .OrderBy(x => x.DisplaySequence ?? (isLevel1SortingAscending ? int.MaxValue : int.MinValue),
                      isLevel1SortingAscending,
                      () => level1SortingMethod == BestmixCompositionReportSortingMethod.Sequence)

                .ThenBy(x => x.MaterialCode,
                      isLevel2SortingAscending,
                      () => level2SortingMethod == BestmixCompositionReportSortingMethod.Code)
                .ThenBy(x => x.MaterialDescription,
                      isLevel2SortingAscending,
                      () => level2SortingMethod == BestmixCompositionReportSortingMethod.Description)
                .ThenBy(x => x.MaterialExtendedDescription,
                      isLevel2SortingAscending,
                      () => level2SortingMethod == BestmixCompositionReportSortingMethod.ExtendedDescription)
                .ThenBy(x => x.Amount,
                      isLevel2SortingAscending,
                      () => level2SortingMethod == BestmixCompositionReportSortingMethod.Amount)
                .ThenBy(x => x.DisplaySequence ?? (isLevel2SortingAscending ? int.MaxValue : int.MinValue),
                      isLevel2SortingAscending,
                      () => level2SortingMethod == BestmixCompositionReportSortingMethod.Sequence)
                .ToList();

            // Rows whose ParentIndex appears in no other row become extra roots in the second
            // pass, placed after all level-0 subtrees.
            var allIndexes = sortedList.Select(x => x.Index).ToHashSet();
            var firstLevelItems = sortedList.Where(x => x.Level == 0).ToList();
            //Fix, first item in sublevel list may not have any parent item at level 0
            var secondLevelItems = sortedList.Where(x => x.Level > 0 && !allIndexes.Contains(x.ParentIndex)).ToList();
            var result = new List<T>();
            AddToHierarchicalList(sortedList, firstLevelItems, result);
            AddToHierarchicalList(sortedList, secondLevelItems, result);
            // Guards against rows that the traversal drops or adds twice, such as a level-0 row
            // whose ParentIndex matches another row's index.
            if (result.Count != sortedList.Count)
            {
                throw new InvalidOperationException($"Bug: Output count ({result.Count}) does not match input count ({sortedList.Count}).");
            }
            return result;
        }

        /// <summary>
        /// Depth-first walk: each item is followed by its children, which are taken from flatList
        /// in flatList order and handled recursively.
        /// </summary>
        private static void AddToHierarchicalList<T>(List<T> flatList, List<T> itemList, List<T> orderedHierarchicalList) where T : ReportFormulaCompositionValue
        {
            foreach (var item in itemList)
            {
                orderedHierarchicalList.Add(item);
                var subItemList = flatList.Where(x => x.ParentIndex == item.Index).ToList();
                AddToHierarchicalList(flatList, subItemList, orderedHierarchicalList);
            }
        }

        /// <summary>
        /// Builds one report row and appends it. MaterialDMValue is looked up by material in this
        /// level's dry-matter map. The constraint type shown prefers the main-formula override,
        /// then the composition value's type, then the constraint's type. Product is filled only
        /// when the constraint's attached formula is a Product.
        /// </summary>
        private static void AddReportFormulaComposition<T>(int level, int index, int parentIndex, List<T> reportFormulaComposition,
            CompositionValue compositionValue, ProductCompositionValue productCompositionValue, NutrientDisplayFormatter referenceNutrientDisplayFormatter, Dictionary<NorrorelTypedId, double?> materialDryMatterValues, int? dryMatterNutrientId, double percentageFactor, double batchFactor,
            double? percentageFactorInSubrecipe, double? batchFactorInSubrecipe, string displayTypeName, bool hasReportPricelistAssigned, int reportLangugageId, int unitSystemId, string referenceExternalConstraintName, MaterialConstraint materialConstraint,
            MaterialScrapValue materialScrapValue, string mainMaterialConstraintName, bool isOwnMaterial, bool isMainFormulaAsRecipeBase, bool consolidatedToHigherLevel, CompositionRemarkValue compositionRemarkValue, int? siteId) where T : ReportFormulaCompositionValue, new()
        {
            var reportDataRow = new T
            {
                CompositionValue = compositionValue,
                ProductCompositionValue = productCompositionValue,
                MaterialConstraint = materialConstraint,
                MaterialScrapValue = materialScrapValue,
                ReferenceNutrientDisplayFormatter = referenceNutrientDisplayFormatter,
                PercentageFactor = percentageFactor,
                BatchFactor = batchFactor,
                PercentageFactorInSubrecipe = percentageFactorInSubrecipe,
                BatchFactorInSubrecipe = batchFactorInSubrecipe,
                DisplayTypeName = displayTypeName,
                HasReportPricelistAssigned = hasReportPricelistAssigned,
                ReportLanguageId = reportLangugageId,
                UnitSystemId = unitSystemId,
                DryMatterNutrientId = dryMatterNutrientId,
                Level = level,
                Index = index,
                ParentIndex = parentIndex,
                MaterialDMValue = materialDryMatterValues.GetValueForKey(compositionValue.MaterialTypedId),
                ReferenceExternalConstraintName = referenceExternalConstraintName,
                IsMainFormulaAsRecipeBase = isMainFormulaAsRecipeBase,
                ReportConstraintTypeName = mainMaterialConstraintName ?? compositionValue.ConstraintTypeName ?? materialConstraint?.ConstraintType?.Name,
                Product = materialConstraint?.Formula is Product ? materialConstraint?.Formula?.ConvertToListObject() as ListProduct : null,
                IsOwnMaterial = isOwnMaterial,
                ConsolidatedToHigherLevel = consolidatedToHigherLevel,
                CompositionRemarkValue = compositionRemarkValue,
                siteId = siteId
            };
            reportFormulaComposition.Add(reportDataRow);
        }

        /// <summary>
        /// Copies a composition row into a dosing-place row. Level, Index, ParentIndex, scrap value
        /// and in-subrecipe factors are not copied, so dosing-place rows carry no hierarchy.
        /// CompositionValue and MaterialConstraint remain the same objects as in the source row.
        /// </summary>
        public static void AddReportFormulaCompositionDosingPlace(List<ReportFormulaCompositionDosingPlaceValue> reportFormulaCompositionDosingPlace, ReportFormulaCompositionValue reportFormulaCompositionValue)
        {
            var reportDataRow = new ReportFormulaCompositionDosingPlaceValue
            {
                CompositionValue = reportFormulaCompositionValue.CompositionValue,
                ProductCompositionValue = reportFormulaCompositionValue.ProductCompositionValue,
                MaterialConstraint = reportFormulaCompositionValue.MaterialConstraint,
                ReferenceNutrientDisplayFormatter = reportFormulaCompositionValue.ReferenceNutrientDisplayFormatter,
                PercentageFactor = reportFormulaCompositionValue.PercentageFactor,
                BatchFactor = reportFormulaCompositionValue.BatchFactor,
                DisplayTypeName = reportFormulaCompositionValue.DisplayTypeName,
                UnitSystemId = reportFormulaCompositionValue.UnitSystemId,
                DryMatterNutrientId = reportFormulaCompositionValue.DryMatterNutrientId,
                MaterialDMValue = reportFormulaCompositionValue.MaterialDMValue,
                ReportConstraintTypeName = reportFormulaCompositionValue.ReportConstraintTypeName,
                Material = reportFormulaCompositionValue.Material,
                IsConsolidated = reportFormulaCompositionValue.IsConsolidated,
                CompositionRemarkValue = reportFormulaCompositionValue.CompositionRemarkValue
            };
            reportFormulaCompositionDosingPlace.Add(reportDataRow);
        }

        public static bool CompareControlType(this XElement control, string controlType2)
        {
            var controlType1 = control.Attribute("ControlType")?.Value;

            if (controlType1 == null)
                return false;

            if (controlType1 == controlType2)
                return true;

            if (controlType1.IndexOf("Version") >= 0 &&
                controlType2.IndexOf("Version") >= 0)
            {
                var controlwithoutVersion1 = controlType1.Substring(0, controlType1.IndexOf("Version"));
                var controlwithoutVersion2 = controlType2.Substring(0, controlType2.IndexOf("Version"));
                return controlwithoutVersion1 == controlwithoutVersion2;
            }
            return false;
        }

        public static List<string> GetReportTableCaptionProperties()
        {
            // A new list is built on each call, so callers can change it without affecting other
            // callers.
            return new List<string>
            {
                "Caption",
                "RowField1Caption",
                "RowField2Caption",
                "RowField3Caption",
                "RowField4Caption",
                "RowField5Caption",
                "RowField6Caption",
                "ValueACaption",
                "ValueBCaption",
                "TotalField1Caption",
                "TotalField2Caption",
                "TotalField3Caption",
                "RowTotalFieldCaption"
            };
        }

        /// <summary>
        /// Returns null for a null type. Percent and batch types map to a batch or a percentage
        /// caption depending on toBatchWeight; the external-sum caption also takes the reference
        /// constraint name as a parameter. Absolute and absolute-DM captions include the
        /// composition unit in the report language, and Absolute uses the ingoing-weight wording
        /// for recipe-base formulas. Every unmatched case falls back to the type's own token,
        /// including a missing unit system.
        /// </summary>
        public static string TranslateFormulaMaterialConstraintType(bool toBatchWeight, bool isRecipeBase, BestmixFormulaMaterialConstraintType reportConstraintType, string referenceExternalConstraintName, ListUnitSystem unitSystem, int reportLanguageId)
        {
            var materialConstraintType = reportConstraintType;
            if (materialConstraintType == null) return null;

            if (materialConstraintType.IsPercentOrBatchConstraint())
            {
                if (materialConstraintType == BestmixFormulaMaterialConstraintType.Amount)
                {
                    return (toBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountDM)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountRef)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountExternalSum)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchExternalSum : BestmixToken.Field_AmountExternalSum).WithParams(referenceExternalConstraintName).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountRecipe)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchInSubRecipe : BestmixToken.Field_PercentageInSubRecipe).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountDMRecipe)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchDMInSubRecipe : BestmixToken.Field_PercentageDMInSubRecipe).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountRefRecipe)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchRefInSubRecipe : BestmixToken.Field_PercentageRefInSubRecipe).TokenTranslatedValue;
                }

                if (materialConstraintType == BestmixFormulaMaterialConstraintType.AmountConcentrate)
                {
                    return (toBatchWeight ? BestmixToken.Field_BatchConcentrate : BestmixToken.Field_AmountConcentrate).TokenTranslatedValue;
                }
            }

            if (materialConstraintType.IsAbsOrDmConstraint())
            {
                // A null unitSystem makes unit null, which skips both unit captions below and
                // falls through to the fallback.
                var unit = unitSystem?.CompositionUnit.Description.GetText(reportLanguageId);

                if (unit != null && materialConstraintType == BestmixFormulaMaterialConstraintType.Absolute)
                {
                    if (!isRecipeBase)
                        return BestmixToken.Field_Weight_Unit.WithParams(unit).TokenTranslatedValue;
                    else
                        return BestmixToken.Field_IngoingWeight_Unit.WithParams(unit).TokenTranslatedValue;
                }

                if (unit != null && materialConstraintType == BestmixFormulaMaterialConstraintType.AbsoluteDM)
                {
                    return BestmixToken.Field_UnitDM.WithParams(unit).TokenTranslatedValue;
                }
            }

            return materialConstraintType.TranslateToken.TokenTranslatedValue;
        }

        /// <summary>
        /// Copies each concentrate nutrient's unformatted dry-matter value onto the ration analysis
        /// row with the same NutrientId. Dictionary.Add throws if the concentrate analysis lists a
        /// nutrient twice.
        /// </summary>
        public static void FillReportValueOnDryMatterConcentrateValues(ReportFormulaData reportData)
        {
            Dictionary<int, double?> dryMatterDictionary = new();
            foreach (var reportAnalysisConcentrate in reportData.ReportAnalysisConcentrate)
            {
                dryMatterDictionary.Add(reportAnalysisConcentrate.NutrientId, reportAnalysisConcentrate.ReportValueOnDryMatterUnformatted);
            }
            foreach (var reportRationAnalysisValue in reportData.ReportRationAnalysis)
            {
                reportRationAnalysisValue.ReportValueOnDryMatterConcentrateUnformatted = dryMatterDictionary.GetValueForKey(reportRationAnalysisValue.NutrientId);
            }
        }

        /// <summary>
        /// Rows are changed in place while walking down from the highest index to 0. Afterwards
        /// every flagged row is dropped: both the rows marked for consolidation and the child rows
        /// merged into a sibling. With nothing flagged, the caller's list is returned as it is.
        /// </summary>
        public static List<T> ConsolidateToHigherLevel<T>(List<T> reportFormulaComposition) where T : ReportFormulaCompositionValue
        {
            if (reportFormulaComposition.Any(x => x.ConsolidatedToHigherLevel))
            {
                // compositions with highest index are lowest in hierarchy, hence they should be consolidated first
                for (int i = reportFormulaComposition.Max(x => x.Index); i >= 0; i--)
                {
                    ConsolidateToHigherLevel(reportFormulaComposition, i);
                }

                return reportFormulaComposition.Where(x => !x.ConsolidatedToHigherLevel).ToList();
            }

            return reportFormulaComposition;
        }

        /// <summary>
        /// For a row marked for consolidation, each child either moves up one level under the row's
        /// parent or is merged into a sibling of the row that has the same material. Example: P
        /// (index 3, parent 0) is marked, with children 4 (material A) and 5 (material B), and row
        /// 2 under parent 0 is material A. Row 4 is added into row 2 and flagged, row 5 moves under
        /// parent 0, and P is removed later.
        /// </summary>
        private static void ConsolidateToHigherLevel<T>(List<T> reportFormulaComposition, int index) where T : ReportFormulaCompositionValue
        {
            var mainRow = reportFormulaComposition.FirstOrDefault(x => x.Index == index);
            if (mainRow == null || !mainRow.ConsolidatedToHigherLevel)
            {
                return;
            }

            var subRows = reportFormulaComposition.Where(x => x.ParentIndex == index).ToList();
            if (subRows.Any())
            {
                // all subrows are siblings because if they were children they would have been consolidated to this parent
                var siblings = reportFormulaComposition.Where(x => x.ParentIndex == mainRow.ParentIndex);
                foreach (var row in subRows)
                {
                    // Siblings are matched on their own material type and id against the child's
                    // Material.
                    var duplicatedRow = siblings.FirstOrDefault(x => x.MaterialTypeName == row.Material.MaterialTypeName && x.MaterialId == row.Material.Id);
                    if (duplicatedRow == null)
                    {
                        // move the row to the same level as the first ancestor that is not supposed to be consolidated
                        row.Level -= 1;
                        row.ParentIndex = mainRow.ParentIndex;
                    }
                    else
                    {
                        // if a composition with the same material already exists in the same level, consolidate to that one
                        Consolidate(row, duplicatedRow);
                        row.ConsolidatedToHigherLevel = true;
                        duplicatedRow.IsConsolidated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds fromRow's amounts into toRow's: main, DM and reference percentages and absolutes,
        /// rounded weight, previous-solution and reference values, and material consumption.
        /// Example: 12.5 % + 7.5 % → 20 %. fromRow is left unchanged.
        /// </summary>
        private static void Consolidate<T>(T fromRow, T toRow) where T : ReportFormulaCompositionValue
        {
            // Clones before summing, because the composition value object can be shared with the
            // formula's own collection and with other rows, and changing it in place would change
            // them too.
            toRow.CompositionValue = NorrorelCloner.Clone(toRow.CompositionValue);

            toRow.CompositionValue.VisualAmountPercentageMain = toRow.CompositionValue.VisualAmountPercentageMain + fromRow.CompositionValue.VisualAmountPercentageMain;
            toRow.CompositionValue.VisualAmountPercentageDMMain = toRow.CompositionValue.VisualAmountPercentageDMMain + fromRow.CompositionValue.VisualAmountPercentageDMMain;
            toRow.CompositionValue.VisualAmountPercentageRefMain = toRow.CompositionValue.VisualAmountPercentageRefMain + fromRow.CompositionValue.VisualAmountPercentageRefMain;
            toRow.CompositionValue.VisualAmountAbsoluteMain = toRow.CompositionValue.VisualAmountAbsoluteMain + fromRow.CompositionValue.VisualAmountAbsoluteMain;
            toRow.CompositionValue.VisualAmountAbsoluteDMMain = toRow.CompositionValue.VisualAmountAbsoluteDMMain + fromRow.CompositionValue.VisualAmountAbsoluteDMMain;
            toRow.CompositionValue.VisualAmountAbsoluteRefMain = toRow.CompositionValue.VisualAmountAbsoluteRefMain + fromRow.CompositionValue.VisualAmountAbsoluteRefMain;
            toRow.CompositionValue.VisualRoundedWeight = toRow.CompositionValue.VisualRoundedWeight + fromRow.CompositionValue.VisualRoundedWeight;

            toRow.CompositionValue.PreviousSolutionVisualAmountPercentageMain = toRow.CompositionValue.PreviousSolutionVisualAmountPercentageMain + fromRow.CompositionValue.PreviousSolutionVisualAmountPercentageMain;
            toRow.CompositionValue.PreviousSolutionVisualAmountPercentageDMMain = toRow.CompositionValue.PreviousSolutionVisualAmountPercentageDMMain + fromRow.CompositionValue.PreviousSolutionVisualAmountPercentageDMMain;
            toRow.CompositionValue.PreviousSolutionVisualAmountPercentageRefMain = toRow.CompositionValue.PreviousSolutionVisualAmountPercentageRefMain + fromRow.CompositionValue.PreviousSolutionVisualAmountPercentageRefMain;
            toRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteMain = toRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteMain + fromRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteMain;
            toRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteDMMain = toRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteDMMain + fromRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteDMMain;
            toRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteRefMain = toRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteRefMain + fromRow.CompositionValue.PreviousSolutionVisualAmountAbsoluteRefMain;

            toRow.CompositionValue.ReferenceVisualAmountPercentageMain = toRow.CompositionValue.ReferenceVisualAmountPercentageMain + fromRow.CompositionValue.ReferenceVisualAmountPercentageMain;
            toRow.CompositionValue.ReferenceVisualAmountPercentageDMMain = toRow.CompositionValue.ReferenceVisualAmountPercentageDMMain + fromRow.CompositionValue.ReferenceVisualAmountPercentageDMMain;
            toRow.CompositionValue.ReferenceVisualAmountPercentageRefMain = toRow.CompositionValue.ReferenceVisualAmountPercentageRefMain + fromRow.CompositionValue.ReferenceVisualAmountPercentageRefMain;
            toRow.CompositionValue.ReferenceVisualAmountAbsoluteMain = toRow.CompositionValue.ReferenceVisualAmountAbsoluteMain + fromRow.CompositionValue.ReferenceVisualAmountAbsoluteMain;
            toRow.CompositionValue.ReferenceVisualAmountAbsoluteDMMain = toRow.CompositionValue.ReferenceVisualAmountAbsoluteDMMain + fromRow.CompositionValue.ReferenceVisualAmountAbsoluteDMMain;
            toRow.CompositionValue.ReferenceVisualAmountAbsoluteRefMain = toRow.CompositionValue.ReferenceVisualAmountAbsoluteRefMain + fromRow.CompositionValue.ReferenceVisualAmountAbsoluteRefMain;

            toRow.CompositionValue.MaterialConsumption = toRow.CompositionValue.MaterialConsumption + fromRow.CompositionValue.MaterialConsumption;
        }
    }
}
