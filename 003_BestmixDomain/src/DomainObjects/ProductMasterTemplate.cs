/*
 * Holds the configuration of a product master template: a subtype name, a folder, ids linking to a
 * price list, equations, a user settings table and a default nutrient selection table, batch
 * weights, option names, flags, and collections of selections, settings and extra information.
 * Each setter compares the new value with the stored one and returns early when they are equal.
 * Otherwise it stores the value and calls NotifyOfPropertyChange for itself and for every derived
 * property that reads it, such as DomainSubType from DomainSubTypeName or SecurityKey from
 * FolderId. Each id-backed property has a JsonIgnore companion that is looked up through
 * GetListObject on every read, so only the ids go to JSON. The constructor starts every collection
 * and TemplateSettings as a new empty instance. The grid-settings accessors, the extra-information
 * helpers and the mandatory flags read through these objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;

// ReSharper disable CheckNamespace
namespace Bestmix.Domain.DomainObjects
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Sealed domain object built on the code/description/folder base. Its interface contracts are
    /// met by the plain properties below; there is no other logic besides the extra-information
    /// sequence helper and the mandatory-flag lookups.
    /// </summary>
    public sealed class ProductMasterTemplate
        : DomainObjectWithCodeDescFolder,
            IHasDomainSubType<BestmixProductMasterSubType>,
            IFormulaRelatedTemplate,
            IHasExtraInformationValues,
            IHasParameterSelectionValues,
            IHasNutrientSelectionTableSelection,
            IHasBatchWeight,
            IHasReportDefinitionSelections,
            IHasLibraryValues,
            IHasClaimSelectionTableSelection,
            IHasAllergenSelectionTableSelection
    {
        #region FIELDS

        /// <summary>
        /// Persisted subtype name; DomainSubType is resolved from it on each read, so the name is
        /// the single source of truth.
        /// </summary>
        private string domainSubTypeName;
        private int? ingredientPricelistId;
        /// <summary>
        /// BatchWeight and VisualBatchWeight are stored separately, and neither setter reads or
        /// notifies the other.
        /// </summary>
        private double? batchWeight;
        private double? visualBatchWeight;
        private bool activateNewProduct;
        /// <summary>
        /// Both option names start as the name of the Recalculated use option (set in the
        /// constructor); only the string is stored, not the option object.
        /// </summary>
        private string usePriceOptionName;
        private string useAnalysisOptionName;
        private bool performGhsClassification;
        private int? requirementsEquationId;
        private int? evaluationEquationId;
        private int? financialEquationId;
        private bool showDisplayUnitOnTop;
        /// <summary>
        /// Source for the grid settings and for the intermediate-screen mandatory flags further
        /// down.
        /// </summary>
        private ProductMasterTemplateSettings templateSettings;
        private ParameterSelectionValueCollection parameterSelections;
        private NutrientSelectionTableSelectionValueCollection nutrientSelectionTables;
        private EntityIdBlobCollection nutrientSelectionTableFolders;
        /// <summary>
        /// Persisted flag kept apart from the nutrient selection table collection; nothing in this
        /// class couples the two.
        /// </summary>
        private bool mandatoryNST;

        private ReportDefinitionSelectionValueCollection reportDefinitionSelections;
        private ExtraParameterInformationValueCollection extraParameterInformationValues;
        private ExtraNutrientInformationValueCollection extraNutrientInformationValues;
        private ExtraGeneralParameterInformationValueCollection extraGeneralParameterInformationValues;
        private bool premix;
        private int? userSettingsTableId;
        /// <summary>
        /// Name of a BestmixNstSelectionType; NstSelectionType maps to and from it.
        /// </summary>
        private string nstSelectionTypeName;
        /// <summary>
        /// Backing field for DefaultNutrientSelectionTableId; the name differs from the property,
        /// so search by property when tracing it.
        /// </summary>
        private int? defaultNstId;
        private RecipeLabelSettingsValueCollection recipeLabelSettings;
        private LibraryValueCollection libraryValues;
        private ClaimSelectionTableSelectionValueCollection claimSelectionTables;
        private bool mandatoryClaimSelectionTable;
        private AllergenSelectionTableSelectionValueCollection allergenSelectionTables;
        private bool mandatoryAllergenSelectionTable;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Gives every collection and TemplateSettings a non-null starting value, so a freshly
        /// built template can be read by HasAdditionalExtraInformation,
        /// GetNewExtraInformationStartSequence and the grid accessors without a null check.
        /// </summary>
        public ProductMasterTemplate()
        {
            NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            // The folders collection is typed to folder entities; the other collections take no
            // domain type argument.
            NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder);
            ParameterSelections = new ParameterSelectionValueCollection();
            TemplateSettings = new ProductMasterTemplateSettings();
            ReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();
            ExtraParameterInformationValues = new ExtraParameterInformationValueCollection();
            ExtraNutrientInformationValues = new ExtraNutrientInformationValueCollection();
            ExtraGeneralParameterInformationValues = new ExtraGeneralParameterInformationValueCollection();
            RecipeLabelSettings = new RecipeLabelSettingsValueCollection();
            // Stores the option's Name string, matching how UsePriceOptionName is persisted.
            UsePriceOptionName = BestmixProductMasterUseOption.Recalculated.Name;
            UseAnalysisOptionName = BestmixProductMasterUseOption.Recalculated.Name;
            LibraryValues = new LibraryValueCollection();
            ClaimSelectionTables = new ClaimSelectionTableSelectionValueCollection();
            AllergenSelectionTables = new AllergenSelectionTableSelectionValueCollection();
        }

        #endregion

        #region PROPERTIES

        #region UI

        /// <summary>
        /// The record's domain subtype name.
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                // string.Equals is ordinal and treats two nulls as equal, so setting null on an
                // unset template raises nothing. DomainSubType is notified too because it is
                // recomputed from this name.
                if (string.Equals(domainSubTypeName, value)) return;
                domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        /// <summary>
        /// No caching: an unknown or null name yields whatever NorrorelDomainSubType.GetByName
        /// returns for it.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Built from Code alone, so two templates with the same code produce the same domain key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Depends only on FolderId, which is why the FolderId setter raises a SecurityKey
        /// notification.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        [Browsable(false)]
        public override int FolderId
        {
            get => base.FolderId;
            set
            {
                // Compares against the base value through the getter; only SecurityKey is notified
                // here, and the assignment itself goes through base.FolderId.
                if (FolderId == value) return;
                base.FolderId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
            }
        }


        /// <summary>
        /// The record's related price list for ingredients.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Recipe")]
        public int? IngredientPricelistId
        {
            get => ingredientPricelistId;
            set
            {
                // Lifted int? comparison: null equals null, but null and 0 differ, so clearing an
                // id set to 0 still notifies.
                if (ingredientPricelistId == value) return;
                ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }
        /// <summary>
        /// Resolved on every read from the current id; the id setter notifies this name so bindings
        /// refresh.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        /// <summary>
        /// A double used to set the batch weight of this product master.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_BatchWeight")]
        public double? BatchWeight
        {
            get => batchWeight;
            set
            {
                // Nullable.Equals uses double.Equals, so null matches null and NaN matches NaN;
                // assigning NaN twice notifies only once.
                if (Nullable.Equals(batchWeight, value)) return;
                batchWeight = value;
                NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }
        
        /// <summary>
        /// A double used to set the batch weight of this product master.
        /// </summary>
        public double? VisualBatchWeight
        {
            // No DatabaseField attribute, unlike BatchWeight.
            get => visualBatchWeight;
            set
            {
                if (Nullable.Equals(visualBatchWeight, value)) return;
                visualBatchWeight = value;
                NotifyOfPropertyChange(nameof(VisualBatchWeight));
            }
        }

        /// <summary>
        /// A boolean flag indicating whether new VI Composition or Analysisproducts would be included in this product master or not.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_ActivateNewProduct")]
        public bool ActivateNewProduct
        {
            get => activateNewProduct;
            set
            {
                if (activateNewProduct == value) return;
                activateNewProduct = value;
                NotifyOfPropertyChange(nameof(ActivateNewProduct));
            }
        }

        /// <summary>
        /// Free string with no check against the option set; any name, including null, is accepted
        /// and persisted.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_UsePrice")]
        public string UsePriceOptionName
        {
            get => usePriceOptionName;
            set
            {
                // Ordinal comparison, as for the other name properties.
                if (string.Equals(usePriceOptionName, value)) return;
                usePriceOptionName = value;
                NotifyOfPropertyChange(nameof(UsePriceOptionName));
            }
        }

        [DatabaseField]
        [FieldToken("Field_UseAnalysis")]
        public string UseAnalysisOptionName
        {
            get => useAnalysisOptionName;
            set
            {
                if (string.Equals(useAnalysisOptionName, value)) return;
                useAnalysisOptionName = value;
                NotifyOfPropertyChange(nameof(UseAnalysisOptionName));
            }
        }

        [DatabaseField]
        [FieldToken("Field_PerformGhsClassification")]
        public bool PerformGhsClassification
        {
            get => performGhsClassification;
            set
            {
                if (performGhsClassification == value) return;
                performGhsClassification = value;
                NotifyOfPropertyChange(nameof(PerformGhsClassification));
            }
        }

        /// <summary>
        /// Same id-plus-companion pattern as IngredientPricelistId; RequirementsEquation below is
        /// the lookup.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Equation")]
        public int? RequirementsEquationId
        {
            get => requirementsEquationId;
            set
            {
                if (requirementsEquationId == value) return;
                requirementsEquationId = value;
                NotifyOfPropertyChange(nameof(RequirementsEquation));
                NotifyOfPropertyChange(nameof(RequirementsEquationId));
            }
        }
        [JsonIgnore]
        public ListEquation RequirementsEquation => GetListObject<ListEquation>(RequirementsEquationId);

        /// <summary>
        /// Marked always available, unlike RequirementsEquationId.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Equation")]
        public int? EvaluationEquationId
        {
            get => evaluationEquationId;
            set
            {
                if (evaluationEquationId == value) return;
                evaluationEquationId = value;
                NotifyOfPropertyChange(nameof(EvaluationEquation));
                NotifyOfPropertyChange(nameof(EvaluationEquationId));
            }
        }
        [JsonIgnore]
        public ListEquation EvaluationEquation => GetListObject<ListEquation>(EvaluationEquationId);

        /// <summary>
        /// FinancialEquation, its companion, is declared after ShowDisplayUnitOnTop.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Equation")]
        public int? FinancialEquationId
        {
            get => financialEquationId;
            set
            {
                if (financialEquationId == value) return;
                financialEquationId = value;
                NotifyOfPropertyChange(nameof(FinancialEquation));
                NotifyOfPropertyChange(nameof(FinancialEquationId));
            }
        }

        [DatabaseField]
        public bool ShowDisplayUnitOnTop
        {
            get => showDisplayUnitOnTop;
            set
            {
                if (showDisplayUnitOnTop == value) return;
                showDisplayUnitOnTop = value;
                NotifyOfPropertyChange(nameof(ShowDisplayUnitOnTop));
            }
        }

        /// <summary>
        /// Lookup for FinancialEquationId, notified from that setter.
        /// </summary>
        [JsonIgnore]
        public ListEquation FinancialEquation => GetListObject<ListEquation>(FinancialEquationId);

        [DatabaseField]
        [RefMapId(109)]
        public ProductMasterTemplateSettings TemplateSettings
        {
            get => templateSettings;
            set
            {
                // Equals(object, object) checks reference first, then the type's own equality.
                // Both grid-settings properties are notified because they read straight through
                // this object and change whenever it is replaced.
                if (Equals(templateSettings, value)) return;
                templateSettings = value;
                NotifyOfPropertyChange(nameof(AnalysisGridSettings));
                NotifyOfPropertyChange(nameof(CompositionGridSettings));
                NotifyOfPropertyChange(nameof(TemplateSettings));
            }
        }

        /// <summary>
        /// Kind, number and batch number are the parts of a product's version information, which
        /// the product intermediate screen settings hold under one form field key; each of the
        /// three is mandatory when that key is.
        /// </summary>
        [JsonIgnore]
        public bool KindMandatory => IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.VersionInformation);

        /// <summary>
        /// Uses the same VersionInformation key as KindMandatory, so the two flags always agree.
        /// </summary>
        [JsonIgnore]
        public bool NumberMandatory => IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.VersionInformation);

        [JsonIgnore]
        public bool BatchNumberMandatory => IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.VersionInformation);

        /// <summary>
        /// ValidFrom, ValidTill and Tags each have their own key, unlike the three
        /// version-information flags.
        /// </summary>
        [JsonIgnore]
        public bool ValidFromMandatory => IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.ValidFrom);

        [JsonIgnore]
        public bool ValidTillMandatory => IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.ValidTill);

        [JsonIgnore]
        public bool TagsMandatory => IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.Tags);

        /// <summary>
        /// A key with no stored setting (or no settings at all) is not mandatory.
        /// </summary>
        private bool IsProductIntermediateScreenPropertyMandatory(NorrorelEnums.FormFieldKeys.FormulaFormFieldKey key) =>
            TemplateSettings?.ProductIntermediateScreenSettings?.IsPropertyMandatory(key, BestmixDomainType.Product) == true;

        /// <summary>
        /// Replacing the collection notifies; edits made inside the existing instance do not pass
        /// through this setter.
        /// </summary>
        [DatabaseField]
        [RefMapId(107)]
        public ParameterSelectionValueCollection ParameterSelections
        {
            get => parameterSelections;
            set
            {
                if (Equals(parameterSelections, value)) return;
                parameterSelections = value;
                NotifyOfPropertyChange(nameof(ParameterSelections));
            }
        }

        [DatabaseField]
        [RefMapId(106)]
        public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
        {
            get => nutrientSelectionTables;
            set
            {
                if (Equals(nutrientSelectionTables, value)) return;
                nutrientSelectionTables = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTables));
            }
        }

        /// <summary>
        /// The starting instance built in the constructor is tied to the folder domain type; a
        /// collection assigned here replaces it as given.
        /// </summary>
        [DatabaseField]
        [RefMapId(156)]
        public EntityIdBlobCollection NutrientSelectionTableFolders
        {
            get => nutrientSelectionTableFolders;
            set
            {
                if (Equals(nutrientSelectionTableFolders, value)) return;
                nutrientSelectionTableFolders = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTableFolders));
            }
        }

        [DatabaseField]
        public bool MandatoryNST
        {
            get => mandatoryNST;
            set
            {
                if (mandatoryNST == value) return;
                mandatoryNST = value;
                NotifyOfPropertyChange(nameof(MandatoryNST));
            }
        }

        /// <summary>
        /// The template relates to product masters while ForDomainType below points at products;
        /// the two are deliberately different values.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType RelatedDomainType => BestmixDomainType.ProductMaster;

        [DatabaseField]
        [RefMapId(110)]
        public ReportDefinitionSelectionValueCollection ReportDefinitionSelections
        {
            get => reportDefinitionSelections;
            set
            {
                if (Equals(reportDefinitionSelections, value)) return;
                reportDefinitionSelections = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionSelections));
            }
        }

        /// <summary>
        /// Also notifies HasAdditionalExtraInformation because that flag scans this collection.
        /// </summary>
        [DatabaseField]
        [RefMapId(113)]
        public ExtraParameterInformationValueCollection ExtraParameterInformationValues
        {
            get => extraParameterInformationValues;
            set
            {
                if (Equals(extraParameterInformationValues, value)) return;
                extraParameterInformationValues = value;
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraParameterInformationValues));
            }
        }

        /// <summary>
        /// No HasAdditionalExtraInformation notification, since that flag does not read nutrient
        /// information values.
        /// </summary>
        [DatabaseField]
        [RefMapId(112)]
        public ExtraNutrientInformationValueCollection ExtraNutrientInformationValues
        {
            get => extraNutrientInformationValues;
            set
            {
                if (Equals(extraNutrientInformationValues, value)) return;
                extraNutrientInformationValues = value;
                NotifyOfPropertyChange(nameof(ExtraNutrientInformationValues));
            }
        }

        /// <summary>
        /// Second input of HasAdditionalExtraInformation, so that flag is notified too.
        /// </summary>
        [DatabaseField]
        [RefMapId(111)]
        public ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues
        {
            get => extraGeneralParameterInformationValues;
            set
            {
                if (Equals(extraGeneralParameterInformationValues, value)) return;
                extraGeneralParameterInformationValues = value;
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraGeneralParameterInformationValues));
            }
        }

        /// <summary>
        /// Returns one past the highest sequence used across general and parameter extra
        /// information. Example: general SequenceTotal values 2 and 4, parameter Sequence values 3
        /// and 7, giving max(4, 7) + 1 = 8. With both collections empty the result is 1.
        /// </summary>
        public int GetNewExtraInformationStartSequence()
        {
            // General entries are ranked by SequenceTotal and parameter entries by Sequence.
            // DefaultIfEmpty(0) keeps Max from throwing on an empty collection.
            var extraGeneral = ExtraGeneralParameterInformationValues.Select(x => x.SequenceTotal).DefaultIfEmpty(0).Max();
            var extraParameter = ExtraParameterInformationValues.Select(x => x.Sequence).DefaultIfEmpty(0).Max();

            // Takes the larger of the two maxima, so a new entry sorts after every existing one in
            // either collection.
            return new List<int> { extraGeneral, extraParameter }.Max() + 1;
        }

        /// <summary>
        /// True if any general entry has AdditionalTotal or any parameter entry has Additional; it
        /// short-circuits on the first match.
        /// </summary>
        [JsonIgnore]
        public bool HasAdditionalExtraInformation => ExtraGeneralParameterInformationValues.Any(ifv => ifv.AdditionalTotal) || ExtraParameterInformationValues.Any(ifv => ifv.Additional);

        /// <summary>
        /// Fixed values for this template type: no concentrate option, and both kinds of extra
        /// information are always offered.
        /// </summary>
        [JsonIgnore]
        public bool HasConcentrateOption => false;

        [JsonIgnore]
        public bool HasExtraNutrientInformation => true;

        [JsonIgnore]
        public bool HasExtraParameterInformation => true;

        /// <summary>
        /// Templates of this kind describe product records, as opposed to RelatedDomainType.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType ForDomainType => BestmixDomainType.Product;


        /// <summary>
        /// Both grid accessors read from TemplateSettings with no null check, so they rely on it
        /// staying set.
        /// </summary>
        [JsonIgnore]
        public GridColumnSettingCollection AnalysisGridSettings => TemplateSettings.ProductAnalysisGridSettings;

        [JsonIgnore]
        public GridColumnSettingCollection CompositionGridSettings => TemplateSettings.ProductCompositionGridSettings;

        /// <summary>
        /// Required and always available; as a bool it always has a value.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [RequiredField]
        [FieldToken("Field_Premix")]
        public bool Premix
        {
            get => premix;
            set
            {
                if (premix == value) return;
                premix = value;
                NotifyOfPropertyChange(nameof(Premix));
            }
        }

        [DatabaseField]
        [FieldToken("Field_UserSettingsTable")]
        [AlwaysAvailableField]
        public int? UserSettingsTableId
        {
            get => userSettingsTableId;
            set
            {
                // Same id pattern; UserSettingsTable is notified alongside the id.
                if (userSettingsTableId == value) return;
                userSettingsTableId = value;
                NotifyOfPropertyChange(nameof(UserSettingsTable));
                NotifyOfPropertyChange(nameof(UserSettingsTableId));
            }
        }
        [JsonIgnore]
        public ListUserSettingsTable UserSettingsTable => GetListObject<ListUserSettingsTable>(UserSettingsTableId);

        [DatabaseField]
        public string NstSelectionTypeName
        {
            get => nstSelectionTypeName;
            set
            {
                // Notifies NstSelectionType as well, since that property is computed from this
                // name.
                if (string.Equals(nstSelectionTypeName, value)) return;
                nstSelectionTypeName = value;
                NotifyOfPropertyChange(nameof(NstSelectionType));
                NotifyOfPropertyChange(nameof(NstSelectionTypeName));
            }
        }

        [JsonIgnore]
        public BestmixNstSelectionType NstSelectionType
        {
            // Resolved from the stored name on each read.
            get => NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName);
            set
            {
                // Compares resolved options, then writes the name through NstSelectionTypeName,
                // which already notifies NstSelectionType. The extra notification that follows
                // repeats it, and a null value clears the name.
                if (Equals(NstSelectionType, value)) return;
                NstSelectionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(NstSelectionType));
            }
        }

        [DatabaseField]
        public int? DefaultNutrientSelectionTableId
        {
            get => defaultNstId;
            set
            {
                // Setting the id notifies the resolved DefaultNutrientSelectionTable together with
                // the id.
                if (defaultNstId == value) return;
                defaultNstId = value;
                NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTable));
                NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTableId));
            }
        }
        [JsonIgnore]
        public ListNutrientSelectionTable DefaultNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(DefaultNutrientSelectionTableId);

        /// <summary>
        /// Persisted collection with its own reference-map id, like the other collections.
        /// </summary>
        [DatabaseField]
        [RefMapId(58)]
        public RecipeLabelSettingsValueCollection RecipeLabelSettings
        {
            get => recipeLabelSettings;
            set
            {
                if (Equals(recipeLabelSettings, value)) return;
                recipeLabelSettings = value;
                NotifyOfPropertyChange(nameof(RecipeLabelSettings));
            }
        }
        /// <summary>
        /// Constant true for this template type; there is no backing field.
        /// </summary>
        [JsonIgnore]
        public bool LiquidRecipe => true;

        /// <summary>
        /// Library values are replaced as a whole collection; changes inside the instance raise
        /// nothing here.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_LibraryValues")]
        [RefMapId(152)]
        public LibraryValueCollection LibraryValues
        {
            get => libraryValues;
            set
            {
                if (Equals(libraryValues, value)) return;
                libraryValues = value;
                NotifyOfPropertyChange(nameof(LibraryValues));
            }
        }

        /// <summary>
        /// Claim selection tables, with a persisted mandatory flag kept as a separate bool below.
        /// </summary>
        [DatabaseField]
        [RefMapId(200)]
        public ClaimSelectionTableSelectionValueCollection ClaimSelectionTables
        {
            get => claimSelectionTables;
            set
            {
                if (Equals(claimSelectionTables, value)) return;
                claimSelectionTables = value;
                NotifyOfPropertyChange(nameof(ClaimSelectionTables));
            }
        }
        
        /// <summary>
        /// Independent of the collection; nothing here checks that the collection has entries when
        /// the flag is set.
        /// </summary>
        [DatabaseField]
        public bool MandatoryClaimSelectionTable
        {
            get => mandatoryClaimSelectionTable;
            set
            {
                if (mandatoryClaimSelectionTable == value) return;
                mandatoryClaimSelectionTable = value;
                NotifyOfPropertyChange(nameof(MandatoryClaimSelectionTable));
            }
        }

        /// <summary>
        /// Allergen selection tables, following the same collection-plus-flag pair as claims.
        /// </summary>
        [DatabaseField]
        [RefMapId(173)]
        public AllergenSelectionTableSelectionValueCollection AllergenSelectionTables
        {
            get => allergenSelectionTables;
            set
            {
                if (Equals(allergenSelectionTables, value)) return;
                allergenSelectionTables = value;
                NotifyOfPropertyChange(nameof(AllergenSelectionTables));
            }
        }     

        /// <summary>
        /// Same pattern as MandatoryClaimSelectionTable: a standalone persisted bool.
        /// </summary>
        [DatabaseField]
        public bool MandatoryAllergenSelectionTable
        {
            get => mandatoryAllergenSelectionTable;
            set
            {
                if (mandatoryAllergenSelectionTable == value) return;
                mandatoryAllergenSelectionTable = value;
                NotifyOfPropertyChange(nameof(MandatoryAllergenSelectionTable));
            }
        }

        #endregion

        #endregion
    }
}
