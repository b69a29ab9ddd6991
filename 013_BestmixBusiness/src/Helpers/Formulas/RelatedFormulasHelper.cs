/*
 * Keeps a main formula's included sub-recipes and sub-products consistent when some of them are
 * clones of others. A clone records its source in CloneFromId, and clones created here get
 * negative ids. Lists of MaterialTypedIdMapping pairs let the material references in a formula's
 * constraint, composition, info and scrap lists be switched between original and clone typed ids.
 * DetermineRelatedFormulas gathers a formula, its original and its sibling clones.
 * UpdateRelatedFormulas copies the first gathered formula's floater, constraints and composition
 * onto the others, then refreshes the included sub-recipes once. ChangeAllClonesToBase and
 * CloneSameIncludes move a formula's references back to originals or out to fresh clones.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// The instance members need the shared business services only to build a
/// FormulaUpdateIncludedSubRecipesHelper at the end of UpdateRelatedFormulas; the static members
/// work without an instance.
/// </summary>
public class RelatedFormulasHelper
{
    private readonly SharedFunctionExecutors.IBestmixSharedBusinessServices _businessServices;

    public RelatedFormulasHelper(SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Points every reference that matches a mapping's original at that mapping's clone, and keeps
    /// the id held before the switch in the row's CloneFromId.
    /// </summary>
    public static void ConvertFormulaToClone(Formula formula, List<MaterialTypedIdMapping> typedId2TypedId)
    {
        ReplaceMaterialTypedIds(formula, typedId2TypedId, true);
    }

    /// <summary>
    /// Reverse of ConvertFormulaToClone: references that match a mapping's clone are pointed back
    /// at its original.
    /// </summary>
    public static void ConvertCloneToOriginalFormula(Formula formula, List<MaterialTypedIdMapping> typedId2TypedId)
    {
        ReplaceMaterialTypedIds(formula, typedId2TypedId, false);
    }

    /// <summary>
    /// A null or empty mapping leaves the formula untouched. find picks the side of each mapping
    /// compared with the current references, and replace picks the side written in.
    /// </summary>
    private static void ReplaceMaterialTypedIds(Formula formula, List<MaterialTypedIdMapping> typedId2TypedId,
        bool toClone)
    {
        if (typedId2TypedId is not null && typedId2TypedId.Any() == true)
        {
            Func<MaterialTypedIdMapping, NorrorelTypedId> find;
            Func<MaterialTypedIdMapping, NorrorelTypedId> replace;
            if (toClone)
            {
                find = x => x.OriginalTypedId;
                replace = x => x.CloneTypedId;
            }
            else
            {
                find = x => x.CloneTypedId;
                replace = x => x.OriginalTypedId;
            }

            // Joins the rows with the mappings on typed id equality, so only rows whose
            // MaterialTypedId matches a find id are changed.
            void objectFormulaList<T>(OverwritableCollection<T> materials)
                where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasCloneFromId, new()
            {
                bool changes = false;
                materials
                    .Join(typedId2TypedId,
                        x => x.MaterialTypedId,
                        find,
                        (hasMaterialTypedId, y) => (HasMaterialTypedId: hasMaterialTypedId, ReplaceId: replace(y),
                            FindId: find(y)))
                    .ForEach(x =>
                    {
                        if (toClone)
                        {
                            // ??= keeps a CloneFromId that is already set, so repeated conversion
                            // to clones does not overwrite it.
                            x.HasMaterialTypedId.CloneFromId ??= x.HasMaterialTypedId.Id;
                        }
                        else
                        {
                            // If the target is itself negative, the row remembers the clone id it
                            // is leaving; for a positive target CloneFromId is cleared. Example: a
                            // mapping with clone -5 and original -3 gives Id -3 and CloneFromId
                            // -5, while clone -5 and original 12 gives Id 12 and CloneFromId null.
                            if (x.ReplaceId.Id < 0)
                            {
                                x.HasMaterialTypedId.CloneFromId = x.FindId.Id;
                            }
                            else
                            {
                                x.HasMaterialTypedId.CloneFromId = null;
                            }
                        }

                        x.HasMaterialTypedId.Id = x.ReplaceId.Id;
                        changes = true;
                    });

                if (changes)
                {
                    // The ids have changed, so the collection's domain key map is stale; it is
                    // cleared only when at least one row changed.
                    materials.ClearDomainKeyMap();
                }
            }


            objectFormulaList(formula.MaterialConstraints);
            objectFormulaList(formula.MainMaterialConstraints);
            objectFormulaList(formula.Composition);
            objectFormulaList(formula.MaterialInfos);
            objectFormulaList(formula.MainMaterialInfos);
            objectFormulaList(formula.MaterialScrapValues);
            // Each internal constraint has separate numerator and denominator lists, and both need
            // rewriting.
            foreach (var internalMaterialConstraint in formula.InternalMaterialConstraints)
            {
                objectFormulaList(internalMaterialConstraint.Constraints.NumeratorConstraints);
                objectFormulaList(internalMaterialConstraint.Constraints.DenominatorConstraints);
            }

            // The floater is a plain id plus type name, not a collection row, so it is matched by
            // hand and only when it names a Recipe.
            if (formula.FloaterId.HasValue is true &&
                formula.FloaterTypeName == BestmixDomainType.Recipe.Name)
            {
                NorrorelTypedId floater = new() { Id = formula.FloaterId.Value, DomainTypeName = formula.FloaterTypeName };
                var m = typedId2TypedId.FirstOrDefault(x => find(x) == floater);
                if (m is not null)
                {
                    formula.FloaterId = replace(m).Id;
                }
            }
        }
    }

    /// <summary>
    /// Returns an empty list when the typed id resolves to no formula. A formula counts as a clone
    /// when its CloneFromId is not 0. The HashSet drops entries whose id and both flags are equal.
    /// </summary>
    public List<(NorrorelTypedId, bool IsConcentrate, bool IsClone)> DetermineRelatedFormulas(
        Domain.DomainObjects.Formulas.Formula mainFormula,
        NorrorelTypedId formulaTypedId, bool isConcentrate = false, bool includeMySelf = true, bool includeClones = true)
    {
        var formulas = new HashSet<(NorrorelTypedId, bool IsConcentrate, bool IsClone)>();
        var formula = mainFormula.GetSelfOrSubFormula(formulaTypedId);
        if (formula is not null)
        {
            if (includeMySelf)
            {
                formulas.Add((formulaTypedId, isConcentrate, formula.CloneFromId != 0));
            }

            if (includeClones)
            {
                var myId = formulaTypedId.Id;
                // For a clone, its original is added as a non-clone, and formulaTypedId is
                // switched to the original so that the search below finds all siblings.
                if (formula.CloneFromId != 0)
                {
                    formulaTypedId = new NorrorelTypedId
                        { DomainTypeName = formulaTypedId.DomainTypeName, Id = formula.CloneFromId };
                    formulas.Add((formulaTypedId, isConcentrate, false));
                }

                // Siblings are looked for among the sub-products when the formula is a Product,
                // and otherwise among the sub-recipes.
                var include = formula is Domain.DomainObjects.Formulas.Product
                    ? mainFormula.IncludedSubProducts.OfType<RecipeBase>()
                    : mainFormula.IncludedSubRecipes;

                RecipeBase concentrate = null;
                // The isConcentrate argument applies only to the formula itself and its original.
                // A clone gets the formula's own IsConcentrate only when the main formula is
                // formulated as a concentrate and a concentrate sub-formula exists; otherwise it
                // gets false.
                if (mainFormula.FormulateAsConcentrate is true)
                {
                    concentrate =
                        mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate); // there can only be one
                }

                // Example: formula -4 is a clone of 10 and -6 is another clone of 10. With
                // includeMySelf false, the result is (10, not clone) and (-6, clone), because myId
                // -4 is filtered out here.
                formulas.AddRange(include.Where(x => x.CloneFromId == formulaTypedId.Id && (includeMySelf || x.Id != myId))
                    .Select(x =>
                    {
                        var typedId = x.GetTypedId();
                        var isConcentrateTemp = false;
                        if (concentrate is not null)
                        {
                            // for clone the same decision is made as for the original
                            isConcentrateTemp = formula.IsConcentrate;
                        }

                        return (typedId, isConcentrateTemp, true);
                    })
                );
            }
        }

        return formulas.ToList();
    }

    /// <summary>
    /// The first entry is the source and every other entry is overwritten from it. With fewer than
    /// two entries nothing happens and the method returns false. Each entry must resolve through
    /// GetSelfOrSubFormula.
    /// </summary>
    public async Task<bool> UpdateRelatedFormulas(Domain.DomainObjects.Formulas.Formula mainFormula,
        List<(NorrorelTypedId, bool IsConcentrate, bool IsClone)> relatedFormulas,
        bool constraints = true, bool setChanged = true)
    {
        bool changes = false;
        if (relatedFormulas.Count > 1) // we need at least two to synchronize them
        {
            var formula = mainFormula.GetSelfOrSubFormula(relatedFormulas.First().Item1);
            foreach (var formulaToUpdate in relatedFormulas.Skip(1))
            {
                var formula2Update = mainFormula.GetSelfOrSubFormula(formulaToUpdate.Item1);
                formula2Update.FloaterId = formula.FloaterId; // update floater
                formula2Update.FloaterTypeName = formula.FloaterTypeName;

                // Internal constraints are copied verbatim from the source. Afterwards, rows that
                // refer to a clone sub-formula (a negative id whose sub-formula has a CloneFromId)
                // are pointed at that clone's original id.
                void ChangeClonesToOriginal<T>(OverwritableCollection<T> materialsToOverwrite)
                    where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasIsRecipeBase, new()
                {
                    materialsToOverwrite.Where(x => x.IsRecipeBase && x.Id < 0)
                        .Join(mainFormula.IncludedSubFormulas.Where(x => x.CloneFromId != 0),
                            x => x.MaterialTypedId, x => x.GetTypedId(),
                            (materialConstraint, formula3) => (materialConstraint, formula3.CloneFromId))
                        .ForEach(x => x.Item1.Id = x.Item2);
                    materialsToOverwrite.ClearDomainKeyMap();
                }

                // Copies the source list onto the target but keeps the target's own recipe-base
                // references. Rows are paired by base id (CloneFromId, else own id) plus material
                // type name. T must also implement IHasMaterialTypeName or the casts below throw.
                // Example: a target row on clone -6 and a source row on clone -4 both have base
                // 10, so the target row holds -4 during OverwriteFrom and gets -6 back afterwards.
                void OverwrittableObjectsList<T>(OverwritableCollection<T> materialsToOverwrite,
                    OverwritableCollection<T> materialsToOverwriteFrom)
                    where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasIsRecipeBase, new()
                {
                    var currentListWithRecipeBase = materialsToOverwrite.Where(x => x.IsRecipeBase).Join(
                            mainFormula.IncludedSubFormulas,
                            x => x.MaterialTypedId, x => x.GetTypedId(), (material, f) => (material, f)
                        );

                    var overwriteListWithRecipeBase =
                        materialsToOverwriteFrom.Where(x => x.IsRecipeBase).Join(mainFormula.IncludedSubFormulas,
                            x => x.MaterialTypedId, x => x.GetTypedId(), (material, f) => (material, f));
                    bool clearDomainKeyMap = false;
                    List<(T, int)> originalIds = new();
                    currentListWithRecipeBase.Join(overwriteListWithRecipeBase,
                        x => new NorrorelTypedId
                        {
                            Id = x.Item2.CloneFromId != 0 ? x.Item2.CloneFromId : x.Item2.Id,
                            DomainTypeName = ((IHasMaterialTypeName)x.Item1).MaterialTypeName
                        },
                        x => new NorrorelTypedId
                        {
                            Id = x.Item2.CloneFromId != 0 ? x.Item2.CloneFromId : x.Item2.Id,
                            DomainTypeName = ((IHasMaterialTypeName)x.Item1).MaterialTypeName
                        },
                        (toOverwrite, overwriteFrom) => (toOverwrite, overwriteFrom)
                    ).ForEach(x =>
                    {
                        // Remembers the target row and its own id so the id can be put back after
                        // the overwrite.
                        originalIds.Add((x.Item1.Item1, x.Item1.Item1.Id));
                        x.Item1.Item1.Id = x.Item2.Item1.Id;
                        clearDomainKeyMap = true;
                    });
                    if (clearDomainKeyMap)
                    {
                        materialsToOverwrite.ClearDomainKeyMap();
                    }

                    materialsToOverwrite.OverwriteFrom(materialsToOverwriteFrom, false);
                    // Restore old ids
                    clearDomainKeyMap = false;
                    // Puts the saved ids back on the same row objects, then clears the key map
                    // again because the ids moved.
                    originalIds.ForEach(x =>
                    {
                        x.Item1.Id = x.Item2;
                        clearDomainKeyMap = true;
                    });
                    if (clearDomainKeyMap is true)
                    {
                        materialsToOverwrite.ClearDomainKeyMap();
                    }
                }

                // With constraints false, only the floater and the composition are copied;
                // material constraints, infos and internal constraints are left as they are.
                if (constraints is true)
                {
                    OverwrittableObjectsList(formula2Update.MaterialConstraints, formula.MaterialConstraints);
                    OverwrittableObjectsList(formula2Update.MaterialInfos, formula.MaterialInfos);
                    formula2Update.InternalMaterialConstraints.OverwriteFrom(
                        formula.InternalMaterialConstraints, false);
                    formula2Update.InternalMaterialConstraints.ForEach(x =>
                    {
                        ChangeClonesToOriginal(x.Constraints.NumeratorConstraints);
                        ChangeClonesToOriginal(x.Constraints.DenominatorConstraints);
                    });
                }

                OverwrittableObjectsList(formula2Update.Composition, formula.Composition);
                // Marks each overwritten sub-formula as changed so it is saved with the main
                // formula.
                if (setChanged is true)
                {
                    mainFormula.SetChangedSubFormula(formulaToUpdate.Item1);
                }

                changes = true;
            }
        }

        if (changes is true)
        {
            // Runs once after all related formulas are updated, not once per formula.
            await new FormulaUpdateIncludedSubRecipesHelper(_businessServices)
                .UpdateIncludedSubRecipes(mainFormula);
        }

        return changes;
    }

    /// <summary>
    /// Relates the formula with isConcentrate false, itself included and clones included. Its own
    /// entry is added to the set first.
    /// </summary>
    public async Task<bool> UpdateRelatedFormulas(Domain.DomainObjects.Formulas.Formula mainFormula,
        NorrorelTypedId formulaTypedId, bool constraints = true, bool setChanged = true)
    {
        var relatedFormulas = DetermineRelatedFormulas(mainFormula, formulaTypedId, false);
        return await UpdateRelatedFormulas(mainFormula, relatedFormulas, constraints, setChanged);
    }

    /// <summary>
    /// Builds one (original, clone) mapping for each included sub-formula that has a CloneFromId.
    /// It then converts the formula, and with recursive true every sub-formula it reaches, back to
    /// originals. The returned mapping can be passed to ConvertFormulaToClone to reverse the
    /// change. If no clone applies, nothing is converted and an empty list is returned.
    /// </summary>
    public List<MaterialTypedIdMapping> ChangeAllClonesToBase(Domain.DomainObjects.Formulas.Formula mainFormula,
        Formula formula, bool recursive = true)
    {
        List<MaterialTypedIdMapping> typedId2TypedId = new();
        var formulas = mainFormula.IncludedSubFormulas;
        if (recursive is false)
        {
            // only the ones on the formula
            var ids = formula.MaterialConstraints.Where(x => x.IsRecipeBase)
                .Select(x => x.Id)
                .Union(formula.Composition.Where(x => x.IsRecipeBase).Select(x => x.Id))
                .ToHashSet();
            // When not recursive, only sub-formulas whose id appears in the formula's recipe-base
            // constraints or composition are considered; type names are not compared.
            formulas = formulas.Where(x => ids.Contains(x.Id));
        }

        formulas.Where(x => x.CloneFromId != 0)
            .ForEach(x =>
            {
                var id = x.GetTypedId();
                // The mapping takes the original first and the clone second, the same order
                // CloneSameIncludes uses.
                var invertedTypeId = new NorrorelTypedId { DomainTypeName = id.DomainTypeName, Id = x.CloneFromId };
                typedId2TypedId.Add(new MaterialTypedIdMapping(invertedTypeId, id));
            });
        if (typedId2TypedId.Any() is true)
        {
            // The tree holds the ids on the current descent path, so a formula that refers back to
            // an ancestor is skipped. Each id is removed on return so that another branch can
            // visit it again. The references have already been converted, so the descent follows
            // originals.
            void process(Formula formula1, HashSet<NorrorelTypedId> tree)
            {
                ConvertCloneToOriginalFormula(formula1, typedId2TypedId);
                if (recursive is true)
                {
                    foreach (var id in formula1.MaterialConstraints.Where(x => x.IsRecipeBase)
                                 .Select(x => x.MaterialTypedId)
                                 .Union(formula1.Composition.Where(x => x.IsRecipeBase)
                                     .Select(x => x.MaterialTypedId)))
                    {
                        if (tree.Add(id))
                        {
                            formula1 = mainFormula.GetSelfOrSubFormula(id);
                            process(formula1, tree);
                            tree.Remove(id);
                        }
                    }
                }
            }

            process(formula, new());
        }

        return typedId2TypedId;
    }

    /// <summary>
    /// Example: Recipe -4 with CloneFromId 10 yields Recipe 10. Non-negative ids, non-recipe-base
    /// ids and negative formulas that are not clones come back unchanged. Non-negative ids are
    /// returned without any lookup.
    /// </summary>
    public NorrorelTypedId BaseTypedId(Domain.DomainObjects.Formulas.Formula mainFormula, NorrorelTypedId materialTypedId)
    {
        if (materialTypedId.Id < 0 && materialTypedId.IsRecipeBase())
        {
            var formula = mainFormula.GetSelfOrSubFormula(materialTypedId);
            if (formula.CloneFromId != 0)
            {
                materialTypedId = new NorrorelTypedId
                    { DomainTypeName = materialTypedId.DomainTypeName, Id = formula.CloneFromId };
            }
        }

        return materialTypedId;
    }

    /// <summary>
    /// Clone again all constraints recipe bases that have been cloned before on the same formula
    /// </summary>
    public static List<RecipeBase> CloneSameIncludes(Domain.DomainObjects.Formulas.Formula mainFormula,
        Domain.DomainObjects.Formulas.Formula formula,
        NorrorelObservableCollection<Recipe> includedSubRecipes,
        NorrorelObservableCollection<Product> includedSubProducts,
        HashSet<RecipeBase> includedSubFormulasToKeep)
    {
        List<RecipeBase> clonedFormulas = new();
        List<MaterialTypedIdMapping> typedId2TypedId = new();
        // ToList takes a snapshot of the included lists, because clones are added to them inside
        // the loop. Each material constraint that refers to an included recipe or product gets its
        // own deep copy.
        formula.MaterialConstraints
            .Join(
                ((IEnumerable<RecipeBase>)includedSubRecipes)
                .Concat(includedSubProducts)
                .ToList(),
                x => x.MaterialTypedId,
                x => x.GetTypedId(),
                (materialConstraint, include) => (materialConstraint, include)
            ).ForEach(x =>
            {
                var clonedFormula = NorrorelCloner.Clone(x.include);
                clonedFormulas.Add(clonedFormula);
                // A copy of a clone keeps pointing at the first original rather than at the clone
                // it was copied from.
                clonedFormula.CloneFromId =
                    clonedFormula.CloneFromId != 0 ? clonedFormula.CloneFromId : clonedFormula.Id;
                // The new id is one below the smallest id among the included lists, the kept
                // formulas and the main formula, capped at 0 so it is always negative. Example:
                // ids 12, 7 and -3 give -4, while only positive ids give -1. The clone is added to
                // the lists below, so the next clone gets a lower id.
                clonedFormula.Id = Math.Min(0,
                    ((IEnumerable<Formula>)includedSubRecipes)
                    .Concat<Formula>(includedSubProducts)
                    .Concat(includedSubFormulasToKeep)
                    .Concat(new List<Formula> { mainFormula })
                    .Select(y => y.Id)
                    .DefaultIfEmpty().Min()) - 1;
                if (clonedFormula is Recipe recipe)
                {
                    includedSubRecipes.Add(recipe);
                }
                else
                {
                    includedSubProducts.Add((Product)clonedFormula);
                }

                typedId2TypedId.Add(new MaterialTypedIdMapping(x.include.GetTypedId(),
                    clonedFormula.GetTypedId()));
                // A clone is marked for saving only when the formula it was copied from was
                // already marked.
                mainFormula.SubFormulaChanges ??= new();
                if (mainFormula.SubFormulaChanges.SubRecipesToSave.Contains(x.include.GetTypedId()))
                {
                    mainFormula.SetChangedSubFormula(clonedFormula.GetTypedId());
                }
            });
        // now, let the formula refer to the clones
        ConvertFormulaToClone(formula, typedId2TypedId);
        return clonedFormulas;
    }

    /// <summary>
    /// Clone again all constraints recipe bases that have been cloned before on the same formula
    /// </summary>
    public static void CloneSameIncludes(
        Domain.DomainObjects.Formulas.Formula mainFormula,
        Domain.DomainObjects.Formulas.Formula formula,
        NorrorelObservableCollection<Recipe> includedSubRecipes,
        NorrorelObservableCollection<Product> includedSubProducts)
    {
        // Runs the first overload with an empty keep-set. The returned clones are then added to
        // the main formula's included lists as well as the working lists.
        var clonedFormulas = CloneSameIncludes(mainFormula, formula, includedSubRecipes,
            includedSubProducts, new());
        // we need to process those again, because while iterating the list it changed
        clonedFormulas.OfType<Recipe>().ForEach(mainFormula.IncludedSubRecipes.Add);
        clonedFormulas.OfType<Product>().ForEach(mainFormula.IncludedSubProducts.Add);
        // The constraints now refer to the clones, so this resolves the sub-formulas actually in
        // use, clones included.
        var addedChildsFormulas = formula.MaterialConstraints.Where(x => x.IsRecipeBase)
            .Select(x => x.MaterialTypedId)
            .Select(mainFormula.GetSubFormula)
            .ToList();

        // now the new recipes
        addedChildsFormulas.OfType<Recipe>()
            .Where(recipe => !includedSubRecipes.Contains(recipe))
            .ForEach(includedSubRecipes.Add);
        // Referenced sub-formulas not yet in the working lists are added, so that the new ids
        // computed in the recursion stay below them.
        addedChildsFormulas.OfType<Product>()
            .Where(product => !includedSubProducts.Contains(product))
            .ForEach(includedSubProducts.Add);

        // Repeats the cloning inside each referenced sub-formula, so nested includes are cloned as
        // well.
        foreach (var clonedFormula in addedChildsFormulas)
        {
            CloneSameIncludes(mainFormula, clonedFormula, includedSubRecipes, includedSubProducts);
        }
    }
}
