/*
 * Holds the settings a template uses to create ingredients: nutrient, allergen and claim selection
 * tables, parameter and report selections, a settings object, several flags and ids for an
 * equation, a push-pull framework and a default nutrient selection table. Every setter compares
 * the new value with the stored one and returns early when they match. Otherwise it stores the
 * value and raises a property-change notification. When a setter backs a computed property, it
 * also notifies that property's name, so anything bound to the computed value refreshes. Lookup
 * objects are resolved from their stored id, and enum-like values from their stored name, each
 * time they are read, so nothing derived is cached here.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects
{
  /// <summary>
  /// Template used to create ingredients based on source data composition (partly or whole) and other formulation characteristics specific to the "Ingredient quote" formula type.
  /// </summary>
  [Serializable]
  public sealed class IngredientTemplate : DomainObjectWithCodeDescFolder, IHasNutrientSelectionTableSelection, IHasAllergenSelectionTableSelection, IHasParameterSelectionValues, IHasReportDefinitionSelections, IHasClaimSelectionTableSelection
  {
    #region ICTOR

    /// <summary>
    /// Creates every collection and the settings object as empty instances, so a new template can
    /// be filled in without null checks. The ids, names and flags keep their language defaults of
    /// null or false until they are set.
    /// </summary>
    public IngredientTemplate()
    {
      this.NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
      // This id collection is built for the Folder domain type, so its entries are folder ids and
      // not ids of the selection tables themselves.
      this.NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder);
      this.ParameterSelections = new ParameterSelectionValueCollection();
      this.TemplateSettings = new IngredientTemplateSettings();
      this.ReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();

      this.AllergenSelectionTables = new AllergenSelectionTableSelectionValueCollection();
      this.ClaimSelectionTables = new ClaimSelectionTableSelectionValueCollection();
    }

    #endregion

    #region NorrorelDomainObject

    [JsonIgnore]
    public override string DomainKey
    {
      // Computed from Code on every read, so it follows any change to Code with no stored copy to
      // keep in step.
      get { return CreateDomainKey(this.Code); }
    }

    [JsonIgnore]
    public override string SecurityKey
    {
      // Computed from FolderId on every read, which is why the FolderId setter must announce a
      // change to this property itself.
      get { return CreateSecurityKey(this.FolderId); }
    }

    #endregion

    #region DomainObjectWithCodeDescFolder

    #region -- Fields --

    [Browsable(false)]
    [ProtectedField()]
    [ReadOnlyForExistingEntity()]
    [RequiredField()]
    [DatabaseField()]
    [AlwaysAvailableField()]
    [FieldToken("Field_Folder")]
    public override int FolderId
    {
      get
      {
        return base.FolderId;
      }
      set
      {
        // Compares through the getter, which reads the base value, so assigning the current folder
        // again raises no notifications.
        if (this.FolderId == value)
          return;

        base.FolderId = value;
        // SecurityKey has no backing field and no setter of its own, so listeners only learn that
        // it changed through this explicit notification after the base value is stored.
        this.NotifyOfPropertyChange(nameof(this.SecurityKey));
      }
    }
    #endregion

    #endregion

    #region DatabaseFields

    #region -- NutrientSelectionTables --

    private NutrientSelectionTableSelectionValueCollection nutrientSelectionTables;

    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.NutrientSelectionTables)]
    public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
    {
      get
      {
        return this.nutrientSelectionTables;
      }
      set
      {
        // The static Equals is true when both sides are null, when they are the same reference, or
        // when the collection's own Equals reports a match. In any of these cases the field is
        // left untouched and no notification is raised.
        if (Equals(this.nutrientSelectionTables, value))
          return;

        this.nutrientSelectionTables = value;
        this.NotifyOfPropertyChange(nameof(this.NutrientSelectionTables));
      }
    }

    #endregion

    #region -- NutrientSelectionTableFolders --

    private EntityIdBlobCollection nutrientSelectionTableFolders;

    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.NutrientSelectionTableFolders)]
    public EntityIdBlobCollection NutrientSelectionTableFolders
    {
      get
      {
        return this.nutrientSelectionTableFolders;
      }
      set
      {
        if (Equals(this.nutrientSelectionTableFolders, value))
          return;

        this.nutrientSelectionTableFolders = value;
        this.NotifyOfPropertyChange(nameof(this.NutrientSelectionTableFolders));
      }
    }

    #endregion

    #region -- ParameterSelections --

    private ParameterSelectionValueCollection parameterSelections;

    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.ParameterSelections)]
    public ParameterSelectionValueCollection ParameterSelections
    {
      get
      {
        return this.parameterSelections;
      }
      set
      {
        if (Equals(this.parameterSelections, value))
          return;

        this.parameterSelections = value;
        this.NotifyOfPropertyChange(nameof(this.ParameterSelections));
      }
    }

    #endregion

    #region -- EquationId --

    /// <summary>
    /// Nullable: null means no equation is chosen. Equation then resolves from a null id.
    /// </summary>
    private int? equationId;

    /// <summary>
    /// Gets or sets the formulation equation's id
    /// </summary>
    [ProtectedField()]
    [DatabaseField()]
    [AlwaysAvailableField()]
    [FieldToken("Field_Equation")]
    public int? EquationId
    {
      get
      {
        return this.equationId;
      }
      set
      {
        if (this.equationId == value)
          return;

        this.equationId = value;
        // Equation is computed from this id, so its name is notified along with EquationId. This
        // lets bindings on the resolved object refresh when only the id changes.
        this.NotifyOfPropertyChange(nameof(Equation));
        this.NotifyOfPropertyChange(nameof(this.EquationId));
      }
    }

    /// <summary>
    /// Gets the formulation equation
    /// </summary>
    [JsonIgnore]
    public ListEquation Equation
    {
      // Looks the equation up from EquationId through GetListObject on every read. Because of
      // this, the returned object always matches the current id without extra bookkeeping.
      get { return this.GetListObject<ListEquation>(this.EquationId, true); }
    }

    #endregion

    #region -- TemplateSettings --

    private IngredientTemplateSettings templateSettings;

    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.IngredientTemplateSettings)]
    public IngredientTemplateSettings TemplateSettings
    {
      get
      {
        return this.templateSettings;
      }
      set
      {
        if (Equals(this.templateSettings, value))
          return;

        this.templateSettings = value;
        this.NotifyOfPropertyChange(nameof(this.TemplateSettings));
      }
    }

    #endregion

    #region -- ReportDefinitionSelections --

    private ReportDefinitionSelectionValueCollection reportDefinitionSelections;

    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.ReportDefinitionSelections)]
    public ReportDefinitionSelectionValueCollection ReportDefinitionSelections
    {
      get
      {
        return this.reportDefinitionSelections;
      }
      set
      {
        if (Equals(this.reportDefinitionSelections, value))
          return;

        this.reportDefinitionSelections = value;
        this.NotifyOfPropertyChange(nameof(this.ReportDefinitionSelections));
      }
    }

    #endregion
    
    #region -- ProductSourceTypeName --

    private string productSourceTypeName;

    /// <summary>
    /// Gets or sets the EnumName for the ProductSourceType property
    /// </summary>
    [ProtectedField()]
    [RequiredField()]
    [AlwaysAvailableField()]
    [DatabaseField()]
    [FieldToken("Field_SaveSource")]
    [EnumNameField(nameof(ProductSourceType))]
    public string ProductSourceTypeName
    {
      get
      {
        return productSourceTypeName;
      }
      set
      {
        // String equality compares text, so assigning an equal string held in a different instance
        // is treated as no change.
        if (productSourceTypeName == value)
          return;

        this.productSourceTypeName = value;
        // ProductSourceType has no field or setter and is derived only from this name. For
        // example, changing the name from one value to another raises notifications for both
        // ProductSourceType and ProductSourceTypeName.
        this.NotifyOfPropertyChange(nameof(ProductSourceType));
        this.NotifyOfPropertyChange(nameof(ProductSourceTypeName));
      }
    }

    /// <summary>
    /// Gets ProductSourceType
    /// </summary>
    [JsonIgnore]
    public BestmixProductSourceType ProductSourceType
    {
      get
      {
        // Resolves the enum-like value by name on each read. To change it, set
        // ProductSourceTypeName.
        return BestmixProductSourceType.GetByName(this.ProductSourceTypeName);
      }
    }

    #endregion

    #region -- MandatoryNST --

    /// <summary>
    /// Stored only as a persisted flag. Unlike the flags below it, it carries no field token or
    /// other attribute.
    /// </summary>
    private bool mandatoryNst;

    [DatabaseField()]
    public bool MandatoryNST
    {
      get
      {
        return mandatoryNst;
      }
      set
      {
        if (mandatoryNst == value)
          return;

        this.mandatoryNst = value;
        this.NotifyOfPropertyChange(nameof(MandatoryNST));
      }
    }
    #endregion
    
    #endregion

    /// <summary>
    /// Fixed answer: not stored, and marked JsonIgnore so it is left out of JSON output.
    /// RelatedDomainType below returns the same Ingredient type.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType ForDomainType
    {
      get
      {
        return BestmixDomainType.Ingredient;
      }
    }

    [JsonIgnore]
    public NorrorelDomainType RelatedDomainType
    {
      get
      {
        return BestmixDomainType.Ingredient;
      }
    }

    #region -- SplitSource --

    /// <summary>
    /// Persisted flag with its own field token. Its setter notifies only its own name, because
    /// nothing in this class derives from it.
    /// </summary>
    private bool splitSource;

    [DatabaseField()]
    [FieldToken("Field_SplitSource")]
    public bool SplitSource
    {
      get
      {
        return splitSource;
      }
      set
      {
        if (splitSource == value)
          return;

        this.splitSource = value;
        this.NotifyOfPropertyChange(nameof(SplitSource));
      }
    }

    #endregion

    #region -- PushPullFrameworkId --

    /// <summary>
    /// Nullable id, where null means no framework is selected. PushPullFramework below is resolved
    /// from it.
    /// </summary>
    private int? pushPullFrameworkId;

    /// <summary>
    /// Gets or sets the push pull framework id
    /// </summary>
    [DatabaseField()]
    [FieldToken("Field_PushPullFramework")]
    public int? PushPullFrameworkId
    {
      get { return this.pushPullFrameworkId; }
      set
      {
        if (this.pushPullFrameworkId == value)
          return;

        this.pushPullFrameworkId = value;
        // PushPullFramework is derived from this id, so it is notified before the id itself.
        this.NotifyOfPropertyChange(nameof(this.PushPullFramework));
        this.NotifyOfPropertyChange(nameof(this.PushPullFrameworkId));
      }
    }

    /// <summary>
    /// Gets the push pull framework
    /// </summary>
    [JsonIgnore]
    [FieldToken("Field_PushPullFramework")]
    public ListPushPullFramework PushPullFramework
    {
      get
      {
        // Resolved from PushPullFrameworkId on each read. It carries the same field token as the
        // id property.
        return this.GetListObject<ListPushPullFramework>(this.PushPullFrameworkId, true);
      }
    }

    #endregion

    #region -- NstSelectionTypeName --

    private string nstSelectionTypeName;

    [DatabaseField()]
    public string NstSelectionTypeName
    {
      get
      {
        return this.nstSelectionTypeName;
      }
      set
      {
        // Uses Equals on strings, which for two strings behaves like the == comparisons used
        // elsewhere.
        if (Equals(this.nstSelectionTypeName, value))
          return;

        this.nstSelectionTypeName = value;
        this.NotifyOfPropertyChange(nameof(this.NstSelectionType));
        this.NotifyOfPropertyChange(nameof(this.NstSelectionTypeName));
      }
    }

    [JsonIgnore]
    public BestmixNstSelectionType NstSelectionType
    {
      get
      {
        // Resolves through the generic NorrorelEnum.GetByName. ProductSourceType above uses the
        // type's own GetByName instead.
        return NorrorelEnum.GetByName<BestmixNstSelectionType>(this.NstSelectionTypeName);
      }
      set
      {
        // Compares against the currently resolved value, not the raw name, so assigning the value
        // that is already in effect does nothing.
        if (Equals(this.NstSelectionType, value))
          return;

        // Only the Name is stored, and null clears it. Storing goes through the
        // NstSelectionTypeName setter, which already notifies both NstSelectionType and
        // NstSelectionTypeName. The line after this one then notifies NstSelectionType once more,
        // so a real change produces that notification twice.
        this.NstSelectionTypeName = value?.Name;
        this.NotifyOfPropertyChange(nameof(NstSelectionType));
      }
    }

    #endregion

    #region -- DefaultNutrientSelectionTable --

    /// <summary>
    /// Nullable: null means no default table is chosen. DefaultNutrientSelectionTable below is
    /// resolved from it.
    /// </summary>
    private int? defaultNutrientSelectionTableId;

    /// <summary>
    /// Gets or sets the DefaultNutrientSelectionTableId
    /// </summary>
    [DatabaseField()]
    public int? DefaultNutrientSelectionTableId
    {
      get
      {
        return this.defaultNutrientSelectionTableId;
      }
      set
      {
        if (this.defaultNutrientSelectionTableId == value)
          return;

        this.defaultNutrientSelectionTableId = value;
        this.NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTable));
        this.NotifyOfPropertyChange(nameof(this.DefaultNutrientSelectionTableId));
      }
    }

    /// <summary>
    /// Gets the DefaultNutrientSelectionTable
    /// </summary>
    [JsonIgnore]
    public ListNutrientSelectionTable DefaultNutrientSelectionTable
    {
      // Looked up from DefaultNutrientSelectionTableId on every read, so it changes as soon as the
      // id does.
      get { return this.GetListObject<ListNutrientSelectionTable>(this.DefaultNutrientSelectionTableId, true); }
    }

    #endregion

    #region -- Allergen and claim selection tables --

    private AllergenSelectionTableSelectionValueCollection allergenSelectionTables;

    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.AllergenSelectionTables)]
    public AllergenSelectionTableSelectionValueCollection AllergenSelectionTables
    {
      get { return this.allergenSelectionTables; }
      set
      {
        // object.Equals here is the same static comparison the other collection setters call as
        // Equals. Null, identical or equal collections are all treated as no change.
        if (object.Equals(this.allergenSelectionTables, value))
          return;

        this.allergenSelectionTables = value;
        this.NotifyOfPropertyChange(nameof(this.AllergenSelectionTables));
      }
    }

    /// <summary>
    /// Persisted flag paired with AllergenSelectionTables. Nothing in this class reads it.
    /// </summary>
    private bool mandatoryAllergenSelectionTable;

    [DatabaseField()]
    public bool MandatoryAllergenSelectionTable
    {
      get { return this.mandatoryAllergenSelectionTable; }
      set
      {
        if (this.mandatoryAllergenSelectionTable == value)
          return;

        this.mandatoryAllergenSelectionTable = value;
        this.NotifyOfPropertyChange(nameof(this.MandatoryAllergenSelectionTable));
      }
    }

    /// <summary>
    /// Created empty in the constructor. The setter still accepts null or a different instance.
    /// </summary>
    private ClaimSelectionTableSelectionValueCollection claimSelectionTables;

    /// <summary>
    /// Gets or sets the ClaimSelectionTables
    /// </summary>
    [DatabaseField()]
    [RefMapId(RefMappingIdentifier.ClaimSelectionTables)]
    public ClaimSelectionTableSelectionValueCollection ClaimSelectionTables
    {
      get { return this.claimSelectionTables; }
      set
      {
        if (object.Equals(this.claimSelectionTables, value))
          return;

        this.claimSelectionTables = value;
        this.NotifyOfPropertyChange(nameof(this.ClaimSelectionTables));
      }
    }

    /// <summary>
    /// Persisted flag paired with ClaimSelectionTables. Its setter follows the same compare, store
    /// and notify order as the others.
    /// </summary>
    private bool mandatoryClaimSelectionTable;

    /// <summary>
    /// Gets or sets MandatoryClaimSelectionTable
    /// </summary>
    [DatabaseField()]
    public bool MandatoryClaimSelectionTable
    {
      get { return this.mandatoryClaimSelectionTable; }
      set
      {
        if (this.mandatoryClaimSelectionTable == value)
          return;

        this.mandatoryClaimSelectionTable = value;
        this.NotifyOfPropertyChange(nameof(this.MandatoryClaimSelectionTable));
      }
    }
    #endregion
  }
}
