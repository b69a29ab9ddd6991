/*
 * Keeps consolidated material constraints under their domain keys and adds lookup by material,
 * site and dimension. Find builds a temporary constraint only to compute the matching key, so
 * lookups follow the same three- or four-part key rule as the constraint itself.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs;

public class FormulaProjectConsolidatedMaterialConstraintCollection : BlobValueCollection<FormulaProjectConsolidatedMaterialConstraint>
{
    public FormulaProjectConsolidatedMaterialConstraintCollection()
    {
    }

    public FormulaProjectConsolidatedMaterialConstraintCollection(IEnumerable<FormulaProjectConsolidatedMaterialConstraint> constraints)
    {
        // Entries are added through AddRange and so follow the base collection's rules for adding.
        AddRange(constraints);
    }

    public FormulaProjectConsolidatedMaterialConstraint Find(NorrorelTypedId materialTypedId, int siteId, int? dimensionId)
    {
        // The constructor takes the type name before the id, so the typed id's parts are passed in
        // that order; a null dimension gives the shorter key.
        return GetByDomainKey(new FormulaProjectConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, dimensionId)
            .DomainKey);
    }

    public override BlobValueCollection<FormulaProjectConsolidatedMaterialConstraint> WithoutEmpty()
    {
        // Rather than filtering, this returns a new collection built from every entry of this one.
        return new FormulaProjectConsolidatedMaterialConstraintCollection(this);
    }
}
