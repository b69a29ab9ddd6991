/*
 * Declares the abstract base for a Formula domain object: a large set of private backing fields,
 * and abstract members that every concrete subclass must override. The fields hold ids, nullable
 * numbers, collections, cached results with companion flags, and several runs of numbered slots;
 * none has an initializer, so each starts at its type's default. The class derives from
 * DomainObjectWithCodeDescFolder and implements a long list of interfaces, so any member they
 * require must come from this class or its subclasses. Newtonsoft.Json's [JsonIgnore] marks the
 * public members that serialization must skip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula : DomainObjectWithCodeDescFolder, ICanBeSaved, IHasId, IHasAuditFields, IMaterial, IHasMaterialTypeName,
        IHasDisplayValue, IHasImage, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice, IHasCustomer, IHasCustomerId,
        IHasReportCustomer, IHasSite, IHasSiteId, IHasBatchWeightOverride, IHasBatchWeightOnTop, IHasBatchWeight, IHasVersion, IHasDomainSubType,
        IHasModelAnimalGroup, IHasEquation, IHasParametersFromTemplate, IHasDomainKey, IHasParameterValues, IHasParameterSelectionValuesFromTemplate,
        IDomainObject, IHasDisplayToken, IOverwritable, IHasAuditUIFields, INorrorelErrorInfo, IDataErrorInfo, IHasFieldErrors, IMapsToDomainType,
        IMetaModelObject, IHasSecurityKey, IHasCustomerParameterValues, IHasCustomerCheck, IHasInputResultOnTopParameters, IHasAnalysis,
        IHasReferenceNutrient, IHasDensity, IHasNutrientConstraints, IHasSnapshot, IHasTotalWeight, IHasAddIngredientsFromProductMaster,
        IHasFormulateAsConcentrate, IHasReportData, IHasTemplate, IHasDefaultBatchWeight, IUsesClientSideBusinessLogic, ICanOptimize,
        IHasCustomerIdAndSiteId, IHasCosts, IBackupable, IHasPermissionVersion, IHasEvaporation, IHasSiteDescription, IHasInclusionRate,
        IHasFloater, IHasLibraryValues, IDeclarationMainFormula, IDeclarationFormula, IHasLiquidRecipe, IHasVersionInformation
    {
        #region Fields
        /// <summary>
        /// _siteId is a plain int, so it reads 0 until assigned, while the int? fields below, such
        /// as _customerId, can hold null, which stays distinct from id 0.
        /// </summary>
        private int _siteId;
        private string _siteDescription;
        private bool _isSnapshot;
        /// <summary>
        /// _batchWeightOverride is nullable, so an unset override (null) is kept apart from an
        /// override of 0.
        /// </summary>
        private double? _batchWeightOverride;
        private int _domainSubTypeId;
        private int _modelId;
        private int _animalGroupId;
        private bool _hasEquation;
        private MultiLanguageText _extendedDescription;
        private string _image;
        private int? _customerId;
        private string _customerCode;
        private string _customerDescription;
        private int _version;
        private string _equation;
        private int? _reportCustomerId;
        private int? _referenceNutrientId;
        private double? _density;
        private int? _analysisSiteIdOverride;
        /// <summary>
        /// These collection fields have no initializers, so each is null until an instance is
        /// assigned, and readers must expect null.
        /// </summary>
        private ParameterValueCollection _parameterValues;
        private AnalysisValueCollection _analysis;
        private CompositionValueCollection _composition;
        private MaterialConstraintCollection _materialConstraints;
        private MainMaterialConstraintCollection _mainMaterialConstraints;
        private NutrientConstraintCollection _nutrientConstraints;
        private ExternalMaterialConstraintCollection _externalMaterialConstraints;
        private ExternalMaterialValueCollection _externalMaterialValues;
        private InternalMaterialConstraintCollection _internalMaterialConstraints;
        private MaterialInfoCollection _materialInfos;
        private MaterialScrapValueCollection _materialScrapValues;
        /// <summary>
        /// Five separate fields of the same collection type, numbered 1 to 5. They are not stored
        /// in an array, so a sixth set would need a new field.
        /// </summary>
        private NutrientConstraintForSameTypeCollection _sameTypeNutrientConstraints1;
        private NutrientConstraintForSameTypeCollection _sameTypeNutrientConstraints2;
        private NutrientConstraintForSameTypeCollection _sameTypeNutrientConstraints3;
        private NutrientConstraintForSameTypeCollection _sameTypeNutrientConstraints4;
        private NutrientConstraintForSameTypeCollection _sameTypeNutrientConstraints5;
        /// <summary>
        /// Holds a delegate rather than a ScriptFormulaComposition, so a composition is only
        /// produced when the delegate is invoked. The field is null until a provider is assigned,
        /// so invoking it unchecked throws NullReferenceException.
        /// </summary>
        private Func<ScriptFormulaComposition> _scriptFormulaCompositionProvider;
        private ConsolidatedMaterialConstraintCollection _consolidatedMaterialConstraints;
        private EntityIngredientOverlaysCollection _entityIngredientOverlays;
        private FormulaReferenceValuesOnTop _referenceValuesOnTop;
        private FormulaReferencePricesOnTop _referencePricesOnTop;
        /// <summary>
        /// Price and cost values are double?, so null stays apart from a real 0. Lifted arithmetic
        /// yields null if either operand is null: _totalPrice + 5.0 is null while _totalPrice is
        /// unset.
        /// </summary>
        private double? _price;
        private double? _pricePerReferenceNutrient;        
        private double? _totalPrice;
        private double? _totalCost;
        private double? _costPerBatch;
        private double? _inclusionRate;
        private int? _floaterId;
        private double? _floaterMinimum;
        private double? _floaterMaximum;
        private int? _priceListId;
        /// <summary>
        /// _optimized and _isFeasible default to false, while _optimizationMessage and
        /// _solverStatus stay null until set.
        /// </summary>
        private bool _optimized;
        private bool _isFeasible;
        private string _optimizationMessage;
        private string _solverStatus;        
        private double? _totalWeight;
        private double? _defaultBatchWeight;
        private double? _batchWeight;
        private double? _batchWeightOnTop;
        private double? _evaporation;
        private double? _evaporationPercentage;
        private double? _dryMatter;
        private double? _moisture;
        private double? _costPrice;
        private double? _sellingPrice;
        /// <summary>
        /// OverwritableCollection&lt;T&gt; holds _recipes, _products and the current price lists
        /// below, whereas the historical price lists are plain List&lt;PriceData&gt;.
        /// </summary>
        private OverwritableCollection<Recipe> _recipes;
        private OverwritableCollection<Product> _products;        
        private int? _backupId;
        private SubFormulaChanges _subFormulaChanges;
        /// <summary>
        /// Four id lists. As List&lt;int&gt; they keep insertion order and allow duplicate ids.
        /// </summary>
        private List<int> _usedIngredientIds;
        private List<int> _usedNutrientIds;
        private List<int> _usedRecipeIds;
        private List<int> _usedProductIds;
        /// <summary>
        /// Current and historical prices sit in separate fields for ingredients and for recipes.
        /// _pricesLoaded is its own flag, so loaded state is stored apart from whether these lists
        /// are null or empty.
        /// </summary>
        private OverwritableCollection<PriceData> _ingredientPrices;
        private List<PriceData> _historicalIngredientPrices;
        private OverwritableCollection<PriceData> _recipePrices;
        private List<PriceData> _historicalRecipePrices;
        private bool _pricesLoaded;
        /// <summary>
        /// Three dictionaries keyed by int and one keyed by string, all mapping to
        /// ProductionProperties. The Dictionary indexer throws KeyNotFoundException for a missing
        /// key, so TryGetValue is needed for an id that may be absent.
        /// </summary>
        private Dictionary<int, ProductionProperties> _ingredientProductionPropertiesForFormulaSite;
        private Dictionary<int, ProductionProperties> _recipeProductionPropertiesForFormulaSite;
        private Dictionary<int, ProductionProperties> _productProductionPropertiesForFormulaSite;
        private Dictionary<string, ProductionProperties> _customerProductionProperties;
        /// <summary>
        /// Forty-seven numbered slots, _extraInformation1 through _extraInformation47, each a
        /// separate field rather than an array element. Code that picks a slot by number must map
        /// that number to the matching field.
        /// </summary>
        private ExtraInformationTypedValue _extraInformation1;
        private ExtraInformationTypedValue _extraInformation2;
        private ExtraInformationTypedValue _extraInformation3;
        private ExtraInformationTypedValue _extraInformation4;
        private ExtraInformationTypedValue _extraInformation5;
        private ExtraInformationTypedValue _extraInformation6;
        private ExtraInformationTypedValue _extraInformation7;
        private ExtraInformationTypedValue _extraInformation8;
        private ExtraInformationTypedValue _extraInformation9;
        private ExtraInformationTypedValue _extraInformation10;
        private ExtraInformationTypedValue _extraInformation11;
        private ExtraInformationTypedValue _extraInformation12;
        private ExtraInformationTypedValue _extraInformation13;
        private ExtraInformationTypedValue _extraInformation14;
        private ExtraInformationTypedValue _extraInformation15;
        private ExtraInformationTypedValue _extraInformation16;
        private ExtraInformationTypedValue _extraInformation17;
        private ExtraInformationTypedValue _extraInformation18;
        private ExtraInformationTypedValue _extraInformation19;
        private ExtraInformationTypedValue _extraInformation20;
        private ExtraInformationTypedValue _extraInformation21;
        private ExtraInformationTypedValue _extraInformation22;
        private ExtraInformationTypedValue _extraInformation23;
        private ExtraInformationTypedValue _extraInformation24;
        private ExtraInformationTypedValue _extraInformation25;
        private ExtraInformationTypedValue _extraInformation26;
        private ExtraInformationTypedValue _extraInformation27;
        private ExtraInformationTypedValue _extraInformation28;
        private ExtraInformationTypedValue _extraInformation29;
        private ExtraInformationTypedValue _extraInformation30;
        private ExtraInformationTypedValue _extraInformation31;
        private ExtraInformationTypedValue _extraInformation32;
        private ExtraInformationTypedValue _extraInformation33;
        private ExtraInformationTypedValue _extraInformation34;
        private ExtraInformationTypedValue _extraInformation35;
        private ExtraInformationTypedValue _extraInformation36;
        private ExtraInformationTypedValue _extraInformation37;
        private ExtraInformationTypedValue _extraInformation38;
        private ExtraInformationTypedValue _extraInformation39;
        private ExtraInformationTypedValue _extraInformation40;
        private ExtraInformationTypedValue _extraInformation41;
        private ExtraInformationTypedValue _extraInformation42;
        private ExtraInformationTypedValue _extraInformation43;
        private ExtraInformationTypedValue _extraInformation44;
        private ExtraInformationTypedValue _extraInformation45;
        private ExtraInformationTypedValue _extraInformation46;
        private ExtraInformationTypedValue _extraInformation47;
        private string _remark;
        /// <summary>
        /// These template and label ids are nullable, so null means no id is set, rather than id 0.
        /// </summary>
        private int? _labelId;
        private int? _labelTemplateId;
        private int? _reportTemplateId;
        private int? _loadingSheetTemplateId;
        /// <summary>
        /// _ingredientsCacheValid is stored apart from _ingredientsCache, so a cache object can be
        /// present while the flag is false.
        /// </summary>
        private bool _ingredientsCacheValid;
        private FormulaIngredientsCache _ingredientsCache;
        private int? _configurationId;
        /// <summary>
        /// Four independent bools, so any combination of the four can be stored. The field types do
        /// not make them exclusive.
        /// </summary>
        private bool _isLocked;
        private bool _isApproved;
        private bool _isArchived;
        private bool _isTemplateLinked;
        private ConsolidatedComposition _consolidatedComposition;
        /// <summary>
        /// _reportDataLoaded sits beside _reportData. The report-prefixed fields that follow are
        /// nullable ids, codes, units and totals, each null until filled.
        /// </summary>
        private bool _reportDataLoaded;
        private ReportFormulaData _reportData;
        private double? _reportReferenceVisualTotalPricePerReferenceNutrient;
        private int? _reportReferenceNutrientId;
        private string _reportReferenceNutrientCode;
        private string _reportReferenceNutrientUnit;
        private double? _reportTotalPrice;
        private double? _reportPricePerReferenceNutrient;
        private int? _reportSiteId;
        private int? _reportCurrencyId;
        private int? _reportPriceListId;
        private int? _reportLanguageId;
        /// <summary>
        /// Eleven nullable doubles and six nullable bool flags, numbered separately. A bool? has
        /// three states, so null is distinct from false.
        /// </summary>
        private double? _onTopParameterValue1;
        private double? _onTopParameterValue2;
        private double? _onTopParameterValue3;
        private double? _onTopParameterValue4;
        private double? _onTopParameterValue5;
        private double? _onTopParameterValue6;
        private double? _onTopParameterValue7;
        private double? _onTopParameterValue8;
        private double? _onTopParameterValue9;
        private double? _onTopParameterValue10;
        private double? _onTopParameterValue11;
        private bool? _onTopParameterFlag1;
        private bool? _onTopParameterFlag2;
        private bool? _onTopParameterFlag3;
        private bool? _onTopParameterFlag4;
        private bool? _onTopParameterFlag5;
        private bool? _onTopParameterFlag6;
        private int? _onTopParameterId;
        private string _onTopParameterText;
        /// <summary>
        /// _snapshotDates is a List&lt;DateTime?&gt;, so single entries may be null. The types do
        /// not tie it to _snapshots in length or order.
        /// </summary>
        private bool _snapshotLoaded;
        private int? _snapshotId;
        private List<DateTime?> _snapshotDates;
        private List<SnapshotData> _snapshots;
        /// <summary>
        /// _priceDate is a non-nullable DateTime, so until assigned it holds DateTime.MinValue. An
        /// unset date can only be detected by comparing with that value.
        /// </summary>
        private DateTime _priceDate;
        private bool _useHistoricalPrices;        
        /// <summary>
        /// Unlike most flags here, _includeInOptimization is bool?, so it can be null as well as
        /// true or false.
        /// </summary>
        private bool? _includeInOptimization;
        /// <summary>
        /// Twelve numbered nullable cost fields, _cost1 to _cost12. _costsCalculated,
        /// _costCalculationMessage and _costCurrencyCode are stored beside them.
        /// </summary>
        private double? _cost1;
        private double? _cost2;
        private double? _cost3;
        private double? _cost4;
        private double? _cost5;
        private double? _cost6;
        private double? _cost7;
        private double? _cost8;
        private double? _cost9;
        private double? _cost10;
        private double? _cost11;
        private double? _cost12;
        private bool _costsCalculated;
        private string _costCalculationMessage;
        private string _costCurrencyCode;
        /// <summary>
        /// Each minimum and maximum is a separate nullable field, so one bound can be set while the
        /// other is null.
        /// </summary>
        private double? _minimumInclusionRate;
        private double? _maximumInclusionRate;
        private double? _minimumFloater;
        private double? _maximumFloater;
        private int? _productMasterTemplateId;
        private ListProductMasterTemplate _productMasterTemplate;
        private ListFolder _folder;
        private ListConfiguration _configuration;
        private double? _liquidRecipePercentage;            
        private double? _liquidDryMatter;
        private double? _liquidDensity;
        private double? _liquidWeight;
        /// <summary>
        /// _factor is a plain double with no initializer, so it is 0.0 until assigned. Multiplying
        /// by it before then yields 0.
        /// </summary>
        private double _factor;
        private bool _isOverwritten;
        private bool _isDirty;
        private OwnMaterialsDictionary _ownMaterials;                         
        private FormulaChangeManagement _changeManagement;
        private ListIngredientsSettings _listIngredientsSettings;
        private List<DeclarationConstraintSet> _declarationConstraintSets;                   
        private RecipeDeclarationSettings _recipeDeclarationSettings;
        private bool _declarationCalculated;
        private SwingConstraints _swingConstraints;
        private int? _permissionVersion;        
        private LibraryValueCollection _libraryValues;
        private LinkValueCollection _linkValues;
        /// <summary>
        /// A public field, not a property. Newtonsoft.Json serializes public fields by default, so
        /// without [JsonIgnore] this dictionary would be written to and read from JSON.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, ProductionProperties> IngredientProductionPropertiesForProductSite;
        /// <summary>
        /// Counts the changes an equation script made to the formula during its run.
        /// </summary>
        [JsonIgnore]
        public int LastDomainEventCounter { get; set; }
        private ListPushPullFramework _pushPullFramework;
        private List<int> _pushPullFrameworkIds;

        private MainMaterialInfoCollection _mainMaterialInfos;
        private ListRecipe _liquidRecipe;
        private bool _isLiquid;
        /// <summary>
        /// _ingredientDeclarationInfos is keyed by int, and _nutrientCodeIndex maps a string to an
        /// int. Both are null until created.
        /// </summary>
        private Dictionary<int, IngredientDeclarationInfo> _ingredientDeclarationInfos;
        private SensitivityData _sensitivityData;
        private bool _sensitivityCalculated;
        private Dictionary<string, int> _nutrientCodeIndex;
        /// <summary>
        /// _mainFormulaId is nullable and _isMainFormula is a separate bool, so the two can be set
        /// independently of each other.
        /// </summary>
        private int? _mainFormulaId;
        private bool _isMainFormula;
        private double? _declaredMinimum;
        private double? _declaredMaximum;
        private AnalysisRemarkValueCollection _analysisRemarks;
        private CompositionRemarkValueCollection _compositionRemarks;

        #endregion Fields
        
        #region abstract properties
        
        /// <summary>
        /// Abstract get-only property marked [JsonIgnore]. Each subclass supplies the dimension,
        /// and Newtonsoft skips it when writing and reading.
        /// </summary>
        [JsonIgnore]
        public abstract FormulaDimension FormulaDimension { get; }
        /// <summary>
        /// Protected factory-and-setter pair. CreateNewFormulaDimension builds a FormulaDimension
        /// from a dimension id, and SetDimension stores one. Both are left to subclasses, so the
        /// base class never picks the concrete dimension type.
        /// </summary>
        protected abstract FormulaDimension CreateNewFormulaDimension(int dimensionId);
        protected abstract void SetDimension(FormulaDimension formulaDimension);

        /// <summary>
        /// FormulaTemplate is excluded from JSON, while TemplateId has both accessors and no
        /// [JsonIgnore]. Under default Newtonsoft settings, the id round-trips rather than the
        /// template object.
        /// </summary>
        [JsonIgnore]
        public abstract IListFormulaTemplate FormulaTemplate { get; }
        public abstract NorrorelTypedId GetTemplateTypedId();
        public abstract int TemplateId { get; set; }

        /// <summary>
        /// Three settable analysis collections of the same type. Being abstract, each subclass
        /// decides where they are stored.
        /// </summary>
        public abstract AnalysisValueCollection IngoingAnalysis { get; set; }
        public abstract AnalysisValueCollection BasisAnalysis { get; set; }
        public abstract AnalysisValueCollection ConcentrateAnalysis { get; set; }

        /// <summary>
        /// Get-only, so callers can read these constraint collections but cannot replace them
        /// through the property.
        /// </summary>
        public abstract NutrientConstraintCollection BasisNutrientConstraints { get; }
        public abstract NutrientConstraintCollection ConcentrateNutrientConstraints { get; }
        public abstract IngoingNutrientConstraintCollection IngoingNutrientConstraints { get; }
        /// <summary>
        /// Unlike the other constraint collections, this one carries [JsonIgnore], so it is left
        /// out of JSON output and input.
        /// </summary>
        [JsonIgnore]
        public abstract ConcentrateRatioConstraintCollection ConcentrateRatioConstraints { get; }
        public abstract GeneralConstraintCollection GeneralConstraints { get; }

        /// <summary>
        /// ReportDataSourceCategory tags this property with the string "LoadingSheet". Unlike the
        /// get-only constraint collections, it is settable.
        /// </summary>
        [ReportDataSourceCategory("LoadingSheet")]
        public abstract LoadingSheetCompositionRowCollection LoadingSheetComposition { get; set; }
        /// <summary>
        /// FormulateAsConcentrate is set independently of ConcentrateRecipeId, which can be null.
        /// ConcentrateRecipe is get-only, so a subclass produces the recipe object itself rather
        /// than accepting it from callers.
        /// </summary>
        public abstract bool FormulateAsConcentrate { get; set; }
        public abstract int? ConcentrateRecipeId { get; set; }
        public abstract ListRecipe ConcentrateRecipe { get; }
        /// <summary>
        /// Get-only and excluded from JSON, so HasFixedComposition comes from each subclass and is
        /// never read back from serialized data.
        /// </summary>
        [JsonIgnore]
        public abstract bool HasFixedComposition { get; }
        public abstract int? CurrencyId { get; set; }
        /// <summary>
        /// ApplyFactor100ToComposition is likewise a get-only bool excluded from JSON, so its value
        /// is fixed by each subclass.
        /// </summary>
        [JsonIgnore]
        public abstract bool ApplyFactor100ToComposition { get; }
        /// <summary>
        /// EvaporationMethodName is a settable string. OptimizationOn is get-only, returning a
        /// BestmixFormulaOptimizationOn value chosen by the subclass.
        /// </summary>
        public abstract string EvaporationMethodName { get; set; }
        public abstract BestmixFormulaOptimizationOn OptimizationOn { get; }
        public abstract bool Premix { get; set; }

        /// <summary>
        /// ProductMasterId is a non-nullable int, so an unset value reads 0 rather than null.
        /// IsProduct is get-only and left to each subclass.
        /// </summary>
        public abstract int ProductMasterId { get; set; }
        public abstract bool IsProduct { get; }
        public abstract string UseAnalysisOptionName { get; set; }

        #endregion abstract properties




    }
}
