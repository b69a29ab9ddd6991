using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainConstants;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Denotes an option for the production order and associated features.
    /// </summary>
    public sealed class ProductionOrderTemplate : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixProductionOrderSubType>,
                                              IHasNutrientSelectionTableSelection, ITemplateWithNutrientSelections,
                                              IHasNutrientSelections, IHasProductSelections, IHasReportDefinitionSelections,
                                              IHasExtraInformationValues, IHasParameterSelectionValues
    {
        #region Private variables

        #region DomainSubType

        private string _domainSubType;
        private int? _productionLineId;
        private int? _ingredientPricelistId;
        private int? _approveConfigurationId;
        private string _visualCompositionView;
        private bool _visualShowDisplayUnitOnTop;

        #endregion DomainSubType

        #region Additional

        private NutrientSelectionTableSelectionValueCollection _visualNutrientSelectionTables;
        private EntityIdBlobCollection _visualNutrientSelectionTableFolders;
        private bool _visualMandatoryNST;
        private string _visualNutrientSelectionType;
        private NutrientSelectionValueCollection _visualNutrientSelectionValues;
        private ProductionOrderTemplateSettings _visualProductionOrderTemplateSettings;
        private ReportDefinitionSelectionValueCollection _visualReportDefinitionSelectionValueCollection;
        private ExtraGeneralParameterInformationValueCollection _visualExtraGeneralParameterInformationValues;
        private ExtraNutrientInformationValueCollection _visualExtraNutrientInformationValues;
        private ExtraParameterInformationValueCollection _visualExtraParameterInformationValues;
        private ParameterSelectionValueCollection _visualParameterSelections;
        private int? _equationId;
        /// <summary>
        /// The stored default is the name "No". ExecuteEquationTrigger resolves it by name, so it
        /// must match a defined trigger name.
        /// </summary>
        private string _executeEquationTrigger = "No";
        private double? _toleranceOnTotalQuantity;
        private bool _assignProductVersionManually;
        private bool _useProductCompositionAsConstraints;
        private string _optimizationTypeName;
        private string _leadingWeightName;
        private string _productionParameterConstraintsInIncludeName;
        private double? _allowedDeviation;
        private string _nstSelectionTypeName;
        private int? _defaultNutrientSelectionTableId;
        /// <summary>
        /// The default is stored as a name and resolved through
        /// BestmixProductSelectionType.GetByName on read.
        /// </summary>
        private string _productSelectionType = "AllProducts";
        private ProductMasterFolderSelectionValueCollection _productMasterFolderSelections;

        #endregion Additional
        #endregion Private variables

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionOrderTemplate" /> class.
        /// </summary>
        public ProductionOrderTemplate()
        {
            // All collections and the settings object are created up front. The sequence
            // calculation, HasAdditionalExtraInformation and the grid settings properties read
            // them without null checks.
            InitializeProductionOrderTemplate();
        }

        /// <summary>
        /// Initializes the production order template.
        /// </summary>
        public void InitializeProductionOrderTemplate()
        {
            // Assigning through the properties, not the fields, raises change notifications. This
            // matters when the method is called again on an existing instance to reset its
            // selections.
            NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            // The folder id collection is created for the Folder domain type, so the ids it holds
            // refer to folders, not to nutrient selection tables.
            NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder);
            NutrientSelectionValues = new NutrientSelectionValueCollection();
            // TemplateSettings must be set before any of the grid settings properties are read,
            // because they dereference it directly.
            TemplateSettings = new ProductionOrderTemplateSettings();
            ReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();

            ExtraParameterInformationValues = new ExtraParameterInformationValueCollection();

            ExtraGeneralParameterInformationValues = new ExtraGeneralParameterInformationValueCollection();
            ExtraNutrientInformationValues = new ExtraNutrientInformationValueCollection();
            ParameterSelections = new ParameterSelectionValueCollection();

            // Product folder selections start empty, matching the default product selection type
            // name of "AllProducts".
            ProductMasterFolderSelections = new ProductMasterFolderSelectionValueCollection();
        }

        /// <inheritdoc />
        public override string DomainKey => CreateDomainKey(Code);

        /// <inheritdoc />
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <inheritdoc />
        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public override int FolderId
        {
            get => base.FolderId;
            set
            {
                // SecurityKey is derived from FolderId, so a folder change must notify it.
                // Skipping an unchanged value avoids a spurious security key notification.
                if (FolderId == value) return;
                base.FolderId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
            }
        }

        #region DomainSubType

        /// <inheritdoc />
        [DatabaseField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get => _domainSubType;
            set
            {
                // string.Equals is an ordinal, case sensitive comparison, and two nulls count as
                // equal. So a name that differs only in case is treated as a new value.
                if (string.Equals(_domainSubType, value)) return;
                _domainSubType = value;
                // DomainSubType is resolved from this name on each read, so both the resolved and
                // the name property are notified.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelDomainType ForDomainType => BestmixDomainType.ProductionOrder;

        /// <summary>
        /// Gets or sets the production line identifier.
        /// </summary>
        /// <value>
        /// The production line identifier.
        /// </value>
        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ProductionLine))]
        public int? ProductionLineId
        {
            get => _productionLineId;
            set
            {
                // Nullable int comparison treats null and null as equal, so clearing an already
                // empty line raises nothing.
                if (_productionLineId == value) return;
                _productionLineId = value;
                // ProductionLine is looked up from the id on each read, so it is notified together
                // with the id.
                NotifyOfPropertyChange(nameof(ProductionLine));
                NotifyOfPropertyChange(nameof(ProductionLineId));
            }
        }

        /// <summary>
        /// Gets the production line.
        /// </summary>
        /// <value>
        /// The production line.
        /// </value>
        [JsonIgnore]
        public ListProductionLine ProductionLine => GetListObject<ListProductionLine>(ProductionLineId);

        /// <summary>
        /// Gets or sets the ingredient pricelist identifier.
        /// </summary>
        /// <value>
        /// The ingredient pricelist identifier.
        /// </value>
        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value) return;
                _ingredientPricelistId = value;
                // The price list object is derived from the id and has to be notified when the id
                // changes.
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        /// <summary>
        /// Gets the ingredient pricelist.
        /// </summary>
        /// <value>
        /// The ingredient pricelist.
        /// </value>
        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        /// <summary>
        /// Gets or sets the approve configuration identifier.
        /// </summary>
        /// <value>
        /// The approve configuration identifier.
        /// </value>
        [ProtectedField]
        [DatabaseField]
        public int? ApproveConfigurationId
        {
            get => _approveConfigurationId;
            set
            {
                if (_approveConfigurationId == value) return;
                _approveConfigurationId = value;
                // ApproveConfiguration is looked up from this id and is notified with it.
                NotifyOfPropertyChange(nameof(ApproveConfiguration));
                NotifyOfPropertyChange(nameof(ApproveConfigurationId));
            }
        }

        /// <summary>
        /// Gets the approve configuration.
        /// </summary>
        /// <value>
        /// The approve configuration.
        /// </value>
        [JsonIgnore]
        public ListConfiguration ApproveConfiguration => GetListObject<ListConfiguration>(ApproveConfigurationId);

        /// <summary>
        /// Gets or sets the composition view.
        /// </summary>
        /// <value>
        /// The composition view.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompositionView))]
        [RequiredField]
        [EnumNameField(nameof(CompositionView))]
        public string CompositionViewName
        {
            get => _visualCompositionView;
            set
            {
                if (string.Equals(_visualCompositionView, value)) return;
                _visualCompositionView = value;
                // CompositionView is resolved from this name and is notified with it.
                NotifyOfPropertyChange(nameof(CompositionView));
                NotifyOfPropertyChange(nameof(CompositionViewName));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show display unit on top].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show display unit on top]; otherwise, <c>false</c>.
        /// </value>
        [DatabaseField]
        public bool ShowDisplayUnitOnTop
        {
            get => _visualShowDisplayUnitOnTop;
            set
            {
                if (_visualShowDisplayUnitOnTop == value) return;
                _visualShowDisplayUnitOnTop = value;
                NotifyOfPropertyChange(nameof(ShowDisplayUnitOnTop));
            }
        }

        /// <summary>
        /// Gets the composition view.
        /// </summary>
        /// <value>
        /// The composition view.
        /// </value>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_CompositionView))]
        public BestmixProductionOrderCompositionView CompositionView => BestmixProductionOrderCompositionView.GetByName(CompositionViewName);
        #endregion DomainSubType

        #region Additional

        #region Nutrition

        /// <summary>
        /// Gets or sets the nutrient selection tables.
        /// </summary>
        /// <value>
        /// The nutrient selection tables.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionNutTableSelection)]
        public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
        {
            get => _visualNutrientSelectionTables;
            set
            {
                // Only replacing the whole collection raises a notification here. Adding to or
                // removing from the existing collection goes through without this setter.
                if (Equals(_visualNutrientSelectionTables, value)) return;
                _visualNutrientSelectionTables = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTables));
            }
        }

        /// <summary>
        /// Gets or sets the nutrient table folder ids.
        /// </summary>
        /// <value>
        /// The nutrient selection table folders.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionNutTableFolderCriteria)]
        public EntityIdBlobCollection NutrientSelectionTableFolders
        {
            get => _visualNutrientSelectionTableFolders;
            set
            {
                if (Equals(_visualNutrientSelectionTableFolders, value)) return;
                _visualNutrientSelectionTableFolders = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTableFolders));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [mandatory nutrition selection table].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [mandatory nutrition selection table]; otherwise, <c>false</c>.
        /// </value>
        [DatabaseField]
        public bool MandatoryNST
        {
            get => _visualMandatoryNST;
            set
            {
                if (_visualMandatoryNST == value) return;
                _visualMandatoryNST = value;
                NotifyOfPropertyChange(nameof(MandatoryNST));
            }
        }

        /// <summary>
        /// Gets or sets the name of the nutrient selection type.
        /// </summary>
        /// <value>
        /// The name of the nutrient selection type.
        /// </value>
        [DatabaseField]
        public string NutrientSelectionTypeName
        {
            get => _visualNutrientSelectionType;
            set
            {
                if (string.Equals(_visualNutrientSelectionType, value)) return;
                _visualNutrientSelectionType = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTypeName));
            }
        }

        /// <summary>
        /// Gets or sets the nutrients.
        /// </summary>
        /// <value>
        /// The nutrients.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateNutrients)]
        public NutrientSelectionValueCollection NutrientSelectionValues
        {
            get => _visualNutrientSelectionValues;
            set
            {
                if (Equals(_visualNutrientSelectionValues, value)) return;
                _visualNutrientSelectionValues = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionValues));
            }
        }
        #endregion

        /// <summary>
        /// Gets the type of the related domain.
        /// </summary>
        /// <value>
        /// The type of the related domain.
        /// </value>
        [JsonIgnore]
        public NorrorelDomainType RelatedDomainType => BestmixDomainType.ProductionOrder;

        /// <summary>
        /// Gets or sets the production order template settings.
        /// </summary>
        /// <value>
        /// The production order template settings.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateSettings)]
        public ProductionOrderTemplateSettings TemplateSettings
        {
            get => _visualProductionOrderTemplateSettings;
            set
            {
                if (Equals(_visualProductionOrderTemplateSettings, value)) return;
                // Only an actual replacement of the settings object triggers the grid settings
                // notifications below.
                _visualProductionOrderTemplateSettings = value;
                // The three grid settings properties read straight through to TemplateSettings.
                // Replacing the settings object changes all of them, so each is notified here, not
                // only TemplateSettings.
                NotifyOfPropertyChange(nameof(AnalysisGridSettings));
                NotifyOfPropertyChange(nameof(CompositionIngredientGridSettings));
                NotifyOfPropertyChange(nameof(CompositionLotGridSettings));
                NotifyOfPropertyChange(nameof(TemplateSettings));
            }
        }

        /// <summary>
        /// Gets or sets the report selections.
        /// </summary>
        /// <value>
        /// The report selections.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateReports)]
        public ReportDefinitionSelectionValueCollection ReportDefinitionSelections
        {
            get => _visualReportDefinitionSelectionValueCollection;
            set
            {
                if (Equals(_visualReportDefinitionSelectionValueCollection, value)) return;
                _visualReportDefinitionSelectionValueCollection = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionSelections));
            }
        }

        /// <summary>
        /// Gets or sets the extra information.
        /// </summary>
        /// <value>
        /// The extra information.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateExtraGeneralParameterValues)]
        public ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues
        {
            get => _visualExtraGeneralParameterInformationValues;
            set
            {
                if (Equals(_visualExtraGeneralParameterInformationValues, value)) return;
                _visualExtraGeneralParameterInformationValues = value;
                // HasAdditionalExtraInformation is computed from this collection, so replacing it
                // must notify that property as well.
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraGeneralParameterInformationValues));
            }
        }

        /// <summary>
        /// Gets or sets the extra nutrient information.
        /// </summary>
        /// <value>
        /// The extra nutrient information.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateExtraNutrientValues)]
        public ExtraNutrientInformationValueCollection ExtraNutrientInformationValues
        {
            get => _visualExtraNutrientInformationValues;
            set
            {
                if (Equals(_visualExtraNutrientInformationValues, value)) return;
                _visualExtraNutrientInformationValues = value;
                // HasAdditionalExtraInformation also reads this collection, so it is notified
                // together with the collection itself.
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraNutrientInformationValues));
            }
        }

        /// <summary>
        /// Gets or sets the extra parameter information.
        /// </summary>
        /// <value>
        /// The extra parameter information.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateExtraParameterValues)]
        public ExtraParameterInformationValueCollection ExtraParameterInformationValues
        {
            get => _visualExtraParameterInformationValues;
            set
            {
                if (Equals(_visualExtraParameterInformationValues, value)) return;
                _visualExtraParameterInformationValues = value;
                // This is the third input of HasAdditionalExtraInformation, so it is notified
                // alongside the collection.
                NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
                NotifyOfPropertyChange(nameof(ExtraParameterInformationValues));
            }
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateParameters)]
        public ParameterSelectionValueCollection ParameterSelections
        {
            get => _visualParameterSelections;
            set
            {
                if (Equals(_visualParameterSelections, value)) return;
                _visualParameterSelections = value;
                NotifyOfPropertyChange(nameof(ParameterSelections));
            }
        }

        #region step1steps

        /// <summary>
        /// Gets the new extra information start sequence.
        /// </summary>
        /// <returns></returns>
        public int GetNewExtraInformationStartSequence()
        {
            // The next free sequence is one past the highest sequence used in any extra
            // information column: the total, basis and concentrate sequences of the general
            // values, and the sequences of the parameter and nutrient values. Example: general
            // totals up to 3, basis up to 7, parameters up to 2 and no nutrients give 8.
            var startFromGeneral = new List<int>
                                   {
                                       ExtraGeneralParameterInformationValues.Select(x => x.SequenceTotal)
                                                         .DefaultIfEmpty(0)
                                                         .Max(),
                                       ExtraGeneralParameterInformationValues.Select(x => x.SequenceBasis)
                                                         .DefaultIfEmpty(0)
                                                         .Max(),
                                       ExtraGeneralParameterInformationValues.Select(x => x.SequenceConcentrate)
                                                         .DefaultIfEmpty(0)
                                                         .Max(),
                                       ExtraParameterInformationValues.Select(x => x.Sequence).DefaultIfEmpty(0).Max(),
                                       ExtraNutrientInformationValues.Select(x => x.Sequence).DefaultIfEmpty(0).Max()
                                   };

            // The +1 means a new entry never shares a sequence with any existing column, whichever
            // of the five lists holds the current maximum.
            return startFromGeneral.Max() + 1;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has additional extra information.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has additional extra information; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool HasAdditionalExtraInformation
        {
            get
            {
                // Any extra information entry flagged as additional makes the whole template count
                // as having additional extra information. For general values only the total flag
                // is checked. The checks stop at the first match.
                if (ExtraGeneralParameterInformationValues.Any(ifv => ifv.AdditionalTotal)) return true;
                if (ExtraParameterInformationValues.Any(ifv => ifv.Additional)) return true;
                if (ExtraNutrientInformationValues.Any(ifv => ifv.Additional)) return true;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has extra nutrient information.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has extra nutrient information; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool HasExtraNutrientInformation => true;

        /// <summary>
        /// Gets a value indicating whether this instance has concentrate option.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has concentrate option; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool HasConcentrateOption => false;

        /// <summary>
        /// Gets a value indicating whether this instance has extra parameter information.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has extra parameter information; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool HasExtraParameterInformation => true;
        #endregion step1steps

        #region step2steps

        /// <summary>
        /// Gets the analysis grid settings.
        /// </summary>
        /// <value>
        /// The analysis grid settings.
        /// </value>
        [JsonIgnore]
        public GridColumnSettingCollection AnalysisGridSettings => TemplateSettings.AnalysisGridSettings;

        /// <summary>
        /// Gets the composition ingredient grid settings.
        /// </summary>
        /// <value>
        /// The composition ingredient grid settings.
        /// </value>
        [JsonIgnore]
        public GridColumnSettingCollection CompositionIngredientGridSettings =>
            TemplateSettings.CompositionMaterialGridSettings;

        /// <summary>
        /// Gets the composition lot grid settings.
        /// </summary>
        /// <value>
        /// The composition lot grid settings.
        /// </value>
        [JsonIgnore]
        public GridColumnSettingCollection CompositionLotGridSettings => TemplateSettings.CompositionLotGridSettings;

        #endregion step2steps

        #region Optimization

        /// <summary>
        /// Gets or sets the equation identifier.
        /// </summary>
        /// <value>
        /// The equation identifier.
        /// </value>
        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Equation))]
        public int? EquationId
        {
            get => _equationId;
            set
            {
                if (_equationId == value) return;
                _equationId = value;
                // Equation is derived from EquationId and is notified with it.
                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        /// <summary>
        /// Gets the equation.
        /// </summary>
        /// <value>
        /// The equation.
        /// </value>
        [JsonIgnore]
        public ListEquation Equation => GetListObject<ListEquation>(EquationId);

        /// <summary>
        /// Gets or sets the name of the equation execution trigger.
        /// </summary>
        /// <value>
        /// The name of the equation execution trigger.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ExecuteEquationUponOptimization))]
        public string ExecuteEquationTriggerName
        {
            get => _executeEquationTrigger;
            set
            {
                if (string.Equals(_executeEquationTrigger, value)) return;
                _executeEquationTrigger = value;
                // ExecuteEquationTrigger is resolved from this name on each read.
                NotifyOfPropertyChange(nameof(ExecuteEquationTrigger));
                NotifyOfPropertyChange(nameof(ExecuteEquationTriggerName));
            }
        }

        /// <summary>
        /// Gets the execute equation trigger.
        /// </summary>
        /// <value>
        /// The execute equation trigger.
        /// </value>
        [JsonIgnore]
        public ProcisionExecuteEquationTrigger ExecuteEquationTrigger =>
            ProcisionExecuteEquationTrigger.GetByName(ExecuteEquationTriggerName);

        /// <summary>
        /// Gets or sets the tolerance on total quantity for Procision.
        /// </summary>
        /// <value>
        /// The tolerance on total quantity.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ToleranceOnTotalQuantity))]
        public double? ToleranceOnTotalQuantity
        {
            get => _toleranceOnTotalQuantity;
            set
            {
                // Nullable double equality is exact. A value that differs only by rounding after a
                // percentage round trip still counts as a change and notifies.
                if (_toleranceOnTotalQuantity == value) return;
                _toleranceOnTotalQuantity = value;
                NotifyOfPropertyChange(nameof(ToleranceOnTotalQuantityVisual));
                NotifyOfPropertyChange(nameof(ToleranceOnTotalQuantity));
            }
        }

        /// <summary>
        /// Gets or sets the tolerance on total quantity visual.
        /// </summary>
        /// <value>
        /// The tolerance on total quantity visual.
        /// </value>
        public double? ToleranceOnTotalQuantityVisual
        {
            // The visual value is the stored fraction shown as a percentage. A stored 0.05 is
            // shown as 5, and a null tolerance stays null through the lifted multiplication.
            get => ToleranceOnTotalQuantity * 100;
            set
            {
                // This compares in percentage units before dividing, so setting the value already
                // shown does not rewrite the stored fraction or raise notifications.
                if (ToleranceOnTotalQuantityVisual == value) return;
                // A percentage of 5 is stored as 0.05. Assigning through ToleranceOnTotalQuantity
                // also raises its own notifications for both properties, and null clears the
                // tolerance.
                ToleranceOnTotalQuantity = value / 100;
                NotifyOfPropertyChange(nameof(ToleranceOnTotalQuantityVisual));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [assign product version manually].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [assign product version manually]; otherwise, <c>false</c>.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_AssignProductVersionManually))]
        public bool AssignProductVersionManually
        {
            get => _assignProductVersionManually;
            set
            {
                if (_assignProductVersionManually == value) return;
                _assignProductVersionManually = value;
                NotifyOfPropertyChange(nameof(AssignProductVersionManually));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use product composition as constraints].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use product composition as constraints]; otherwise, <c>false</c>.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseProductCompositionAsConstraints))]
        public bool UseProductCompositionAsConstraints
        {
            get => _useProductCompositionAsConstraints;
            set
            {
                if (_useProductCompositionAsConstraints == value) return;
                _useProductCompositionAsConstraints = value;
                NotifyOfPropertyChange(nameof(UseProductCompositionAsConstraints));
            }
        }

        /// <summary>
        /// Gets or sets the type of the optimization.
        /// </summary>
        /// <value>
        /// The type of the optimization.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_OptimizationType))]
        [RequiredField]
        [EnumNameField(nameof(OptimizationType))]
        public string OptimizationTypeName
        {
            get => _optimizationTypeName;
            set
            {
                if (string.Equals(_optimizationTypeName, value)) return;
                _optimizationTypeName = value;
                // OptimizationType is resolved from this name and is notified with it.
                NotifyOfPropertyChange(nameof(OptimizationType));
                NotifyOfPropertyChange(nameof(OptimizationTypeName));
            }
        }

        /// <summary>
        /// Gets the type of the optimization.
        /// </summary>
        /// <value>
        /// The type of the optimization.
        /// </value>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_OptimizationType))]
        public BestmixFormulaOptimizationType OptimizationType =>
            BestmixFormulaOptimizationType.GetByName(OptimizationTypeName);

        /// <summary>
        /// Gets or sets the name of the leading weight.
        /// </summary>
        /// <value>
        /// The name of the leading weight.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_LeadingWeightInProductionOrder))]
        [RequiredField]
        [EnumNameField(nameof(LeadingWeight))]
        public string LeadingWeightName
        {
            get => _leadingWeightName;
            set
            {
                if (string.Equals(_leadingWeightName, value)) return;
                _leadingWeightName = value;
                // LeadingWeight is resolved from this name on each read.
                NotifyOfPropertyChange(nameof(LeadingWeight));
                NotifyOfPropertyChange(nameof(LeadingWeightName));
            }
        }

        /// <summary>
        /// Gets the leading weight.
        /// </summary>
        /// <value>
        /// The leading weight.
        /// </value>
        [JsonIgnore]
        public BestmixProductionOrderLeadingWeight LeadingWeight =>
            BestmixProductionOrderLeadingWeight.GetByName(LeadingWeightName);

        /// <summary>
        /// Gets or sets the production parameter constraints in INCLUDE.
        /// </summary>
        /// <value>
        /// The production parameter constraints in INCLUDE.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ProductionParameterConstraintsInInclude))]
        [RequiredField]
        [EnumNameField(nameof(ProductionParameterConstraintsInInclude))]
        public string ProductionParameterConstraintsInIncludeName
        {
            get => _productionParameterConstraintsInIncludeName;
            set
            {
                if (string.Equals(_productionParameterConstraintsInIncludeName, value)) return;
                _productionParameterConstraintsInIncludeName = value;
                // The resolved constraints setting is derived from this name and is notified with
                // it.
                NotifyOfPropertyChange(nameof(ProductionParameterConstraintsInInclude));
                NotifyOfPropertyChange(nameof(ProductionParameterConstraintsInIncludeName));
            }
        }

        /// <summary>
        /// Gets the production parameter constraints in INCLUDE.
        /// </summary>
        /// <value>
        /// The production parameter constraints in INCLUDE.
        /// </value>
        [JsonIgnore]
        public BestmixProductionParameterConstraintsInInclude ProductionParameterConstraintsInInclude =>
            BestmixProductionParameterConstraintsInInclude.GetByName(ProductionParameterConstraintsInIncludeName);

        /// <summary>
        /// Gets or sets the allowed deviation.
        /// </summary>
        /// <value>
        /// The allowed deviation.
        /// </value>
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_AllowedDeviation))]
        public double? AllowedDeviation
        {
            get => _allowedDeviation;
            set
            {
                if (_allowedDeviation == value) return;
                _allowedDeviation = value;
                NotifyOfPropertyChange(nameof(VisualAllowedDeviation));
                NotifyOfPropertyChange(nameof(AllowedDeviation));
            }
        }

        /// <summary>
        /// Gets or sets the allowed deviation visual.
        /// </summary>
        /// <value>
        /// The allowed deviation visual.
        /// </value>
        [FieldToken(nameof(BestmixToken.Field_AllowedDeviation))]
        [JsonIgnore]
        public double? VisualAllowedDeviation
        {
            // The allowed deviation is shown as a percentage of the stored fraction. A stored 0.1
            // is shown as 10, and null stays null.
            get => AllowedDeviation * 100;
            set
            {
                // Comparing in visual units avoids a redundant write when the same percentage is
                // entered again.
                if (VisualAllowedDeviation == value) return;
                // A percentage of 10 is stored as 0.1. Going through AllowedDeviation keeps both
                // the stored and visual notifications consistent.
                AllowedDeviation = value / 100;
                NotifyOfPropertyChange(nameof(VisualAllowedDeviation));
            }
        }
        #endregion Optimization

        #region Nutrition

        /// <summary>
        /// Gets or sets the name of the NST selection type.
        /// </summary>
        /// <value>
        /// The name of the NST selection type.
        /// </value>
        [DatabaseField]
        public string NstSelectionTypeName
        {
            get => _nstSelectionTypeName;
            set
            {
                if (string.Equals(_nstSelectionTypeName, value)) return;
                _nstSelectionTypeName = value;
                NotifyOfPropertyChange(nameof(NstSelectionType));
                NotifyOfPropertyChange(nameof(NstSelectionTypeName));
            }
        }

        /// <summary>
        /// Gets the NST selection type.
        /// </summary>
        /// <value>
        /// The NST selection type.
        /// </value>
        [JsonIgnore]
        public BestmixNstSelectionType NstSelectionType
        {
            // The NST selection type is not stored itself. Only its name is persisted, and this
            // property resolves it on every read.
            get => NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName);
            set
            {
                // This compares the resolved values, so assigning the type the name already
                // resolves to does nothing.
                if (Equals(NstSelectionType, value)) return;
                // Assigning null stores a null name, which clears the selection. The name setter
                // raises the name and type notifications.
                NstSelectionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(NstSelectionType));
            }
        }

        /// <summary>
        /// Gets or sets the default nutrient selection table identifier.
        /// </summary>
        /// <value>
        /// The default nutrient selection table identifier.
        /// </value>
        [DatabaseField]
        public int? DefaultNutrientSelectionTableId
        {
            get => _defaultNutrientSelectionTableId;
            set
            {
                if (_defaultNutrientSelectionTableId == value) return;
                _defaultNutrientSelectionTableId = value;
                // DefaultNutrientSelectionTable is looked up from this id and is notified with it.
                NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTable));
                NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTableId));
            }
        }

        /// <summary>
        /// Gets the default nutrient selection table.
        /// </summary>
        /// <value>
        /// The default nutrient selection table.
        /// </value>
        [JsonIgnore]
        public ListNutrientSelectionTable DefaultNutrientSelectionTable =>
            GetListObject<ListNutrientSelectionTable>(DefaultNutrientSelectionTableId);
        #endregion Nutrition

        #region Misc

        /// <summary>
        /// Gets a value indicating whether this instance is liquid recipe.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is liquid recipe; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool LiquidRecipe => false;

        /// <summary>
        /// Gets or sets the name of the product selection type.
        /// </summary>
        /// <value>
        /// The name of the product selection type.
        /// </value>
        [DatabaseField]
        public string ProductSelectionTypeName
        {
            get => _productSelectionType;
            set
            {
                if (string.Equals(_productSelectionType, value)) return;
                _productSelectionType = value;
                NotifyOfPropertyChange(nameof(ProductSelectionType));
                NotifyOfPropertyChange(nameof(ProductSelectionTypeName));
            }
        }

        /// <summary>
        /// Gets or sets the type of the product selection.
        /// </summary>
        /// <value>
        /// The type of the product selection.
        /// </value>
        [JsonIgnore]
        public BestmixProductSelectionType ProductSelectionType
        {
            // Only the name is persisted, and the type is resolved from it on each read.
            get => BestmixProductSelectionType.GetByName(ProductSelectionTypeName);
            set
            {
                // If the resolved value is unchanged, the name is not rewritten.
                if (Equals(ProductSelectionType, value)) return;
                // Null clears the stored name, and the name setter notifies both properties.
                ProductSelectionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(ProductSelectionType));
            }
        }

        /// <summary>
        /// Gets or sets the product master folder selections.
        /// </summary>
        /// <value>
        /// The product master folder selections.
        /// </value>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ProductionOrderTemplateProductFolderCriteria)]
        public ProductMasterFolderSelectionValueCollection ProductMasterFolderSelections
        {
            get => _productMasterFolderSelections;
            set
            {
                // Replacing the folder selections with the same instance raises nothing. Changes
                // inside the collection do not pass through here.
                if (Equals(_productMasterFolderSelections, value)) return;
                _productMasterFolderSelections = value;
                NotifyOfPropertyChange(nameof(ProductMasterFolderSelections));
            }
        }
        #endregion Misc
        #endregion Additional
    }
}
