/*
 * Pairs a unit system with a nutrient, and Id joins both ids with a bar, so unit system 3 and
 * nutrient 12 give "3|12". For each of weight base, volume base and absolute, the row stores a
 * unit id, display decimals and report decimals. The unit object properties resolve these ids to
 * list objects on read, and their setters write back only the id.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingUnitSystemNutrientRow : BatchProcessingRowBase
{
    public int UnitSystemId { get; set; }

    public int NutrientId { get; set; }

    [JsonIgnore] 
    public override string Id => $"{UnitSystemId}|{NutrientId}";

    public int WeightBaseUnitId { get; set; }

    public int WeightBaseDecimals { get; set; }

    public int WeightBaseReportDecimals { get; set; }

    public int VolumeBaseUnitId { get; set; }

    public int VolumeBaseDecimals { get; set; }

    public int VolumeBaseReportDecimals { get; set; }

    public int AbsoluteUnitId { get; set; }

    public int AbsoluteDecimals { get; set; }

    public int AbsoluteReportDecimals { get; set; }

    [JsonIgnore]
    public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId);

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

    [FieldToken("Field_Unit")]
    public int? UnitId { get; set; }

    [JsonIgnore]
    public ListUnit WeightBaseUnit
    {
        get => GetListObject<ListUnit>(WeightBaseUnitId);
        set
        {
            // Assigning a unit equal to the current one leaves the id untouched, so the row's
            // JSON, which HasChanges compares against, does not change.
            if (Equals(WeightBaseUnit, value))
            {
                return;
            }

            WeightBaseUnitId = value.Id;
        }
    }

    [JsonIgnore]
    public ListUnit VolumeBaseUnit
    {
        get => GetListObject<ListUnit>(VolumeBaseUnitId);
        set
        {
            // This has the same equality guard as the weight base unit setter, applied to the
            // volume base unit id.
            if (Equals(VolumeBaseUnit, value))
            {
                return;
            }

            VolumeBaseUnitId = value.Id;
        }
    }

    [JsonIgnore]
    public ListUnit AbsoluteUnit
    {
        get => GetListObject<ListUnit>(AbsoluteUnitId);
        set
        {
            // This has the same equality guard, applied to the absolute unit id.
            if (Equals(AbsoluteUnit, value))
            {
                return;
            }

            AbsoluteUnitId = value.Id;
        }
    }

}
