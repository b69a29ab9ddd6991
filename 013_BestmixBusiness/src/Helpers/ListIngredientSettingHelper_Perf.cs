/*
 * Keeps a product's list-of-ingredients label settings in step with the label tree view and the
 * current declaration data. ExtendListIngredientSettingBlob groups tree rows by label definition,
 * declaration set and alternative set, and drops stored settings whose triple no longer appears in
 * the tree. It then adds a setting for each new parent row. UpdateListOfIngredientSettingValues
 * prunes, rehydrates and extends the per-component entries of the existing settings. Every detail
 * row is built by HydrateDeclarationRows, which resolves declaration sets and layout components
 * from the product first and from the DeclarationDataArg second.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Reporting.Helpers;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Every method reads or mutates the Product passed in, chiefly Product.ListIngredientsSettings, so
/// one instance works on one product's settings.
/// </summary>
public class ListIngredientSettingHelper_Perf(Product product)
{
    private Product Product { get; set; } = product;

    /// <summary>
    /// Builds fresh detail rows for one layout component, hydrating with isUpdate false into an
    /// empty list. The result is not scaled back to a hundred.
    /// </summary>
    LabelingListOfIngredientsDetails CreateDetailRows(
        DeclarationDataArg declarationDataArg,
        int declarationSetId,
        int? alternativeSetId,
        string declareAs,
        int layoutComponentId)
    {
        List<LabelingListOfIngredientDetailRow> declarationRows = new();

        // The layout component is looked up in the product's formula data and, if absent there,
        // among the composition components of the declaration data. An id missing from both leaves
        // null and the next line throws.
        LayoutComponent? layoutComponent =
            Product.FormulaRelatedData.LayoutComponentsById.GetValueForKey(layoutComponentId);

        layoutComponent ??= declarationDataArg.LayoutComponentsCompositionById.GetValueForKey(layoutComponentId);

        // Category splitting comes from the layout component's composition settings here, whereas
        // UpdateDetailRows takes it from the stored LabelingComponentSettings.
        bool isCategoryVisible = layoutComponent.LayoutSettingsComposition.SplitCategory;

        HydrateDeclarationRows(declarationDataArg, declarationRows, declarationSetId, layoutComponentId,
            alternativeSetId, false, declareAs, isCategoryVisible, Product.FormulaRelatedData.FormulaCache.IngredientsById);

        return new LabelingListOfIngredientsDetails { RecalculateToHundred = false, DetailRows = declarationRows };
    }

    /// <summary>
    /// Turns one parent tree row and its child rows into a new stored setting, with one entry per
    /// child that carries settings and freshly built detail rows.
    /// </summary>
    ListIngredientsSettingValue AddNewListIngredientBlobValue(DeclarationDataArg declarationDataArg,
        KeyValuePair<ListIngredientsSettingsLabelDefinitionTreeViewRow,
            List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> childRowsByParentRow)
    {
        List<LabelingComponentSettingsIngredientDetailsValue> labelingComponentSettingsIngredientDetailsValue = new();

        // Both lookups are keyed by the parent's declaration set and fall back to empty
        // dictionaries when that set has no ingredients or categories. ToDictionary throws if two
        // items share an Id.
        Dictionary<int, DeclarationIngredient> declarationIngredientsById =
            declarationDataArg.DeclarationIngredientsByDeclarationSetId
                .GetValueForKey(childRowsByParentRow.Key.DeclarationSetId!.Value)
                ?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationIngredient>();

        Dictionary<int, DeclarationCategory> declarationCategoriesById =
            declarationDataArg.DeclarationCategoriesByDeclarationSetId
                .GetValueForKey(childRowsByParentRow.Key.DeclarationSetId!.Value)
                ?.ToDictionary(x => x.Id) ?? new Dictionary<int, DeclarationCategory>();

        // Child rows come from the same group as the parent, so their label definition,
        // declaration set and alternative set equal the parent's key.
        foreach (ListIngredientsSettingsLabelDefinitionTreeViewRow childRow in childRowsByParentRow.Value)
        {
            LabelingComponentSettingsIngredientDetailsValue newValue = new()
            {
                LayoutComponentId = childRow.LayoutComponentId!.Value,
                Settings = GetOrCreateSettings(declarationDataArg, childRow.LabelDefinitionId!.Value,
                    childRow.DeclarationSetId!.Value, childRow.AlternativeSetId, childRow.LayoutComponentId!.Value),
            };

            // Details are built after Settings are assigned because the declare-as name passed in
            // is read from those settings.
            newValue.Details = CreateDetailRows(declarationDataArg, childRow.DeclarationSetId!.Value,
                childRow.AlternativeSetId, newValue.Settings.LabelingDeclareAsName,
                childRow.LayoutComponentId!.Value);

            labelingComponentSettingsIngredientDetailsValue.Add(newValue);
        }

        return new ListIngredientsSettingValue
        {
            LabelDefinitionId = childRowsByParentRow.Key.LabelDefinitionId!.Value,
            DeclarationSetId = childRowsByParentRow.Key.DeclarationSetId!.Value,
            AlternativeSetId = childRowsByParentRow.Key.AlternativeSetId!,
            Collection = labelingComponentSettingsIngredientDetailsValue, DeclarationIngredientsById = declarationIngredientsById,
            DeclarationCategoriesById = declarationCategoriesById
         };
    }

    /// <summary>
    /// Entry point after the tree view changes. It prunes stored settings whose key triple is no
    /// longer in the tree, then hands each group's parent and children to
    /// AddNewListIngredientSettings. Every row must have LabelDefinitionId and DeclarationSetId
    /// set, or the null-forgiving Value access throws.
    /// </summary>
    public void ExtendListIngredientSettingBlob(List<ListIngredientsSettingsLabelDefinitionTreeViewRow> treeViewRows,
        DeclarationDataArg declarationDataArg)
    {
        //key definizione label
        IEnumerable<IGrouping<(int LabelDefinitionId, int DeclarationSetId, int? AlternativeSetId), ListIngredientsSettingsLabelDefinitionTreeViewRow>> parentChildrenDictionary =
            treeViewRows.GroupBy(tvr => (tvr.LabelDefinitionId!.Value, tvr.DeclarationSetId!.Value,
                tvr.AlternativeSetId));

        // Maps each group's parent row, meaning its first non-child row, to that group's child
        // rows. Only groups with at least one child are added.
        Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>
            parentChildrenCollectionDictionary = new();

        foreach (IGrouping<(int LabelDefinitionId, int DeclarationSetId, int? AlternativeSetId), ListIngredientsSettingsLabelDefinitionTreeViewRow> parentRow in
                 parentChildrenDictionary)
        {
            // A group with no child nodes is skipped completely: it removes nothing and adds
            // nothing.
            List<ListIngredientsSettingsLabelDefinitionTreeViewRow>
                childrenCollection = parentRow.Where(g => g.IsChildNode).ToList();

            if (!childrenCollection.IsNullOrEmpty())
            {
                // Both lists are built from all stored settings and all tree rows, not only the
                // current group, so the difference is the same for every group.
                var presentBlobEntries = Product.ListIngredientsSettings
                    .Select(lis => (lis.LabelDefinitionId, lis.DeclarationSetId, lis.AlternativeSetId)).ToList();

                var treeViewStateEntries = treeViewRows.Select(x =>
                    (x.LabelDefinitionId!.Value, x.DeclarationSetId!.Value, x.AlternativeSetId)).ToList();

                RecipeLabelSelectionRowsUnicityComparer comparer = new();
                // Stored triples absent from the tree, compared with
                // RecipeLabelSelectionRowsUnicityComparer. For example, stored (1,7,null) and
                // (1,8,null) against tree rows with (1,8,null) leave (1,7,null), whose setting is
                // then removed.
                List<(int LabelDefinitionId, int DeclarationSetId, int? AlternativeSetId)>
                    differenceRows =
                        presentBlobEntries
                            .Except(treeViewStateEntries, comparer)
                            .ToList();

                if (differenceRows.Count > 0)
                {
                    //se è stata cambiata la dichiarazione  
                    differenceRows.ForEach(x =>
                    {
                        // Removes every stored setting matching the missing triple, so settings
                        // left for a declaration set that was switched away from do not remain
                        // next to the new one.
                        Product.ListIngredientsSettings.RemoveAll(lis => comparer.UnicityPropertiesMatch(lis, x));
                    });
                }

                // Collected here and applied in one batch after the loop.
                parentChildrenCollectionDictionary.Add(
                    parentRow.FirstOrDefault(g => g.IsChildNode == false)!,
                    [..childrenCollection]);
            }
        }

        AddNewListIngredientSettings(parentChildrenCollectionDictionary, declarationDataArg);
    }

    /// <summary>
    /// Adds settings only for parent keys that have none stored yet. Existing settings are left
    /// untouched here and are refreshed by UpdateListOfIngredientSettingValues.
    /// </summary>
    void AddNewListIngredientSettings(
        Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow,
            List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> parentChildrenCollectionDictionary,
        DeclarationDataArg declarationDataArg)
    {
        List<ListIngredientsSettingValue> labelingComponentSettingsIngredientDetailsValue = new();

        foreach (KeyValuePair<ListIngredientsSettingsLabelDefinitionTreeViewRow,
                     List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> childRowsByParentRow in
                 parentChildrenCollectionDictionary)
        {
            // A throwaway value built only to obtain the DomainKey that GetByDomainKey matches
            // against.
            ListIngredientsSettingValue existingSetting = new()
            {
                LabelDefinitionId = childRowsByParentRow.Key.LabelDefinitionId!.Value,
                DeclarationSetId = childRowsByParentRow.Key.DeclarationSetId!.Value,
                AlternativeSetId = childRowsByParentRow.Key.AlternativeSetId
            };

            string existingSettingDomainKey = existingSetting.DomainKey;

            bool existsListOfIngredientsSetting =
                Product.ListIngredientsSettings.GetByDomainKey(existingSettingDomainKey) != null;

            // When a setting for the parent key already exists, no children are added to it here,
            // even if some of them are new.
            if (!existsListOfIngredientsSetting)
            {
                //non esistono alcuni children di un genitore oppure il genitore non esiste
                labelingComponentSettingsIngredientDetailsValue.Add(
                    AddNewListIngredientBlobValue(declarationDataArg, childRowsByParentRow));
            }
        }

        // Added after the loop, so the lookups above see only the settings that existed before
        // this call.
        Product.ListIngredientsSettings.AddRange(labelingComponentSettingsIngredientDetailsValue);
    }

    //ListIngredientsSettingValue
    public void UpdateListOfIngredientSettingValues(
        DeclarationDataArg declarationDataArg)
    {
        // For every stored setting whose label definition is in the declaration data, it removes
        // entries for layout components no longer on the label and rehydrates the remaining rows.
        // It then appends entries for missing composition components and their combination
        // entries. Settings for other label definitions are left as they are.
        Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId =
            declarationDataArg.DeclarationIngredientsByDeclarationSetId;

        Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId =
            declarationDataArg.DeclarationCategoriesByDeclarationSetId;

        foreach (ListIngredientsSettingValue settingValue in Product.ListIngredientsSettings)
        {
            if (declarationDataArg.LayoutComponentIdsByLabelDefinitionId.ContainsKey(settingValue.LabelDefinitionId))
            {
                // Captured before any removal, so it also serves as the "already present" set when
                // additions are chosen below.
                List<int> layoutComponentsPresentInSettingValue = settingValue.Collection
                    .Select(c => c.LayoutComponentId).ToList();

                // Entries whose component is not directly on the label are candidates for
                // deletion. For example, label components [10,20] against stored [10,21,30] give
                // [21,30].
                List<int> deletedLayoutComponentsIds = layoutComponentsPresentInSettingValue
                    .Where(lc => !declarationDataArg
                        .LayoutComponentIdsByLabelDefinitionId[settingValue.LabelDefinitionId].Contains(lc)).ToList();

                // Label components that are combinations with their own entry components, such as
                // 20 with entries [21,22].
                List<int> compositionLayoutComponentIds = declarationDataArg
                    .LayoutComponentIdsByLabelDefinitionId[settingValue.LabelDefinitionId]
                    .Where(lc => declarationDataArg.CompositionComponentIdByCombinationId.ContainsKey(lc))
                    .ToList();

                if (!compositionLayoutComponentIds.IsNullOrEmpty())
                {
                    foreach (int combinationComponentId in compositionLayoutComponentIds)
                    {
                        List<int> entryComponentIds = declarationDataArg
                            .CompositionComponentIdByCombinationId.GetValueForKey(combinationComponentId)!;
                        // Entry components of a combination on the label are kept even though the
                        // label does not list them, so in the example 21 survives and only 30 is
                        // removed.
                        entryComponentIds.ForEach(x => deletedLayoutComponentsIds.Remove(x));
                    }
                }

                // Removes the stale entries before rehydrating, so no work is spent on rows about
                // to disappear.
                settingValue.Collection.RemoveAll(svc => deletedLayoutComponentsIds.Contains(svc.LayoutComponentId));

                // Entries without detail rows are skipped. The dictionaries are reassigned on each
                // pass with the same value, so the result equals a single assignment.
                foreach (LabelingComponentSettingsIngredientDetailsValue labelingComponentSettingsIngredientDetailsValue
                         in settingValue.Collection.Where(sv => sv.Details.DetailRows != null))
                {
                    settingValue.DeclarationIngredientsById = declarationIngredientsByDeclarationSetId
                        .GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ??
                                                              new Dictionary<int, DeclarationIngredient>();

                    settingValue.DeclarationCategoriesById = declarationCategoriesByDeclarationSetId
                        .GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ??
                                                             new Dictionary<int, DeclarationCategory>();

                    UpdateDetailRows(declarationDataArg, labelingComponentSettingsIngredientDetailsValue,
                        settingValue.DeclarationSetId, settingValue.AlternativeSetId);
                }

                // New candidates must be on the label, not yet present, and in
                // CompositionComponentIds. In the example, 20 is added if it appears in
                // CompositionComponentIds.
                HashSet<int> addedLayoutComponentIds = declarationDataArg.LayoutComponentIdsByLabelDefinitionId[
                        settingValue.LabelDefinitionId]
                    .Where(lyc => !layoutComponentsPresentInSettingValue.Contains(lyc) &&
                                  declarationDataArg.CompositionComponentIds.Contains(lyc))
                    .ToHashSet();

                // Adds a combination's entry components that are not already present. In the
                // example 22 is added, while 21 is not because it was already stored.
                if (!compositionLayoutComponentIds.IsNullOrEmpty())
                {
                    foreach (int combinationComponentId in compositionLayoutComponentIds)
                    {
                        List<int> entryComponentIds = declarationDataArg
                            .CompositionComponentIdByCombinationId.GetValueForKey(combinationComponentId)!;
                        addedLayoutComponentIds.AddRange(entryComponentIds.Where(x =>
                            !addedLayoutComponentIds.Contains(x) && !layoutComponentsPresentInSettingValue.Contains(x)));
                    }
                    //^addiziona le miscele da recuperare se non sono nella lista del setting
                }

                // Each added component gets settings and details built like a new blob entry, and
                // the setting's declaration dictionaries are refreshed for it.
                foreach (int layoutComponentId in
                         addedLayoutComponentIds)
                {
                    LabelingComponentSettingsIngredientDetailsValue
                        labelingComponentSettingsIngredientDetailsValue = new()
                        { LayoutComponentId = layoutComponentId };

                    labelingComponentSettingsIngredientDetailsValue.Settings = GetOrCreateSettings(declarationDataArg,
                        settingValue.LabelDefinitionId, settingValue.DeclarationSetId, settingValue.AlternativeSetId,
                        layoutComponentId);

                    settingValue.DeclarationIngredientsById = declarationIngredientsByDeclarationSetId
                        .GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ??
                                                              new Dictionary<int, DeclarationIngredient>();

                    settingValue.DeclarationCategoriesById = declarationCategoriesByDeclarationSetId
                        .GetValueForKey(settingValue.DeclarationSetId)?.ToDictionary(x => x.Id) ??
                                                             new Dictionary<int, DeclarationCategory>();

                    labelingComponentSettingsIngredientDetailsValue.Details = CreateDetailRows(declarationDataArg,
                        settingValue.DeclarationSetId, settingValue.AlternativeSetId,
                        labelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName,
                        layoutComponentId);

                    // The entry is appended after the enumeration over Collection above has
                    // finished.
                    settingValue.Collection.Add(labelingComponentSettingsIngredientDetailsValue);
                }
            }
        }
    }

    /// <summary>
    /// Clears the four computed amounts on every existing row and then rehydrates the same rows
    /// with isUpdate true, so values from the previous declaration data cannot survive.
    /// </summary>
    void UpdateDetailRows(DeclarationDataArg declarationDataArg,
        LabelingComponentSettingsIngredientDetailsValue labelingComponentSettingsIngredientDetailsValue,
        int declarationSetId, int? alternativeSetId)
    {
        labelingComponentSettingsIngredientDetailsValue.Details.DetailRows.ForEach(x =>
        {
            x.Value = null;
            x.NonHydratedValue = null;
            x.NonWaterHydratedValue = null;
            x.NonWaterValue = null;
        });

        // Uses the stored settings, which may have been edited, rather than the layout component
        // defaults that CreateDetailRows uses.
        string declareAs = labelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName;
        bool splitCategory = labelingComponentSettingsIngredientDetailsValue.Settings.SplitCategory;

        HydrateDeclarationRows(declarationDataArg,
            labelingComponentSettingsIngredientDetailsValue.Details.DetailRows, declarationSetId,
            labelingComponentSettingsIngredientDetailsValue.LayoutComponentId, alternativeSetId,
            true, declareAs, splitCategory, this.Product.FormulaRelatedData.FormulaCache.IngredientsById);
    }

    /// <summary>
    /// Returns the settings of an already stored entry for this exact key and layout component when
    /// there is one. Otherwise it derives new settings from the layout component's composition
    /// settings.
    /// </summary>
    LabelingComponentSettings GetOrCreateSettings(DeclarationDataArg declarationDataArg,
        int labelDefinitionId,
        int declarationSetId,
        int? alternativeSetId,
        int layoutComponentId)
    {
        LabelingComponentSettings? settings = this.Product.ListIngredientsSettings
            .GetLabelingComponentSettingsIngredientDetailsValue(labelDefinitionId, declarationSetId,
                alternativeSetId, layoutComponentId)?.Settings;

        if (settings != null)
        {
            return settings;
        }

        // Same lookup order as CreateDetailRows: product formula data first, then the declaration
        // data's composition components.
        LayoutComponent? layoutComponent =
            Product.FormulaRelatedData.LayoutComponentsById.GetValueForKey(layoutComponentId);

        layoutComponent ??= declarationDataArg.LayoutComponentsCompositionById.GetValueForKey(layoutComponentId);

        string declareAs = layoutComponent.LayoutSettingsComposition.DeclareAs;
        bool splitCategory = layoutComponent.LayoutSettingsComposition.SplitCategory;
        // The component's UseForOptimization flag is passed as the third argument,
        // nonWaterMaterialsSeparator.
        bool nonWaterMaterialsSeparator = layoutComponent.LayoutSettingsComposition.UseForOptimization;

        return new LabelingComponentSettings(declareAs, splitCategory, nonWaterMaterialsSeparator);
    }

    /// <summary>
    /// Gathers the declaration set, layout component, ingredients and categories, then delegates
    /// the row work to DeclarationRowsBuilder. It returns the layout component's QUID rule so
    /// callers can reuse it. The layout component id must resolve in the product or in the
    /// declaration data, since its composition settings are dereferenced.
    /// </summary>
    public string HydrateDeclarationRows(DeclarationDataArg declarationDataArg,
        List<LabelingListOfIngredientDetailRow> rows, int declarationSetId, int layoutComponentId,
        int? alternativeSetId, bool isUpdate, string declareAs, bool splitCategory,
        Dictionary<int, Ingredient> ingredientsById, bool determineMaterials = false)
    {
        // The declaration set is taken from the product's formula data and from the declaration
        // data only when the product lacks it. A set found in neither is passed on as null.
        DeclarationSet? declarationSet =
            Product.FormulaRelatedData.DeclarationSetsById.GetValueForKey(declarationSetId);

        declarationSet ??= declarationDataArg.DeclarationSetsById.GetValueForKey(declarationSetId);

        LayoutComponent? layoutComponent =
            Product.FormulaRelatedData.LayoutComponentsById.GetValueForKey(layoutComponentId);

        layoutComponent ??= declarationDataArg.LayoutComponentsCompositionById.GetValueForKey(layoutComponentId);

        // Missing ingredient or category lists become empty lists, so the dictionaries built below
        // are empty rather than null. Duplicate Ids make ToDictionary throw.
        List<DeclarationIngredient> declarationIngredients =
            declarationDataArg.DeclarationIngredientsByDeclarationSetId.GetValueForKey(declarationSetId) ?? new();

        List<DeclarationCategory> declarationCategories =
            declarationDataArg.DeclarationCategoriesByDeclarationSetId.GetValueForKey(declarationSetId) ?? new();

        DeclarationRowsBuilder.HydrateDeclarationRows(this.Product, rows,
            declarationSet,
            alternativeSetId, isUpdate, declareAs, splitCategory, layoutComponent.LayoutSettingsComposition.QuidRule,
            declarationIngredients.ToDictionary(x => x.Id),
            declarationCategories.ToDictionary(x => x.Id), ingredientsById, determineMaterials);

        return layoutComponent.LayoutSettingsComposition.QuidRule;
    }
}
