/*
 * Records a snapshot of a production order kept in client-side shared state: a context entry
 * holding creation time, optimization status name and description, and a data entry holding
 * per-node composition, readable parameter values, nutrient analysis values and total price.
 * Execute appends both entries to the shared snapshot lists first and then fills the composition,
 * parameter and analysis parts in that order. Composition copies the order's per-node data.
 * Parameters left-join the template's readable parameters to the order's values. Analysis picks
 * nutrients from a selection table or from all cached nutrients, adds restricted constraints and
 * records either equation supply values or manually entered display values.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    /// <summary>
    /// Entity is the production order being captured. Everything else it reads or writes comes from
    /// the ProductionOrderSharedState passed as the pass-through object.
    /// </summary>
    [ExecutesSharedFunction("ProductionOrderTakeSnapshot", false)]
    public class ProductionOrderTakeSnapshot : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // These checks and the cast below all run before any snapshot entry is added, so
            // failing any of them leaves the shared Snapshots lists unchanged.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderTakeSnapshot requires ProductionOrderSharedState");
            ProductionOrderSharedState sharedState = (ProductionOrderSharedState)args.PassThroughObject;

            // The argument supplies Description, which is stored in the context, and
            // NutrientSelectionTableId, which is not stored and only decides which nutrients the
            // analysis covers.
            var am = args.Json.FromJson<ProductionOrderTakeSnapshotArg>();
            Ensure.That(am != null, "SharedFunction ProductionOrderTakeSnapshot requires ProductionOrderTakeSnapshotArg");

            Bestmix.Domain.DomainObjects.Procision.ProductionOrder mainProductionOrder = Entity;

            // SNAPSHOT CONTEXT - IN MEMORY (createdAt/calcStatus/description ipv db-velden)
            System.DateTime createdAtSnapshot = System.DateTime.Now;
            string calcStatusSnapshot = base.Entity.OptimizationStatusName;
            string snapshotDescriptionSnapshot = am.Description;
            int? nutrientSelectionTableIdSnapshot = am.NutrientSelectionTableId;

            // The composition data gets the same material tree that SetSnapshotComposition later
            // uses to resolve node ids.
            ProductionOrderSnapshotCompositionData snapshotCompositionData = new ProductionOrderSnapshotCompositionData(sharedState.MaterialTree);
            // The analysis and parameter containers start empty and are filled by the awaited
            // calls at the end of Execute.
            ProductionOrderSnapshotAnalysisData snapshotAnalysisData = new();
            ProductionOrderSnapshotParametersData snapshotParametersData = new();
            // The price is read once here and may be null.
            double? snapshotTotalPrice = mainProductionOrder.TotalPrice;

            ProductionOrderSnapshotContext snapshotContext = new ProductionOrderSnapshotContext(createdAtSnapshot, calcStatusSnapshot, snapshotDescriptionSnapshot);
            ProductionOrderSnapshotData snapshotData = new ProductionOrderSnapshotData(snapshotCompositionData, snapshotAnalysisData, snapshotParametersData, snapshotTotalPrice);

            // The context and data are appended as a pair before the three Set steps fill them. If
            // one of those steps throws, the pair stays in the lists with only the parts filled so
            // far.
            sharedState.Snapshots.SnapshotContexts.Add(snapshotContext);
            sharedState.Snapshots.SnapshotData.Add(snapshotData);


            // SNAPSHOT COMPOSITION
            SetSnapshotComposition(mainProductionOrder, sharedState, snapshotCompositionData);

            // Parameters and then analysis are awaited one after the other, after the synchronous
            // composition step.
            await SetSnapshotParameters(mainProductionOrder, sharedState, snapshotParametersData);
            await SetSnapshotAnalysis(mainProductionOrder, sharedState, snapshotAnalysisData, nutrientSelectionTableIdSnapshot);

            return FunctionResponse.Ok();
        }


        #region SnapshotComposition

        /// <summary>
        /// Adds one composition entry per node in the main order's production data, in ascending
        /// node id order. The shared data must hold an entry for the main order's id, and
        /// NrOfBatches must have a value.
        /// </summary>
        private static void SetSnapshotComposition(Bestmix.Domain.DomainObjects.Procision.ProductionOrder mainProductionOrder, ProductionOrderSharedState sharedState, ProductionOrderSnapshotCompositionData snapshotCompositionData)
        {
            // FULL PRODUCTION ORDER DATA
            var productionOrderData = sharedState.ProductionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[mainProductionOrder.Id].OrderBy(x => x.Key);

            // MAIN ORDER NUMBERS OF BATCHES
            int mainOrderNumberOfBatches = mainProductionOrder.NrOfBatches.Value;

            MaterialTree materialTree = sharedState.MaterialTree;


            // ADD COMPOSITIONS NODES BETWEEN
            foreach (var singleOrder in productionOrderData)
            {
                // Resolves the node id to the domain id and type name stored beside the node's
                // data.
                var x = materialTree.GetTypedIdForNodeId(singleOrder.Key, false);
                // Every node gets the main order's batch count, not one of its own. Assigning by
                // key replaces any entry already present for the same node id.
                snapshotCompositionData.SnapshotCompositionDataByNodeId[singleOrder.Key] = new SnapshotCompositionNodeData(singleOrder.Value, mainOrderNumberOfBatches, x.Id, x.DomainTypeName);
            }
        }

        #endregion

        #region SnapshotParameters

        private static async Task SetSnapshotParameters(Bestmix.Domain.DomainObjects.Procision.ProductionOrder mainProductionOrder, ProductionOrderSharedState sharedState, ProductionOrderSnapshotParametersData snapshotParametersData)
        {
            // Starts from the template's parameters that have read permission, ordered by
            // Sequence, and left-joins the order's values on ParameterId, so a parameter with no
            // value still yields a row. The rows are grouped by ParameterId and then keyed by
            // ParameterValueType. Two rows with the same pair make ToDictionary throw, for example
            // when the order holds two values for one parameter, since both rows take the type
            // from the same template entry.
            Dictionary<int, Dictionary<string, SnapshotParameterValue>> parameterDictionary = (from a in (from extraInformationParameter in sharedState.Template.ExtraParameterInformationValues.Where(x => x.Parameter.HasReadPermission).OrderBy(x=>x.Sequence).ToList()
                                                                                                          join parameterValue in mainProductionOrder.ParameterValues on extraInformationParameter.ParameterId equals parameterValue.ParameterId into LeftJoined
                                                                                                         from parameterValue in LeftJoined.DefaultIfEmpty() 
                                                                                                          select new { extraInformationParameter, parameterValue }).AsEnumerable()
                                                                                      select CreateSnapshotParameterValue(a.extraInformationParameter, a.parameterValue))
                                                                                                       .GroupBy(x => x.ParameterId)
                                                                                                       .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.ParameterValueType));


            // The nested dictionaries are added as built: parameter id, then value type, then the
            // snapshot value.
            snapshotParametersData.SnapshotParametersValuesByTypeByParameterId.AddRange(parameterDictionary);
        }

        /// <summary>
        /// Builds one snapshot value from a template entry and its joined value. The id and value
        /// type always come from the template entry, never from the value.
        /// </summary>
        private static SnapshotParameterValue CreateSnapshotParameterValue(ExtraParameterInformationValue extraInformationParameter, ParameterValue parameterValue)
        {
            // A null here is the left join's DefaultIfEmpty row for a parameter that has no value
            // on the order.
            if (parameterValue == null)
            {
                return new SnapshotParameterValue(extraInformationParameter.ParameterId, extraInformationParameter.ParameterValueType);
            }

            // The snapshot keeps the Clone result rather than the order's own ParameterValue
            // instance.
            ParameterValue clonedParameterValue = parameterValue.Clone();

            return new SnapshotParameterValue(extraInformationParameter.ParameterId, extraInformationParameter.ParameterValueType, clonedParameterValue);
        }


        #endregion

        #region SnapshotAnalysis

        /// <summary>
        /// Builds analysis rows in three steps: allowed value types from the product, selected
        /// nutrients and their flags, then one row per selected nutrient, flagged type and present
        /// display value.
        /// </summary>
        private async Task SetSnapshotAnalysis(Bestmix.Domain.DomainObjects.Procision.ProductionOrder mainProductionOrder, ProductionOrderSharedState sharedState, ProductionOrderSnapshotAnalysisData snapshotAnalysisData, int? nutrientSelectionTableId)
        {
            var mainProduct = sharedState.ProductsById[mainProductionOrder.ProductId];
            // Percentual products allow the non-absolute types, others all non-concentrate types,
            // both taken from the liquid recipe setting. Types removed below are then never
            // written, whatever the selection flags say.
            HashSet<BestmixFormulaNutrientValueType> nutrientConstraintTypes = mainProduct.IsPercentual ? FormulaNutrientConstraintHelper.GetNonAbsolute(mainProduct.LiquidRecipe).ToHashSet() : FormulaNutrientConstraintHelper.GetAllNonConcentrate(mainProduct.LiquidRecipe).ToHashSet();
            if (mainProduct.HasInvalidReferenceNutrientAndValue)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            }

            if (!mainProduct.Density.HasValue)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }

            List<NutrientSelectionValue> nutrientSelectionValues = new List<NutrientSelectionValue>();
            if (nutrientSelectionTableId.HasValue)
            {
                // With a table id, the selection comes from that shared table.
                nutrientSelectionValues = sharedState.NutrientSelectionTablesById.GetValueForKey(nutrientSelectionTableId.Value).NutrientSelectionValues.ToList();
            }
            else
            {
                // Without a table, every cached nutrient is selected with all flags on, and a
                // missing Sequence becomes int.MaxValue so that nutrient sorts last.
                BusinessServices.ListObjectCache.Get<ListNutrient>().ForEach(x=>nutrientSelectionValues.Add(new NutrientSelectionValue() { NutrientId = x.Id, Sequence = x.Sequence.GetValueOrDefault(int.MaxValue), Absolute = true, OnProduct = true, OnDryMatter = true, OnReferenceNutrient = true, OnVolume = true}));
            }

            List<NutrientSelectionValue> nutrientSelectionValuesStillValid = new List<NutrientSelectionValue>();
            if (nutrientSelectionValues != null && nutrientSelectionValues.Any())
            {
                // The animal type filter applies only to table selections and only when
                // AnimalTypeId is not -1. The cached all-nutrient list is never filtered.
                if (nutrientSelectionTableId.HasValue && mainProduct.AnimalTypeId != -1)
                {
                    // PRODUCTSET HAS AN ANIMALTYPE, SO ALIGN nutrientSelectionValues TO THAT ANIMALTYPE
                    nutrientSelectionValuesStillValid = nutrientSelectionValues.Where(x => x.AnimalTypeIds.Contains(mainProduct.AnimalTypeId)).ToList();
                }
                else
                {
                    nutrientSelectionValuesStillValid = nutrientSelectionValues.ToList();
                }
            }

            // Copies each selection into a new object so the flags set below do not touch the
            // table's own values. OnVolume is not copied, and a NutrientId that occurs twice makes
            // ToDictionary throw.
            var nutrientSelectionValuesByNutrientId = nutrientSelectionValuesStillValid.ToDictionary(x => x.NutrientId, x => new NutrientSelectionValue { NutrientId= x.NutrientId, Sequence = x.Sequence, Absolute = x.Absolute, OnProduct = x.OnProduct, OnDryMatter = x.OnDryMatter, OnReferenceNutrient = x.OnReferenceNutrient });

            // DE HAISS RESTRICTIONS GAAN VOORKOMEN
            HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(BusinessServices, sharedState.SolverModelOptimizationType, true);
            // Each restricted nutrient constraint is forced into the selection. For example, with
            // a table entry for nutrient 5 that has only OnProduct set and a restricted OnDM
            // constraint on nutrient 5, the entry ends up with both OnProduct and OnDryMatter.
            mainProduct.NutrientConstraints.Where(hasMinMaxLowerUpperLimit.HasRestriction).ForEach(x =>
            {
                NutrientSelectionValue? y = nutrientSelectionValuesByNutrientId.GetValueForKey(x.NutrientId);
                if (y == null)
                {
                    // A nutrient not selected, including one removed by the animal type filter, is
                    // added with all flags off and Sequence int.MaxValue, so only the flag for
                    // this constraint's type gets set.
                    y = new NutrientSelectionValue() { NutrientId = x.NutrientId, Sequence = int.MaxValue };
                    nutrientSelectionValuesByNutrientId.Add(x.NutrientId, y);
                }

                // The match is on the type's Name string. A constraint of any other type adds the
                // entry without setting a flag.
                if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                {
                    y.Absolute = true;
                }
                else if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    y.OnProduct = true;
                }
                else if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
                {
                    y.OnDryMatter = true;
                }
                else if (x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
                {
                    y.OnReferenceNutrient = true;
                }
            });

            // Rows are produced in Sequence order. For each nutrient they follow the order
            // Absolute, OnProduct, OnDM, OnRef.
            nutrientSelectionValuesByNutrientId.Values.OrderBy(x=>x.Sequence).ForEach(x =>
            {
                Bestmix.Domain.Blobs.AnalysisValue? analysisValue = mainProduct.Analysis.GetByNutrientId(x.NutrientId);
                // A selected nutrient without an analysis value on the product produces no rows.
                if (analysisValue == null)
                {
                    return;
                }

                // When SupplyFromEquation is true, only supply values are recorded. When it is
                // null or false, control falls through to the manual display values.
                if (analysisValue.SupplyFromEquation.HasValue)
                {
                    if (analysisValue.SupplyFromEquation.Value)
                    {
                        // TAKE SUPPLY ONLY
                        if (x.Absolute && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.Absolute))
                        {
                            // A row needs the flag, an allowed type and a non-null value. For a
                            // percentual product with Absolute and OnProduct flagged, only the
                            // OnProduct supply row is written.
                            if (analysisValue.DisplaySupplyValueAbsolute?.Value != null)
                            {
                                // Absolute rows use AbsoluteNumberOfDecimals, and every other type
                                // uses WeightBaseNumberOfDecimals.
                                snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.Absolute, analysisValue.DisplaySupplyValueAbsolute.Value, analysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals));
                            }
                        }

                        if (x.OnProduct && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.OnProduct))
                        {
                            if (analysisValue.DisplaySupplyValueOnProduct?.Value != null)
                            {
                                snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.OnProduct, analysisValue.DisplaySupplyValueOnProduct.Value, analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                            }
                        }

                        if (x.OnDryMatter && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.OnDM))
                        {
                            if (analysisValue.DisplaySupplyValueOnDryMatter?.Value != null)
                            {
                                snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.OnDM, analysisValue.DisplaySupplyValueOnDryMatter.Value, analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                            }
                        }

                        if (x.OnReferenceNutrient && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.OnRef))
                        {
                            if (analysisValue.DisplaySupplyValueOnReferenceNutrient?.Value != null)
                            {
                                snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.OnRef, analysisValue.DisplaySupplyValueOnReferenceNutrient.Value, analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                            }
                        }

                        // This return ends only this nutrient's lambda. Manual values are skipped
                        // for it, and the loop moves on to the next nutrient.
                        return;
                    }
                }


                // ELSE NO EQUATION, TAKE MANUAL INPUT VALUES
                // NEEM DEZE WAARDEN OP (ALS DEZE BESTAAN)
                if (x.Absolute && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.Absolute))
                {
                    // The same checks as the supply branch apply here, reading the DisplayValue
                    // properties instead of the DisplaySupplyValue ones.
                    if (analysisValue.DisplayValueAbsolute?.Value != null)
                    {
                        snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.Absolute, analysisValue.DisplayValueAbsolute.Value, analysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals));
                    }
                }

                if (x.OnProduct && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.OnProduct))
                {
                    if (analysisValue.DisplayValueOnProduct?.Value != null)
                    {
                        snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.OnProduct, analysisValue.DisplayValueOnProduct.Value, analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                    }
                }

                if (x.OnDryMatter && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.OnDM))
                {
                    if (analysisValue.DisplayValueOnDryMatter?.Value != null)
                    {
                        snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.OnDM, analysisValue.DisplayValueOnDryMatter.Value, analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                    }
                }

                if (x.OnReferenceNutrient && nutrientConstraintTypes.Contains(BestmixFormulaNutrientValueType.OnRef))
                {
                    if (analysisValue.DisplayValueOnReferenceNutrient?.Value != null)
                    {
                        snapshotAnalysisData.SnapshotAnalysisData.Add(new SnapshotAnalysisData(x.NutrientId, BestmixFormulaNutrientValueType.OnRef, analysisValue.DisplayValueOnReferenceNutrient.Value, analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                    }
                }
            });

        }

        #endregion

    }

}
