/*
 * Holds the configurable defaults of a formula project template. These include the animal type,
 * pricelist, subtype, equation and batch weight, plus collections of nutrient selection tables,
 * folders, parameter selections, report definitions and extra information. Scalar setters skip
 * unchanged values and otherwise notify both the stored property and every computed property that
 * reads it. The lookup properties resolve stored ids or names on each read.
 * InitializeFormulaProjectTemplate must run before HasAdditionalExtraInformation or
 * GetNewExtraInformationStartSequence is used, because both enumerate the extra-information
 * collections without null checks. The capability flags are mostly constant here, and
 * ForDomainType and RelatedDomainType come from subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    // ReSharper disable once InconsistentNaming
    public abstract class FormulaProjectTemplate : DomainObjectWithCodeDescFolder, IHasBatchWeight, IHasNutrientSelectionTableSelection, IHasReportDefinitionSelections, IHasExtraInformationValues, IHasParameterSelectionValues, IHasDomainSubType<BestmixFormulaProjectType>, IHasDomainSubType
    {
        private int? _animalTypeId;
        private int? _ingredientPricelistId;
        private string _domainSubTypeName;
        private int? _equationId;
        private double? _batchWeight;
        /// <summary>
        /// Unlike BatchWeight, this value has no DatabaseField attribute, and nothing in this class
        /// sets it from BatchWeight.
        /// </summary>
        private double? _visualBatchWeight;
        private NutrientSelectionTableSelectionValueCollection _nutrientSelectionTables;
        private EntityIdBlobCollection _nutrientSelectionTableFolders;
        private ParameterSelectionValueCollection _parameterSelections;
        private ProjectTemplateSettings _templateSettings;
        private ReportDefinitionSelectionValueCollection _reportDefinitionSelections;
        private bool _showDisplayUnitOnTop;
        private ExtraGeneralParameterInformationValueCollection _extraGeneralParameterInformationValues;
        private ExtraParameterInformationValueCollection _extraParameterInformationValues;
        private bool _mandatoryNst;
        private string _nstSelectionTypeName;
        private int? _defaultNutrientSelectionTableId;

        /// <summary>
        /// Replaces every collection-valued field and TemplateSettings with fresh empty instances.
        /// It leaves the ids, names, flags and weights untouched. Calling it again throws away any
        /// selections already made.
        /// </summary>
        public void InitializeFormulaProjectTemplate()
        {
            NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            // The folder collection is bound to the Folder domain type and starts with no ids.
            NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder, Array.Empty<int>());
            ParameterSelections = new ParameterSelectionValueCollection();
            TemplateSettings = new ProjectTemplateSettings();
            ReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();
            ExtraParameterInformationValues = new ExtraParameterInformationValueCollection();
            ExtraGeneralParameterInformationValues = new ExtraGeneralParameterInformationValueCollection();
        }

        #region Data fields

        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken("Field_AnimalType")]
        public int? AnimalTypeId
        {
            get => _animalTypeId;
            set
            {
                if (_animalTypeId == value) return;
                _animalTypeId = value;
                // AnimalType is resolved from AnimalTypeId, so it is notified alongside the id.
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }

        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken("Field_Pricelist")]
        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value) return;
                _ingredientPricelistId = value;
                // IngredientPricelist reads this id, so its binding needs a refresh too.
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        [DatabaseField]
        [ProtectedField]
        [RequiredField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [EnumNameField("DomainSubType")]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                // Comparing with OrdinalIgnoreCase treats "Abc" and "ABC" as the same value, so a
                // change in casing alone keeps the stored spelling and raises no notifications.
                if (string.Equals(_domainSubTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                // HasExtraParameterInformation compares against this name, so it is notified
                // together with DomainSubType.
                NotifyOfPropertyChange(nameof(HasExtraParameterInformation));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken("Field_Equation")]
        public int? EquationId
        {
            get => _equationId;
            set
            {
                if (_equationId == value) return;
                _equationId = value;
                // Equation is looked up from EquationId and has to be re-read.
                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_BatchWeight")]
        public double? BatchWeight
        {
            get => _batchWeight;
            set
            {
                // Lifted nullable equality counts null == null as unchanged, while null versus 5.0
                // counts as a change.
                if (_batchWeight == value) return;
                _batchWeight = value;
                NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }

        public double? VisualBatchWeight
        {
            get => _visualBatchWeight;
            set
            {
                if (_visualBatchWeight == value) return;
                _visualBatchWeight = value;
                NotifyOfPropertyChange(nameof(VisualBatchWeight));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectTemplate_NutrientSelectionTable)]
        public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
        {
            get => _nutrientSelectionTables;
            set
            {
                if (Equals(_nutrientSelectionTables, value)) return;
                _nutrientSelectionTables = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTables));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.NutrientSelectionTableFolders)]
        public EntityIdBlobCollection NutrientSelectionTableFolders
        {
            get => _nutrientSelectionTableFolders;
            set
            {
                if (Equals(_nutrientSelectionTableFolders, value)) return;
                _nutrientSelectionTableFolders = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTableFolders));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectTemplate_ParameterSelection)]
        public ParameterSelectionValueCollection ParameterSelections
        {
            get => _parameterSelections;
            set
            {
                if (Equals(_parameterSelections, value)) return;
                _parameterSelections = value;
                NotifyOfPropertyChange(nameof(ParameterSelections));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectTemplate_TemplateSettings)]
        public ProjectTemplateSettings TemplateSettings
        {
            get => _templateSettings;
            set
            {
                if (Equals(_templateSettings, value)) return;
                _templateSettings = value;
                NotifyOfPropertyChange(nameof(TemplateSettings));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectTemplate_ReportDefinitionSelection)]
        public ReportDefinitionSelectionValueCollection ReportDefinitionSelections
        {
            get => _reportDefinitionSelections;
            set
            {
                if (Equals(_reportDefinitionSelections, value)) return;
                _reportDefinitionSelections = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionSelections));
            }
        }

        [DatabaseField]
        public bool ShowDisplayUnitOnTop
        {
            get => _showDisplayUnitOnTop;
            set
            {
                if (_showDisplayUnitOnTop == value) return;
                _showDisplayUnitOnTop = value;
                NotifyOfPropertyChange(nameof(ShowDisplayUnitOnTop));
            }
        }

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectTemplate_ExtraGeneralParameterInformationValue)]
        public ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues
        {
            get => _extraGeneralParameterInformationValues;
            set
            {
                if (Equals(_extraGeneralParameterInformationValues, value)) return;
                _extraGeneralParameterInformationValues = value;
                // HasAdditionalExtraInformation scans this collection, so replacing it can flip
                // that flag.
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraGeneralParameterInformationValues));
            }
        }

        /// <summary>
        /// Always null. This template keeps no nutrient-level extra information, which matches
        /// HasExtraNutrientInformation being false.
        /// </summary>
        [JsonIgnore]
        public ExtraNutrientInformationValueCollection ExtraNutrientInformationValues => null;

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectTemplate_ExtraParameterInformationValue)]
        public ExtraParameterInformationValueCollection ExtraParameterInformationValues
        {
            get => _extraParameterInformationValues;
            set
            {
                if (Equals(_extraParameterInformationValues, value)) return;
                _extraParameterInformationValues = value;
                // Replacing this collection can also change HasAdditionalExtraInformation.
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraParameterInformationValues));
            }
        }
        #endregion


        /// <summary>
        /// Returns one more than the highest sequence used by either extra-information collection,
        /// so a new entry sorts after all existing ones. For example, general SequenceTotal values
        /// {2, 5} and parameter Sequence values {3} give maxima 5 and 3, so the result is 6. When
        /// both collections are empty, each Max yields 0 and the result is 1.
        /// </summary>
        public int GetNewExtraInformationStartSequence()
        {
            // DefaultIfEmpty makes Max return 0 instead of throwing on an empty sequence. A null
            // collection would still throw.
            var maxSeqGen = ExtraGeneralParameterInformationValues.Select(x => x.SequenceTotal).DefaultIfEmpty().Max();
            var maxSeqPar = ExtraParameterInformationValues.Select(x => x.Sequence).DefaultIfEmpty().Max();

            // Putting the two maxima in one list lets Max choose the larger of them.
            var list = new List<int> { maxSeqGen, maxSeqPar };

            return list.Max() + 1;
        }


        #region Lookup attributes

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        /// <summary>
        /// The subtype is resolved from the stored name on every read, never cached.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        [JsonIgnore]
        public ListEquation Equation => GetListObject<ListEquation>(EquationId);
        #endregion

        #region NST

        [JsonIgnore]
        public bool HasAdditionalExtraInformation
        {
            get
            {
                // General values are checked first, so the scan of parameter values runs only when
                // none of them has AdditionalTotal set.
                if (ExtraGeneralParameterInformationValues.Any(ifv => ifv.AdditionalTotal))
                    return true;
                return ExtraParameterInformationValues.Any(ifv => ifv.Additional);
            }
        }

        /// <summary>
        /// Fixed to false, so templates never offer the concentrate option.
        /// </summary>
        [JsonIgnore]
        public bool HasConcentrateOption => false;

        [JsonIgnore]
        public bool HasExtraNutrientInformation => false;

        /// <summary>
        /// True for every subtype except MultiblendProject, including a null name. The != is an
        /// ordinal, case-sensitive comparison, unlike the case-insensitive check in the
        /// DomainSubTypeName setter.
        /// </summary>
        [JsonIgnore]
        public bool HasExtraParameterInformation => DomainSubTypeName != BestmixFormulaProjectType.MultiblendProject.Name;

        [DatabaseField]
        public bool MandatoryNST { get => _mandatoryNst;
            set
            {
                // A repeated assignment of the same flag returns before notifying.
                if (_mandatoryNst == value) return;
                _mandatoryNst = value;
                NotifyOfPropertyChange(nameof(MandatoryNST));
            }
        }

        [DatabaseField]
        public string NstSelectionTypeName
        {
            get => _nstSelectionTypeName;
            set
            {
                // As with DomainSubTypeName, a change in casing only is ignored here.
                if (string.Equals(_nstSelectionTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _nstSelectionTypeName = value;
                // NstSelectionType is derived from this name, so its bindings are refreshed here.
                NotifyOfPropertyChange(nameof(NstSelectionType));
                NotifyOfPropertyChange(nameof(NstSelectionTypeName));
            }
        }

        [JsonIgnore]
        public BestmixNstSelectionType NstSelectionType
        {
            // Looks up the enum by name on each read, so it stays consistent with the stored name
            // string.
            get => NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName);
            set
            {
                // Compares the resolved enum values, not the names. Assigning null stores a null
                // name through NstSelectionTypeName, and that setter raises the notifications for
                // both properties.
                if (Equals(NstSelectionType, value)) return;
                NstSelectionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(NstSelectionType));
            }
        }

        [DatabaseField]
        public int? DefaultNutrientSelectionTableId
        {
            get => _defaultNutrientSelectionTableId;
            set
            {
                if (_defaultNutrientSelectionTableId == value) return;
                _defaultNutrientSelectionTableId = value;
                // DefaultNutrientSelectionTable is looked up from this id and must be re-read when
                // it changes.
                NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTable));
                NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTableId));
            }
        }

        [JsonIgnore]
        public ListNutrientSelectionTable DefaultNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(DefaultNutrientSelectionTableId);
        #endregion

        /// <summary>
        /// Templates never describe liquid recipes.
        /// </summary>
        [JsonIgnore]
        public bool LiquidRecipe => false;

        /// <summary>
        /// Subclasses supply the domain type that the template applies to and its related domain
        /// type.
        /// </summary>
        [JsonIgnore]
        public abstract NorrorelDomainType ForDomainType { get; }

        [JsonIgnore]
        public abstract NorrorelDomainType RelatedDomainType { get; }
    }
}
