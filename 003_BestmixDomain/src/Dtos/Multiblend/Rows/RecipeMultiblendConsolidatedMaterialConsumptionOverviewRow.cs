/*
 * Holds one consolidated material row of a multiblend consumption overview: material details,
 * site, dimension and the global constraint's visual consumption, minimum and maximum. A row is
 * built from a project material and a dimension, and SetGlobalMaterialConstraint then fills the
 * constraint type, site and visual values. Until that call, SiteId and ConstraintTypeName keep
 * their defaults, so the domain key is incomplete. Each setter skips equal values and otherwise
 * raises change notification, including for computed members such as DomainKey, MaterialTypedId,
 * AutomationId and the constraint-type members that read it.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
  public class RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow : OverwritableObjectWithListObjects, 
    IHasDomainKey, 
    IHasNullableDimensionId,
    INorrorelErrorInfo, 
    IHasCustomRowColor,
    IHasAutomationId
  {
    /// <summary>
    /// Backing fields for the notifying properties below. Each setter compares the new value with
    /// its field first, and raises notification only when the value actually differs.
    /// </summary>
    private int id;
    private string materialTypeName;
    private int siteId;
    private string site;
    private int? dimensionId;
    private string dimension;
    private int dimensionSequence;
    private string code;
    private string description;
    private string extendedDescription;
    private string materialSite;
    private string materialCustomer;
    private string materialStatusDescription;
    private string materialDomainKey;
    private double? visualConsumption;
    private double? visualMinimum;
    private double? visualMaximum;
    private string constraintTypeName;
    private string error;
    private NorrorelColor rowColor;
    private NorrorelColor alternateRowColor;

    /// <summary>
    /// Used for JSON deserialization. Every field starts at its default, so values come from the
    /// serialized properties. JsonIgnore members are either computed from those values or stay at
    /// their defaults.
    /// </summary>
    [JsonConstructor]
    public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow()
    {
    }

    /// <summary>
    /// Copies identity and material details from the project material, then records the dimension.
    /// Site and constraint type stay unset until SetGlobalMaterialConstraint. SetMaterial
    /// dereferences projectMaterial.Material, so neither the project material nor its material may
    /// be null.
    /// </summary>
    public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow(FormulaProjectMaterial projectMaterial, int? dimensionId, int dimensionSequence)
    {
      this.Id = projectMaterial.Id;
      this.MaterialTypeName = projectMaterial.MaterialTypeName;
      this.SetFormulaProjectMaterial(projectMaterial);
      this.DimensionId = dimensionId;
      this.DimensionSequence = dimensionSequence;
    }

    [JsonIgnore]
    public string DomainKey
    {
      get
      {
        // The key includes DimensionId only when it has a value, so a row without a dimension gets
        // the four-argument form. The collection's Find always builds that dimensionless form.
        return this.DimensionId.HasValue ? 
          CreateDomainKey(Id, this.MaterialTypeName, this.SiteId, this.ConstraintTypeName, this.DimensionId) : 
          CreateDomainKey(Id, this.MaterialTypeName, this.SiteId, this.ConstraintTypeName);
      }
    }

    [DomainKeyField(1)]
    [ProtectedField]
    public int Id
    {
      get
      {
        return this.id;
      }
      set
      {
        // DomainKey and MaterialTypedId both read Id, so they are notified along with Id itself.
        if (this.id == value)
          return;
        this.id = value;
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (MaterialTypedId));
        this.NotifyOfPropertyChange(nameof (Id));
      }
    }

    [DomainKeyField(2)]
    [ProtectedField]
    [RequiredField]
    public string MaterialTypeName
    {
      get
      {
        return this.materialTypeName;
      }
      set
      {
        // Besides the key and the typed id, AutomationId reads the type name, so its notification
        // is raised as well, by string name.
        if (string.Equals(this.materialTypeName, value))
          return;
        this.materialTypeName = value;
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (MaterialTypedId));
        this.NotifyOfPropertyChange("AutomationId");
        this.NotifyOfPropertyChange(nameof (MaterialTypeName));
      }
    }

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId
    {
      get
      {
        // Computed on each read from the type name and Id, both set in the constructor.
        return NorrorelTypedId.Create(this.MaterialTypeName, (int?) this.Id);
      }
    }

    [DomainKeyField(3)]
    [ProtectedField]
    [RequiredField]
    public int SiteId
    {
      get
      {
        return this.siteId;
      }
      set
      {
        // SiteId is part of the key. The Site label is not refreshed here; only
        // SetGlobalMaterialConstraint sets it.
        if (this.siteId == value)
          return;
        this.siteId = value;
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (SiteId));
      }
    }

    public string Site
    {
      get
      {
        return this.site;
      }
      set
      {
        if (string.Equals(this.site, value))
          return;
        this.site = value;
        this.NotifyOfPropertyChange(nameof (Site));
      }
    }

    /// <summary>
    /// Serialized under the JSON name "Dim". A null value leaves the dimension out of the domain
    /// key.
    /// </summary>
    [DomainKeyField(4)]
    [ProtectedField]
    [JsonProperty("Dim")]
    public int? DimensionId
    {
      get
      {
        return this.dimensionId;
      }
      set
      {
        // Nullable.Equals treats two nulls as equal, so assigning null to a null value raises
        // nothing.
        if (Nullable.Equals(this.dimensionId, value))
          return;
        this.dimensionId = value;
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (DimensionId));
      }
    }

    public string Dimension
    {
      get
      {
        return this.dimension;
      }
      set
      {
        if (string.Equals(this.dimension, value))
          return;
        this.dimension = value;
        this.NotifyOfPropertyChange(nameof (Dimension));
      }
    }

    public int DimensionSequence
    {
      get
      {
        return this.dimensionSequence;
      }
      set
      {
        if (this.dimensionSequence == value)
          return;
        this.dimensionSequence = value;
        this.NotifyOfPropertyChange(nameof (DimensionSequence));
      }
    }

    /// <summary>
    /// Description comes from the project material, while Code and the other details come from the
    /// material itself.
    /// </summary>
    private void SetFormulaProjectMaterial(FormulaProjectMaterial projectMaterial)
    {
      this.SetMaterial(projectMaterial.Material);
      this.Description = projectMaterial.MaterialDescription;
    }

    private void SetMaterial(IMaterial material)
    {
      this.Code = material.Code;
      this.ExtendedDescription = material.ExtendedDescriptionText;
      // Each optional detail is read through an as-cast and null-conditional access. A material
      // that lacks the interface, or whose site, customer or status is null, leaves the value null
      // instead of throwing.
      this.MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
      this.MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
      this.MaterialStatusDescription = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
      this.MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
    }

    public string Code
    {
      get
      {
        return this.code;
      }
      set
      {
        if (string.Equals(this.code, value))
          return;
        this.code = value;
        this.NotifyOfPropertyChange(nameof (Code));
      }
    }

    public string Description
    {
      get
      {
        return this.description;
      }
      set
      {
        if (string.Equals(this.description, value))
          return;
        this.description = value;
        this.NotifyOfPropertyChange(nameof (Description));
      }
    }

    public string ExtendedDescription
    {
      get
      {
        return this.extendedDescription;
      }
      set
      {
        if (string.Equals(this.extendedDescription, value))
          return;
        this.extendedDescription = value;
        this.NotifyOfPropertyChange(nameof (ExtendedDescription));
      }
    }

    public string MaterialSite
    {
      get
      {
        return this.materialSite;
      }
      set
      {
        if (string.Equals(this.materialSite, value))
          return;
        this.materialSite = value;
        this.NotifyOfPropertyChange(nameof (MaterialSite));
      }
    }

    public string MaterialCustomer
    {
      get
      {
        return this.materialCustomer;
      }
      set
      {
        if (string.Equals(this.materialCustomer, value))
          return;
        this.materialCustomer = value;
        this.NotifyOfPropertyChange(nameof (MaterialCustomer));
      }
    }

    public string MaterialStatusDescription
    {
      get
      {
        return this.materialStatusDescription;
      }
      set
      {
        if (string.Equals(this.materialStatusDescription, value))
          return;
        this.materialStatusDescription = value;
        this.NotifyOfPropertyChange(nameof (MaterialStatusDescription));
      }
    }

    public string MaterialDomainKey
    {
      get
      {
        return this.materialDomainKey;
      }
      set
      {
        if (string.Equals(this.materialDomainKey, value))
          return;
        this.materialDomainKey = value;
        // AutomationId is computed from MaterialDomainKey, so it is notified as well.
        this.NotifyOfPropertyChange("AutomationId");
        this.NotifyOfPropertyChange(nameof (MaterialDomainKey));
      }
    }

    [JsonIgnore]
    public NorrorelImage Image
    {
      get
      {
        // These rows carry no image; the getter always returns None.
        return NorrorelImage.None;
      }
    }

    /// <summary>
    /// Always sets the constraint type, even when no consolidated constraint is passed. With a null
    /// constraint, the site, labels and visual values keep their previous values. The method
    /// returns the row itself, so the call can be chained after construction.
    /// </summary>
    public RecipeMultiblendConsolidatedMaterialConsumptionOverviewRow SetGlobalMaterialConstraint(
      MultiblendGlobalConstraintType constraintType, 
      FormulaProjectConsolidatedMaterialConstraint materialConstraint)
    {
      this.ConstraintTypeName = constraintType.Name;
      if (materialConstraint != null)
      {
        this.VisualConsumption = materialConstraint.VisualConsumption;
        // SiteId must be assigned before Site, because the label is chosen by reading this.SiteId.
        // A value of -1 gives the translated global site label; any other value gives the
        // constraint site's description, or null when the constraint has no site.
        this.SiteId = materialConstraint.SiteId;
        this.Site = this.SiteId == -1 ? 
          BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue : 
          materialConstraint.Site?.DescriptionOrNoDescription;
        // The check reads the row's own DimensionId from the constructor, not the constraint's.
        // GetValueOrDefault turns null into 0, so a row without a dimension takes the constraint's
        // dimension description. For example, DimensionId -1 gives the global label, while null
        // becomes 0 and uses materialConstraint.Dimension.
        this.Dimension = this.DimensionId.GetValueOrDefault() == -1 ? 
          BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue : 
          materialConstraint.Dimension?.DescriptionOrNoDescription;
        this.VisualMinimum = materialConstraint.VisualMinimum;
        this.VisualMaximum = materialConstraint.VisualMaximum;
      }

      return this;
    }

    public double? VisualConsumption
    {
      get
      {
        return this.visualConsumption;
      }
      set
      {
        if (Nullable.Equals(this.visualConsumption, value))
          return;
        this.visualConsumption = value;
        this.NotifyOfPropertyChange(nameof (VisualConsumption));
      }
    }

    public double? VisualMinimum
    {
      get
      {
        return this.visualMinimum;
      }
      set
      {
        if (Nullable.Equals(this.visualMinimum, value))
          return;
        this.visualMinimum = value;
        this.NotifyOfPropertyChange(nameof (VisualMinimum));
      }
    }

    public double? VisualMaximum
    {
      get
      {
        return this.visualMaximum;
      }
      set
      {
        if (Nullable.Equals(this.visualMaximum, value))
          return;
        this.visualMaximum = value;
        this.NotifyOfPropertyChange(nameof (VisualMaximum));
      }
    }

    [DomainKeyField(4)]
    [RequiredField]
    [ProtectedField]
    public string ConstraintTypeName
    {
      get
      {
        return this.constraintTypeName;
      }
      set
      {
        // The name is a key part, and ConstraintType and ConstraintTypeText both derive from it,
        // so all three are notified.
        if (string.Equals(this.constraintTypeName, value))
          return;
        this.constraintTypeName = value;
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (ConstraintType));
        this.NotifyOfPropertyChange(nameof (ConstraintTypeText));
        this.NotifyOfPropertyChange(nameof (ConstraintTypeName));
      }
    }

    [JsonIgnore]
    public MultiblendGlobalConstraintType ConstraintType
    {
      get
      {
        // Resolved by name on every read, so it always follows the stored name. ConstraintTypeText
        // translates this result's token.
        return MultiblendGlobalConstraintType.GetByName(this.ConstraintTypeName);
      }
    }

    [JsonIgnore]
    public string ConstraintTypeText
    {
      get
      {
        return this.ConstraintType.TranslateToken.TokenTranslatedValue;
      }
    }

    /// <summary>
    /// Excluded from JSON, so a deserialized row carries no error text. Row-level messages arrive
    /// through SetEntityError.
    /// </summary>
    [JsonIgnore]
    public string Error
    {
      get
      {
        return this.error;
      }
      set
      {
        if (string.Equals(this.error, value))
          return;
        this.error = value;
        this.NotifyOfPropertyChange(nameof (Error));
      }
    }

    public void SetEntityError(NorrorelTranslateToken message)
    {
      // Stores the translated text of the token, not the token itself.
      this.Error = message.TokenTranslatedValue;
    }

    [JsonIgnore]
    public string this[string columnName]
    {
      get
      {
        // Returns no message for any column, so per-column validation never reports anything;
        // error text lives only in Error.
        return null;
      }
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
      get
      {
        return this.rowColor;
      }
      set
      {
        // Compares through object.Equals, so reassigning an equal colour raises no notification.
        if (object.Equals((object) this.rowColor, (object) value))
          return;
        this.rowColor = value;
        this.NotifyOfPropertyChange(nameof (RowColor));
      }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
      get
      {
        return this.alternateRowColor;
      }
      set
      {
        if (object.Equals((object) this.alternateRowColor, (object) value))
          return;
        this.alternateRowColor = value;
        this.NotifyOfPropertyChange(nameof (AlternateRowColor));
      }
    }

    public string AutomationId
    {
      get
      {
        // Computed rather than stored. The MaterialTypeName and MaterialDomainKey setters raise
        // its notification by name.
        return AutomationIdHelper.GetAutomationIdForDataRow(this.MaterialTypeName, this.MaterialDomainKey);
      }
    }
  }
}
