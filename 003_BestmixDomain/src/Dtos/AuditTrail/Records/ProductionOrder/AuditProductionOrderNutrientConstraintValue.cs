/*
 * Pairs a nullable nutrient value with a nullable from-equation flag so the two can be stored
 * together as JSON.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder
{
  public class AuditProductionOrderNutrientConstraintValue
  {
    public AuditProductionOrderNutrientConstraintValue() { }
    public AuditProductionOrderNutrientConstraintValue(bool? isFromEquation, double? value)
    {
      IsFromEquation = isFromEquation;
      Value = value;
    }

    /// <summary>
    /// The JSON names are shortened, so {"FromEq":true,"Val":1.5} maps to IsFromEquation true and
    /// Value 1.5.
    /// </summary>
    [JsonProperty("FromEq")]
    public bool? IsFromEquation { get; set; }

    [JsonProperty("Val")]
    public double? Value { get; set; }
  }
}
