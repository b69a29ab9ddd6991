/*
 * Holds the data of one ingredient record as a change-notifying object. Each stored value sits in
 * a private field behind a property whose setter returns early when nothing changed, then calls
 * NotifyOfPropertyChange for that property and for every computed property that reads it. Computed
 * properties resolve stored ids into list objects through GetListObject, turn stored enum names
 * into enum objects through GetByName, and build DomainKey from Code and CustomerId and
 * SecurityKey from FolderId, TemplateId and CustomerId. Paired views turn stored fractions into
 * percents by multiplying by 100, and local date properties convert to and from the stored
 * universal time.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Ingredient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects
{
  /// <summary>
  /// CustomerId drives several rules in this class: -1 gives the General permission version, no
  /// customer part in DisplayValue and a bare Code as EquationCode; 0 gives a null permission
  /// version name; only ids above 0 make HasCustomer true. PerBaseForAnalysisUnit, HasTemplate and
  /// ShowParameterUnitField are fixed at true, and HasHistoricalPrice is fixed at false. Any new
  /// stored property should follow the same setter pattern, notifying each computed property that
  /// reads it, so bound views do not keep stale derived values.
  /// </summary>
  public sealed class Ingredient : DomainObjectWithCodeDescFolder, IMaterial, IHasId, IHasMaterialTypeName, IHasDisplayValue, IHasImage, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice, IHasCustomer, IHasCustomerId, IHasReportCustomer, IHasAnalysisAndCanChangeBase, IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasEquation, IHasEnzymeInclusionRates, IHasReportData, IHasCustomerCheck, IHasTemplate, IHasParametersFromTemplate, IHasDomainKey, IHasParameterValues, IHasPermissionVersion, IHasEquationCode, IHasArticle, IHasReasonForChange, IHasAllergens, IHasClaims, IHasMeasures, ICanBeSaved, IHasAuditFields, IHasScrap
  {
    private IngredientChangesTracker _changes;
    private MultiLanguageText _description;
    private MultiLanguageText _extendedDescription;
    private string _code;
    /// <summary>
    /// The four reference nutrient fields are independent: the visual value has its own field, and
    /// no setter here converts between ReferenceNutrientValue and VisualReferenceNutrientValue or
    /// notifies the other.
    /// </summary>
    private int? _referenceNutrientId;
    private double? _referenceNutrientValue;
    private double? _visualReferenceNutrientValue;
    private double? _referenceNutrientBase;
    private double? _density;
    private double? _visualDensity;
    private double? _analysisBaseValue;
    /// <summary>
    /// Plain ints, so a freshly built ingredient has TemplateId 0 and CustomerId 0; with CustomerId
    /// 0, CustomerPermissionVersionName is null and HasCustomer is false.
    /// </summary>
    private int _templateId;
    private int _customerId;
    private int? _coefficientSetId;
    /// <summary>
    /// Flags whether the coefficient values have been calculated; nothing in this class sets it
    /// from the contents of _coefficientValues, so callers that fill the collection set this flag
    /// themselves.
    /// </summary>
    private bool _coefficientValuesSet;
    private CoefficientValueCollection _coefficientValues;
    private int? _equationId;
    private AnalysisValueCollection _analysis;
    /// <summary>
    /// This field and the other name fields (price base, enzyme type, GHS type and GHS physical
    /// state) store enum names as text; the matching typed properties call GetByName on every read,
    /// so only the name is kept.
    /// </summary>
    private string _analysisBaseName;
    private ParameterValueCollection _parameterValues;
    private double? _dryMatterValue;
    private string _priceBaseName;
    private string _enzymeTypeName;
    private int? _enzymeUseIngredientId;
    /// <summary>
    /// Stored as a fraction; VisualScrap presents it as a percent, so a stored 0.02 appears as 2.
    /// </summary>
    private double? _scrap;
    private IngredientEnzymeModelCollection _enzymeModels;
    /// <summary>
    /// Stored as a fraction; EnzymeInclusionRatePercent multiplies by 100, so 0.005 here appears as
    /// 0.5.
    /// </summary>
    private double? _enzymeInclusionRate;
    private EnzymeInclusionRateNutritionalRaiseCollection _enzymeInclusionRateNutritionalRaises;
    private int? _sequence;
    private IngredientSampleSelectionValueCollection _sampleSelectionValues;
    private string _memo;
    private bool _lockSiteAnalysis;
    private bool _lockCustomerAnalysis;
    private bool _evaporate;
    private int? _reportCustomerId;
    private int? _reportOverlayCustomerId;
    private int? _reportOverlaySiteId;
    private ReportIngredientData _reportData;
    /// <summary>
    /// Together with _jsonType this describes one serialized object; JsonObject rebuilds the object
    /// from both fields on each read, so the text and the type must describe the same object.
    /// </summary>
    private string _json;
    private Type _jsonType;
    private IngredientDeclarationCollection _declaration;
    private AllergensCollection _allergenValues;
    private ClaimsCollection _claimValues;
    private IngredientFixedDeclarationCollection _fixedDeclaration;
    private IngredientProductSourceCollection _productSources;
    private bool _blockedBySecurity;
    private MultiLanguageText _ghsDescription;
    private string _ghsTypeName;
    private GhsCasValueCollection _ghsCasValues;
    private string _ghsComponentCasValue;
    private string _ghsPhysicalStateName;
    private string _ghsEgNumber;
    private string _ghsEuIdNumber;
    private EntityIdBlobCollection _ghsLibraries;
    private int? _articleId;
    private bool _splitSource;
    /// <summary>
    /// Stored as a fraction; VisualRehydrationFactor shows it times 100. _rehydrationFactorNA has
    /// no percent view and reads as 1.0 through FunctionalRehydrationFactorNA when null.
    /// </summary>
    private double? _rehydrationFactor;
    private double? _rehydrationFactorNA;
    private string _reasonForChange;
    private int? _pushPullFrameworkId;
    private EntityIdBlobCollection _pushPullFrameworkIngredients;
    private int? _statusId;
    /// <summary>
    /// _validFrom and _validTill hold universal time; ValidFromLocal and ValidTillLocal convert on
    /// every read and write, so nothing local is stored.
    /// </summary>
    private DateTime? _validFrom;
    private DateTime? _validTill;
    private MeasuresCollection _measureValues;
    private LinkValueCollection _linkValues;
    private bool _water;
    /// <summary>
    /// Not set by the constructor, so the list is null until assigned; each entry pairs a code with
    /// an optional production flag, and either part may be null.
    /// </summary>
    private List<(string? code, bool? productionValue)> _importProductionProperties;

    /// <summary>Creates a new ingredient with empty collections</summary>
    public Ingredient()
    {
      // Every collection is assigned through its setter, so each field starts non-null and each
      // assignment raises a notification because the old value was null. Code reading these
      // collections after construction finds empty collections rather than null, until a caller
      // assigns null.
      this.ParameterValues = new ParameterValueCollection();
      this.Analysis = new AnalysisValueCollection();
      this.CoefficientValues = new CoefficientValueCollection();
      this.EnzymeModels = new IngredientEnzymeModelCollection();
      this.EnzymeInclusionRateNutritionalRaises = new EnzymeInclusionRateNutritionalRaiseCollection();
      this.SampleSelectionValues = new IngredientSampleSelectionValueCollection();
      this.ReportData = new ReportIngredientData();
      this.Declaration = new IngredientDeclarationCollection();
      this.FixedDeclaration = new IngredientFixedDeclarationCollection();
      this.ProductSources = new IngredientProductSourceCollection();
      this.GhsCasValues = new GhsCasValueCollection();
      // Both id blob collections are created with the domain type of the ids they hold, library
      // ids here and ingredient ids for PushPullFrameworkIngredients, and an empty id array.
      this.GhsLibraries = new EntityIdBlobCollection(BestmixDomainType.Library, Array.Empty<int>());
      this.Changes = new IngredientChangesTracker();
      this.PushPullFrameworkIngredients = new EntityIdBlobCollection(BestmixDomainType.Ingredient, Array.Empty<int>());
      this.AllergenValues = new AllergensCollection();
      this.ClaimValues = new ClaimsCollection();
      this.MeasureValues = new MeasuresCollection();
      this.LinkValues = new LinkValueCollection();
    }

    // core properties

    public IngredientChangesTracker Changes
    {
      get => this._changes;
      set {
        // Static object.Equals counts the same reference, two nulls, or equality by the tracker
        // type's own Equals as unchanged; in those cases no notification is raised.
        if (Equals(this._changes, value))
          return;
        this._changes = value;
        this.NotifyOfPropertyChange(nameof (Changes));
      }
    }

    // domainobject properties

    /// <summary>
    /// Returns the NameSystemCode if this is overruled by the customer.
    /// If the ingredient does not belong to a customer, the NameSystemCode is always null.
    /// If this ingredient has no Overlays information or the NameSystemCode is not registered, the normal Code is returned
    /// </summary>
    [JsonIgnore]
    public string NameSystemCode => ListObjects.ListIngredient.NameSystemOverlays?.GetValueForKey(this.Id)?.NameSystemCode ?? this.Code;

    /// <summary>Code of the ingredient</summary>
    [DomainKeyField(1)]
    [RequiredField]
    [MaxLength(20)]
    [DatabaseField]
    [OverviewField(1)]
    [LookupEditField(1)]
    [ListviewField(1)]
    [AlwaysAvailableField]
    [FieldToken("Field_Code")]
    public override string Code
    {
      get => this._code;
      set {
        // Ordinal comparison treats a change in letter case as a real change, so "abc" to "ABC"
        // stores and notifies, while assigning the same text again does nothing.
        if (string.Equals(this._code, value, StringComparison.Ordinal))
          return;
        this._code = value;
        // Code is the fallback of NameSystemCode, the first part of DomainKey, the start of
        // DisplayValue and part of EquationCode, so each is notified before Code itself;
        // SecurityKey does not read Code and is left alone.
        this.NotifyOfPropertyChange(nameof (NameSystemCode));
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (DisplayValue));
        this.NotifyOfPropertyChange(nameof (EquationCode));
        this.NotifyOfPropertyChange(nameof (Code));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public MultiLanguageText NameSystemDescription => ListObjects.ListIngredient.NameSystemOverlays?.GetValueForKey(this.Id)?.Description ?? this.Description;

    /// <summary>Description of the ingredient</summary>
    [FieldToken("Field_Description")]
    [DatabaseField]
    [MaxLength(100)]
    [AlwaysAvailableField]
    public override MultiLanguageText Description
    {
      get {
        // NotifyParent is reattached on every read, so edits made inside the returned text object
        // call NotifyDescriptionChanged whichever way the object was placed in the field.
        MultiLanguageText description = this._description;
        if (description != null)
          description.NotifyParent = new Action(this.NotifyDescriptionChanged);
        return description;
      }
      set {
        // Compared with ==, so the result depends on whether MultiLanguageText defines that
        // operator; without one, only the same reference counts as unchanged.
        if (this._description == value)
          return;
        this._description = value;
        this.NotifyOfPropertyChange(nameof (NameSystemDescription));
        this.NotifyOfPropertyChange(nameof (Description));
        // The new text is wired to this ingredient so later edits inside it call
        // NotifyDescriptionChanged, and that method is then called once below for the replacement
        // itself; null clears the text and still makes that call.
        if (value != null)
          value.NotifyParent = new Action(this.NotifyDescriptionChanged);
        this.NotifyDescriptionChanged();
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public MultiLanguageText NameSystemExtendedDescription => ListObjects.ListIngredient.NameSystemOverlays?.GetValueForKey(this.Id)?.ExtendedDescription ?? this.ExtendedDescription;

    /// <summary>Extended description of the ingredient</summary>
    [FieldToken("Field_ExtendedDescription")]
    [DatabaseField]
    [MaxLength(200)]
    [AlwaysAvailableField]
    public override MultiLanguageText ExtendedDescription
    {
      get {
        // Same wiring as Description, but with NotifyExtendedDescriptionChanged as the callback
        // for edits made inside the extended text.
        MultiLanguageText extendedDescription = this._extendedDescription;
        if (extendedDescription != null)
          extendedDescription.NotifyParent = new Action(this.NotifyExtendedDescriptionChanged);
        return extendedDescription;
      }
      set {
        // Also compared with ==; a replacement text is wired to NotifyExtendedDescriptionChanged
        // after the two notifications.
        if (this._extendedDescription == value)
          return;
        this._extendedDescription = value;
        this.NotifyOfPropertyChange(nameof (NameSystemExtendedDescription));
        this.NotifyOfPropertyChange(nameof (ExtendedDescription));
        if (value != null)
          value.NotifyParent = new Action(this.NotifyExtendedDescriptionChanged);
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(new object[] { this.Code, this.CustomerId });

    /// <inheritdoc />
    [JsonIgnore]
    public override string SecurityKey => OverwritableObject.CreateSecurityKey(new object[] { this.FolderId, this.TemplateId, this.CustomerId });

    /// <inheritdoc />
    [JsonIgnore]
    public string MaterialTypeName => this.GetTypedId().DomainTypeName;

    /// <inheritdoc />
    [JsonIgnore]
    public bool PerBaseForAnalysisUnit => true;

    /// <summary>
    /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up on read.
    /// </summary>
    [JsonIgnore]
    public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

    /// <inheritdoc />
    [JsonIgnore]
    public int? ReferenceNutrientId
    {
      get => this._referenceNutrientId;
      set {
        int? nullable1 = this._referenceNutrientId;
        int? nullable2 = value;
        // The nullable test is spelled out: old and new count as equal only when both are null, or
        // both have values that match. Null and 0 differ because HasValue differs, so changing
        // null to 0 stores and notifies. Every nullable setter in this class uses the same test.
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._referenceNutrientId = value;
        this.NotifyOfPropertyChange(nameof (ReferenceNutrientId));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public double? ReferenceNutrientValue
    {
      get => this._referenceNutrientValue;
      set {
        double? nullable1 = this._referenceNutrientValue;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._referenceNutrientValue = value;
        this.NotifyOfPropertyChange(nameof (ReferenceNutrientValue));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public double? VisualReferenceNutrientValue
    {
      // Kept in its own field; setting it leaves ReferenceNutrientValue untouched, so callers keep
      // the two consistent themselves.
      get => this._visualReferenceNutrientValue;
      set {
        double? nullable1 = this._visualReferenceNutrientValue;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._visualReferenceNutrientValue = value;
        this.NotifyOfPropertyChange(nameof (VisualReferenceNutrientValue));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public double? ReferenceNutrientBase
    {
      get => this._referenceNutrientBase;
      set {
        double? nullable1 = this._referenceNutrientBase;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._referenceNutrientBase = value;
        this.NotifyOfPropertyChange(nameof (ReferenceNutrientBase));
      }
    }

    /// <inheritdoc />
    public double? Density
    {
      get => this._density;
      set {
        double? nullable1 = this._density;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._density = value;
        this.NotifyOfPropertyChange(nameof (Density));
      }
    }

    /// <inheritdoc />
    public double? VisualDensity
    {
      // Like VisualReferenceNutrientValue, this has its own field and is not computed from
      // Density, unlike the percent views further down.
      get => this._visualDensity;
      set {
        double? nullable1 = this._visualDensity;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._visualDensity = value;
        this.NotifyOfPropertyChange(nameof (VisualDensity));
      }
    }

    /// <inheritdoc />
    public double? AnalysisBaseValue
    {
      get => this._analysisBaseValue;
      set {
        double? nullable1 = this._analysisBaseValue;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._analysisBaseValue = value;
        this.NotifyOfPropertyChange(nameof (AnalysisBaseValue));
      }
    }

    // properties

    /// <summary>
    /// Identifier of the template used
    /// </summary>
    [ProtectedField]
    [DatabaseField]
    [RequiredField]
    [AlwaysAvailableField]
    [FieldToken("Field_Template")]
    public int TemplateId
    {
      get => this._templateId;
      set {
        // TemplateId is an int, so 0 is a normal value here and 0 to 0 is no change.
        if (this._templateId == value)
          return;
        this._templateId = value;
        // SecurityKey is built from FolderId, TemplateId and CustomerId, and IngredientTemplate is
        // looked up by this id, so both are refreshed along with HasTemplate, even though
        // HasTemplate is always true.
        this.NotifyOfPropertyChange(nameof (SecurityKey));
        this.NotifyOfPropertyChange(nameof (IngredientTemplate));
        this.NotifyOfPropertyChange(nameof (HasTemplate));
        this.NotifyOfPropertyChange(nameof (TemplateId));
      }
    }

    /// <summary>Template of the material</summary>
    [JsonIgnore]
    [OverviewField(13, new[] {"DescriptionOrNoDescription"})]
    [FieldToken("Field_Template")]
    public ListIngredientTemplate IngredientTemplate => this.GetListObject<ListIngredientTemplate>(new int?(this.TemplateId), true);

    /// <inheritdoc />
    [JsonIgnore]
    public bool HasTemplate => true;

    /// <inheritdoc />
    public NorrorelTypedId GetTemplateTypedId() => NorrorelTypedId.Create(BestmixDomainType.IngredientTemplate, new int?(this.TemplateId));

    /// <summary>Identifier of the customer</summary>
    [ProtectedField]
    [ReadOnlyForExistingEntity]
    [DomainKeyField(2)]
    [RequiredField]
    [ExcludeForPermissionVersion("General")]
    [AuthorizeValueForVersionExclude(-1, "General")]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Customer")]
    public int CustomerId
    {
      get => this._customerId;
      set {
        // CustomerId is marked read-only for existing entities and part of the domain key, yet the
        // setter itself applies no such check; that is left to whatever reads the attributes.
        if (this._customerId == value)
          return;
        this._customerId = value;
        // CustomerId is part of DomainKey and SecurityKey, selects the list customer behind
        // Customer, CustomerForReport and EquationCode, and decides HasCustomer and the three
        // permission version properties, so every one of them is notified.
        this.NotifyOfPropertyChange(nameof (DomainKey));
        this.NotifyOfPropertyChange(nameof (SecurityKey));
        this.NotifyOfPropertyChange(nameof (Customer));
        // DisplayValue is Code, " - ", the description or its placeholder, and, unless CustomerId
        // is -1, " - " plus the translated customer label and the customer's description; with
        // CustomerId -1 and code "C1" it stays "C1 - " followed by the description.
        this.NotifyOfPropertyChange(nameof (DisplayValue));
        this.NotifyOfPropertyChange(nameof (CustomerForReport));
        this.NotifyOfPropertyChange(nameof (EquationCode));
        this.NotifyOfPropertyChange(nameof (HasCustomer));
        this.NotifyOfPropertyChange(nameof (CustomerPermissionVersionName));
        this.NotifyOfPropertyChange(nameof (CustomerPermissionVersion));
        this.NotifyOfPropertyChange(nameof (PermissionVersionName));
        this.NotifyOfPropertyChange(nameof (CustomerId));
      }
    }

    /// <summary>Customer belonging to the ingredient</summary>
    [JsonIgnore]
    [LookupEditField(11, new[] {"DescriptionOrNoDescription"})]
    [FieldToken("Field_Customer")]
    [OverviewField(11, new[] {"DescriptionOrNoDescription"})]
    public ListCustomer Customer => this.GetListObject<ListCustomer>(new int?(this.CustomerId), true);

    /// <summary>Indicates whether the ingredient has a customer.</summary>
    [JsonIgnore]
    public bool HasCustomer => this.CustomerId > 0;

    /// <summary>Identifier of the coefficient set</summary>
    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_CoefficientSet")]
    public int? CoefficientSetId
    {
      get => this._coefficientSetId;
      set {
        int? nullable = this._coefficientSetId;
        int? num = value;
        // Uses the spelled-out nullable test, so clearing the set (a value to null) counts as a
        // change.
        if (nullable.GetValueOrDefault() == num.GetValueOrDefault() & nullable.HasValue == num.HasValue)
          return;
        this._coefficientSetId = value;
        // HasCoefficientSet is true exactly when this id has a value, and CoefficientSet is looked
        // up by it, so both follow every change.
        this.NotifyOfPropertyChange(nameof (HasCoefficientSet));
        this.NotifyOfPropertyChange(nameof (CoefficientSet));
        this.NotifyOfPropertyChange(nameof (CoefficientSetId));
      }
    }

    /// <summary>Returns whether the ingredient has a coefficient set.</summary>
    [JsonIgnore]
    public bool HasCoefficientSet => this.CoefficientSetId.HasValue;

    /// <summary>Retrieves the entity within the coefficientset</summary>
    [JsonIgnore]
    [FieldToken("Field_CoefficientSet")]
    public ListCoefficientSet CoefficientSet => this.GetListObject<ListCoefficientSet>(this.CoefficientSetId, true);

    /// <summary>
    /// True if the CoefficientValues for this Ingredient have been calculated.
    /// </summary>
    /// <value>Boolean.</value>
    [DoNotSendToClient]
    public bool CoefficientValuesSet
    {
      get => this._coefficientValuesSet;
      set {
        // Set independently of CoefficientValues; replacing the collection does not reset this
        // flag.
        if (this._coefficientValuesSet == value)
          return;
        this._coefficientValuesSet = value;
        this.NotifyOfPropertyChange(nameof (CoefficientValuesSet));
      }
    }

    /// <summary>
    /// Contains all calculated Coefficients for the Ingredient
    /// </summary>
    /// <value>Collection of CoefficientValue</value>
    [ReportDataSourceCategory("Analysis")]
    public CoefficientValueCollection CoefficientValues
    {
      get => this._coefficientValues;
      set {
        // Static object.Equals counts the same instance, two nulls, or equality by an Equals
        // override on the collection type as unchanged, so assigning a different but equal
        // collection may raise no notification. Every collection setter below uses this test.
        if (Equals((object) this._coefficientValues, (object) value))
          return;
        this._coefficientValues = value;
        this.NotifyOfPropertyChange(nameof (CoefficientValues));
      }
    }

    /// <summary>Identifier of the equation</summary>
    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Equation")]
    public int? EquationId
    {
      get => this._equationId;
      set {
        int? nullable1 = this._equationId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._equationId = value;
        // Equation is looked up by this id on each read, so it is refreshed with the id.
        this.NotifyOfPropertyChange(nameof (Equation));
        this.NotifyOfPropertyChange(nameof (EquationId));
      }
    }

    /// <summary>Retrieves the entity of Equations</summary>
    [JsonIgnore]
    [FieldToken("Field_Equation")]
    public ListEquation Equation => this.GetListObject<ListEquation>(this.EquationId, true);

    /// <summary>Collection of Analysis values</summary>
    [DatabaseField]
    [RefMapId(7)]
    public AnalysisValueCollection Analysis
    {
      get => this._analysis;
      set {
        // Only replacing the collection notifies; adding or editing values inside it goes through
        // the collection, not this setter.
        if (Equals((object) this._analysis, (object) value))
          return;
        this._analysis = value;
        this.NotifyOfPropertyChange(nameof (Analysis));
      }
    }

    /// <summary>Sets the correct AnalysisBase on the ingredient</summary>
    /// <param name="analysisBase"></param>
    public void SetAnalysisBase(BestmixAnalysisBase analysisBase) => this.AnalysisBaseName = analysisBase?.Name;

    /// <summary>Name of analysis unit</summary>
    [ProtectedField]
    [RequiredField]
    [ReadOnlyForExistingEntity]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_AnalysisBase")]
    [EnumNameField("AnalysisBase")]
    public string AnalysisBaseName
    {
      get => this._analysisBaseName;
      set {
        // Ordinal comparison, so names differing only in case count as different; GetByName then
        // receives the new text as given.
        if (string.Equals(this._analysisBaseName, value, StringComparison.Ordinal))
          return;
        this._analysisBaseName = value;
        // AnalysisBase resolves this name on every read, so it is notified with the name.
        // SetAnalysisBase writes through this setter and stores null when given null.
        this.NotifyOfPropertyChange(nameof (AnalysisBase));
        this.NotifyOfPropertyChange(nameof (AnalysisBaseName));
      }
    }

    /// <summary>Analysis unit of the ingredient.</summary>
    [JsonIgnore]
    public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(this.AnalysisBaseName);

    /// <summary>Collection of parameter values</summary>
    [ReportDataSourceCategory("Parameters")]
    [FieldToken("UiLabel_ParameterValues")]
    [DatabaseField]
    [RefMapId(16)]
    public ParameterValueCollection ParameterValues
    {
      get => this._parameterValues;
      set {
        if (Equals((object) this._parameterValues, (object) value))
          return;
        this._parameterValues = value;
        this.NotifyOfPropertyChange(nameof (ParameterValues));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public bool ShowParameterUnitField => true;

    /// <summary>Dry Matter (%)</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ValueOnDryMatter")]
    public double? DryMatterValue
    {
      get => this._dryMatterValue;
      set {
        double? nullable1 = this._dryMatterValue;
        double? nullable2 = value;
        // Dry matter is stored as given, with no percent conversion, unlike Scrap and the
        // rehydration factor.
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._dryMatterValue = value;
        this.NotifyOfPropertyChange(nameof (DryMatterValue));
      }
    }

    /// <summary>Name of price measure</summary>
    [ProtectedField]
    [RequiredField]
    [ReadOnlyForExistingEntity]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_PriceBase")]
    [EnumNameField("PriceBase")]
    public string PriceBaseName
    {
      get => this._priceBaseName;
      set {
        if (string.Equals(this._priceBaseName, value, StringComparison.Ordinal))
          return;
        this._priceBaseName = value;
        // PriceBase resolves this name with BestmixPriceBase.GetByName on each read, so it is
        // refreshed with the name.
        this.NotifyOfPropertyChange(nameof (PriceBase));
        this.NotifyOfPropertyChange(nameof (PriceBaseName));
      }
    }

    /// <summary>Price measure of the material</summary>
    [JsonIgnore]
    public BestmixPriceBase PriceBase => BestmixPriceBase.GetByName(this.PriceBaseName);

    /// <summary>
    /// Constant false: this ingredient never reports a historical price through
    /// IHasHistoricalPrice, whatever the rest of its state.
    /// </summary>
    [JsonIgnore]
    public bool HasHistoricalPrice => false;

    /// <summary>Name enzyme type</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_EnzymeType")]
    [EnumNameField("EnzymeType")]
    public string EnzymeTypeName
    {
      get => this._enzymeTypeName;
      set {
        if (string.Equals(this._enzymeTypeName, value, StringComparison.Ordinal))
          return;
        this._enzymeTypeName = value;
        // EnzymeType resolves this name with BestmixEnzymeType.GetByName on each read, so it is
        // refreshed with the name.
        this.NotifyOfPropertyChange(nameof (EnzymeType));
        this.NotifyOfPropertyChange(nameof (EnzymeTypeName));
      }
    }

    /// <summary>Ingredient type of the enzyme</summary>
    [JsonIgnore]
    [FieldToken("Field_EnzymeType")]
    public BestmixEnzymeType EnzymeType => BestmixEnzymeType.GetByName(this.EnzymeTypeName);

    /// <summary>Identifier of the ingredient used when this product is used as an enzyme</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_EnzymeUseIngredient")]
    public int? EnzymeUseIngredientId
    {
      get => this._enzymeUseIngredientId;
      set {
        int? nullable1 = this._enzymeUseIngredientId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._enzymeUseIngredientId = value;
        // EnzymeUseIngredient is the list ingredient looked up by this id, so it follows each
        // change.
        this.NotifyOfPropertyChange(nameof (EnzymeUseIngredient));
        this.NotifyOfPropertyChange(nameof (EnzymeUseIngredientId));
      }
    }

    /// <summary>Ingredient used when this product is used as an enzyme</summary>
    [JsonIgnore]
    public ListIngredient EnzymeUseIngredient => this.GetListObject<ListIngredient>(this.EnzymeUseIngredientId, true);

    /// <inheritdoc />
    [DatabaseField]
    [AlwaysAvailableField]
    public double? Scrap
    {
      get => this._scrap;
      set {
        double? nullable1 = this._scrap;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._scrap = value;
        // VisualScrap is computed from Scrap, so it is notified whenever the stored fraction
        // changes, including when the change came through the VisualScrap setter.
        this.NotifyOfPropertyChange(nameof (VisualScrap));
        this.NotifyOfPropertyChange(nameof (Scrap));
      }
    }

    /// <inheritdoc />
    [FieldToken("Field_Scrap")]
    [JsonIgnore]
    public double? VisualScrap
    {
      // Percent view of Scrap rounded to 4 decimals, halves away from zero; Scrap 0.012345678
      // reads as 1.2346 and 0.0125 reads as 1.25. The lifted multiply passes a null Scrap through
      // as null.
      get => (this.Scrap * 100.0).Round(4, MidpointRounding.AwayFromZero);
      set {
        // The new value is compared with the rounded percent, not with Scrap: with Scrap
        // 0.012345678, setting 1.2346 is treated as unchanged and the unrounded fraction is kept.
        double? visualScrap = this.VisualScrap;
        double? nullable1 = value;
        if (visualScrap.GetValueOrDefault() == nullable1.GetValueOrDefault() & visualScrap.HasValue == nullable1.HasValue)
          return;
        double? nullable2 = value;
        double num = 100.0;
        // Stored back as a fraction without rounding, so entering 1.25 stores 0.0125 and entering
        // null clears Scrap; the Scrap setter then runs its own change test and notifications.
        this.Scrap = nullable2.HasValue ? new double?(nullable2.GetValueOrDefault() / num) : new double?();
        this.NotifyOfPropertyChange(nameof (VisualScrap));
      }
    }

    /// <summary>Identifier of the enzyme model</summary>
    [DatabaseField]
    [RefMapId(51)]
    public IngredientEnzymeModelCollection EnzymeModels
    {
      get => this._enzymeModels;
      set {
        // Replacing the enzyme model collection raises only its own notification; no computed
        // property here reads it.
        if (Equals((object) this._enzymeModels, (object) value))
          return;
        this._enzymeModels = value;
        this.NotifyOfPropertyChange(nameof (EnzymeModels));
      }
    }

    /// <inheritdoc />
    [DatabaseField]
    [AlwaysAvailableField]
    public double? EnzymeInclusionRate
    {
      get => this._enzymeInclusionRate;
      set {
        double? nullable1 = this._enzymeInclusionRate;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._enzymeInclusionRate = value;
        // EnzymeInclusionRatePercent and the one-entry EnzymeInclusionRates collection both read
        // this value, so both are notified with it.
        this.NotifyOfPropertyChange(nameof (EnzymeInclusionRatePercent));
        this.NotifyOfPropertyChange(nameof (EnzymeInclusionRates));
        this.NotifyOfPropertyChange(nameof (EnzymeInclusionRate));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public double? EnzymeInclusionRatePercent
    {
      get {
        double? inclusionRate = this.EnzymeInclusionRate;
        double num = 100.0;
        // Percent view with no rounding: a rate of 0.005 reads as 0.5, and null stays null.
        return inclusionRate.HasValue ? new double?(inclusionRate.GetValueOrDefault() * num) : new double?();
      }
      set {
        double? inclusionRatePercent = this.EnzymeInclusionRatePercent;
        double? nullable1 = value;
        // Compared with the unrounded product, so floating point matters: with a rate of 0.07 the
        // percent reads as 7.000000000000001, setting 7 counts as a change, 7 / 100 gives 0.07
        // again, the rate setter sees no change and does nothing, and only
        // EnzymeInclusionRatePercent is notified.
        if (inclusionRatePercent.GetValueOrDefault() == nullable1.GetValueOrDefault() & inclusionRatePercent.HasValue == nullable1.HasValue)
          return;
        double? nullable2 = value;
        double num = 100.0;
        // Divides by 100: entering 0.5 stores 0.005, entering null clears the rate.
        this.EnzymeInclusionRate = nullable2.HasValue ? new double?(nullable2.GetValueOrDefault() / num) : new double?();
        this.NotifyOfPropertyChange(nameof (EnzymeInclusionRatePercent));
      }
    }

    /// <inheritdoc />
    [DatabaseField]
    [RefMapId(52)]
    public EnzymeInclusionRateNutritionalRaiseCollection EnzymeInclusionRateNutritionalRaises
    {
      get => this._enzymeInclusionRateNutritionalRaises;
      set {
        if (Equals((object) this._enzymeInclusionRateNutritionalRaises, (object) value))
          return;
        this._enzymeInclusionRateNutritionalRaises = value;
        // EnzymeInclusionRates wraps this collection, so it is notified along with the collection
        // itself.
        this.NotifyOfPropertyChange(nameof (EnzymeInclusionRates));
        this.NotifyOfPropertyChange(nameof (EnzymeInclusionRateNutritionalRaises));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string DisplayValue => this.Code + " - " + this.DescriptionOrNoDescription + (this.CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + this.Customer?.DescriptionOrNoDescription);

    /// <summary>
    /// Property to bind to the Enzyme Inclusion Rates Json data.
    /// </summary>
    [JsonIgnore]
    public EnzymeInclusionRateCollection EnzymeInclusionRates => new EnzymeInclusionRateCollection()
    {
      {
        new EnzymeInclusionRate()
        {
          // A new collection is built on every read holding one rate: its step is the static
          // InclusionRateStepId, its raises come from EnzymeInclusionRateNutritionalRaises and its
          // amount from EnzymeInclusionRate, so each read reflects the current values.
          StepId = Ingredient.InclusionRateStepId,
          NutritionalRaises = this.EnzymeInclusionRateNutritionalRaises,
          Amount = this.EnzymeInclusionRate
        }
      }
    };

    /// <summary>
    /// Sequence of the ingredient
    /// </summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Sequence")]
    public int? Sequence
    {
      get => this._sequence;
      set {
        int? nullable1 = this._sequence;
        int? nullable2 = value;
        // Sequence is nullable, so null means no sequence and differs from 0.
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._sequence = value;
        this.NotifyOfPropertyChange(nameof (Sequence));
      }
    }

    /// <summary>
    /// Identifier of the default year value used for each dataset
    /// </summary>
    /// <value>collection of SampleSelectionValues</value>
    [DatabaseField]
    [RefMapId(53)]
    public IngredientSampleSelectionValueCollection SampleSelectionValues
    {
      get => this._sampleSelectionValues;
      set {
        // Same reference-or-Equals test as the other collections; only replacement notifies.
        if (Equals((object) this._sampleSelectionValues, (object) value))
          return;
        this._sampleSelectionValues = value;
        this.NotifyOfPropertyChange(nameof (SampleSelectionValues));
      }
    }

    /// <summary>Memo on ingredient</summary>
    [DatabaseField]
    [FieldToken("Field_Memo")]
    public string Memo
    {
      get => this._memo;
      set {
        // Ordinal comparison: any change of text, case included, stores and notifies.
        if (string.Equals(this._memo, value, StringComparison.Ordinal))
          return;
        this._memo = value;
        this.NotifyOfPropertyChange(nameof (Memo));
      }
    }

    /// <summary>
    /// True; site analysis cannot be changed anymore, this is the case when at least one dataset of this ingredient has been imported in an experiment after the last (automatic) site analysis calculation
    /// </summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [RequiredField]
    [FieldToken("Field_LockSiteAnalysis")]
    [ReportDataSourceCategory("Analysis")]
    public bool LockSiteAnalysis
    {
      // SiteAnalysisLocked combines this flag with the user's permissions: it is true only when
      // the flag is set and the given permission set lacks the function permission to ignore the
      // site analysis lock; the permission is checked before the flag is read.
      get => this._lockSiteAnalysis;
      set {
        if (this._lockSiteAnalysis == value)
          return;
        this._lockSiteAnalysis = value;
        // LockSiteAnalysisImage shows the lock image only while this flag is true and the empty
        // image otherwise, so it is refreshed with the flag.
        this.NotifyOfPropertyChange(nameof (LockSiteAnalysisImage));
        this.NotifyOfPropertyChange(nameof (LockSiteAnalysis));
      }
    }

    /// <summary>True; the site analysis is locked and the user may not ignore the lock</summary>
    /// <param name="permissionSet">The permissions of the user</param>
    /// <returns>True or False</returns>
    public bool SiteAnalysisLocked(IPermissionSet permissionSet) => !permissionSet.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis, false) && this.LockSiteAnalysis;

    /// <summary>True; customer analysis cannot be changed anymore, this is the case when at least one dataset of this ingredient has been imported in an experiment after the last (automatic) customer analysis calculation</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [RequiredField]
    [FieldToken("Field_LockCustomerAnalysis")]
    [ReportDataSourceCategory("Analysis")]
    public bool LockCustomerAnalysis
    {
      // CustomerAnalysisLocked follows the same rule as SiteAnalysisLocked: true only when this
      // flag is set and the permission set lacks the permission to ignore the customer analysis
      // lock.
      get => this._lockCustomerAnalysis;
      set {
        if (this._lockCustomerAnalysis == value)
          return;
        this._lockCustomerAnalysis = value;
        // LockCustomerAnalysisImage switches between the empty image and the lock image with this
        // flag.
        this.NotifyOfPropertyChange(nameof (LockCustomerAnalysisImage));
        this.NotifyOfPropertyChange(nameof (LockCustomerAnalysis));
      }
    }

    /// <summary>True; the customer analysis is locked and the user may not ignore the lock</summary>
    /// <param name="permissionSet">The permissions of the user</param>
    /// <returns>True or False</returns>
    public bool CustomerAnalysisLocked(IPermissionSet permissionSet) => !permissionSet.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis, false) && this.LockCustomerAnalysis;

    /// <inheritdoc />
    [JsonIgnore]
    public NorrorelImage LockSiteAnalysisImage => !this.LockSiteAnalysis ? NorrorelImage.None : BestmixImage.Lock;

    /// <inheritdoc />
    [JsonIgnore]
    public NorrorelImage LockCustomerAnalysisImage => !this.LockCustomerAnalysis ? NorrorelImage.None : BestmixImage.Lock;

    /// <summary>
    /// True; do not provide raw materials to experiment, this is the case when this is a raw material of which only it's concentration should be used when it is included within one or more premix ingredients, that are used within an experiment (for instance vitamins)
    /// </summary>
    [DatabaseField]
    [FieldToken("Field_Evaporate")]
    [AlwaysAvailableField]
    public bool Evaporate
    {
      get => this._evaporate;
      set {
        // Plain flag; no computed property here reads it, so only Evaporate itself is notified.
        if (this._evaporate == value)
          return;
        this._evaporate = value;
        this.NotifyOfPropertyChange(nameof (Evaporate));
      }
    }

    /// <summary>Identifier of the report customer</summary>
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_ReportCustomer")]
    [AlwaysAvailableField]
    public int? ReportCustomerId
    {
      get => this._reportCustomerId;
      set {
        int? nullable1 = this._reportCustomerId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._reportCustomerId = value;
        // CustomerForReport passes ReportCustomer to DomainReportHelper.GetCustomerForReport when
        // its lookup gives an object and Customer otherwise, so a change here can change it;
        // clearing this id falls back to Customer.
        this.NotifyOfPropertyChange(nameof (ReportCustomer));
        this.NotifyOfPropertyChange(nameof (CustomerForReport));
        this.NotifyOfPropertyChange(nameof (ReportCustomerId));
      }
    }

    /// <summary>Report customer to print on formation and formation specification</summary>
    [JsonIgnore]
    [FieldToken("Field_ReportCustomer")]
    [OverviewField(12, new[] {"DescriptionOrNoDescription"})]
    public ListCustomer ReportCustomer => this.GetListObject<ListCustomer>(this.ReportCustomerId, true);

    /// <summary>
    /// Returns the Report Customer belonging to the request via ReportCustomerId, if set.
    /// If not set, it returns the Customer belonging to the request via CustomerId
    /// </summary>
    [JsonIgnore]
    public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(this.ReportCustomer ?? this.Customer);

    /// <summary>Identifier of the report overlay customer</summary>
    public int? ReportOverlayCustomerId
    {
      get => this._reportOverlayCustomerId;
      set {
        int? nullable1 = this._reportOverlayCustomerId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._reportOverlayCustomerId = value;
        // ReportOverlayCustomer is looked up by this id, and the overlay code and description for
        // reports read from it, so all three are refreshed; both texts are null when the lookup
        // gives null.
        this.NotifyOfPropertyChange(nameof (ReportOverlayCustomer));
        this.NotifyOfPropertyChange(nameof (OverlayCustomerCodeForReport));
        this.NotifyOfPropertyChange(nameof (OverlayCustomerDescriptionForReport));
        this.NotifyOfPropertyChange(nameof (ReportOverlayCustomerId));
      }
    }

    /// <summary>Report overlay customer to print on formation and formation specification</summary>
    [JsonIgnore]
    public ListCustomer ReportOverlayCustomer => this.GetListObject<ListCustomer>(this.ReportOverlayCustomerId, true);

    /// <summary>Returns the code of the customer associated with the ReportOverlayCustomerId. Returns null if it hasn't been set.</summary>
    [JsonIgnore]
    public string OverlayCustomerCodeForReport => this.ReportOverlayCustomer?.Code;

    /// <summary>Returns description of the Overlay Customer associated with the ReportOverlayCustomerId. Returns null if it hasn't been set.</summary>
    [JsonIgnore]
    public string OverlayCustomerDescriptionForReport => this.ReportOverlayCustomer?.Description.GetCurrentDataLanguageText();

    /// <summary>Identifier of the report overlay site</summary>
    public int? ReportOverlaySiteId
    {
      get => this._reportOverlaySiteId;
      set {
        int? nullable1 = this._reportOverlaySiteId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._reportOverlaySiteId = value;
        // Same chain as the overlay customer: ReportOverlaySite is looked up by this id and the
        // site code and description for reports read from it.
        this.NotifyOfPropertyChange(nameof (ReportOverlaySite));
        this.NotifyOfPropertyChange(nameof (OverlaySiteCodeForReport));
        this.NotifyOfPropertyChange(nameof (OverlaySiteDescriptionForReport));
        this.NotifyOfPropertyChange(nameof (ReportOverlaySiteId));
      }
    }

    /// <summary>Report overlay Site to print on formation and formation specification</summary>
    [JsonIgnore]
    public ListSite ReportOverlaySite => this.GetListObject<ListSite>(this.ReportOverlaySiteId, true);

    /// <summary>Returns the code of the site associated with the ReportOverlaySiteId. Returns null if it hasn't been set.</summary>
    [JsonIgnore]
    public string OverlaySiteCodeForReport => this.ReportOverlaySite?.Code;

    /// <summary>Returns description of the Overlay Site associated with the ReportOverlaySiteId. Returns null if it hasn't been set.</summary>
    [JsonIgnore]
    public string OverlaySiteDescriptionForReport => this.ReportOverlaySite?.Description.GetCurrentDataLanguageText();

    /// <summary>ReportData's production properties</summary>
    [JsonIgnore]
    [ReportDataSourceCategory("Parameters")]
    public ReportIngredientProductionPropertyCollection ReportIngredientProductionProperties => this.ReportData.ReportIngredientProductionProperties;

    /// <summary>Ingredient's analysis value</summary>
    [JsonIgnore]
    [ReportDataSourceCategory("Analysis")]
    public ReportIngredientAnalysisValueCollection ReportAnalysis => this.ReportData.ReportAnalysis;

    /// <summary>Ingredient's nutrient property label analysis value</summary>
    [JsonIgnore]
    [ReportDataSourceCategory("Analysis")]
    public ReportIngredientAnalysisValueCollection NutrientPropertyLabelAnalysis => this.ReportData.NutrientPropertyLabelAnalysis;

    /// <summary>
    /// Static Report Data, not necessary to set datasourceContext.
    /// </summary>
    public ReportIngredientData ReportData
    {
      get => this._reportData;
      set {
        // Reference-or-Equals test as for the collections; only a replacement notifies.
        if (Equals((object) this._reportData, (object) value))
          return;
        this._reportData = value;
        // ReportIngredientProductionProperties, ReportAnalysis and NutrientPropertyLabelAnalysis
        // read straight from ReportData, so they need a non-null ReportData and are refreshed when
        // it is replaced. The explicit interface property is notified under its fully qualified
        // name.
        this.NotifyOfPropertyChange("ReportIngredientProductionProperties");
        this.NotifyOfPropertyChange("ReportAnalysis");
        this.NotifyOfPropertyChange("NutrientPropertyLabelAnalysis");
        this.NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
        this.NotifyOfPropertyChange(nameof (ReportData));
      }
    }

    /// <summary>
    /// Explicit interface view of ReportData typed as IReportData; reads return the object held in
    /// ReportData.
    /// </summary>
    IReportData IHasReportData.ReportData
    {
      get => (IReportData) this.ReportData;
      set {
        if (Equals((object) ((IHasReportData) this).ReportData, (object) value))
          return;
        // The as-cast turns any value that is not a ReportIngredientData into null, so assigning
        // another IReportData implementation clears ReportData instead of storing it.
        this.ReportData = value as ReportIngredientData;
        this.NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
      }
    }

    /// <summary>Property for the serialized formula</summary>
    [DoNotSendToClient]
    public string Json
    {
      get => this._json;
      set {
        if (string.Equals(this._json, value, StringComparison.Ordinal))
          return;
        this._json = value;
        // JsonObject is rebuilt from Json and JsonType, so a change to either field is a change to
        // it.
        this.NotifyOfPropertyChange(nameof (JsonObject));
        this.NotifyOfPropertyChange(nameof (Json));
      }
    }

    /// <summary>Type of serialized formula</summary>
    [DoNotSendToClient]
    public Type JsonType
    {
      get => this._jsonType;
      set {
        // Type instances are compared with ==, so only a different runtime type counts as a
        // change.
        if (this._jsonType == value)
          return;
        this._jsonType = value;
        this.NotifyOfPropertyChange(nameof (JsonObject));
        this.NotifyOfPropertyChange(nameof (JsonType));
      }
    }

    /// <summary>Property for the object belonging to the serialized json and type</summary>
    [JsonIgnore]
    public object JsonObject
    {
      // Deserializes Json as JsonType with default settings on every read; nothing is cached, so
      // each read repeats the work.
      get => JsonExtensions.FromJson(this.Json, this.JsonType, (JsonSerializerSettings) null);
      set {
        // Compared with the getter's result through object.Equals, so unless the stored type
        // overrides Equals, assigning an equal-looking object still counts as a change.
        if (Equals(this.JsonObject, value))
          return;
        // Json is written before JsonType, and each setter notifies JsonObject, so a listener
        // reading JsonObject between the two writes sees the new text paired with the old type. A
        // null value stores a null JsonType.
        this.Json = value.ToJson((JsonSerializerSettings) null);
        this.JsonType = value?.GetType();
        this.NotifyOfPropertyChange(nameof (JsonObject));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    [PermissionVersionProperty(0, typeof (HasCustomerPermissionVersion))]
    [AlwaysAvailableField]
    public string CustomerPermissionVersionName
    {
      get {
        // CustomerId -1 maps to the General version, 0 to no version (null), and any other id to
        // the Customer version; CustomerId 42 gives the Customer name. CustomerPermissionVersion
        // and PermissionVersionName both derive from this name.
        switch (this.CustomerId)
        {
          case -1:
            return HasCustomerPermissionVersion.General.Name;
          case 0:
            return (string) null;
          default:
            return HasCustomerPermissionVersion.Customer.Name;
        }
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(this.CustomerPermissionVersionName);

    /// <inheritdoc />
    [JsonIgnore]
    public string PermissionVersionName => this.CustomerPermissionVersion?.Name;

    /// <summary>Identifier of the ingredient specification values</summary>
    [DatabaseField]
    [RefMapId(54)]
    public IngredientDeclarationCollection Declaration
    {
      get => this._declaration;
      set {
        // Only a replacement of the declaration collection notifies; the allergen, claim, fixed
        // declaration and product source collections below follow the same rule.
        if (Equals((object) this._declaration, (object) value))
          return;
        this._declaration = value;
        this.NotifyOfPropertyChange(nameof (Declaration));
      }
    }

    /// <summary>Identifier of the ingredient allergens</summary>
    [DatabaseField]
    [RefMapId(172)]
    public AllergensCollection AllergenValues
    {
      get => this._allergenValues;
      set {
        if (Equals((object) this._allergenValues, (object) value))
          return;
        this._allergenValues = value;
        this.NotifyOfPropertyChange(nameof (AllergenValues));
      }
    }

    /// <summary>Identifier of the ingredient claims</summary>
    [DatabaseField]
    [RefMapId(201)]
    public ClaimsCollection ClaimValues
    {
      get => this._claimValues;
      set {
        if (Equals((object) this._claimValues, (object) value))
          return;
        this._claimValues = value;
        this.NotifyOfPropertyChange(nameof (ClaimValues));
      }
    }

    /// <summary>
    /// Identifier of the specific specification file defined on the level of the ingredient
    /// </summary>
    [DatabaseField]
    [RefMapId(55)]
    public IngredientFixedDeclarationCollection FixedDeclaration
    {
      get => this._fixedDeclaration;
      set {
        if (Equals((object) this._fixedDeclaration, (object) value))
          return;
        this._fixedDeclaration = value;
        this.NotifyOfPropertyChange(nameof (FixedDeclaration));
      }
    }

    /// <summary>Identifier of the ingredient product sources</summary>
    [DatabaseField]
    [RefMapId(56)]
    public IngredientProductSourceCollection ProductSources
    {
      get => this._productSources;
      set {
        if (Equals((object) this._productSources, (object) value))
          return;
        this._productSources = value;
        this.NotifyOfPropertyChange(nameof (ProductSources));
      }
    }

    /// <summary>
    /// Equation code, including the customer, used to look-up the unique ingredient
    /// </summary>
    [JsonIgnore]
    [AlwaysAvailableField]
    public string EquationCode
    {
      get {
        // An ingredient with CustomerId -1 uses the bare Code. Otherwise Code and the customer's
        // code are joined with the framework's equation key separator, so "C1" and customer "K7"
        // give "C1", separator, "K7". string.Join treats a null customer code as empty, so
        // CustomerId 0 or a failed lookup leaves Code followed by the separator.
        if (this.CustomerId == -1)
          return this.Code;
        string separator = Norrorel.Framework.Constants.EQUATIONKEYSEPARATOR;
        return string.Join(separator, this.Code, this.Customer?.Code);
      }
    }

    /// <inheritdoc />
    public bool BlockedBySecurity
    {
      get => this._blockedBySecurity;
      set {
        // Plain flag with no dependents; only BlockedBySecurity itself is notified.
        if (this._blockedBySecurity == value)
          return;
        this._blockedBySecurity = value;
        this.NotifyOfPropertyChange(nameof (BlockedBySecurity));
      }
    }

    /// <summary>ModelGHS description blob</summary>
    [DatabaseField]
    [FieldToken("Field_GhsDescription")]
    [RefMapIgnore]
    public MultiLanguageText GhsDescription
    {
      get => this._ghsDescription;
      set {
        // Compared with == like Description, but no NotifyParent wiring is done, so edits inside
        // the GHS text object are not reported through this class.
        if (this._ghsDescription == value)
          return;
        this._ghsDescription = value;
        this.NotifyOfPropertyChange(nameof (GhsDescription));
      }
    }

    /// <summary>Registration according to EC regulations</summary>
    [ProtectedField]
    [DatabaseField]
    [FieldToken("Field_Type")]
    [EnumNameField("GhsType")]
    public string GhsTypeName
    {
      get => this._ghsTypeName;
      set {
        if (string.Equals(this._ghsTypeName, value, StringComparison.Ordinal))
          return;
        this._ghsTypeName = value;
        // GhsType resolves this name with BestmixIngredientGhsType.GetByName on each read, so it
        // is refreshed with the name.
        this.NotifyOfPropertyChange(nameof (GhsType));
        this.NotifyOfPropertyChange(nameof (GhsTypeName));
      }
    }

    /// <summary>Type GHS</summary>
    [JsonIgnore]
    [FieldToken("Field_Type")]
    public BestmixIngredientGhsType GhsType => BestmixIngredientGhsType.GetByName(this.GhsTypeName);

    /// <summary>Model GHS cas value blob</summary>
    [DatabaseField]
    [RefMapIgnore]
    public GhsCasValueCollection GhsCasValues
    {
      get => this._ghsCasValues;
      set {
        if (Equals((object) this._ghsCasValues, (object) value))
          return;
        this._ghsCasValues = value;
        this.NotifyOfPropertyChange(nameof (GhsCasValues));
      }
    }

    /// <summary>Model GHS component cas value</summary>
    public string GhsComponentCasValue
    {
      get => this._ghsComponentCasValue;
      set {
        // Ordinal comparison; only GhsComponentCasValue itself is notified.
        if (string.Equals(this._ghsComponentCasValue, value, StringComparison.Ordinal))
          return;
        this._ghsComponentCasValue = value;
        this.NotifyOfPropertyChange(nameof (GhsComponentCasValue));
      }
    }

    /// <summary>Physical State GHS</summary>
    [ProtectedField]
    [DatabaseField]
    [FieldToken("Field_PhysicalState")]
    [EnumNameField("GhsPhysicalState")]
    public string GhsPhysicalStateName
    {
      get => this._ghsPhysicalStateName;
      set {
        if (string.Equals(this._ghsPhysicalStateName, value, StringComparison.Ordinal))
          return;
        this._ghsPhysicalStateName = value;
        // GhsPhysicalState resolves this name on each read, so it follows the name.
        this.NotifyOfPropertyChange(nameof (GhsPhysicalState));
        this.NotifyOfPropertyChange(nameof (GhsPhysicalStateName));
      }
    }

    /// <summary>Physical State GHS</summary>
    [JsonIgnore]
    [FieldToken("Field_PhysicalState")]
    public BestmixGhsPhysicalState GhsPhysicalState => BestmixGhsPhysicalState.GetByName(this.GhsPhysicalStateName);

    /// <summary>EG number GHS</summary>
    [DatabaseField]
    [FieldToken("Field_EGNumber")]
    public string GhsEgNumber
    {
      get => this._ghsEgNumber;
      set {
        // The EG and EU ID numbers are free text compared ordinally; neither feeds a computed
        // property.
        if (string.Equals(this._ghsEgNumber, value, StringComparison.Ordinal))
          return;
        this._ghsEgNumber = value;
        this.NotifyOfPropertyChange(nameof (GhsEgNumber));
      }
    }

    /// <summary>EU ID number/index number GHS</summary>
    [DatabaseField]
    [FieldToken("Field_EUIDnumber")]
    public string GhsEuIdNumber
    {
      get => this._ghsEuIdNumber;
      set {
        if (string.Equals(this._ghsEuIdNumber, value, StringComparison.Ordinal))
          return;
        this._ghsEuIdNumber = value;
        this.NotifyOfPropertyChange(nameof (GhsEuIdNumber));
      }
    }

    /// <summary>
    /// Gets or sets the GHS Libraries the ingredient uses as blob.
    /// </summary>
    [DatabaseField]
    [RefMapId(145)]
    public EntityIdBlobCollection GhsLibraries
    {
      get => this._ghsLibraries;
      set {
        // Library ids live in this blob collection; replacing it notifies, editing inside it does
        // not.
        if (Equals((object) this._ghsLibraries, (object) value))
          return;
        this._ghsLibraries = value;
        this.NotifyOfPropertyChange(nameof (GhsLibraries));
      }
    }

    /// <summary>Identifier of article</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Article")]
    public int? ArticleId
    {
      get => this._articleId;
      set {
        int? nullable1 = this._articleId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._articleId = value;
        // Article is looked up by this id, and ArticleCode and ArticleDescription read from it, so
        // all three are refreshed; both texts are null when the lookup gives null.
        this.NotifyOfPropertyChange(nameof (Article));
        this.NotifyOfPropertyChange(nameof (ArticleCode));
        this.NotifyOfPropertyChange(nameof (ArticleDescription));
        this.NotifyOfPropertyChange(nameof (ArticleId));
      }
    }

    /// <summary>Article which this ingredient is part of</summary>
    [JsonIgnore]
    [FieldToken("Field_ArticleType")]
    public ListArticle Article => this.GetListObject<ListArticle>(this.ArticleId, true);

    /// <summary>True; Split sources onto recipes that contains this ingredient. This is the case for ingredients that represent a specific source within a batch</summary>
    [DatabaseField]
    [FieldToken("Field_SplitSource")]
    public bool SplitSource
    {
      get => this._splitSource;
      set {
        // Plain flag; only SplitSource itself is notified.
        if (this._splitSource == value)
          return;
        this._splitSource = value;
        this.NotifyOfPropertyChange(nameof (SplitSource));
      }
    }

    /// <summary>Code of the article</summary>
    [JsonIgnore]
    [OverviewField(100)]
    [FieldToken("Field_ArticleCode")]
    [LookupEditField(100)]
    public string ArticleCode => this.Article?.Code;

    /// <summary>Description of the article</summary>
    [JsonIgnore]
    [OverviewField(101)]
    [FieldToken("Field_ArticleDescription")]
    [LookupEditField(101)]
    public string ArticleDescription => this.Article?.Description?.ToString();

    /// <summary>
    /// Rehydration factor of a material, by which you can calculate the added amount of water
    /// </summary>
    [DatabaseField]
    public double? RehydrationFactor
    {
      get => this._rehydrationFactor;
      set {
        double? nullable1 = this._rehydrationFactor;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._rehydrationFactor = value;
        // VisualRehydrationFactor is the percent view of this value, so it is notified with it.
        this.NotifyOfPropertyChange(nameof (VisualRehydrationFactor));
        this.NotifyOfPropertyChange(nameof (RehydrationFactor));
      }
    }

    /// <summary>Visual percent value of rehydration factor</summary>
    [FieldToken("Field_RehydrationFactor")]
    [JsonIgnore]
    public double? VisualRehydrationFactor
    {
      get {
        double? rehydrationFactor = this.RehydrationFactor;
        double num = 100.0;
        // Percent view without rounding: 0.35 reads as 35, and null stays null.
        return rehydrationFactor.HasValue ? new double?(rehydrationFactor.GetValueOrDefault() * num) : new double?();
      }
      set {
        double? rehydrationFactor = this.VisualRehydrationFactor;
        double? nullable1 = value;
        // Compared with the unrounded percent, so floating point products can make an entry that
        // looks identical count as a change, as with the enzyme inclusion rate percent.
        if (rehydrationFactor.GetValueOrDefault() == nullable1.GetValueOrDefault() & rehydrationFactor.HasValue == nullable1.HasValue)
          return;
        double? nullable2 = value;
        double num = 100.0;
        // Divides by 100: entering 35 stores 0.35, and null clears the factor.
        this.RehydrationFactor = nullable2.HasValue ? new double?(nullable2.GetValueOrDefault() / num) : new double?();
        this.NotifyOfPropertyChange(nameof (VisualRehydrationFactor));
      }
    }

    /// <summary>
    /// Rehydration factor for all actions that the rehydration breaks.
    /// </summary>
    [DatabaseField]
    public double? RehydrationFactorNA
    {
      get => this._rehydrationFactorNA;
      set {
        double? nullable1 = this._rehydrationFactorNA;
        double? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._rehydrationFactorNA = value;
        // FunctionalRehydrationFactorNA substitutes 1.0 for null, so null reads as 1.0 and 0.8
        // reads as 0.8; it is notified with this value.
        this.NotifyOfPropertyChange(nameof (FunctionalRehydrationFactorNA));
        this.NotifyOfPropertyChange(nameof (RehydrationFactorNA));
      }
    }

    /// <summary>
    /// RehydrationFactorNA handling null values.
    /// </summary>
    [JsonIgnore]
    public double FunctionalRehydrationFactorNA => this.RehydrationFactorNA ?? 1.0;

    /// <summary>Identifier of the reason for change</summary>
    [DatabaseField]
    [FieldToken("Field_ReasonForChange")]
    public string ReasonForChange
    {
      get => this._reasonForChange;
      set {
        // Ordinal comparison; the reason text feeds no computed property.
        if (string.Equals(this._reasonForChange, value, StringComparison.Ordinal))
          return;
        this._reasonForChange = value;
        this.NotifyOfPropertyChange(nameof (ReasonForChange));
      }
    }

    /// <summary>Identifier of the push pull framework</summary>
    [DatabaseField]
    [FieldToken("Field_PushPullFramework")]
    public int? PushPullFrameworkId
    {
      get => this._pushPullFrameworkId;
      set {
        int? nullable1 = this._pushPullFrameworkId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._pushPullFrameworkId = value;
        // PushPullFramework is looked up by this id, so it follows each change.
        this.NotifyOfPropertyChange(nameof (PushPullFramework));
        this.NotifyOfPropertyChange(nameof (PushPullFrameworkId));
      }
    }

    /// <summary>Push pull framework</summary>
    [JsonIgnore]
    [FieldToken("Field_PushPullFramework")]
    public ListPushPullFramework PushPullFramework => this.GetListObject<ListPushPullFramework>(this.PushPullFrameworkId, true);

    /// <summary>Identifier of the push pull framework ingredients</summary>
    [DatabaseField]
    [RefMapId(166)]
    public EntityIdBlobCollection PushPullFrameworkIngredients
    {
      get => this._pushPullFrameworkIngredients;
      set {
        // Holds ingredient ids for the push pull framework; replacing the collection notifies,
        // editing inside it does not.
        if (Equals((object) this._pushPullFrameworkIngredients, (object) value))
          return;
        this._pushPullFrameworkIngredients = value;
        this.NotifyOfPropertyChange(nameof (PushPullFrameworkIngredients));
      }
    }

    /// <summary>Identifier of the ingredient status</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Status")]
    public int? StatusId
    {
      get => this._statusId;
      set {
        int? nullable1 = this._statusId;
        int? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._statusId = value;
        // Status is looked up by this id and shown in overviews and lookups, so it is refreshed
        // with the id.
        this.NotifyOfPropertyChange(nameof (Status));
        this.NotifyOfPropertyChange(nameof (StatusId));
      }
    }

    /// <summary>Status of ingredient</summary>
    [JsonIgnore]
    [FieldToken("Field_Status")]
    [OverviewField(10, new[] {"DescriptionOrNoDescription"})]
    [LookupEditField(12, new[] {"DescriptionOrNoDescription"})]
    public ListStatus Status => this.GetListObject<ListStatus>(this.StatusId, true);

    /// <summary>Validation date of ingredient if no active status</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ValidFrom")]
    public DateTime? ValidFrom
    {
      get => this._validFrom;
      set {
        DateTime? nullable1 = this._validFrom;
        DateTime? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._validFrom = value;
        // ValidFromLocal is computed from this field, so it is notified too.
        this.NotifyOfPropertyChange(nameof (ValidFromLocal));
        this.NotifyOfPropertyChange(nameof (ValidFrom));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    [FieldToken("Field_ValidFrom")]
    [OverviewField(20)]
    [DateTimeDisplay(true)]
    public DateTime? ValidFromLocal
    {
      // The stored value is converted to local time on each read; per DateTime.ToLocalTime a value
      // of Unspecified kind is treated as UTC, and a Local value is returned unchanged.
      get => this.ValidFrom?.ToLocalTime();
      set {
        // Compared in local time, so entering the same local date and time that is already shown
        // raises nothing.
        DateTime? nullable1 = this.ValidFromLocal;
        DateTime? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        DateTime? nullable3;
        if (value.HasValue)
        {
          DateTime? nullable4 = value;
          // Converted back to universal time before storing: with a local offset of +02:00,
          // entering 10:00 stores 08:00. Per DateTime.ToUniversalTime, a value of Unspecified kind
          // is treated as local.
          nullable3 = nullable4.HasValue ? new DateTime?(nullable4.GetValueOrDefault().ToUniversalTime()) : new DateTime?();
        }
        else
          nullable3 = new DateTime?();
        // Assigning through ValidFrom reuses its nullable test and its notifications of ValidFrom
        // and ValidFromLocal.
        this.ValidFrom = nullable3;
        this.NotifyOfPropertyChange(nameof (ValidFromLocal));
      }
    }

    /// <summary>Validation to of ingredient if no active status</summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ValidTill")]
    public DateTime? ValidTill
    {
      get => this._validTill;
      set {
        DateTime? nullable1 = this._validTill;
        DateTime? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        this._validTill = value;
        // ValidTillLocal is computed from this field, so it is notified too.
        this.NotifyOfPropertyChange(nameof (ValidTillLocal));
        this.NotifyOfPropertyChange(nameof (ValidTill));
      }
    }

    /// <inheritdoc />
    [JsonIgnore]
    [FieldToken("Field_ValidTill")]
    [OverviewField(21)]
    [DateTimeDisplay(true)]
    public DateTime? ValidTillLocal
    {
      // Converted to local time on each read, with the same DateTime kind rules as ValidFromLocal.
      get => this.ValidTill?.ToLocalTime();
      set {
        DateTime? nullable1 = this.ValidTillLocal;
        DateTime? nullable2 = value;
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
          return;
        DateTime? nullable3;
        if (value.HasValue)
        {
          DateTime? nullable4 = value;
          // Converted to universal time before storing: with a local offset of +02:00, entering
          // 18:00 stores 16:00; null clears ValidTill.
          nullable3 = nullable4.HasValue ? new DateTime?(nullable4.GetValueOrDefault().ToUniversalTime()) : new DateTime?();
        }
        else
          nullable3 = new DateTime?();
        this.ValidTill = nullable3;
        this.NotifyOfPropertyChange(nameof (ValidTillLocal));
      }
    }

    /// <summary>Collection of Measures</summary>
    [DatabaseField]
    [RefMapId(207)]
    public MeasuresCollection MeasureValues
    {
      get => this._measureValues;
      set {
        // Replacing the measures collection notifies; changes inside it do not pass through this
        // setter.
        if (Equals((object) this._measureValues, (object) value))
          return;
        this._measureValues = value;
        this.NotifyOfPropertyChange(nameof (MeasureValues));
      }
    }

    /// <summary>Collection of Link</summary>
    [DatabaseField]
    [RefMapId(223)]
    public LinkValueCollection LinkValues
    {
      get => this._linkValues;
      set {
        // Same rule for the link values: only replacement of the collection notifies.
        if (Equals((object) this._linkValues, (object) value))
          return;
        this._linkValues = value;
        this.NotifyOfPropertyChange(nameof (LinkValues));
      }
    }

    /// <summary>True; ingredient portion of water which is used as standard ingredient with basic rates, price, and scrap. This is the case if this is a basic water ingredient</summary>
    [DatabaseField]
    [FieldToken("Field_Water")]
    public bool Water
    {
      get => this._water;
      set {
        // Plain flag; only Water itself is notified.
        if (this._water == value)
          return;
        this._water = value;
        this.NotifyOfPropertyChange(nameof (Water));
      }
    }

    /// <summary>
    /// Used for ListWeb, to display the (de)activated/(de)selected status.
    /// </summary>
    [DoNotSendToClient]
    public List<(string? code, bool? productionValue)> ImportProductionProperties
    {
      get => this._importProductionProperties;
      set {
        // Assigning the same list instance raises nothing, and adding or removing entries inside
        // the list bypasses this setter, so those edits raise no notification either.
        if (Equals((object) this._importProductionProperties, (object) value))
          return;
        this._importProductionProperties = value;
        this.NotifyOfPropertyChange(nameof (ImportProductionProperties));
      }
    }

    /// <summary>
    /// Static and public, so one value is shared by every Ingredient and can be reassigned from
    /// anywhere; EnzymeInclusionRates reads it on each access, so a change reaches the next read of
    /// every instance.
    /// </summary>
    public static int InclusionRateStepId = 1;
  }
}
