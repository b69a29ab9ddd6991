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

/// <summary>
/// One overview row per external sum constraint and site. Its identity is the domain key built from
/// Id, constraint type name, site and, when set, dimension.
/// </summary>
public class RecipeMultiblendExternalSumOverviewRow : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId
{
    private int gll;
    private string glm;
    private int gln;
    private string glo;
    private bool glp;
    private int? glq;
    private string glr;
    private string gls;
    private string glt;
    private string glu;
    private string glv;
    private double? glw;
    private bool glx;
    private double? gly;
    private double? glz;
    private double? gma;
    private double? gmb;
    private double? gmc;
    private string gmd;
    private string gme;
    private string gmf;

    [JsonConstructor]
    public RecipeMultiblendExternalSumOverviewRow()
    {
    }

    public RecipeMultiblendExternalSumOverviewRow(FormulaProjectExternalMaterialConstraint projectExternalConstraint)
    {
        Id = projectExternalConstraint.Id;
        DimensionId = projectExternalConstraint.DimensionId;
        SetFormulaProjectExternalMaterialConstraint(projectExternalConstraint);
    }

    /// <summary>
    /// The dimension only joins the key when it has a value, so a row without a dimension keys on
    /// three parts and never matches a row that has one.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => DimensionId.HasValue
        ? CreateDomainKey(Id, ConstraintTypeName, SiteId, DimensionId)
        : CreateDomainKey(Id, ConstraintTypeName, SiteId);

