/*
 * Immutable payload for a changed consolidated material constraint value, identified by material,
 * concentrate flag, site and dimension, with the edited field's name and new value.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class ConsolidatedMaterialConstraintValueChangedEventArgs : EventArgs
{
    public ConsolidatedMaterialConstraintValueChangedEventArgs(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int dimensionId,
        string fieldName,
        object newValue)
    {
        // Every argument is stored as given with no null checks, so MaterialTypedId, FieldName and
        // NewValue may be null.
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        DimensionId = dimensionId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }

    public bool IsConcentrate { get; }

    public int SiteId { get; }

    public int DimensionId { get; }

    public string FieldName { get; }

    /// <summary>
    /// Typed as object, so the receiver decides how to cast it.
    /// </summary>
    public object NewValue { get; }
}
