/*
 * Retargets recipe declaration rows and list-of-ingredients detail rows from an outgoing material
 * to an ingoing one. It works in place on the settings objects it is given and keeps no static
 * state. TryGetRecipeDeclarationValues walks a formula's composition and its includes to collect
 * the stored declaration rows of one material at one place in the include tree, keyed by
 * declaration set id. That dictionary feeds either the specific replace, which retargets those
 * rows and their descendants, or the copy-and-remove path, which swaps them for rows of the
 * ingoing materials. The ReplaceAll methods retarget every occurrence instead. Parent chains are
 * HierarchicalCompositionItem links, rewritten by RecursivelyUpdateParent.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Helpers;

public static class ReplaceDeclarationDomainHelper
{
    /// <summary>
    /// Returns true when at least one stored declaration row was found. The out dictionary is
    /// always assigned, and it is empty when nothing matched. parentTypedId names the include that
    /// directly holds the material; null means the top level of the formula.
    /// </summary>
    public static bool TryGetRecipeDeclarationValues(IDeclarationMainFormula declarationFormula, NorrorelTypedId materialToFind, NorrorelTypedId? parentTypedId, out Dictionary<int, List<RecipeDeclarationCompositionValue>> declarationCompositionValuesByDeclarationSetId)
    {
        // Items at the top level of the composition have no parent, so a parent equal to the
        // formula itself is turned into null to match them.
        if (parentTypedId == declarationFormula.GetTypedId())
            parentTypedId = null;
        var result = false;
        declarationCompositionValuesByDeclarationSetId = [];

        // Settings are grouped per declaration set, and each group is searched over the full
        // composition, so the same material can yield rows under several set ids.
        foreach (var grouping in declarationFormula.RecipeDeclarationSettings.WithoutEmpty().GroupBy(x => x.DeclarationSetId))
        {
            var declarationSetId = grouping.Key;
            // ToDictionary throws if two rows in one declaration set share a DomainKey. The
            // DomainKey is the lookup identity, and the probe rows built during the walk are
            // matched against it.
            var recipeDeclarationCompositionByDomainKey = grouping.SelectMany(x => x.RecipeDeclarationCompositionValues).ToDictionary(x => x.DomainKey);

            //compositionValue can be a ingredient/ include
            var compositionValue = declarationFormula.Composition;
            // result is passed in and handed back, so a match found for an earlier set is not lost
            // when a later set finds none.
            result = RecursivelyDetermineRecipeDeclarationCompositionValues(declarationFormula, materialToFind, parentTypedId, declarationCompositionValuesByDeclarationSetId,
                result, declarationSetId, recipeDeclarationCompositionByDomainKey, compositionValue);
        }

        return result;
    }

    /// <summary>
    /// Depth-first walk over one composition level. parent is the chain of includes above this
    /// level and is null at the top. Matches are appended to the shared dictionary under
    /// declarationSetId. The return value is true once any match has been seen, including those
    /// reported by earlier calls through result.
    /// </summary>
    private static bool RecursivelyDetermineRecipeDeclarationCompositionValues(IDeclarationMainFormula declarationMainFormula, NorrorelTypedId materialToFind, NorrorelTypedId? parentTypedId,
        Dictionary<int, List<RecipeDeclarationCompositionValue>> declarationCompositionValuesByDeclarationSetId, bool result, int declarationSetId,
        Dictionary<string, RecipeDeclarationCompositionValue> recipeDeclarationCompositionByDomainKey, CompositionValueCollection composition, HierarchicalCompositionItem? parent = null)
    {
        foreach (var compositionValue in composition)
            if (compositionValue.IsIngredient)
            {
                // A probe row carrying only the fields needed to compute the DomainKey of this
                // position. On a match, the row added is the stored one from the lookup, not this
                // probe.
                var currentRecipeDeclarationCompositionValue = new RecipeDeclarationCompositionValue
                {
                    Id = compositionValue.Id,
                    MaterialTypeName = compositionValue.MaterialTypeName,
                    Parent = parent
                };
                // A match needs the same material, the same directly enclosing include (both null
                // at top level, per CompareMaterialTypedIds), and a stored row with that key in
                // this set.
                if (materialToFind.Equals(compositionValue.MaterialTypedId) && CompareMaterialTypedIds(parentTypedId, parent?.MaterialTypedId) &&
                    recipeDeclarationCompositionByDomainKey?.TryGetValue(currentRecipeDeclarationCompositionValue.DomainKey, out var currentRecipeDeclarationComposition) == true)
                {
                    declarationCompositionValuesByDeclarationSetId.AddOrExtendValueListForKey(declarationSetId, currentRecipeDeclarationComposition);
                    result = true;
                }
            }
            else if (compositionValue.IsInclude)
            {
                // Resolves the include's formula; its composition is walked below with the include
                // as the new parent.
                var subFormula = declarationMainFormula.GetSelfOrSubFormula(compositionValue.MaterialTypedId);
                var currentRecipeDeclarationCompositionValue = new RecipeDeclarationCompositionValue
                {
                    Id = compositionValue.Id,
                    MaterialTypeName = compositionValue.MaterialTypeName,
                    Parent = parent
                };

                // An include can itself be the material being looked for, so it is tested like an
                // ingredient before its contents are searched.
                if (materialToFind.Equals(compositionValue.MaterialTypedId) && CompareMaterialTypedIds(parentTypedId, parent?.MaterialTypedId) &&
                    recipeDeclarationCompositionByDomainKey?.TryGetValue(currentRecipeDeclarationCompositionValue.DomainKey, out var currentRecipeDeclarationComposition) == true)
                {
                    declarationCompositionValuesByDeclarationSetId.AddOrExtendValueListForKey(declarationSetId, currentRecipeDeclarationComposition);
                    result = true;
                }

                // Parent item for the include's children, recording the sub formula's DatabaseId.
                // Example: an include S in the main formula gives its children the chain S→null,
                // and an include T inside S gives T's children T→S→null.
                var currentParent = new HierarchicalCompositionItem
                {
                    MaterialId = subFormula.DatabaseId,
                    DomainTypeName = compositionValue.MaterialTypeName,
                    Parent = parent
                };
                // The search continues inside the include even when the include itself matched, so
                // nested occurrences are collected too.
                result = RecursivelyDetermineRecipeDeclarationCompositionValues(declarationMainFormula, materialToFind, parentTypedId, declarationCompositionValuesByDeclarationSetId, result, declarationSetId, recipeDeclarationCompositionByDomainKey, subFormula.Composition, currentParent);
            }
            else
            {
                // A composition value that is neither an ingredient nor an include stops the whole
                // search with an exception.
                throw new NotImplementedException($"MaterialType {compositionValue.MaterialTypeName} is not yet supported.");
            }

        return result;
    }

    /// <summary>
    /// Points the given outgoing declaration rows at the ingoing material. The first pass changes
    /// the matched rows themselves. The second pass finds rows whose parent is an outgoing row and
    /// rewrites their parent chains and those of their descendants.
    /// </summary>
    public static void ReplaceSpecificRecipeDeclarationCompositionValueOccurrence(RecipeDeclarationSettings recipeDeclarationSettings, Dictionary<int, List<RecipeDeclarationCompositionValue>> outgoingValuesByDeclarationSetId, NorrorelTypedId ingoing)
    {
        // The lookup hands over the stored rows, which the first pass retargets. The second pass
        // matches child rows on the old values, so it works on copies taken here.
        var outgoingCopiesByDeclarationSetId = outgoingValuesByDeclarationSetId.ToDictionary(x => x.Key, x => x.Value.Select(v => new RecipeDeclarationCompositionValue { Id = v.Id, MaterialTypeName = v.MaterialTypeName, Parent = v.Parent, DeclarationIngredientId = v.DeclarationIngredientId }).ToList());

        //This should probably be lower levels (but we demand that the ingoing is already on highest level possibility)
        foreach (var recipeDeclarationValue in recipeDeclarationSettings.WithoutEmpty())
        {
            // Sets with no outgoing rows yield an empty list and are passed over.
            var recipeDeclarationCompositionsToRemove = outgoingValuesByDeclarationSetId.GetValueForKey(recipeDeclarationValue.DeclarationSetId) ?? [];

            foreach (var recipeDeclarationCompositionValue in recipeDeclarationCompositionsToRemove)
            {
                // Looks the row up again by DomainKey inside this set, so only rows still present
                // in the settings are changed.
                if (recipeDeclarationSettings.TryGetRecipeDeclarationCompositionValue(recipeDeclarationValue.DeclarationSetId, recipeDeclarationCompositionValue.DomainKey,
                        out var currentRecipeDeclarationComposition))
                {
                    // Only the Id changes; the type name stays unless a product or product master
                    // is swapped for a recipe. Example: a Product row with id 12 and an ingoing
                    // Recipe 40 becomes Recipe 40, while an ingoing Product 40 on a ProductMaster
                    // row gives ProductMaster 40.
                    currentRecipeDeclarationComposition.Id = ingoing.Id;
                    if (currentRecipeDeclarationComposition.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name ||
                        currentRecipeDeclarationComposition.MaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                        if (ingoing.DomainTypeName == BestmixDomainType.Recipe.Name)
                            currentRecipeDeclarationComposition.MaterialTypeName = ingoing.DomainTypeName;
                }
            }
        }

        //This should be any child levels as we make sure that no child level will be replaced unintentionally
        foreach (var recipeDeclarationValue in recipeDeclarationSettings.WithoutEmpty())
        {
            var recipeDeclarationCompositionsToRemove = outgoingCopiesByDeclarationSetId.GetValueForKey(recipeDeclarationValue.DeclarationSetId) ?? [];

            foreach (var recipeDeclarationCompositionValue in recipeDeclarationCompositionsToRemove)
            {
                // Every row in the set is checked for having this outgoing row as its direct
                // parent. The descendant rewrite is started once for each such child found.
                foreach (var recipeDeclarationCompositionComposition in recipeDeclarationValue.RecipeDeclarationCompositionValues)
                {
                    // Built from the copy of the outgoing value, which still has the id from before
                    // the first pass.
                    var hierarchicalItem = new HierarchicalCompositionItem(recipeDeclarationCompositionValue.MaterialTypedId, recipeDeclarationCompositionValue.Parent, recipeDeclarationCompositionValue.DeclarationIngredientId);
                    // Top-level rows have a null parent and never match here.
                    if (recipeDeclarationCompositionComposition.Parent != null &&
                        recipeDeclarationCompositionComposition.Parent.Equals(hierarchicalItem))
                    {
                        // The copy is passed on, so the child search inside also builds its parent
                        // item from the id as it was before the first pass.
                        RecurseUpdateAllChildRecipeDeclarationCompositionRows(recipeDeclarationValue, recipeDeclarationCompositionValue, recipeDeclarationCompositionValue.MaterialTypedId, ingoing);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Swaps outgoing declaration rows for new rows of the incoming materials. Each incoming
    /// ingredient gets one row per outgoing row, copying that row's declaration settings and placed
    /// under the incoming parent. Each incoming include is expanded by a recursive call one level
    /// deeper. previousParent and the previous values carry the parent chain built at the level
    /// above.
    /// </summary>
    public static void CopyAndRemoveRecipeDeclarationCompositionValueToIncomingMaterials(RecipeDeclarationSettings recipeDeclarationSettings, Dictionary<int, List<RecipeDeclarationCompositionValue>> outgoingValuesByDeclarationSetId,
        NorrorelTypedId incomingParentTypedId,
        List<NorrorelTypedId> incomingMaterials, Dictionary<NorrorelTypedId, RecipeBase> formulasByTypedId, NorrorelTypedId? previousParent = null,
        Dictionary<int, List<RecipeDeclarationCompositionValue>>? previousIterationIngoingValuesByDeclarationSetId = null)
    {
        // Rows built at this level, keyed by declaration set id. They are added to the settings at
        // the end and handed down to the nested calls.
        var currentIterationIngoingValuesByDeclarationSetId = new Dictionary<int, List<RecipeDeclarationCompositionValue>>();
        foreach (var outGoingListOfIngredient in outgoingValuesByDeclarationSetId)
        {
            //This declarationid list
            var currentIngoingList = new List<RecipeDeclarationCompositionValue>();
            foreach (var outGoingRecipeDeclarationValue in outGoingListOfIngredient.Value)
            {
                // By default the incoming parent takes the outgoing row's place, sitting under the
                // outgoing row's own parent.
                var currentParent = new HierarchicalCompositionItem(incomingParentTypedId, outGoingRecipeDeclarationValue.Parent, null);
                if (previousIterationIngoingValuesByDeclarationSetId?.TryGetValue(outGoingListOfIngredient.Key, out var previousIterationIngoingValues) == true)
                    if (previousIterationIngoingValues.FirstOrDefault(x => x.Parent.MaterialTypedId == previousParent) != null)
                    {
                        var previousIterationIngoingValue = previousIterationIngoingValues.First(x => x.Parent.MaterialTypedId == previousParent);
                        currentParent = new HierarchicalCompositionItem(incomingParentTypedId, previousIterationIngoingValue.Parent, null);
                    }

                //We dont set this MaterialConstraints - because the Incoming Materials are from the formula we constructed the declaration from.
                var all = incomingMaterials.Where(x => x.IsIngredient()).Select(x => new RecipeDeclarationCompositionValue
                {
                    Id = x.Id,
                    MaterialTypeName = x.DomainTypeName,
                    Parent = currentParent,
                    OverwrittenDeclarationValues = outGoingRecipeDeclarationValue.OverwrittenDeclarationValues,
                    DeclarationMethodId = outGoingRecipeDeclarationValue.DeclarationMethodId,
                    DeclareAsName = outGoingRecipeDeclarationValue.DeclareAsName,
                    DeclarationIngredientId = outGoingRecipeDeclarationValue.DeclarationIngredientId
                });
                // Incoming includes get no row of their own; only ingredients are added.
                currentIngoingList.AddRange(all);
            }

            // Add throws on a repeated key, but the keys come from the outgoing dictionary, so
            // each set id appears once.
            currentIterationIngoingValuesByDeclarationSetId.Add(outGoingListOfIngredient.Key, currentIngoingList);
        }


        //Third - do the same for just include materials
        foreach (var incomingMaterial in incomingMaterials.Where(x => x.IsInclude()))
        {
            // The include's formula is taken from formulasByTypedId. Its composition and
            // constraint materials become the incoming list of the nested call.
            var subFormula = formulasByTypedId.GetValueForKey(incomingMaterial);

            // Union keeps each typed id once, so a material found both in the composition and
            // among the constraints produces a single set of rows.
            var subIncomingMaterials = subFormula!.Composition.Select(x => x.MaterialTypedId).Union(subFormula.MaterialConstraints.Select(x => x.MaterialTypedId)).ToList();
            // The nested call runs the removal step again and adds its own rows, so those rows
            // land in the settings before this level's rows.
            CopyAndRemoveRecipeDeclarationCompositionValueToIncomingMaterials(recipeDeclarationSettings, outgoingValuesByDeclarationSetId, incomingMaterial, subIncomingMaterials, formulasByTypedId, incomingParentTypedId, currentIterationIngoingValuesByDeclarationSetId);
        }

        //Last - just delete the outgoing from the declaration inputs
        foreach (var recipeDeclarationValue in recipeDeclarationSettings)
        {
            // Every setting is visited here, empty ones included, and outgoing rows are removed by
            // matching DomainKey.
            var recipeDeclarationCompositionValuesToRemove = outgoingValuesByDeclarationSetId.GetValueForKey(recipeDeclarationValue.DeclarationSetId);
            if (recipeDeclarationCompositionValuesToRemove != null)
                recipeDeclarationValue.RecipeDeclarationCompositionValues.RemoveAll(x => recipeDeclarationCompositionValuesToRemove.Any(r => r.DomainKey == x.DomainKey));

            // The new rows go to every setting whose set id appears among the outgoing values.
            if (currentIterationIngoingValuesByDeclarationSetId.TryGetValue(recipeDeclarationValue.DeclarationSetId, out var currentIngoingList))
                recipeDeclarationValue.RecipeDeclarationCompositionValues.AddRange(currentIngoingList);
        }
    }

    /// <summary>
    /// Depth-first rewrite of every descendant of outgoing. Children are rows whose parent equals
    /// an item built from outgoing's typed id, parent and declaration ingredient id. ToList
    /// snapshots them before any chain is changed.
    /// </summary>
    private static void RecurseUpdateAllChildRecipeDeclarationCompositionRows(RecipeDeclarationValue recipeDeclarationValue, RecipeDeclarationCompositionValue outgoing, NorrorelTypedId outgoingTypedId, NorrorelTypedId ingoing)
    {
        var outgoingParent = new HierarchicalCompositionItem(outgoing.MaterialTypedId, outgoing.Parent, outgoing.DeclarationIngredientId);
        foreach (var subRecipeDeclarationCompositionValue in recipeDeclarationValue.RecipeDeclarationCompositionValues.Where(x => x.Parent != null && x.Parent.Equals(outgoingParent)).ToList())
        {
            // Grandchildren are matched before this child's parent chain is rewritten, while the
            // item built from the child still holds the chain as it was.
            RecurseUpdateAllChildRecipeDeclarationCompositionRows(recipeDeclarationValue, subRecipeDeclarationCompositionValue, outgoingTypedId, ingoing);
            // Replaces every node in the child's parent chain whose typed id equals
            // outgoingTypedId.
            RecursivelyUpdateParent(subRecipeDeclarationCompositionValue.Parent, outgoing.MaterialTypedId, outgoingTypedId, ingoing);
        }
    }

    /// <summary>
    /// For each declaration set, finds the list-of-ingredients detail rows that stand for an
    /// outgoing declaration input. It points those rows, and the parent chains of their
    /// descendants, at the ingoing material.
    /// </summary>
    public static void ReplaceSpecificListOfIngredientMaterialOccurrences(ListIngredientsSettings listIngredientsSettings, ReplaceDeclarationInputArgument replaceDeclarationInputArgument, NorrorelTypedId ingoing)
    {
        foreach (var listIngredientsSettingValue in listIngredientsSettings)
        {
            // Sets without outgoing inputs give null, which is treated as an empty list below.
            var recipeDeclarationInputDtos = replaceDeclarationInputArgument.OutgoingRecipeDeclarationInputByDeclarationSetId.GetValueForKey(listIngredientsSettingValue.DeclarationSetId);
            foreach (var labelingComponentSetting in listIngredientsSettingValue.Collection)
            {
                foreach (var detailRow in labelingComponentSetting.Details.DetailRows)
                {
                    foreach (var recipeDeclarationInputDto in recipeDeclarationInputDtos ?? [])
                    {
                        // Only inputs that are a declared ingredient, an ingredient declared as
                        // product, or a formula declared as product row have a detail row to
                        // match.
                        if (recipeDeclarationInputDto.IsIngredientDeclaredAsProduct || recipeDeclarationInputDto.IsDeclaredIngredient || recipeDeclarationInputDto.IsFormulaDeclaredAsProductRow)
                        {
                            // A probe row used for its DomainKey. It keeps the outgoing id and
                            // type, so it stays the starting point for the child search after
                            // detailRow has been changed.
                            var outgoingDetailRow = new LabelingListOfIngredientDetailRow
                            {
                                MaterialId = recipeDeclarationInputDto.Id,
                                MaterialTypeName = recipeDeclarationInputDto.MaterialTypeName,
                                VisualMaterialId = recipeDeclarationInputDto.DeclarationIngredientId,
                                Parent = recipeDeclarationInputDto.ConsolidationParent
                            };

                            if (detailRow.DomainKey.Equals(outgoingDetailRow.DomainKey))
                            {
                                //Always because we just need to make sure that the detailRow with all children have been updated properly
                                detailRow.MaterialId = ingoing.Id;
                                // Same product-to-recipe type rule as for declaration rows.
                                if (detailRow.MaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name || detailRow.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
                                    if (ingoing.DomainTypeName == BestmixDomainType.Recipe.Name)
                                        detailRow.MaterialTypeName = ingoing.DomainTypeName;

                                // The outgoing typed id is rebuilt from the probe, so the nodes
                                // still holding the old id are the ones replaced.
                                RecurseUpdateAllChildListOfIngredientRows(labelingComponentSetting.Details.DetailRows, outgoingDetailRow, NorrorelTypedId.Create(outgoingDetailRow.MaterialTypeName, outgoingDetailRow.MaterialId), ingoing);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Swaps each matching list-of-ingredients detail row for one new row per incoming ingredient.
    /// The new rows sit under the input's consolidation parent and copy the old row's limits,
    /// priorities, print value, remove flag and split category. Incoming includes produce no rows.
    /// </summary>
    public static void CopyAndRemoveListOfIngredientRowsToIncomingMaterials(ListIngredientsSettings listIngredientsSettings, ReplaceDeclarationInputArgument replaceDeclarationInputArgument, List<NorrorelTypedId> incomingMaterials)
    {
        /*
         * We have to iterate over each listIngredientsSettingValue
         * In some of them the outgoing has to be replaced by a new HcomLabelingListOfIngredientsDetailRow
         * Then just the old Hcom needs to be deleted
         * because ListOfIngredients has only 1 level, my guess is that just a list of all languages has to be copied..
         * The list of all languages will stay the same!
         * too bad each ListOfIngredientsSettingValue can have diffenrent parent structures to be used..
         */
        foreach (var listIngredientsSettingValue in listIngredientsSettings)
        {
            var recipeDeclarationInputDtos = replaceDeclarationInputArgument.OutgoingRecipeDeclarationInputByDeclarationSetId.GetValueForKey(listIngredientsSettingValue.DeclarationSetId);
            foreach (var labelingComponentSetting in listIngredientsSettingValue.Collection)
            {
                // Rows to remove and to add are collected first and applied after the loop,
                // because DetailRows is being enumerated here.
                var outgoingDetailRows = new List<LabelingListOfIngredientDetailRow>();
                var currentIngoingList = new List<LabelingListOfIngredientDetailRow>();
                foreach (var detailRow in labelingComponentSetting.Details.DetailRows)
                {
                    foreach (var recipeDeclarationInputDto in recipeDeclarationInputDtos ?? [])
                    {
                        if (recipeDeclarationInputDto.IsIngredientDeclaredAsProduct || recipeDeclarationInputDto.IsDeclaredIngredient || recipeDeclarationInputDto.IsFormulaDeclaredAsProductRow)
                        {
                            var outgoingDetailRow = new LabelingListOfIngredientDetailRow
                            {
                                MaterialId = recipeDeclarationInputDto.Id,
                                MaterialTypeName = recipeDeclarationInputDto.MaterialTypeName,
                                VisualMaterialId = recipeDeclarationInputDto.DeclarationIngredientId,
                                Parent = recipeDeclarationInputDto.ConsolidationParent
                            };

                            if (detailRow.DomainKey.Equals(outgoingDetailRow.DomainKey))
                            {
                                //Always because we just need to make sure that the detailRow with all children have been updated properly

                                var all = incomingMaterials.Where(x => x.IsIngredient()).Select(x => new LabelingListOfIngredientDetailRow
                                {
                                    MaterialId = x.Id,
                                    MaterialTypeName = x.DomainTypeName,
                                    VisualMaterialId = recipeDeclarationInputDto.DeclarationIngredientId,

                                    //this next one should be the same as our "VisualMaterialId"
                                    DeclarationIngredientId = recipeDeclarationInputDto.DeclarationIngredientId,

                                    Parent = recipeDeclarationInputDto.ConsolidationParent,

                                    Minimum = detailRow.Minimum,
                                    NonWaterMinimum = detailRow.NonWaterMinimum,
                                    Maximum = detailRow.Maximum,
                                    NonWaterMaximum = detailRow.NonWaterMaximum,
                                    Priorities = detailRow.Priorities,
                                    PrintValue = detailRow.PrintValue,
                                    Remove = detailRow.Remove,
                                    SplitCategory = detailRow.SplitCategory
                                }).ToList();

                                outgoingDetailRows.Add(detailRow);
                                currentIngoingList.AddRange(all);
                            }
                        }
                    }
                }

                // Outgoing rows are removed by DomainKey, then the new rows are appended at the
                // end of the list.
                labelingComponentSetting.Details.DetailRows.RemoveAll(x => outgoingDetailRows.Any(r => r.DomainKey == x.DomainKey));
                labelingComponentSetting.Details.DetailRows.AddRange(currentIngoingList);
            }
        }
    }

    /// <summary>
    /// Same depth-first descendant rewrite as for declaration rows, except that a detail row's
    /// parent item uses its VisualMaterialId as the third part.
    /// </summary>
    private static void RecurseUpdateAllChildListOfIngredientRows(IEnumerable<LabelingListOfIngredientDetailRow> detailRows, LabelingListOfIngredientDetailRow outgoing, NorrorelTypedId outgoingTypedId, NorrorelTypedId ingoing)
    {
        var parent = new HierarchicalCompositionItem(outgoing.MaterialTypedId, outgoing.Parent, outgoing.VisualMaterialId);
        foreach (var subDetailRow in detailRows.Where(x => x.Parent != null && x.Parent.Equals(parent)).ToList())
        {
            RecurseUpdateAllChildListOfIngredientRows(detailRows, subDetailRow, outgoingTypedId, ingoing);
            RecursivelyUpdateParent(subDetailRow.Parent, outgoing.MaterialTypedId, outgoingTypedId, ingoing);
        }
    }

    /// <summary>
    /// Retargets every declaration row whose typed id equals outgoing, wherever it sits. It also
    /// rewrites outgoing in the parent chain of every row, matched or not.
    /// </summary>
    public static void ReplaceAllRecipeDeclarationCompositionValuesMaterialOccurrences(RecipeDeclarationSettings recipeDeclarationSettings, NorrorelTypedId outgoing, NorrorelTypedId ingoing)
    {
        foreach (var recipeDeclarationValue in recipeDeclarationSettings.WithoutEmpty())
        {
            foreach (var recipeDeclarationCompositionValue in recipeDeclarationValue.RecipeDeclarationCompositionValues)
            {
                if (recipeDeclarationCompositionValue.MaterialTypedId.Equals(outgoing))
                {
                    recipeDeclarationCompositionValue.Id = ingoing.Id;
                    if (recipeDeclarationCompositionValue.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name || recipeDeclarationCompositionValue.MaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                        if (ingoing.DomainTypeName == BestmixDomainType.Recipe.Name)
                            recipeDeclarationCompositionValue.MaterialTypeName = ingoing.DomainTypeName;
                }

                // Runs for every row, so a row nested under the outgoing material gets its chain
                // updated even when the row itself is another material.
                RecursivelyUpdateParent(recipeDeclarationCompositionValue.Parent, outgoing, outgoing, ingoing);
            }
        }
    }

    /// <summary>
    /// Same whole-settings replace, applied to list-of-ingredients detail rows.
    /// </summary>
    public static void ReplaceAllListOfIngredientMaterialOccurrences(ListIngredientsSettings listIngredientsSettings, NorrorelTypedId outgoing, NorrorelTypedId ingoing)
    {
        foreach (var listIngredientsSettingValue in listIngredientsSettings)
        {
            foreach (var labelingComponentSetting in listIngredientsSettingValue.Collection)
            {
                foreach (var detailRow in labelingComponentSetting.Details?.DetailRows!)
                {
                    if (detailRow.MaterialTypedId.Equals(outgoing))
                    {
                        detailRow.MaterialId = ingoing.Id;
                        if (detailRow.MaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name || detailRow.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
                            if (ingoing.DomainTypeName == BestmixDomainType.Recipe.Name)
                                detailRow.MaterialTypeName = ingoing.DomainTypeName;
                    }

                    RecursivelyUpdateParent(detailRow.Parent, outgoing, outgoing, ingoing);
                }
            }
        }
    }

    /// <summary>
    /// Walks from parent up to the top of the chain and retargets every node equal to
    /// outgoingTypedId, not only the first, using the same product-to-recipe type rule. A null
    /// parent ends the walk.
    /// </summary>
    private static void RecursivelyUpdateParent(HierarchicalCompositionItem? parent, NorrorelTypedId outgoing, NorrorelTypedId outgoingTypedId, NorrorelTypedId ingoing)
    {
        if (parent != null)
        {
            if (CompareMaterialTypedIds(parent.MaterialTypedId, outgoingTypedId))
            {
                parent.MaterialId = ingoing.Id;
                if (parent.MaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name || parent.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
                    if (ingoing.DomainTypeName == BestmixDomainType.Recipe.Name)
                        parent.DomainTypeName = ingoing.DomainTypeName;
            }

            RecursivelyUpdateParent(parent.Parent, outgoing, outgoingTypedId, ingoing);
        }
    }

    /// <summary>
    /// Null-aware equality: two nulls are equal and a single null is not, so a top-level position
    /// (null) only matches null.
    /// </summary>
    private static bool CompareMaterialTypedIds(NorrorelTypedId? typedId, NorrorelTypedId? otherTypedId)
    {
        if (typedId == null && otherTypedId == null)
            return true;
        if (typedId == null || otherTypedId == null)
            return false;
        return typedId.Equals(otherTypedId);
    }

    /// <summary>
    /// Appends the composition and constraint typed ids of formula to ingoingMaterialTypedIds, then
    /// those of each included formula, depth first, resolving sub formulas through mainFormula.
    /// Union removes duplicates only within one formula, so an id found on several levels is
    /// appended once per level.
    /// </summary>
    public static void CollectAllIngoingMaterialTypedIds(Formula mainFormula, Formula formula, List<NorrorelTypedId> ingoingMaterialTypedIds)
    {
        //now ingoing
        var incomingMaterials = formula.Composition.Select(x => x.MaterialTypedId).Union(formula.MaterialConstraints.Select(x => x.MaterialTypedId)).ToList();
        ingoingMaterialTypedIds.AddRange(incomingMaterials);
        //incoming ingredients are handled by the caller
        foreach (var incomingMaterial in incomingMaterials.Where(x => x.IsInclude()))
        {
            var subFormula = mainFormula.GetSelfOrSubFormula(incomingMaterial);
            CollectAllIngoingMaterialTypedIds(mainFormula, subFormula, ingoingMaterialTypedIds);
        }
    }
}
