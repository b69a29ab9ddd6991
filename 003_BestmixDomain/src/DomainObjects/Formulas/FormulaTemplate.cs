/*
 * Holds the settings of a formula template as a change-notifying domain object: reference nutrient
 * and batch weight context, optimization flags, nutrient and parameter selections, equation links,
 * extra-information blocks, report selections and grid settings. Most values are stored as ids or
 * enum names. JsonIgnore'd read-only companions turn them into list objects or enum entries on
 * each read. Every setter returns early when the value is unchanged, and otherwise notifies itself
 * and any companions derived from it. InitializeFormulaTemplate must run before members that
 * enumerate the collections or read through TemplateSettings, and subclasses supply the domain
 * types, product use and undefined-parameter formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Formulas
{
  /// <summary>
  /// Abstract base. Derived templates supply ForDomainType, RelatedDomainType, UseProduct and the
  /// undefined-parameter formula id and list object. The concrete properties below meet the
  /// remaining interface members.
  /// </summary>
  public abstract class FormulaTemplate : DomainObjectWithCodeDescFolder,
    IHasReferenceNutrient,
    IHasModelAnimalGroup,
    IFormulaTemplate,
    IFormulaRelatedTemplate,
    IHasExtraInformationValues,
    IHasParameterSelectionValues,
    IHasNutrientSelectionTableSelection,
    IHasBatchWeight,
    IHasReportDefinitionSelections,
    IHasLibraryValues,
    ITemplateWithNutrientSelections
  {
    /// <summary>
    /// Gives each collection and settings object a fresh empty instance and seeds the price
    /// difference by name. HasAdditionalExtraInformation, GetNewExtraInformationStartSequence and
    /// the TemplateSettings read-through properties dereference these without null checks. They
    /// throw NullReferenceException until this method has run or the values have been assigned some
    /// other way.
    /// </summary>
    public void InitializeFormulaTemplate()
    {
      // Default instanciate the properties here.
      NutrientSelectionValues = new NutrientSelectionValueCollection();
      NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
      // The only collection here built with a domain type argument, Folder; the table selections
      // themselves live in NutrientSelectionTables.
      NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder);
      ParameterSelections = new ParameterSelectionValueCollection();
      ParameterConstraints = new ParameterRecipeTemplateConstraintValueCollection();
      TemplateSettings = new FormulaTemplateSettings();
      ReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();
      ExtraParameterInformationValues = new ExtraParameterInformationValueCollection();
      ExtraGeneralParameterInformationValues = new ExtraGeneralParameterInformationValueCollection();
      ExtraNutrientInformationValues = new ExtraNutrientInformationValueCollection();
      NutritionalInfoSettings = new FormulaTemplateNutritionalInfoSettings();
      LibraryValues = new LibraryValueCollection();
      // Stored as the entry's name rather than the entry; PriceDifference resolves it back with
      // GetByName on each read.
      PriceDifferenceName = BestmixPriceDifference.Absolute.Name;
    }

    /// <summary>
    /// Only this string is persisted and serialized; DomainSubType is computed from it and carries
    /// JsonIgnore.
    /// </summary>
    private string _DomainSubTypeName;

    [ProtectedField]
    [RequiredField]
    [ReadOnlyForExistingEntity]
    [DatabaseField]
    [AlwaysAvailableField]
    [EnumNameField("DomainSubType")]
    [FieldToken("Field_Type")]
    public string DomainSubTypeName
    {
      get => _DomainSubTypeName;
      set
      {
        // Ordinal comparison, so a change of letter case alone counts as a new value and raises
        // notifications.
        if (string.Equals(_DomainSubTypeName, value, StringComparison.Ordinal)) return;
        _DomainSubTypeName = value;
        // DomainSubType has no field or setter of its own, so it is notified here for anything
        // bound to the resolved entry.
        NotifyOfPropertyChange(() => DomainSubType);
        NotifyOfPropertyChange(() => DomainSubTypeName);
      }
    }

    /// <summary>
    /// Resolved with GetByName on every read and never stored; whatever GetByName returns for a
    /// null or unknown name is passed straight through.
    /// </summary>
    [JsonIgnore]
    [FieldToken("Field_Type")]
    [OverviewField(10)]
    [LookupEditField(10)]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    #region "Context"

    private int? _AnimalTypeId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_AnimalType")]
    public int? AnimalTypeId
    {
      get => _AnimalTypeId;
      set
      {
        // Nullable.Equals treats two nulls as equal and null versus a value as different, so
        // clearing an already empty id raises nothing.
        if (Nullable.Equals(_AnimalTypeId, value)) return;
        _AnimalTypeId = value;
        NotifyOfPropertyChange(() => AnimalType);
        NotifyOfPropertyChange(() => AnimalTypeId);
      }
    }

    /// <summary>
    /// Looked up through GetListObject on every read with nothing cached here, so it always follows
    /// the current AnimalTypeId.
    /// </summary>
    [JsonIgnore]
    public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

    private int? _IngredientPricelistId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Recipe")]
    public int? IngredientPricelistId
    {
      get => _IngredientPricelistId;
      set
      {
        if (Nullable.Equals(_IngredientPricelistId, value)) return;
        _IngredientPricelistId = value;
        NotifyOfPropertyChange(() => IngredientPricelist);
        NotifyOfPropertyChange(() => IngredientPricelistId);
      }
    }

    [JsonIgnore]
    public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

    private int? _ReferenceNutrientId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ReferenceNutrient")]
    public int? ReferenceNutrientId
    {
      get => _ReferenceNutrientId;
      set
      {
        if (Nullable.Equals(_ReferenceNutrientId, value)) return;
        _ReferenceNutrientId = value;
        NotifyOfPropertyChange(() => ReferenceNutrient);
        // The id feeds four derived members: the list object, the display formatter and both
        // validity flags. Each is notified before the id itself.
        NotifyOfPropertyChange(() => ReferenceNutrientDisplayFormatter);
        NotifyOfPropertyChange(() => HasInvalidReferenceNutrientAndValue);
        NotifyOfPropertyChange(() => HasInvalidReferenceNutrient);
        NotifyOfPropertyChange(() => ReferenceNutrientId);
      }
    }

    [JsonIgnore]
    public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId);

    private double? _ReferenceNutrientValue;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ReferenceNutrientValue")]
    public double? ReferenceNutrientValue
    {
      get => _ReferenceNutrientValue;
      set
      {
        if (Nullable.Equals(_ReferenceNutrientValue, value)) return;
        _ReferenceNutrientValue = value;
        NotifyOfPropertyChange(() => HasInvalidReferenceNutrientAndValue);
        NotifyOfPropertyChange(() => ReferenceNutrientValue);
      }
    }

    /// <summary>
    /// Kept apart from ReferenceNutrientValue: it has no DatabaseField attribute and its setter
    /// notifies only itself, so changing it leaves HasInvalidReferenceNutrientAndValue untouched.
    /// </summary>
    private double? _VisualReferenceNutrientValue;

    public double? VisualReferenceNutrientValue
    {
      get => _VisualReferenceNutrientValue;
      set
      {
        if (Nullable.Equals(_VisualReferenceNutrientValue, value)) return;
        _VisualReferenceNutrientValue = value;
        NotifyOfPropertyChange(() => VisualReferenceNutrientValue);
      }
    }

    /// <summary>
    /// Resolves the unit system from UnitSystemId and asks it for the formatter of the reference
    /// nutrient. The null-conditional yields null without calling GetFormatter when no unit system
    /// list object comes back. The setters of both UnitSystemId and ReferenceNutrientId notify this
    /// property.
    /// </summary>
    [JsonIgnore]
    public NutrientDisplayFormatter ReferenceNutrientDisplayFormatter =>
      GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(ReferenceNutrientId);

    /// <summary>
    /// True when either half is missing. Id 5 with value null gives true, and a null id gives true
    /// whatever the value. Id 5 with value 2.5 gives false. Because it depends on the value as
    /// well, the ReferenceNutrientValue setter notifies this flag but not
    /// HasInvalidReferenceNutrient.
    /// </summary>
    [JsonIgnore]
    public bool HasInvalidReferenceNutrientAndValue
    {
      get
      {
        if (!ReferenceNutrientId.HasValue) return true;

        return !ReferenceNutrientValue.HasValue;
      }
    }

    [JsonIgnore]
    public bool HasInvalidReferenceNutrient => !ReferenceNutrientId.HasValue;


    /// <summary>
    /// Unlike most ids here it carries no DatabaseField attribute. It only steers which unit system
    /// supplies ReferenceNutrientDisplayFormatter.
    /// </summary>
    private int? _UnitSystemId;

    public int? UnitSystemId
    {
      get => _UnitSystemId;
      set
      {
        if (Nullable.Equals(_UnitSystemId, value)) return;
        _UnitSystemId = value;
        NotifyOfPropertyChange(() => ReferenceNutrientDisplayFormatter);
        NotifyOfPropertyChange(() => UnitSystemId);
      }
    }

    private double? _BatchWeight;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_BatchWeight")]
    public double? BatchWeight
    {
      get => _BatchWeight;
      set
      {
        if (Nullable.Equals(_BatchWeight, value)) return;
        _BatchWeight = value;
        NotifyOfPropertyChange(() => BatchWeight);
      }
    }

    /// <summary>
    /// Separate from BatchWeight and without DatabaseField; setting either one never changes or
    /// notifies the other.
    /// </summary>
    private double? _VisualBatchWeight;

    public double? VisualBatchWeight
    {
      get => _VisualBatchWeight;
      set
      {
        if (Nullable.Equals(_VisualBatchWeight, value)) return;
        _VisualBatchWeight = value;
        NotifyOfPropertyChange(() => VisualBatchWeight);
      }
    }
    #endregion

    #region "Optimization settings"
    private bool _OptimizeMinPricePerRefNutr;

    [DatabaseField]
    [AlwaysAvailableField]
    [RequiredField]
    [FieldToken("Field_OptimizeMinPricePerRefNutr")]
    public bool OptimizeMinPricePerRefNutr
    {
      get => _OptimizeMinPricePerRefNutr;
      set
      {
        if (_OptimizeMinPricePerRefNutr == value) return;
        _OptimizeMinPricePerRefNutr = value;
        NotifyOfPropertyChange(() => OptimizeMinPricePerRefNutr);
      }
    }

    private bool _SetReferenceWhenOpeningFormula;

    /// <summary>
    /// Json.NET reads and writes this flag under the key SetRef, so renaming the C# property keeps
    /// existing JSON compatible, but changing the attribute value does not.
    /// </summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [RequiredField]
    [FieldToken("Field_SetReferenceWhenOpeningFormula")]
    [JsonProperty("SetRef")]
    public bool SetReferenceWhenOpeningFormula
    {
      get => _SetReferenceWhenOpeningFormula;
      set
      {
        if (_SetReferenceWhenOpeningFormula == value) return;
        _SetReferenceWhenOpeningFormula = value;
        NotifyOfPropertyChange(() => SetReferenceWhenOpeningFormula);
      }
    }
    #endregion

    #region "Nutrient specified"
    private NutrientSelectionTableSelectionValueCollection _NutrientSelectionTables;

    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_NutrientSelectionTableSelection_NutrientSelectionTables)]
    public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
    {
      get => _NutrientSelectionTables;
      set
      {
        // Static object.Equals: it is true for the same reference, for both null, or for whatever
        // the collection's Equals override reports. Edits made inside the existing collection
        // never pass through this setter and raise no notification here; the other collection
        // setters work the same way.
        if (Equals(_NutrientSelectionTables, value)) return;
        _NutrientSelectionTables = value;
        NotifyOfPropertyChange(() => NutrientSelectionTables);
      }
    }

    private EntityIdBlobCollection _NutrientSelectionTableFolders;

    [DatabaseField]
    [RowModelIgnore]
    [RefMapId(RefMappingIdentifier.Bm_NutrientSelectionTableSelection_NutrientSelectionTableFolders)]
    public EntityIdBlobCollection NutrientSelectionTableFolders
    {
      get => _NutrientSelectionTableFolders;
      set
      {
        if (Equals(_NutrientSelectionTableFolders, value)) return;
        _NutrientSelectionTableFolders = value;
        NotifyOfPropertyChange(() => NutrientSelectionTableFolders);
      }
    }

    private NutrientSelectionValueCollection _NutrientSelectionValues;

    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_NutrientSelections)]
    public NutrientSelectionValueCollection NutrientSelectionValues
    {
      get => _NutrientSelectionValues;
      set
      {
        if (Equals(_NutrientSelectionValues, value)) return;
        _NutrientSelectionValues = value;
        NotifyOfPropertyChange(() => NutrientSelectionValues);
      }
    }

    private string _NutrientSelectionTypeName;

    [DatabaseField]
    public string NutrientSelectionTypeName
    {
      get => _NutrientSelectionTypeName;
      set
      {
        if (string.Equals(_NutrientSelectionTypeName, value, StringComparison.Ordinal)) return;
        _NutrientSelectionTypeName = value;
        NotifyOfPropertyChange(() => NutrientSelectionType);
        NotifyOfPropertyChange(() => NutrientSelectionTypeName);
      }
    }

    /// <summary>
    /// Two-way wrapper over NutrientSelectionTypeName: the getter resolves the name on every read,
    /// and the setter writes value?.Name, so assigning null clears the stored name.
    /// </summary>
    [JsonIgnore]
    public BestmixAnalysisBase NutrientSelectionType
    {
      get => NorrorelEnum.GetByName<BestmixAnalysisBase>(NutrientSelectionTypeName);
      set
      {
        // Compares against the currently resolved entry, so assigning the entry already in effect
        // does nothing. Otherwise the name setter already notifies NutrientSelectionType, and the
        // call below notifies it a second time.
        if (Equals(NutrientSelectionType, value)) return;
        NutrientSelectionTypeName = value?.Name;
        NotifyOfPropertyChange(() => NutrientSelectionType);
      }
    }
    #endregion

    #region "ParameterSelection"
    private ParameterSelectionValueCollection _ParameterSelections;

    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_ParameterSelections)]
    public ParameterSelectionValueCollection ParameterSelections
    {
      get => _ParameterSelections;
      set
      {
        if (Equals(_ParameterSelections, value)) return;
        _ParameterSelections = value;
        NotifyOfPropertyChange(() => ParameterSelections);
      }
    }

    private int? _ConstraintsParameterId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_Parameter")]
    public int? ConstraintsParameterId
    {
      get => _ConstraintsParameterId;
      set
      {
        if (Nullable.Equals(_ConstraintsParameterId, value)) return;
        _ConstraintsParameterId = value;
        // Both derived members depend only on this id, so they are notified together with it.
        NotifyOfPropertyChange(() => ConstraintsParameter);
        NotifyOfPropertyChange(() => NoConstraintsParameter);
        NotifyOfPropertyChange(() => ConstraintsParameterId);
      }
    }

    [JsonIgnore]
    public ListParameter ConstraintsParameter => GetListObject<ListParameter>(ConstraintsParameterId);

    /// <summary>
    /// True exactly when ConstraintsParameterId is null.
    /// </summary>
    [JsonIgnore]
    public bool NoConstraintsParameter => !ConstraintsParameterId.HasValue;

    private bool _AutocorrectHighestAmount;

    [DatabaseField]
    [AlwaysAvailableField]
    [RequiredField]
    [FieldToken("Field_AutocorrectHighestAmount")]
    public bool AutocorrectHighestAmount
    {
      get => _AutocorrectHighestAmount;
      set
      {
        if (_AutocorrectHighestAmount == value) return;
        _AutocorrectHighestAmount = value;
        NotifyOfPropertyChange(() => AutocorrectHighestAmount);
      }
    }
    #endregion

    #region "ModelAnimalGroup"
    // ModelAnimalGroup
    private string _ModelAnimalGroupName;

    [DatabaseField]
    [AlwaysAvailableField]
    [EnumNameField("ModelAnimalGroup")]
    [FieldToken("Field_ModelAnimalGroup")]
    public string ModelAnimalGroupName
    {
      get => _ModelAnimalGroupName;
      set
      {
        if (string.Equals(_ModelAnimalGroupName, value, StringComparison.Ordinal)) return;
        _ModelAnimalGroupName = value;
        NotifyOfPropertyChange(() => ModelAnimalGroup);
        NotifyOfPropertyChange(() => ModelAnimalGroupName);
      }
    }

    /// <summary>
    /// Same pattern as DomainSubType: computed from ModelAnimalGroupName on each read and kept out
    /// of JSON.
    /// </summary>
    [JsonIgnore]
    [OverviewField(11)]
    [FieldToken("Field_ModelAnimalGroup")]
    [LookupEditField(10)]
    public BestmixModelAnimalGroup ModelAnimalGroup => BestmixModelAnimalGroup.GetByName(ModelAnimalGroupName);

    private bool _ShowDisplayUnitOnTop;

    [DatabaseField]
    public bool ShowDisplayUnitOnTop
    {
      get => _ShowDisplayUnitOnTop;
      set
      {
        if (_ShowDisplayUnitOnTop == value) return;
        _ShowDisplayUnitOnTop = value;
        NotifyOfPropertyChange(() => ShowDisplayUnitOnTop);
      }
    }
    #endregion "ModelAnimalGroup"

    #region "Equations"
    /// <summary>
    /// Each of the four equation slots follows one pattern: a protected stored id plus a
    /// JsonIgnore'd ListEquation resolved through GetListObject on every read.
    /// </summary>
    private int? _RequirementsEquationId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_RequirementsEquation")]
    public int? RequirementsEquationId
    {
      get => _RequirementsEquationId;
      set
      {
        if (Nullable.Equals(_RequirementsEquationId, value)) return;
        _RequirementsEquationId = value;
        NotifyOfPropertyChange(() => RequirementsEquation);
        NotifyOfPropertyChange(() => RequirementsEquationId);
      }
    }

    [JsonIgnore]
    public ListEquation RequirementsEquation => GetListObject<ListEquation>(RequirementsEquationId);


    private int? _EvaluationEquationId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_EvaluationEquation")]
    public int? EvaluationEquationId
    {
      get => _EvaluationEquationId;
      set
      {
        if (Nullable.Equals(_EvaluationEquationId, value)) return;
        _EvaluationEquationId = value;
        NotifyOfPropertyChange(() => EvaluationEquation);
        NotifyOfPropertyChange(() => EvaluationEquationId);
      }
    }

    [JsonIgnore]
    public ListEquation EvaluationEquation => GetListObject<ListEquation>(EvaluationEquationId);


    private int? _FinancialEquationId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_FinancialEquation")]
    public int? FinancialEquationId
    {
      get => _FinancialEquationId;
      set
      {
        if (Nullable.Equals(_FinancialEquationId, value)) return;
        _FinancialEquationId = value;
        NotifyOfPropertyChange(() => FinancialEquation);
        NotifyOfPropertyChange(() => FinancialEquationId);
      }
    }

    [JsonIgnore]
    public ListEquation FinancialEquation => GetListObject<ListEquation>(FinancialEquationId);

    private int? _OptimizationEquationId;

    [ProtectedField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_OptimizationEquation")]
    public int? OptimizationEquationId
    {
      get => _OptimizationEquationId;
      set
      {
        if (Nullable.Equals(_OptimizationEquationId, value)) return;
        _OptimizationEquationId = value;
        NotifyOfPropertyChange(() => OptimizationEquation);
        NotifyOfPropertyChange(() => OptimizationEquationId);
      }
    }

    [JsonIgnore]
    public ListEquation OptimizationEquation => GetListObject<ListEquation>(OptimizationEquationId);

    /// <summary>
    /// Derived templates supply both this id and the list object below.
    /// </summary>
    public abstract int? UndefinedParameterValueFormulaId { get; set; }

    [JsonIgnore]
    public abstract IListFormula UndefinedParameterValueFormula { get; }
    #endregion

    #region "ParameterConstraints"
    private ParameterRecipeTemplateConstraintValueCollection _ParameterConstraints;

    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_ParameterConstraints)]
    public ParameterRecipeTemplateConstraintValueCollection ParameterConstraints
    {
      get => _ParameterConstraints;
      set
      {
        if (Equals(_ParameterConstraints, value)) return;
        _ParameterConstraints = value;
        NotifyOfPropertyChange(() => ParameterConstraints);
      }
    }

    #endregion

    #region "TemplateSettings"

    private FormulaTemplateSettings _TemplateSettings;

    [DatabaseField]
    [RowModelIgnore]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_TemplateSettings)]
    public FormulaTemplateSettings TemplateSettings
    {
      get => _TemplateSettings;
      set
      {
        // SubRecipeTemplates, AnalysisGridSettings and CompositionGridSettings read straight
        // through TemplateSettings. Replacing the settings object therefore changes all three, and
        // each is notified before TemplateSettings itself.
        if (Equals(_TemplateSettings, value)) return;
        _TemplateSettings = value;
        NotifyOfPropertyChange(() => SubRecipeTemplates); // Secondary NotifyOfPropertyChange.
        NotifyOfPropertyChange(() => AnalysisGridSettings); // Secondary NotifyOfPropertyChange.
        NotifyOfPropertyChange(() => CompositionGridSettings); // Secondary NotifyOfPropertyChange.
        NotifyOfPropertyChange(() => TemplateSettings);
      }
    }
    #endregion

    #region "ReportDefinitionGroup"

    private ReportDefinitionSelectionValueCollection _ReportDefinitionSelections;

    [DatabaseField]
    [RowModelIgnore]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_ReportDefinitionSelections)]
    public ReportDefinitionSelectionValueCollection ReportDefinitionSelections
    {
      get => _ReportDefinitionSelections;
      set
      {
        if (Equals(_ReportDefinitionSelections, value)) return;
        _ReportDefinitionSelections = value;
        NotifyOfPropertyChange(() => ReportDefinitionSelections);
      }
    }
    #endregion

    #region "ExtraGeneralInformationValues"

    private ExtraGeneralParameterInformationValueCollection _ExtraGeneralParameterInformationValues;

    /// <summary>
    /// The values to use for the ExtraGeneralInformation set. The indexers of the collectionelements look up the the sequences to get these values: Sequences are
    /// the order in which each block fo the calculated / user defined information is calculated, I.e.minerals/EL/dryMatter etc.
    /// </summary>
    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_ExtraGeneralInformationValues)]
    public ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues
    {
      get => _ExtraGeneralParameterInformationValues;
      set
      {
        if (Equals(_ExtraGeneralParameterInformationValues, value)) return;
        _ExtraGeneralParameterInformationValues = value;
        // HasAdditionalExtraInformation scans this collection, so replacing the collection
        // notifies that flag too; each of the three extra-information setters does the same.
        NotifyOfPropertyChange(() => HasAdditionalExtraInformation); // Secondary NotifyOfPropertyChange.
        NotifyOfPropertyChange(() => ExtraGeneralParameterInformationValues);
      }
    }

    private ExtraNutrientInformationValueCollection _ExtraNutrientInformationValues;

    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_ExtraNutrientInformationValues)]
    public ExtraNutrientInformationValueCollection ExtraNutrientInformationValues
    {
      get => _ExtraNutrientInformationValues;
      set
      {
        if (Equals(_ExtraNutrientInformationValues, value)) return;
        _ExtraNutrientInformationValues = value;
        NotifyOfPropertyChange(() => HasAdditionalExtraInformation); // Secondary NotifyOfPropertyChange.
        NotifyOfPropertyChange(() => ExtraNutrientInformationValues);
      }
    }

    private ExtraParameterInformationValueCollection _ExtraParameterInformationValues;

    /// <summary>
    /// The values to use for the ExtraGeneralInformation set. The indexers of the collectionelements look up the the sequences to get these values: Sequences are
    /// the order in which each block fo the calculated / user defined information is calculated, I.e.minerals/EL/dryMatter etc.
    /// </summary>
    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_ExtraParameterInformationValues)]
    public ExtraParameterInformationValueCollection ExtraParameterInformationValues
    {
      get => _ExtraParameterInformationValues;
      set
      {
        if (Equals(_ExtraParameterInformationValues, value)) return;
        _ExtraParameterInformationValues = value;
        NotifyOfPropertyChange(() => HasAdditionalExtraInformation); // Secondary NotifyOfPropertyChange.
        NotifyOfPropertyChange(() => ExtraParameterInformationValues);
      }
    }

    private bool _Premix;

    /// <summary>
    /// Virtual and without DatabaseField; its value lives in _Premix unless an override replaces
    /// the accessors.
    /// </summary>
    public virtual bool Premix
    {
      get => _Premix;
      set
      {
        if (_Premix == value) return;
        _Premix = value;
        NotifyOfPropertyChange(() => Premix);
      }
    }

    /// <summary>
    /// True if any general entry has AdditionalTotal set, or if any parameter or nutrient entry has
    /// Additional set. Any stops at the first match, and three empty collections give false. A null
    /// collection throws. Flag changes on entries already inside a collection do not notify this
    /// property.
    /// </summary>
    [JsonIgnore]
    public virtual bool HasAdditionalExtraInformation
    {
      get
      {
        return ExtraGeneralParameterInformationValues.Any(ifv => ifv.AdditionalTotal)
               || ExtraParameterInformationValues.Any(ifv => ifv.Additional)
               || ExtraNutrientInformationValues.Any(ifv => ifv.Additional);
      }
    }
    #endregion

    #region "FormulaTemplateNutritionalInfoSettings"
    private FormulaTemplateNutritionalInfoSettings _NutritionalInfoSettings;

    /// <summary>
    /// Settings regarding the formula tab on the recipe: Dairy OUtput, Live weight gain etc.
    /// </summary>
    [DatabaseField]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_NutritionalInfoSettings)]
    public FormulaTemplateNutritionalInfoSettings NutritionalInfoSettings
    {
      get => _NutritionalInfoSettings;
      set
      {
        if (Equals(_NutritionalInfoSettings, value)) return;
        _NutritionalInfoSettings = value;
        NotifyOfPropertyChange(() => NutritionalInfoSettings);
      }
    }

    /// <summary>
    /// Backed by _LiquidRecipe, declared further down in the Protected region along with _Density.
    /// </summary>
    public virtual bool LiquidRecipe
    {
      get => _LiquidRecipe;
      set
      {
        if (_LiquidRecipe == value) return;
        _LiquidRecipe = value;
        NotifyOfPropertyChange(() => LiquidRecipe);
      }
    }

    public virtual double? Density
    {
      get => _Density;
      set
      {
        if (Nullable.Equals(_Density, value)) return;
        _Density = value;
        NotifyOfPropertyChange(() => Density);
      }
    }
    #endregion
    #region "GridSettings"
    
    /// <summary>
    /// No field of its own: it throws if TemplateSettings is null, and only the TemplateSettings
    /// setter notifies it.
    /// </summary>
    [JsonIgnore]
    public SubRecipeTemplatesSelectionValueCollection SubRecipeTemplates => TemplateSettings.SubRecipeTemplates;

    /// <summary>
    /// Returns one past the highest sequence used by any extra-information block. General entries
    /// carry three sequences (total, basis, concentrate), and parameter and nutrient entries carry
    /// one each. DefaultIfEmpty(0) keeps Max from throwing on empty collections, so a template with
    /// no entries returns 1. Example: general totals 2 and 4, basis 3, concentrate 0, parameter 7
    /// and no nutrients give a maximum of 7 and a result of 8.
    /// </summary>
    public int GetNewExtraInformationStartSequence()
    {
      var maxGeneralTotal = ExtraGeneralParameterInformationValues.Select(x => x.SequenceTotal).DefaultIfEmpty(0).Max();
      var maxGeneralBasis = ExtraGeneralParameterInformationValues.Select(x => x.SequenceBasis).DefaultIfEmpty(0).Max();
      var maxGeneralConcentrate = ExtraGeneralParameterInformationValues.Select(x => x.SequenceConcentrate).DefaultIfEmpty(0).Max();
      var maxParameter = ExtraParameterInformationValues.Select(x => x.Sequence).DefaultIfEmpty(0).Max();
      var maxNutrient = ExtraNutrientInformationValues.Select(x => x.Sequence).DefaultIfEmpty(0).Max();
      // Maximum over the five per-block maxima of the collections currently held in memory; a
      // sequence of int.MaxValue would make the addition below wrap in an unchecked context.
      var maxInDatabase = new List<int> { maxGeneralTotal, maxGeneralBasis, maxGeneralConcentrate, maxParameter, maxNutrient }.Max();

      return maxInDatabase + 1;
    }

    /// <summary>
    /// The base template offers no concentrate option; only an override can make this true.
    /// </summary>
    [JsonIgnore]
    public virtual bool HasConcentrateOption => false;

    /// <summary>
    /// Constant true and not virtual, so every template reports both extra nutrient and extra
    /// parameter information.
    /// </summary>
    [JsonIgnore]
    public bool HasExtraNutrientInformation => true;

    [JsonIgnore]
    public bool HasExtraParameterInformation => true;

    /// <summary>
    /// Both grid setting collections are read-through from TemplateSettings and are notified by its
    /// setter.
    /// </summary>
    [JsonIgnore]
    public GridColumnSettingCollection AnalysisGridSettings => TemplateSettings.AnalysisGridSettings;

    [JsonIgnore]
    public GridColumnSettingCollection CompositionGridSettings => TemplateSettings.CompositionGridSettings;
    #endregion

    private int? _UserSettingsTableId;

    [DatabaseField]
    [FieldToken("Field_UserSettingsTable")]
    [AlwaysAvailableField]
    public int? UserSettingsTableId
    {
      get => _UserSettingsTableId;
      set
      {
        if (Nullable.Equals(_UserSettingsTableId, value)) return;
        _UserSettingsTableId = value;
        NotifyOfPropertyChange(() => UserSettingsTable);
        NotifyOfPropertyChange(() => UserSettingsTableId);
      }
    }

    [JsonIgnore]
    public ListUserSettingsTable UserSettingsTable => GetListObject<ListUserSettingsTable>(UserSettingsTableId);

    private bool _MandatoryNST;

    [DatabaseField]
    public bool MandatoryNST
    {
      get => _MandatoryNST;
      set
      {
        if (_MandatoryNST == value) return;
        _MandatoryNST = value;
        NotifyOfPropertyChange(() => MandatoryNST);
      }
    }
    private LibraryValueCollection _LibraryValues;

    [DatabaseField]
    [FieldToken("Field_LibraryValues")]
    [RefMapId(RefMappingIdentifier.Bm_FormulaTemplate_LibraryValues)]
    public LibraryValueCollection LibraryValues
    {
      get => _LibraryValues;
      set
      {
        if (Equals(_LibraryValues, value)) return;
        _LibraryValues = value;
        NotifyOfPropertyChange(() => LibraryValues);
      }
    }

    private string _NstSelectionTypeName;

    [DatabaseField]
    public string NstSelectionTypeName
    {
      get => _NstSelectionTypeName;
      set
      {
        if (string.Equals(_NstSelectionTypeName, value, StringComparison.Ordinal)) return;
        _NstSelectionTypeName = value;
        NotifyOfPropertyChange(() => NstSelectionType);
        NotifyOfPropertyChange(() => NstSelectionTypeName);
      }
    }

    /// <summary>
    /// Same wrapper pattern as NutrientSelectionType: assigning null clears NstSelectionTypeName,
    /// assigning the current entry does nothing, and a real change notifies NstSelectionType twice.
    /// </summary>
    [JsonIgnore]
    public BestmixNstSelectionType NstSelectionType
    {
      get => NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName);
      set
      {
        if (Equals(NstSelectionType, value)) return;
        NstSelectionTypeName = value?.Name;
        NotifyOfPropertyChange(() => NstSelectionType);
      }
    }

    private int? _DefaultNutrientSelectionTableId;

    [DatabaseField]
    public int? DefaultNutrientSelectionTableId
    {
      get => _DefaultNutrientSelectionTableId;
      set
      {
        if (Nullable.Equals(_DefaultNutrientSelectionTableId, value)) return;
        _DefaultNutrientSelectionTableId = value;
        NotifyOfPropertyChange(() => DefaultNutrientSelectionTable);
        NotifyOfPropertyChange(() => DefaultNutrientSelectionTableId);
      }
    }

    /// <summary>
    /// Resolved through GetListObject on each read and notified by the id setter, so it never holds
    /// a stale table.
    /// </summary>
    [JsonIgnore]
    public ListNutrientSelectionTable DefaultNutrientSelectionTable =>
      GetListObject<ListNutrientSelectionTable>(DefaultNutrientSelectionTableId);

    #region IDomainObjectWithSecurity
    /// <summary>
    /// The base implementation ignores all three arguments and returns null, not an empty list.
    /// Callers get null unless a subclass overrides this virtual.
    /// </summary>
    public virtual List<ListStatus> GetAllowedStatuses(PermissionSet permissions, bool isCustomerSpecific, EntityPermission minimumRequiredPermission)
    {
      return null;
    }
    #endregion

    /// <summary>
    /// InitializeFormulaTemplate seeds this with the name of BestmixPriceDifference.Absolute.
    /// PriceDifference resolves it on each read and is notified whenever it changes.
    /// </summary>
    private string _PriceDifferenceName;

    [DatabaseField]
    [FieldToken("Field_PriceDifference")]
    public string PriceDifferenceName
    {
      get => _PriceDifferenceName;
      set
      {
        if (string.Equals(_PriceDifferenceName, value, StringComparison.Ordinal)) return;
        _PriceDifferenceName = value;
        NotifyOfPropertyChange(() => PriceDifference);
        NotifyOfPropertyChange(() => PriceDifferenceName);
      }
    }

    [JsonIgnore]
    public BestmixPriceDifference PriceDifference => BestmixPriceDifference.GetByName(PriceDifferenceName);

    #region "Protected"

    /// <summary>
    /// Each derived template decides how this flag is stored and notified.
    /// </summary>
    public abstract bool UseProduct { get; set; }

    /// <summary>
    /// Backing fields for the virtual Density and LiquidRecipe properties declared earlier; only
    /// the base accessors read or write them.
    /// </summary>
    private double? _Density;

    private bool _LiquidRecipe;

    #endregion

    #region Interface IFormulaTemplate
    /// <summary>
    /// Each subclass names the domain type it applies to; JsonIgnore keeps this out of the
    /// serialized template.
    /// </summary>
    [JsonIgnore]
    public abstract NorrorelDomainType ForDomainType { get; }
    #endregion

    #region Interface IFormulaRelatedTemplate
    [JsonIgnore]
    public abstract NorrorelDomainType RelatedDomainType
    { get; }
    #endregion
  }
}
