/*
 * Collects the parameter values of one snapshot in a two-level dictionary, keyed first by
 * parameter id and then by value type string, with a SnapshotParameterValue at each leaf.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshotParametersData
{
    public ProductionOrderSnapshotParametersData()
    {
        SnapshotParametersValuesByTypeByParameterId =
            new Dictionary<int, Dictionary<string, SnapshotParameterValue>>();
    }

    /// <summary>
    /// Example: parameter 5 with both a "Minimum" and a "Maximum" entry sits under outer key 5 with
    /// two inner keys.
    /// </summary>
    public Dictionary<int, Dictionary<string, SnapshotParameterValue>> SnapshotParametersValuesByTypeByParameterId { get; }
}

public readonly struct SnapshotParameterValue
{
    public SnapshotParameterValue(int parameterId, string parameterValueType)
    {
        // Assigned explicitly so every property of the readonly struct is set. The three-argument
        // constructor chains here and then overwrites it.
        ParameterValue = null;
        ParameterId = parameterId;
        ParameterValueType = parameterValueType;
    }

    public SnapshotParameterValue(int parameterId, string parameterValueType, ParameterValue parameterValue) :
        this(parameterId, parameterValueType)
    {
        ParameterValue = parameterValue;
    }

    public int ParameterId { get; }
    public string ParameterValueType { get; }

    public ParameterValue ParameterValue { get; }
}
