/*
 * Adds priced material evaluation ingredients to a configuration from a JSON argument. The
 * argument holds ingredient ids, visual price data per id, optional customer material descriptions
 * and a default constraint type name. After a read-permission check, the ids are appended to
 * Selections.ObjectCollection1. Each id not yet in Settings.MaterialEvaluationIngredientCollection
 * gets a new ingredient, and its price on dry matter is corrected for the ingredient's storage
 * loss parameter when the settings name one. New ingredients are gathered in a list and appended
 * with one AddRange after the loop.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.MaterialEvaluation;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Configurations;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction(nameof(AddMaterialEvaluationIngredients), false)]
public class AddMaterialEvaluationIngredients : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        MaterialEvaluationIngredientsToAddDataArg arg = args.Json.FromJson<MaterialEvaluationIngredientsToAddDataArg>();
        var ingredientPricesDictionary = arg.IngredientPricesDictionary;
        var ingredientIds = arg.IngredientIdsToAdd;
        var defaultConstraintTypeName = arg.DefaultConstraintTypeName;
        var listObjects = ListObjectCache.Get(Entity.Settings.MaterialEvaluationIngredientCollection.DomainType.ListObjectType, ingredientIds).ToList();
        var customerMaterialDescriptions = arg.CustomerMaterialDescriptions;
        RequireCondition(await BusinessServices.SecurityManager.HasEntityPermissionForAll(listObjects, Norrorel.Framework.Enums.EntityPermission.Read), "No read permission on all ids");

        EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.Selections.ObjectCollection1, ingredientIds);

        var materialEvaluationIngredients = Entity.Settings.MaterialEvaluationIngredientCollection;
        var materialEvaluationIngredientIdsHashSet = Entity.Settings.MaterialEvaluationIngredientCollection.Select(x => x.MaterialId).ToHashSet();

        var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
        object? storageLossValue;
        double? storageLossVisualValue;
        // Storage loss is a visual value relative to this factor. When no unit or factor is set,
        // 100 is used, so the value is read as a percentage.
        double storageLossUnitFactor = Entity.Settings.StorageLoss?.Unit?.Factor ?? 100;
        MaterialEvaluationIngredient materialEvaluationIngredient;

        List<MaterialEvaluationIngredient> materialEvaluationIngredientsToAdd = [];
        foreach (var id in ingredientIds)
        {
            // Skips ids that are already present or repeated in the input, so each MaterialId is
            // added once.
            if (materialEvaluationIngredientIdsHashSet.Add(id) == true)
            {
                if (Entity.Settings.StorageLossId != null)
                {
                    // Reads the ingredient's stored storage loss parameter, using the settings'
                    // StorageLossId as the domain key, and converts it to its numeric visual
                    // value.
                    storageLossValue = (await BusinessServices.DomainObjectCache.Cache<Ingredient>(id)).ParameterValues.GetByDomainKey(Entity.Settings.StorageLossId.Value.ToString())?.Value;
                    storageLossVisualValue = (double?)parameterValueHelper.GetVisualValueForValue(Entity.Settings.StorageLossId.Value, NorrorelDataType.Numeric, storageLossValue);
                }
                else
                {
                    storageLossValue = null;
                    storageLossVisualValue = null;
                }

                ingredientPricesDictionary.TryGetValue(id, out MaterialEvaluationVisualPriceData? materialEvaluationVisualPriceData);

                // VisualPriceOnDM is raised for storage loss. With a visual loss of 5, factor 100
                // and a price on DM of 200, it becomes 200 / (1 - 0.05), about 210.53. With no
                // storage loss it stays 200.
                materialEvaluationIngredient = new MaterialEvaluationIngredient
                {
                    MaterialId = id,
                    VisualPriceBeforeStorageLossCorrection = materialEvaluationVisualPriceData.MaterialVisualPriceBeforeStorageLossCorrection,
                    VisualPriceOnDM = materialEvaluationVisualPriceData.MaterialVisualPriceOnDM / (1 - (storageLossVisualValue ?? 0) / storageLossUnitFactor),
                    VisualPriceOnPercentDMBeforeStorageLossCorrection = materialEvaluationVisualPriceData.MaterialVisualPriceOnPercentDMBeforeStorageLossCorrection,
                    StorageLossVisualValue = storageLossVisualValue
                };

                // A customer-specific description takes precedence; otherwise the linked
                // ingredient's own description text is used.
                if (customerMaterialDescriptions != null && customerMaterialDescriptions.TryGetValue(materialEvaluationIngredient.MaterialId, out string? materialDescription) == true)
                {
                    materialEvaluationIngredient.MaterialDescription = materialDescription;
                }
                else
                {
                    materialEvaluationIngredient.MaterialDescription = materialEvaluationIngredient.Ingredient.DescriptionText;
                }

                // The constraint type named in the argument is used only when no type name is set
                // yet.
                materialEvaluationIngredient.MaterialTypeName ??= BestmixFormulaMaterialConstraintType.GetByName(defaultConstraintTypeName).Name;
                // Stores dry matter as a percentage, so 0.88 becomes 88.
                materialEvaluationIngredient.VisualDMMaterial = materialEvaluationIngredient.Ingredient.DryMatterValue * 100;

                materialEvaluationIngredientsToAdd.Add(materialEvaluationIngredient);
            }
        }

        materialEvaluationIngredients.AddRange(materialEvaluationIngredientsToAdd);

        return FunctionResponse.Ok();
    }
}
