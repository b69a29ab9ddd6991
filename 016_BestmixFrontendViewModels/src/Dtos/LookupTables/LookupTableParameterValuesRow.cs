/*
 * Unpacks a LookupTableParameterValues into dictionaries so values can be reached by column. Input
 * and result parameter values share one map keyed by parameter id, and nutrient constraint values
 * are keyed by their constraint key.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Dtos.LookupTables;

public class LookupTableParameterValuesRow
{
    public Dictionary<int, ParameterValue> Values { get; } = new Dictionary<int, ParameterValue>();

    public Dictionary<string, LookupTableNutrientConstraintValue> NutrientConstraintValues { get; } = new Dictionary<string, LookupTableNutrientConstraintValue>();

    public LookupTableParameterValuesRow(LookupTableParameterValues parameterValues)
    {
        LookupTableParameterValues = parameterValues;

        // Dictionary.Add throws ArgumentException on a repeated id, and that includes an id that
        // appears in both the input and result lists.
        foreach(var value in parameterValues.InputParameterValues)
        {
            Values.Add(value.ParameterId, value);
        }

        foreach(var value in parameterValues.ResultParameterValues)
        {
            Values.Add(value.ParameterId, value);
        }

        foreach(var value in parameterValues.NutrientConstraintValues)
        {
            NutrientConstraintValues.Add(value.NutrientConstraintKey, value);
        }
    }

    /// <summary>
    /// Index is forwarded from the wrapped values, not stored.
    /// </summary>
    public int Index => LookupTableParameterValues.Index;

    public LookupTableParameterValues LookupTableParameterValues { get; }
}
