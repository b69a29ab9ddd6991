/*
 * Re-applies push-pull framework values to materials newly added to a recipe, and looks up single
 * framework constraints, nutrient constraints, external constraints and parameter values by
 * push-pull command id. ApplyLatestPushPullCommandsToNewMaterials loads the recipe's latest
 * commands and seeds the per-instance cache with them. For each added material it picks, newest
 * first, the Limits and MinMax commands that hold a matching material or consolidated constraint,
 * then writes scaled visual values onto the recipe's constraint collections. The Get methods all
 * go through CachePushPullCommands, which serves ids from the cache first and requests only the
 * rest. Entries are only ever added to the cache, never replaced or removed, so a command keeps
 * its first cached state for the life of the instance.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.SharedFunctions.Interfaces;
using Bestmix.Business.Business.Rdp;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    /// <summary>
    /// Holds state between calls, so one instance caches every command it has seen; separate
    /// instances share nothing.
    /// </summary>
    public class FormulaPushPullFrameworkCacheHelper
    {
        /// <summary>
        /// Command cache keyed by PushPullCommand.Id. It is filled with TryAdd from the
        /// latest-commands request and with Add from CachePushPullCommands, and it is read only in
        /// CachePushPullCommands.
        /// </summary>
        private readonly Dictionary<int, PushPullCommand> _pushPullCommandsById;
        private readonly ISharedBusinessServices _sharedBusinessServices;

        public FormulaPushPullFrameworkCacheHelper(ISharedBusinessServices sharedBusinessServices)
        {
            _pushPullCommandsById = new Dictionary<int, PushPullCommand>();
            _sharedBusinessServices = sharedBusinessServices;
        }

        /// <summary>
        /// Convenience overload that applies the commands to the recipe's own MaterialConstraints
        /// and ConsolidatedMaterialConstraints collections.
        /// </summary>
        public async Task ApplyLatestPushPullCommandsToNewMaterials(Recipe recipe, List<NorrorelTypedId> addedMaterialTypedIds, Dictionary<NorrorelTypedId, List<int>> consolidatedMap)
        {
            await ApplyLatestPushPullCommandsToNewMaterials(recipe, recipe.MaterialConstraints, recipe.ConsolidatedMaterialConstraints, addedMaterialTypedIds, consolidatedMap);
        }

        /// <summary>
        /// The two constraint collections passed in receive the results: their matching entries get
        /// new visual values, and consolidated constraints that are missing are created and added
        /// to them. consolidatedMap may be null, in which case non-ingredient materials are matched
        /// only on plain material constraints.
        /// </summary>
        public async Task ApplyLatestPushPullCommandsToNewMaterials(Recipe recipe, ICollection<MaterialConstraint> materialConstraints, ICollection<ConsolidatedMaterialConstraint> consolidatedMaterialConstraints, List<NorrorelTypedId> addedMaterialTypedIds, Dictionary<NorrorelTypedId, List<int>> consolidatedMap)
        {
            if (addedMaterialTypedIds == null || !recipe.HasPushPullData)
            {
                return;
            }

            // Fetch current latest push pull commands for this formula
            var functionInput = new FunctionArgument().WithInt(recipe.Id);
            // A single request returns the latest commands for the recipe id. Every constraint
            // applied below comes from this list and nowhere else.
            var response = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetLatestFormulaPushPullCommands, new PushPullFramework(), functionInput);
            var latestPushPullCommands = response.Result.Json.FromJson<List<PushPullCommand>>();

            if (latestPushPullCommands.IsNullOrEmpty())
            {
                return;
            }

            // Building references to data by id for performance efficiency
            foreach (var command in latestPushPullCommands)
            {
                // TryAdd leaves an existing entry for the same id in place, so a command cached
                // earlier by a Get call is not overwritten here.
                _pushPullCommandsById.TryAdd(command.Id, command);
            }

            // For findng constraints, we want to grab the latest of each "Set" command type (limits, min-max)
            var sortedLimitPushPullCommands = latestPushPullCommands.Where(x => x.SetCompositionLimits).OrderByDescending(x => x.CreatedOn).ToList();
            var sortedMinMaxPushPullCommands = latestPushPullCommands.Where(x => x.SetCompositionMinMax).OrderByDescending(x => x.CreatedOn).ToList();

            // Found constraints are grouped by mode, each paired with the id of the command it
            // came from. ApplyFrameworkConstraint needs that id to find the command and to record
            // where the value originated.
            var materialDataToApplyDataByPPMode = new Dictionary<FormulaPushPullMode, List<(int PushPullCommandId, MaterialConstraint MaterialConstraint)>>
            {
                { FormulaPushPullMode.Limits, new List<(int PushPullCommandId, MaterialConstraint MaterialConstraint)>() },
                { FormulaPushPullMode.MinMax, new List<(int PushPullCommandId, MaterialConstraint MaterialConstraint)>() }
            };
            
            var consolidatedMaterialDataToApplyByPPMode = new Dictionary<FormulaPushPullMode, List<(int PushPullCommandId, ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint)>>
            {
                { FormulaPushPullMode.Limits, new List<(int PushPullCommandId, ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint)>() },
                { FormulaPushPullMode.MinMax, new List<(int PushPullCommandId, ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint)>() }
            };

            //Find constraint for limits and min max commandos for the added materials and convert to product when needed
            foreach (var materialTypedId in addedMaterialTypedIds)
            {
                // Per-material scratch lists. They are reused for the MinMax pass after being
                // cleared.
                var materialDataToApply = new List<(int PushPullCommandId, MaterialConstraint MaterialConstraint)>();
                var consolidatedMaterialDataToApply = new List<(int PushPullCommandId, ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint)>();

                // These flags are passed by ref so CollectConstraintsToApply can mark a hit. The
                // loop stops early only when both kinds have been found, otherwise it scans every
                // command. Example: with commands A (newest), B and C, a material hit in A and a
                // consolidated hit only in C collect A's material constraint and C's consolidated
                // one, and B adds nothing.
                var foundMaterialConstraint = false;
                var foundConsolidatedMaterialConstraint = false;

                foreach (var sortedLimitPushPullCommand in sortedLimitPushPullCommands)
                {
                    // This runs on the command's own MaterialConstraints before
                    // CollectConstraintsToApply clones them, so whatever it changes is already
                    // present in the cloned copy that gets collected. It runs again for every
                    // added material that reaches this command.
                    sortedLimitPushPullCommand.MaterialConstraints.ConvertAmountRecipe2Amount();
                    CollectConstraintsToApply(recipe, materialDataToApply, consolidatedMaterialDataToApply, materialTypedId, ref foundMaterialConstraint, ref foundConsolidatedMaterialConstraint, sortedLimitPushPullCommand, FormulaPushPullMode.Limits, consolidatedMap);

                    if (foundMaterialConstraint && foundConsolidatedMaterialConstraint)
                        break;
                }

                // AddRange copies the tuples into the per-mode list, so the Clear calls below do
                // not remove them.
                materialDataToApplyDataByPPMode[FormulaPushPullMode.Limits].AddRange(materialDataToApply);
                consolidatedMaterialDataToApplyByPPMode[FormulaPushPullMode.Limits].AddRange(consolidatedMaterialDataToApply);
                
                materialDataToApply.Clear();
                consolidatedMaterialDataToApply.Clear();

                // Fresh flags for MinMax, so a hit found in a Limits command does not stop the
                // MinMax search.
                var foundMinMaxMaterialConstraint = false;
                var foundMinMaxConsolidatedMaterialConstraint = false;

                foreach (var sortedMinMaxPushPullCommand in sortedMinMaxPushPullCommands)
                {
                    sortedMinMaxPushPullCommand.MaterialConstraints.ConvertAmountRecipe2Amount();
                    CollectConstraintsToApply(recipe, materialDataToApply, consolidatedMaterialDataToApply, materialTypedId, ref foundMinMaxMaterialConstraint, ref foundMinMaxConsolidatedMaterialConstraint, sortedMinMaxPushPullCommand, FormulaPushPullMode.MinMax, consolidatedMap);

                    if (foundMinMaxMaterialConstraint && foundMinMaxConsolidatedMaterialConstraint)
                        break;
                }

                materialDataToApplyDataByPPMode[FormulaPushPullMode.MinMax].AddRange(materialDataToApply);
                consolidatedMaterialDataToApplyByPPMode[FormulaPushPullMode.MinMax].AddRange(consolidatedMaterialDataToApply);

                materialDataToApply.Clear();
                consolidatedMaterialDataToApply.Clear();
            }

            // Applying found framework settings
            var frameworkSharedBusinessServices = new BestmixSharedBusinessServices(_sharedBusinessServices);
            var formulaHelper = new FormulaHelper(frameworkSharedBusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(frameworkSharedBusinessServices, formulaHelper);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(frameworkSharedBusinessServices);
            // Yields the Func<double?, double?> used by MaterialConstraintFactor. It is computed
            // once per call and shared by every constraint applied below.
            var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(recipe);
            // ToDictionary throws if two constraints share a MaterialTypedId, so each collection
            // must hold at most one constraint per material. ApplyFrameworkConstraint adds entries
            // to these maps for consolidated constraints it creates.
            var constraintIdsWithMaterialConstraintType = materialConstraints.ToDictionary(x => x.MaterialTypedId, x => x.ConstraintType);
            var constraintIdsWithConsolidatedMaterialConstraintType = consolidatedMaterialConstraints.ToDictionary(x => x.MaterialTypedId, x => x.ConstraintType);

            // Material constraints are applied before consolidated ones. Within a mode, entries
            // are applied in the order the added materials were listed.
            foreach (var materialDataToApplyDataByPushPullMode in materialDataToApplyDataByPPMode)
            {
                var pushPullMode = materialDataToApplyDataByPushPullMode.Key;

                foreach (var materialDataToApply in materialDataToApplyDataByPushPullMode.Value)
                {
                    ApplyFrameworkConstraint(recipe, materialConstraints, latestPushPullCommands, formulaHelper, formulaCalculateCompositionAmountsHelper, unitConverterComposition, convertReferenceValueFromBase, materialDataToApply, constraintIdsWithMaterialConstraintType, pushPullMode);
                }
            }

            foreach (var consolidatedMaterialDataToApplyByPushPullMode in consolidatedMaterialDataToApplyByPPMode)
            {
                var pushPullMode = consolidatedMaterialDataToApplyByPushPullMode.Key;
                // Several added materials can resolve to the same consolidated child constraint
                // from the same command. Distinct drops tuples that are equal in both command id
                // and constraint, so each one is applied once.
                var distinctConsolidatedMaterialDataToApplyCollection = consolidatedMaterialDataToApplyByPushPullMode.Value.Distinct();

                foreach (var distinctConsolidatedMaterialDataToApply in distinctConsolidatedMaterialDataToApplyCollection)
                {
                    ApplyFrameworkConstraint(recipe, consolidatedMaterialConstraints, latestPushPullCommands, formulaHelper, formulaCalculateCompositionAmountsHelper, unitConverterComposition, convertReferenceValueFromBase, distinctConsolidatedMaterialDataToApply, constraintIdsWithConsolidatedMaterialConstraintType, pushPullMode);
                }
            }
        }

        /// <summary>
        /// Returns the constraint exactly as stored in the command chosen by restoreMode, or null
        /// when the constraint has no command id for that mode. Any restore mode other than Limit
        /// or MinMax throws.
        /// </summary>
        public async Task<MaterialConstraint> GetFrameworkMaterialConstraint(Recipe recipe, IHasPushPullFrameworkMaterialConstraintValue materialConstraint, FormulaPushPullRestoreMode restoreMode)
        {
            int? pushPullCommandId = restoreMode switch
            {
                FormulaPushPullRestoreMode.Limit => materialConstraint.LimitsCommandId,
                FormulaPushPullRestoreMode.MinMax => materialConstraint.MinMaxCommandId,
                _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
            };

            if (!pushPullCommandId.HasValue)
            {
                return null;
            }

            // The one-id list goes through the cache. Single requires exactly one command to come
            // back for that id.
            var pushPullCommand = (await CachePushPullCommands([pushPullCommandId.Value])).Single();

            // If we are dealing with a product, we need to find the relevant constraint by using the subProduct's product masterId
            NorrorelTypedId productTypedId;
            // Commands store product constraints under the product master. A Product is therefore
            // mapped to ProductMaster plus the sub-product's ProductMasterId. Example: Product 12
            // with ProductMasterId 3 is looked up as ProductMaster 3.
            if (materialConstraint.MaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
            {
                // Single throws unless the recipe includes exactly one sub-product with this type
                // and id.
                var subProduct = recipe.IncludedSubProducts.Single(x => x.MaterialTypeName == materialConstraint.MaterialTypedId.DomainTypeName && x.Id == materialConstraint.MaterialTypedId.Id);
                productTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, subProduct.ProductMasterId);
            }
            else
            {
                productTypedId = materialConstraint.MaterialTypedId;
            }

            // Throws if the command holds no constraint, or more than one, for the resolved id.
            return pushPullCommand.MaterialConstraints.Single(x => x.MaterialTypedId == productTypedId);
        }

        /// <summary>
        /// Unlike the material and nutrient variants, this has no null branch. The caller must
        /// supply a command id for the chosen mode, because the null-forgiving operator only
        /// silences the compiler and .Value on an empty int? throws InvalidOperationException.
        /// </summary>
        public async Task<ConsolidatedMaterialConstraint> GetFrameworkConsolidatedMaterialConstraint(IHasPushPullFrameworkMaterialConstraintValue consolidatedMaterialConstraint, FormulaPushPullRestoreMode restoreMode)
        {
            int? pushPullCommandId = restoreMode switch
            {
                FormulaPushPullRestoreMode.Limit => consolidatedMaterialConstraint.LimitsCommandId,
                FormulaPushPullRestoreMode.MinMax => consolidatedMaterialConstraint.MinMaxCommandId,
                _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
            };

            return (await CachePushPullCommands([pushPullCommandId!.Value])).Single().ConsolidatedMaterialConstraints.Single(x => x.MaterialTypedId == consolidatedMaterialConstraint.MaterialTypedId);
        }

        /// <summary>
        /// Returns null when no command id exists for the mode. A nutrient constraint must match on
        /// both NutrientId and ConstraintTypeName, since one nutrient can carry several constraint
        /// types.
        /// </summary>
        public async Task<NutrientConstraint> GetFrameworkNutrientConstraint(IHasPushPullFrameworkNutrientConstraintValue nutrientConstraint, FormulaPushPullRestoreMode restoreMode)
        {
            int? pushPullCommandId = restoreMode switch
            {
                FormulaPushPullRestoreMode.Limit => nutrientConstraint.LimitsCommandId,
                FormulaPushPullRestoreMode.MinMax => nutrientConstraint.MinMaxCommandId,
                _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
            };

            if (!pushPullCommandId.HasValue)
            {
                return null;
            }

            return (await CachePushPullCommands([pushPullCommandId.Value])).Single().NutrientConstraints.Single(x => x.NutrientId == nutrientConstraint.NutrientId && x.ConstraintTypeName == nutrientConstraint.ConstraintTypeName);
        }
        
        /// <summary>
        /// Requires a command id for the mode, as in the consolidated variant. It matches external
        /// constraints on the numeric Id part of MaterialTypedId only, not on the type name.
        /// </summary>
        public async Task<ExternalMaterialConstraint> GetFrameworkExternalMaterialConstraint(IHasPushPullFrameworkMaterialConstraintValue externalMaterialConstraint, FormulaPushPullRestoreMode restoreMode)
        {
            int? pushPullCommandId = restoreMode switch
            {
                FormulaPushPullRestoreMode.Limit => externalMaterialConstraint.LimitsCommandId,
                FormulaPushPullRestoreMode.MinMax => externalMaterialConstraint.MinMaxCommandId,
                _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
            };

            return (await CachePushPullCommands([pushPullCommandId!.Value])).Single().ExternalMaterialConstraints.Single(x => x.Id == externalMaterialConstraint.MaterialTypedId.Id);
        }
        
        /// <summary>
        /// Parameter values have no restore mode: the single PushPullCommandId must be set, and
        /// exactly one value with the ParameterId must exist in that command.
        /// </summary>
        public async Task<ParameterValue> GetFrameworkParameterValue(IHasPushPullFrameworkParameterValue parameterValue)
        {
            return (await CachePushPullCommands([parameterValue.PushPullCommandId!.Value])).Single().ParameterValues.Single(x => x.ParameterId == parameterValue.ParameterId);
        }

        /// <summary>
        /// Unlike the Get methods above, FirstOrDefault returns the default value instead of
        /// throwing when the service returns nothing for the id.
        /// </summary>
        public async Task<PushPullCommand> GetPushPullCommand(int pushPullCommandId)
        {
            return (await CachePushPullCommands([pushPullCommandId])).FirstOrDefault();
        }

        /// <summary>
        /// Removes cached ids from the list the caller passes, so callers hand in a fresh list. The
        /// result lists cached commands first and then those fetched. When every id is cached, no
        /// request is made.
        /// </summary>
        private async Task<List<PushPullCommand>> CachePushPullCommands(List<int> pushPullCommandIds)
        {
            var commandsToReturn = new List<PushPullCommand>();

            // first checking in cache for list of command IDs: Cache takes priority over request (if available)
            foreach (var pushPullCommandId in pushPullCommandIds.ToList())
            {
                var pushPullCommand = _pushPullCommandsById.GetValueForKey(pushPullCommandId);
                // A null result counts as not cached, so the id stays in the list to be requested.
                if (pushPullCommand != null)
                {
                    commandsToReturn.Add(pushPullCommand);
                    pushPullCommandIds.Remove(pushPullCommandId);
                }
            }

            // Request the remaining commands and add them to the cache for the next calls
            if (pushPullCommandIds.Any())
            {
                // Only the ids still missing from the cache are requested, in a single call.
                var response = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetFormulaPushPullCommands, new PushPullFramework(), new FunctionArgument().WithIntList(pushPullCommandIds));
                var pushPullCommandsFromRequest = response.Result.Json.FromJson<List<PushPullCommand>>();
                foreach (var pushPullCommand in pushPullCommandsFromRequest)
                {
                    // Add, unlike the TryAdd used earlier, throws if the response contains the
                    // same id twice.
                    _pushPullCommandsById.Add(pushPullCommand.Id, pushPullCommand);
                    commandsToReturn.Add(pushPullCommand);
                }
            }

            return commandsToReturn;
        }

        /// <summary>
        /// Re-targets ProductMaster constraints to the recipe's sub-product that has that
        /// ProductMasterId, so they can match an added Product id. Constraints whose master has no
        /// included sub-product keep their ProductMaster id. SingleOrDefault throws if two
        /// sub-products share a master.
        /// </summary>
        private void ConvertToProduct(MaterialConstraintCollection materialConstraints, OverwritableCollection<Product> includedSubProducts)
        {
            foreach (var materialConstraint in materialConstraints.Where(x => x.DomainType.Name == BestmixDomainType.ProductMaster.Name))
            {
                var subProduct = includedSubProducts.SingleOrDefault(x => x.ProductMasterId == materialConstraint.MaterialTypedId.Id);
                if (subProduct is not null)
                {
                    materialConstraint.SetMaterial(subProduct.Id, BestmixDomainType.Product.Name);
                }
            }
        }

        /// <summary>
        /// Handles one command and one added material. It adds at most one material constraint and
        /// one or more consolidated constraints, all tagged with command.Id, and sets the ref flags
        /// so older commands are skipped once a kind is found.
        /// </summary>
        private void CollectConstraintsToApply(Recipe recipe, List<(int PushPullCommandId, MaterialConstraint MaterialConstraint)> materialDataToApply, List<(int PushPullCommandId, ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint)> consolidatedMaterialDataToApply, NorrorelTypedId materialTypedId, ref bool foundMaterialConstraint, ref bool foundConsolidatedMaterialConstraint, PushPullCommand command, FormulaPushPullMode pushPullMode, Dictionary<NorrorelTypedId, List<int>> consolidatedMap)
        {
            
            // ConvertToProduct works on the result of Clone() rather than on
            // command.MaterialConstraints, and the material lookup below reads that clone.
            var materialConstraints = command.MaterialConstraints.Clone();
            // Conversion happens only when the added material is a Product and the command holds
            // ProductMaster constraints. Other materials are matched on their own ids.
            if (materialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
            {
                if (command.MaterialConstraints.Any(x => x.DomainType.Name == BestmixDomainType.ProductMaster.Name))
                {
                    ConvertToProduct(materialConstraints, recipe.IncludedSubProducts);
                }
            }

            // Collect material constraint
            if (!foundMaterialConstraint)
            {
                // SingleOrDefault throws if the command holds two constraints for the same
                // material, which can happen after two masters convert to the same product.
                var materialConstraint = materialConstraints.SingleOrDefault(x => x.MaterialTypedId == materialTypedId);

                if (materialConstraint is not null)
                {
                    // The tuple keeps the command id next to the constraint so the later apply
                    // step can find the command and record its origin.
                    materialDataToApply.Add((command.Id, materialConstraint));

                    foundMaterialConstraint = true;
                }
            }

            #region Consolidated Material Constraints
            // If Ingredient could not be found, we could search for Consolidated Ingredient child ID.
            if (!foundConsolidatedMaterialConstraint)
            {
                // When we start directly with a consolidated (dm is possible), we do not need to resolve any child ids
                if (materialTypedId.DomainType == BestmixDomainType.Ingredient)
                {
                    // An Ingredient is looked up directly among the command's consolidated
                    // constraints by its own typed id.
                    var consolidatedMaterialConstraint = command.ConsolidatedMaterialConstraints.SingleOrDefault(x => x.MaterialTypedId == materialTypedId);
                    
                    if (consolidatedMaterialConstraint is not null)
                    {
                        consolidatedMaterialDataToApply.Add((command.Id, consolidatedMaterialConstraint));

                        foundConsolidatedMaterialConstraint = true;
                        // Returning here skips nothing: the material lookup has already run, and
                        // the else branch below cannot apply to an Ingredient.
                        return;
                    }
                }
                else if (consolidatedMap is not null)
                {
                    // For other materials, consolidatedMap gives ingredient child ids, and every
                    // child with a constraint in this command is collected. Example: children [4,
                    // 9], both constrained in the newest command, add two entries with that
                    // command's id. Because the flag is set, older commands then add none.
                    if (consolidatedMap.TryGetValue(materialTypedId, out var childIds))
                    {
                        foreach (var childId in childIds)
                        {
                            //When using GetConsolidatedMaterialConstraintDictionary, All children are of type Ingredient.
                            var materialTypeId = NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, childId);
                            var consolidatedMaterialConstraint = command.ConsolidatedMaterialConstraints.SingleOrDefault(x => x.MaterialTypedId == materialTypeId);
                            if (consolidatedMaterialConstraint is not null)
                            {
                                consolidatedMaterialDataToApply.Add((command.Id, consolidatedMaterialConstraint));
                                foundConsolidatedMaterialConstraint = true;
                            }
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Applies one collected constraint to the matching constraint in constraints. For a
        /// consolidated constraint missing from the formula, it first creates one. It then scales
        /// the source values by the factor for the target's constraint type and writes them to the
        /// visual fields for the mode.
        /// </summary>
        private static void ApplyFrameworkConstraint<TCompositionConstraint, TConstraintType>(Recipe recipe, ICollection<TCompositionConstraint> constraints, List<PushPullCommand> latestPushPullCommands, FormulaHelper formulaHelper, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, UnitConverterComposition unitConverterComposition, Func<double?, double?> convertReferenceValueFromBase, (int PushPullCommandId, TCompositionConstraint CompositionConstraint) materialDataToApply, Dictionary<NorrorelTypedId, TConstraintType> constraintIdsWithConstraintType, FormulaPushPullMode pushPullMode) where TCompositionConstraint : BlobValue, IHasPushPullFrameworkMaterialConstraintValue, IHasMaterialConstraintsDecoration, new()
        {
            var commandId = materialDataToApply.PushPullCommandId;
            var constraintToApply = materialDataToApply.CompositionConstraint;
            // The command id always comes from latestPushPullCommands, because the tuples were
            // collected from that same list.
            var latestPushPullCommand = latestPushPullCommands.Single(x => x.Id == commandId);
            // Only consolidated constraints are created when missing. A material constraint is
            // used only as it already exists in constraints.
            var constraint = constraints.SingleOrDefault(x => x.MaterialTypedId == constraintToApply.MaterialTypedId);
            
            // When the constraint is not present on the formula
            // But the constraint should be applied, we should build the constraint
            if (constraintToApply is ConsolidatedMaterialConstraint consolidatedConstraintToApply && constraint == null)
            {
                // The new constraint copies type name, id and IsConcentrate from the one being
                // applied, with Use set to true.
                var newConstraint = new ConsolidatedMaterialConstraint(consolidatedConstraintToApply.MaterialTypeName, consolidatedConstraintToApply.Id, consolidatedConstraintToApply.IsConcentrate) { Use = true };

                // The new constraint is added to the collection the caller passed in.
                constraint = newConstraint.Cast<TCompositionConstraint>();
                constraints.Add(constraint);

                // Registers the new constraint's type so the lookup below can find it. The shared
                // map also sees it for the remaining entries of this call.
                constraintIdsWithConstraintType.Add(newConstraint.MaterialTypedId, newConstraint.ConstraintType.Cast<TConstraintType>());
            }

            // Command id, source constraint, target constraint and mode go to
            // FormulaPushPullFrameworkHelper before the visual values below are written.
            FormulaPushPullFrameworkHelper.ApplyFrameworkConstraint(commandId, (IHasPushPullFrameworkConstraintValue)constraintToApply, constraint, pushPullMode);
            
            // Compensate for the materialfraction/factor100
            var constraintType = constraintIdsWithConstraintType.GetValueForKey(constraint.MaterialTypedId);
            // Stored values are scaled into display units. Example: MaterialConstraintFactor and
            // ApplyFactor100 give 0.5, so a LowerLimit of 10 becomes a VisualLowerLimit of 5. When
            // ApplyFactor100 returns null, the factor is 1 and values pass through unchanged.
            double constraintPercentageFactor;
            if (constraintType is BestmixFormulaMaterialConstraintType materialConstraintType)
            {
                constraintPercentageFactor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(recipe, recipe, materialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
                constraintPercentageFactor = formulaHelper.ApplyFactor100(recipe, recipe, constraintPercentageFactor, materialConstraintType.IsAbsOrDmConstraint()) ?? 1;
            }
            else if (constraintType is BestmixFormulaConsolidatedMaterialConstraintType consolidatedMaterialConstraintType)
            {
                constraintPercentageFactor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(recipe, recipe, consolidatedMaterialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
                constraintPercentageFactor = formulaHelper.ApplyFactor100(recipe, recipe, constraintPercentageFactor, consolidatedMaterialConstraintType.IsAbsOrDmConstraint()) ?? 1;
            }
            else
            {
                // Raised when the type map holds neither a material nor a consolidated material
                // constraint type for this MaterialTypedId.
                throw new ArgumentOutOfRangeException("The ConstraintType could not be casted to one of the supported types");
            }

            // Apply constraint values
            if (pushPullMode == FormulaPushPullMode.Limits)
            {
                constraint.VisualLowerLimit = constraintToApply.LowerLimit * constraintPercentageFactor;
                constraint.VisualUpperLimit = constraintToApply.UpperLimit * constraintPercentageFactor;
            }

            if (pushPullMode == FormulaPushPullMode.MinMax)
            {
                constraint.VisualMinimum = constraintToApply.Minimum * constraintPercentageFactor;
                constraint.VisualMaximum = constraintToApply.Maximum * constraintPercentageFactor;
            }

            // ParameterValues reaches this check only after FormulaPushPullFrameworkHelper has
            // already run on the constraint.
            if (pushPullMode == FormulaPushPullMode.ParameterValues)
            {
                throw new NotSupportedException($"PushPullMode \"{pushPullMode}\" is not supported when applying framework constraints to re added materials.");
            }
        }
    }
}