    [ProtectedField]
    [DomainKeyField(1)]
    public int Id
    {
        get => gll;
        set
        {
            if (gll == value)
            {
                return;
            }

            gll = value;
            // Id feeds both DomainKey and ConstraintTypedId, so both are re-announced before the
            // property itself.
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
        get => glm;
        set
        {
            if (string.Equals(glm, value))
            {
                return;
            }

            glm = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            // ConstraintType, ConstraintTypedId and AutomationId are all computed from this name,
            // so listeners are told they changed too.
            NotifyOfPropertyChange(nameof(ConstraintType));
            NotifyOfPropertyChange(nameof(ConstraintTypedId));
            NotifyOfPropertyChange(nameof(AutomationId));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public BestmixFormulaExtraMaterialConstraintType ConstraintType
    {
        // A null name reads as AmountMain, so an unset row still reports a type, but
        // ConstraintTypeName stays null and the key is built without it.
        get => ConstraintTypeName is null ? BestmixFormulaExtraMaterialConstraintType.AmountMain : BestmixFormulaExtraMaterialConstraintType.GetByName(ConstraintTypeName);
        set
        {
            if (Equals(ConstraintType, value))
            {
                return;
            }

            // Setting null clears the name; the getter then reports AmountMain again.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange(nameof(ConstraintType));
        }
    }

    /// <summary>
    /// Pairs the type name with Id, so two constraints with the same Id but different types stay
    /// distinct.
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId ConstraintTypedId => NorrorelTypedId.Create(ConstraintTypeName, Id);

    [RequiredField]
    [ProtectedField]
    [DomainKeyField(3)]
    public int SiteId
    {
        get => gln;
        set
        {
            if (gln == value)
            {
                return;
            }

            gln = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    public string Site
    {
        get => glo;
        set
        {
            if (string.Equals(glo, value))
            {
                return;
            }

            glo = value;
            NotifyOfPropertyChange();
        }
    }

    public bool HasFormulasForSiteFilter
    {
        get => glp;
        set
        {
            if (glp == value)
            {
                return;
            }

            glp = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Serialized under the short name "Dim"; stored JSON and this attribute must agree or the
    /// dimension is lost on load.
    /// </summary>
    [JsonProperty("Dim")]
    [ProtectedField]
    [DomainKeyField(4)]
    public int? DimensionId
    {
        get => glq;
        set
        {
            if (glq == value)
            {
                return;
            }

            glq = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelTranslateToken ConstraintDetailHeader => NorrorelTranslateToken.FromText($"{Code} - {DescriptionOrNoDescription}");

    /// <summary>
    /// Copies the display values from the project constraint. A null argument leaves the row
    /// unchanged. ExternalConstraint is dereferenced without a check.
    /// </summary>
    private RecipeMultiblendExternalSumOverviewRow SetFormulaProjectExternalMaterialConstraint(FormulaProjectExternalMaterialConstraint projectExternalConstraint)
    {
        if (projectExternalConstraint is not null)
        {
            // Code and description come from the underlying external constraint, while usage,
            // site, bounds and cost come from the project-level entry.
            ListExternalConstraint orginalExternalConstraint = projectExternalConstraint.ExternalConstraint;

            Code = orginalExternalConstraint.Code;
            Description = orginalExternalConstraint.DescriptionText;
            DescriptionOrNoDescription = orginalExternalConstraint.DescriptionOrNoDescription;
            ExtendedDescription = orginalExternalConstraint.ExtendedDescriptionText;
            ConstraintTypeName = orginalExternalConstraint.ExtraConstraintType.Name;
            // The cast goes through the interface, so the key is the project constraint's own
            // domain key, not this row's.
            ConstraintDomainKey = ((IHasDomainKey)projectExternalConstraint)?.DomainKey;
            VisualConsumption = projectExternalConstraint.VisualConsumption;
            Use = projectExternalConstraint.Use;
            SiteId = projectExternalConstraint.SiteId;
            Site = projectExternalConstraint.Site?.DescriptionOrNoDescription;
            VisualMinimum = projectExternalConstraint.VisualMinimum;
            VisualMaximum = projectExternalConstraint.VisualMaximum;
            VisualCostPerUnit = projectExternalConstraint.VisualCostUnit;
            VisualFrom = projectExternalConstraint.VisualCostFrom;
            VisualTill = projectExternalConstraint.VisualCostTill;
        }

        return this;
    }

    public string Code
    {
        get => glr;
        set
        {
            if (string.Equals(glr, value))
            {
                return;
            }

            glr = value;
            // The detail header is built from Code and DescriptionOrNoDescription, so either
            // change re-announces it.
            NotifyOfPropertyChange(nameof(ConstraintDetailHeader));
            NotifyOfPropertyChange();
        }
    }

    public string Description
    {
        get => gls;
        set
        {
            if (string.Equals(gls, value))
            {
                return;
            }

            gls = value;
            NotifyOfPropertyChange();
        }
    }

    public string DescriptionOrNoDescription
    {
        get => glt;
        set
        {
            if (string.Equals(glt, value))
            {
                return;
            }

            glt = value;
            NotifyOfPropertyChange(nameof(ConstraintDetailHeader));
            NotifyOfPropertyChange();
        }
    }

    public string ExtendedDescription
    {
        get => glu;
        set
        {
            if (string.Equals(glu, value))
            {
                return;
            }

            glu = value;
            NotifyOfPropertyChange();
        }
    }

    public string ConstraintDomainKey
    {
        get => glv;
        set
        {
            if (string.Equals(glv, value))
            {
                return;
            }

            glv = value;
            NotifyOfPropertyChange(nameof(AutomationId));
            NotifyOfPropertyChange();
        }
    }

    public double? VisualConsumption
    {
        get => glw;
        set
        {
            if (Nullable.Equals(glw, value))
            {
                return;
            }

            glw = value;
            NotifyOfPropertyChange();
        }
    }

    public bool Use
    {
        get => glx;
        set
        {
            if (glx == value)
            {
                return;
            }

            glx = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMinimum
    {
        get => gly;
        set
        {
            if (Nullable.Equals(gly, value))
            {
                return;
            }

            gly = value;
            // HasConstraint depends on both bounds, so the minimum and the maximum each raise it.
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMaximum
    {
        get => glz;
        set
        {
            if (Nullable.Equals(glz, value))
            {
                return;
            }

            glz = value;
            NotifyOfPropertyChange(nameof(HasConstraint));
            NotifyOfPropertyChange();
        }
    }

    public double? VisualCostPerUnit
    {
        get => gma;
        set
        {
            if (Nullable.Equals(gma, value))
            {
                return;
            }

            gma = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualFrom
    {
        get => gmb;
        set
        {
            if (Nullable.Equals(gmb, value))
            {
                return;
            }

            gmb = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualTill
    {
        get => gmc;
        set
        {
            if (Nullable.Equals(gmc, value))
            {
                return;
            }

            gmc = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// True when at least one bound is set; a row with only a maximum still counts.
    /// </summary>
    [JsonIgnore]
    public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

    [JsonIgnore]
    public string Error
    {
        get => gmd;
        set
        {
            if (string.Equals(gmd, value))
            {
                return;
            }

            gmd = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Column-level validation always yields null; only the row-level Error text carries errors.
    /// </summary>
    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Stores the translated text, so the message is fixed in the current language when this is
    /// called.
    /// </summary>
    public void SetEntityError(NorrorelTranslateToken message)
    {
        Error = message.TokenTranslatedValue;
    }

    public string RowColorName
    {
        get => gme;
        set
        {
            if (string.Equals(gme, value))
            {
                return;
            }

            gme = value;
            NotifyOfPropertyChange(nameof(RowColor));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        // The colour is resolved from the stored name on each read; only the name is serialized.
        get => NorrorelColor.GetByName(RowColorName);
        set
        {
            // Compares against the resolved colour, so setting a colour with the same name does
            // nothing.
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
        get => gmf;
        set
        {
            if (string.Equals(gmf, value))
            {
                return;
            }

            gmf = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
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

    public override string ToString() => $"{ConstraintTypedId} - {Code}";

    /// <summary>
    /// Built from the type name and the project constraint key, which is why both setters notify
    /// AutomationId.
    /// </summary>
    public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(ConstraintTypeName, ConstraintDomainKey);
}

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
    /// Looks up a row by type, Id and site through a throwaway row used only to build the key.
    /// </summary>
    public RecipeMultiblendExternalSumOverviewRow Find(NorrorelTypedId constraintTypedId, int siteId)
    {
        // No dimension is set here, so only rows whose DimensionId is null can match. A row with a
        // dimension is never found this way.
        RecipeMultiblendExternalSumOverviewRow key = new RecipeMultiblendExternalSumOverviewRow
        {
            Id = constraintTypedId.Id,
            ConstraintTypeName = constraintTypedId.DomainTypeName,
            SiteId = siteId
        };

        return GetByDomainKey(key.DomainKey);
    }
}
