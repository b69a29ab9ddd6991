/*
 * Payload for an edited global external sum constraint at a site and optional dimension, which
 * also derives the domain key that identifies the edited object.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalExternalSumConstraintValueChangedEventArgs : EventArgs
{
    public GlobalExternalSumConstraintValueChangedEventArgs(
        int constraintTypedId,
        int siteId,
        int dimensionId,
        string fieldName,
        object newValue)
    {
        // The constructor parameter constraintTypedId is stored as ConstraintId.
        ConstraintId = constraintTypedId;
        SiteId = siteId;
        DimensionId = dimensionId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public int ConstraintId { get; }

    public int SiteId { get; }

    public int DimensionId { get; }

    public string FieldName { get; }

    public object NewValue { get; }

    /// <summary>
    /// A DimensionId of 0 drops the dimension from the key. For example, constraint 12 at site 3
    /// gives CreateDomainKey(12, ExternalConstraint, 3), and with dimension 5 it gives
    /// CreateDomainKey(12, ExternalConstraint, 3, 5). The key is recomputed on each read.
    /// </summary>
    public string DomainKey =>
        DimensionId != 0
            ? OverwritableObject.CreateDomainKey(ConstraintId, BestmixDomainType.ExternalConstraint, SiteId, DimensionId)
            : OverwritableObject.CreateDomainKey(ConstraintId, BestmixDomainType.ExternalConstraint, SiteId);
}
