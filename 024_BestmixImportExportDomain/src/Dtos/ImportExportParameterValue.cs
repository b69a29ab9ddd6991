/*
 * Holds one parameter's value for import/export in several typed slots. These cover text, dates,
 * numbers with a target and a minimum/maximum range, translated descriptions, field list
 * references and table rows, plus a unit and a sequence. Most slots have a value form and a target
 * form. HasValue is computed from the slots and is left out of the JSON.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportParameterValue
{
    public string ParameterCode { get; set; }
    public string ParameterDescription { get; set; }
    public string Value { get; set; }

    /// <summary>
    /// Read and written through DateOnlyConverter, and DataType.Date marks it in data annotations
    /// as a date without a time part.
    /// </summary>
    [JsonConverter(typeof(DateOnlyConverter))]
    [DataType(DataType.Date)]
    public DateTime? DateValue { get; set; }
    public string TargetValue { get; set; }

    [JsonConverter(typeof(DateOnlyConverter))]
    [DataType(DataType.Date)]
    public DateTime? DateTargetValue { get; set; }
    public double? NumericValue { get; set; }
    public double? NumericTargetValue { get; set; }
    public double? NumericMinimumValue { get; set; }
    public double? NumericMaximumValue { get; set; }
    public List<ImportExportTranslation> DescriptionValue { get; set; }
    public List<ImportExportTranslation> DescriptionTargetValue { get; set; }
    public ImportExportParameterFieldListValue FieldListValue { get; set; }
    public ImportExportParameterFieldListValue FieldListTargetValue { get; set; }
    public List<ImportExportParameterTableValue> TableValue { get; set; }
    public string UnitCode { get; set; }
    public int Sequence { get; set; }

    /// <summary>
    /// Evaluates the slots left to right and stops at the first that counts as filled. The field
    /// list slots count only when the reference object exists and has a FieldListCode. Because the
    /// null check comes first in each pair, a missing FieldListValue makes that term false instead
    /// of throwing.
    /// </summary>
    [JsonIgnore]
    public bool HasValue =>
        Value.IsNotNullOrEmpty() ||
        TargetValue.IsNotNullOrEmpty() ||
        DateValue.HasValue ||
        DateTargetValue.HasValue ||
        NumericValue.HasValue ||
        NumericTargetValue.HasValue ||
        NumericMinimumValue.HasValue ||
        NumericMaximumValue.HasValue ||
        DescriptionValue.IsNotNullOrEmpty() ||
        DescriptionTargetValue.IsNotNullOrEmpty() ||
        (FieldListValue != null && FieldListValue.FieldListCode.IsNotNullOrEmpty()) ||
        (FieldListTargetValue != null && FieldListTargetValue.FieldListCode.IsNotNullOrEmpty()) ||
        TableValue.IsNotNullOrEmpty();
}
