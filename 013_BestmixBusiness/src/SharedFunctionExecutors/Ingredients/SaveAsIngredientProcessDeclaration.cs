/*
 * Saves a recipe's declaration onto an ingredient as flat declaration values, building one batch
 * for each pair of setting row and detail rows sent by the caller. Lookup data for all requested
 * declaration sets and layout components is fetched once. For each pair, the detail rows are
 * cleared and rehydrated from the recipe, walked as a tree from their roots, and reduced to leaf
 * values merged by key. Each batch then gets keys that continue after the highest existing key,
 * default categories where its set asks for them, and is appended sorted by percentage, largest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;


namespace Bestmix.Business.SharedFunctionExecutors.Ingredients;

[ExecutesSharedFunction("SaveAsIngredientProcessDeclaration", false)]
public class SaveAsIngredientProcessDeclaration : BestmixSharedFunctionExecutor<Ingredient>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Each pair couples a setting row (declaration set, layout component, alternative set)
        // with the detail rows and labeling settings to save.
        var arg = args.Json.FromJson<SaveAsIngredientProcessDeclarationArg>();

        var allDeclarationSetIds = arg.IngredientDeclarationPairs.Select(x => x.SettingRow.DeclarationSetId).ToList();
        var layoutComponentIds = arg.IngredientDeclarationPairs.Select(x => x.SettingRow.LayoutComponentId).ToList();
        // A single call gathers declaration sets, their ingredients and categories, and layout
        // component settings for every pair up front; a fresh Recipe instance serves as the entity
        // for that call.
        var cacheObject =
            (await ExecuteFunction(ApiFunction.GetDeclarationDataForSaveAsIngredientDeclaration, new Recipe(),
                    new GetDeclarationDataForSaveAsIngredientDeclarationArg(allDeclarationSetIds, layoutComponentIds)))
            .Result.Json.FromJson<GetDeclarationDataForSaveAsIngredientDeclarationResult>();

        // When updating an existing ingredient, values for the sets being saved are replaced, but
        // values with a declaration method and values of other sets are kept; product sources are
        // cleared on every update.
        if (!arg.IsNewIngredient)
        {
            Entity.Declaration.RemoveAll(x => x is { DeclarationMethodId: null } && allDeclarationSetIds.Contains(x.DeclarationSetId));
            Entity.ProductSources.Clear();
        }
        
        foreach (var kvpair in arg.IngredientDeclarationPairs)
        {
            
            var details = kvpair.DeclarationDetails.Details.DetailRows;
            
            // Values are wiped so that only rows the hydration fills in carry a value; rows left
            // null are skipped by the walk below.
            details.ForEach(x => x.Value = null);
            var declarationIngredientsById = cacheObject.DeclarationIngredientsByDeclarationSetId.GetValueForKey(kvpair.SettingRow.DeclarationSetId)
                ?.ToDictionary(x => x.Id);
            var declarationCategoriesById = cacheObject.DeclarationCategoriesByDeclarationSetId.GetValueForKey(kvpair.SettingRow.DeclarationSetId)
                ?.ToDictionary(x => x.Id);
            // Rebuilds the row values from the sent recipe using the set, alternative set,
            // labeling options, QUID rule and lookups; the ingredient and category lookups stay
            // null when the cache has no entry for this set.
            DeclarationRowsBuilder.HydrateDeclarationRows(arg.Recipe, details, cacheObject.DeclarationSetsById.GetValueForKey(kvpair.SettingRow.DeclarationSetId), kvpair.SettingRow.AlternativeSetId,
                true, kvpair.DeclarationDetails.Settings.LabelingDeclareAsName, kvpair.DeclarationDetails.Settings.SplitCategory,
                cacheObject.LayoutComponentSettingByLayoutComponentId.GetValueForKey(kvpair.SettingRow.LayoutComponentId).QuidRuleName, declarationIngredientsById, declarationCategoriesById, arg.Recipe.FormulaRelatedData.FormulaCache.IngredientsById, false);
            
            // Collects this pair's leaf values keyed by functional domain key, so that repeated
            // ingredients merge into one entry.
            var ingredientDeclarationValuesByKey = new Dictionary<string, IngredientDeclarationValue>();

            var amountSettingName =
                cacheObject.LayoutComponentSettingByLayoutComponentId.GetValueForKey(kvpair.SettingRow.LayoutComponentId)
                    .AmountSetting;
            
            var declarationSetId = kvpair.SettingRow.DeclarationSetId;
            // The walk starts at root rows and finds children only among rows with a value, so a
            // child left null is never visited, and neither are its descendants.
            CalculateIngredientDeclarationValuesRecursive(declarationSetId, details.Where(x =>x.Parent==null && x.Value.HasValue),
                details.Where(x => x.Value.HasValue), ingredientDeclarationValuesByKey, null, amountSettingName);
            // Keys continue after the largest key already on the entity, or start at 1 when it has
            // no values; each batch is added before the next pair runs, so later batches number on
            // from earlier ones. For example, an existing maximum of 7 and three new values give
            // keys 8, 9 and 10.
            var key = Entity.Declaration.Max(x => (int?)x.Key) ?? 0;
            foreach (var ingredientDeclarationValue in ingredientDeclarationValuesByKey.Values)
            {
                key++;
                ingredientDeclarationValue.Key = key;
            }
            var ingredientDeclarationValues = ingredientDeclarationValuesByKey.Values;
            
            // Every value in this batch shares one declaration set, which is why the helper can
            // read the set's setting from the first value.
            DetermineDefaultCategory(ingredientDeclarationValues);

            // Descending order puts values with a null percentage last, because null compares
            // below any number.
            Entity.Declaration.AddRange(ingredientDeclarationValues.OrderByDescending(x => x.Percentage));
        }

        await Task.CompletedTask;
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Turns a tree of detail rows into leaf declaration values, passing down the id of the nearest
    /// category or declaration ingredient ancestor as the default category. Rows of any other type,
    /// and everything beneath them, are ignored.
    /// </summary>
    public static void CalculateIngredientDeclarationValuesRecursive(int declarationSetId,
        IEnumerable<LabelingListOfIngredientDetailRow> labelingListOfIngredientDetailRows, IEnumerable<LabelingListOfIngredientDetailRow> allDetailRows,
        Dictionary<string, IngredientDeclarationValue> ingredientDeclarationValuesByKey, int? declarationCategoryId, string amountSettingName)
    {
        foreach (var labelingListOfIngredientDetailRow in labelingListOfIngredientDetailRows)
        {
            if (labelingListOfIngredientDetailRow.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name)
            {
                var childRows = GetChildRows(allDetailRows, labelingListOfIngredientDetailRow);
                CalculateIngredientDeclarationValuesRecursive(declarationSetId, childRows,
                    allDetailRows, ingredientDeclarationValuesByKey, labelingListOfIngredientDetailRow.MaterialId,
                    amountSettingName);
            }
            else if (labelingListOfIngredientDetailRow.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name)
            {
                // The percentage is taken according to the layout's amount setting; allergen,
                // origin and addenda ids are wrapped as id collections of their domain types.
                var ingredientDeclarationValue = new IngredientDeclarationValue
                {
                    DeclarationSetId = declarationSetId, DeclarationIngredientId = labelingListOfIngredientDetailRow.MaterialId,
                    Percentage = GetRelevantValue(labelingListOfIngredientDetailRow, amountSettingName),
                    DefaultCategoryId = declarationCategoryId, ProcessingAid = labelingListOfIngredientDetailRow.ProcessingAid,
                    Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen.Name, labelingListOfIngredientDetailRow.AllergenIds),
                    Origins = new EntityIdBlobCollection(BestmixDomainType.Origin.Name, labelingListOfIngredientDetailRow.OriginIds),
                    Addenda = new EntityIdBlobCollection(BestmixDomainType.Library.Name, labelingListOfIngredientDetailRow.AddendaIds),
                    ParameterDeclarationValues = labelingListOfIngredientDetailRow.ParameterDeclarationValues
                };

                var childRows = GetChildRows(allDetailRows, labelingListOfIngredientDetailRow);

                // Only rows without valued children become values; a declaration ingredient that
                // has children is represented by its descendants' values instead.
                if (childRows.IsNullOrEmpty())
                {
                    // Rows that share a functional domain key are merged rather than duplicated:
                    // percentages add up (12.5 and 7.5 give 20, and a null on either side gives
                    // null), id sets are unioned, and parameter values are merged by the builder.
                    if (!ingredientDeclarationValuesByKey.TryGetValue(ingredientDeclarationValue.FunctionalDomainKey,
                            out var existingIngredientDeclarationValue))
                    {
                        ingredientDeclarationValuesByKey.Add(ingredientDeclarationValue.FunctionalDomainKey, ingredientDeclarationValue);
                    }
                    else
                    {
                        existingIngredientDeclarationValue.Percentage += ingredientDeclarationValue.Percentage;
                        existingIngredientDeclarationValue.Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen.Name,
                            labelingListOfIngredientDetailRow.AllergenIds.Union(existingIngredientDeclarationValue.Allergens.EntityIds));
                        existingIngredientDeclarationValue.Origins = new EntityIdBlobCollection(BestmixDomainType.Origin.Name, labelingListOfIngredientDetailRow.OriginIds.Union(existingIngredientDeclarationValue.Origins.EntityIds));
                        existingIngredientDeclarationValue.Addenda = new EntityIdBlobCollection(BestmixDomainType.Library.Name, labelingListOfIngredientDetailRow.AddendaIds.Union(existingIngredientDeclarationValue.Addenda.EntityIds));
                        existingIngredientDeclarationValue.ParameterDeclarationValues = DeclarationRowsBuilder.MergeParameterDeclarationValues(
                            existingIngredientDeclarationValue.ParameterDeclarationValues,
                            labelingListOfIngredientDetailRow.ParameterDeclarationValues);
                    }
                }

                // Children of a declaration ingredient get that ingredient's id as their default
                // category instead of the one inherited from above.
                CalculateIngredientDeclarationValuesRecursive(declarationSetId,
                    childRows,
                    allDetailRows,
                    ingredientDeclarationValuesByKey, labelingListOfIngredientDetailRow.MaterialId, amountSettingName);
            }
            else if (labelingListOfIngredientDetailRow.IsCompositionRow)
            {

                // Composition rows use their visual material id as the declaration ingredient, so
                // that id must be set. They pass the inherited default category on unchanged and
                // carry no allergen, origin or addenda collections of their own.
                var ingredientDeclarationValue = new IngredientDeclarationValue
                {
                    DeclarationSetId = declarationSetId, DeclarationIngredientId = labelingListOfIngredientDetailRow.VisualMaterialId!.Value,
                    Percentage = GetRelevantValue(labelingListOfIngredientDetailRow, amountSettingName),
                    DefaultCategoryId = declarationCategoryId, ProcessingAid = labelingListOfIngredientDetailRow.ProcessingAid
                };

                var childRows = GetChildRows(allDetailRows, labelingListOfIngredientDetailRow);

                if (childRows.IsNullOrEmpty())
                {
                    if (!ingredientDeclarationValuesByKey.TryGetValue(ingredientDeclarationValue.FunctionalDomainKey,
                            out var existingIngredientDeclarationValue))
                    {
                        ingredientDeclarationValuesByKey.Add(ingredientDeclarationValue.FunctionalDomainKey, ingredientDeclarationValue);
                    }
                    else
                    {
                        existingIngredientDeclarationValue.Percentage += ingredientDeclarationValue.Percentage;
                        existingIngredientDeclarationValue.Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen.Name,
                            labelingListOfIngredientDetailRow.AllergenIds.Union(existingIngredientDeclarationValue.Allergens.EntityIds));
                        existingIngredientDeclarationValue.Origins = new EntityIdBlobCollection(BestmixDomainType.Origin.Name, labelingListOfIngredientDetailRow.OriginIds.Union(existingIngredientDeclarationValue.Origins.EntityIds));
                        existingIngredientDeclarationValue.Addenda = new EntityIdBlobCollection(BestmixDomainType.Library.Name, labelingListOfIngredientDetailRow.AddendaIds.Union(existingIngredientDeclarationValue.Addenda.EntityIds));
                        existingIngredientDeclarationValue.ParameterDeclarationValues = DeclarationRowsBuilder.MergeParameterDeclarationValues(
                            existingIngredientDeclarationValue.ParameterDeclarationValues,
                            labelingListOfIngredientDetailRow.ParameterDeclarationValues);
                    }
                }

                CalculateIngredientDeclarationValuesRecursive(declarationSetId, childRows,
                    allDetailRows,
                    ingredientDeclarationValuesByKey, declarationCategoryId, amountSettingName);
            }
        }
    }

    /// <summary>
    /// Finds children by building a composition item that describes the given row and selecting
    /// rows whose Parent equals it, so matching depends on that item type's equality. The query is
    /// deferred and rescans all rows each time it is enumerated.
    /// </summary>
    private static IEnumerable<LabelingListOfIngredientDetailRow> GetChildRows(
        IEnumerable<LabelingListOfIngredientDetailRow> allDetailRows, LabelingListOfIngredientDetailRow row)
    {
        var parent = new HierarchicalCompositionItem
        {
            MaterialId = row.MaterialId, DomainTypeName = row.MaterialTypeName, Parent = row.Parent,
            VisualMaterialId = row.VisualMaterialId
        };
        return allDetailRows.Where(x => x.Parent?.Equals(parent) ?? false);
    }

    /// <summary>
    /// Picks which amount of a row becomes the declared percentage, as named by the layout
    /// component's amount setting.
    /// </summary>
    private static double? GetRelevantValue(LabelingListOfIngredientDetailRow row, string amountSettingName)
    {
        switch (amountSettingName)
        {
            case "Value":
                return row.Value.Round(6);
            case "Target":
                return row.TargetValue.Round(6);
            case "TargetOrValue":
                return row.TargetValue.Round(6) ?? row.Value.Round(6);
            default:
                // Any other setting throws, which ends the whole save after earlier pairs have
                // already changed the entity.
                throw new NotImplementedException("LayoutComponentAmounts: " + amountSettingName +
                                                  " is not implemented in the SaveAsIngredientProcessDeclaration, did you forget to add it?");
        }
    }

    /// <summary>
    /// When the declaration set marks categories as default, values that still have no default
    /// category take the only category of their declaration ingredient; ingredients with no
    /// category, several categories or a missing link are left unchanged.
    /// </summary>
    private static void DetermineDefaultCategory(IEnumerable<IngredientDeclarationValue> ingredientDeclarationValues)
    {
        if (ingredientDeclarationValues.IsNotNullOrEmpty())
        {
            if (ingredientDeclarationValues.First().DeclarationSet.CategoryAsDefault)
            {
                foreach (var ingredientDeclarationValue in ingredientDeclarationValues.Where(x => !x.DefaultCategoryId.HasValue))
                {
                    if (ingredientDeclarationValue.DeclarationIngredient?.Categories?.EntityIds?.Count == 1)
                    {
                        ingredientDeclarationValue.DefaultCategoryId = ingredientDeclarationValue.DeclarationIngredient.Categories.EntityIds.First();
                    }
                }
            }
        }
    }
}
