/*
 * Models a stock lot of a linked material (an ingredient or a product) with its site, storage bin,
 * status, packaging, dates, quantities, price and analysis values. Each stored value sits in a
 * private backing field. A setter returns early when the value is unchanged; otherwise it stores
 * the value and raises change notifications for itself and for every computed property that reads
 * it, such as SecurityKey, DomainKey, DisplayValue, LinkedMaterial or Quantity. Lookup properties
 * turn stored ids into list objects through GetListObject on each read, so they hold no cached
 * state. AvailableQuantity set to null means unlimited stock, and an allocated quantity above zero
 * marks the lot as started and overrules delete relations. The *Local date properties convert to
 * and from the stored UTC values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Procision
{
  public sealed class Lot : DomainObjectWithCodeDescFolder, 
                            IHasTemplate, IMaterial, IHasHistoricalPrice, IHasLotQuantities, IHasAnalysisOverlay,
                            IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasEquation, IHasAnalysisOrigin,
                            IHasDomainSubType<BestmixLotSubType>, ICanOverruleDeleteRelation, IUsesClientSideBusinessLogic,
                            IArchive, IHasOptionalSiteId
  {
    #region fields
    /// <summary>
    /// Backing fields for the properties below; only the setters write them, so every change passes
    /// through the equality check and the notification list of its property.
    /// </summary>
    private int PropertyValue_TemplateId;
    private int? PropertyValue_SiteId;
    private int? PropertyValue_Sequence;
    private int PropertyValue_LinkedMaterialId;
    private string PropertyValue_LinkedMaterialTypeName;
    private int? PropertyValue_ProductMasterId;
    private int? PropertyValue_StatusId;
    private int? PropertyValue_NutrientToleranceTableId;
    private int? PropertyValue_LotPackagingId;
    private int? PropertyValue_CurrencyId;
    private string PropertyValue_Memo;
    private AnalysisValueCollection PropertyValue_Analysis;
    private double? PropertyValue_AveragePackagingWeight;
    private double? PropertyValue_VisualPackagingSize;
    private int? PropertyValue_Version;
    private string PropertyValue_AddressType;
    private string PropertyValue_AddressNumber;
    private string PropertyValue_InternalReference;
    private string PropertyValue_ExternalReference;
    private DateTime? PropertyValue_IntakeDate;
    private DateTime? PropertyValue_Available;
    private DateTime? PropertyValue_ShelflifeDate;
    private double? PropertyValue_AvailableQuantity;
    /// <summary>
    /// Unlike the nullable database quantities, the Visual* quantity fields are plain doubles, so
    /// they start at 0 and cannot hold "unlimited".
    /// </summary>
    private double PropertyValue_VisualAvailableQuantity;
    private double? PropertyValue_AllocatedQuantity;
    private double PropertyValue_VisualAllocatedQuantity;
    private double? PropertyValue_ExportedQuantity;
    private double? PropertyValue_FunnelQuantity;
    private int? PropertyValue_FunnelOrder;
    private double PropertyValue_VisualQuantity;
    private bool PropertyValue_IsArchived;
    private bool PropertyValue_Imported;
    private double? PropertyValue_Price;
    private double? PropertyValue_VisualPrice;
    private string PropertyValue_ArticleType;
    private string PropertyValue_StorageLocation;
    private double? PropertyValue_DryMatterValue;
    private double? PropertyValue_AnalysisBaseValue;
    private double? PropertyValue_ReferenceNutrientBase;
    private int? PropertyValue_ReferenceNutrientId;
    private double? PropertyValue_ReferenceNutrientValue;
    private double? PropertyValue_VisualReferenceNutrientValue;
    private double? PropertyValue_Density;
    private double? PropertyValue_VisualDensity;
    /// <summary>
    /// Overlay analyses are held as other Lot instances, which the explicit IHasAnalysisOverlay
    /// member exposes as a plain enumerable.
    /// </summary>
    private OverwritableCollection<Lot> PropertyValue_OverlayAnalysisValues;
    private OverwritableCollection<ToleranceValue> PropertyValue_ToleranceValues;
    private int? PropertyValue_StorageBinId;
    #endregion fields

    #region constructors
    /// <summary>
    /// A new lot starts with empty collections rather than null, so code such as
    /// HasAnalysisOverlaysForParentProductionOrder can read Analysis.Count right away, unless a
    /// setter later assigns null.
    /// </summary>
    public Lot()
    {
      Analysis = new AnalysisValueCollection();
      OverlayAnalysisValues = new OverwritableCollection<Lot>();
      ToleranceValues = new OverwritableCollection<ToleranceValue>();
    }
    #endregion constructors

    /// <summary>
    /// The security key is computed from FolderId, TemplateId and SiteId, so listeners are told to
    /// read it again.
    /// </summary>
    private void RefreshCurrentClientSecurityKey() => NotifyOfPropertyChange(nameof(SecurityKey));

    #region extra properties
    /// <summary>
    /// Built again on every read and never stored; the TemplateId and SiteId setters raise its
    /// notification through RefreshCurrentClientSecurityKey.
    /// </summary>
    [JsonIgnore]
    public override string SecurityKey
    {
      get
      {
        return CreateSecurityKey(FolderId, TemplateId, SiteId);
      }
    }

    /// <summary>
    /// Only Code and description are always present; each other part is added only when its value
    /// is non-null. For example, code "L1", description "Wheat", a site described as "North", bin
    /// code "B2" and location "Silo 3" give "L1 - Wheat - &lt;translated site label&gt; North - B2
    /// - Silo 3". An empty StorageLocation string still adds a trailing " - ", because only null is
    /// checked.
    /// </summary>
    [JsonIgnore]
    public override string DisplayValue
    {
      get
      {
        return Code + " - " + DescriptionOrNoDescription +
               (Site == null ? "" : " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription) +
               (StorageBinEntity?.Code == null ? "" : " - " + StorageBinEntity?.Code) +
               (StorageLocation == null ? "" : " - " + StorageLocation);
      }
    }

    /// <summary>
    /// Combines Code with the three properties marked DomainKeyField (StorageBinId 2,
    /// StorageLocation 3, SiteId 4), and the setters of those three raise a DomainKey notification
    /// so listeners read the key again.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey
    {
      get
      {
        return CreateDomainKey(Code, StorageBinId, StorageLocation, SiteId);
      }
    }
    #endregion

    #region properties

    #region database properties
    [ProtectedField]
    [RequiredField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Template))]
    public int TemplateId
    {
      get
      {
        return PropertyValue_TemplateId;
      }
      set
      {
        // The early return keeps an unchanged assignment from raising notifications, which also
        // prevents loops when listeners write the value back.
        if (PropertyValue_TemplateId == value)
          return;
        PropertyValue_TemplateId = value;

        // The security key, the template lookup and the equation all read TemplateId, because
        // EquationId falls back to LotTemplate.EquationId for lots that are not ingredients.
        RefreshCurrentClientSecurityKey();
        NotifyOfPropertyChange("LotTemplate");
        NotifyOfPropertyChange("EquationId");
        NotifyOfPropertyChange("Equation");
        NotifyOfPropertyChange("HasTemplate");

        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Resolved from TemplateId on each read, so the TemplateId setter raises this name.
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Template))]
    [OverviewField(13, "DescriptionOrNoDescription")]
    public ListLotTemplate LotTemplate
    {
      get
      {
        return GetListObject<ListLotTemplate>(TemplateId);
      }
    }

    /// <summary>
    /// Constant true; a lot's TemplateId is a non-nullable required field.
    /// </summary>
    [JsonIgnore]
    public bool HasTemplate { get { return true; } }

    [ProtectedField]
    [DatabaseField]
    [DomainKeyField(4)]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Site))]
    public int? SiteId
    {
      get
      {
        return PropertyValue_SiteId;
      }
      set
      {
        // Nullable.Equals treats two nulls as equal, so assigning null to a lot with no site does
        // nothing.
        if (Nullable.Equals(PropertyValue_SiteId, value))
          return;
        PropertyValue_SiteId = value;

        // SiteId is part of the security key, the domain key, the display text and the site
        // lookup, so all of them are told to read again.
        RefreshCurrentClientSecurityKey();
        NotifyOfPropertyChange("DomainKey");
        NotifyOfPropertyChange("Site");
        NotifyOfPropertyChange("DisplayValue");
        NotifyOfPropertyChange("SiteDescription");

        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Pairs the Lot domain type name with this object's own Id, whereas LinkedMaterialTypedId
    /// pairs the linked material's type name and id.
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId
    {
      get
      {
        return NorrorelTypedId.Create(MaterialTypeName, Id);
      }
    }

    [JsonIgnore]
    public string MaterialTypeName { get { return BestmixDomainType.Lot.Name; } }

    /// <summary>
    /// Not marked as a database field, and no computed property depends on it, so its setter
    /// notifies only itself.
    /// </summary>
    public int? Sequence
    {
      get
      {
        return PropertyValue_Sequence;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_Sequence, value))
          return;
        PropertyValue_Sequence = value;

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public NorrorelTypedId LinkedMaterialTypedId
    {
      get
      {
        // Both parts come from stored fields, so the LinkedMaterialId and LinkedMaterialTypeName
        // setters both raise this name.
        return NorrorelTypedId.Create(LinkedMaterialTypeName, LinkedMaterialId);
      }
    }

    [ProtectedField]
    [RequiredField]
    [FieldToken(nameof(BestmixToken.UiLabel_Materials))]
    [AlwaysAvailableField]
    [DatabaseField]
    [ReadOnlyForExistingEntity]
    public int LinkedMaterialId
    {
      get
      {
        return PropertyValue_LinkedMaterialId;
      }
      set
      {
        // Read-only once the entity exists, per its attribute; the setter itself does not check
        // that.
        if (PropertyValue_LinkedMaterialId == value)
          return;
        PropertyValue_LinkedMaterialId = value;

        // Everything derived from the linked material is refreshed: the typed ids, the lookup, its
        // Ingredient and Product casts, AnalysisBase and the equation, which reads Ingredient for
        // ingredient lots.
        NotifyOfPropertyChange("LinkedMaterialTypedId");
        NotifyOfPropertyChange("LinkedBaseMaterialTypedId");
        NotifyOfPropertyChange("LinkedMaterial");
        NotifyOfPropertyChange("Ingredient");
        NotifyOfPropertyChange("AnalysisBase");
        NotifyOfPropertyChange("EquationId");
        NotifyOfPropertyChange("Equation");
        NotifyOfPropertyChange("Product");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public NorrorelDomainType LinkedMaterialType
    {
      get
      {
        // Turns the stored type name into a domain type, which LinkedMaterial needs to pick the
        // right list for the id lookup.
        return NorrorelDomainType.GetByName(LinkedMaterialTypeName);
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.UiLabel_Materials))]
    [OverviewField(11)]
    public IMaterial LinkedMaterial
    {
      get
      {
        // Lookup by the type and id pair; the "as" cast gives null when the found object does not
        // implement IMaterial.
        return GetListObject(LinkedMaterialType, LinkedMaterialId) as IMaterial;
      }
    }

    [DatabaseField]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_MaterialType))]
    [MaxLength(50)]
    public string LinkedMaterialTypeName
    {
      get
      {
        return PropertyValue_LinkedMaterialTypeName;
      }
      set
      {
        // The comparison ignores case, so changing only the casing of the name keeps the old text
        // and raises no notification.
        if (string.Equals(PropertyValue_LinkedMaterialTypeName, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_LinkedMaterialTypeName = value;

        // The type name feeds more dependents than the id: besides the lookups it decides
        // IsIngredient, IsProduct, LinkedMaterialType and the domain sub type name.
        NotifyOfPropertyChange("LinkedMaterialTypedId");
        NotifyOfPropertyChange("LinkedBaseMaterialTypedId");
        NotifyOfPropertyChange("LinkedMaterialType");
        NotifyOfPropertyChange("LinkedMaterial");
        NotifyOfPropertyChange("Ingredient");
        NotifyOfPropertyChange("AnalysisBase");
        NotifyOfPropertyChange("EquationId");
        NotifyOfPropertyChange("Equation");
        NotifyOfPropertyChange("Product");
        NotifyOfPropertyChange("IsIngredient");
        NotifyOfPropertyChange("IsProduct");
        // The interface-qualified name is used because DomainSubTypeName is implemented explicitly
        // and is known to listeners under that full name.
        NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType.DomainSubTypeName");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public bool IsIngredient
    {
      get
      {
        // Depends only on the type name, not on whether the linked object can be found.
        return DomainTypeHelper.IsIngredient(LinkedMaterialTypeName);
      }
    }

    [JsonIgnore]
    public bool IsProduct
    {
      get
      {
        return DomainTypeHelper.IsProduct(LinkedMaterialTypeName);
      }
    }

    [JsonIgnore]
    public ListIngredient Ingredient
    {
      get
      {
        // Null unless the linked material lookup returns a ListIngredient.
        return LinkedMaterial as ListIngredient;
      }
    }

    [JsonIgnore]
    public ListProduct Product
    {
      get
      {
        // Null unless the linked material lookup returns a ListProduct.
        return LinkedMaterial as ListProduct;
      }
    }

    [ProtectedField]
    [DatabaseField]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_ProductMaster))]
    public int? ProductMasterId
    {
      get
      {
        return PropertyValue_ProductMasterId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_ProductMasterId, value))
          return;
        PropertyValue_ProductMasterId = value;

        // LinkedBaseMaterialTypedId switches to the product master as soon as this id is set, so
        // it must be refreshed here.
        NotifyOfPropertyChange("ProductMaster");
        NotifyOfPropertyChange("LinkedBaseMaterialTypedId");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ProductMaster))]
    public ListProductMaster ProductMaster
    {
      get
      {
        return GetListObject<ListProductMaster>(ProductMasterId);
      }
    }

    [JsonIgnore]
    public NorrorelTypedId LinkedBaseMaterialTypedId
    {
      get
      {
        // A set ProductMasterId wins over the linked material. For example, ProductMasterId 7
        // gives the ProductMaster typed id for 7 whatever material is linked, while a null
        // ProductMasterId falls back to LinkedMaterialTypedId.
        return ProductMasterId == null
          ? LinkedMaterialTypedId
          : NorrorelTypedId.Create(BestmixDomainType.ProductMaster, ProductMasterId);
      }
    }

    /// <summary>
    /// The sub type is not stored; it is mapped from LinkedMaterialTypeName in both directions
    /// through BestmixLotSubType.
    /// </summary>
    string IHasDomainSubType.DomainSubTypeName
    {
      get
      {
        return BestmixLotSubType.NameFromMaterialTypeName(LinkedMaterialTypeName);
      }
      set
      {
        // Compares against the currently mapped sub type name, ignoring case, so assigning the
        // same sub type leaves the material type name untouched.
        if (string.Equals(((IHasDomainSubType) this).DomainSubTypeName, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        // Writing the material type name goes through its setter, which raises all dependent
        // notifications, including this sub type name.
        LinkedMaterialTypeName = BestmixLotSubType.NameToMaterialTypeName(value);

        NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType.DomainSubTypeName");
      }
    }

    [JsonIgnore]
    NorrorelDomainSubType IHasDomainSubType.DomainSubType
    {
      get
      {
        // Looked up by the mapped name on every read, so it follows any change to
        // LinkedMaterialTypeName.
        return NorrorelDomainSubType.GetByName(((IHasDomainSubType) this).DomainSubTypeName);
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Site))]
    [OverviewField(11, "DescriptionOrNoDescription")]
    [LookupEditField(10, "DescriptionOrNoDescription")]
    [AlwaysAvailableField]
    public ListSite Site
    {
      get
      {
        // Resolved from SiteId on each read; the SiteId setter raises this name.
        return GetListObject<ListSite>(SiteId);
      }
    }

    [JsonIgnore]
    public string SiteDescription
    {
      get
      {
        // Null both when no site id is set and when the lookup returns no site.
        return SiteId == null ? null : Site?.DescriptionOrNoDescription;
      }
    }

    [ProtectedField]
    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_Status))]
    [AlwaysAvailableField]
    public int? StatusId
    {
      get
      {
        return PropertyValue_StatusId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_StatusId, value))
          return;
        PropertyValue_StatusId = value;

        NotifyOfPropertyChange("Status");
        NotifyOfPropertyChange("HasStatus");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Status))]
    [OverviewField(20, "DescriptionOrNoDescription")]
    public ListStatus Status
    {
      get
      {
        // Resolved from StatusId on each read; the StatusId setter raises this name along with
        // HasStatus.
        return GetListObject<ListStatus>(StatusId);
      }
    }

    [JsonIgnore]
    public bool HasStatus
    {
      get
      {
        // Both a null StatusId and an explicit 0 mean no status.
        return StatusId.HasValue && StatusId.Value != 0;
      }
    }

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    public int? NutrientToleranceTableId
    {
      get
      {
        return PropertyValue_NutrientToleranceTableId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_NutrientToleranceTableId, value))
          return;
        PropertyValue_NutrientToleranceTableId = value;

        // The table lookup reads this id, so its notification is raised together with the id's
        // own.
        NotifyOfPropertyChange("NutrientToleranceTable");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public ListNutrientToleranceTable NutrientToleranceTable
    {
      get
      {
        return GetListObject<ListNutrientToleranceTable>(NutrientToleranceTableId);
      }
    }

    [ProtectedField]
    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_LotPackaging))]
    [AlwaysAvailableField]
    public int? LotPackagingId
    {
      get
      {
        return PropertyValue_LotPackagingId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_LotPackagingId, value))
          return;
        PropertyValue_LotPackagingId = value;

        NotifyOfPropertyChange("LotPackaging");
        NotifyOfPropertyChange("HasPackaging");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Packaging))]
    public ListLotPackaging LotPackaging
    {
      get
      {
        // Resolved from LotPackagingId on each read; the setter also refreshes HasPackaging, which
        // reads the same id.
        return GetListObject<ListLotPackaging>(LotPackagingId);
      }
    }

    [JsonIgnore]
    public bool HasPackaging
    {
      get
      {
        // Only an explicit 0 gives false, and a null packaging id counts as packaging present.
        return LotPackagingId != 0;
      }
    }

    [ProtectedField]
    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_Currency))]
    [AlwaysAvailableField]
    public int? CurrencyId
    {
      get
      {
        return PropertyValue_CurrencyId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_CurrencyId, value))
          return;
        PropertyValue_CurrencyId = value;

        NotifyOfPropertyChange("Currency");

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Currency))]
    public ListUnit Currency
    {
      get
      {
        // Resolved from CurrencyId through the unit list on each read.
        return GetListObject<ListUnit>(CurrencyId);
      }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_Memo))]
    public string Memo
    {
      get
      {
        return PropertyValue_Memo;
      }
      set
      {
        // Ordinal comparison, so a change in casing alone counts as a change here, unlike the
        // reference and address strings, which compare without regard to case.
        if (string.Equals(PropertyValue_Memo, value, StringComparison.Ordinal))
          return;
        PropertyValue_Memo = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Lot)]
    public AnalysisValueCollection Analysis
    {
      get
      {
        return PropertyValue_Analysis;
      }
      set
      {
        // The static Equals returns true for the same reference or two nulls and otherwise uses
        // the collection's own Equals, so assigning the same instance raises nothing.
        if (Equals(PropertyValue_Analysis, value))
          return;
        PropertyValue_Analysis = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_AveragePackagingSize))]
    public double? AveragePackagingWeight
    {
      get
      {
        return PropertyValue_AveragePackagingWeight;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_AveragePackagingWeight, value))
          return;
        PropertyValue_AveragePackagingWeight = value;

        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    /// <summary>
    /// Shares the field token of AveragePackagingWeight but is not a database field, and nothing
    /// here copies one value into the other.
    /// </summary>
    [FieldToken(nameof(BestmixToken.Field_AveragePackagingSize))]
    public double? VisualPackagingSize
    {
      get
      {
        return PropertyValue_VisualPackagingSize;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_VisualPackagingSize, value))
          return;
        PropertyValue_VisualPackagingSize = value;

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_Version))]
    public int? Version
    {
      get
      {
        return PropertyValue_Version;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_Version, value))
          return;
        PropertyValue_Version = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_AddressType))]
    [MaxLength(50)]
    public string AddressType
    {
      get
      {
        return PropertyValue_AddressType;
      }
      set
      {
        // Case-insensitive: a new value that differs only in casing is dropped and the stored text
        // keeps its old casing.
        if (string.Equals(PropertyValue_AddressType, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_AddressType = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_AddressNumber))]
    [MaxLength(50)]
    public string AddressNumber
    {
      get
      {
        return PropertyValue_AddressNumber;
      }
      set
      {
        if (string.Equals(PropertyValue_AddressNumber, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_AddressNumber = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_InternalReference))]
    [OverviewField(21)]
    [AlwaysAvailableField]
    [MaxLength(50)]
    public string InternalReference
    {
      get
      {
        return PropertyValue_InternalReference;
      }
      set
      {
        if (string.Equals(PropertyValue_InternalReference, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_InternalReference = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_ExternalReference))]
    [OverviewField(22)]
    [AlwaysAvailableField]
    [MaxLength(50)]
    public string ExternalReference
    {
      get
      {
        return PropertyValue_ExternalReference;
      }
      set
      {
        if (string.Equals(PropertyValue_ExternalReference, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_ExternalReference = value;

        NotifyOfPropertyChange();
      }
    }

    [FieldToken(nameof(BestmixToken.Field_IntakeDate))]
    [DatabaseField]
    [AlwaysAvailableField]
    public DateTime? IntakeDate
    {
      get
      {
        return PropertyValue_IntakeDate;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_IntakeDate, value))
          return;
        PropertyValue_IntakeDate = value;

        // IntakeDateLocal is computed from this value, so its listeners must also be told.
        NotifyOfPropertyChange("IntakeDateLocal");
        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_IntakeDate))]
    [OverviewField(14)]
    public DateTime? IntakeDateLocal
    {
      get
      {
        // DateTime.ToLocalTime leaves a Local kind unchanged and treats Unspecified as UTC, so the
        // stored value is read as UTC unless it is marked Local.
        return IntakeDate?.ToLocalTime();
      }
      set
      {
        // The check is done in local time so that a value equal to the current converted date does
        // nothing.
        if (Nullable.Equals(IntakeDateLocal, value))
          return;
        // Stored as UTC through the IntakeDate setter, which raises both notifications. For
        // example, with the machine at UTC+2, setting 10:00 local stores 08:00 UTC.
        IntakeDate = value?.ToUniversalTime();

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [FieldToken(nameof(BestmixToken.Field_AvailableDate))]
    [DatabaseField]
    [AlwaysAvailableField]
    public DateTime? Available
    {
      get
      {
        return PropertyValue_Available;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_Available, value))
          return;
        PropertyValue_Available = value;

        NotifyOfPropertyChange("AvailableDateLocal");
        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_AvailableDate))]
    [OverviewField(15)]
    public DateTime? AvailableDateLocal
    {
      get
      {
        // Same conversion as IntakeDateLocal: the stored Available date is treated as UTC and
        // shown in machine local time.
        return Available?.ToLocalTime();
      }
      set
      {
        if (Nullable.Equals(AvailableDateLocal, value))
          return;
        // Stored as UTC through the Available setter, which also raises AvailableDateLocal.
        Available = value?.ToUniversalTime();

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [FieldToken(nameof(BestmixToken.Field_ShelflifeDate))]
    [DatabaseField]
    [AlwaysAvailableField]
    public DateTime? ShelflifeDate
    {
      get
      {
        return PropertyValue_ShelflifeDate;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_ShelflifeDate, value))
          return;
        PropertyValue_ShelflifeDate = value;

        NotifyOfPropertyChange("ShelflifeDateLocal");
        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ShelflifeDate))]
    [OverviewField(16)]
    public DateTime? ShelflifeDateLocal
    {
      get
      {
        // The stored shelf life date is treated as UTC and shown in machine local time.
        return ShelflifeDate?.ToLocalTime();
      }
      set
      {
        if (Nullable.Equals(ShelflifeDateLocal, value))
          return;
        // Stored as UTC through the ShelflifeDate setter, which also raises ShelflifeDateLocal.
        ShelflifeDate = value?.ToUniversalTime();

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [FieldToken(nameof(BestmixToken.Field_UnlimitedQuantity))]
    [AlwaysAvailableField]
    [JsonIgnore]
    public bool HasUnlimitedQuantity
    {
      get
      {
        // A null available quantity means unlimited stock; zero means an empty lot, not an
        // unlimited one.
        return AvailableQuantity == null;
      }
    }

    [FieldToken(nameof(BestmixToken.Field_AvailableQuantity))]
    [AlwaysAvailableField]
    [DatabaseField]
    public double? AvailableQuantity
    {
      get
      {
        return PropertyValue_AvailableQuantity;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_AvailableQuantity, value))
          return;
        PropertyValue_AvailableQuantity = value;

        // Unlimited, available and total quantity all read this value.
        NotifyOfPropertyChange("HasUnlimitedQuantity");
        NotifyOfPropertyChange("IsAvailable");
        NotifyOfPropertyChange("Quantity");

        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    [FieldToken(nameof(BestmixToken.Field_AvailableQuantity))]
    [OverviewField(2, 17)]
    public double VisualAvailableQuantity
    {
      get
      {
        return PropertyValue_VisualAvailableQuantity;
      }
      set
      {
        // An exact floating point comparison; values that differ only by rounding still count as a
        // change.
        if (PropertyValue_VisualAvailableQuantity == value)
          return;
        PropertyValue_VisualAvailableQuantity = value;

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [FieldToken(nameof(BestmixToken.Field_AllocatedQuantity))]
    [AlwaysAvailableField]
    [DatabaseField]
    public double? AllocatedQuantity
    {
      get
      {
        return PropertyValue_AllocatedQuantity;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_AllocatedQuantity, value))
          return;
        PropertyValue_AllocatedQuantity = value;

        // Quantity, IsStarted and DeleteRelationsAreOverruled are all computed from the allocated
        // quantity.
        NotifyOfPropertyChange("Quantity");
        NotifyOfPropertyChange("IsStarted");
        NotifyOfPropertyChange("DeleteRelationsAreOverruled");

        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    [FieldToken(nameof(BestmixToken.Field_AllocatedQuantity))]
    [OverviewField(2, 18)]
    public double VisualAllocatedQuantity
    {
      get
      {
        return PropertyValue_VisualAllocatedQuantity;
      }
      set
      {
        if (PropertyValue_VisualAllocatedQuantity == value)
          return;
        PropertyValue_VisualAllocatedQuantity = value;

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [DatabaseField]
    public double? ExportedQuantity
    {
      get
      {
        return PropertyValue_ExportedQuantity;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_ExportedQuantity, value))
          return;
        PropertyValue_ExportedQuantity = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    public double? FunnelQuantity
    {
      get
      {
        return PropertyValue_FunnelQuantity;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_FunnelQuantity, value))
          return;
        PropertyValue_FunnelQuantity = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    public int? FunnelOrder
    {
      get
      {
        return PropertyValue_FunnelOrder;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_FunnelOrder, value))
          return;
        PropertyValue_FunnelOrder = value;

        NotifyOfPropertyChange();
      }
    }

    [FieldToken(nameof(BestmixToken.Field_Quantity))]
    [AlwaysAvailableField]
    [JsonIgnore]
    public double? Quantity
    {
      get
      {
        // The total is unknown when the available quantity is unlimited, while a missing
        // allocation counts as 0.
        var available = AvailableQuantity;
        var allocated = AllocatedQuantity ?? 0;

        // For example, available 40 and allocated 10 give 50; available 40 and allocated null give
        // 40; available null gives null whatever is allocated.
        return available == null ? null : (double?) (available.Value + allocated);
      }
    }

    #region visual properties
    /// <summary>
    /// A plain stored value for display; nothing here computes it from Quantity.
    /// </summary>
    [FieldToken(nameof(BestmixToken.Field_Quantity))]
    [OverviewField(19)]
    public double VisualQuantity
    {
      get
      {
        return PropertyValue_VisualQuantity;
      }
      set
      {
        if (PropertyValue_VisualQuantity == value)
          return;
        PropertyValue_VisualQuantity = value;

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    [DatabaseField]
    [RequiredField]
    [AlwaysAvailableField]
    public bool IsArchived
    {
      get
      {
        return PropertyValue_IsArchived;
      }
      set
      {
        if (PropertyValue_IsArchived == value)
          return;
        PropertyValue_IsArchived = value;

        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [RequiredField]
    public bool Imported
    {
      get
      {
        return PropertyValue_Imported;
      }
      set
      {
        if (PropertyValue_Imported == value)
          return;
        PropertyValue_Imported = value;

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public bool IsStarted
    {
      get
      {
        var allocated = AllocatedQuantity;

        // A lifted comparison: a null allocation compares as false, so a lot with no allocation is
        // not started.
        return allocated > 0;
      }
    }

    [JsonIgnore]
    public bool IsAvailable
    {
      get
      {
        // Unlimited stock counts as available without looking at a number.
        if (HasUnlimitedQuantity)
          return true;

        var available = AvailableQuantity;

        // A lifted comparison, so zero or a negative quantity gives false; null cannot reach here,
        // because it was caught as unlimited above.
        return available > 0;
      }
    }

    #region RelationShips
    /// <summary>
    /// A lot with an allocated quantity above zero overrules the normal delete relations, and
    /// CustomDeleteMessage provides the token for that case.
    /// </summary>
    [JsonIgnore]
    public bool DeleteRelationsAreOverruled => IsStarted;
    [JsonIgnore]
    public NorrorelTranslateToken CustomDeleteMessage => BestmixToken.ErrMsg_Lot_CannotDeleteLotWithAllocatedQuantity;
    #endregion RelationShips

    [FieldToken(nameof(BestmixToken.Field_Price))]
    [DatabaseField]
    public double? Price
    {
      get
      {
        return PropertyValue_Price;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_Price, value))
          return;
        PropertyValue_Price = value;

        NotifyOfPropertyChange();
      }
    }

    #region visual properties
    [FieldToken(nameof(BestmixToken.Field_Price))]
    public double? VisualPrice
    {
      get
      {
        return PropertyValue_VisualPrice;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_VisualPrice, value))
          return;
        PropertyValue_VisualPrice = value;

        NotifyOfPropertyChange();
      }
    }
    #endregion visual properties

    /// <summary>
    /// Constant false; lot prices keep only the single current Price value.
    /// </summary>
    [JsonIgnore]
    public bool HasHistoricalPrice { get { return false; } }

    [FieldToken(nameof(BestmixToken.Field_ArticleType))]
    [DatabaseField]
    [MaxLength(50)]
    public string ArticleType
    {
      get
      {
        return PropertyValue_ArticleType;
      }
      set
      {
        if (string.Equals(PropertyValue_ArticleType, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_ArticleType = value;

        NotifyOfPropertyChange();
      }
    }

    [FieldToken(nameof(BestmixToken.Field_StorageLocation))]
    [DatabaseField]
    [AlwaysAvailableField]
    [OverviewField(12)]
    [LookupEditField(13)]
    [DomainKeyField(3)]
    [MaxLength(255)]
    public string StorageLocation
    {
      get
      {
        return PropertyValue_StorageLocation;
      }
      set
      {
        // Compared without regard to case, like the other reference strings; a change only in
        // casing is ignored.
        if (string.Equals(PropertyValue_StorageLocation, value, StringComparison.InvariantCultureIgnoreCase))
          return;
        PropertyValue_StorageLocation = value;

        // The location is part of the display text and the domain key, so both are raised along
        // with the location's own name.
        NotifyOfPropertyChange("DisplayValue");
        NotifyOfPropertyChange("DomainKey");
        NotifyOfPropertyChange("StorageLocation");
      }
    }

    [JsonIgnore]
    public BestmixAnalysisBase AnalysisBase
    {
      get
      {
        // Ingredient lots use the analysis base of the linked ingredient; every other lot, for
        // example one linked to a product, uses OnProduct.
        return IsIngredient ? Ingredient.AnalysisBase : BestmixAnalysisBase.OnProduct;
      }
    }

    [ProtectedField]
    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_ValueOnDryMatter))]
    public double? DryMatterValue
    {
      get
      {
        return PropertyValue_DryMatterValue;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_DryMatterValue, value))
          return;
        PropertyValue_DryMatterValue = value;

        // Only this property is notified; no computed member in this class reads it.
        NotifyOfPropertyChange("DryMatterValue");
      }
    }

    /// <summary>
    /// Constant true for lots.
    /// </summary>
    [JsonIgnore]
    public bool PerBaseForAnalysisUnit { get { return true; } }

    [JsonIgnore]
    public double? AnalysisBaseValue
    {
      // Marked JsonIgnore and not a database field, so it is held only in memory on this object.
      get
      {
        return PropertyValue_AnalysisBaseValue;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_AnalysisBaseValue, value))
          return;
        PropertyValue_AnalysisBaseValue = value;

        NotifyOfPropertyChange("AnalysisBaseValue");
      }
    }

    [JsonIgnore]
    public double? ReferenceNutrientBase
    {
      get
      {
        return PropertyValue_ReferenceNutrientBase;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_ReferenceNutrientBase, value))
          return;
        PropertyValue_ReferenceNutrientBase = value;

        NotifyOfPropertyChange("ReferenceNutrientBase");
      }
    }

    /// <summary>
    /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up on read.
    /// </summary>
    [JsonIgnore]
    public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

    /// <summary>
    /// Not stored or serialized; ReferenceNutrient resolves it on read.
    /// </summary>
    [JsonIgnore]
    public int? ReferenceNutrientId
    {
      get
      {
        return PropertyValue_ReferenceNutrientId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_ReferenceNutrientId, value))
          return;
        PropertyValue_ReferenceNutrientId = value;

        NotifyOfPropertyChange("ReferenceNutrientId");
      }
    }

    [JsonIgnore]
    public double? ReferenceNutrientValue
    {
      get
      {
        return PropertyValue_ReferenceNutrientValue;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_ReferenceNutrientValue, value))
          return;
        PropertyValue_ReferenceNutrientValue = value;

        NotifyOfPropertyChange("ReferenceNutrientValue");
      }
    }

    #region visual properties
    [JsonIgnore]
    public double? VisualReferenceNutrientValue
    {
      get
      {
        return PropertyValue_VisualReferenceNutrientValue;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_VisualReferenceNutrientValue, value))
          return;
        PropertyValue_VisualReferenceNutrientValue = value;

        NotifyOfPropertyChange("VisualReferenceNutrientValue");
      }
    }
    #endregion visual properties

    public double? Density
    {
      get
      {
        return PropertyValue_Density;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_Density, value))
          return;
        PropertyValue_Density = value;

        NotifyOfPropertyChange("Density");
      }
    }

    #region visual properties
    public double? VisualDensity
    {
      get
      {
        return PropertyValue_VisualDensity;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_VisualDensity, value))
          return;
        PropertyValue_VisualDensity = value;

        NotifyOfPropertyChange("VisualDensity");
      }
    }
    #endregion visual properties

    [JsonIgnore]
    IEnumerable<IHasAnalysisOverlay> IHasAnalysisOverlay.OverlayAnalysisValues
    {
      get
      {
        // Returns the same collection instance as the typed property, only seen through the
        // interface as IHasAnalysisOverlay items.
        return OverlayAnalysisValues;
      }
    }

    public OverwritableCollection<Lot> OverlayAnalysisValues
    {
      get
      {
        return PropertyValue_OverlayAnalysisValues;
      }
      set
      {
        if (Equals(PropertyValue_OverlayAnalysisValues, value))
          return;
        PropertyValue_OverlayAnalysisValues = value;

        // The interface-qualified name is raised too, because the explicit interface member
        // returns this same collection.
        NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasAnalysisOverlay.OverlayAnalysisValues");
        NotifyOfPropertyChange();
      }
    }

    public OverwritableCollection<ToleranceValue> ToleranceValues
    {
      get
      {
        return PropertyValue_ToleranceValues;
      }
      set
      {
        if (Equals(PropertyValue_ToleranceValues, value))
          return;
        PropertyValue_ToleranceValues = value;

        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public int? EquationId
    {
      get
      {
        // Ingredient lots take the equation of the linked ingredient, null when no ingredient is
        // found; other lots take it from the lot template.
        return IsIngredient ? Ingredient?.EquationId : LotTemplate.EquationId;
      }
    }

    [JsonIgnore]
    public ListEquation Equation
    {
      get
      {
        // Follows EquationId, which is why the TemplateId, LinkedMaterialId and
        // LinkedMaterialTypeName setters raise both names.
        return GetListObject<ListEquation>(EquationId);
      }
    }

    [ProtectedField]
    [DatabaseField]
    [DomainKeyField(2)]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_StorageBin))]
    public int? StorageBinId
    {
      get
      {
        return PropertyValue_StorageBinId;
      }
      set
      {
        if (Nullable.Equals(PropertyValue_StorageBinId, value))
          return;
        PropertyValue_StorageBinId = value;

        // The bin id is part of the domain key and the display text and feeds the bin lookup and
        // its two text properties.
        NotifyOfPropertyChange("DomainKey");
        NotifyOfPropertyChange("StorageBinEntity");
        NotifyOfPropertyChange("DisplayValue");
        NotifyOfPropertyChange("StorageBinDescription");
        NotifyOfPropertyChange("StorageBinDisplayValue");
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_StorageBin))]
    public ListStorageBin StorageBinEntity
    {
      get
      {
        // Resolved from StorageBinId on each read; DisplayValue reads its Code.
        return GetListObject<ListStorageBin>(StorageBinId);
      }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_StorageBin))]
    [OverviewField(11)]
    [LookupEditField(12)]
    public string StorageBinDescription
    {
      get
      {
        // Null when no bin is set or found; otherwise the bin's description in its form without
        // whitespace.
        return StorageBinEntity?.DescriptionOrNoDescriptionWithoutWhitespaces;
      }
    }

    [JsonIgnore]
    public string StorageBinDisplayValue
    {
      get
      {
        // An empty string both when there is no bin and when the bin has no read permission; only
        // then is the bin's own display value used.
        return !(StorageBinEntity?.HasReadPermission ?? false) ? string.Empty : StorageBinEntity.DisplayValue;
      }
    }

    /// <summary>
    /// The explicit interface member forwards to the base class OriginalJson in both directions, so
    /// both names share one value.
    /// </summary>
    string IUsesClientSideBusinessLogic.OriginalJson
    {
      get
      {
        return base.OriginalJson;
      }
      set
      {
        base.OriginalJson = value;
      }
    }
    #endregion properties
    #endregion properties

    #region methods
    public NorrorelTypedId GetTemplateTypedId()
    {
      // Pairs the LotTemplate domain type with TemplateId, the same id that the LotTemplate lookup
      // uses.
      return NorrorelTypedId.Create(BestmixDomainType.LotTemplate, TemplateId);
    }

    public bool HasAnalysisOverlaysForParentProductionOrder(ProductionOrder parentProductionOrder)
    {
      // True only when the lot has analysis values and no optimization info of the given order
      // both has IgnoreLotAnalysis set and carries this lot's Id. For example, a lot with 3
      // analysis values and Id 12 gives false if the order holds an info with Id 12 that ignores
      // lot analysis. The order must not be null, and Analysis must not be null either.
      return Analysis.Count > 0 && !parentProductionOrder.ProductionOrderOptimizationInfos.Any(x => x.IgnoreLotAnalysis && x.Id == Id);
    }
    #endregion methods
  }
}
