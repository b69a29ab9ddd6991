/*
 * Rewrites a product's references to recipe materials, and in material postprocessing also to
 * product materials, so they point at formulas held in _productCache. Any that cannot be resolved,
 * or whose id is in the search formula's rejected set, are dropped. The two public entry points
 * build that rejected set, fix isRecipePostprocessing (true for recipe, false for material) and
 * run the private helpers in a fixed order, with updateParameterValues always first. Most helpers
 * share one pattern: swap a negative id for its CloneFromId, look the id up in the cache and, on a
 * hit that is not rejected, repoint to the cached formula's id with the product type name. On a
 * miss, recipes and rejected products are removed and other products are kept, retyped as product.
 * _productCache, _parameterCache, _nutrientCache and _mainFormula are read and never written here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.ExessApiClient;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing
{
    public partial class ProductGenerateProductsHelper
    {

        /// <summary>
        /// Matches by DomainKey. When a value with that key exists, only its PersistedValue is
        /// overwritten, so the existing instance stays in the collection. Otherwise the passed
        /// instance itself is added.
        /// </summary>
        private void updateOrAddParameterValue(Product product, ParameterValue parameterValue)
        {
            var existingValue = product.ParameterValues.GetByDomainKey(parameterValue.DomainKey);
            if (existingValue != null)
            {
                existingValue.PersistedValue = parameterValue.PersistedValue;
                return;
            }
            product.ParameterValues.Add(parameterValue);
        }

        /// <summary>
        /// Adds an empty ParameterValue that carries only the selection's ParameterId and Sequence,
        /// and only when no value with the same DomainKey exists. An existing value is left
        /// untouched.
        /// </summary>
        private void addMissingParameterValue(Product product, ParameterSelectionValue selectionValue)
        {
            if (product.ParameterValues.GetByDomainKey(selectionValue.DomainKey) == null)
            {
                product.ParameterValues.Add(new ParameterValue(selectionValue.ParameterId) { Sequence = selectionValue.Sequence });
            }
        }

        /// <summary>
        /// Target is always copied onto an existing constraint. The guaranteed minimum and maximum
        /// are copied only when the incoming constraint HasGuaranteedConstraint, so otherwise the
        /// existing guaranteed bounds survive. Without a match, the incoming constraint instance is
        /// added as is.
        /// </summary>
        private void updateOrAddNutrientConstraint(Product product, NutrientConstraint nutrientConstraint)
        {
            var existingConstraint = product.NutrientConstraints.GetByDomainKey(nutrientConstraint.DomainKey);
            if (existingConstraint != null)
            {
                existingConstraint.Target = nutrientConstraint.Target;
                if (nutrientConstraint.HasGuaranteedConstraint)
                {
                    existingConstraint.MinimumGuaranteed = nutrientConstraint.MinimumGuaranteed;
                    existingConstraint.MaximumGuaranteed = nutrientConstraint.MaximumGuaranteed;
                }
            }
            else
            {
                product.NutrientConstraints.Add(nutrientConstraint);
            }
        }

        /// <summary>
        /// Recipe constraints are always handled; product constraints are handled only in material
        /// postprocessing. Each matching swing constraint is updated alongside its material
        /// constraint. Removals are collected and applied after the loop, because removing from
        /// MaterialConstraints while enumerating its Where query would break the foreach. Example:
        /// Id -5 with CloneFromId 120 looks up 120; if the cache returns formula 340 and -5 is not
        /// rejected, both constraints point to 340.
        /// </summary>
        private async Task updateMaterialConstraints(Product product, bool isRecipePostprocessing, HashSet<int> rejectedFormulaIds)
        {
            var materialConstraintsToRemove = new List<MaterialConstraint>();
            foreach (var materialConstraint in product.MaterialConstraints.Where(x => x.IsRecipe || (!isRecipePostprocessing && x.IsProduct)))
            {
                // Null when either swing collection is null or no swing entry shares the
                // MaterialTypedId; the material constraint is then updated alone.
                var swingConstraint = product.SwingConstraints?.MaterialConstraints?.FirstOrDefault(swingConstraint => swingConstraint.MaterialTypedId == materialConstraint.MaterialTypedId);
                var materialId = materialConstraint.Id;
                // A negative id falls back to CloneFromId when one is set; without CloneFromId the
                // negative id is used for the cache lookup unchanged.
                if (materialConstraint.Id < 0)
                {
                    materialId = materialConstraint.CloneFromId ?? materialId;
                }
                var material = await _productCache.GetValueForKey(materialId);
                // The rejected set is tested with the constraint's original Id, not with the
                // CloneFromId used for the lookup.
                if (material != null && !rejectedFormulaIds.Contains(materialConstraint.Id))
                {
                    materialConstraint.Formula = material;
                    var formulaId = material.Id;
                    materialConstraint.SetMaterial(formulaId, BestmixDomainType.Product.Name);

                    if (swingConstraint != null)
                    {
                        swingConstraint.MaterialId = formulaId;
                        swingConstraint.MaterialTypeName = BestmixDomainType.Product.Name;
                    }
                }
                else
                {
                    // Keeps a constraint from being added to the removal list twice.
                    if (materialConstraintsToRemove.Contains(materialConstraint))
                    {
                        continue;
                    }

                    // In recipe postprocessing only recipes reach this branch, so every unresolved
                    // recipe is removed. In material postprocessing a product is removed only when
                    // its Id is rejected. An unrejected product that misses the cache keeps its
                    // resolved id and is retyped as product.
                    if (materialConstraint.IsRecipe || (!isRecipePostprocessing && materialConstraint.IsProduct && rejectedFormulaIds.Contains(materialConstraint.Id)))
                    {
                        materialConstraintsToRemove.Add(materialConstraint);
                    }
                    else
                    {
                        materialConstraint.SetMaterial(materialId, BestmixDomainType.Product.Name);

                        if (swingConstraint != null)
                        {
                            swingConstraint.MaterialId = materialId;
                            swingConstraint.MaterialTypeName = BestmixDomainType.Product.Name;
                        }
                    }
                }
            }
            // Swing entries are removed by the MaterialTypedId of each collected constraint, then
            // the constraints themselves; both use the same collected list.
            product.SwingConstraints?.MaterialConstraints?.RemoveAll(sc => materialConstraintsToRemove.Any(x => x.MaterialTypedId == sc.MaterialTypedId));
            product.MaterialConstraints.RemoveAll(materialConstraintsToRemove);
        }

        /// <summary>
        /// Works over a ToList copy of the filtered sensitivity materials, so Remove on the real
        /// collection inside the loop does not disturb the iteration.
        /// </summary>
        private async Task updateSensitivityMaterials(Product product, bool isRecipePostprocessing, HashSet<int> rejectedFormulaIds)
        {
            var includedMaterialIds = product.IncludedMaterials
                        .Select(x => x.Id)
                        .ToHashSet();

            var sensMaterials = product.SensitivityData.SensitivityMaterials
                .Where(x => x.IsRecipe || (!isRecipePostprocessing && x.IsProduct))
                .ToList();

            foreach (var sensMaterial in sensMaterials)
            {
                var materialId = sensMaterial.Id;

                if (materialId < 0)
                {
                    // A negative sensitivity id is resolved through the material constraint with
                    // the same DomainKey. In material postprocessing this helper runs before
                    // updateMaterialConstraints, so that constraint has not yet been removed or
                    // repointed. Example: id -3 with a constraint whose CloneFromId is 77 looks up
                    // 77.
                    var constraint = product.MaterialConstraints.GetByDomainKey(sensMaterial.DomainKey);

                    materialId = constraint?.CloneFromId ?? materialId;
                }

                // An id that is still zero or negative, because there is no matching constraint or
                // no CloneFromId, gets the entry removed in the else branch.
                if (materialId > 0)
                {
                    var material = await _productCache.GetValueForKey(materialId);

                    // On a cache miss, product entries are kept unchanged and all others, which
                    // here means recipes, are removed.
                    if (material != null)
                    {
                        sensMaterial.SetMaterial(material.Id, BestmixDomainType.Product.Name);
                    }
                    else if (!sensMaterial.IsProduct)
                    {
                        product.SensitivityData.SensitivityMaterials.Remove(sensMaterial);
                    }
                }
                else
                {
                    product.SensitivityData.SensitivityMaterials.Remove(sensMaterial);
                }
            }
        }
        /// <summary>
        /// Drops every sensitivity constraint whose MaterialTypedId.Id is in the rejected set.
        /// Nothing is awaited, so it completes synchronously.
        /// </summary>
        private async Task updateSensitivityConstraints(Product product, HashSet<int> rejectedFormulaIds)
        {
            product.SensitivityData.SensitivityConstraints.RemoveAll(x => rejectedFormulaIds.Contains(x.MaterialTypedId.Id));
        }
        /// <summary>
        /// Runs in two passes. The first walks every parameter value: it drops empty selections the
        /// master formula also lacks, derives the Parameter_* summary fields, and replaces each
        /// selection value with a new typed value keyed by the selected parameter id. The second
        /// pass repoints basis-formula materials to cached formulas.
        /// </summary>
        private async Task updateParameterValues(Product product, bool isRecipePostprocessing, HashSet<int> rejectedFormulaIds, Product masterFormula)
        {



            // Captured before the loop, because the loop removes and re-adds selection values;
            // later base-amount calls use this reference.
            var base_parameter = product.ParameterValues.GetByDomainKey(ParameterTypeCollection.BasisFormulaTypeid.DomainKey);

            // Builds a space-separated list of distinct names, skipping entries with FormulaId
            // -9999. Names and amounts are deduplicated separately, so positions need not line up:
            // materials (A,10) and (B,10) give names "A B" and amounts "10.00".
            product.Parameter_IncludedMaterials = string.Join(" ", product.IncludedMaterials.Where(y => y.FormulaId != -9999).Select(x => x.FormulaName).Distinct());
            // Each percentage is formatted as "0.00" with me.TRC before Distinct, so 12.5 and
            // 12.50 collapse to one "12.50".
            product.Parameter_IncludedMaterials_Amount = string.Join(" ", product.IncludedMaterials.Where(y => y.FormulaId != -9999).Select(x => x.Percentage.ToString("0.00", me.TRC)).Distinct());

            // The loop removes and adds values, so it walks a copied list of DomainKeys instead of
            // the live collection.
            var parametervalues = product.ParameterValues.Select(x => x.DomainKey).ToList();
            foreach (var parameterKey in parametervalues)
            {
                // Fetched again by key on each pass, because earlier iterations may have replaced
                // values in the collection.
                var parameterValue = product.ParameterValues.GetByDomainKey(parameterKey);
                var extractedValue = ParameterExtractor.ExtractFormulaParameterValue(parameterValue);

                var parameter = await _parameterCache.GetValueForKey(parameterValue.ParameterId.Id);

                // A selection value with nothing extracted is removed when the master formula has
                // no value under that key, or its value also extracts to null. If the master has a
                // value, processing continues with the null extracted value.
                if (extractedValue == null &&
                    parameterValue is ParameterSelectionValue holderSelectionParameterValue &&
                    parameter?.ParameterTypeName == ParameterTypeName.Selection.Name &&
                    masterFormula != null)
                {
                    var masterSelectionParameterValue = masterFormula.ParameterValues.GetByDomainKey(parameterValue.DomainKey);
                    if (masterSelectionParameterValue == null || ParameterExtractor.ExtractFormulaParameterValue(masterSelectionParameterValue) == null)
                    {
                        product.ParameterValues.RemoveAll(x => x.DomainKey == parameterValue.DomainKey);
                        continue;
                    }
                }

                // The wet code is tested first, so text containing both codes yields the wet
                // abbreviation. A null extracted value leaves the field unchanged.
                if (parameter?.ParameterTypeName == ParameterTypeName.MaterialsOverall.Name)
                {
                    if (extractedValue != null)
                        if (extractedValue.Contains(MaterialsOverallTypes.WetMaterials.CeresCode))
                            product.Parameter_MaterialsOverall = MaterialsOverallTypes.WetMaterials.Abbreviation;
                        else if (extractedValue.Contains(MaterialsOverallTypes.DryMaterials.CeresCode))
                            product.Parameter_MaterialsOverall = MaterialsOverallTypes.DryMaterials.Abbreviation;
                }

                if (extractedValue != null)
                {
                    // Only the "Decimal" type acts, and only for ParameterValue<decimal?>. Each
                    // such value overwrites Parameter_MaterialsOverallAmount, so the last decimal
                    // in key order wins.
                    switch (parameter?.ParameterTypeName)
                    {
                        case "Decimal":
                            if (parameterValue is ParameterValue<decimal?>)
                            {
                                product.Parameter_MaterialsOverallAmount = Convert.ToDecimal(extractedValue, me.TRC);
                            }
                            break;
                        default:
                            break;
                    }
                }


                // The extracted text of a selection is a parameter id. The old value is removed
                // and a new one is added, keyed by that id, whose class follows the selected
                // parameter's type. Example: "42" where parameter 42 is Decimal adds
                // ParameterValue<decimal?>(42, 42m).
                if (parameterValue is ParameterSelectionValue selectionParameterValue)
                {
                    // A selection whose own parameter is not in _parameterCache cannot be mapped,
                    // so it throws.
                    if (parameter == null)
                    {
                        throw new InvalidOperationException("Missing parameter");
                    }
                    // For the Amount selection, the base amount is taken from the current value
                    // under base_parameter's key before the selection is removed and replaced.
                    if (selectionParameterValue.ParameterId.Id == BasisFormulaSelectionTypes.Amount.ParameterImplementationValue)
                    {
                        product.Formula.SetFormulaBaseAmount(product.ParameterValues.GetByDomainKey(base_parameter.DomainKey));
                    }
                    // Non-numeric text makes int.Parse throw FormatException. Leading or trailing
                    // white space is accepted.
                    var value = int.Parse(extractedValue);
                    product.ParameterValues.RemoveAll(x => x.DomainKey == selectionParameterValue.DomainKey);

                    // Normalizes the text to the parsed number, for example "007" becomes "7", so
                    // the conversions below see plain digits.
                    extractedValue = value.ToString();
                    // A second cache lookup, this time for the selected parameter; a miss throws.
                    parameter = await _parameterCache.GetValueForKey(value);
                    if (parameter == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // Checked in order: decimal, selection, materials overall, enum cast, then
                    // plain integer. Only text that none of these accept throws
                    // NotSupportedException.
                    if (parameter.ParameterTypeName == ParameterTypeName.Decimal.Name)
                    {
                        product.ParameterValues.Add(new ParameterValue<decimal?>(new ParameterTypeId(value), Convert.ToDecimal(extractedValue, me.TRC)));
                    }
                    else if (parameter.ParameterTypeName == ParameterTypeName.Selection.Name)
                    {
                        product.ParameterValues.Add(new ParameterSelectionValue(new ParameterTypeId(value), Convert.ToInt32(extractedValue, me.TRC)));
                    }
                    else if (parameter.ParameterTypeName == ParameterTypeName.MaterialsOverall.Name)
                    {
                        // When the text does not parse as MaterialsOverallTypes, it throws
                        // NotSupportedException carrying the text.
                        if (Enum.TryParse<MaterialsOverallTypes>(extractedValue.ToString(), out var etype))
                            product.ParameterValues.Add(new ParameterMaterialsOverallValue(new ParameterTypeId(value), etype));
                        else
                            throw new NotSupportedException(extractedValue.ToString().ToString());
                    }
                    else if (NorrorelEnum.TryCast(extractedValue, out var enumValue))
                    {
                        product.ParameterValues.Add(new ParameterEnumValue(new ParameterTypeId(value), enumValue));
                    }
                    else if (Int32.TryParse(extractedValue, out var intValue))
                    {
                        product.ParameterValues.Add(new ParameterSelectionValue(new ParameterTypeId(value), intValue));
                    }
                    else
                    {
                        throw new NotSupportedException($"Can not parse Valor {extractedValue.ToString()}");
                    }
                }

            }

            // Second pass over the basis-formula material entries, once all selection values have
            // been rebuilt.
            var basisFormulaMaterials = product.ParameterValues.GetBasisFormulaMaterial();

            foreach (var material in basisFormulaMaterials)
            {
                var changed = false;
                if (material.MaterialId != null)
                {
                    // A cache miss skips the entry entirely, leaving its id and name as they were.
                    var material_formula = await _productCache.GetValueForKey(material.MaterialId.Id);
                    if (material_formula != null)
                    {
                        // The id is always overwritten on a hit, but changed is set only when the
                        // name was not already the product type. Only then does the remove-and-add
                        // below run.
                        material.MaterialId = new NorrorelId(material_formula.Id);
                        if (material.MaterialName != BestmixDomainType.Product.Name)
                        {
                            material.MaterialName = BestmixDomainType.Product.Name;
                            changed = true;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    // Entries without a MaterialId act only when their Value is the Amount
                    // selection, which resets the base amount from the value captured before the
                    // first pass.
                    if ((string)material.Value != "RohFormel" && (string)material.Value != ((NorrorelEnum)BasisFormulaSelectionTypes.Amount).Name)
                    {
                        //neither product or raw material --> could happen if the material was rejected
                    }
                    else if (material.Value == BasisFormulaSelectionTypes.Amount)
                    {
                        product.Formula.SetFormulaBaseAmount(base_parameter);
                    }

                }
                // Removes every value with the material's DomainKey before adding it, so the
                // collection ends with exactly one value under that key.
                if (changed)
                {
                    product.ParameterValues.RemoveAll(x => x.DomainKey == material.DomainKey);
                    product.ParameterValues.Add(material);
                }

            }
        }



        /// <summary>
        /// Returns the mapped type name and id, or (null, null) to tell the caller to drop the
        /// reference. Type names other than recipe, product master, and (in material
        /// postprocessing) product come back unchanged with the input id. Example: recipe id -4
        /// cached with CloneFromId 55 looks up 55; a hit on formula 90 returns (product type, 90).
        /// </summary>
        private async Task<(string typeName, int? formulaId)> MapFormulaIds(
          string materialTypeName,
          int materialId,
          bool isRecipePostprocessing,
          HashSet<int> rejectedFormulaIds,
          Product mainFormula)
        {
            // Set only on the removal paths; the return statement turns it into (null, null).
            bool remove = false;


            if (materialTypeName.IsRecipe() || materialTypeName.IsProductMaster() || (!isRecipePostprocessing && materialTypeName.IsProduct()))
            {

                int formulaId = 0;
                Product? material;

                // A product master resolves to the active sub-product of _mainFormula whose
                // ProductMasterId matches, falling back to the cache's active product for that
                // master.
                if (materialTypeName.IsProductMaster())
                {
                    material = _mainFormula.IncludedSubProducts
                        .FirstOrDefault(x =>
                            x.ActiveVersion && x.ProductMasterId == materialId) ??
                        await _productCache.GetActiveProductForMaster(materialId);
                }
                else
                {
                    // A negative id that is not in the cache is used for the lookup as it is.
                    if (materialId < 0 && _productCache.ContainsKey(materialId))
                    {
                        var temp = await _productCache.GetValueForKey(materialId);
                        formulaId = temp.CloneFromId;
                    }
                    else
                    {
                        formulaId = materialId;
                    }

                    material = await _productCache.GetValueForKey(formulaId);
                }


                // The rejected set is tested with the incoming materialId, before any clone
                // mapping.
                if (material != null && !rejectedFormulaIds.Contains(materialId))
                {
                    materialId = material.Id;

                    materialTypeName = BestmixDomainType.Product.Name;
                }
                else
                {
                    // Product masters and recipes that fail are always removed. formulaId stays 0
                    // for masters, but that path never reaches the retyping branch below, which
                    // uses formulaId only for products.
                    if (materialTypeName.IsRecipe() ||
                        materialTypeName.IsProductMaster() ||
                        (!isRecipePostprocessing && materialTypeName.IsProduct() && rejectedFormulaIds.Contains(materialId)))
                    {
                        remove = true;
                    }
                    else
                    {
                        materialId = formulaId;
                        materialTypeName = BestmixDomainType.Product.Name;
                    }
                }
            }

            return remove ? (null, null) : (typeName: materialTypeName, formulaId: materialId);
        }



        /// <summary>
        /// Iterates a ToList copy, so removing compositions from the real collection inside the
        /// loop is allowed.
        /// </summary>
        private async Task updateRecipeDeclarationConstraint(RecipeDeclarationValue recipeDeclarationValue, bool isRecipePostprocessing, HashSet<int> rejectedFormulaIds, Product mainFormula)
        {
            foreach (var composition in recipeDeclarationValue.RecipeDeclarationCompositionValues.ToList())
            {
                var valueMaterialTypeName = composition.ValueMaterialTypedId.TypeName;
                var valueMaterialId = composition.ValueMaterialTypedId;
                    
                (valueMaterialTypeName, var formulaId) = await MapFormulaIds(valueMaterialTypeName, valueMaterialId.Id, isRecipePostprocessing, rejectedFormulaIds, mainFormula);
                

                // A null type name means MapFormulaIds asked for removal. Otherwise formulaId is
                // non-null, which makes .Value valid below.
                if (valueMaterialTypeName == null)
                {
                    recipeDeclarationValue.RecipeDeclarationCompositionValues.Remove(composition);
                }
                else
                {
                    composition.ValueMaterialTypedId = new TypedId(valueMaterialTypeName, formulaId.Value);
                }
            }
        }

        /// <summary>
        /// Applies the same mapping to every detail row of every ingredient setting. The rows are
        /// enumerated through a ToList copy so that Remove on DetailRows does not disturb the
        /// enumeration.
        /// </summary>
        private async Task updateLabelingSettings(ListIngredientsSettingValue listIngredientsOptions, bool isRecipePostprocessing, HashSet<int> rejectedFormulaIds, Product mainFormula)
        {
            var ingredientSettingsList = listIngredientsOptions.Collection;
            await ingredientSettingsList.ForEach(async x =>
            {
                await x.Details.DetailRows.ToList().ForEach(async y =>
                {
                    var valueMaterialTypeName = y.Id.TypeName;
                    var valueMaterialId = y.Id;

                    (valueMaterialTypeName, var formulaId) = await MapFormulaIds(valueMaterialTypeName, valueMaterialId.Id, isRecipePostprocessing, rejectedFormulaIds, mainFormula);

                    // A null type name means the row was removed by the mapping; otherwise the row
                    // gets a new TypedId.
                    if (valueMaterialTypeName != null)
                    {
                        y.Id = new TypedId(valueMaterialTypeName, formulaId.Value);
                    }
                    else
                    {
                        x.Details.DetailRows.Remove(y);
                    }
                });
            });
        }

        /// <summary>
        /// Fetches the ingredient-list setting stored under DeclListOfIngredients in the labeling
        /// component's own parameter values, then rewrites its rows.
        /// </summary>
        private async Task updateParameterValues_ListOfIngredients(Product product, bool isRecipePostprocessing, HashSet<int> rejectedFormulaIds, Product mainFormula, LabelingComponentValue labelingComponentValue)
        {
            var listOfIngredientOptions = labelingComponentValue.ParameterValues.GetByDomainType<ParameterValue<ListIngredientsSettingValue>>(ParameterTypeCollection.DeclListOfIngredients.Id);
            await this.updateLabelingSettings(listOfIngredientOptions.Value, isRecipePostprocessing, rejectedFormulaIds, mainFormula);
        }

        

        /// <summary>
        /// Fills unit codes and enum values from _nutrientCache in two loops: one over the
        /// ReminConstraints of ReminDataSet, one over nutrient-based constraints.
        /// </summary>
        private async Task updateNutrientConstraints(Product product)
        {

            foreach (var rConstraint in product.ReminDataSet.ReminConstraints)
            {
                // Each id is looked up only when it has a value; a missing id or a cache miss
                // leaves the matching fields unchanged.
                var nutBase = rConstraint.Nutrient.NutrientId.HasValue ? await _nutrientCache.GetValueForKey(rConstraint.Nutrient.NutrientId.Value) : null;
                var reminNutBase = rConstraint.Nutrient.ReminNutrientId.HasValue ? await _nutrientCache.GetValueForKey(rConstraint.Nutrient.ReminNutrientId.Value) : null;

                if (nutBase != null)
                {
                    rConstraint.Nutrient.StdUnitCode = nutBase.UnitCode;
                    rConstraint.Nutrient.NutrientEnum = nutBase.Value;
                }

                // Runs after the NutrientId block, so when both ids resolve, StdUnitCode ends with
                // the ReminNutrientId nutrient's unit.
                if (reminNutBase != null)
                {
                    rConstraint.Nutrient.StdUnitCode = reminNutBase.UnitCode;
                    rConstraint.Nutrient.ReminNutrientEnum = reminNutBase.Value;
                }

            }

            foreach (var nutrientConstraint in product.NutrientConstraints.Where(x => x.IsBasedOnNutrient))
            {
                var nutrient = await _nutrientCache.GetValueForKey(nutrientConstraint.NutrientId.Id);
                // Unlike the loop above, a nutrient-based constraint whose nutrient is not cached
                // throws instead of being skipped.
                if (nutrient == null)
                {
                    throw new InvalidOperationException("Nutrient not in cache");
                }

                nutrientConstraint.StandardUnitCode = nutrient.UnitCode;
                nutrientConstraint.NutrientEnum = nutrient.Value;
            }
        }

        /// <summary>
        /// With isRecipePostprocessing true, every "!isRecipePostprocessing &amp;&amp; IsProduct"
        /// test is false, so only recipe entries are remapped here. Parameter values go first with
        /// materialSearchFormula as master, then nutrients, then material constraints, then the
        /// RejectedOnBase clean-up, then the remaining references.
        /// </summary>
        public async Task generateRecipePostprocessingProducts(Product recipePostprocessingFormula, Product materialSearchFormula)
        {



            HashSet<int> rejectedFormulaIds = new HashSet<int>(materialSearchFormula.RejectedProductIds);
            bool isRecipePostprocessing = true;

            await updateParameterValues(recipePostprocessingFormula, isRecipePostprocessing, rejectedFormulaIds, materialSearchFormula);
            await updateNutrientConstraints(recipePostprocessingFormula);
            await updateMaterialConstraints(recipePostprocessingFormula, isRecipePostprocessing, rejectedFormulaIds);

            //need to update to avoid error messages (for example if formula includes a product that is rejected (will cause error in solve 'The nutrient XXX with variable AXXX was not set in material XXXX Product')
            recipePostprocessingFormula.CompositionValues.RemoveAll(x => (x.IsRecipe || (!isRecipePostprocessing && x.IsProduct)) && x.RejectedOnBase);
            // Sensitivity materials and remarks are dropped on RejectedOnBase whatever their type,
            // unlike the compositions above, which are filtered to recipes.
            recipePostprocessingFormula.SensitivityData.SensitivityMaterials.RemoveAll(x => x.RejectedOnBase);
            recipePostprocessingFormula.CompositionRemarkValues.RemoveAll(x => x.RejectedOnBase);

            foreach (var sensMaterial in recipePostprocessingFormula.SensitivityData.SensitivityMaterials.Where(x => x.IsRecipe || (!isRecipePostprocessing && x.IsProduct)))
            {
                // Looks up the raw Id without clone resolution; a miss leaves the entry unchanged.
                var material = await _productCache.GetValueForKey(sensMaterial.Id);
                if (material != null)
                {
                    sensMaterial.SetMaterial(material.Id, BestmixDomainType.Product.Name);
                }
            }

            foreach (var composition in recipePostprocessingFormula.CompositionRemarkValues.Where(x => x.MaterialTypedId.IsRecipe() || (!isRecipePostprocessing && x.MaterialTypedId.IsProduct())))
            {
                var formulaId = composition.Id;

                // The result is a cached formula, not an id; its Id becomes the remark's material
                // id.
                var materialId = await _productCache.GetValueForKey(formulaId);

                if (materialId != null)
                {
                    composition.SetMaterial(materialId.Id, BestmixDomainType.Product.Name);
                }
            }

            // ToList copy so that the Remove below does not disturb enumeration.
            foreach (var sensMaterial in recipePostprocessingFormula.SensitivityData.SensitivityMaterials.Where(x => x.IsFormulaProductMaster()).ToList())
            {
                // Takes the first sub-product whose ProductMasterId matches, without the
                // ActiveVersion filter used in MapFormulaIds; with no match the material is
                // removed.
                var product = recipePostprocessingFormula.IncludedSubProducts.FirstOrDefault(x => x.ProductMasterId == sensMaterial.Id);
                if (product != null)
                {
                    sensMaterial.SetMaterial(product.Id, BestmixDomainType.Product.Name);
                }
                else
                {
                    recipePostprocessingFormula.SensitivityData.SensitivityMaterials.Remove(sensMaterial);
                }
            }

            // Runs last, after sensitivity materials have been remapped, to drop constraints on
            // rejected ids.
            await updateSensitivityConstraints(recipePostprocessingFormula, rejectedFormulaIds);
        }

        /// <summary>
        /// Material postprocessing: product and recipe references are both remapped, with
        /// searchProduct supplying the rejected ids and acting as master formula. Each collection
        /// is walked, its removals are collected, and RemoveAll follows right after the loop.
        /// </summary>
        public async Task generateMaterialPostprocessingProducts(Product materialPostprocessingProduct, Product searchProduct)
        {
            // "?.Value.Collection.Any() == false" is true only for a present but empty collection.
            // Components without this parameter compare null to false and are kept.
            materialPostprocessingProduct.ProductComponentValues.RemoveAll(x => x.ParameterValues.GetByBlobTypeId<ParameterValue<FormulaTypeValue>>(ParameterTypeCollection.DeclListOfIngredients.Id)?.Value.Collection.Any() == false);

            HashSet<int> rejectedFormulaIds = new HashSet<int>(searchProduct.RejectedProductIds);
            bool isRecipePostprocessing = false;


            // Removes MaterialInfos of formula-product or formula-recipe type before the parameter
            // values and remaining infos are processed.
            materialPostprocessingProduct.MaterialInfos.RemoveAll(x => x.IsFormulaProduct() || x.IsFormulaRecipe());

            await updateParameterValues(materialPostprocessingProduct, isRecipePostprocessing, rejectedFormulaIds, searchProduct);

            var materialInfosToRemove = new List<MaterialInfo>();
            // Same resolve-or-drop rule as updateMaterialConstraints: the rejected test uses the
            // original Id and the lookup uses CloneFromId for negative ids.
            foreach (var materialInfo in materialPostprocessingProduct.MaterialInfos.Where(x => x.IsRecipe || (!isRecipePostprocessing && x.IsProduct)))
            {
                var formulaId = materialInfo.Id;
                if (materialInfo.Id < 0)
                {
                    formulaId = materialInfo.CloneFromId ?? formulaId;
                }

                var material = await _productCache.GetValueForKey(formulaId);
                if (material != null && !rejectedFormulaIds.Contains(materialInfo.Id))
                {
                    materialInfo.SetMaterial(material.Id, BestmixDomainType.Product.Name);
                }
                else
                {
                    if (materialInfo.IsRecipe || (!isRecipePostprocessing && materialInfo.IsProduct && rejectedFormulaIds.Contains(materialInfo.Id)))
                    {
                        materialInfosToRemove.Add(materialInfo);
                    }
                    else
                    {
                        materialInfo.SetMaterial(formulaId, BestmixDomainType.Product.Name);
                    }
                }
            }
            materialPostprocessingProduct.MaterialInfos.RemoveAll(materialInfosToRemove);

            // Composition values follow the identical rule; unrejected products that miss the
            // cache keep the resolved id, retyped as product.
            var compositionValuesToRemove = new List<CompositionValue>();
            foreach (var composition in materialPostprocessingProduct.CompositionValues.Where(x => x.IsRecipe || (!isRecipePostprocessing && x.IsProduct)))
            {
                var formulaId = composition.Id;
                if (composition.Id < 0)
                {
                    formulaId = composition.CloneFromId ?? formulaId;
                }

                var material = await _productCache.GetValueForKey(formulaId);
                if (material != null && !rejectedFormulaIds.Contains(composition.Id))
                {
                    composition.SetMaterial(material.Id, BestmixDomainType.Product.Name);
                }
                else
                {
                    if (composition.IsRecipe || (!isRecipePostprocessing && composition.IsProduct && rejectedFormulaIds.Contains(composition.Id)))
                    {
                        compositionValuesToRemove.Add(composition);
                    }
                    else
                    {
                        composition.SetMaterial(formulaId, BestmixDomainType.Product.Name);
                    }
                }
            }
            materialPostprocessingProduct.CompositionValues.RemoveAll(compositionValuesToRemove);
            // Called before updateMaterialConstraints, so its DomainKey lookup of clone ids still
            // sees the constraints before they are removed.
            await updateSensitivityMaterials(materialPostprocessingProduct, isRecipePostprocessing, rejectedFormulaIds);


            await updateMaterialConstraints(materialPostprocessingProduct, isRecipePostprocessing, rejectedFormulaIds);
            await updateSensitivityConstraints(materialPostprocessingProduct, rejectedFormulaIds);


            //remove rejected material constraints;
            var internalMaterialConstraintsToRemove = new List<InternalMaterialConstraint>();
            // The removal unit is the whole internal constraint. One failing recipe numerator, or
            // one rejected product numerator, drops it.
            foreach (var internalMaterialConstraint in materialPostprocessingProduct.InternalMaterialConstraints)
            {
                await internalMaterialConstraint.Constraints.NumeratorConstraints.Where(y => y.IsRecipe || (!isRecipePostprocessing && y.IsProduct)).ToList().ForEach(async y =>
                {
                    var id = y.Id;
                    if (y.Id < 0)
                    {
                        id = y.CloneFromId ?? id;
                    }

                    var material = await _productCache.GetValueForKey(id);
                    if (material != null && !rejectedFormulaIds.Contains(internalMaterialConstraint.Id))
                    {
                        y.SetMaterial(material.Id, BestmixDomainType.Product.Name);
                    }
                    else
                    {
                        // Once a constraint is marked for removal, later failing numerators of
                        // that constraint are retyped to product instead of being added again.
                        if (!internalMaterialConstraintsToRemove.Contains(internalMaterialConstraint) &&
                            (y.IsRecipe || (!isRecipePostprocessing && y.IsProduct && rejectedFormulaIds.Contains(y.Id))))
                        {
                            internalMaterialConstraintsToRemove.Add(internalMaterialConstraint);
                        }
                        else
                        {
                            y.SetMaterial(id, BestmixDomainType.Product.Name);
                        }
                    }
                });
            }
            materialPostprocessingProduct.InternalMaterialConstraints.RemoveAll(internalMaterialConstraintsToRemove);



            //remove main material Constraints (not needed - only used in Ration Matrix)
            var mainMaterialConstraintsToRemove = new List<MainMaterialConstraint>();
            // The if/else below gives the same result as CloneFromId ?? Id: a negative Id uses
            // CloneFromId when set, otherwise the Id itself.
            foreach (var mainMaterialConstraint in materialPostprocessingProduct.MainMaterialConstraints.Where(x => x.IsRecipe || (!isRecipePostprocessing && x.IsProduct)))
            {
                int formulaId;
                if (mainMaterialConstraint.Id < 0)
                {
                    if (mainMaterialConstraint.CloneFromId.HasValue)
                    {
                        formulaId = mainMaterialConstraint.CloneFromId.Value;
                    }
                    else
                    {
                        formulaId = mainMaterialConstraint.Id;
                    }
                }
                else
                {
                    formulaId = mainMaterialConstraint.Id;
                }
                var material = await _productCache.GetValueForKey(formulaId);
                if (material != null && !rejectedFormulaIds.Contains(mainMaterialConstraint.Id))
                {
                    mainMaterialConstraint.SetMaterial(material.Id, BestmixDomainType.Product.Name);
                }
                else
                {
                    if (mainMaterialConstraint.IsRecipe || (!isRecipePostprocessing && mainMaterialConstraint.IsProduct && rejectedFormulaIds.Contains(mainMaterialConstraint.Id)))
                    {
                        mainMaterialConstraintsToRemove.Add(mainMaterialConstraint);
                    }
                    else
                    {
                        mainMaterialConstraint.SetMaterial(formulaId, BestmixDomainType.Product.Name);
                    }
                }
            }
            materialPostprocessingProduct.MainMaterialConstraints.RemoveAll(mainMaterialConstraintsToRemove);

            // A second pass over the constraints that survived, this time on FormulaId and
            // FormulaTypeName instead of Id. A negative FormulaId found in the cache is replaced
            // by that cached product's CloneFromId.
            foreach (var mainMaterialConstraint in materialPostprocessingProduct.MainMaterialConstraints.Where(x => x.FormulaTypeName.IsRecipe() || (!isRecipePostprocessing && x.FormulaTypeName.IsProduct())))
            {
                var formulaId = mainMaterialConstraint.FormulaId;
                if (mainMaterialConstraint.FormulaId < 0 && _productCache.ContainsKey(mainMaterialConstraint.FormulaId))
                {
                    var temp = await _productCache.GetValueForKey(mainMaterialConstraint.FormulaId);
                    formulaId = temp.CloneFromId;
                }

                var material = await _productCache.GetValueForKey(formulaId);
                if (material != null && !rejectedFormulaIds.Contains(mainMaterialConstraint.Id))
                {
                    mainMaterialConstraint.FormulaId = material.Id;
                    mainMaterialConstraint.FormulaTypeName = BestmixDomainType.Product.Name;
                }
                else
                {
                    // The Contains check keeps a constraint from being added to the reused removal
                    // list twice.
                    if (!mainMaterialConstraintsToRemove.Contains(mainMaterialConstraint) &&
                        (mainMaterialConstraint.FormulaTypeName.IsRecipe() || (!isRecipePostprocessing && mainMaterialConstraint.FormulaTypeName.IsProduct() && rejectedFormulaIds.Contains(mainMaterialConstraint.Id))))
                    {
                        mainMaterialConstraintsToRemove.Add(mainMaterialConstraint);
                    }
                    else
                    {
                        mainMaterialConstraint.FormulaId = formulaId;
                        mainMaterialConstraint.FormulaTypeName = BestmixDomainType.Product.Name;
                    }
                }
            }
            materialPostprocessingProduct.MainMaterialConstraints.RemoveAll(mainMaterialConstraintsToRemove);



            // Runs after the material remapping, on the constraints that remain.
            await updateNutrientConstraints(materialPostprocessingProduct);


            // Requires a LabelingComponentValue under DeclListOfIngredients; this call and the
            // lines below use .Value on it without a null check.
            await updateParameterValues_ListOfIngredients(materialPostprocessingProduct, isRecipePostprocessing, rejectedFormulaIds, searchProduct, materialPostprocessingProduct.ParameterValues.GetByDomainType<ParameterValue<LabelingComponentValue>>(ParameterTypeCollection.DeclListOfIngredients.Id).Value);

            // The precalculation declaration is remapped first and the final declaration second,
            // both with searchProduct as the main formula argument.
            var labelingComponentValues = materialPostprocessingProduct.ParameterValues.GetByDomainKey(ParameterTypeCollection.DeclListOfIngredients.DomainKey) as ParameterValue<LabelingComponentValue>;
            await updateRecipeDeclarationConstraint(labelingComponentValues.Value.RecipeDeclarationPrecalculation, isRecipePostprocessing, rejectedFormulaIds, searchProduct);
            await updateRecipeDeclarationConstraint(labelingComponentValues.Value.RecipeDeclaration, isRecipePostprocessing, rejectedFormulaIds, searchProduct);


        }
    }
}
