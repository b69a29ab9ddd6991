/*
 * Applies a user's edit of one global limit for a material (market, stock, contract stock or
 * contract) to the live multiblend solver model, or requests a full rebuild when the model cannot
 * be patched in place. All four public methods follow the same path: check CanRestart, then look
 * for a higher-priority global entry that takes precedence. If there is none, they find or build
 * the solver entry of their own kind, stage any new constraints in a SolverSubModel and commit
 * them, then pass the entry's solver variable to SetGlobalConstraint. They share _sharedState's
 * SolverModel and GlobalConsumptionMaterialDatas list, and every branch that cannot patch the
 * model sets rebuildModel, which ends in one EnsureSolverStatusRebuild call. The three non-market
 * methods first read their rule flag from ApplyConstraints(true) and do nothing when it is off.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Sets a global market limit. A siteId or dimensionId of -1 is the global site or
        /// dimension, as the -1 tests below show. A null value clears the limit; for a material
        /// that has no GlobalMarket entry yet, a null value ends the call with no change at all.
        /// </summary>
        public async Task SetGlobalMaterialMarketConstraint(FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints, NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, double? value)
        {
            // Stays false while the edit can go into the live model. Any step that finds it cannot
            // sets it to true, and the single check at the end turns that into one rebuild
            // request.
            bool rebuildModel = false;
            // When the model cannot restart, nothing is patched: the else branch only flags the
            // rebuild, and the edit takes effect through it.
            if (CanRestart())
            {
                var dataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                // Fetched up front because SetGlobalConstraint needs the consumption unit
                // converter at the end of every in-place path.
                var unitConverterConsumption = await dataVisualValuesHelper.GetUnitConverterConsumption();

                var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
                // Solver entries are keyed by the mapped dimension id, so the edited dimension is
                // translated before any lookup. The raw dimensionId is still used for the -1 tests
                // and for GetDataForIncludeConstraint.
                var mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(dimensionId);

                // The global consumption entry of a kind for the edited material, or for another one when named, at this site and dimension.
                var editedMaterialTypedId = materialTypedId;
                // The copy of materialTypedId just above is needed because this local function's
                // optional parameter has the same name and hides the method's parameter inside the
                // body. Without the copy, a call with no material could not fall back to the
                // edited one. The ?. gives null instead of an exception when no consumption list
                // exists.
                MultiblendOptimizerGlobalConsumptionMaterialData? GetGlobalConsumptionDataWithPriority(MultiblendOptimizerGlobalConsumptionMaterialDataType typePriority, NorrorelTypedId? materialTypedId = null)
                    => _sharedState.GlobalConsumptionMaterialDatas?.FirstOrDefault(p => p.SiteId == siteId && p.MappedToDimensionId == mappedDimensionId && p.MaterialTypedId == (materialTypedId ?? editedMaterialTypedId) && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == typePriority);

                // The entry whose solver variable receives the new bound. If no entry exists and
                // none gets built, it stays null and SetGlobalConstraint receives a null variable.
                MultiblendOptimizerGlobalConsumptionMaterialData? globalConsumptionIngredientData = null;

                //Si les contraintes prioritaire sont applicables
                if (_usePriorityRule)
                {
                    //Recherche des contraintes prioritaire pour ce dimensionId
                    globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalStock);
                    // A GlobalStock entry for this material at this site and dimension is checked
                    // first, then a ContractGlobalStock one. Any hit among the three priority
                    // lookups abandons the in-place edit; for example, a GlobalStock entry at site
                    // 3 makes a site-3 market edit rebuild.
                    if (globalConsumptionIngredientData == null)
                    {
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractGlobalStock);
                    }

                    //Recherche des contraintes globales global pour ce materialTypedId (avec nouvelle priorité) pour ce siteId global
                    if (globalConsumptionIngredientData == null)
                    {
                        // The last priority check ignores the edited site and dimension. It looks
                        // for a PriorityGlobal entry at site -1 and dimension -1 and matches the
                        // material by Id and DomainTypeName rather than by the == comparison the
                        // local function uses.
                        globalConsumptionIngredientData = _sharedState.GlobalConsumptionMaterialDatas.FirstOrDefault(p => p.SiteId == -1 && p.MappedToDimensionId == -1 && p.MaterialTypedId.Id == materialTypedId.Id && p.MaterialTypedId.DomainTypeName == materialTypedId.DomainTypeName
                            && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.PriorityGlobal);
                    }

                    //Contraintes trouvées avec une nouvelle priorité => demande de reconstruction complète du solverModel required.
                    if (globalConsumptionIngredientData != null)
                    {
                        //Reconstruction du solverModel required
                        rebuildModel = true;
                    }
                }

                //Si le besoin de reconstruction n'est pas requis
                if (rebuildModel == false)
                {
                    //Recherche de la contrainte globale pour ce siteId
                    globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMarket);
                    // No GlobalMarket entry exists, so the model has no variable for this limit
                    // yet and one must be built before any bound can be set.
                    if (globalConsumptionIngredientData == null)
                    {
                        // Clearing a limit that was never built leaves nothing to undo, so this
                        // returns without touching the model or asking for a rebuild.
                        if (!value.HasValue)
                        {
                            return;
                        }

                        // Only market rows at site -1 and dimension -1 for this exact material are
                        // reused. Per-site or per-dimension rows in the collection are not
                        // considered here.
                        var globalMaterialMarketConstraints = materialMarketConstraints.Where(p => p.SiteId == -1 && p.MaterialTypedId.Id == materialTypedId.Id && p.MaterialTypedId.DomainTypeName == materialTypedId.DomainTypeName && p.DimensionId == -1).ToList();
                        // If several global rows match, the first one is used.
                        var materialMarketConstraint = globalMaterialMarketConstraints.FirstOrDefault();
                        // No global row exists, so one is created from the edited site and mapped
                        // dimension. It is added to the caller's collection so it stays with the
                        // project's constraints, and to the local list because that list is what
                        // the builders below read.
                        if (materialMarketConstraint == null)
                        {
                            //Création d'une contrainte globale
                            materialMarketConstraint = CreateMarketConstraint(materialTypedId: materialTypedId, siteId: siteId, mappedDimensionId: mappedDimensionId);

                            //Ajout de la contrainte global
                            materialMarketConstraints.Add(materialMarketConstraint);
                            globalMaterialMarketConstraints.Add(materialMarketConstraint);
                        }

                        if (materialMarketConstraint != null)
                        {
                            // The sub-model stages new variables and constraints. They reach
                            // _sharedState.SolverModel only through CommitSubModel below, so a
                            // branch that flags a rebuild simply drops the sub-model.
                            var subModel = new SolverSubModel(_sharedState.SolverModel, 1);

                            // Ingredients get a global market constraint built directly. Any other
                            // material goes through CreateConsumptionIncludeConstraints instead.
                            if (materialTypedId.IsIngredient())
                            {
                                // An ingredient edited at a specific site and a specific dimension
                                // cannot be added in place, so the model is rebuilt. Only an edit
                                // where the site or the dimension is -1 reaches
                                // CreateGlobalMarketConstraints.
                                if (siteId != -1 && dimensionId != -1)
                                {
                                    //Reconstruction du solverModel required
                                    rebuildModel = true;
                                }
                                else
                                {
                                    //Création de la première contrainte global du matériaux.
                                    CreateGlobalMarketConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, siteId, null, globalMaterialMarketConstraints, _sharedState.GlobalConsumptionMaterialDatas, false, null, 0, new List<Bestmix.Optimization.Solvers.SolverVariable>(), _sharedState.GlobalConstraintsAsConstraint);
                                }
                            }
                            else
                            {
                                ////Récupération des raw matériaux part avec la clé matériaux
                                var materialConstraints = new List<FormulaProjectMaterialMarketConstraint>() { materialMarketConstraint };
                                // Loads the formula ingredient data and the fixed amounts of
                                // materials for this dimension and material, taking
                                // FixedAmountsMaterials from each dimension's optimization data.
                                // The fixed amounts are then narrowed to siteId by
                                // GetFixedAmountsMaterials.
                                var (multiblendFormulaIngredientDatas, fixedAmountsMaterials) = await GetDataForIncludeConstraint(
                                    dimensionId,
                                    materialTypedId,
                                    x => x.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials,
                                    true);

                                //Extraction des matériaux part pour ce matériaux
                                var isApplicable = siteId != -1 && dimensionId != -1 ? CreateConsumptionIncludeConstraints(_sharedState.SolverModel, subModel, mappedDimensionId,
                                    new List<FormulaProjectMaterialConstraint>(), materialConstraints,
                                    _sharedState.GlobalConsumptionMaterialDatas, multiblendFormulaIngredientDatas, site => site != -1, site => site, GetFixedAmountsMaterials(siteId, fixedAmountsMaterials))
                                    : CreateConsumptionIncludeConstraints(_sharedState.SolverModel, subModel, mappedDimensionId,
                                    new List<FormulaProjectMaterialConstraint>(), materialConstraints,
                                    _sharedState.GlobalConsumptionMaterialDatas, multiblendFormulaIngredientDatas, site => site == -1, site => siteId, GetFixedAmountsMaterials(siteId, fixedAmountsMaterials));

                                // The include call above chooses its site handling from the edit.
                                // For a specific site and dimension, it keeps every site other
                                // than -1 and maps each to itself. Otherwise it keeps only site -1
                                // entries and maps them onto siteId; for example, siteId 4 with
                                // dimensionId -1 maps the site -1 entries onto site 4. A false
                                // result means the constraints could not be built in place.
                                if (isApplicable == false)
                                {
                                    //Reconstruction du solverModel required
                                    rebuildModel = true;
                                }
                            }

                            // The staged constraints are committed only when no step asked for a
                            // rebuild.
                            if (rebuildModel == false)
                            {
                                // After the commit, the GlobalMarket entry is looked up again so
                                // the bound goes to whatever entry the builders registered. If
                                // none was registered, it stays null.
                                _sharedState.SolverModel.CommitSubModel(subModel);

                                //Récupèration de la variable du solver global pour le matériaux avec la clé 
                                globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMarket);
                            }
                        }
                    }
                }

                //Si le besoin de reconstruction n'est pas requis
                if (rebuildModel == false)
                {
                    //Application des limites de la contrainte globale
                    SetGlobalConstraint(unitConverterConsumption: unitConverterConsumption, solverVariable: globalConsumptionIngredientData?.SolverVariable, fieldName: fieldName, value: value);
                }
            }
            else
            {
                // A model that cannot restart is never edited in place.
                rebuildModel = true;
            }

            //Si le besoin de reconstruction est requise
            if (rebuildModel)
            {
                // The one place the rebuild is requested, reached from every branch that set the
                // flag. The early returns for a null value never reach it, but the flag is still
                // false there.
                EnsureSolverStatusRebuild();
            }
        }

        /// <summary>
        /// Sets a global stock limit along the market method's path, with four differences. It runs
        /// only when the global stock rule is on, and only non-ingredient materials force a rebuild
        /// outright. The global row lookup ignores dimension, and a site-specific edit caps the
        /// bound at that site's stock.
        /// </summary>
        public async Task SetGlobalMaterialStockConstraint(FormulaProjectMaterialStockConstraintCollection materialStockConstraints, NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, double? value)
        {
            // ApplyConstraints(true) returns four rule flags, and only the second is read here.
            // When it is not true, the method ends with neither a change nor a rebuild request.
            var (_, useGlobalStockRule, _, _) = ApplyConstraints(true);

            if (useGlobalStockRule == true)
            {
                bool rebuildModel = false;
                // A model that cannot restart skips straight to the rebuild request.
                if (CanRestart())
                {
                    var dataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                    var unitConverterConsumption = await dataVisualValuesHelper.GetUnitConverterConsumption();

                    var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
                    // Mapped so the lookups below match entries stored under the mapped dimension.
                    var mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(dimensionId);

                    // The global consumption entry of a kind for the edited material, or for another one when named, at this site and dimension.
                    var editedMaterialTypedId = materialTypedId;
                    // In this method every call omits the material argument, so every lookup
                    // matches the edited material.
                    MultiblendOptimizerGlobalConsumptionMaterialData? GetGlobalConsumptionDataWithPriority(MultiblendOptimizerGlobalConsumptionMaterialDataType typePriority, NorrorelTypedId? materialTypedId = null)
                        => _sharedState.GlobalConsumptionMaterialDatas?.FirstOrDefault(p => p.SiteId == siteId && p.MappedToDimensionId == mappedDimensionId && p.MaterialTypedId == (materialTypedId ?? editedMaterialTypedId) && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == typePriority);

                    MultiblendOptimizerGlobalConsumptionMaterialData? globalConsumptionIngredientData = null;

                    //Si les contraintes prioritaire sont applicables
                    if (_usePriorityRule)
                    {
                        //Recherche des contraintes prioritaire pour ce dimensionId
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMarket);
                        // The priority order here is GlobalMarket, then ContractGlobalStock at
                        // this site and dimension, then the site -1 fallback below. A stock limit
                        // is therefore patched in place only when none of those entries exists.
                        if (globalConsumptionIngredientData == null)
                        {
                            globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractGlobalStock);
                        }

                        //Recherche des contraintes globales global pour ce materialTypedId (avec nouvelle priorité) pour ce siteId global
                        if (globalConsumptionIngredientData == null)
                        {
                            // This fallback checks for a GlobalMarket entry at site -1 and
                            // dimension -1. The market method's fallback uses a dedicated priority
                            // type instead.
                            globalConsumptionIngredientData = _sharedState.GlobalConsumptionMaterialDatas.FirstOrDefault(p => p.SiteId == -1 && p.MappedToDimensionId == -1 && p.MaterialTypedId.Id == materialTypedId.Id && p.MaterialTypedId.DomainTypeName == materialTypedId.DomainTypeName
                                && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMarket);
                        }

                        //Contraintes trouvées avec une nouvelle priorité => demande de reconstruction complète du solverModel required.
                        if (globalConsumptionIngredientData != null)
                        {
                            //Reconstruction du solverModel required
                            rebuildModel = true;
                        }
                    }

                    //Si le besoin de reconstruction n'est pas requis
                    if (rebuildModel == false)
                    {
                        //Recherche de la contrainte globale pour ce siteId
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalStock);
                        // No GlobalStock entry exists yet, so one must be built before the limit
                        // can be applied.
                        if (globalConsumptionIngredientData == null)
                        {
                            // A null value with no entry to clear ends the call with no change.
                            if (!value.HasValue)
                            {
                                return;
                            }

                            // Unlike the market lookup, this one does not filter on DimensionId,
                            // so any site -1 stock row for the material is reused.
                            var globalMaterialStockConstraints = materialStockConstraints.Where(p => p.SiteId == -1 && p.MaterialTypedId.Id == materialTypedId.Id && p.MaterialTypedId.DomainTypeName == materialTypedId.DomainTypeName).ToList();
                            var materialStockConstraint = globalMaterialStockConstraints.FirstOrDefault();
                            // A new global row goes into both the caller's collection and the list
                            // passed to CreateGlobalStockConstraints.
                            if (materialStockConstraint == null)
                            {
                                //Création d'une contrainte globale
                                materialStockConstraint = CreateStockConstraint(materialTypedId: materialTypedId, siteId: siteId, mappedDimensionId: mappedDimensionId);

                                //Ajout de la contrainte global
                                materialStockConstraints.Add(materialStockConstraint);
                                globalMaterialStockConstraints.Add(materialStockConstraint);
                            }

                            if (materialStockConstraint != null)
                            {
                                // Staged and committed only if no rebuild is needed, as in the
                                // market method.
                                var subModel = new SolverSubModel(_sharedState.SolverModel, 1);

                                // Only an ingredient whose site or dimension is -1 is built in
                                // place. Any non-ingredient, and an ingredient edited at a
                                // specific site and dimension, leads to a rebuild.
                                if (materialTypedId.IsIngredient())
                                {
                                    if (siteId != -1 && dimensionId != -1)
                                    {
                                        //Reconstruction du solverModel required
                                        rebuildModel = true;
                                    }
                                    else
                                    {
                                        //Création de la première contrainte global du matériaux.
                                        CreateGlobalStockConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, siteId, globalMaterialStockConstraints, _sharedState.GlobalConsumptionMaterialDatas, false, null, 0, new List<Bestmix.Optimization.Solvers.SolverVariable>(), _sharedState.GlobalConstraintsAsConstraint);
                                    }
                                }
                                else
                                {
                                    //Reconstruction du solverModel required
                                    rebuildModel = true;
                                }

                                if (rebuildModel == false)
                                {
                                    // The GlobalStock entry is looked up again after the commit so
                                    // the bound targets the entry just built, if one was
                                    // registered.
                                    _sharedState.SolverModel.CommitSubModel(subModel);

                                    //Récupèration de la variable du solver global pour le matériaux avec la clé 
                                    globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalStock);
                                }
                            }
                        }
                    }

                    //Si le besoin de reconstruction n'est pas requis
                    if (rebuildModel == false)
                    {
                        // Stays null for the global site, so SetGlobalConstraint receives no upper
                        // bound there.
                        double? materialStockValue = null;
                        if (siteId != -1)
                        {
                            // Awaited before MultiblendStockCache is read from _sharedState; its
                            // return value is discarded here.
                            await GetDimensionData(dimensionId: dimensionId);
                            // Reads the site's stock of this material, keyed by the material Id as
                            // a string. If the site, its values or the entry is missing, the ?.
                            // chain yields null and GetValueOrDefault turns it into 0. For
                            // example, site 7 holding 120 caps the bound at 120, site 7 with no
                            // entry caps it at 0, and site -1 leaves it uncapped.
                            materialStockValue = (_sharedState.GlobalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId.GetValueForKey(key: siteId)?.StockValues?.GetByDomainKey(domainKey: materialTypedId.Id.ToString())?.Value).GetValueOrDefault();
                        }

                        //Application des limites de la contrainte globale
                        SetGlobalConstraint(unitConverterConsumption: unitConverterConsumption, solverVariable: globalConsumptionIngredientData?.SolverVariable, fieldName: fieldName, value: value, upperBound: materialStockValue);
                    }
                }
                else
                {
                    // Cannot restart, so the edit waits for the rebuild.
                    rebuildModel = true;
                }

                //Si le besoin de reconstruction est requise
                if (rebuildModel)
                {
                    // Reached only when the stock rule is on, because the whole body sits inside
                    // that check.
                    EnsureSolverStatusRebuild();
                }
            }
        }

        /// <summary>
        /// Sets a global contract-stock limit. It follows the stock method step for step, but reads
        /// the third rule flag, targets ContractGlobalStock entries, builds through
        /// CreateContractStockConstraint and CreateGlobalContractStockConstraints, and takes the
        /// site cap from the contract stock cache.
        /// </summary>
        public async Task SetGlobalMaterialContractStockConstraint(FormulaProjectMaterialStockConstraintCollection materialStockConstraints, NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, double? value)
        {
            // Only the third of the four flags from ApplyConstraints(true) matters here.
            var (_, _, useContractGlobalStockRule, _) = ApplyConstraints(true);

            if (useContractGlobalStockRule == true)
            {
                bool rebuildModel = false;
                if (CanRestart())
                {
                    var dataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                    var unitConverterConsumption = await dataVisualValuesHelper.GetUnitConverterConsumption();

                    var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
                    var mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(dimensionId);

                    // The global consumption entry of a kind for the edited material, or for another one when named, at this site and dimension.
                    var editedMaterialTypedId = materialTypedId;
                    // Every call in this method omits the material argument, so lookups match the
                    // edited material.
                    MultiblendOptimizerGlobalConsumptionMaterialData? GetGlobalConsumptionDataWithPriority(MultiblendOptimizerGlobalConsumptionMaterialDataType typePriority, NorrorelTypedId? materialTypedId = null)
                        => _sharedState.GlobalConsumptionMaterialDatas?.FirstOrDefault(p => p.SiteId == siteId && p.MappedToDimensionId == mappedDimensionId && p.MaterialTypedId == (materialTypedId ?? editedMaterialTypedId) && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == typePriority);

                    MultiblendOptimizerGlobalConsumptionMaterialData? globalConsumptionIngredientData = null;

                    //Si les contraintes prioritaire sont applicables
                    if (_usePriorityRule)
                    {
                        //Recherche des contraintes prioritaire pour ce dimensionId
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMarket);
                        if (globalConsumptionIngredientData == null)
                        {
                            // Market and then stock entries at this site and dimension take
                            // precedence over a contract-stock limit; either one present means a
                            // rebuild.
                            globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalStock);
                        }

                        //Recherche des contraintes globales global pour ce materialTypedId (avec nouvelle priorité) pour ce siteId global
                        if (globalConsumptionIngredientData == null)
                        {
                            // The site -1, dimension -1 fallback looks for a
                            // PriorityContractGlobalStock entry for the same material Id and
                            // DomainTypeName.
                            globalConsumptionIngredientData = _sharedState.GlobalConsumptionMaterialDatas.FirstOrDefault(p => p.SiteId == -1 && p.MappedToDimensionId == -1 && p.MaterialTypedId.Id == materialTypedId.Id && p.MaterialTypedId.DomainTypeName == materialTypedId.DomainTypeName
                                && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.PriorityContractGlobalStock);
                        }

                        //Contraintes trouvées avec une nouvelle priorité => demande de reconstruction complète du solverModel required.
                        if (globalConsumptionIngredientData != null)
                        {
                            //Reconstruction du solverModel required
                            rebuildModel = true;
                        }
                    }

                    //Si le besoin de reconstruction n'est pas requis
                    if (rebuildModel == false)
                    {
                        //Recherche de la contrainte globale pour ce siteId
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractGlobalStock);
                        // No ContractGlobalStock entry exists yet; one is built below unless value
                        // is null.
                        if (globalConsumptionIngredientData == null)
                        {
                            if (!value.HasValue)
                            {
                                return;
                            }

                            // As in the stock method, the global row is found by site -1 and
                            // material only, with no dimension filter.
                            var globalMaterialStockConstraints = materialStockConstraints.Where(p => p.SiteId == -1 && p.MaterialTypedId.Id == materialTypedId.Id && p.MaterialTypedId.DomainTypeName == materialTypedId.DomainTypeName).ToList();
                            var materialStockConstraint = globalMaterialStockConstraints.FirstOrDefault();
                            // A missing row is created as a contract stock constraint and added to
                            // both the collection and the local list.
                            if (materialStockConstraint == null)
                            {
                                //Création d'une contrainte globale
                                materialStockConstraint = CreateContractStockConstraint(materialTypedId: materialTypedId, siteId: siteId, mappedDimensionId: mappedDimensionId);

                                //Ajout de la contrainte global
                                materialStockConstraints.Add(materialStockConstraint);
                                globalMaterialStockConstraints.Add(materialStockConstraint);
                            }

                            if (materialStockConstraint != null)
                            {
                                var subModel = new SolverSubModel(_sharedState.SolverModel, 1);

                                // Ingredients are built in place only when the site or the
                                // dimension is -1; any other material, or an ingredient at a
                                // specific site and dimension, forces a rebuild.
                                if (materialTypedId.IsIngredient())
                                {
                                    if (siteId != -1 && dimensionId != -1)
                                    {
                                        //Reconstruction du solverModel required
                                        rebuildModel = true;
                                    }
                                    else
                                    {
                                        //Création de la première contrainte global du matériaux.
                                        CreateGlobalContractStockConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, siteId, globalMaterialStockConstraints, _sharedState.GlobalConsumptionMaterialDatas, false, null, 0, new List<Bestmix.Optimization.Solvers.SolverVariable>(), _sharedState.GlobalConstraintsAsConstraint);
                                    }
                                }
                                else
                                {
                                    //Reconstruction du solverModel required
                                    rebuildModel = true;
                                }

                                if (rebuildModel == false)
                                {
                                    // The ContractGlobalStock entry is looked up again after the
                                    // commit to get the variable the builders registered.
                                    _sharedState.SolverModel.CommitSubModel(subModel);

                                    //Récupèration de la variable du solver global pour le matériaux avec la clé 
                                    globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractGlobalStock);
                                }
                            }
                        }
                    }

                    //Si le besoin de reconstruction n'est pas requis
                    if (rebuildModel == false)
                    {
                        // Stays null for the global site, so no upper bound is passed there.
                        double? materialStockValue = null;
                        if (siteId != -1)
                        {
                            // Unlike the stock method, the dimension data returned by
                            // GetDimensionData is used directly.
                            var siteData = await GetDimensionData(dimensionId: dimensionId);
                            // The cap is the site's contract stock of this material, keyed by its
                            // Id as a string. Any missing step gives 0 through GetValueOrDefault,
                            // not an absent bound.
                            materialStockValue = (siteData.MultiblendContractStockCache.StocklistSiteValuesBySiteId.GetValueForKey(key: siteId)?.StockValues?.GetByDomainKey(domainKey: materialTypedId.Id.ToString())?.Value).GetValueOrDefault();
                        }

                        //Application des limites de la contrainte globale
                        SetGlobalConstraint(unitConverterConsumption: unitConverterConsumption, solverVariable: globalConsumptionIngredientData?.SolverVariable, fieldName: fieldName, value: value, upperBound: materialStockValue);
                    }
                }
                else
                {
                    // Cannot restart, so the edit is left to the rebuild.
                    rebuildModel = true;
                }

                //Si le besoin de reconstruction est requise
                if (rebuildModel)
                {
                    // Reached only while the contract-stock rule is on.
                    EnsureSolverStatusRebuild();
                }
            }
        }

        /// <summary>
        /// Sets a global contract limit. It reads the fourth rule flag and never builds a solver
        /// entry: it either updates an existing GlobalContract entry at this site and mapped
        /// dimension or requests a rebuild. It has no null-value return. The bound is capped at the
        /// contract's quantity, which becomes 0 when the contract has no quantity.
        /// </summary>
        public async Task SetGlobalMaterialContractConstraint(FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints, NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, double? value)
        {
            var (_, _, _, useContractGlobalRule) = ApplyConstraints(true);

            if (useContractGlobalRule == true)
            {
                bool rebuildModel = false;
                if (CanRestart())
                {
                    // The contract is looked up by the material's Id before anything else. Its
                    // IngredientTypedId drives the priority lookups and its Quantity gives the
                    // cap.
                    var contract = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById[materialTypedId.Id];

                    var dataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                    var unitConverterConsumption = await dataVisualValuesHelper.GetUnitConverterConsumption();

                    var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
                    var mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(dimensionId);

                    // The global consumption entry of a kind for the edited material, or for another one when named, at this site and dimension.
                    var editedMaterialTypedId = materialTypedId;
                    // Here the optional material argument is used: the priority lookups pass the
                    // contract's ingredient, and the GlobalContract lookups pass the contract
                    // material itself.
                    MultiblendOptimizerGlobalConsumptionMaterialData? GetGlobalConsumptionDataWithPriority(MultiblendOptimizerGlobalConsumptionMaterialDataType typePriority, NorrorelTypedId? materialTypedId = null)
                        => _sharedState.GlobalConsumptionMaterialDatas?.FirstOrDefault(p => p.SiteId == siteId && p.MappedToDimensionId == mappedDimensionId && p.MaterialTypedId == (materialTypedId ?? editedMaterialTypedId) && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == typePriority);

                    MultiblendOptimizerGlobalConsumptionMaterialData? globalConsumptionIngredientData = null;

                    //Si les contraintes prioritaire sont applicables
                    if (_usePriorityRule)
                    {
                        //Recherche des contraintes prioritaire pour ce dimensionId
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(materialTypedId: contract.IngredientTypedId, typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMarket);
                        // Market and stock entries are checked for the contract's ingredient, not
                        // for the contract. An existing global market or stock entry on that
                        // ingredient at this site and dimension therefore forces a rebuild.
                        if (globalConsumptionIngredientData == null)
                        {
                            globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(materialTypedId: contract.IngredientTypedId, typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalStock);
                        }

                        //Recherche des contraintes globales global pour ce materialTypedId (avec nouvelle priorité) pour ce siteId global
                        if (globalConsumptionIngredientData == null)
                        {
                            // With the priority rule on, this lookup is identical to the
                            // GlobalContract lookup below, so both outcomes end in a rebuild: a
                            // hit sets the flag just below, and a miss makes the later lookup miss
                            // too. The in-place update therefore runs only with _usePriorityRule
                            // off.
                            globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(materialTypedId: materialTypedId, typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalContract);
                        }

                        //Contraintes trouvées avec une nouvelle priorité => demande de reconstruction complète du solverModel required.
                        if (globalConsumptionIngredientData != null)
                        {
                            //Reconstruction du solverModel required
                            rebuildModel = true;
                        }
                    }

                    //Si le besoin de reconstruction n'est pas requis
                    if (rebuildModel == false)
                    {
                        //Recherche de la contrainte globale pour ce siteId
                        globalConsumptionIngredientData = GetGlobalConsumptionDataWithPriority(materialTypedId: materialTypedId, typePriority: MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalContract);
                        // Unlike the other three methods, a missing GlobalContract entry is not
                        // built here; the rebuild is requested instead, even when value is null.
                        if (globalConsumptionIngredientData == null)
                        {
                            //Reconstruction du solverModel required
                            rebuildModel = true;
                        }
                    }

                    //Si le besoin de reconstruction n'est pas requis
                    if (rebuildModel == false)
                    {
                        //Application des limites de la contrainte globale
                        SetGlobalConstraint(unitConverterConsumption: unitConverterConsumption, solverVariable: globalConsumptionIngredientData?.SolverVariable, fieldName: fieldName, value: value, upperBound: contract.Quantity.GetValueOrDefault());
                    }
                }
                else
                {
                    // Cannot restart, so the contract edit goes through the rebuild.
                    rebuildModel = true;
                }

                //Si le besoin de reconstruction est requise
                if (rebuildModel)
                {
                    // Reached only while the contract rule is on. With the rule off, the method
                    // returns having done nothing.
                    EnsureSolverStatusRebuild();
                }
            }
        }
    }
}
