/*
 * Base row for a material transfer from one dimension to another at a site.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public interface IMaterialsDetailBaseTransferRow
{
    int MaterialId { get; set; }
    string MaterialTypeName { get; set; }
    int SiteId { get; set; }
    string Site { get; set; }
    int FromDimensionId { get; set; }
    string FromDimension { get; set; }
    int ToDimensionId { get; set; }
    string ToDimension { get; set; }
    bool Use { get; set; }

    /// <summary>
    /// Json.NET ignores these get-only flags, so they are never written to or read from JSON.
    /// </summary>
    [JsonIgnore]
    bool WithConsumption { get; }
    [JsonIgnore]
    bool Rejected { get; }
}
