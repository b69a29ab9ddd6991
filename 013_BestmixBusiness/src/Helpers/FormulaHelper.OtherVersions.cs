// ApplyEnzymes, ApplyEnzymesForMaterials and ApplyAvailabilityForMaterials of another generation of FormulaHelper, kept
// here unchanged from FormulaHelper.EnzymesAndAvailability.cs: the enzyme dosing from the phytase content (RecipeUseFlag,
// CompositionMaterialConstraints, IsEnzyme, IngredientHelper.GetPhytaseAddFromIngredient, EnzymeFormFactor, the Changed*
// limits, EnzymeRecipeChangeCounter, MaterialCostFormFilter, ListObjectCacheExtension.FindListObjectAndAddGroupedMaterialConstraints,
// ListIngredient.GroupByExtraNutrient) and the site availability of products (FormulaOnSiteBase, NewSecurityManager.EntityTypeIds,
// FeedbackHandler, VariableValueHandler, BestmixVariableValue, UserAvailable, EnzymeUserLocked, CloneWithMainType) are built on
// some thirty names that exist nowhere in the tree. FormulaHelper.EnzymesAndAvailability.cs holds the versions that build (enzyme inclusion rates
// from the enzyme models' activity nutrient; availability per site through FormulaCalculateProductionPropertiesHelper.IsAvailable).
// This file is left out of the build.
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    /// <summary>
    /// Wraps the single formula in a one-item list so it goes through the same feature check and
    /// per-formula loop as the list overload.
    /// </summary>
    public async Task ApplyEnzymes(Formula mainFormula, FormulaCache formulaCache, bool correctEnzymeInclusion = true)
    {
        await ApplyEnzymes(new List<Formula> {mainFormula}, formulaCache, correctEnzymeInclusion);
    }

    /// <summary>
    /// Does nothing unless the Enzymes feature is granted. For each main formula it first corrects
    /// the main formula's own constraints and then each included sub formula's, always passing the
    /// main formula as the first argument so amounts are set relative to it.
    /// </summary>
    public async Task ApplyEnzymes(List<Formula> mainFormulas, FormulaCache formulaCache, bool correctEnzymeInclusion = true)
    {
        if (_businessServices.Context.Permissions.HasFeature(BestmixFeature.Enzymes))
        {
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, this);
            foreach (Formula mainFormula in mainFormulas)
            {
                // The composition values for the simulation are fetched only through GetAnalyses,
                // so the lookup runs only when ApplyEnzymesForMaterials reaches a phytase
                // constraint that needs correcting.
                List<IngredientAnalysisValues> analyses = null;
                Task<List<IngredientAnalysisValues>> GetAnalyses()
                    => analyses != null ? Task.FromResult(analyses) : formulaCalculateCompositionAmountsHelper.AddOrGetMaterialCompositionValuesForSimulation(mainFormula);
                // The shared cache is wrapped in a Func so that it is passed the same way as the
                // deferred analyses.
                Task<FormulaCache> GetFormulaCache() => Task.FromResult(formulaCache);
                await ApplyEnzymesForMaterials(mainFormula, mainFormula, correctEnzymeInclusion, GetAnalyses, GetFormulaCache);
                // A null IncludedSubFormulas gives null here, and then the sub formula pass is
                // skipped. ToList walks a copy of the sequence.
                var subFormulas = mainFormula.IncludedSubFormulas?.ToList();
                if (subFormulas != null)
                {
                    foreach (var recipeBase in subFormulas)
                    {
                        await ApplyEnzymesForMaterials(mainFormula, recipeBase, correctEnzymeInclusion, GetAnalyses, GetFormulaCache);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks one formula's constraints in two passes. The first pass looks only at non-product
    /// constraints that are missing from the composition. Enzymes among them get a fixed dosing,
    /// and phytase items are collected together with their grouped extra mineral or vitamin
    /// constraints. The second pass adds each collected constraint that the composition still lacks
    /// as a cloned constraint.
    /// </summary>
    private async Task ApplyEnzymesForMaterials(Formula mainFormula, Formula formula, bool correctEnzymeInclusion, 
        Func<Task<List<IngredientAnalysisValues>>> getAnalyses, Func<Task<FormulaCache>> getFormulaCache)
    {
        // Created only on the first phytase hit through ??=, so a formula without phytase leaves
        // it null and the second pass is skipped.
        List<MaterialConstraint>? addConstraints = null; //å…¨ enzyme:en som saknas i formeln
        
        // The loop runs over a copied list and new constraints are added only after it ends, so
        // clones added here are not revisited in the same call.
        await (formula.MaterialConstraints.ToList()).SafeForEachAwaitAsync(async materialConstraint => //alla enzymes i formeln
        {
            // Product-type constraints and constraints already present in the composition are left
            // untouched by both the dosing and the phytase collection.
            if (materialConstraint.RecipeUseFlag != BestmixDomainType.Product.Name &&
                formula.CompositionMaterialConstraints.Find(materialConstraint) == null) //enzymeet saknas i composition => main composition
            {
                (int ingredientId, bool isEnzyme) = await IsEnzyme(_businessServices.ListObjectCache().GetListObject<ListIngredient>(materialConstraint.Id), formula.AnimalTypeId, false);
                if (isEnzyme) //enzyme och saknas i composition använd dosering som comp amount
                {
                    // Every enzyme gets its amount constraint set first, before any phytase
                    // correction or type change.
                    SetMaterialConstraintOnAmount(mainFormula, formula, materialConstraint);
                    bool isPhytase = materialConstraint.IsPhytase;
                    // The correction applies only to phytase, only when correction is requested,
                    // and only when the constraint is not already of type Amount.
                    if (isPhytase && correctEnzymeInclusion && !(materialConstraint.ConstraintType == BestmixFormulaMaterialConstraintType.Amount)) //vid korrigering och inte default på fri comp so comp amount
                    {
                        var analyses = await getAnalyses(); //för att hämta foderstatvärden
                        var phytaseAdded = IngredientHelper.GetPhytaseAddFromIngredient(_businessServices.FeedAnalysis, ingredientId, analyses);
                        // A form factor of 100 or null both give 100, so the divisor yields 1. Any
                        // other value is used as a percentage.
                        double EtaToCalculateAmount() => (materialConstraint.EnzymeFormFactor.GetValueOrDefault().Equals(100) ? 100 : materialConstraint.EnzymeFormFactor.GetValueOrDefault(100)) / 100;
                        // Example: phytaseAdded 1080 and a form factor of 100 give (2160 / 1080) *
                        // 1 = 2.
                        double amountToSet = (2160 / phytaseAdded.Value) * EtaToCalculateAmount();
                        // Minimum, maximum and both visual bounds all receive the same value, and
                        // the visual limits are cleared, so the constraint pins one exact amount.
                        materialConstraint.Minimum = amountToSet;
                        materialConstraint.Maximum = amountToSet;
                        materialConstraint.VisualMinimum = amountToSet;
                        materialConstraint.VisualMaximum = amountToSet;
                        materialConstraint.VisualLowerLimit = null;
                        materialConstraint.VisualUpperLimit = null;
                    }
                    else if (materialConstraint.Id == mainFormula.ConcentrateRecipeId) //huvudråvaran i spädfoder behövs inte korrigera efter vald inkludering vi vet ju redan vikten
                    {
                        materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
                    }

                    // Captured before the Changed values are written. A corrected phytase is
                    // locked further down instead of being counted as a change.
                    bool isUnchanged = isPhytase && correctEnzymeInclusion;
                    // With rounding, both Changed bounds are snapped from Minimum, and both root
                    // bounds from RootMinimum, so each min/max pair ends up equal. Without
                    // rounding, the four values are copied one to one.
                    if (formula.RoundingFactor > 0)
                    {
                        materialConstraint.ChangedMinimum = materialConstraint.ChangedMaximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.Minimum);
                        materialConstraint.ChangedRootMinimum = materialConstraint.ChangedRootMaximum = NearestEnzymeInclusionStep(materialConstraint, materialConstraint.RootMinimum);
                    } //ändra bara enzymekolumner
                    else
                    {
                        materialConstraint.ChangedMinimum = materialConstraint.Minimum;
                        materialConstraint.ChangedMaximum = materialConstraint.Maximum;
                        materialConstraint.ChangedRootMinimum = materialConstraint.RootMinimum;
                        materialConstraint.ChangedRootMaximum = materialConstraint.RootMaximum;
                    }
                    // Compares the sum of the four Changed values with the sum of the four current
                    // values. The visual Changed values are not written above, so they keep
                    // whatever they already held.
                    var changed = materialConstraint.ChangedMinimum + materialConstraint.ChangedMaximum + materialConstraint.ChangedVisualMinimum + materialConstraint.ChangedVisualMaximum !=
                                  materialConstraint.Minimum + materialConstraint.Maximum + materialConstraint.VisualMinimum + materialConstraint.VisualMaximum;
                    // The phytase-corrected case marks the constraint available and user-locked
                    // and flags the formula. It skips the change counter.
                    if (isUnchanged)
                    {
                        materialConstraint.UserAvailable = true; //detta måste finnas, vi måste kunna låsa ingredien fast med enzymeUserLocked
                        materialConstraint.EnzymeUserLocked = true;
                        formula.EnzymeCorrectedRecipeChanged = true; //Ändra bara en gång per simulering
                    }
                    else
                    {
                        if (changed)
                        {
                            // The shared cache's counter goes up once for each enzyme constraint
                            // whose totals differ.
                            await (await getFormulaCache()).EnzymeRecipeChangeCounter.IncreaseEnzymeRecipeChangeCounter();
                        }
                        bool isPhyt1KandMatCostForm = MaterialCostFormFilter.IsMaterialCostFormPhyt1KOrMatCostForm(materialConstraint, formula);
                        // When the filter matches and the main formula rescales to 100 percent,
                        // the corrected Changed values become the real bounds. The formula flag
                        // then records whether anything differed.
                        if (isPhyt1KandMatCostForm && mainFormula.RecalculateTotalTo100Percent) //Take the value as changed in the correction and match the total to 100
                        {
                            materialConstraint.Minimum = materialConstraint.Maximum = materialConstraint.ChangedMinimum;
                            materialConstraint.RootMinimum = materialConstraint.RootMaximum = materialConstraint.ChangedRootMinimum;
                            formula.EnzymeCorrectedRecipeChanged = changed; //Ändra bara en gång per simulering
                        }
                    }
                }
                // This runs for every constraint that passed the first test, whether or not it is
                // an enzyme. Only the presence of the IsPhytase key is checked, not its value.
                var hashedList = await _businessServices.ListObjectCache().GetListObject<ListIngredient>(materialConstraint.Id).GetHashed();
                if (hashedList.TryGetValue(MaterialProperty.IsPhytase.Name, out var phytasePropertyObject)) //varje enzyme tillsätts + extramineraler och/eller extravitaminer 
                {
                    (addConstraints ??= new List<MaterialConstraint>()).Add(materialConstraint);
                    // Extra minerals, and likewise extra vitamins below, are added to the same
                    // list only when the flag converts to true.
                    if (hashedList.TryGetValue(MaterialProperty.ExtraMineral.Name, out var extraMineralObject) && extraMineralObject.ToBoolAsDefault())
                    {
                        ListObjectCacheExtension.FindListObjectAndAddGroupedMaterialConstraints(_businessServices.ListObjectCache().GetListObject<ListIngredient>(materialConstraint.Id), addConstraints, ListIngredient.GroupByExtraNutrient(_businessServices.ListObjectCache(), ListIngredient.MineralName));
                    }
                    if (hashedList.TryGetValue(MaterialProperty.ExtraVitamin.Name, out var extraVitaminObject) && extraVitaminObject.ToBoolAsDefault())
                    {
                        ListObjectCacheExtension.FindListObjectAndAddGroupedMaterialConstraints(_businessServices.ListObjectCache().GetListObject<ListIngredient>(materialConstraint.Id), addConstraints, ListIngredient.GroupByExtraNutrient(_businessServices.ListObjectCache(), ListIngredient.VitaminName));
                    }
                }
            }
        });
        // Runs after the walk. Each collected constraint is looked up in the composition again,
        // and only missing ones are cloned with default values under this formula's Id, given an
        // amount constraint, and added.
        addConstraints?.ForEach(item =>
        {
            if (formula.CompositionMaterialConstraints.Find(item) == null)
            {
                MaterialConstraint addConstraint = item.CreateCloneWithDefaultValues(formula.Id);
                SetMaterialConstraintOnAmount(mainFormula, formula, addConstraint);
                formula.MaterialConstraints.AddDetail(addConstraint);
            }
        });
    }

    /// <summary>
    /// Returns at once when availability is off. For an on-site formula it first loads the material
    /// ids available for the main formula. It then checks each product constraint against its
    /// product list object: it deletes products unavailable on the site, sets the availability and
    /// lock flags, and zeroes every bound of products that end up unavailable.
    /// </summary>
    private async Task ApplyAvailabilityForMaterials(Formula mainFormula, Formula formula, IEnumerable<MaterialConstraint> materialConstraints, bool availabilityEnabled, bool generalSubRecipesUnavailable)
    {
        if (!availabilityEnabled)
        {
            return;
        }
        var formulasOnSite = formula as FormulaOnSiteBase;
        if (formulasOnSite is not null)
        {
            formulasOnSite.FormulaAvailableMaterials =
                await _businessServices.NewSecurityManager.EntityTypeIds(formulasOnSite.MainFormula, _businessServices);
        }
        // The constraints are copied before the walk because DeleteDetail inside the loop may
        // remove items from the collection they came from.
        var constraintsCopy2 = materialConstraints.ToList();
        foreach (var materialConstraint in constraintsCopy2)
        {
            // Feedback is cleared at the start of each constraint, so the error check that follows
            // only sees errors left from the previous iteration's work.
            await _businessServices.FeedbackHandler.ResetFeedback(); //Prestandaproblem om det är flera fel i formeln
            // && binds tighter than ||, so the walk stops on any error, or for an on-site formula
            // whose available list was not loaded.
            if (_businessServices.FeedbackHandler.HasErrors() || formulasOnSite is not null && formulasOnSite.FormulaAvailableMaterials == null) //IS NULL WHEN NO INTERMEDIATE SAVE
            {
                break;
            }
            if (materialConstraint.MaterialTypeName == BestmixDomainType.Product.Name)
            {
                if (formulasOnSite is not null)
                {
                    // The null-forgiving operator relies on the break above, which has already
                    // excluded a null list for on-site formulas.
                    if (!formulasOnSite.FormulaAvailableMaterials!.Contains(materialConstraint.Id))
                    {
                        formula.MaterialConstraints.DeleteDetail(materialConstraint);
                        continue;
                    }
                }
                // A cloned constraint looks up the product it was cloned from rather than its own
                // Id.
                int materialId = materialConstraint.CloneFromId ?? materialConstraint.Id;
                var productListObject = await _businessServices.ListObjectCache.Get<ListProduct>(materialId); //ListProduct ListObject GetHashedListObjectData
                // A missing product writes feedback and ends the whole method, not just this
                // constraint, so the remaining constraints are not processed.
                if (productListObject == null)
                {
                    _businessServices.FeedbackHandler.AddTextFeedback(string.Format(Resource.ErrorDeletedProductMessage, materialConstraint.Name));
                    return;
                }

                // When sub recipes are generally unavailable and the product does not opt in, the
                // constraint becomes unavailable and unlocked. Otherwise availability follows the
                // product flag, and the lock is true or null, never false.
                if (generalSubRecipesUnavailable && !productListObject.DoApplyAvailableOnSubRecipes)
                {
                    materialConstraint.UserAvailable = false;
                    materialConstraint.EnzymeUserLocked = null;
                }
                else
                {
                    materialConstraint.UserAvailable = productListObject.DoApplyAvailableOnSubRecipes;
                    materialConstraint.EnzymeUserLocked = productListObject.EnzymeUserLocked ? true : null;
                }
                // An unavailable product is turned into an Amount constraint, and the main formula
                // is flagged so its min and max are reset.
                if (materialConstraint.UserAvailable == false)
                {
                    materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name; //AMO utan densitet används inte
                    mainFormula.EnzymeCorrectedRecipeChanged = true; //Nollställnings min och max
                    // When produced volume is 0, it is recomputed if it comes from density or if
                    // either volume or compressed density has no value. Otherwise it is set to 0
                    // explicitly.
                    if (Convert.ToDouble(_businessServices.VariableValueHandler.CheckValue(formula, BestmixVariableValue.ProducedVolume, false)) == 0)//"Antal" tom i Volym t
                    {
                        if (formula.IsProducedVolumeTriggeredFromDensity
                            || new RecipeBase(formula).HasNoVariableValue(BestmixVariableValue.ProducedVolume)
                            || new RecipeBase(formula).HasNoVariableValue(BestmixVariableValue.CompressedDensity)
                        )
                        {
                            await new VariableValueHandler(_businessServices).UpdateProduced(formula, BestmixVariableValue.ProducedVolume);
                        }
                        else
                        {
                            await new VariableValueHandler(_businessServices).UpdateRecipeVariable(formula, BestmixVariableValue.ProducedVolume, 0);
                        }
                    }
                    // The chained assignments zero all twelve bounds: actual, root and visual,
                    // each with its Changed pair.
                    materialConstraint.Minimum = materialConstraint.Maximum = materialConstraint.ChangedMinimum = materialConstraint.ChangedMaximum = 0;
                    materialConstraint.RootMinimum = materialConstraint.RootMaximum = materialConstraint.ChangedRootMinimum = materialConstraint.ChangedRootMaximum = 0;
                    materialConstraint.VisualMinimum = materialConstraint.VisualMaximum = materialConstraint.ChangedVisualMinimum = materialConstraint.ChangedVisualMaximum = 0;
                    // For an on-site formula with a non-variable constraint type, the matching
                    // main-type clone is also deleted from the main formula's main constraints.
                    if (!BestmixFormulaMaterialConstraintTypeExt.IsVariable(materialConstraint.ConstraintType) && formulasOnSite is not null)
                    {                       
                        mainFormula.MainMaterialConstraints.DeleteDetail(materialConstraint.CloneWithMainType(formulasOnSite!));
                    }
                }
            }
        }
    }
}
