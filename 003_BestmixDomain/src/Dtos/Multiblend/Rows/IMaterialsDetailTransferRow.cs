/*
 * Transfer row that adds bounds, price, consumption, cost and from/till values to the base
 * transfer row.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public interface IMaterialsDetailTransferRow : IMaterialsDetailBaseTransferRow
{
    double? VisualMinimum { get; set; }
    double? VisualMaximum { get; set; }
    double? VisualPrice { get; set; }
    double? VisualConsumption { get; set; }
    double? VisualCostPerUnit { get; set; }
    double? VisualFrom { get; set; }
    double? VisualTill { get; set; }

    /// <summary>
    /// Json.NET ignores this flag too, like the base row's derived flags.
    /// </summary>
    [JsonIgnore]
    bool HasConstraint { get; }
}
