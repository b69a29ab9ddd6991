using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Ingredients;
using System;

namespace Bestmix.Business.Helpers.Formulas
{
    public class FormulaCalculateLoadingSheetCompositionHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Tolerance under which a recipe amount counts as zero when dry matter is derived.
        /// </summary>
        private const double _tol = 1e-6;

        public FormulaCalculateLoadingSheetCompositionHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        /// <summary>
        /// Builds formula.LoadingSheetComposition. initialFullData rebuilds every row, otherwise
        /// saved row settings are kept and only the values from the composition are refreshed.
        /// </summary>
        public async Task CalculateLoadingSheetComposition(Formula formula, bool initialFullData, int compostionDecimals = 4)
        {
            var dryMatterSystemNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId;

            var formulaDomainTypeName = formula.GetMappedDomainType().Name;

            var unitConverterCalculator = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var roundingFactorConverter = new RoundingFactorConverter(unitConverterCalculator);

            var unitSystemId = _businessServices.WorkingDataSet.UnitSystemId.Value;

            //get the composition items to use per for our loading sheet
            //first of all it a formula, not a recipe base and the concentrate is formulated itself
            //then add the composition of the concentrate
            var originCompositionValues = formula.Composition
                .Where(cm => cm.HasCompositionValue && (!formula.FormulateAsConcentrate || formula.ConcentrateRecipeId.HasValue || !cm.IsConcentrate))
                .ToList();

            //now add the composition of the concentrate if it is set as a recipe base
            if (formula.FormulateAsConcentrate && !formula.ConcentrateRecipeId.HasValue)
            {
                // Union removes only equal composition values. Materials shared between the
                // formula and the concentrate recipe base can still appear twice and are merged
                // later by consolidation.
                originCompositionValues = originCompositionValues.Union(formula.IncludedSubRecipes.Single(r => r.IsConcentrate).Composition.Where(cm => cm.HasCompositionValue)).ToList();
            }

            //get the materialconstraints for possible materials to add the mulitplied sub recipes to the loadingsheet composition
            //thats also better for the performance, so we don't need to ask for every compositionvalue in a subrecipe
            var possibleMaterialsForLoadingSheet = originCompositionValues
                .GroupJoin(formula.MaterialConstraints,
                    compositionValue => compositionValue.DomainKey,
                    materialConstraint => materialConstraint.DomainKey,
                    (compositionValue, leftJoined) => new { compositionValue, leftJoined })
                .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, materialConstraint) => new { a.compositionValue, materialConstraint })

                .Select(x => new
                {
                    compositionValue = x.compositionValue,
                    materialConstraint = x.materialConstraint ?? new MaterialConstraint(),
                    parentFormula = formula,
                    level = 0
                })
                .Select(x => (compositionValue: x.compositionValue, materialConstraint: x.materialConstraint, parentFormula: x.parentFormula, level: x.level))
                .ToList();

            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

            var formulaHelper = new FormulaHelper(_businessServices);

            var hasPermissionIgnoreBlockedRecipe = _businessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false);

            //calculate the possible materiales for the loadingsheet for every row in original composition
            CalculatePossibleMaterialsForLoadingSheetComposition(possibleMaterialsForLoadingSheet, formula, formula, 1);

            var customerProductionProperties = formula.FormulaRelatedData.CustomerProductionProperties;

            var unitSystemNutrientCalculator = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

            List<LoadingSheetCompositionRow> loadingSheetRows;
            //now we can iterate over the origincomposition and some other
            if (initialFullData)
            {
                // Full rebuild: every row is created again from the composition, and settings
                // already stored on the loading sheet are discarded.
                formula.LoadingSheetComposition.Clear();

                var ingredientProductionPropertiesForFormulaSite = formula.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite;

                //first get the drymatter values for all materials
                var ingredientDryMatterValues = await GetIngredientDryMatterValues(formula, possibleMaterialsForLoadingSheet);

                loadingSheetRows = [];
                foreach (var materialInfo in possibleMaterialsForLoadingSheet)
                {
                    var loadingSheetCompositionRow = new LoadingSheetCompositionRow(materialInfo.compositionValue.MaterialTypedId, materialInfo.compositionValue.IsConcentrate,
                        materialInfo.materialConstraint.IsEnzyme, materialInfo.materialConstraint.IsActiveProduct);
                    loadingSheetCompositionRow.CloneFromId = materialInfo.compositionValue.CloneFromId;

                    loadingSheetCompositionRow.ParentId = materialInfo.parentFormula.Id;
                    loadingSheetCompositionRow.ParentTypeName = materialInfo.parentFormula.GetMappedDomainType().Name;

                    FillLoadingSheetCompositionRow(formula, loadingSheetCompositionRow, materialInfo.compositionValue, dryMatterSystemNutrientId, roundingFactorConverter, formula.FormulaMaterialInfos, customerProductionProperties, unitSystemNutrientCalculator,
                        ingredientProductionPropertiesForFormulaSite, formula.RecipeProductionPropertiesForFormulaSite, formulaDomainTypeName, formula.Id, unitSystemId, materialInfo.parentFormula.SiteId, materialInfo.level,
                        compostionDecimals);

                    //in this function we set the drymatter values if the composition value is an ingredient or has a drymattervalue
                    UpdateDryMatter(loadingSheetCompositionRow, dryMatterSystemNutrientId, unitSystemNutrientCalculator, ingredientDryMatterValues, materialInfo.compositionValue, materialInfo.parentFormula.DomainKey);

                    loadingSheetRows.Add(loadingSheetCompositionRow);
                }

                //prefetch the list info objects so that we don't have to ask for every value when creating the dtos
                var ingredientIds = loadingSheetRows.Where(r => r.IsIngredient).Select(r => r.Id).ToList();
                if (ingredientIds.Any())
                {
                    await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>(ingredientIds);
                }
                var recipeIds = loadingSheetRows.Where(r => r.IsRecipeBase).Select(r => r.Id).ToList();
                if (recipeIds.Any())
                {
                    await _businessServices.ListObjectCache.CacheListObjects<ListRecipe>(recipeIds);
                }

                // Rows without a display sequence sort last. Ties are broken by the heaviest
                // visual weight first.
                formula.LoadingSheetComposition.AddRange(loadingSheetRows.OrderBy(r => r.DisplaySequence.GetValueOrDefault(Int32.MaxValue)).ThenByDescending(r => r.VisualWeightAbsolute));
            }
            else
            {
                //we take the inner material as provider
                //and loadingSheetComposition as source of truth if we have some materials already in
                var loadingSheetUpdate = possibleMaterialsForLoadingSheet
                .GroupJoin(formula.LoadingSheetComposition,
                    possibleMaterial => possibleMaterial.compositionValue.DomainKey,
                    loadingSheetValue => loadingSheetValue.DomainKey,
                    (possibleMaterial, leftJoined) => new { possibleMaterial, leftJoined })
                .SelectMany(a => a.leftJoined.DefaultIfEmpty(),
                    (a, possibleLoadingSheetValue) => new
                    {
                        //make sure that we use deep clones here
                        compositionValue = a.possibleMaterial.compositionValue,
                        loadingSheetRow = possibleLoadingSheetValue?.Clone() ?? new LoadingSheetCompositionRow(),
                        parentFormula = a.possibleMaterial.parentFormula,
                        level = a.possibleMaterial.level
                    })
                    .ToList();

                var ingredientProductionPropertiesForFormulaSite = formula.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite;

                //first get the drymatter values for all materials
                var ingredientDryMatterValues = await GetIngredientDryMatterValues(formula, possibleMaterialsForLoadingSheet);

                //prepare to update
                var dryMatterValuesPerParentFormula = ingredientDryMatterValues;
                loadingSheetUpdate.ForEach(update =>
                {
                    // A null typed id marks a row created by the join above, which has never been
                    // filled.
                    if (update.loadingSheetRow.MaterialTypedId == null)
                    {
                        //some properties are not set
                        update.loadingSheetRow.Id = update.compositionValue.Id;
                        update.loadingSheetRow.MaterialTypeName = update.compositionValue.MaterialTypeName;
                        update.loadingSheetRow.IsConcentrate = update.compositionValue.IsConcentrate;
                        update.loadingSheetRow.CloneFromId = update.compositionValue.CloneFromId;

                        update.loadingSheetRow.ParentId = update.parentFormula.Id;
                        update.loadingSheetRow.ParentTypeName = update.parentFormula.GetMappedDomainType().Name;

                        //also the ones that have to be updated
                        FillLoadingSheetCompositionRow(formula, update.loadingSheetRow, update.compositionValue, dryMatterSystemNutrientId, roundingFactorConverter, formula.FormulaMaterialInfos, customerProductionProperties, unitSystemNutrientCalculator,
                            ingredientProductionPropertiesForFormulaSite, formula.RecipeProductionPropertiesForFormulaSite, formulaDomainTypeName, formula.Id, unitSystemId, update.parentFormula.SiteId, update.level,
                            compostionDecimals);
                    }
                    else
                    {
                        //update only the values that came from the recipe and origincomposition
                        update.loadingSheetRow.WeightAbsolute = update.compositionValue.AmountAbsolute;
                        update.loadingSheetRow.VisualWeightAbsolute = update.compositionValue.VisualAmountAbsoluteMain;
                        update.loadingSheetRow.ParentSiteId = update.parentFormula.SiteId;
                        update.loadingSheetRow.Level = update.level;
                        update.loadingSheetRow.Sequence = update.compositionValue.Sequence;
                        update.loadingSheetRow.ParentId = update.parentFormula.Id;
                        update.loadingSheetRow.ParentTypeName = update.parentFormula.GetMappedDomainType().Name;
                        UpdateFeedingRateValues(formula, update.loadingSheetRow, update.compositionValue);
                    }

                    UpdateDryMatter(update.loadingSheetRow, dryMatterSystemNutrientId, unitSystemNutrientCalculator, dryMatterValuesPerParentFormula, update.compositionValue, update.parentFormula.DomainKey);
                });

                // Materials that are no longer in the composition drop out here, because only the
                // rows from the join are added back.
                formula.LoadingSheetComposition.Clear();
                loadingSheetRows = loadingSheetUpdate.Select(update => update.loadingSheetRow).ToList();

                //prefetch the list info objects so that we don't have to ask for every value when creating the dtos
                var ingredientIds = loadingSheetRows.Where(r => r.IsIngredient).Select(r => r.Id).ToList();
                if (ingredientIds.Any())
                {
                    await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>(ingredientIds);
                }
                var recipeIds = loadingSheetRows.Where(r => r.IsRecipeBase).Select(r => r.Id).ToList();
                if (recipeIds.Any())
                {
                    await _businessServices.ListObjectCache.CacheListObjects<ListRecipe>(recipeIds);
                }

                formula.LoadingSheetComposition.AddRange(loadingSheetRows.OrderBy(r => r.DisplaySequence.GetValueOrDefault(Int32.MaxValue)).ThenByDescending(r => r.VisualWeightAbsolute));
            }

            //now we have to consolidate the rows for the same material if the domainkey for consolidation is the same
            //this could be the case if the same material is inside sub recipes of the sub recipes
            //then we have to add the weghtted dryMatter Values too
            var materialSameDomainKeyForConsolidation = formula.LoadingSheetComposition
                .GroupBy(r => r.DomainKeyForConsolidation).Where(g => g.ToList().Count > 1).ToList();

            if (materialSameDomainKeyForConsolidation.Any())
            {
                foreach (var row in materialSameDomainKeyForConsolidation)
                {
                    var items = row.ToList();

                    // The merged row is based on the row that is not a clone. This throws if every
                    // row in the group has a CloneFromId.
                    var sum = items.First(r => r.CloneFromId == null);

                    // The merged row takes the position of the first group member, which is found
                    // before the members are removed.
                    var insertPosition = formula.LoadingSheetComposition.IndexOf(items.First());
                    var newLoadingSheetComposition = sum.Clone();

                    //we can overwrite the dry matter, if the material is included in several sites
                    //otherwise the valu would be counted multiple times
                    if (newLoadingSheetComposition.IsIngredient)
                    {
                        //count if there are multiple sites in the group
                        var sitesInGroup = items.GroupBy(r => r.ParentSiteId).Count();
                        // An ingredient drawn from different sites can carry different dry matter
                        // values, so the merged row gets none rather than a wrong one.
                        if (sitesInGroup > 1)
                        {
                            newLoadingSheetComposition.VisualDryMatterValue = newLoadingSheetComposition.DryMatterValue = null;
                        }
                    }

                    // Weights add up: for example 12.5 and 7.5 kg of the same material from two
                    // sub recipes give one row of 20 kg.
                    newLoadingSheetComposition.WeightAbsolute = items.Sum(r => r.WeightAbsolute);
                    newLoadingSheetComposition.VisualWeightAbsolute = items.Sum(r => r.VisualWeightAbsolute);
                    if (formula is Recipe recipe && recipe.LoadingSheetUseFeedingRate)
                    {
                        newLoadingSheetComposition.FeedingRate = items.Sum(r => r.FeedingRate);
                        newLoadingSheetComposition.VisualFeedingRate = items.Sum(r => r.VisualFeedingRate);
                    }
                    else
                    {
                        newLoadingSheetComposition.FeedingRate = null;
                        newLoadingSheetComposition.VisualFeedingRate = null;
                    }

                    //set the mainparent attributes
                    //use the attributes from the one with origin type id
                    var mainFormulaTypedId = formula.GetTypedId();
                    // The parent and sequence come from the top formula when it lists the material
                    // directly. Otherwise they come from a sub level.
                    var originLoadingSheetComposition = items.FirstOrDefault(r => r.ParentTypedId == mainFormulaTypedId);
                    if (originLoadingSheetComposition != null)
                    {
                        newLoadingSheetComposition.ParentId = originLoadingSheetComposition.ParentId;
                        newLoadingSheetComposition.ParentTypeName = originLoadingSheetComposition.ParentTypeName;
                        newLoadingSheetComposition.Sequence = originLoadingSheetComposition.Sequence;
                    }
                    //if the main formula is not in the composition take the one with the original sequence
                    else if (items.All(r => !r.Sequence.HasValue))
                    {
                        //if none of the items is the main formula, means we get the deepest recipe with the highest sub level
                        //none of the items has a sequence so its from a deeper sub level, lets say a mix in a formulation
                        //if the material is, e.g. soy46 in several mixes we only take one value but not the values from the different mixes
                        var highestLevel = items.Max(r => r.Level);
                        var subLoadingSheet = items.First(r => r.Level == highestLevel);
                        //we take the sequence of the highest subformula, so that see its sequence from the subformula model
                        newLoadingSheetComposition.Sequence = subLoadingSheet.Sequence;
                        newLoadingSheetComposition.ParentId = subLoadingSheet.ParentId;
                        newLoadingSheetComposition.ParentTypeName = subLoadingSheet.ParentTypeName;
                    }
                    else
                    {
                        //if none of the items is the main formula, means we get the deepest recipe with the highest sub level
                        //its not allowed that a subrecipe has sequence 1, only that mixes have sequence values
                        var highestLevel = items.Where(r => r.Sequence.HasValue).Max(r => r.Level);

                        //lets say we take soy46 from a 100% recipe. then the soy46 row would not have a sequence so we have to look inside the sub formulas to find the parent sequence
                        //the highestLevel needs to include r.Sequence.HasValue otherwise you might get the wrong sequence
                        //e.g. soy46 has a sequence 2 from a specific mix and is in another mix which is included in another mix
                        //then you'll get a sequence 1 otherwise because the higher level is 2 and we take the value with the higher level but only if it has a sequence value
                        var subLoadingSheet = items.First(r => r.Level == highestLevel);
                        //we take the sequence of the highest subformula, so that see its sequence from the subformula model
                        newLoadingSheetComposition.Sequence = subLoadingSheet.Sequence;
                        newLoadingSheetComposition.ParentId = subLoadingSheet.ParentId;
                        newLoadingSheetComposition.ParentTypeName = subLoadingSheet.ParentTypeName;
                    }

                    formula.LoadingSheetComposition.RemoveRange(items);

                    formula.LoadingSheetComposition.Insert(insertPosition, newLoadingSheetComposition);
                }
            }

            //set the IsFloater and then update the float value
            formula.LoadingSheetComposition.ForEach(r => r.IsFloater = false);

            if (formula.FloaterId.HasValue && !string.IsNullOrEmpty(formula.FloaterTypeName))
            {
                var floaterTypedId = NorrorelTypedId.Create(formula.FloaterTypeName, formula.FloaterId);
                var isFloaterConcentrate = formula.FloaterIsConcentrate;

                // The lookup uses a temporary row's domain key, so the floater matches on both
                // type id and concentrate flag. If no row matches, no floater is marked.
                var floaterRow = formula.LoadingSheetComposition.GetByDomainKey(new LoadingSheetCompositionRow(floaterTypedId, isFloaterConcentrate, false, false).DomainKey);

                if (floaterRow != null)
                {
                    floaterRow.IsFloater = true;
                }
            }

            //now we can calculate the composition weights from the loadingsheet materials
            var formulaCalculateLoadingSheetCompositionWeightsHelper = new FormulaCalculateLoadingSheetCompositionWeightsHelper(_businessServices);
            // Weights are calculated last, after the rows are merged and the floater is set.
            await formulaCalculateLoadingSheetCompositionWeightsHelper.CalculateLoadingSheetCompositionWeights(formula);

            void CalculatePossibleMaterialsForLoadingSheetComposition(List<(CompositionValue compositionValue, MaterialConstraint materialConstraint, Formula parentFormula, int level)> possibleMaterialTuples, Formula mainFormula, Formula currentFormula, int level = 0)
            {
                var printOptionsMainFormula = new HashSet<string>();
                var printOptionsSubFormula = new HashSet<string>();

                //we have to "multiply recipes with % value" by 100
                //if it is a concentrate, the concentrate amount has to be multiplied with the whole amount ingredient composition value (total of the loading sheet materials)
                //otherwise we take the amount from the sub formula
                var mainFormulaTypedId = mainFormula.GetTypedId();
                var currentFormulaTypedId = currentFormula.GetTypedId();
                // A null scope means the print options are the ones set directly on the main
                // formula. Otherwise they are limited to entries scoped to the sub formula being
                // expanded.
                var scopeFormula = mainFormulaTypedId == currentFormulaTypedId ? null : currentFormulaTypedId;

                printOptionsMainFormula = mainFormula.MainMaterialInfos
                    .Where(i => i.PrintOptionName == BestmixFormulaMaterialPrintOption.Hide.Name
                                && i.FormulaTypedId == scopeFormula)
                    .Select(i => i.DomainKey)
                    .ToHashSet();

                printOptionsSubFormula = mainFormula.MainMaterialInfos
                    .Where(i => i.PrintOptionName == BestmixFormulaMaterialPrintOption.Consolidate.Name
                                 && i.MaterialTypeName != BestmixDomainType.Ingredient.Name
                                 && i.FormulaTypedId == scopeFormula)
                    .Select(i => i.DomainKey)
                    .ToHashSet();

                // With nothing to hide and nothing to expand at this scope, the list stays as it
                // is and the recursion stops here.
                if (printOptionsSubFormula.IsNullOrEmpty() && printOptionsMainFormula.IsNullOrEmpty())
                {
                    return;
                }

                int localLevel = level;

                // Iterate over a copy, because rows are removed from and inserted into
                // possibleMaterialTuples inside the loop.
                var processedRows = possibleMaterialTuples.ToList();
                foreach (var item in processedRows)
                {
                    //search for key to find the materials found in print options of the formula
                    var domainKeyToSearch = new MainMaterialInfo(item.compositionValue.MaterialTypeName, item.compositionValue.Id, item.compositionValue.IsConcentrate, scopeFormula?.DomainTypeName, scopeFormula?.Id).DomainKey;

                    //hidden materials are removed from the loading sheet
                    if (printOptionsMainFormula.Contains(domainKeyToSearch))
                    {
                        // Hidden materials are removed from the live list, but the loop walks a
                        // snapshot, so removing items during the walk does not break enumeration.
                        possibleMaterialTuples.Remove(item);
                    }

                    //calculate material composition from sub formula
                    if (printOptionsSubFormula.Contains(domainKeyToSearch))
                    {
                        Formula subFormula = mainFormula.GetSubFormula(item.compositionValue.MaterialTypedId);

                        // A blocked sub recipe is only broken down when the user holds the
                        // ignore-blocked-recipe permission. Otherwise its row stays as a single
                        // material.
                        if (!subFormula.BlockedRecipe || hasPermissionIgnoreBlockedRecipe)
                        {
                            var compositionFromSubFormula = subFormula.Composition
                                .Where(c => c.HasCompositionValue)
                                .GroupJoin(
                                    subFormula.MaterialConstraints,
                                    compositionValue => compositionValue.DomainKey,
                                    materialConstraint => materialConstraint.DomainKey,
                                    (compositionValue, leftJoined) => new { compositionValue, leftJoined }
                                )
                                .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, materialConstraint) => new
                                {
                                    //make sure that we use deep clones here, otherwise we would change values of original composition values
                                    compositionValue = a.compositionValue.Clone(),
                                    materialConstraint = materialConstraint ?? new MaterialConstraint(),
                                    parentFormula = subFormula,
                                    level = localLevel
                                }
                                )
                                   .Select(
                                x => (compositionValue: x.compositionValue,
                                    materialConstraint: x.materialConstraint,
                                    parentFormula: x.parentFormula,
                                    x.level)
                                )
                                .ToList();

                            if (compositionFromSubFormula.Any())
                            {
                                # region calculates visual_amount_absolute for combined formula composition for concentrate and the others

                                //Since we copy all the loadingsheet materials no matter their amounts
                                //we then need to divide them with the total amounts.
                                //otherwise amount absolute of all materials will be calculated wrong and visual_amount_absolute will be the same.

                                var concentrateAmountFactor = formulaHelper.ApplyFactor100(formula, formula, 1, true);
                                #endregion

                                foreach (var materialInfo in compositionFromSubFormula)
                                {
                                    //now we'll need the amount for the composition calculation
                                    materialInfo.compositionValue.AmountAbsolute = unitConverterComposition.ConvertValueFromUnitSystemToBase(materialInfo.compositionValue.VisualAmountAbsoluteMain / concentrateAmountFactor);
                                    //and also if it is concentrate for the composition calculation
                                    materialInfo.compositionValue.IsConcentrate = item.compositionValue.IsConcentrate;
                                }

                                //call recursive, to get the materials from deeper levels
                                CalculatePossibleMaterialsForLoadingSheetComposition(compositionFromSubFormula, mainFormula, subFormula, level + 1);

                                //add before the original one
                                var indexOfItem = possibleMaterialTuples.IndexOf(item);
                                // The sub materials are inserted where the sub recipe row stood,
                                // and that row is then removed, so the expanded materials keep its
                                // place in the order.
                                possibleMaterialTuples.InsertRange(indexOfItem, compositionFromSubFormula);

                                //remove the original one so that we don't want to add the sub recipe material in the loadingsheetcomposition
                                possibleMaterialTuples.Remove(item);
                            }
                        }
                    }
                }
            }
        }

        private async Task<Dictionary<string, Dictionary<int, double?>>> GetIngredientDryMatterValues(Formula mainFormula, List<(CompositionValue compositionValue, MaterialConstraint materialConstraint, Formula parentFormula, int level)> loadingSheetMaterials)
        {
            //all dry matter values per parent formula
            var formulaIngredientDryMatterValues = new Dictionary<string, Dictionary<int, double?>>();

            //getting ingredient dry matter values needs a lot of database requests, use a helper with cached materials
            var formulaGetIngredientDryMatterValues = new FormulaGetIngredientDryMatterValues(_businessServices);

            //load drymatter values per formula, so that we don't load a material several times
            var materialsPerFormula = loadingSheetMaterials.GroupBy(x => x.parentFormula);
            foreach (var formulaMaterials in materialsPerFormula)
            {
                var formula = formulaMaterials.Key;

                var loadingSheetValuesIngredients = formulaMaterials.Where(cm => cm.compositionValue.IsIngredient).Select(cm => cm.compositionValue.Id).Distinct().ToList();

                //per formula there are only distinct ingredients
                var ingredientDryMatterValues = (await formulaGetIngredientDryMatterValues.GetIngredientDryMatterValues(mainFormula, formula, loadingSheetValuesIngredients))
                                    .ToDictionary(i => i.IngredientId, i => i.DryMatterValue);

                // The result is keyed by the parent formula's domain key, so the same ingredient
                // can have a different dry matter value in each parent.
                formulaIngredientDryMatterValues[formula.DomainKey] = ingredientDryMatterValues;
            }

            return formulaIngredientDryMatterValues;
        }

        private void FillLoadingSheetCompositionRow(Formula formula, LoadingSheetCompositionRow loadingSheetCompositionRow, CompositionValue compositionValue, int? dryMatterSystemNutrientId, RoundingFactorConverter roundingFactorConverter, MaterialInfoCollection formulaMaterialInfo,
            Dictionary<string, ProductionProperties> customerProductionProperties, UnitConverterNutrient unitSystemNutrientCalculator, Dictionary<int, ProductionProperties> ingredientProductionPropertiesForFormulaSite,
            Dictionary<int, ProductionProperties> recipeProductionPropertiesForFormulaSite, string formulaDomainTypeName, int formulaId, int unitSystemId, int parenSiteId, int level, int? compositionDecimals = 4)
        {
            loadingSheetCompositionRow.TopLevelFormulaTypeName = formulaDomainTypeName;
            loadingSheetCompositionRow.TopLevelFormulaId = formulaId;

            loadingSheetCompositionRow.WeightAbsolute = compositionValue.AmountAbsolute;
            loadingSheetCompositionRow.VisualWeightAbsolute = compositionValue.VisualAmountAbsoluteMain;

            //set this field for backward conversion the be able to calculate the values base a.k.a. g/kg
            loadingSheetCompositionRow.DryMatterNutrientId = dryMatterSystemNutrientId.Value;

            loadingSheetCompositionRow.UnitSystemId = unitSystemId;

            loadingSheetCompositionRow.IngredientOverlayDescription = compositionValue.IngredientOverlayDescription;

            loadingSheetCompositionRow.ParentSiteId = parenSiteId;
            loadingSheetCompositionRow.Level = level;
            loadingSheetCompositionRow.Sequence = compositionValue.Sequence;

            UpdateFeedingRateValues(formula, loadingSheetCompositionRow, compositionValue);

            var formulaMaterialInfoValue = formulaMaterialInfo.GetByDomainKey(loadingSheetCompositionRow.DomainKey);
            // Rows without their own material info are printed by default.
            loadingSheetCompositionRow.Print = formulaMaterialInfoValue?.LoadingSheetPrint ?? true;
            if (formulaMaterialInfoValue != null)
            {
                if (!string.IsNullOrEmpty(formulaMaterialInfoValue.LoadingSheetRoundingFactor))
                {
                    loadingSheetCompositionRow.FormulaRoundingFactor = formulaMaterialInfoValue.LoadingSheetRoundingFactor;
                    loadingSheetCompositionRow.VisualFormulaRoundingFactor = roundingFactorConverter.ConvertValueFromSavedToVisual(loadingSheetCompositionRow.FormulaRoundingFactor, compositionDecimals);
                }
                if (formulaMaterialInfoValue.LoadingSheetDryMatterRange.HasValue)
                {
                    loadingSheetCompositionRow.DryMatterRange = formulaMaterialInfoValue.LoadingSheetDryMatterRange;
                    loadingSheetCompositionRow.VisualDryMatterRange = unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(loadingSheetCompositionRow.DryMatterRange, dryMatterSystemNutrientId.Value, true);
                }

                if (formulaMaterialInfoValue.LoadingSheetDryMatterStep.HasValue)
                {
                    loadingSheetCompositionRow.DryMatterStep = formulaMaterialInfoValue.LoadingSheetDryMatterStep;
                    loadingSheetCompositionRow.VisualDryMatterStep = unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(loadingSheetCompositionRow.DryMatterStep, dryMatterSystemNutrientId.Value, true);
                }
            }

            //set the customer production properties for the content (not only for the formula which has is own production properties, but all ingredients and recipes)
            var materialRoundingFactorValue = customerProductionProperties.GetValueForKey(loadingSheetCompositionRow.DomainKey)?.RoundingFactor;
            // Concentrate rows of a formula with a concentrate recipe take their customer rounding
            // factor from that recipe instead of from the material itself.
            if (loadingSheetCompositionRow.IsConcentrate)
            {
                if (formula.ConcentrateRecipeId.HasValue)
                {
                    var concentrateProductionPropertiesDomainKey = new MaterialProductionProperties(formula.ConcentrateRecipeId.Value, BestmixDomainType.Recipe.Name, loadingSheetCompositionRow.IsConcentrate).DomainKey;
                    materialRoundingFactorValue = customerProductionProperties.GetValueForKey(concentrateProductionPropertiesDomainKey)?.RoundingFactor;
                }
            }

            if (!string.IsNullOrEmpty(materialRoundingFactorValue))
            {
                loadingSheetCompositionRow.CustomerRoundingFactor = materialRoundingFactorValue;
                loadingSheetCompositionRow.VisualCustomerRoundingFactor = roundingFactorConverter.ConvertValueFromSavedToVisual(loadingSheetCompositionRow.CustomerRoundingFactor, compositionDecimals);
            }

            //get the rounding factor
            string roundingFactor = null;
            // The site rounding factor is looked up by id in the ingredient or recipe dictionary,
            // depending on the material type.
            if (compositionValue.IsIngredient)
            {
                roundingFactor = ingredientProductionPropertiesForFormulaSite.GetValueForKey(compositionValue.Id)?.RoundingFactor;
            }
            else
            {
                roundingFactor = recipeProductionPropertiesForFormulaSite.GetValueForKey(compositionValue.Id)?.RoundingFactor;
            }
            if (!string.IsNullOrEmpty(roundingFactor))
            {
                loadingSheetCompositionRow.SiteRoundingFactor = roundingFactor;
            }
        }

        private void UpdateFeedingRateValues(Formula formula, LoadingSheetCompositionRow loadingSheetCompositionRow, CompositionValue compositionValue)
        {
            if (formula is Recipe recipe && recipe.LoadingSheetUseFeedingRate)
            {
                loadingSheetCompositionRow.FeedingRate = compositionValue.FeedingRate;
                loadingSheetCompositionRow.VisualFeedingRate = compositionValue.VisualFeedingRate;
            }
            else
            {
                //set Feeding Rate to null because we update values, thus it could be set before, otherwise the value will still exist after an update of the loading sheet
                loadingSheetCompositionRow.FeedingRate = null;
                loadingSheetCompositionRow.VisualFeedingRate = null;
            }
        }

        private void UpdateDryMatter(LoadingSheetCompositionRow loadingSheetCompositionRow, int? dryMatterSystemNutrientId,
            UnitConverterNutrient unitSystemNutrientCalculator, Dictionary<string, Dictionary<int, double?>> ingredientDryMatterValues,
            CompositionValue compositionValue, string parentFormulaDomainKey)
        {
            // Ingredients take their value from the preloaded per-formula map. An ingredient
            // missing from the map keeps whatever dry matter it had.
            if (compositionValue.IsIngredient && ingredientDryMatterValues.ContainsKey(parentFormulaDomainKey))
            {
                var dryMatterForCurrentFormula = ingredientDryMatterValues.GetValueForKey(parentFormulaDomainKey);

                if (dryMatterForCurrentFormula.ContainsKey(compositionValue.Id))
                {
                    loadingSheetCompositionRow.DryMatterValue = dryMatterForCurrentFormula.GetValueForKey(compositionValue.Id); ;

                    loadingSheetCompositionRow.VisualDryMatterValue = unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(loadingSheetCompositionRow.DryMatterValue, dryMatterSystemNutrientId.Value, true);
                }
            }
            else
            {
                //if it is a recipe use the drymatter can be calculated from the recipe Composition weight
                if (compositionValue.IsRecipeBase && Math.Abs(compositionValue.VisualAmountAbsoluteMain.GetValueOrDefault()) > _tol)
                {
                    loadingSheetCompositionRow.DryMatterValue = compositionValue.VisualAmountAbsoluteDMMain / compositionValue.VisualAmountAbsoluteMain;

                    //it could be null if the value is taken from ingredient
                    loadingSheetCompositionRow.VisualDryMatterValue = unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(loadingSheetCompositionRow.DryMatterValue, dryMatterSystemNutrientId.Value, true);
                }
            }
        }
    }
}
