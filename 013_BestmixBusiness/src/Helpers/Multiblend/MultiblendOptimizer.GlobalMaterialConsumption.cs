/*
 * Adds or changes a global consumption limit for one material, site and dimension in the live
 * solver model, and falls back to a full rebuild when that cannot be done in place.
 * SetGlobalMaterialConsumptionConstraint is the entry point: it validates constraints, asks
 * CanRestart whether the current model may be edited, then calls
 * CreateGlobalMaterialConsumptionConstraintIfNeeded. That method looks up the existing global
 * consumption data and, if it is absent, finds or creates the blob constraint and adds solver
 * constraints inside a sub-model. For materials that are not ingredients,
 * GetDataForIncludeConstraint and GetFixedAmountsMaterials gather the included formula ingredients
 * and the per-site fixed amounts those constraints need.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Bestmix.Business.Solver;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {

        /// <summary>
        /// Returns the global consumption data for the material, site and mapped dimension, and
        /// builds it on demand. When the data already exists, it is returned untouched and neither
        /// callback runs. When it is missing and exitIfNullConstraint is set, (false, null) is
        /// returned and nothing is created. Otherwise the first item is true only when the include
        /// constraints could not be added; in that case a sub-model made here is not committed and
        /// the returned data stays null.
        /// </summary>
        private async Task<(bool mustRebuild, MultiblendOptimizerGlobalConsumptionMaterialData? globalConsumptionIngredientData)> CreateGlobalMaterialConsumptionConstraintIfNeeded<T>(SolverSubModel? subModel, OverwritableCollection<T> materialConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        NorrorelTypedId materialTypedId, int siteId, int dimensionId, int? mappedDimensionId, bool exitIfNullConstraint,
        Func<NorrorelTypedId, int, int?, T> createConstraint,
        Action<bool, T>? setConstraint = null,
        List<MultiblendFormulaIngredientData>? formulaIngredientDatasIncludes = null, Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>>? getFixedConsolidatedAmountsMaterials = null)
       where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension, IHasUseMinMaxLowerUpperLimit, new()
        {

            bool rebuildModel = false;
            MultiblendOptimizerGlobalConsumptionMaterialData? multiblendOptimizerGlobalConsumptionIngredientData = GetGlobalMaxConsumptionData(globalConsumptionMaterialDatas, materialTypedId, siteId, mappedDimensionId);

            if (multiblendOptimizerGlobalConsumptionIngredientData == null)
            {
                // The caller sets this flag when the value is being cleared, and with no existing
                // data there is nothing to change.
                if (exitIfNullConstraint) { return (rebuildModel, null); }

                // The existing constraint is matched on material, site and dimension.
                var materialConstraintsList = materialConstraints.Where(x => x.MaterialTypedId == materialTypedId && x.SiteId == siteId && x.DimensionId == mappedDimensionId).ToList();

                // Only the first match is edited, but the whole matched list is passed on to
                // CreateGlobalConsumptionConstraints.
                var materialConstraint = materialConstraintsList.FirstOrDefault();

                if (materialConstraint == null)
                {
                    // A new constraint is added both to the owned collection and to the local
                    // list, so the global branch below also sees it.
                    materialConstraint = createConstraint(materialTypedId, siteId, mappedDimensionId);


                    materialConstraints.Add(materialConstraint);
                    materialConstraintsList.Add(materialConstraint);
                }

                if (materialConstraint != null)
                {
                    // A sub-model passed in by the caller is left for the caller to commit; one
                    // made here is committed below only when no rebuild is requested.
                    bool commitSubModel = subModel == null; // only if we created it ourself
                    if (subModel == null) { subModel = new SolverSubModel(_sharedState.SolverModel); }




                    var dimensionPrefixKey = DimensionPrefix(mappedDimensionId);

                    // Ingredients get plain consumption constraints, and the callback is told
                    // isInclude is false. Other materials get include constraints built from their
                    // first-level ingredients, and the callback is told isInclude is true.
                    if (materialTypedId.IsIngredient())
                    {
                        setConstraint?.Invoke(false, materialConstraint);

                        // With a concrete site and dimension, the constraint is built directly
                        // from its own Minimum and Maximum. A site or dimension of -1 goes through
                        // the global path over the matched constraint list.
                        if (siteId != -1 && dimensionId != -1)
                        {
                            CreateConsumptionConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, globalConsumptionMaterialDatas, new List<MultiblendFormulaIngredientData>(), x => x.ForecastWithEvaporation, materialConstraint.MaterialTypedId, materialConstraint.SiteId, null, true, dimensionPrefixKey ?? "", MultiblendOptimizerGlobalConsumptionMaterialDataType.GlobalMaxConsumption,
                                0d, 0d, null, null, 0d, null, null, 0d, null, null, null, null, false,
                                materialConstraint.Minimum, materialConstraint.Maximum, null, null, false, null, 0, new List<SolverVariable>(), _sharedState.GlobalConstraintsAsConstraint);
                        }
                        else
                        {
                            CreateGlobalConsumptionConstraints<T>(_sharedState.SolverModel, subModel, mappedDimensionId, siteId, null, materialConstraintsList, globalConsumptionMaterialDatas, false, null, 0, new List<SolverVariable>(), _sharedState.GlobalConstraintsAsConstraint);
                        }
                    }
                    else
                    {
                        setConstraint?.Invoke(true, materialConstraint);

                        // Reads the included ingredients whose first-level formula is this
                        // material, together with the fixed amounts from each dimension involved.
                        var (formulaIngredientDatas, allFixedAmountsMaterials) = await GetDataForIncludeConstraint(dimensionId, materialTypedId, x => x.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials, true, formulaIngredientDatasIncludes);

                        var materialConstraintCollection = new List<T>();
                        // The constraint goes into the list that matches its runtime type, so the
                        // include builder handles plain and market constraints separately.
                        if (materialConstraint is FormulaProjectMaterialConstraint c) { materialConstraintCollection.Add(materialConstraint); }

                        var materialMarketConstraintCollection = new List<T>();
                        if (materialConstraint is FormulaProjectMaterialMarketConstraint cm) { materialMarketConstraintCollection.Add(materialConstraint); }

                        bool success;
                        // For a concrete site and dimension, only ingredient data with a real site
                        // (not -1) is used, and each entry keeps its own site. Otherwise only data
                        // with site -1 is used, and it is attributed to the requested siteId. In
                        // both cases the fixed amounts are summed per material for the requested
                        // site.
                        if (siteId != -1 && dimensionId != -1)
                        {
                            success = CreateConsumptionIncludeConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, materialConstraintCollection, materialMarketConstraintCollection, globalConsumptionMaterialDatas, formulaIngredientDatas, siteId1 => { return siteId1 != -1; }, siteId1 => { return siteId1; }, GetFixedAmountsMaterials(siteId, allFixedAmountsMaterials, false));
                        }
                        else
                        {
                            success = CreateConsumptionIncludeConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, materialConstraintCollection, materialMarketConstraintCollection, globalConsumptionMaterialDatas, formulaIngredientDatas, siteId1 => { return siteId1 == -1; }, siteId1 => { return siteId; }, GetFixedAmountsMaterials(siteId, allFixedAmountsMaterials, false));
                        }

                        // When the include constraints cannot be added to the running model, the
                        // caller is asked to rebuild it.
                        if (!success) { rebuildModel = true; }
                    }

                    if (!rebuildModel)
                    {
                        if (commitSubModel) { _sharedState.SolverModel.CommitSubModel(subModel); }

                        // Re-read after the constraints were added, so the caller picks up any
                        // data that the calls above added to the list.
                        multiblendOptimizerGlobalConsumptionIngredientData = GetGlobalMaxConsumptionData(globalConsumptionMaterialDatas, materialTypedId, siteId, mappedDimensionId);
                    }
                }
            }

            return (rebuildModel, multiblendOptimizerGlobalConsumptionIngredientData);
        }


        /// <summary>
        /// Incremental edits are allowed only when no rebuild is forced, a solver model exists, it
        /// was built for this optimizer's optimization type, and the solver status is not dirty for
        /// Draft.
        /// </summary>
        private bool CanRestart(bool mustRebuild = false) { return !mustRebuild && _sharedState.SolverModel != null && _sharedState.GetSolverModelOptimizationType() == this._optimizationType &&
                    !_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Draft); }

        /// <summary>
        /// Applies a new bound to one material's global consumption. fieldName selects Minimum,
        /// Maximum or their visual counterparts, and a null value clears the bound. If the model
        /// can be edited in place, the bound is set on the existing or newly created solver
        /// variable. Otherwise, or when creation fails, a rebuild is requested.
        /// </summary>
        public async Task SetGlobalMaterialConsumptionConstraint(FormulaProjectMaterialConstraintCollection materialConsumptionConstraints, NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, double? value)
        {
            // Nothing happens unless the current constraints are valid.
            var (valid, _, _, _) = ApplyConstraints(true);

            if (valid)
            {
                bool rebuildModel = false;
                if (CanRestart())
                {
                    var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                    var unitConverterConsumption = await formulaDataVisualValuesHelper.GetUnitConverterConsumption();

                    // Constraints and consumption data are keyed by the mapped dimension, while
                    // the raw dimensionId still decides how a site or dimension of -1 is handled.
                    var mappedDimensionId = new RecipeMultiblendDimensionHelper(_recipeMultiblend).GetMappedDimensionId(dimensionId);

                    // exitIfNullConstraint is true for a null value, so clearing a bound that has
                    // no constraint yet creates nothing.
                    var (mustRebuild, globalConsumptionIngredientData) = await CreateGlobalMaterialConsumptionConstraintIfNeeded<FormulaProjectMaterialConstraint>(null, materialConsumptionConstraints, _sharedState.GlobalConsumptionMaterialDatas, materialTypedId: materialTypedId, siteId: siteId, dimensionId: dimensionId, mappedDimensionId: mappedDimensionId, exitIfNullConstraint: !value.HasValue, (formulatypedId, siteId, dimensionId) =>
                    {
                        return CreateConsumptionConstraint(formulatypedId, siteId, dimensionId);
                    }, (isInclude, materialConstraint) =>
                    {
                        // Only include constraints (non-ingredient materials) get the bound
                        // written onto the blob here. An unknown field name leaves the blob
                        // unchanged.
                        if (isInclude)
                        {
                            switch (fieldName)
                            {
                                case nameof(materialConstraint.Minimum): { materialConstraint.Minimum = value; break; }
                                case nameof(materialConstraint.Maximum): { materialConstraint.Maximum = value; break; }
                                // Visual values are divided by the consumption unit factor; for
                                // example, with a factor of 1000 a visual value of 500 is stored
                                // as 0.5.
                                case nameof(materialConstraint.VisualMinimum): { materialConstraint.Minimum = (value == null ? (double?)null : value.GetValueOrDefault() / MaterialConstraintFactor(unitConverterConsumption)); break; }
                                case nameof(materialConstraint.VisualMaximum): { materialConstraint.Maximum = (value == null ? (double?)null : value.GetValueOrDefault() / MaterialConstraintFactor(unitConverterConsumption)); break; }
                            }
                        }
                    });

                    if (mustRebuild)
                    {
                        rebuildModel = mustRebuild;
                    }
                    else
                    {
                        // This happens when a null value met no existing constraint, so there is
                        // nothing to update.
                        if (globalConsumptionIngredientData == null)
                        {
                            return;
                        }

                        // When the data already existed, the callback above was not run, so the
                        // value reaches the model only through this call on the solver variable.
                        SetGlobalConstraint(unitConverterConsumption, globalConsumptionIngredientData.SolverVariable, fieldName, value);
                    }
                }
                else
                {
                    // A model that may not be edited in place is rebuilt instead.
                    rebuildModel = true;
                }

                if (rebuildModel)
                {
                    EnsureSolverStatusRebuild();
                }
            }
        }

        /// <summary>
        /// Collects included formula ingredient data and fixed material amounts across the relevant
        /// dimensions. A dimensionId of -1 in a multi-dimension recipe covers all selected
        /// dimensions; otherwise only the given dimension is used. The include list comes from
        /// formulaIngredientDatasIncludes0 when it is given, and otherwise from each dimension's
        /// own optimization data.
        /// </summary>
        private async Task<(List<MultiblendFormulaIngredientData> formulaIngredientDatas,
                                List<KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>> allFixedAmountsMaterials)> GetDataForIncludeConstraint(int dimensionId, NorrorelTypedId materialTypedId,
                                                                                                                                                              Func<RecipeMultiblendDimensionData,
                                                                                                                                                              ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedAmountMaterials,
                                                                                                                                                              bool filterFirstLevel,
                                                                                                                                                              IEnumerable<MultiblendFormulaIngredientData>? formulaIngredientDatasIncludes0 = null)
        {

            List<int> dimensionIds = new List<int>();
            if (dimensionId == -1 && _recipeMultiblend.IsMultiDimension)
            {
                dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId));
            }
            else
            {
                dimensionIds.Add(dimensionId);
            }

            var formulaIngredientDatas = new List<MultiblendFormulaIngredientData>();
            var allFixedAmountsMaterials = new List<KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>>();

            foreach (int dimensionId1 in dimensionIds)
            {

                // The dimension data is always loaded, since the fixed amounts are read from it.
                var dimensionData = await GetDimensionData(dimensionId1);
                var formulaIngredientDatasIncludes = formulaIngredientDatasIncludes0 ?? dimensionData!.RecipeMultiblendDimensionOptimizationData.FormulaIngredientDatasIncludes;

                // A caller-supplied list is not tied to one dimension, so in a multi-dimension
                // recipe it is narrowed to the current one. Without this, the same ingredients
                // would be added once per dimension.
                if (formulaIngredientDatasIncludes0 != null && _recipeMultiblend.IsMultiDimension)
                {
                    formulaIngredientDatasIncludes = formulaIngredientDatasIncludes.Where(x => x.MappedDimensionId == dimensionId1);
                }

                if (filterFirstLevel)
                {
                    // Keeps only sub-level ingredients that sit directly under this material's
                    // formula.
                    formulaIngredientDatasIncludes = formulaIngredientDatasIncludes.Where(x => !x.MainLevelIngredient && x.FirstLevelFormulaTypedId == materialTypedId);
                }

                // Results from every dimension are appended, so a key in the fixed amounts may
                // appear once per dimension.
                formulaIngredientDatas.AddRange(formulaIngredientDatasIncludes);

                // The fixed amounts are read from the loaded dimension data.
                allFixedAmountsMaterials.AddRange(getFixedAmountMaterials(dimensionData!));
            }

            return (formulaIngredientDatas, allFixedAmountsMaterials);

        }

        /// <summary>
        /// Sums the fixed amounts for one site per material key. Entries for other sites are
        /// dropped, and the same key from several dimensions is added up; for example, 10 and 5 for
        /// one key give 15. The parallel path relies on ConcurrentDictionary.AddOrUpdate to combine
        /// values that arrive for the same key.
        /// </summary>
        private static ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> GetFixedAmountsMaterials(int siteId, List<KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>> allFixedAmountsMaterials, bool inParallel = false)
        {

            var fixedAmountsMaterials = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();

            // Filtering on the key's SiteId means that a siteId of -1 keeps only entries whose
            // site is also -1.
            var allFixedAmountsMaterialsBetterThousand = allFixedAmountsMaterials.Where(x => x.Key.SiteId == siteId);


            if (inParallel)
            {
                Parallel.ForEach(allFixedAmountsMaterialsBetterThousand, (x) =>
                {
                    fixedAmountsMaterials.AddOrUpdate(x.Key, x.Value, (key, current) => current + x.Value);
                });
            }
            else
            {
                allFixedAmountsMaterialsBetterThousand.ForEach(x =>
                {
                    fixedAmountsMaterials.AddOrUpdate(x.Key, x.Value, (key, current) => current + x.Value);
                });
            }

            return fixedAmountsMaterials;
        }
    }
}
