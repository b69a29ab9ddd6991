using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Procision;

/// <summary>
/// A material the production order project requires, with the minimum and maximum of its global
/// consolidated material constraint. When the material is a production order, its tree gives the
/// materials; otherwise the material itself is the only one.
/// </summary>
public class RequiresMaterial
{
    public RequiresMaterial(ConsolidatedMaterialConstraint materialConstraint)
    {
        ProductionOrderTypedId = materialConstraint.MaterialTypedId;
        MaterialTypedIds = [materialConstraint.MaterialTypedId];
        Minimum = materialConstraint.Minimum;
        Maximum = materialConstraint.Maximum;
    }

    public NorrorelTypedId ProductionOrderTypedId { get; }

    public List<NorrorelTypedId> MaterialTypedIds { get; }

    public double? Minimum { get; }

    public double? Maximum { get; }

    public int? AssortmentId { get; set; }
}
