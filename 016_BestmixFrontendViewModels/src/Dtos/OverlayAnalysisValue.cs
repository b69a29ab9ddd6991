/*
 * Holds one nutrient's analysis values for a grid row: values on dry matter, values on product, a
 * tolerance and a unit system. Each setter returns early when the value is unchanged. Otherwise it
 * raises change notifications for the property itself and for every computed member that reads it.
 * Nutrient, the formatter and all security members are not stored here; they are looked up through
 * GetListObject from NutrientId and UnitSystemId on each read. The security setters accept only
 * the current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class OverlayAnalysisValue : OverwritableObjectWithListObjects, IHasCustomRowColor, ISecurityItem, ICanBeBlockedBySecurity
{
    private int nutrientId;
    private List<AnalysisDisplayValue> displayValuesOnDryMatter = [];
    private List<AnalysisDisplayValue> displayValuesOnProduct = [];
    private int unitSystemId;
    private ToleranceValue? tolerance;

    public int NutrientId
    {
        get => nutrientId;

        set
        {
            // Returning early on an equal id stops the eight notifications below from firing when
            // a binding writes back the same value.
            if (nutrientId == value)
                return;

            nutrientId = value;

            // A new id means a different ListNutrient is looked up, so every member read from
            // Nutrient has to be announced again. The formatter is also keyed by the nutrient id.
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));

            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));

            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    public ListNutrient Nutrient
    {
        get
        {
            // Resolved from NutrientId on every read, so it always matches the current id without
            // any field to keep in sync.
            return GetListObject<ListNutrient>(NutrientId, true);
        }
    }

    public List<AnalysisDisplayValue> DisplayValuesOnDryMatter
    {
        get => displayValuesOnDryMatter;

        set
        {
            // List<T> does not override Equals, so this compares references. A new list with the
            // same items counts as a change, while adding to or removing from the existing list
            // raises no notification.
            if (Equals(displayValuesOnDryMatter, value))
            {
                return;
            }

            displayValuesOnDryMatter = value;

            // HasPersistedValue scans both lists, so replacing either one has to announce it
            // again.
            NotifyOfPropertyChange(nameof(HasPersistedValue));
            NotifyOfPropertyChange(nameof(DisplayValuesOnDryMatter));
        }
    }

    public List<AnalysisDisplayValue> DisplayValuesOnProduct
    {
        get => displayValuesOnProduct;

        set
        {
            if (Equals(displayValuesOnProduct, value))
            {
                return;
            }

            displayValuesOnProduct = value;

            NotifyOfPropertyChange(nameof(HasPersistedValue));
            NotifyOfPropertyChange(nameof(DisplayValuesOnProduct));
        }
    }

    public int UnitSystemId
    {
        get => unitSystemId;

        set
        {
            if (unitSystemId == value)
            {
                return;
            }

            unitSystemId = value;

            // The formatter depends on both UnitSystemId and NutrientId, so a change to either
            // must re-announce it.
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(UnitSystemId));
        }
    }

    public ToleranceValue? Tolerance
    {
        get => tolerance;

        set
        {
            if (Equals(tolerance, value))
            {
                return;
            }

            tolerance = value;

            NotifyOfPropertyChange(nameof(Tolerance));
        }
    }

    /// <summary>
    /// Computed from the two ids on each read, so it is kept out of Newtonsoft.Json output.
    /// </summary>
    [JsonIgnore]
    public NutrientDisplayFormatter NutrientDisplayFormatter
    {
        // The unit system whose id is UnitSystemId supplies the formatter for the nutrient whose
        // id is NutrientId.
        get => GetListObject<ListUnitSystem>(UnitSystemId, true).GetFormatter(NutrientId);
    }

    [JsonIgnore]
    public bool HasPersistedValue
    {
        get
        {
            // True when any entry in either list has a non-null ActualPersistedValue. The product
            // list is checked only if the dry-matter list has none, and two empty lists give
            // false.
            if (DisplayValuesOnDryMatter.Any(x => x.ActualPersistedValue != null))
                return true;

            return DisplayValuesOnProduct.Any(x => x.ActualPersistedValue != null);
        }
    }

    /// <summary>
    /// These display-only values are excluded from JSON along with their public properties.
    /// </summary>
    [JsonIgnore]
    private string analysisMethodDescription;
    [JsonIgnore]
    private NorrorelColor rowColor;
    [JsonIgnore]
    private NorrorelColor alternateRowColor;

    [JsonIgnore]
    public string AnalysisMethodDescription
    {
        get => analysisMethodDescription;

        set
        {
            // Ordinal comparison, so a difference only in letter case still counts as a change.
            if (string.Equals(analysisMethodDescription, value, StringComparison.Ordinal))
                return;

            analysisMethodDescription = value;
            NotifyOfPropertyChange(nameof(AnalysisMethodDescription));
        }
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => rowColor;

        set
        {
            if (Equals(rowColor, value))
                return;

            rowColor = value;
            NotifyOfPropertyChange(nameof(RowColor));
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => alternateRowColor;

        set
        {
            if (Equals(alternateRowColor, value))
                return;

            alternateRowColor = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }

    #region ICanBeBlockedBySecurity

    /// <summary>
    /// Forwarded from the nutrient. Writing the current value does nothing, and any other value
    /// throws NotSupportedException, so the interface's setter exists without allowing a real
    /// change.
    /// </summary>
    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Nutrient.BlockedBySecurity;
        set
        {
            if (BlockedBySecurity == value)
                return;
            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
        // Same rule as BlockedBySecurity: the permission comes from the nutrient and cannot be
        // changed here.
        get => Nutrient.Permission;
        set
        {
            if (Permission == value)
                return;
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The three permission flags mirror the nutrient and are re-announced by the NutrientId
    /// setter.
    /// </summary>
    [JsonIgnore]
    public bool HasReadPermission => Nutrient.HasReadPermission;

    [JsonIgnore]
    public bool HasUpdatePermission => Nutrient.HasUpdatePermission;

    [JsonIgnore]
    public bool HasDeletePermission => Nutrient.HasDeletePermission;

    #endregion
}
