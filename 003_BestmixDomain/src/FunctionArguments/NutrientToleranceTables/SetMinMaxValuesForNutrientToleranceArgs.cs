/*
 * Batches edits to nutrient tolerance tables. Each ValueArg addresses one cell by nutrient id and
 * by base type, tolerance type, tolerance level and field name, and carries the new value for that
 * cell.
 */
#nullable disable
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.NutrientToleranceTables;
public class SetMinMaxValuesForNutrientToleranceArgs : CustomFunctionArgument
{
    public SetMinMaxValuesForNutrientToleranceArgs()
    {
        // Starts with an empty list, so callers can add items without a null check. The list
        // constructor keeps whatever it is given, including null.
        ValueArgs = new List<ValueArg>();
    }

    public SetMinMaxValuesForNutrientToleranceArgs(List<ValueArg> list)
    {
        ValueArgs = list;
    }

    public List<ValueArg> ValueArgs { get; set; }
        
    /// <summary>
    /// All members are nullable or strings, so a partly filled ValueArg is accepted here without
    /// any check.
    /// </summary>
    public class ValueArg
    {
        public ValueArg()
        {
        }

        public ValueArg(int? nutrientId, string baseTypeName, string toleranceTypeName, string toleranceLevelName,
            string fieldName, double? newValue)
        {
            NutrientId = nutrientId;
            BaseTypeName = baseTypeName;
            ToleranceTypeName = toleranceTypeName;
            ToleranceLevelName = toleranceLevelName;
            FieldName = fieldName;
            NewValue = newValue;
        }

        public int? NutrientId { get; set; }
        public string BaseTypeName { get; set; }
        public string ToleranceTypeName { get; set; }
        public string ToleranceLevelName { get; set; }
        public string FieldName { get; set; }
        public double? NewValue { get; set; }
    }
}
