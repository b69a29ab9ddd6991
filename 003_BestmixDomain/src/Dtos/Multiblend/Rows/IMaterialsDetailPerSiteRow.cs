/*
 * Row of a material's detail per site and dimension: use flag, bounds, consumption and
 * previous-solution consumption, cost, and from/till values.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public interface IMaterialsDetailPerSiteRow
{
    int MaterialId { get; set; }
    string MaterialTypeName { get; set; }
    int SiteId { get; set; }
    string Site { get; set; }
    int DimensionId { get; set; }
    string Dimension { get; set; }
    bool Use { get; set; }

    /// <summary>
    /// All visual values are nullable and settable.
    /// </summary>
    double? VisualMinimum { get; set; }
    double? VisualMaximum { get; set; }
    double? VisualConsumption { get; set; }
    double? VisualPreviousSolutionConsumption { get; set; }
    double? VisualCostPerUnit { get; set; }
    double? VisualFrom { get; set; }
    double? VisualTill { get; set; }
}
