/*
 * Rebuilds the included sub-recipes and sub-products of main formulas from the recipe-base
 * references in their material constraints and composition. CacheSubFormulas first loads every
 * reachable sub-formula once per dimension and resolves product masters to their active products,
 * and the resulting list is shared by all main formulas. For each main formula, a recursive walk
 * then rebuilds the included collections: it reuses previously included entries, takes or clones
 * cached ones, initializes new ones and rejects self-referencing loops. If that walk throws a
 * NorrorelException, the old collections are restored. Afterwards unreferenced entries are
 * dropped, lone clones get their original ids back, and recorded sub-formula changes are trimmed
 * to what is still included.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Serialization;
using Norrorel.Framework.Tracking;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaUpdateIncludedSubRecipesHelper
{
	/// <summary>
	/// Shared services handed to every helper this class creates and read for application settings
	/// such as UseRecipeVersions.
	/// </summary>
	private readonly IBestmixSharedBusinessServices _businessServices;

	public FormulaUpdateIncludedSubRecipesHelper(IBestmixSharedBusinessServices businessServices)
	{
		_businessServices = businessServices;
	}

    /// <summary>
    /// Single-formula overload; cloning and batch-weight visualization stay on and the dimension
    /// permission check is not skipped.
    /// </summary>
    public Task UpdateIncludedSubRecipes(Formula formula, Dictionary<NorrorelTypedId, RecipeBase> formulaByTypedId = null)
    {
        return UpdateIncludedSubRecipes(new List<Formula> { formula }, formulaByTypedId);
    }

    /// <summary>
    /// Processes the main formulas in order against one shared list of cached sub-formulas;
    /// formulaByTypedId, when given, supplies sub-formulas by typed id so they are not loaded from
    /// storage. The first use of a cached sub-formula takes that instance and marks it NeedsClone,
    /// so later main formulas receive clones of it.
    /// </summary>
    public async Task UpdateIncludedSubRecipes(IReadOnlyCollection<Formula> mainFormulas, Dictionary<NorrorelTypedId, RecipeBase> formulaByTypedId = null
        , bool disableCloning = false, bool visualizeBatchWeight = true,
        bool ignorePermissionCheckOnDimension = false)
    {
        List<RecipeBase> allFormulas = await CacheSubFormulas(mainFormulas, formulaByTypedId, ignorePermissionCheckOnDimension);
        bool first = true;

        foreach (Formula mainFormula in mainFormulas)
        {
            // Only main formulas after the first run RefreshFormulasIfNeeded over the shared list
            // before their walk, each with a fresh visited set.
            if (first)
            {
                first = false;
            }
            else
            {
                await RefreshFormulasIfNeeded(mainFormula, mainFormula, allFormulas, new HashSet<NorrorelTypedId>());
            }

            // Snapshot of the current includes: it is the rollback source on failure, and its copy
            // in includedSubFormulasToKeep lets the walk reuse existing instances instead of
            // loading or cloning them again.
            HashSet<RecipeBase> includedSubFormulasCache =
                new HashSet<RecipeBase>(mainFormula.IncludedSubFormulas ?? Enumerable.Empty<RecipeBase>());
            HashSet<RecipeBase> includedSubFormulasToKeep = new HashSet<RecipeBase>(includedSubFormulasCache);
            // New empty collections are assigned before the walk, so the includes are rebuilt from
            // scratch and the walk appends into them directly.
            mainFormula.IncludedSubRecipes = new OverwritableCollection<Recipe>();
            mainFormula.IncludedSubProducts = new OverwritableCollection<Product>();

            HashSet<FormulaIdAndDimension> includedFormulaTypedIds = null;

            try
            {
                includedFormulaTypedIds = await UpdateIncludedSubFormulasRecursive(mainFormula, allFormulas, mainFormula.IncludedSubRecipes,
                    mainFormula.IncludedSubProducts, includedSubFormulasToKeep, mainFormula, disableCloning, null,
                    null, null, visualizeBatchWeight);
            }
            catch (NorrorelException)
            {
                // On a NorrorelException, such as a self-referencing loop or a sub-formula missing
                // from the cache, the previous includes are put back before the exception
                // propagates, so the included collections are not left half rebuilt.
                mainFormula.IncludedSubRecipes =
                    new OverwritableCollection<Recipe>(includedSubFormulasCache.OfType<Recipe>());
                mainFormula.IncludedSubProducts =
                    new OverwritableCollection<Product>(includedSubFormulasCache.OfType<Product>());
                throw;
            }

            // Previous includes that the walk did not claim are appended back; unless the formula
            // is opened as an included sub-formula, the next step removes those whose key the walk
            // never reported as used.
            mainFormula.IncludedSubRecipes.AddRange(includedSubFormulasToKeep.OfType<Recipe>());
            mainFormula.IncludedSubProducts.AddRange(includedSubFormulasToKeep.OfType<Product>());

            // RemoveMultiple by reference (even if same formula has cloned twice)
            if (!mainFormula.IsOpenedAsIncludedSubFormula)
            {
                // Keys compare typed id and dimension, so a kept include whose dimension differs
                // from every referenced key counts as unused and is removed.
                List<RecipeBase> recipeBasesToRemove = mainFormula.IncludedSubFormulas
                    .Where(x => !includedFormulaTypedIds.Contains(new FormulaIdAndDimension(x))).ToList();
                mainFormula.IncludedSubRecipes.RemoveRange(recipeBasesToRemove.OfType<Recipe>());
                mainFormula.IncludedSubProducts.RemoveRange(recipeBasesToRemove.OfType<Product>());
            }


            // Runs after the removals, so only surviving includes decide whether a clone's
            // original id is already taken.
            FixSingleClones(mainFormula);

            // Pending sub-formula changes are kept only for typed ids still included; this happens
            // after FixSingleClones, so a change moved to an original's typed id survives.
            var typedIds = new HashSet<NorrorelTypedId>(mainFormula.IncludedSubFormulas.Select(x => x.GetTypedId()));
            mainFormula.SubFormulaChanges?.RemoveOtherChanges(typedIds);
        }
    }

    /// <summary>
    /// Walks the sub-formula references of formula through allFormulas and replaces cached entries
    /// that need reloading; mainFormula is passed down unchanged.
    /// </summary>
    private async Task RefreshFormulasIfNeeded(Formula mainFormula, Formula formula, List<RecipeBase> allFormulas,
        HashSet<NorrorelTypedId> loopDetection)
    {
        if (allFormulas.Contains(formula))
        {
            // Reloads only a cached formula that has a recipe-base constraint with a negative id;
            // the reloaded version, in the formula's own dimension, takes its place in
            // allFormulas.
            if (formula.MaterialConstraints.Any(x => x.IsRecipeBase && x.Id < 0))
            {
                IEnumerable<RecipeBase> formulas = null;
                string formulaDomainTypeName = formula.GetMappedDomainType().Name;
                FormulaGetFormulasArg arg = new FormulaGetFormulasArg(
                    formulaDomainTypeName, new List<int> { formula.Id },
                    true, false,
                    null, true, formula.FormulaDimension
                        ?.DimensionId);
                FormulaGetFormulasHelper helper = new FormulaGetFormulasHelper(_businessServices);
                if (DomainTypeHelper.IsRecipe(formulaDomainTypeName))
                {
                    formulas = await helper.GetFormulas<Recipe>(arg);
                }
                else if (DomainTypeHelper.IsProduct(formulaDomainTypeName) || DomainTypeHelper.IsProductMaster(formulaDomainTypeName))
                {
                    formulas = await helper.GetFormulas<Product>(arg);
                }

                if (formulas != null)
                {
                    // Product master references in the reloaded formulas are rewritten to active
                    // products already in allFormulas before the formulas enter the list.
                    ReplaceProductMastersWithActiveProducts(formulas, allFormulas);
                    allFormulas.Remove(formula as RecipeBase);
                    allFormulas.AddRange(formulas);
                    // Walking continues on the reloaded instance, which is the last entry just
                    // appended.
                    formula = allFormulas.Last();
                }
            }
        }

        // loopDetection is a visited set that is never emptied, so each typed id is followed at
        // most once per refresh and cycles end; references not present in allFormulas are skipped.
        foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints.Where(x =>
                     x.IsRecipeBase && loopDetection.Add(x.MaterialTypedId)))
        {
            RecipeBase f = allFormulas.FirstOrDefault(x => x.GetTypedId() == materialConstraint.MaterialTypedId);
            if (f != null)
            {
                await RefreshFormulasIfNeeded(mainFormula, f, allFormulas, loopDetection);
            }
        }
    }

    /// <summary>
    /// Turns an included clone back into its original when no include carries the original id.
    /// Example: a clone with Id 40 and CloneFromId 12, with no include of Id 12, gets Id 12 and
    /// CloneFromId 0, and the mapping is recorded. Because 12 then joins ids, a second clone of 12
    /// stays a clone. Ids are compared without domain type.
    /// </summary>
    private void FixSingleClones(Formula mainFormula)
    {
        List<MaterialTypedIdMapping> typedId2TypedId = new List<MaterialTypedIdMapping>();
        HashSet<int> ids = new HashSet<int>(mainFormula.IncludedSubFormulas.Select(x => x.Id));
        mainFormula.IncludedSubFormulas.ForEach(x =>
        {
            if (x.CloneFromId != 0 && !ids.Contains(x.CloneFromId))
            {
                NorrorelTypedId typedId = x.GetTypedId();
                x.Id = x.CloneFromId;
                x.CloneFromId = 0;
                typedId2TypedId.Add(new MaterialTypedIdMapping(x.GetTypedId(), typedId));
                ids.Add(x.Id);

                // Also change references in changes
                if (mainFormula.SubFormulaChanges.SubRecipesToSave.Contains(typedId))
                {
                    mainFormula.SetChangedSubFormula(x.GetTypedId(), true);
                }
            }
        });

        // Only when at least one clone was renamed, the include tree is walked from the main
        // formula and each formula's references to renamed clones are rewritten to the originals.
        if (typedId2TypedId.Any())
        {
            void TraverseAndReplace(Formula formula, HashSet<NorrorelTypedId> tree)
            {
                RelatedFormulasHelper.ConvertCloneToOriginalFormula(formula, typedId2TypedId);

                foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints.Where(x =>
                             x.IsRecipeBase))
                {
                    // tree holds only the current path: an id is removed after its subtree is
                    // done, so a sub-formula reached by two routes is rewritten on each route,
                    // while a cycle stops.
                    if (tree.Add(materialConstraint.MaterialTypedId))
                    {
                        // Reassigning formula does not affect the running loop, which keeps
                        // enumerating the constraints of the formula it started with.
                        formula = mainFormula.GetSelfOrSubFormula(materialConstraint.MaterialTypedId);
                        TraverseAndReplace(formula, tree);
                        tree.Remove(materialConstraint.MaterialTypedId);
                    }
                }
            }

            TraverseAndReplace(mainFormula, new HashSet<NorrorelTypedId>());
        }
    }

    /// <summary>
    /// Handles one formula of the include tree and recurses into its sub-formulas. tree,
    /// usedIncludedSubFormulas and formulaHelper are created on the top call and passed down, so
    /// all levels share them, and so do the included collections and the keep set.
    /// </summary>
    private async Task<HashSet<FormulaIdAndDimension>> UpdateIncludedSubFormulasRecursive(Formula mainFormula,
        List<RecipeBase> allFormulas, NorrorelObservableCollection<Recipe> includedSubRecipes,
        NorrorelObservableCollection<Product> includedSubProducts, HashSet<RecipeBase> includedSubFormulasToKeep,
        Formula formula, bool disableCloning, HashSet<FormulaIdAndDimension> tree = null,
        HashSet<FormulaIdAndDimension> usedIncludedSubFormulas = null, FormulaHelper formulaHelper = null,
        bool visualizeBatchWeight = true)
    {
        tree = tree ?? new HashSet<FormulaIdAndDimension>();
        usedIncludedSubFormulas = usedIncludedSubFormulas ?? new HashSet<FormulaIdAndDimension>();
        formulaHelper = formulaHelper ?? new FormulaHelper(_businessServices);

        NorrorelTypedId concentrateTypedId = mainFormula.GetTypedId();
        // With FormulateAsConcentrate, the concentrate is the first included sub-recipe flagged
        // IsConcentrate, falling back to the main formula; only product sub-formulas other than
        // that concentrate that have a historical price get their price option overridden.
        if (mainFormula.FormulateAsConcentrate)
        {
            concentrateTypedId = mainFormula.IncludedSubRecipes
                .FirstOrDefault(r => r.IsConcentrate)?.GetTypedId() ?? concentrateTypedId;
        }

        // Only applicable for processed product:
        bool shouldOverrideSubProductPriceSetting = formula.GetTypedId() != concentrateTypedId && formula.IsProduct
                                                                                             && formula
                                                                                                 .HasHistoricalPrice;

        // Left join of material constraints onto the composition by DomainKey: each constraint
        // with no composition value of the same key gets a new value with a percentage amount
        // base, copying the constraint's concentrate and active-product flags.
        IEnumerable<MaterialConstraint> missingMaterialConstraints = formula.MaterialConstraints.GroupJoin(
                formula.Composition,
                materialConstraint => materialConstraint.DomainKey,
                compositionValue => compositionValue.DomainKey,
                (materialConstraint, leftJoined) => new { materialConstraint, leftJoined }).SelectMany(
                a => a.leftJoined.DefaultIfEmpty(),
                (a, compositionValue) => new { a, compositionValue }).Where(a => a.compositionValue == null)
            .Select(a => a.a.materialConstraint);
        formula.Composition.AddRange(missingMaterialConstraints.Select(x =>
            new CompositionValue(x.MaterialTypeName, x.Id,
                x.IsConcentrate)
            {
                AmountBaseName = BestmixAmountBase.Percentage.Name,
                IsConcentrate = x.IsConcentrate,
                IsActiveProduct = x.IsActiveProduct,
            }));

        // Unless cloning is disabled, CloneSameIncludes returns extra formulas; this method does
        // not add them to the included collections but walks them after the new sub-formulas.
        List<RecipeBase> clonedFormulas = (disableCloning
            ? new List<RecipeBase>()
            : RelatedFormulasHelper.CloneSameIncludes(mainFormula, formula, includedSubRecipes,
                includedSubProducts, includedSubFormulasToKeep));

        // tree is the path of keys from the main formula down to here and is cleared of this key
        // on exit, so only a true cycle raises the loop error, not a formula reached through
        // separate branches.
        if (formula is RecipeBase)
        {
            // Detect self referencing loop
            tree.Add(new FormulaIdAndDimension(formula));
        }

        HashSet<FormulaIdAndDimension> typedIds = GetSubFormulaTypedIds(formula);

        // Missing included clones in database
        var subFormulas = new HashSet<RecipeBase>();
        if (typedIds.Any())
        {
            // Every reference is recorded as used before already-included ones are filtered out,
            // so the returned set also holds includes that existed before this formula was
            // reached.
            usedIncludedSubFormulas.AddRange(typedIds);

            // Remove already included
            foreach (RecipeBase includedSubFormula in includedSubRecipes.OfType<RecipeBase>()
                         .Concat(includedSubProducts))
            {
                // Keys already in the included collections are neither loaded nor walked again
                // from this formula.
                typedIds.Remove(new FormulaIdAndDimension(includedSubFormula));
            }

            if (typedIds.Any())
            {
                // Detect self referencing loop
                if (typedIds.Any(x => tree.Contains(x)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.SelfReferencingLoopError,
                        BestmixToken.ErrMsg_CannotAddTheSelectedRecipe);
                }


                // Remove already retrieved from other include
                subFormulas.AddRange(
                    includedSubFormulasToKeep.Where(x =>
                        typedIds.Contains(new FormulaIdAndDimension(x))));

                // Previous includes that match a reference move out of the keep set into
                // subFormulas, so they are reused as they are and not appended a second time after
                // the walk.
                subFormulas.ForEach(x =>
                {
                    includedSubFormulasToKeep.Remove(x);
                });
                subFormulas.ForEach(x =>
                {
                    typedIds.Remove(new FormulaIdAndDimension(x));
                });

                if (typedIds.Any())
                {
                    // The remaining keys must come from the cache; if the join finds fewer entries
                    // than keys, the exception lists the typed ids of the keys with no match.
                    List<RecipeBase> formulasToAdd = allFormulas
                        .Join(typedIds, x => new FormulaIdAndDimension(x), y => y, (x, _) => x)
                        .ToList();
                    if (formulasToAdd.Count != typedIds.Count)
                    {
                        Dictionary<FormulaIdAndDimension, RecipeBase> formulasByTypedIds =
                            formulasToAdd.ToDictionary(x => new FormulaIdAndDimension(x));
                        throw new NorrorelException(NorrorelExceptionCode.ApiFunction,
                            $"One or more of the included formulas could not be found in the database. Ids: {string.Join(", ", typedIds.Where(x => !formulasByTypedIds.ContainsKey(x)).Select(x => x.FormulaTypedId))}");
                    }

                    List<RecipeBase> formulasToAdd2 = new List<RecipeBase>();
                    var applicationSettings = _businessServices.ApplicationSettings;
                    SharedFormulaHelper sharedFormulaHelper = new SharedFormulaHelper(applicationSettings);
                    BatchWeightHelper batchWeightHelper =
                        visualizeBatchWeight ? new BatchWeightHelper(_businessServices) : null;
                    foreach (RecipeBase formula2 in formulasToAdd)
                    {
                        var f = formula2;
                        // The first use of a cached instance takes it directly and marks it; a
                        // later use, in this walk or for a later main formula, gets its own deep
                        // clone.
                        if (formula2.NeedsClone)
                        {
                            f = NorrorelCloner.Clone(formula2);

                        }
                        else
                        {
                            formula2.NeedsClone = true; // Prevent clone again if the same item has been added twice!
                        }

                        // Each new sub-formula is initialized against the formula that references
                        // it before it is included.
                        await InitializeIncludedSubFormula(formula, f, visualizeBatchWeight, shouldOverrideSubProductPriceSetting, formulaHelper, sharedFormulaHelper, batchWeightHelper);

                        formulasToAdd2.Add(f);
                    }

                    subFormulas.AddRange(formulasToAdd2);
                }

                // Reused and newly taken sub-formulas are appended to the shared collections by
                // type before recursing, so deeper levels treat them as already included.
                includedSubRecipes.AddRange(subFormulas.OfType<Recipe>());
                includedSubProducts.AddRange(subFormulas.OfType<Product>());
            }
        }

        subFormulas.AddRange(clonedFormulas);

        // Every reused, loaded or cloned sub-formula is walked with the same shared state.
        foreach (RecipeBase subFormula in subFormulas)
        {
            await UpdateIncludedSubFormulasRecursive(mainFormula, allFormulas, includedSubRecipes,
                includedSubProducts, includedSubFormulasToKeep, subFormula, disableCloning, tree,
                usedIncludedSubFormulas, formulaHelper, visualizeBatchWeight);
        }

        // Detect self referencing loop
        tree.Remove(new FormulaIdAndDimension(formula));


        // This is the same set instance on every level, so the top call returns every key
        // referenced anywhere in the tree.
        return usedIncludedSubFormulas;
    }

    /// <summary>
    /// Prepares a newly included sub-formula. When it has evaporation, the evaporation factor is
    /// set from the parent's formula cache; reference nutrient cleanup, constraint sequencing and
    /// amount conversion follow. batchWeightHelper is used only when visualizeBatchWeight is true
    /// and must then be non-null. A product with shouldOverrideSubProductPriceSetting switches to
    /// the historical price option.
    /// </summary>
    public async Task InitializeIncludedSubFormula(Formula parentFormula, RecipeBase formula, bool visualizeBatchWeight, bool shouldOverrideSubProductPriceSetting, FormulaHelper formulaHelper, SharedFormulaHelper sharedFormulaHelper, BatchWeightHelper batchWeightHelper)
    {
        if (formula.HasEvaporation)
        {
            await formulaHelper.SetEvaporationFactor(parentFormula, formula, parentFormula.FormulaRelatedData.FormulaCache,
                true, true);
        }

        sharedFormulaHelper.CleanupReferenceNutrientConstraints(formula);
        formulaHelper.SetMaterialConstraintsSequence(formula);
        formulaHelper.ConvertAmount2AmountRecipe(formula);

        if (visualizeBatchWeight)
        {
            await batchWeightHelper.VisualizeBatchWeight(formula as IHasBatchWeight);
        }

        if (formula.IsProduct & shouldOverrideSubProductPriceSetting)
        {
            ((Product)formula).UsePriceOptionName =
                BestmixProductMasterUseOption.Historical.Name;
        }
    }


    /// <summary>
    /// Value key of a sub-formula: typed id plus dimension. Recipe 7 in dimension 3 and recipe 7
    /// with no dimension are different keys. Products and product masters must carry no dimension,
    /// which the constructor enforces through Ensure.
    /// </summary>
    private class FormulaIdAndDimension
    {
        public NorrorelTypedId FormulaTypedId { get; }
        public int? DimensionId { get; }

        public FormulaIdAndDimension(NorrorelTypedId formulaTypedId, int? dimensionId)
        {
            if (formulaTypedId.IsProduct() || formulaTypedId.IsProductMaster())
            {
                Ensure.That(!dimensionId.HasValue);
            }

            FormulaTypedId = formulaTypedId;
            DimensionId = dimensionId;
        }

        public FormulaIdAndDimension(Formula formula) : this(formula.GetTypedId(), formula.FormulaDimension?.DimensionId)
        {
        }


        protected bool Equals(FormulaIdAndDimension other)
        {
            return Equals(FormulaTypedId, other.FormulaTypedId) && DimensionId == other.DimensionId;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required before the fields are compared.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FormulaIdAndDimension)obj);
        }

        public override int GetHashCode()
        {
            // Combines both parts by multiplying by 397 and xor, consistent with Equals; a null
            // dimension hashes as 0.
            return ((FormulaTypedId != null ? FormulaTypedId.GetHashCode() : 0) * 397) ^ DimensionId.GetHashCode();
        }
    }

    /// <summary>
    /// Collects keys for every recipe-base reference in the material constraints and composition of
    /// the given formulas. Recipe references take the referencing formula's dimension, while
    /// products and product masters take none. The set merges a reference that appears in both
    /// lists.
    /// </summary>
    private HashSet<FormulaIdAndDimension> GetSubFormulaTypedIds(IEnumerable<Formula> formulas)
    {
        HashSet<FormulaIdAndDimension> typedIds = new HashSet<FormulaIdAndDimension>();
        foreach (var c in formulas)
        {
            int? dimensionId = c.FormulaDimension?.DimensionId;
            typedIds.AddRange(c.MaterialConstraints.Where(x => x.IsRecipeBase)
                .Select(x =>
                {
                    if (!x.MaterialTypedId.IsProduct() && !x.MaterialTypedId.IsProductMaster())
                        return new FormulaIdAndDimension(x.MaterialTypedId, dimensionId);
                    return new FormulaIdAndDimension(x.MaterialTypedId, null);
                }));


            typedIds.AddRange(c.Composition.Where(x => x.IsRecipeBase)
                .Select(x =>
                {
                    if (!x.MaterialTypedId.IsProduct() && !x.MaterialTypedId.IsProductMaster())
                        return new FormulaIdAndDimension(x.MaterialTypedId, dimensionId);
                    return new FormulaIdAndDimension(x.MaterialTypedId, null);
                }));
        }

        return typedIds;
    }

    private HashSet<FormulaIdAndDimension> GetSubFormulaTypedIds(Formula formula)
    {
        return GetSubFormulaTypedIds(new List<Formula> { formula });
    }

    /// <summary>
    /// Sub-formulas of one domain type: those in formulaByTypedId are taken from there, the others
    /// are loaded through FormulaGetFormulas in the given dimension. Product masters come back as
    /// their products.
    /// </summary>
    private async Task<List<RecipeBase>> GetFormulasForDomainType(string domainTypeName, IEnumerable<Formula> mainFormulas, FormulaDimensionHelper dimensionHelper,
        HashSet<NorrorelTypedId> formulaTypedIdsToCache, Dictionary<NorrorelTypedId, RecipeBase> formulaByTypedId, int? dimensionId, bool ignorePermissionCheckOnDimension)
    {
        var recipeBases = new List<RecipeBase>();
        var idsToLoad = new List<int>();
        // Only the numeric id is passed on, since the caller groups typed ids so that one call
        // sees a single domain type.
        foreach (var typedId in formulaTypedIdsToCache)
        {
            if (formulaByTypedId != null && formulaByTypedId.TryGetValue(typedId, out var recipeBase))
            {
                recipeBases.Add(recipeBase);
            }
            else
            {
                idsToLoad.Add(typedId.Id);
            }
        }

        if (idsToLoad.Any())
        {
            var helper = new FormulaGetFormulasHelper(_businessServices);
            var arg = new FormulaGetFormulasArg(domainTypeName, idsToLoad, false, false, null, dimensionId.HasValue, dimensionId, ignorePermissionCheckOnDimension);
            // The caller passes only recipe, product or product master names, so anything that is
            // not a recipe is loaded as Product.
            recipeBases.AddRange(DomainTypeHelper.IsRecipe(domainTypeName)
                ? await helper.GetFormulas<Recipe>(arg)
                : await helper.GetFormulas<Product>(arg));
        }

        return recipeBases;
    }

    private async Task<List<RecipeBase>> CacheSubFormulas(IEnumerable<Formula> mainFormulas, Dictionary<NorrorelTypedId, RecipeBase> formulaByTypedId, bool ignorePermissionCheckOnDimension = false)
    {
        using StopWatchTimer sw = new StopWatchTimer(nameof(CacheSubFormulas), NorrorelTrackCategory.Helpers);
        List<RecipeBase> allFormulas = new List<RecipeBase>();
        HashSet<FormulaIdAndDimension> allFormulasTypedIds = new HashSet<FormulaIdAndDimension>();
        // Sub-formulas are loaded per dimension; across dimensions a typed id and dimension pair
        // is kept only the first time it is seen.
        foreach (var group in mainFormulas.GroupBy(x => x.FormulaDimension?.DimensionId))
        {
            int? dimensionId = group.Key;
            // Products carry no dimension, so the same product key can come back from several
            // dimension groups and is kept once.
            foreach (RecipeBase sf in await CacheSubFormulas(group, formulaByTypedId, dimensionId, ignorePermissionCheckOnDimension: ignorePermissionCheckOnDimension))
            {
                FormulaIdAndDimension typedId = new FormulaIdAndDimension(sf);
                if (allFormulasTypedIds.Add(typedId))
                {
                    allFormulas.Add(sf);
                }
            }
        }

        return allFormulas;
    }

    /// <summary>
    /// Loads the sub-formula tree level by level for main formulas of one dimension and returns
    /// each loaded sub-formula at most once per typed id. Each pass resolves the keys referenced by
    /// the current level: first from already included sub-formulas, then from what earlier passes
    /// gathered, and only the rest from formulaByTypedId or storage. The formulas just resolved
    /// become the next level.
    /// </summary>
    private async Task<List<RecipeBase>> CacheSubFormulas(IEnumerable<Formula> mainFormulas,
        Dictionary<NorrorelTypedId, RecipeBase> formulaByTypedId, int? dimensionId, bool ignorePermissionCheckOnDimension = false)
    {
        // All main formulas must share dimensionId, because that dimension is used to load every
        // recipe sub-formula below them.
        Ensure.That(mainFormulas.All(x => x.FormulaDimension?.DimensionId == dimensionId));
        FormulaDimensionHelper dimensionHelper = new FormulaDimensionHelper(_businessServices);

        List<Formula> allFormulas = mainFormulas.ToList();
        HashSet<FormulaIdAndDimension> ids = GetSubFormulaTypedIds(allFormulas);

        // If formula uses MaterialConstraintValue with References not already retrieved, retrieve them here
        // Loop Recursive because IncludedSubFormulas might contain formulas reference by MaterialConstraintValue.Reference
        List<RecipeBase> includedSubRecipes = allFormulas.SelectMany(x => x.IncludedSubProducts ?? Enumerable.Empty<RecipeBase>()).ToList();
        List<RecipeBase> includedSubProducts = allFormulas.SelectMany(x => x.IncludedSubRecipes ?? Enumerable.Empty<RecipeBase>())
            .Where(x => ids.Contains(new FormulaIdAndDimension(x))).ToList();
        List<RecipeBase> loadedSubFormulas = includedSubRecipes.Concat(includedSubProducts).ToList();
        List<RecipeBase> subFormulas = new List<RecipeBase>(loadedSubFormulas);
        int infiniteLoopDetection = 0;
        while (ids.Any())
        {
            // mainSubFormulas is the initial seed on every pass, while subFormulas grows with
            // everything loaded.
            List<RecipeBase> mainSubFormulas = loadedSubFormulas;
            HashSet<FormulaIdAndDimension> typedIds = ids;
            List<RecipeBase> subFormulaCache = mainSubFormulas
                .Join(
                    typedIds, subFormula => new FormulaIdAndDimension(subFormula), y => y,
                    (x, _) => x).ToList();
            List<FormulaIdAndDimension> idsMissing = typedIds.Except(subFormulaCache.Select(x => new FormulaIdAndDimension(x))).ToList();

            if (idsMissing.Any())
            {
                // Keys not found in the seed are next looked up among everything gathered so far,
                // so a sub-formula loaded for an earlier level is not loaded again.
                List<RecipeBase> missingFormulaCache = subFormulas
                    .Join(
                        idsMissing, subFormula => new FormulaIdAndDimension(subFormula), y => y,
                        (x, _) => x).ToList();
                subFormulaCache = subFormulaCache.Concat(missingFormulaCache).ToList();
                idsMissing = typedIds.Except(subFormulaCache.Select(x => new FormulaIdAndDimension(x))).ToList();

                // What is still missing is loaded once per domain type; a domain type name other
                // than recipe, product or product master throws.
                foreach (var group in idsMissing.GroupBy(x => x.FormulaTypedId.DomainTypeName))
                {
                    List<RecipeBase> recipeBases;
                    string domainTypeName = group.Key;
                    if (DomainTypeHelper.IsRecipe(domainTypeName) || DomainTypeHelper.IsProduct(domainTypeName) ||
                        DomainTypeHelper.IsProductMaster(domainTypeName))
                    {
                        HashSet<NorrorelTypedId> formulaTypedIdsToCache = group.Select(x => x.FormulaTypedId).ToHashSet();
                        recipeBases = await GetFormulasForDomainType(domainTypeName, mainFormulas, dimensionHelper,
                        formulaTypedIdsToCache, formulaByTypedId, dimensionId, ignorePermissionCheckOnDimension);
                        if (DomainTypeHelper.IsProductMaster(domainTypeName))
                        {
                            // Product master references in the current level's formulas are
                            // rewritten to the active products just loaded.
                            ReplaceProductMastersWithActiveProducts(allFormulas, recipeBases);
                        }

                        HashSet<NorrorelTypedId> allFormulasTypedIds =
                            new HashSet<NorrorelTypedId>(subFormulas.Select(x => x.GetTypedId()));
                        // subFormulas and subFormulaCache each receive a loaded formula only when
                        // no entry with the same typed id is there yet.
                        var recipeBasesToAdd = recipeBases.Where(x => !allFormulasTypedIds.Contains(x.GetTypedId()));
                        subFormulas.AddRange(recipeBasesToAdd);

                        HashSet<NorrorelTypedId> subFormulasTypedIds2 =
                            new HashSet<NorrorelTypedId>(subFormulaCache.Select(x => x.GetTypedId()));
                        subFormulaCache = subFormulaCache.Concat(recipeBases.Where(x => !subFormulasTypedIds2.Contains(x.GetTypedId()))).ToList();
                    }
                    else
                    {
                        throw new NorrorelException(NorrorelExceptionCode.Enums,
                            $"Unknown formula type ({domainTypeName})");
                    }
                }
            }

            // Update ids
            allFormulas = subFormulaCache.OfType<Formula>().ToList();
            // The resolved level becomes the current level; the loop ends once that level
            // references no further sub-formulas.
            ids = GetSubFormulaTypedIds(allFormulas);

            // Should not be possible
            if (infiniteLoopDetection++ > 1000)
            {
                // A reference cycle, such as A including B and B including A, keeps ids non-empty
                // on every pass; the counter ends the loop with an exception at the end of the
                // 1002nd pass.
                throw new Exception(
                    $"Infinite while loop when caching subformulas of: {string.Join(", ", allFormulas.Select(x => x.GetTypedId()))}");
            }
        }

        // Holds the seeded includes plus every sub-formula loaded on any pass.
        return subFormulas;
    }

    /// <summary>
    /// Rewrites product master references in formulas to the active product chosen for each master
    /// among the active products in includes. Example: includes hold active product 55 of product
    /// master 9; every product master 9 reference in the constraint, composition, info, internal
    /// constraint, sensitivity, remark, scrap, recipe cost and declaration collections, and in the
    /// floater, becomes product 55.
    /// </summary>
    public void ReplaceProductMastersWithActiveProducts(IEnumerable<Formula> formulas, IEnumerable<RecipeBase> includes)
    {
        List<Product> activeProducts = includes.OfType<Product>().Where(x => x.ActiveVersion)
            .ToList();

        // Which active product is picked for a master and recipe depends on the UseRecipeVersions
        // setting.
        IEnumerable<Product> newProducts =
            activeProducts.Select(x => SharedFormulaHelper.GetActiveProductForRecipe(activeProducts,
            x.ProductMasterId, x.RecipeId, _businessServices.ApplicationSettings.UseRecipeVersions));
        // Distinct drops repeated pairs; two different product ids left for one product master
        // would make ToDictionary throw.
        Dictionary<NorrorelTypedId, int> productIds = newProducts.Select(x => new { Id = x.Id, ProductMasterId = x.ProductMasterId })
            .Distinct().ToDictionary(x =>
                new NorrorelTypedId { Id = x.ProductMasterId, DomainTypeName = BestmixDomainType.ProductMaster.Name },
                x => x.Id);

        if (productIds.Any())
        {
            foreach (var formula in formulas)
            {
                void SetMaterialChanges<T>(OverwritableCollection<T> materials)
                    where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasSetMaterial, new()
                {
                    // An entry changes only when the map yields a nonzero product id for its
                    // master; the domain key map is cleared only then, since changed entries now
                    // name a different material.
                    bool changes = false;
                    materials.Where(x => DomainTypeHelper.IsProductMaster(x.MaterialTypeName)).ForEach(x =>
                    {
                        int productId = productIds.GetValueForKey(x.MaterialTypedId);
                        if (productId != 0)
                        {
                            x.SetMaterial(productId, BestmixDomainType.Product.Name);
                            if (x is IHasIsActiveProduct y)
                            {
                                // Entries that track the active-product flag also get it set.
                                y.IsActiveProduct = true;
                            }

                            changes = true;
                        }
                    });
                    if (changes)
                    {
                        materials.ClearDomainKeyMap();
                    }
                }

                SetMaterialChanges(formula.MaterialConstraints);
                SetMaterialChanges(formula.MainMaterialConstraints);
                // Main material constraints are handled twice: SetMaterialChanges rewrites their
                // material, and this rewrites their formula reference.
                void SetMainMaterialConstraintChanges(MainMaterialConstraintCollection materials)
                {
                    bool changes = false;
                    materials.Where(x => DomainTypeHelper.IsProductMaster(x.FormulaTypeName)).ForEach(x =>
                    {
                        int productId = productIds.GetValueForKey(new NorrorelTypedId{ Id = x.FormulaId, DomainTypeName = BestmixDomainType.ProductMaster.Name });
                        if (productId != 0)
                        {
                            x.FormulaId = productId;
                            x.FormulaTypeName = BestmixDomainType.Product.Name;
                            changes = true;
                        }
                    });
                    if (changes)
                    {
                        materials.ClearDomainKeyMap();
                    }
                }

                SetMainMaterialConstraintChanges(formula.MainMaterialConstraints);

                SetMaterialChanges(formula.Composition);
                SetMaterialChanges(formula.MaterialInfos);

                foreach (InternalMaterialConstraint value in formula.InternalMaterialConstraints)
                {
                    SetMaterialChanges(value.Constraints.NumeratorConstraints);
                    SetMaterialChanges(value.Constraints.DenominatorConstraints);
                }

                ReplaceMainMaterialInfos(formula.MainMaterialInfos, productIds);

                // Absent optional collections are replaced by empty ones so the same call can run;
                // nothing is written back for them.
                SetMaterialChanges(formula.SensitivityData?.SensitivityMaterials ?? new SensitivityMaterialCollection());
                SetMaterialChanges(formula.CompositionRemark ?? new CompositionRemarkValueCollection());
                SetMaterialChanges(formula.MaterialScrapValues ?? new MaterialScrapValueCollection());

                if (formula is Recipe formula2)
                {
                    SetMaterialChanges(formula2.MaterialCostConstraintValues);
                    foreach (RecipeDeclarationValue recipeDeclarationValue in formula2.RecipeDeclarationSettings)
                    {
                        SetMaterialChanges(recipeDeclarationValue.RecipeDeclarationCompositionValues);
                    }
                }


                // A floater that references a product master is moved to the mapped product in the
                // same way.
                if (formula.FormulaFloaterId != null && DomainTypeHelper.IsProductMaster(formula.FormulaFloaterTypeName))
                {
                    var productId = productIds.GetValueForKey(new NorrorelTypedId{ Id = formula.FormulaFloaterId.Value, DomainTypeName = formula.FormulaFloaterTypeName});
                    if (productId != 0)
                    {
                        formula.FormulaFloaterId = productId;
                        formula.FormulaFloaterTypeName = BestmixDomainType.Product.Name;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Main material infos carry both a material and a formula reference; each is rewritten
    /// separately, and the key map is cleared once if either changed.
    /// </summary>
    private static void ReplaceMainMaterialInfos(MainMaterialInfoCollection materials, IDictionary<NorrorelTypedId, int> productIds)
    {
        bool changes = false;
        materials.Where(x => DomainTypeHelper.IsProductMaster(x.MaterialTypeName)).ForEach(x =>
            {
                int productId = productIds.GetValueForKey(x.MaterialTypedId);
                if (productId != 0)
                {
                    x.SetMaterial(productId, BestmixDomainType.Product.Name);
                    changes = true;
                }
            });
        materials.Where(x => DomainTypeHelper.IsProductMaster(x.FormulaTypeName)).ForEach(x =>
            {
                int productId = productIds.GetValueForKey(x.FormulaTypedId);
                if (productId != 0)
                {
                    x.SetFormula(productId, BestmixDomainType.Product.Name);
                    changes = true;
                }
            });
        if (changes)
        {
            materials.ClearDomainKeyMap();
        }
    }
}
