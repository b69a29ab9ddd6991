/*
 * Converts batch weights between the stored base unit and the working data set's composition unit
 * system. The Visualize methods fill the visual fields from stored values. SetBatchWeight goes the
 * other way. CalculateNetBatchWeight derives a net weight by dividing by the evaporation factor.
 * Every conversion goes through one composition converter, which is either passed in or built from
 * the shared business services by the first call that needs it. Entities that also carry an on-top
 * value get the visual weight and the composition unit id copied into it.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers;

public class BatchWeightHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Not readonly, because SetUnitConverterCompositionCalculatorIfNeeded fills it later when the
    /// constructor received null. Each use below is preceded by that call.
    /// </summary>
    private UnitConverterComposition _unitConverterCompositionCalculator;

    public BatchWeightHelper(
        IBestmixSharedBusinessServices businessServices,
        UnitConverterComposition unitSystemCompositionCalculator)
    {
        _businessServices = businessServices;
        _unitConverterCompositionCalculator = unitSystemCompositionCalculator;
    }

    /// <summary>
    /// Leaves the converter null, so it is built on first use.
    /// </summary>
    public BatchWeightHelper(IBestmixSharedBusinessServices businessServices) : this(businessServices, null)
    {
    }

    public async Task VisualizeBatchWeight(IHasBatchWeight entity)
    {
        await VisualizeBatchWeight([entity]);
    }

    public async Task VisualizeNetBatchWeight(IHasNetBatchWeight entity)
    {
        await VisualizeNetBatchWeight([entity]);
    }

    /// <summary>
    /// Overload for typed lists. It copies the list into a List&lt;IHasBatchWeight&gt; so the
    /// interface-based overload below can process it.
    /// </summary>
    public async Task VisualizeBatchWeight<T>(List<T> entitiesWithBatchWeight) where T : IHasBatchWeight
    {
        await VisualizeBatchWeight(entitiesWithBatchWeight.Cast<IHasBatchWeight>().ToList());
    }

    public async Task VisualizeBatchWeight(List<IHasBatchWeight> entities)
    {
        await SetUnitConverterCompositionCalculatorIfNeeded();

        var workingDataSet = _businessServices.WorkingDataSet;

        foreach (var entity in entities)
        {
            var value = GetBatchWeight(entity);
            // The stored value may be the override (see GetBatchWeight). After conversion it also
            // goes through ApplyWithTolerance, a step the net weight path does not take.
            entity.VisualBatchWeight = _unitConverterCompositionCalculator
                .ConvertValueFromBaseToUnitSystem(value)
                .ApplyWithTolerance();

            if (entity is IHasBatchWeightOnTop batchWeightOnTopEntity)
            {
                batchWeightOnTopEntity.VisualBatchWeightOnTop.VisualValue = batchWeightOnTopEntity.VisualBatchWeight;
                // Tags the on-top value with the unit it is expressed in. The null-forgiving
                // operator means a working data set without a unit system throws here.
                batchWeightOnTopEntity.VisualBatchWeightOnTop.UnitId = workingDataSet.UnitSystem!.CompositionUnitId;
            }
        }
    }

    public async Task VisualizeNetBatchWeight(List<IHasNetBatchWeight> entities)
    {
        await SetUnitConverterCompositionCalculatorIfNeeded();

        var workingDataSet = _businessServices.WorkingDataSet;

        foreach (var entity in entities)
        {
            var value = GetNetBatchWeight(entity);
            entity.VisualNetBatchWeight = _unitConverterCompositionCalculator.ConvertValueFromBaseToUnitSystem(value);

            if (entity is IHasNetBatchWeightOnTop netBatchWeightOnTopEntity)
            {
                netBatchWeightOnTopEntity.VisualNetBatchWeightOnTop.VisualValue =
                    netBatchWeightOnTopEntity.VisualNetBatchWeight;
                netBatchWeightOnTopEntity.VisualNetBatchWeightOnTop.UnitId =
                    workingDataSet.UnitSystem!.CompositionUnitId;
            }
        }
    }

    private async Task SetUnitConverterCompositionCalculatorIfNeeded()
    {
        if (_unitConverterCompositionCalculator == null)
            _unitConverterCompositionCalculator = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
    }

    /// <summary>
    /// Prefers the override when the entity supports one and it has a value. For example, an
    /// override of 800 with BatchWeight 1000 yields 800, and a null override yields 1000.
    /// </summary>
    public static double? GetBatchWeight(IHasBatchWeight entity)
    {
        if (entity is IHasBatchWeightOverride batchWeightOverride)
            if (batchWeightOverride.BatchWeightOverride.HasValue)
                return batchWeightOverride.BatchWeightOverride;

        return entity.BatchWeight;
    }

    public static double? GetNetBatchWeight(IHasNetBatchWeight entity)
    {
        return entity.NetBatchWeight;
    }

    /// <summary>
    /// The inverse of VisualizeBatchWeight: the entered value is kept as the visual weight and
    /// converted back to base for BatchWeight. Any override is left untouched, so GetBatchWeight
    /// may still return the override afterwards.
    /// </summary>
    public async Task SetBatchWeight(IHasBatchWeight entity, double? visualBatchWeight)
    {
        entity.VisualBatchWeight = visualBatchWeight;
        await SetUnitConverterCompositionCalculatorIfNeeded();
        entity.BatchWeight = _unitConverterCompositionCalculator.ConvertValueFromUnitSystemToBase(visualBatchWeight);

        if (entity is IHasBatchWeightOnTop formulaHasBatchWeightOnTopEntity)
        {
            formulaHasBatchWeightOnTopEntity.VisualBatchWeightOnTop.VisualValue = visualBatchWeight;
            var workingDataSet = _businessServices.WorkingDataSet;
            formulaHasBatchWeightOnTopEntity.VisualBatchWeightOnTop.UnitId = workingDataSet.UnitSystem!.CompositionUnitId;
        }
    }

    /// <summary>
    /// Net weight is the batch weight divided by the evaporation factor, in base units. For
    /// example, 1000 with a factor of 0.8 gives 1250. With isVisualValue the input is first
    /// converted from the unit system to base.
    /// </summary>
    public async Task CalculateNetBatchWeight(IHasNetBatchWeight entity, double? batchWeight, bool isVisualValue = false)
    {
        // A null weight or a zero factor clears the net weight instead of producing an infinite
        // result from dividing by zero.
        if (batchWeight == null || entity.EvaporationFactor == 0)
        {
            entity.NetBatchWeight = null;
            return;
        }

        if (isVisualValue)
        {
            await SetUnitConverterCompositionCalculatorIfNeeded();
            batchWeight = _unitConverterCompositionCalculator.ConvertValueFromUnitSystemToBase(batchWeight);
        }

        entity.NetBatchWeight = batchWeight / entity.EvaporationFactor;
    }
}
