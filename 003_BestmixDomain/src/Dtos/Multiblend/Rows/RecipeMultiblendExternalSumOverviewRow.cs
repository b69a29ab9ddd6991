/*
 * A row showing one external material constraint of a formula project: its code and descriptions,
 * site, consumption, the visual minimum and maximum bounds, and the cost band. The constructor
 * copies all of this from a FormulaProjectExternalMaterialConstraint. Each setter returns early
 * when the value is unchanged. Otherwise it raises a change notification for itself and for every
 * derived read-only property built from it, such as DomainKey, ConstraintTypedId, AutomationId,
 * ConstraintDetailHeader and HasConstraint. A row's identity is the domain key made from Id,
 * ConstraintTypeName, SiteId and the optional DimensionId. The collection's Find builds a
 * temporary row from those parts so that it can compute the same key.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Rows;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using BestmixFormulaExtraMaterialConstraintType = Bestmix.Domain.NorrorelEnums.BestmixFormulaExtraMaterialConstraintType;

public class RecipeMultiblendExternalSumOverviewRow : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId
{
    /// <summary>
    /// Backing fields. Constraint type and row colors are stored by name in string fields; the
    /// typed properties over them are excluded from JSON and resolved from the name on each read.
    /// </summary>
    private int _id;
    private string _constraintTypeName;
    private int _siteId;
    private string _site;
    private bool _hasFormulasForSiteFilter;
    private int? _dimensionId;
    private string _code;
    private string _description;
    private string _descriptionOrNoDescription;
    private string _extendedDescription;
    private string _constraintDomainKey;
    private double? _visualConsumption;
    private bool _use;
    private double? _visualMinimum;
    private double? _visualMaximum;
    private double? _visualCostPerUnit;
    private double? _visualFrom;
    private double? _visualTill;
    private string _error;
    private string _rowColorName;
    private string _alternateRowColorName;

    [JsonConstructor]
    public RecipeMultiblendExternalSumOverviewRow()
    {
    }

    /// <summary>
    /// Id and DimensionId are read from the project constraint itself, and every other field is
    /// copied by SetFormulaProjectExternalMaterialConstraint.
    /// </summary>
    public RecipeMultiblendExternalSumOverviewRow(FormulaProjectExternalMaterialConstraint projectExternalConstraint)
    {
        Id = projectExternalConstraint.Id;
        DimensionId = projectExternalConstraint.DimensionId;
        SetFormulaProjectExternalMaterialConstraint(projectExternalConstraint);
    }

    /// <summary>
    /// Without a DimensionId the key is built from three parts (Id, type name, site); with one it
    /// is built from four. For example, Id 5, type name "X" and site 2 with no dimension give the
    /// three-part form.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => DimensionId.HasValue
        ? CreateDomainKey(Id, ConstraintTypeName, SiteId, DimensionId)
        : CreateDomainKey(Id, ConstraintTypeName, SiteId);

    [ProtectedField]
    [DomainKeyField(1)]
    public int Id
    {
        get => _id;
        set
        {
            // Skipping equal values keeps repeated assignments from raising notifications. A real
            // change also refreshes DomainKey and ConstraintTypedId, because both are built from
            // Id.
            if (_id == value)
            {
                return;
            }

            _id = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ConstraintTypedId));
            NotifyOfPropertyChange();
        }
    }

    [RequiredField]
    [ProtectedField]
    [DomainKeyField(2)]
    public string ConstraintTypeName
    {
        get => _constraintTypeName;
        set
        {
            if (string.Equals(_constraintTypeName, value))
            {
                return;
            }

            _constraintTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ConstraintType));
            NotifyOfPropertyChange(nameof(ConstraintTypedId));
            NotifyOfPropertyChange(nameof(AutomationId));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public BestmixFormulaExtraMaterialConstraintType ConstraintType
    {
        // A null name reads as AmountMain, so a new row reports AmountMain while
        // ConstraintTypeName, and with it the DomainKey part, stays null.
        get => ConstraintTypeName is null ? BestmixFormulaExtraMaterialConstraintType.AmountMain : BestmixFormulaExtraMaterialConstraintType.GetByName(ConstraintTypeName);
        set
        {
            if (Equals(ConstraintType, value))
            {
                return;
            }

            // Only the name is stored. Assigning null clears the name, after which the getter
            // falls back to AmountMain.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange(nameof(ConstraintType));
        }
    }

    [JsonIgnore]
    public NorrorelTypedId ConstraintTypedId => NorrorelTypedId.Create(ConstraintTypeName, Id);

    [RequiredField]
    [ProtectedField]
    [DomainKeyField(3)]
    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value)
            {
                return;
            }

            _siteId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    public string Site
    {
        get => _site;
        set
        {
            if (string.Equals(_site, value))
            {
                return;
            }

            _site = value;
            NotifyOfPropertyChange();
        }
    }

    public bool HasFormulasForSiteFilter
    {
        get => _hasFormulasForSiteFilter;
        set
        {
            if (_hasFormulasForSiteFilter == value)
            {
                return;
            }

            _hasFormulasForSiteFilter = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Serialized to JSON under the short name "Dim".
    /// </summary>
    [JsonProperty("Dim")]
    [ProtectedField]
    [DomainKeyField(4)]
    public int? DimensionId
    {
        get => _dimensionId;
        set
        {
            if (_dimensionId == value)
            {
                return;
            }

            _dimensionId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelTranslateToken ConstraintDetailHeader => NorrorelTranslateToken.FromText($"{Code} - {DescriptionOrNoDescription}");

    /// <summary>
    /// Display text comes from the wrapped ListExternalConstraint, and amounts, limits and site
    /// come from the project constraint. A null argument leaves the row unchanged. The method
    /// returns the row itself.
    /// </summary>
    private RecipeMultiblendExternalSumOverviewRow SetFormulaProjectExternalMaterialConstraint(FormulaProjectExternalMaterialConstraint projectExternalConstraint)
    {
        if (projectExternalConstraint is not null)
        {
            ListExternalConstraint orginalExternalConstraint = projectExternalConstraint.ExternalConstraint;

            Code = orginalExternalConstraint.Code;
            Description = orginalExternalConstraint.DescriptionText;
            DescriptionOrNoDescription = orginalExternalConstraint.DescriptionOrNoDescription;
            ExtendedDescription = orginalExternalConstraint.ExtendedDescriptionText;
            ConstraintTypeName = orginalExternalConstraint.ExtraConstraintType.Name;
            // This is the source constraint's own key, separate from this row's DomainKey. It
            // feeds AutomationId.
            ConstraintDomainKey = ((IHasDomainKey)projectExternalConstraint)?.DomainKey;
            VisualConsumption = projectExternalConstraint.VisualConsumption;
            Use = projectExternalConstraint.Use;
            SiteId = projectExternalConstraint.SiteId;
            // A constraint without a loaded Site leaves the Site text null, while SiteId is still
            // copied.
            Site = projectExternalConstraint.Site?.DescriptionOrNoDescription;
            VisualMinimum = projectExternalConstraint.VisualMinimum;
            VisualMaximum = projectExternalConstraint.VisualMaximum;
            // The source's cost fields map to differently named row properties: VisualCostUnit to
            // VisualCostPerUnit, VisualCostFrom to VisualFrom and VisualCostTill to VisualTill.
            VisualCostPerUnit = projectExternalConstraint.VisualCostUnit;
            VisualFrom = projectExternalConstraint.VisualCostFrom;
            VisualTill = projectExternalConstraint.VisualCostTill;
        }

        return this;
    }

    public string Code
    {
        get => _code;
        set
        {
            if (string.Equals(_code, value))
            {
                return;
            }

            _code = value;
            NotifyOfPropertyChange(nameof(ConstraintDetailHeader));
            NotifyOfPropertyChange();
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value))
            {
                return;
            }

            _description = value;
            NotifyOfPropertyChange();
        }
    }

    public string DescriptionOrNoDescription
    {
        get => _descriptionOrNoDescription;
        set
        {
            if (string.Equals(_descriptionOrNoDescription, value))
            {
                return;
            }

            _descriptionOrNoDescription = value;
            NotifyOfPropertyChange(nameof(ConstraintDetailHeader));
            NotifyOfPropertyChange();
        }
    }

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (string.Equals(_extendedDescription, value))
            {
                return;
            }

            _extendedDescription = value;
            NotifyOfPropertyChange();
        }
    }

    public string ConstraintDomainKey
    {
        get => _constraintDomainKey;
        set
        {
            if (string.Equals(_constraintDomainKey, value))
            {
                return;
            }

            _constraintDomainKey = value;
            NotifyOfPropertyChange(nameof(AutomationId));
            NotifyOfPropertyChange();
        }
    }

    public double? VisualConsumption
    {
        get => _visualConsumption;
        set
        {
            // Nullable.Equals treats two nulls as equal and null against a number as different, so
            // clearing a value still raises a notification.
            if (Nullable.Equals(_visualConsumption, value))
            {
                return;
            }

            _visualConsumption = value;
            NotifyOfPropertyChange();
        }
    }

    public bool Use
    {
        get => _use;
        set
        {
            if (_use == value)
            {
                return;
            }

            _use = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (Nullable.Equals(_visualMinimum, value))
            {
                return;
            }

            _visualMinimum = value;
            // HasConstraint depends on both bounds, so both the minimum and maximum setters raise
            // its notification.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (Nullable.Equals(_visualMaximum, value))
            {
                return;
            }

            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange();
        }
    }

    public double? VisualCostPerUnit
    {
        get => _visualCostPerUnit;
        set
        {
            if (Nullable.Equals(_visualCostPerUnit, value))
            {
                return;
            }

            _visualCostPerUnit = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualFrom
    {
        get => _visualFrom;
        set
        {
            if (Nullable.Equals(_visualFrom, value))
            {
                return;
            }

            _visualFrom = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualTill
    {
        get => _visualTill;
        set
        {
            if (Nullable.Equals(_visualTill, value))
            {
                return;
            }

            _visualTill = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

    /// <summary>
    /// Excluded from JSON; it is filled through SetEntityError and exposed as the row-level
    /// IDataErrorInfo message.
    /// </summary>
    [JsonIgnore]
    public string Error
    {
        get => _error;
        set
        {
            if (string.Equals(_error, value))
            {
                return;
            }

            _error = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public string this[string columnName] => null;

    public void SetEntityError(NorrorelTranslateToken message)
    {
        // Stores the already translated text of the token and not the token itself.
        Error = message.TokenTranslatedValue;
    }

    public string RowColorName
    {
        get => _rowColorName;
        set
        {
            if (string.Equals(_rowColorName, value))
            {
                return;
            }

            _rowColorName = value;
            NotifyOfPropertyChange(nameof(RowColor));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        // Resolved from the stored name on every read. The name is what gets serialized.
        get => NorrorelColor.GetByName(RowColorName);
        set
        {
            if (Equals(RowColor, value))
            {
                return;
            }

            RowColorName = value?.Name;
            NotifyOfPropertyChange(nameof(RowColor));
        }
    }

    public string AlternateRowColorName
    {
        get => _alternateRowColorName;
        set
        {
            if (string.Equals(_alternateRowColorName, value))
            {
                return;
            }

            _alternateRowColorName = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        // Works like RowColor, but resolves from the alternate color name.
        get => NorrorelColor.GetByName(AlternateRowColorName);
        set
        {
            if (Equals(AlternateRowColor, value))
            {
                return;
            }

            AlternateRowColorName = value?.Name;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }

    /// <summary>
    /// Combines the typed id and the code, for example the typed id of type "X" with Id 7, followed
    /// by " - C1".
    /// </summary>
    public override string ToString() => $"{ConstraintTypedId} - {Code}";

    /// <summary>
    /// Built from the type name and the source constraint's domain key, so the setters of both
    /// properties raise this notification.
    /// </summary>
    public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(ConstraintTypeName, ConstraintDomainKey);
}

/// <summary>
/// Holds overview rows that are looked up by their domain key through GetByDomainKey.
/// </summary>
public class RecipeMultiblendExternalSumOverviewRowCollection : OverwritableCollection<RecipeMultiblendExternalSumOverviewRow>
{
    public RecipeMultiblendExternalSumOverviewRowCollection()
    {
    }

    public RecipeMultiblendExternalSumOverviewRowCollection(IEnumerable<RecipeMultiblendExternalSumOverviewRow> items)
        : base(items)
    {
    }

    /// <summary>
    /// Builds a throwaway row so that the lookup key comes from the same DomainKey code the stored
    /// rows use. The probe has no DimensionId, so it always produces the three-part key. For
    /// example, a typed id of type "X" with Id 7 and siteId 3 gives the key for (7, "X", 3).
    /// </summary>
    public RecipeMultiblendExternalSumOverviewRow Find(NorrorelTypedId constraintTypedId, int siteId)
    {
        RecipeMultiblendExternalSumOverviewRow key = new RecipeMultiblendExternalSumOverviewRow
        {
            Id = constraintTypedId.Id,
            ConstraintTypeName = constraintTypedId.DomainTypeName,
            SiteId = siteId
        };

        return GetByDomainKey(key.DomainKey);
    }
}
