/*
 * Restores push-pull framework values onto a recipe's composition constraints, and keeps a
 * per-instance cache of push-pull commands fetched through the shared business services. When
 * materials are added, the latest commands for the recipe are fetched and cached. For each added
 * material and each mode, the newest command holding a constraint for it is chosen. Its limits or
 * its minimum and maximum are then handed to the composition helper and scaled into visual values.
 * The Get methods look up one stored value by its recorded command id, reading the cache first and
 * requesting only ids it lacks. The cache only grows, so one instance reuses commands across
 * calls.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Formulas.PushPull;

/// <summary>
/// Each instance owns its own command cache, so commands fetched by one instance are not seen by
/// another.
/// </summary>
public class FormulaPushPullFrameworkCacheHelper
{
    /// <summary>
    /// Cache of push-pull commands keyed by command id. It is filled with TryAdd from the
    /// latest-commands fetch and with Add from CachePushPullCommands, which requests only ids not
    /// already present.
    /// </summary>
    private readonly Dictionary<int, PushPullCommand> _pushPullCommandsById;
    private readonly ISharedBusinessServices _sharedBusinessServices;

    public FormulaPushPullFrameworkCacheHelper(ISharedBusinessServices sharedBusinessServices)
    {
        _pushPullCommandsById = new Dictionary<int, PushPullCommand>();
        _sharedBusinessServices = sharedBusinessServices;
    }

    /// <summary>
    /// Uses the recipe's own material and consolidated material constraint collections as the
    /// targets.
    /// </summary>
    public async Task ApplyLatestPushPullCommandsToNewMaterials(Recipe recipe, List<NorrorelTypedId> addedMaterialTypedIds, Dictionary<NorrorelTypedId, List<int>> consolidatedMap)
    {
        await ApplyLatestPushPullCommandsToNewMaterials(recipe, recipe.MaterialConstraints, recipe.ConsolidatedMaterialConstraints, addedMaterialTypedIds, consolidatedMap);
    }

    /// <summary>
    /// For each added material, finds the newest Limits command and the newest MinMax command that
    /// carry a constraint for it, then applies those constraints to the given collections. Nothing
    /// changes when the added list is null, the recipe has no push-pull data, or no latest commands
    /// come back.
    /// </summary>
    public async Task ApplyLatestPushPullCommandsToNewMaterials(Recipe recipe, ICollection<MaterialConstraint> materialConstraints, ICollection<ConsolidatedMaterialConstraint> consolidatedMaterialConstraints, List<NorrorelTypedId> addedMaterialTypedIds, Dictionary<NorrorelTypedId, List<int>> consolidatedMap)
    {
        if (addedMaterialTypedIds is null ||
            recipe.HasPushPullData is false)
        {
            return;
        }

        // Fetches the latest commands for the recipe id and deserializes the result JSON into
        // commands.
        var result = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetLatestFormulaPushPullCommands, new PushPullFramework(), new FunctionArgument().WithInt(recipe.Id));
        var latestPushPullCommands = result.Result.Json.FromJson<List<PushPullCommand>>();

        if (latestPushPullCommands.IsNullOrEmpty())
        {
            return;
        }

        // TryAdd keeps any command already cached under the same id, so a later Get for that id
        // returns the cached instance.
        foreach (var command in latestPushPullCommands)
        {
            _pushPullCommandsById.TryAdd(command.Id, command);
        }

        // Sorted newest first by CreatedOn, so the first command that matches a material wins.
        // Example: if commands 7 (older) and 9 (newer) both hold a Limits constraint for the
        // material, 9 is visited first and the found flag stops 7 from being collected.
        var latestPushPullCommandsSetCompositionLimits = latestPushPullCommands.Where(x => x.SetCompositionLimits).OrderByDescending(x => x.CreatedOn).ToList();
        var latestPushPullCommandsSetCompositionMinMax = latestPushPullCommands.Where(x => x.SetCompositionMinMax).OrderByDescending(x => x.CreatedOn).ToList();

        // Collected (commandId, constraint) pairs per mode. Applying is deferred until every added
        // material has been scanned.
        var materialDataToApplyDataByPPMode = new Dictionary<FormulaPushPullMode, List<(int commandId, MaterialConstraint materialConstraint)>>
        {
            { FormulaPushPullMode.Limits, new List<(int commandId, MaterialConstraint materialConstraint)>() },
            { FormulaPushPullMode.MinMax, new List<(int commandId, MaterialConstraint materialConstraint)>() }
        };

        var consolidatedMaterialDataToApplyByPPMode = new Dictionary<FormulaPushPullMode, List<(int commandId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint)>>
        {
            { FormulaPushPullMode.Limits, new List<(int commandId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint)>() },
            { FormulaPushPullMode.MinMax, new List<(int commandId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint)>() }
        };

        foreach (var materialTypedId in addedMaterialTypedIds)
        {
            // Separate flags per mode, so a match found for Limits does not stop the MinMax search
            // for the same material.
            var foundMaterialConstraint = false;
            var foundConsolidatedMaterialConstraint = false;
            var foundMaterialConstraintMinMax = false;
            var foundConsolidatedMaterialConstraintMinMax = false;

            var materialDataToApply = new List<(int commandId, MaterialConstraint materialConstraint)>();
            var consolidatedMaterialDataToApply = new List<(int commandId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint)>();

            // For limit applying
            foreach (var command in latestPushPullCommandsSetCompositionLimits)
            {
                SharedFormulaHelper.ConvertAmountRecipe2Amount(command.MaterialConstraints);

                CollectConstraintsToApply(recipe,
                    materialDataToApply,
                    consolidatedMaterialDataToApply,
                    materialTypedId,
                    ref foundMaterialConstraint,
                    ref foundConsolidatedMaterialConstraint,
                    command,
                    consolidatedMap);

                // The scan stops only when both a material and a consolidated constraint were
                // found. A material with no consolidated match keeps scanning older commands, but
                // its found material flag prevents a second material match from being added.
                if (foundMaterialConstraint && foundConsolidatedMaterialConstraint)
                {
                    break;
                }
            }

            // Moves this material's matches into the per-mode lists, then clears the scratch lists
            // so the MinMax pass starts empty.
            materialDataToApplyDataByPPMode[FormulaPushPullMode.Limits].AddRange(materialDataToApply);
            consolidatedMaterialDataToApplyByPPMode[FormulaPushPullMode.Limits].AddRange(consolidatedMaterialDataToApply);

            materialDataToApply.Clear();
            consolidatedMaterialDataToApply.Clear();

            // For MinMax applying
            foreach (var command in latestPushPullCommandsSetCompositionMinMax)
            {
                SharedFormulaHelper.ConvertAmountRecipe2Amount(command.MaterialConstraints);

                CollectConstraintsToApply(recipe,
                    materialDataToApply,
                    consolidatedMaterialDataToApply,
                    materialTypedId,
                    ref foundMaterialConstraintMinMax,
                    ref foundConsolidatedMaterialConstraintMinMax,
                    command,
                    consolidatedMap);

                if (foundMaterialConstraintMinMax && foundConsolidatedMaterialConstraintMinMax)
                {
                    break;
                }
            }

            materialDataToApplyDataByPPMode[FormulaPushPullMode.MinMax].AddRange(materialDataToApply);
            consolidatedMaterialDataToApplyByPPMode[FormulaPushPullMode.MinMax].AddRange(consolidatedMaterialDataToApply);

            materialDataToApply.Clear();
            consolidatedMaterialDataToApply.Clear();
        }

        // The helpers used to compute the scale factor are built once here and shared by every
        // apply call below.
        var sharedBestmixBusinessServices = new BestmixSharedBusinessServices(_sharedBusinessServices);
        var formulaHelper = new FormulaHelper(sharedBestmixBusinessServices);
        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(sharedBestmixBusinessServices, formulaHelper);

        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(sharedBestmixBusinessServices, null);
        var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(recipe);

        // ToDictionary throws if two constraints share a MaterialTypedId, so each collection must
        // hold at most one constraint per material. These maps give the constraint type that
        // selects the factor for each applied constraint.
        var constraintIdsWithMaterialConstraintType = materialConstraints.ToDictionary(x => x.MaterialTypedId, x => x.ConstraintType);
        var constraintIdsWithConsolidatedMaterialConstraintType = consolidatedMaterialConstraints.ToDictionary(x => x.MaterialTypedId, x => x.ConstraintType);

        // Every collected material pair is applied with the mode it was collected under.
        foreach ((var pushPullMode, List<(int commandId, MaterialConstraint materialConstraint)> materialDataToApply) in materialDataToApplyDataByPPMode)
        {
            foreach (var materialDataToApplyTask in materialDataToApply)
            {
                ApplyFrameworkConstraint(recipe,
                    materialConstraints,
                    latestPushPullCommands,
                    formulaHelper,
                    formulaCalculateCompositionAmountsHelper,
                    unitConverterComposition,
                    convertReferenceValueFromBase,
                    materialDataToApplyTask,
                    constraintIdsWithMaterialConstraintType,
                    pushPullMode);
            }
        }

        foreach ((var pushPullMode, List<(int commandId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint)> consolidatedMaterialDataToApply) in consolidatedMaterialDataToApplyByPPMode)
        {
            // Distinct drops repeated (commandId, constraint) pairs. These arise when two added
            // materials map to the same ingredient and the same command supplies that ingredient's
            // consolidated constraint.
            foreach (var consolidatedMaterialDataToApplyTask in consolidatedMaterialDataToApply.Distinct())
            {
                ApplyFrameworkConstraint(recipe,
                    consolidatedMaterialConstraints,
                    latestPushPullCommands,
                    formulaHelper,
                    formulaCalculateCompositionAmountsHelper,
                    unitConverterComposition,
                    convertReferenceValueFromBase,
                    consolidatedMaterialDataToApplyTask,
                    constraintIdsWithConsolidatedMaterialConstraintType,
                    pushPullMode);
            }
        }
    }

    /// <summary>
    /// Returns the stored material constraint from the command whose id the constraint records for
    /// the restore mode, or null when no id is recorded. Any other restore mode throws.
    /// </summary>
    public async Task<MaterialConstraint> GetFrameworkMaterialConstraint(Recipe recipe, IHasPushPullFrameworkMaterialConstraintValue materialConstraint, FormulaPushPullRestoreMode restoreMode)
    {
        var commandId = restoreMode switch
        {
            FormulaPushPullRestoreMode.Limits => materialConstraint.LimitsCommandId,
            FormulaPushPullRestoreMode.MinMax => materialConstraint.MinMaxCommandId,
            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
        };

        if (commandId is null)
        {
            return null;
        }

        var commands = await CachePushPullCommands([(int)commandId]);
        var command = commands.Single();

        NorrorelTypedId materialTypedId;
        // Recipe constraints on a sub-product point at the Product, while command constraints
        // point at its ProductMaster, so the id is mapped back through the included sub-product
        // before the lookup. Single throws unless exactly one included sub-product matches.
        if (materialConstraint.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
        {
            var material = recipe.IncludedSubProducts.Single(x => x.MaterialTypeName == materialConstraint.MaterialTypedId.DomainTypeName && x.Id == materialConstraint.MaterialTypedId.Id);
            materialTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, material.ProductMasterId);
        }
        else
        {
            materialTypedId = materialConstraint.MaterialTypedId;
        }

        // Throws if the command holds no constraint, or more than one, for the material.
        var frameworkMaterialConstraint = command.MaterialConstraints.Single(x => x.MaterialTypedId == materialTypedId);
        return frameworkMaterialConstraint;
    }

    /// <summary>
    /// Same lookup as for material constraints, but matched directly on MaterialTypedId without any
    /// product mapping.
    /// </summary>
    public async Task<ConsolidatedMaterialConstraint> GetFrameworkConsolidatedMaterialConstraint(IHasPushPullFrameworkMaterialConstraintValue consolidatedMaterialConstraint, FormulaPushPullRestoreMode restoreMode)
    {
        var commandId = restoreMode switch
        {
            FormulaPushPullRestoreMode.Limits => consolidatedMaterialConstraint.LimitsCommandId,
            FormulaPushPullRestoreMode.MinMax => consolidatedMaterialConstraint.MinMaxCommandId,
            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
        };

        if (commandId is null)
        {
            return null;
        }

        var commands = await CachePushPullCommands([(int)commandId]);
        var command = commands.Single();

        var frameworkMaterialConstraint = command.ConsolidatedMaterialConstraints.Single(x => x.MaterialTypedId == consolidatedMaterialConstraint.MaterialTypedId);
        return frameworkMaterialConstraint;
    }

    /// <summary>
    /// Nutrient constraints also support MinMaxGuaranteed. They are matched on both nutrient id and
    /// constraint type name, so one nutrient may have one stored constraint per type.
    /// </summary>
    public async Task<NutrientConstraint> GetFrameworkNutrientConstraint(IHasPushPullFrameworkNutrientConstraintValue nutrientConstraint, FormulaPushPullRestoreMode restoreMode)
    {
        var commandId = restoreMode switch
        {
            FormulaPushPullRestoreMode.Limits => nutrientConstraint.LimitsCommandId,
            FormulaPushPullRestoreMode.MinMax => nutrientConstraint.MinMaxCommandId,
            FormulaPushPullRestoreMode.MinMaxGuaranteed => nutrientConstraint.MinMaxGuaranteedCommandId,
            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
        };

        if (commandId is null)
        {
            return null;
        }

        var commands = await CachePushPullCommands([(int)commandId]);
        var command = commands.Single();

        var frameworkNutrietConstraint = command.NutrientConstraints.Single(x => x.NutrientId == nutrientConstraint.NutrientId && x.ConstraintTypeName == nutrientConstraint.ConstraintTypeName);
        return frameworkNutrietConstraint;
    }

    /// <summary>
    /// External material constraints are matched on the numeric Id of the MaterialTypedId only, not
    /// on its domain type.
    /// </summary>
    public async Task<ExternalMaterialConstraint> GetFrameworkExternalMaterialConstraint(IHasPushPullFrameworkMaterialConstraintValue externalMaterialConstraint, FormulaPushPullRestoreMode restoreMode)
    {
        var commandId = restoreMode switch
        {
            FormulaPushPullRestoreMode.Limits => externalMaterialConstraint.LimitsCommandId,
            FormulaPushPullRestoreMode.MinMax => externalMaterialConstraint.MinMaxCommandId,
            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
        };

        if (commandId is null)
        {
            return null;
        }

        var commands = await CachePushPullCommands([(int)commandId]);
        var command = commands.Single();

        var frameworkExternalMaterialConstraint = command.ExternalMaterialConstraints.Single(x => x.Id == externalMaterialConstraint.MaterialTypedId.Id);
        return frameworkExternalMaterialConstraint;
    }

    /// <summary>
    /// Matches the stored parameter value on ParameterId; Single throws if the command holds none
    /// or several.
    /// </summary>
    public async Task<ParameterValue> GetFrameworkParameterValue(IHasPushPullFrameworkParameterValue parameterValue)
    {
        var commands = await CachePushPullCommands([(int)parameterValue.PushPullCommandId]);
        var command = commands.Single();

        var frameworkParameterValue = command.ParameterValues.Single(x => x.ParameterId == parameterValue.ParameterId);
        return frameworkParameterValue;
    }

    /// <summary>
    /// Unlike the Get methods above, this returns null instead of throwing when no command comes
    /// back for the id.
    /// </summary>
    public async Task<PushPullCommand> GetPushPullCommand(int pushPullCommandId)
    {
        var commands = await CachePushPullCommands([pushPullCommandId]);
        return commands.FirstOrDefault();
    }

    /// <summary>
    /// Returns cached commands first, then fetches every id missing from the cache in one request,
    /// adds the results to the cache and appends them. Cached ids are removed from the passed list,
    /// which is why the loop walks a copy made by ToList. Example: ids [3, 5] with 3 cached return
    /// the cached 3, remove 3, and request only [5].
    /// </summary>
    private async Task<List<PushPullCommand>> CachePushPullCommands(List<int> pushPullCommandIds)
    {
        var commandsToReturn = new List<PushPullCommand>();

        foreach (var commandId in pushPullCommandIds.ToList())
        {
            var cacheCommand = _pushPullCommandsById.GetValueForKey(commandId);
            if (cacheCommand is not null)
            {
                commandsToReturn.Add(cacheCommand);
                pushPullCommandIds.Remove(commandId);
            }
        }

        if (pushPullCommandIds.Any())
        {
            // Request the missing pushPullCommands
            var missngCommandsResult = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetFormulaPushPullCommands, new PushPullFramework(), new FunctionArgument().WithIntList(pushPullCommandIds));
            var missingCommands = missngCommandsResult.Result.Json.FromJson<List<PushPullCommand>>();

            foreach (var missingCommand in missingCommands)
            {
                // Add is used here because only ids absent from the cache were requested.
                _pushPullCommandsById.Add(missingCommand.Id, missingCommand);
                commandsToReturn.Add(missingCommand);
            }
        }

        return commandsToReturn;
    }

    /// <summary>
    /// Rewrites each ProductMaster constraint whose master has an included sub-product so that it
    /// points at that Product, letting it match recipe materials keyed by Product. Constraints
    /// whose master has no included sub-product stay unchanged, and SingleOrDefault throws if two
    /// sub-products share the master.
    /// </summary>
    private void ConvertToProduct(MaterialConstraintCollection materialConstraints, OverwritableCollection<Product> includedSubProducts)
    {
        var materialConstraintProducts = materialConstraints.Where(x => x.DomainType.Name == BestmixDomainType.ProductMaster.Name);

        foreach (var constraint in materialConstraintProducts)
        {
            var product = includedSubProducts.SingleOrDefault(x => x.ProductMasterId == constraint.MaterialTypedId.Id);
            if (product is not null)
            {
                constraint.SetMaterial(product.Id, BestmixDomainType.Product.Name);
            }
        }
    }

    /// <summary>
    /// Adds to the scratch lists the constraints this command holds for one added material, and
    /// sets the found flags by ref so the caller can stop scanning older commands. Once a flag is
    /// true, its part of the search is skipped.
    /// </summary>
    private void CollectConstraintsToApply(Recipe recipe,
        List<(int commandId, MaterialConstraint materialConstraint)> materialDataToApply,
        List<(int commandId, ConsolidatedMaterialConstraint consolidatedMaterialConstraint)> consolidatedMaterialDataToApply,
        NorrorelTypedId materialTypedId,
        ref bool foundMaterialConstraint,
        ref bool foundConsolidatedMaterialConstraint,
        PushPullCommand command,
        Dictionary<NorrorelTypedId, List<int>> consolidatedMap)
    {
        // Works on a clone so that the product mapping below does not alter the cached command's
        // constraints.
        var commandMaterialConstraints = NorrorelCloner.Clone(command.MaterialConstraints);

        if (materialTypedId.DomainTypeName == BestmixDomainType.Product.Name &&
            command.MaterialConstraints.Any(x => x.DomainType.Name == BestmixDomainType.ProductMaster.Name))
        {
            ConvertToProduct(commandMaterialConstraints, recipe.IncludedSubProducts);
        }

        if (!foundMaterialConstraint)
        {
            // Matches in the cloned, possibly product-mapped list, so the collected constraint is
            // the clone.
            var materialConstraint = commandMaterialConstraints.SingleOrDefault(x => x.MaterialTypedId == materialTypedId);
            if (materialConstraint is not null)
            {
                materialDataToApply.Add((command.Id, materialConstraint));
                foundMaterialConstraint = true;
            }
        }

        if (foundConsolidatedMaterialConstraint)
        {
            return;
        }

        // An ingredient is matched directly. Any other material is expanded through
        // consolidatedMap into its ingredient ids, and every ingredient with a constraint in this
        // command is collected. Example: for a map entry [4, 8] where the command holds a
        // constraint only for ingredient 8, that one pair is added and the flag is set.
        if (materialTypedId.DomainType == BestmixDomainType.Ingredient)
        {
            var consolidatedMaterialConstraint = command.ConsolidatedMaterialConstraints.SingleOrDefault(x => x.MaterialTypedId == materialTypedId);
            if (consolidatedMaterialConstraint is not null)
            {
                consolidatedMaterialDataToApply.Add((command.Id, consolidatedMaterialConstraint));
                foundConsolidatedMaterialConstraint = true;
            }
        }
        else if (consolidatedMap is not null && consolidatedMap.TryGetValue(materialTypedId, out var ingredientIds))
        {
            foreach (var ingredientId in ingredientIds)
            {
                var ingredientTypedId = NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, ingredientId);
                var consolidatedMaterialConstraint = command.ConsolidatedMaterialConstraints.SingleOrDefault(x => x.MaterialTypedId == ingredientTypedId);
                if (consolidatedMaterialConstraint is not null)
                {
                    consolidatedMaterialDataToApply.Add((command.Id, consolidatedMaterialConstraint));
                    foundConsolidatedMaterialConstraint = true;
                }
            }
        }
    }

    /// <summary>
    /// Hands one collected framework constraint to the composition helper together with the
    /// matching recipe constraint, creating a consolidated constraint first when none exists. Then
    /// sets the visual values, scaled by a factor derived from the constraint type.
    /// </summary>
    private static void ApplyFrameworkConstraint<TCompositionConstraint, TConstraintType>(Recipe recipe,
        ICollection<TCompositionConstraint> constraints,
        List<PushPullCommand> latestPushPullCommands,
        FormulaHelper formulaHelper,
        FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper,
        UnitConverterComposition unitConverterComposition,
        Func<double?, double?> convertReferenceValueFromBase,
        (int commandId, TCompositionConstraint constraint) materialDataToApply,
        Dictionary<NorrorelTypedId, TConstraintType> constraintIdsWithConstraintType,
        FormulaPushPullMode pushPullMode)
        where TCompositionConstraint : BlobValue, IHasPushPullFrameworkMaterialConstraintValue, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit, new()
    {
        var commandId = materialDataToApply.commandId;
        var constraintToApply = materialDataToApply.constraint;

        // Throws unless commandId appears exactly once among the latest commands.
        latestPushPullCommands.Single(x => x.Id == commandId);
        // Matched by MaterialTypedId; only a missing consolidated constraint is created below.
        var existingConstraint = constraints.SingleOrDefault(x => x.MaterialTypedId == constraintToApply.MaterialTypedId);

        if (constraintToApply is ConsolidatedMaterialConstraint consolidatedConstraintToApply && existingConstraint is null)
        {
            var newConstraint = new ConsolidatedMaterialConstraint(consolidatedConstraintToApply.MaterialTypeName, consolidatedConstraintToApply.Id, consolidatedConstraintToApply.IsConcentrate) { Use = true, };
            // Cast is used because the generic type is known here only through the pattern match
            // above. The new constraint is added to the collection the caller passed in.
            existingConstraint = newConstraint.Cast<TCompositionConstraint>();
            constraints.Add(existingConstraint);
            // Registers the new constraint's type so the lookup below finds it.
            constraintIdsWithConstraintType.Add(newConstraint.MaterialTypedId, newConstraint.ConstraintType.Cast<TConstraintType>());
        }


        // The command id, framework constraint and target constraint are passed with the mode
        // before the visual values are set.
        FormulaPushPullFrameworkCompositionHelper.ApplyFrameworkConstraint(commandId, constraintToApply, existingConstraint, pushPullMode);

        var constraintType = constraintIdsWithConstraintType.GetValueForKey(existingConstraint.MaterialTypedId);

        // The factor comes from the constraint type and the recipe. When ApplyFactor100 yields
        // null, 1 is used and the values stay unscaled.
        double factor;
        if (constraintType is BestmixFormulaMaterialConstraintType materialConstraintType)
        {
            factor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(recipe, recipe, materialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
            factor = formulaHelper.ApplyFactor100(recipe, recipe, factor, materialConstraintType.IsAbsOrDmConstraint()) ?? 1d;
        }
        else if (constraintType is BestmixFormulaConsolidatedMaterialConstraintType consolidatedMaterialConstraintType)
        {
            factor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(recipe, recipe, consolidatedMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
            factor = formulaHelper.ApplyFactor100(recipe, recipe, factor, consolidatedMaterialConstraintType.IsAbsOrDmConstraint()) ?? 1d;
        }
        else
        {
            throw new ArgumentOutOfRangeException("The ConstraintType could not be casted to one of the supported types");
        }

        // Example: a factor of 2 with LowerLimit 5 and UpperLimit 10 gives VisualLowerLimit 10 and
        // VisualUpperLimit 20.
        if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
        {
            existingConstraint.VisualLowerLimit = constraintToApply.LowerLimit * factor;
            existingConstraint.VisualUpperLimit = constraintToApply.UpperLimit * factor;
        }

        // Only the visual values for the flags present in the mode are written, so a Limits pair
        // leaves the visual minimum and maximum untouched.
        if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
        {
            existingConstraint.VisualMinimum = constraintToApply.Minimum * factor;
            existingConstraint.VisualMaximum = constraintToApply.Maximum * factor;
        }
    }
}
