/*
 * Small state-holding classes for the multiblend optimizer: each one keeps a few public fields set
 * by its creator and exposes an instance method used as a LINQ predicate, selector or ForEach
 * action. Most of them filter blob values or model data by dimension, comparing nullable dimension
 * ids so that null matches only null. CompositionConsolidation and CompositionValueConsolidation
 * work as a pair to add solved formula amounts, weighted by forecast, into shared concurrent
 * totals, recursing into included formulas. Other classes apply minimum-forecast actions, flag
 * formulas that use unavailable or unpriced materials, and build constraints or constraint
 * variables. All fields must be set before the methods are handed to a query.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Entities;
using Bestmix.Optimization.OptimizationModel.Objective;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Filters a dimension's global consumption material data down to one data type, held in
        /// the transfer-type field.
        /// </summary>
        private sealed class GlobalConsumptionMaterialDataFilter<T>
            where T : BlobValue, new()
        {
            public MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataTypeTransfer;

            public Func<MultiblendOptimizerGlobalConsumptionMaterialData, bool> isOfTransferTypePredicate;

            public GlobalConsumptionMaterialDataFilter()
            {
            }

            /// <summary>
            /// The predicate delegate is created on first use and cached in the field, so later
            /// calls reuse the same delegate; set the type field before calling.
            /// </summary>
            internal IEnumerable<MultiblendOptimizerGlobalConsumptionMaterialData> GetGlobalConsumptionMaterialDatas(ModelDimensionData x)
            {
                return x.GlobalConsumptionMaterialDatas.Where(isOfTransferTypePredicate ?? (isOfTransferTypePredicate = IsOfTransferType));
            }

            internal bool IsOfTransferType(MultiblendOptimizerGlobalConsumptionMaterialData x)
            {
                return x.MultiblendOptimizerGlobalConsumptionMaterialDataType == multiblendOptimizerGlobalConsumptionMaterialDataTypeTransfer;
            }
        }

        private sealed class ModelDimensionDataByMappedDimension<T>
            where T : BlobValue, new()
        {
            public int? mappedDimensionId;

            public ModelDimensionDataByMappedDimension()
            {
            }

            /// <summary>
            /// Nullable equality: the ids match when both are null or both hold the same value, so
            /// null and 0 do not match because HasValue differs.
            /// </summary>
            internal bool MatchesMappedDimension(ModelDimensionData x)
            {
                int? mappedDimensionId = x.MappedDimensionId;
                int? num = this.mappedDimensionId;
                return (mappedDimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (mappedDimensionId.HasValue == num.HasValue);
            }
        }

        private sealed class SiteConstraintByDimension<T>
            where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension
        {
            public int? mappedDimensionId;

            public SiteConstraintByDimension()
            {
            }

            /// <summary>
            /// True for a constraint on the mapped dimension (null matches only null) whose site id
            /// is anything but -1; IsAllSites is the exact complement on site for the same
            /// dimension.
            /// </summary>
            internal bool IsSiteSpecific(T x)
            {
                int? dimensionId = x.DimensionId;
                int? num = this.mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue) && (x.SiteId != -1);
            }

            internal bool IsAllSites(T x)
            {
                int? dimensionId = x.DimensionId;
                int? num = this.mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue) && (x.SiteId == -1);
            }
        }

        private sealed class BlobValueByDimension<T, U>
            where T : BlobValueCollection<U>, new()
            where U : BlobValue, IHasDimension, new()
        {
            public int? mappedDimensionId;

            public BlobValueByDimension()
            {
            }

            internal bool MatchesDimension(U x)
            {
                int? dimensionId = x.DimensionId;
                int? num = this.mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue);
            }
        }

        /// <summary>
        /// Holds the shared state for consolidating formula compositions: solver status, an
        /// optional set collecting used ingredient ids, an optional global total per material and
        /// site, and the main formula used to resolve includes.
        /// </summary>
        private sealed class CompositionConsolidation
        {
            public SolverStatus solverStatus;

            public HashSet<NorrorelTypedId> usedIngredients;

            public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalConsolidatedComposition;

            public MultiblendFormula mainFormula;

            public CompositionConsolidation()
            {
            }

            /// <summary>
            /// Returns the sum of absolute amounts of this formula's own composition values; each
            /// value also adds amount times forecast into the shared totals. Example: forecast 100,
            /// values 0.2 and 0.3 give a return of 0.5 and contributions of 20 and 30.
            /// </summary>
            internal double ConsolidateComposition(ICanOptimize canOptimize, double forecast, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalComposition)
            {
                // A fresh per-call object carries the running total, so recursive calls for
                // includes keep their own total and do not change the caller's result.
                var consolidation = new CompositionValueConsolidation();
                consolidation.parent = this;
                consolidation.canOptimize = canOptimize;
                consolidation.forecast = forecast;
                consolidation.globalComposition = globalComposition;
                consolidation.actualTotal = 0d;
                Norrorel.Framework.Extensions.EnumerableExtensions.ForEach(consolidation.canOptimize.Composition, consolidation.AddCompositionValue);
                return consolidation.actualTotal;
            }
        }

        private sealed class CompositionValueConsolidation
        {
            public ICanOptimize canOptimize;

            public double actualTotal;

            public double forecast;

            public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalComposition;

            public CompositionConsolidation parent;

            public CompositionValueConsolidation()
            {
            }

            /// <summary>
            /// Processes one composition value; called once for each entry of the formula's
            /// composition.
            /// </summary>
            internal void AddCompositionValue(CompositionValue x)
            {
                // The ingredient set is optional; included formulas share the same parent, so
                // their ingredients are collected into it as well.
                if (parent.usedIngredients != null && x.IsIngredient)
                {
                    parent.usedIngredients.Add(x.MaterialTypedId);
                }

                // The key uses the site of the formula being consolidated, so an included
                // formula's materials are keyed by that formula's site.
                MultiblendOptimizerGlobalUsedMaterial usedMaterial = new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, canOptimize.SiteId, null);
                // When the solve did not succeed every amount counts as 0, yet keys are still
                // added to the dictionaries with a value of 0; a null absolute amount also counts
                // as 0.
                var amount = ((parent.solverStatus == SolverStatus.Solved) ? x.AmountAbsolute ?? 0.0 : 0.0);
                actualTotal += amount;
                double contribution = amount * forecast;
                if (parent.globalConsolidatedComposition != null)
                {
                    // An include is expanded by consolidating its formula with this value's
                    // contribution as the forecast, so nested amounts multiply: 0.2 of an include
                    // at forecast 100 gives 20, and a 0.5 share inside it adds 10. The include
                    // material itself is still added below.
                    if (x.IsInclude)
                    {
                        FormulaData includeFormula = parent.mainFormula.FormulaData.GetSelfOrInclude(x.MaterialTypedId);
                        // The recursive call passes no per-call dictionary, so included materials
                        // reach only the global consolidated totals.
                        parent.ConsolidateComposition(includeFormula, contribution, null);
                    }

                    // AddOrUpdate on a ConcurrentDictionary lets contributions from several
                    // formulas accumulate into the same key even when formulas are processed
                    // concurrently.
                    parent.globalConsolidatedComposition.AddOrUpdate(usedMaterial, contribution, (MultiblendOptimizerGlobalUsedMaterial key, double current) => { return current + contribution; });
                }

                if (this.globalComposition != null)
                {
                    this.globalComposition.AddOrUpdate(usedMaterial, contribution, (MultiblendOptimizerGlobalUsedMaterial key, double current) => { return current + contribution; });
                }
            }
        }

        /// <summary>
        /// Splits material constraints of the mapped dimension by whether their material and site
        /// pair appears in the used-material set, and creates new constraints through the supplied
        /// factory.
        /// </summary>
        private sealed class UsedMaterialConstraintBuilder<T>
            where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension, new()
        {
            public int? mappedDimensionId;

            public HashSet<MultiblendOptimizerGlobalUsedMaterial> usedMaterials;

            public HashSet<MultiblendOptimizerGlobalUsedMaterial> alreadyExistingMaterials;

            public Func<NorrorelTypedId, int, int?, T> createConstraint;

            public UsedMaterialConstraintBuilder()
            {
            }

            /// <summary>
            /// The key is built from the constraint's material and site with a null third argument,
            /// so lookups match entries that were built the same way.
            /// </summary>
            internal bool IsUnusedMaterial(T x)
            {
                int? dimensionId = x.DimensionId;
                int? num = mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue) && !usedMaterials.Contains(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId, null));
            }

            internal bool IsUsedMaterial(T x)
            {
                int? dimensionId = x.DimensionId;
                int? num = mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue) && usedMaterials.Contains(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId, null));
            }

            internal bool IsNotAlreadyExisting(MultiblendOptimizerGlobalUsedMaterial x)
            {
                return !alreadyExistingMaterials.Contains(x);
            }

            /// <summary>
            /// New constraints get the material and site from the used-material key and the
            /// dimension from the mapped dimension field.
            /// </summary>
            internal T CreateConstraint(MultiblendOptimizerGlobalUsedMaterial x)
            {
                return createConstraint(x.MaterialTypedId, x.SiteId, mappedDimensionId);
            }
        }

        /// <summary>
        /// Selects project formulas and user-set optimization types for one mapped dimension and
        /// pairs formulas with their forecast values.
        /// </summary>
        private sealed class ProjectFormulaSelection
        {
            public int? mappedDimensionId;

            public MultiblendOptimizer optimizer;

            public List<ProjectFormulasWithForecast> projectFormulas;

            public ProjectFormulaSelection()
            {
            }

            /// <summary>
            /// Only formulas marked Use in the mapped dimension pass; a null dimension matches only
            /// a null mapped id.
            /// </summary>
            internal bool IsUsedInDimension(FormulaProjectFormula formulaProjectFormula)
            {
                int? dimensionId = formulaProjectFormula.DimensionId;
                int? num = mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue) && formulaProjectFormula.Use;
            }

            /// <summary>
            /// With no forecast value the forecast is 1.0 for a batch project that has no forecast
            /// list and 0.0 otherwise; a null Value on an existing forecast falls back the same
            /// way.
            /// </summary>
            internal ProjectFormulasWithForecast CreateProjectFormulaWithForecast(dh<FormulaProjectFormula, IEnumerable<ForecastValue>> formulaWithForecasts, ForecastValue forecastValue)
            {
                return new ProjectFormulasWithForecast(formulaWithForecasts.formulaProjectFormula, forecastValue?.Value ?? ((optimizer._recipeMultiblend.IsBatchProject && optimizer._recipeMultiblend.ForecastList == null) ? 1.0 : 0.0));
            }

            internal bool MatchesDimension(FormulaProjectUserSetOptimizationType x)
            {
                int? dimensionId = x.DimensionId;
                int? num = mappedDimensionId;
                return (dimensionId.GetValueOrDefault() == num.GetValueOrDefault()) & (dimensionId.HasValue == num.HasValue);
            }
        }

        /// <summary>
        /// Applies the recipe's minimum-forecast action to formulas whose forecast is too low,
        /// without overriding optimization types the user set explicitly.
        /// </summary>
        private sealed class MinimumForecastCheck
        {
            public double minimumForecast;

            public HashSet<NorrorelTypedId> formulasUserSetOptimizationTypeHash;

            public ProjectFormulaSelection selection;

            public MinimumForecastCheck()
            {
            }

            /// <summary>
            /// Uses a tolerance of 1E-05: with minimum 10, a forecast of 9.999995 is not below,
            /// while 9.9999 is.
            /// </summary>
            internal bool IsBelowMinimumForecast(ProjectFormulasWithForecast x)
            {
                return x.Forecast - minimumForecast < -1E-05;
            }

            /// <summary>
            /// Formulas already typed as multiblend, and formulas whose type the user set, are left
            /// out of this check.
            /// </summary>
            internal bool IsNotMultiblendAndNotUserSet(ProjectFormulasWithForecast x)
            {
                return x.FormulaProjectFormula.OptimizationTypeName != BestmixMultiblendOptimizationType.Multiblend.Name && !formulasUserSetOptimizationTypeHash.Contains(x.FormulaProjectFormula.FormulaTypedId);
            }

            /// <summary>
            /// Starts from the formula's current type, so an action name not covered by the switch
            /// leaves the type unchanged.
            /// </summary>
            internal void ApplyMinimumForecastAction(ProjectFormulasWithForecast x)
            {
                string text = x.FormulaProjectFormula.OptimizationTypeName;
                switch (selection.optimizer._recipeMultiblend.MinimumForecastActionName)
                {
                    // Ignore marks the formula as loaded, clears its type and removes it from the
                    // shared selection list; because List<T> enumeration fails after a removal,
                    // this must not run while that same list is being enumerated.
                    case "Ignore":
                        x.FormulaProjectFormula.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
                        text = null;
                        selection.projectFormulas.Remove(x);
                        break;
                    case "Production":
                        text = BestmixMultiblendOptimizationType.Production.Name;
                        break;
                    case "Singleblend":
                        text = BestmixMultiblendOptimizationType.Singleblend.Name;
                        break;
                }

                // A user-set formula keeps its type, but under Ignore it is still marked loaded
                // and removed from the list.
                if (!formulasUserSetOptimizationTypeHash.Contains(x.FormulaProjectFormula.FormulaTypedId))
                {
                    x.FormulaProjectFormula.OptimizationTypeName = text;
                }
            }
        }

        /// <summary>
        /// Reports, per formula, used ingredients that are listed as not available and that the
        /// formula requires in a positive amount; messages go onto a shared concurrent queue.
        /// </summary>
        private sealed class NotAvailableMaterialCheck
        {
            public MultiblendOptimizer optimizer;

            public ConcurrentQueue<FormulaMessageRow> formulaErrors;

            public NotAvailableMaterialCheck()
            {
            }

            /// <summary>
            /// The tuple pairs a formula with the not-available materials keyed by material id.
            /// </summary>
            internal void CheckFormula(ValueTuple<FormulaData, List<ValueTuple<NorrorelTypedId, NotAvailableMaterial>>> x)
            {
                FormulaData formula = x.Item1;
                // Inner join on material id: only constraints with Use and IsIngredient set whose
                // material is listed as not available produce pairs; a material listed twice
                // yields two pairs, which only repeats the flag updates below.
                IEnumerable<ValueTuple<MaterialConstraint, NotAvailableMaterial>> constraintsWithNotAvailable = Enumerable.Join(Enumerable.Where(formula.MaterialConstraints, delegate (MaterialConstraint constraint)
                {
                    return constraint.Use && constraint.IsIngredient;
                }), x.Item2, (MaterialConstraint constraint) => constraint.MaterialTypedId, (ValueTuple<NorrorelTypedId, NotAvailableMaterial> notAvailable) => notAvailable.Item1, (MaterialConstraint constraint, ValueTuple<NorrorelTypedId, NotAvailableMaterial> notAvailable) => new ValueTuple<MaterialConstraint, NotAvailableMaterial>(constraint, notAvailable.Item2));
                HashSet<NorrorelTypedId> swingMaterialIds;
                // Swing materials are considered only when the recipe setting and the formula
                // model's flag make swing constraints apply; a null answer counts as not applying.
                if (BestmixApplySwingConstraintsSetting.ApplySwingConstraintsToFormula(optimizer._recipeMultiblend.ApplySwingConstraintsSettingName, formula.Model.ApplySwingConstraints).GetValueOrDefault())
                {
                    SwingConstraints swingConstraints = formula.SwingConstraints;
                    if (swingConstraints == null)
                    {
                        swingMaterialIds = null;
                    }
                    else
                    {
                        List<SwingMaterialConstraint> swingMaterialConstraints = swingConstraints.MaterialConstraints;
                        if (swingMaterialConstraints == null)
                        {
                            swingMaterialIds = null;
                        }
                        else
                        {
                            // Only active swing constraints with a minimum above 0 count, because
                            // only those force the material into the blend.
                            IEnumerable<SwingMaterialConstraint> activeSwingConstraints = Enumerable.Where(swingMaterialConstraints, delegate (SwingMaterialConstraint swingConstraint)
                            {
                                if (swingConstraint.Active)
                                {
                                    double? minimum = swingConstraint.Minimum;
                                    double num = 0.0;
                                    return (minimum.GetValueOrDefault() > num) & minimum.HasValue;
                                }

                                return false;
                            });
                            if (activeSwingConstraints == null)
                            {
                                swingMaterialIds = null;
                            }
                            else
                            {
                                IEnumerable<NorrorelTypedId> materialTypedIds = Enumerable.Select(activeSwingConstraints, (SwingMaterialConstraint swingConstraint) => swingConstraint.MaterialTypedId);
                                if (materialTypedIds == null)
                                {
                                    swingMaterialIds = null;
                                }
                                else
                                {
                                    swingMaterialIds = Enumerable.ToHashSet(materialTypedIds);
                                }
                            }
                        }
                    }
                }
                else
                {
                    swingMaterialIds = null;
                }

                HashSet<NorrorelTypedId> swingMaterialConstraintsByMaterialTypedId = swingMaterialIds;
                bool hasNoMarketPrice = false;
                bool hasNotAvailable = false;
                // A pair counts when the constraint's minimum or lower limit is above 0, or when
                // the material has a forcing swing constraint; with no swing set only the limits
                // decide.
                Norrorel.Framework.Extensions.EnumerableExtensions.ForEach(Enumerable.Select(Enumerable.Where(constraintsWithNotAvailable, delegate (ValueTuple<MaterialConstraint, NotAvailableMaterial> pair)
                {
                    double? minimum = pair.Item1.Minimum;
                    double num = 0.0;
                    if (!((minimum.GetValueOrDefault() > num) & minimum.HasValue))
                    {
                        double? lowerLimit = pair.Item1.LowerLimit;
                        num = 0.0;
                        if (!((lowerLimit.GetValueOrDefault() > num) & lowerLimit.HasValue))
                        {
                            return swingMaterialConstraintsByMaterialTypedId?.Contains(pair.Item1.MaterialTypedId) ?? false;
                        }
                    }

                    return true;
                }), (ValueTuple<MaterialConstraint, NotAvailableMaterial> pair) => new ValueTuple<NorrorelTypedId, NotAvailableMaterial>(pair.Item1.MaterialTypedId, pair.Item2)), delegate (ValueTuple<NorrorelTypedId, NotAvailableMaterial> notAvailable)
                {
                    // Each counted material sets one of two flags: no market price, or otherwise
                    // not available.
                    hasNoMarketPrice |= notAvailable.Item2.NoMarketPrice;
                    hasNotAvailable |= !notAvailable.Item2.NoMarketPrice;
                });
                // At most one message of each kind is queued per formula, however many materials
                // trigger it; a formula with both kinds gets two messages.
                if (hasNoMarketPrice)
                {
                    formulaErrors.Enqueue(new FormulaMessageRow(formula.GetTypedId(), new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_OptimizeMaterialsWithNoPriceButWithStock)));
                }

                if (hasNotAvailable)
                {
                    formulaErrors.Enqueue(new FormulaMessageRow(formula.GetTypedId(), new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_OptimizeMaterialsUnavailableButWithStock)));
                }
            }
        }

        /// <summary>
        /// Turns ingredient data into a constraint variable from its solver variable and contract,
        /// with a forecast taken from the supplied delegate.
        /// </summary>
        private sealed class ConstraintVariableFactory
        {
            public Func<MultiblendFormulaIngredientData, double> getForecast;

            public ConstraintVariableFactory()
            {
            }

            internal CreateConstraintVariable ToConstraintVariable(MultiblendFormulaIngredientData x)
            {
                return new CreateConstraintVariable(x.SolverVariable, x.Contract, getForecast(x));
            }
        }

        /// <summary>
        /// Selects the transfer constraint for one material, site and target dimension, with an
        /// optional extra filter.
        /// </summary>
        private sealed class TransferConstraintFilter<T>
            where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasTransfer, IHasUseMinMaxLowerUpperLimit, new()
        {
            public int? currentDimensionId;

            public NorrorelTypedId materialTypedId;

            public int siteId;

            public Func<T, bool> filter;

            public TransferConstraintFilter()
            {
            }

            /// <summary>
            /// Unlike the nullable matches elsewhere, a null current dimension id never matches,
            /// even a target dimension of 0. The constraint must also be in use and have a visual
            /// price, and the optional filter is applied last.
            /// </summary>
            internal bool Matches(T x)
            {
                int toDimensionId = x.ToDimensionId;
                int? num = currentDimensionId;
                if ((toDimensionId == num.GetValueOrDefault()) & (num.HasValue) && x.Use && (x.MaterialTypedId == materialTypedId) && x.SiteId == siteId && x.VisualPrice.HasValue && (filter == null || filter(x)))
                {
                    return true;
                }

                return false;
            }
        }

        private sealed partial class ModelDimensionDatasContext
        {
            public List<ModelDimensionData> modelDimensionDatas;

            public bool inParallel;

            public MultiblendOptimizer optimizer;

            public ModelDimensionDatasContext()
            {
            }

            /// <summary>
            /// Flattens the formula ingredient data of every model dimension into one list.
            /// </summary>
            internal List<MultiblendFormulaIngredientData> GetAllFormulaIngredientDatas()
            {
                return Enumerable.ToList(Enumerable.SelectMany(modelDimensionDatas, (ModelDimensionData x) => x.FormulaIngredientDatas));
            }

            /// <summary>
            /// The flattened list of fixed amounts is built on the first call and returned through
            /// the ref parameter; later calls that pass the same variable reuse it and skip the
            /// delegate, then the list is filtered for the site.
            /// </summary>
            internal ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> GetFixedAmountsMaterialsForSite(int siteId, Func<ModelDimensionData, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedAmountsMaterials, ref List<KeyValuePair<MultiblendOptimizerGlobalUsedMaterial, double>> allFixedAmountsMaterials)
            {
                if (allFixedAmountsMaterials == null)
                {
                    allFixedAmountsMaterials = Enumerable.ToList(Enumerable.SelectMany(modelDimensionDatas, (ModelDimensionData x) => getFixedAmountsMaterials(x)));
                }

                return MultiblendOptimizer.GetFixedAmountsMaterials(siteId, allFixedAmountsMaterials, inParallel);
            }

            /// <summary>
            /// Only constraints with a dimension id of -1 are tested, and the test is delegated to
            /// the optimizer's limit check; any other dimension id returns false.
            /// </summary>
            internal bool HasAllDimensionsMaterialRestriction(FormulaProjectMaterialConstraint x)
            {
                if (x.DimensionId == -1)
                {
                    return optimizer._hasMinMaxLowerUpperLimit.HasRestriction(x);
                }

                return false;
            }

            internal bool HasAllDimensionsMarketRestriction(FormulaProjectMaterialMarketConstraint x)
            {
                if (x.DimensionId == -1)
                {
                    return optimizer._hasMinMaxLowerUpperLimit.HasRestriction(x);
                }

                return false;
            }
        }
    }
}
