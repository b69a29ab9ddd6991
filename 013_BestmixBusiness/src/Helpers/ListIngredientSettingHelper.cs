/*
 * Keeps the main recipe's list-of-ingredients label settings in step with a label-definition tree
 * and with the layout components each label definition uses. ExtendListIngredientSettingBlob
 * groups tree rows by label definition, declaration set and alternative set. When any group has
 * child rows, it drops recipe settings whose triple matches no tree row, then adds one setting
 * value per new parent row, with one entry per child row. UpdateListOfIngredientSettingValues
 * reconciles existing setting values against LayoutComponentIdsByLabelDefinitionId, removing and
 * adding component entries and re-hydrating their detail rows. Detail rows are filled by
 * HydrateDeclarationRows, which resolves its inputs from the recipe's formula data or else the
 * domain object cache and hands the work to DeclarationRowsBuilder.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Reporting.Helpers;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Bound to one recipe for its lifetime; every public method reads or edits that recipe's
/// ListIngredientsSettings list in place, so a change made by one call is seen by the next.
/// </summary>
public class ListIngredientSettingHelper
{
    private IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Source of FormulaRelatedData lookups and owner of the ListIngredientsSettings list that this
    /// class adds to and removes from.
    /// </summary>
    RecipeBase _mainRecipe { get; set; }
    public ListIngredientSettingHelper(IBestmixSharedBusinessServices businessServices, RecipeBase mainRecipe)
    {
        _businessServices = businessServices;
        _mainRecipe = mainRecipe;
    }

    /// <summary>
    /// Builds a fresh list of detail rows for one layout component by hydrating an empty list with
    /// isUpdate false. The caller supplies declareAs, while the split category comes from the
    /// layout component itself.
    /// </summary>
    public async Task<LabelingListOfIngredientsDetails> CreateDetailRows(int declarationSetId, int? alternativeSetId, string declareAs, int layoutComponentId, Dictionary<int, DeclarationIngredient> declarationIngredientsById, Dictionary<int, DeclarationCategory> declarationCategoriesById)
    {
        var newDetailRows = new List<LabelingListOfIngredientDetailRow>();
        // The recipe's own layout components are tried first; the domain object cache is only
        // asked when the recipe lacks this id, and this call passes false as its second argument
        // where the other lookups here pass true.
        var layoutComponent = _mainRecipe.FormulaRelatedData.LayoutComponentsById.GetValueForKey(layoutComponentId);
        if (layoutComponent == null)
        {
            layoutComponent = await _businessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentId, false);   
        }
        // Taken from the layout component, whereas UpdateDetailRows takes the split category from
        // the entry's stored settings.
        var splitCategory = layoutComponent.LayoutSettingsComposition.SplitCategory;
        await HydrateDeclarationRows(
            newDetailRows,
            declarationSetId,
            layoutComponentId,
            alternativeSetId,
            false,
            declareAs,
            splitCategory,
            declarationIngredientsById,
            declarationCategoriesById,
            _mainRecipe.FormulaRelatedData.FormulaCache.IngredientsById);
       
        // New details always start with RecalculateToHundred off.
        return new LabelingListOfIngredientsDetails
        {
            RecalculateToHundred = false,
            DetailRows = newDetailRows
        };
    }
    
    /// <summary>
    /// The pair's key is the parent tree row and its value the child rows; each child becomes one
    /// component entry. Every id read with .Value must be set, or Nullable throws. The result is
    /// returned, not added to the recipe.
    /// </summary>
    public async Task<ListIngredientsSettingValue> AddNewListIngredientBlobValue(KeyValuePair<ListIngredientsSettingsLabelDefinitionTreeViewRow, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> childRowsByParentRow, Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId, Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId)
    {
        List<LabelingComponentSettingsIngredientDetailsValue> childRows = new List<LabelingComponentSettingsIngredientDetailsValue>();
        // Both lookups use the parent's declaration set and are built once for all children; a
        // missing set gives empty dictionaries, and ToDictionary throws if two items share an Id.
        var declarationIngredientsById = declarationIngredientsByDeclarationSetId
            .GetValueForKey(childRowsByParentRow.Key.DeclarationSetId.Value)?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationIngredient>();
        var declarationCategoriesById = declarationCategoriesByDeclarationSetId
            .GetValueForKey(childRowsByParentRow.Key.DeclarationSetId.Value)?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationCategory>();
        foreach (var child in childRowsByParentRow.Value)
        {
            var childRow = new LabelingComponentSettingsIngredientDetailsValue
            {
                LayoutComponentId = child.LayoutComponentId.Value
            };
            // Reuses settings already stored in the recipe for this label definition, declaration
            // set, alternative set and component; otherwise defaults come from the layout
            // component.
            childRow.Settings = await GetOrCreateSettings(child.LabelDefinitionId.Value, child.DeclarationSetId.Value, child.AlternativeSetId, child.LayoutComponentId.Value);
            // Must follow GetOrCreateSettings, since the declare-as name is read from the settings
            // it returns.
            childRow.Details = await CreateDetailRows(child.DeclarationSetId.Value, child.AlternativeSetId, childRow.Settings.LabelingDeclareAsName, child.LayoutComponentId.Value, declarationIngredientsById, declarationCategoriesById);
            childRows.Add(childRow);
        }
        var listIngredientsSettingValue = new ListIngredientsSettingValue
        {
            LabelDefinitionId = childRowsByParentRow.Key.LabelDefinitionId.Value,
            DeclarationSetId = childRowsByParentRow.Key.DeclarationSetId.Value,
            AlternativeSetId = childRowsByParentRow.Key.AlternativeSetId,
            Collection = childRows,
            DeclarationIngredientsById = declarationIngredientsById,
            DeclarationCategoriesById = declarationCategoriesById
        };
        return listIngredientsSettingValue;
    }

    /// <summary>
    /// Reconciles the recipe's settings with the tree: stale settings are removed first, then
    /// settings for new parent rows are added through AddNewListIngredientSettings.
    /// </summary>
    public async Task ExtendListIngredientSettingBlob(List<ListIngredientsSettingsLabelDefinitionTreeViewRow> treeViewRows,
        ListOfIngredientSettingsData listOfIngredientSettingsData)
    {
        // Rows sharing label definition, declaration set and alternative set form one group
        // holding a parent and its children, e.g. rows (5, 2, null) parent, (5, 2, null) child A
        // and (5, 2, null) child B form one group.
        var rowsAndTheirChildrenGroupedByUnicityProperties =
            treeViewRows.GroupBy(tvr => (tvr.LabelDefinitionId.Value, tvr.DeclarationSetId.Value, tvr.AlternativeSetId));
        var parentChildrenCollectionDictionary =
            new Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow,
                List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
        foreach (var rowsAndTheirChildren in rowsAndTheirChildrenGroupedByUnicityProperties)
        {
            var childRows = rowsAndTheirChildren.Where(g => g.IsChildNode).ToList();
            // A group without child rows is skipped entirely: it adds no parent and triggers no
            // removal.
            if (!childRows.IsNullOrEmpty())
            {
                // Both triple lists span the whole recipe and all treeViewRows, not just this
                // group, so the removal set is the same for every group; only the first group with
                // children finds anything left to remove.
                var existingListIngredientsSettingValueUnicityProperties = _mainRecipe.ListIngredientsSettings.Select(lis=>(lis.LabelDefinitionId, lis.DeclarationSetId, lis.AlternativeSetId)).ToList();
                var rowUnicityProperties = treeViewRows.Select(x => (x.LabelDefinitionId.Value, x.DeclarationSetId.Value, x.AlternativeSetId)).ToList();
                var subsequentlyExtendedIlsRows =
                    new RecipeLabelSelectionRowsUnicityComparer();
                // Existing settings whose triple matches no tree row under the comparer, e.g.
                // recipe has (5, 2, null) and (6, 3, 1) while the tree only has (5, 2, null),
                // leaves (6, 3, 1).
                var lisUnicityPropertiesToRemove = existingListIngredientsSettingValueUnicityProperties.Except(rowUnicityProperties, subsequentlyExtendedIlsRows).ToList();
                if (lisUnicityPropertiesToRemove.Count>0)
                {
                    lisUnicityPropertiesToRemove.ForEach(x =>
                    {
                        // Removes every setting value matching that triple, including duplicates.
                        _mainRecipe.ListIngredientsSettings.RemoveAll(lis =>
                            subsequentlyExtendedIlsRows.UnicityPropertiesMatch(lis, x));
                    });
                }
                // The group's first non-child row becomes the key, so a group needs one;
                // FirstOrDefault would otherwise give null, which Dictionary.Add rejects.
                parentChildrenCollectionDictionary.Add(rowsAndTheirChildren.FirstOrDefault(g => !g.IsChildNode),
                    childRows.ToList());
            }
        }
        await AddNewListIngredientSettings(parentChildrenCollectionDictionary, listOfIngredientSettingsData);
    }

    /// <summary>
    /// Creates a full setting value only for parents whose domain key is not already in the recipe;
    /// an existing setting is left as it is, and its children are not merged into it.
    /// </summary>
    private async Task AddNewListIngredientSettings(Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> parentChildrenCollectionDictionary, ListOfIngredientSettingsData listOfIngredientSettingsData)
    {
        List<ListIngredientsSettingValue> ingredientSettingsToAdd = new List<ListIngredientsSettingValue>();
        foreach (var listIngredientsSettingsLabelDefinitionTreeViewRow in parentChildrenCollectionDictionary)
        {
            var newListIngredientsSettingValue = new ListIngredientsSettingValue
            {
                LabelDefinitionId = listIngredientsSettingsLabelDefinitionTreeViewRow.Key.LabelDefinitionId.Value,
                DeclarationSetId = listIngredientsSettingsLabelDefinitionTreeViewRow.Key.DeclarationSetId.Value,
                AlternativeSetId = listIngredientsSettingsLabelDefinitionTreeViewRow.Key.AlternativeSetId
            };
            // This bare value exists only to compute the domain key from the three ids.
            var settingValueKey = newListIngredientsSettingValue.DomainKey;
            if (_mainRecipe.ListIngredientsSettings.GetByDomainKey(settingValueKey) == null)
            {
                ingredientSettingsToAdd.Add(await AddNewListIngredientBlobValue(listIngredientsSettingsLabelDefinitionTreeViewRow,listOfIngredientSettingsData.DeclarationIngredientsByDeclarationSetId, listOfIngredientSettingsData.DeclarationCategoriesByDeclarationSetId));
            }
        }
        // Appended after the loop, so the key checks above see only settings that existed
        // beforehand.
        _mainRecipe.ListIngredientsSettings.AddRange(ingredientSettingsToAdd);
    }
    /// <summary>
    /// Brings every stored setting value in line with the current layout components of its label
    /// definition. A label definition that is no longer present causes removal only when
    /// fromRefreshRecipe is set; otherwise the value is kept untouched.
    /// </summary>
    public async Task UpdateListOfIngredientSettingValues(ListOfIngredientSettingsData listOfIngredientSettingsData, bool fromRefreshRecipe = false)
    {
        var declarationIngredientsByDeclarationSetId =
            listOfIngredientSettingsData.DeclarationIngredientsByDeclarationSetId;
        var declarationCategoriesByDeclarationSetId =
            listOfIngredientSettingsData.DeclarationCategoriesByDeclarationSetId;
        List<ListIngredientsSettingValue> settingValuesToRemove = new List<ListIngredientsSettingValue>();
        foreach (var settingValue in _mainRecipe.ListIngredientsSettings)
        {
            if (!listOfIngredientSettingsData.LayoutComponentIdsByLabelDefinitionId.ContainsKey(
                    settingValue.LabelDefinitionId))
            {
                if (fromRefreshRecipe)
                {
                    settingValuesToRemove.Add(settingValue);
                }
            }
            else
            {
                // Captured before any removal, so the "added" test below compares against the
                // original entries.
                var layoutComponentsPresentInSettingValue = settingValue.Collection
                    .Select(c => c.LayoutComponentId).ToList();
                // Entries whose component is no longer listed for the label definition.
                var deletedLayoutComponentsIds = layoutComponentsPresentInSettingValue.Where(lc =>
                    !listOfIngredientSettingsData.LayoutComponentIdsByLabelDefinitionId[
                        settingValue.LabelDefinitionId].Contains(lc)).ToList();
                // Listed components that are keys of CompositionComponentIdByCombinationId, i.e.
                // combinations whose member components must survive.
                var compositionComponentsByCombinationIdInLabelDefinition = listOfIngredientSettingsData.LayoutComponentIdsByLabelDefinitionId[settingValue.LabelDefinitionId]
                    .Where(lc => listOfIngredientSettingsData.CompositionComponentIdByCombinationId.ContainsKey(lc))
                    .ToList();
                if (!compositionComponentsByCombinationIdInLabelDefinition.IsNullOrEmpty())
                {
                    foreach (var combiLayout in compositionComponentsByCombinationIdInLabelDefinition)
                    {
                        // The key is known to exist from the filter above; each member of the
                        // combination is taken off the deletion list.
                        listOfIngredientSettingsData.CompositionComponentIdByCombinationId.GetValueForKey(combiLayout)
                            .ForEach(x => { deletedLayoutComponentsIds.Remove(x); });
                    }
                }
                // Drops the stale entries before re-hydration so they are not recomputed.
                settingValue.Collection.RemoveAll(svc =>
                    deletedLayoutComponentsIds.Contains(svc.LayoutComponentId));
                // Entries with null DetailRows are skipped. The two dictionaries are rebuilt from
                // the declaration set on each pass and stored on the setting value, then passed to
                // the update.
                foreach (var row in settingValue.Collection.Where(sv => sv.Details.DetailRows != null))
                {
                    settingValue.DeclarationIngredientsById = declarationIngredientsByDeclarationSetId.GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationIngredient>();
                    settingValue.DeclarationCategoriesById = declarationCategoriesByDeclarationSetId.GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationCategory>();
                    await UpdateDetailRows(row, settingValue.DeclarationSetId, settingValue.AlternativeSetId,
                        settingValue.DeclarationIngredientsById, settingValue.DeclarationCategoriesById);
                }
                // Listed components not yet present that are also composition components. For
                // example, with the list [10, 20, 30], combination 30 holding [31, 32], existing
                // entries [10, 31, 40] and 20 among CompositionComponentIds: 40 is deleted, 31
                // survives, and 20 is added.
                var addedLayoutComponentIds = listOfIngredientSettingsData.LayoutComponentIdsByLabelDefinitionId[settingValue.LabelDefinitionId]
                    .Where(lyc => !layoutComponentsPresentInSettingValue.Contains(lyc) && listOfIngredientSettingsData.CompositionComponentIds.Contains(lyc)).ToHashSet();
                if (!compositionComponentsByCombinationIdInLabelDefinition.IsNullOrEmpty())
                {
                    foreach (var combiLayout in compositionComponentsByCombinationIdInLabelDefinition)
                    {
                        var layoutComponentIdsInCombination = listOfIngredientSettingsData.CompositionComponentIdByCombinationId.GetValueForKey(combiLayout);
                        // Combination members are added when missing from both the set and the
                        // original entries; in the example above this adds 32 but not 31.
                        addedLayoutComponentIds.AddRange(layoutComponentIdsInCombination.Where(x=>!addedLayoutComponentIds.Contains(x) && !layoutComponentsPresentInSettingValue.Contains(x)));
                    }
                }                  
                // New entries are created after the update loop, so they are hydrated once by
                // CreateDetailRows and never re-hydrated in the same call.
                foreach (var layoutComponentId in addedLayoutComponentIds)
                {
                    var newLabelingComponentSettingsIngredientDetailsValue =
                        new LabelingComponentSettingsIngredientDetailsValue
                        {
                            LayoutComponentId = layoutComponentId,
                            Settings = await GetOrCreateSettings(settingValue.LabelDefinitionId, settingValue.DeclarationSetId, settingValue.AlternativeSetId, layoutComponentId)
                        };
                    settingValue.DeclarationIngredientsById = declarationIngredientsByDeclarationSetId.GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationIngredient>();
                    settingValue.DeclarationCategoriesById = declarationCategoriesByDeclarationSetId.GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationCategory>();
                    newLabelingComponentSettingsIngredientDetailsValue.Details = await CreateDetailRows(settingValue.DeclarationSetId, settingValue.AlternativeSetId, newLabelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName, layoutComponentId, settingValue.DeclarationIngredientsById, settingValue.DeclarationCategoriesById);
                    settingValue.Collection.Add(newLabelingComponentSettingsIngredientDetailsValue);
                }
            }
        }
        // Removal waits until after the foreach, because changing a List while enumerating it
        // throws.
        settingValuesToRemove.ForEach(sv =>
        {
            _mainRecipe.ListIngredientsSettings.Remove(sv);
        });


    }

    /// <summary>
    /// Refreshes an existing entry's detail rows in place rather than rebuilding them. DetailRows
    /// must be non-null, as the caller ensures.
    /// </summary>
    private async Task UpdateDetailRows(LabelingComponentSettingsIngredientDetailsValue labelingComponentSettingsIngredientDetailsValue, int declarationSetId, int? alternativeSetId, Dictionary<int, DeclarationIngredient> declarationIngredientsById, Dictionary<int, DeclarationCategory> declarationCategoriesById)
    {
        // Clears the four computed values on every row, so the hydration that follows, run with
        // isUpdate true, can refill them on the same row objects.
        labelingComponentSettingsIngredientDetailsValue.Details.DetailRows.ForEach(x =>
        {
            x.Value = null;
            x.NonHydratedValue = null;
            x.NonWaterHydratedValue = null;
            x.NonWaterValue = null;
        });
        var declareAs = labelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName;
        // Uses the entry's stored split category and declare-as name, so user changes to the
        // settings are respected.
        var splitCategory = labelingComponentSettingsIngredientDetailsValue.Settings.SplitCategory;
        await HydrateDeclarationRows(
            labelingComponentSettingsIngredientDetailsValue.Details.DetailRows,
            declarationSetId,
            labelingComponentSettingsIngredientDetailsValue.LayoutComponentId,
            alternativeSetId,
            true,
            declareAs,
            splitCategory,
            declarationIngredientsById,
            declarationCategoriesById,
            _mainRecipe.FormulaRelatedData.FormulaCache.IngredientsById);
    }

    /// <summary>
    /// Returns the stored settings for the four ids when present; otherwise builds defaults from
    /// the layout component's DeclareAs, SplitCategory and UseForOptimization.
    /// </summary>
    private async Task<LabelingComponentSettings> GetOrCreateSettings(int labelDefinitionId, int declarationSetId, int? alternativeSetId, int layoutComponentId)
    {
        var settings = _mainRecipe.ListIngredientsSettings
            .GetLabelingComponentSettingsIngredientDetailsValue(labelDefinitionId, declarationSetId, alternativeSetId, layoutComponentId)?.Settings;
        if (settings == null)
        {
            var layoutComponent = _mainRecipe.FormulaRelatedData.LayoutComponentsById.GetValueForKey(layoutComponentId);
            if (layoutComponent == null)
            {
                layoutComponent = await _businessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentId, true);   
            }
            // The new settings are not stored here; they reach the recipe only when the caller
            // adds the entry holding them.
            return new LabelingComponentSettings(
                layoutComponent.LayoutSettingsComposition.DeclareAs,
                layoutComponent.LayoutSettingsComposition.SplitCategory,
                layoutComponent.LayoutSettingsComposition.UseForOptimization);
        }
        return settings;
    }

    /// <summary>
    /// Resolves the declaration set and layout component, first from the recipe's formula data and
    /// then from the domain object cache, and lets DeclarationRowsBuilder fill rows in place.
    /// Returns the layout component's QUID rule.
    /// </summary>
    public async Task<string> HydrateDeclarationRows(
        List<LabelingListOfIngredientDetailRow> rows,
        int declarationSetId,
        int layoutComponentId,
        int? alternativeSetId,
        bool isUpdate,
        string declareAs,
        bool splitCategory,
        Dictionary<int, DeclarationIngredient> declIngredients,
        Dictionary<int, DeclarationCategory> declCategories,
        Dictionary<int, Ingredient>? ingredientsById,
        bool determineMaterials = false)
    {
        var declarationSet = _mainRecipe.FormulaRelatedData.DeclarationSetsById.GetValueForKey(declarationSetId);
        if (declarationSet == null)
        {
            declarationSet = await _businessServices.DomainObjectCache.Cache<DeclarationSet>(declarationSetId, true);
        }
        var layoutComponent = _mainRecipe.FormulaRelatedData.LayoutComponentsById.GetValueForKey(layoutComponentId);
        if (layoutComponent == null)
        {
            layoutComponent = await _businessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentId, true);
        }
        // Mutates the passed rows list; the callers here rely on this, since they keep their own
        // list reference.
        DeclarationRowsBuilder.HydrateDeclarationRows(
            _mainRecipe,
            rows,
            declarationSet,
            alternativeSetId,
            isUpdate,
            declareAs,
            splitCategory,
            layoutComponent.LayoutSettingsComposition.QuidRule,
            declIngredients,
            declCategories,
            ingredientsById,
            determineMaterials);
        // Callers in this class ignore the returned rule.
        return layoutComponent.LayoutSettingsComposition.QuidRule;
    }


}
