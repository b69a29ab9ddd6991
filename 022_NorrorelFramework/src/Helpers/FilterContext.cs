using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

using System.Diagnostics.CodeAnalysis;

namespace Norrorel.Framework.Helpers;

/// <summary>
/// Context object containing optional filters used for data queries.
/// </summary>
public class FilterContext
{
    /// <summary>
    /// The parent's entity id.
    /// Allows dropdown for children entities to be filtered based on the parent's Id.
    /// Name the query parameter with starting lowrecase, followed by _parentid.
    /// E.g. extprojection_parentid
    /// </summary>
    public int ParentEntityId { get; set; }

    /// <summary>
    /// The domain type name to filter for.
    /// </summary>
    public string? ForDomainTypeName { get; set; }

    /// <summary>
    /// Retrieves the selected customer IDs.
    /// The Token Model uses this to filter data. If Bestmix model should support filtering,
    /// it should also implement the Bestmix.Core.Interfaces.IDataFilterService interface using this.
    /// </summary>
    public Func<List<int>>? GetSelectedCustomersIds { get; set; }

    /// <summary>
    /// Retrieves the selected site IDs.
    /// The Token Model uses this to filter data. If Bestmix model should support filtering,
    /// it should also implement the Bestmix.Core.Interfaces.IDataFilterService interface using this.
    /// </summary>
    public Func<List<int>>? GetSelectedSitesIds { get; set; }
}
