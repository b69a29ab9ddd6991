/*
 * Argument setting a nullable net batch weight. IsVisualValue is false when the caller leaves it
 * out.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.HasNetBatchWeight;

public class SetNetBatchWeightArg : CustomFunctionArgument
{
    public SetNetBatchWeightArg(double? batchWeight, bool isVisualValue = false)
    {
        BatchWeight = batchWeight;
        IsVisualValue = isVisualValue;
    }

    public double? BatchWeight { get; set; }

    public bool IsVisualValue { get; set; }
}
