/*
 * Holds the settings of a multiblend recipe project: option flags, ids of lists it draws on, enum
 * names, parameter values and collections of materials, formulas and constraints. Every setter
 * returns early when the new value equals the old one; otherwise it stores the value and raises
 * NotifyOfPropertyChange for itself and for each property computed from it. Each nullable id is
 * paired with a property that looks the list object up through GetListObject, and each enum-name
 * string with a typed property resolved by GetByName. ParameterValues switches between the
 * dimension's values and FormulaParameterValues, so the setters of UseDimensionParameters,
 * RecipeProjectDimension and FormulaParameterValues all notify it.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Newtonsoft.Json;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.DomainObjects.Multiblend
{
    /// <summary>
    /// Besides its stored fields, it implements its interfaces through computed properties such as
    /// SecurityKey, TemplateId and the permission-version names. Those values are recalculated on
    /// every read and never cached. Because of this, a setter whose value feeds any of them must
    /// notify each dependent property by name, or bound views will keep showing stale values.
    /// </summary>
    public class RecipeMultiblend : DomainObjectWithCodeDescFolder,
      IHasParametersFromTemplate,
      IHasParameterValues,
      IHasCustomerParameterValues,
      IHasSecurityKey,
      IHasCustomer,
      IHasCustomerCheck,
      IHasDomainSubType<BestmixFormulaProjectType>,
      IHasProjectType,
      IHasEquation,
      IHasTemplate,
      IHasPermissionVersion,
      IHasBatchWeight,
      IHasMinimumForecast,
      IHasUseBinAllocation,
      IHasProductionFactor
    {
        #region CTor

        /// <summary>
        /// Creating every collection here means a new instance never exposes a null collection.
        /// FilledMissingNutrients, for example, reads Nutrients.Count straight away and relies on
        /// Nutrients already existing.
        /// </summary>
        public RecipeMultiblend()
        {
            InitializeRecipeMultiblend();
        }

        /// <summary>
        /// Marked JsonIgnore, so it is never serialized. It is rebuilt on each read from the values
        /// it depends on.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // Built from the folder, the customer and the template. The setters of CustomerId
                // and ProjectTemplateId notify SecurityKey for this reason.
                return CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);
            }
        }

        /// <summary>
        /// Replaces each collection with a new empty one through its property setter, so the usual
        /// change notifications go out for every replaced collection. Calling it on a populated
        /// instance discards all materials, formulas and constraints. It ends by resetting the two
        /// internal lists as well.
        /// </summary>
        public void InitializeRecipeMultiblend()
        {
            // Assigning through this setter also notifies ParameterValues, its interface name and
            // TableParameters, because those can return this collection.
            FormulaParameterValues = new ParameterValueCollection();
            Formulas = new FormulaProjectFormulaCollection();

            Materials = new FormulaProjectMaterialCollection();
            MaterialConstraints = new FormulaProjectMaterialConstraintCollection();
            MaterialMarketConstraints = new FormulaProjectMaterialMarketConstraintCollection();
            MaterialMarketTransferConstraints = new FormulaProjectMaterialMarketTransferConstraintCollection();
            MaterialStockConstraints = new FormulaProjectMaterialStockConstraintCollection();
            MaterialStockTransferConstraints = new FormulaProjectMaterialStockTransferConstraintCollection();
            ContractMaterialConstraints = new FormulaProjectContractMaterialConstraintCollection();
            ConsolidatedMaterialConstraints = new FormulaProjectConsolidatedMaterialConstraintCollection();
            InternalMaterialConstraints = new FormulaProjectInternalMaterialConstraintCollection();
            ExternalMaterialConstraints = new FormulaProjectExternalMaterialConstraintCollection();
            DimensionSelections = new BlockingEntityIdWithSequenceCollection();
            UserSetOptimizationTypes = new FormulaProjectUserSetOptimizationTypeCollection();
            MaterialAvailabilityOverlays = new FormulaProjectMaterialAvailabilityOverlayCollection();

            // This must come last so that the nutrient list and the nutrient sequence are reset
            // together with the persisted collections.
            InitializeInternalLists();
        }

        /// <summary>
        /// Can be called on its own to clear Nutrients and NutrientSequenceFromConstraints without
        /// touching the collections that carry DatabaseField. Neither of these two lists has that
        /// attribute.
        /// </summary>
        public void InitializeInternalLists()
        {
            Nutrients = new FormulaProjectNutrientCollection();
            NutrientSequenceFromConstraints = new List<int>();
        }

        #endregion

        #region DomainKey

        /// <summary>
        /// The key is built from Code and CustomerId. CustomerId is the field marked
        /// DomainKeyField(2), and its setter notifies DomainKey whenever it changes.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);

        #endregion

        #region Has Concentrates

        /// <summary>
        /// Only a change-notifying flag. It has no DatabaseField or FieldToken attribute, and
        /// nothing else in this class reads it.
        /// </summary>
        private bool _hasConcentrates;
        public bool HasConcentrates
        {
            get { return _hasConcentrates; }
            set
            {
                if (_hasConcentrates == value) return;
                _hasConcentrates = value;
                NotifyOfPropertyChange(nameof(HasConcentrates));
            }
        }

        #endregion

        #region ForecastList

        #region ForecastListId

        /// <summary>
        /// Backing field for the optional forecast list id. Null means no forecast list is
        /// selected.
        /// </summary>
        private int? _forecastListId;

        /// <summary>
        /// The setter notifies ForecastList by a string literal rather than nameof. That literal
        /// has to be kept equal to the property's name, or views bound to ForecastList stop
        /// refreshing.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_ForecastList))]
        public int? ForecastListId
        {
            get { return _forecastListId; }
            set
            {
                if (_forecastListId == value) return;
                _forecastListId = value;
                NotifyOfPropertyChange("ForecastList");
                NotifyOfPropertyChange(nameof(ForecastListId));
            }
        }

        #endregion

        #region ForecastList

        /// <summary>
        /// Looked up from ForecastListId on every read and never stored. Only the id is persisted
        /// and serialized, so the id setter's notification is the only way views learn that this
        /// value changed.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ForecastList))]
        public ListForecastList ForecastList => GetListObject<ListForecastList>(ForecastListId);

        #endregion

        #endregion

        #region CalculateWithStock

        /// <summary>
        /// Plain persisted flag. No other property in this class depends on it, so its setter
        /// notifies only itself.
        /// </summary>
        private bool _calculateWithStock;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithStock))]
        public bool CalculateWithStock
        {
            get { return _calculateWithStock; }
            set
            {
                if (_calculateWithStock == value) return;
                _calculateWithStock = value;
                NotifyOfPropertyChange(nameof(CalculateWithStock));
            }
        }
        #endregion

        #region Stocklist

        #region StocklistId

        /// <summary>
        /// Optional stock list id. Changing it notifies Stocklist before the id itself, so both
        /// refresh together.
        /// </summary>
        private int? _stocklistId;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_StockList))]
        public int? StocklistId
        {
            get { return _stocklistId; }
            set
            {
                if (_stocklistId == value) return;
                _stocklistId = value;
                NotifyOfPropertyChange(nameof(Stocklist));
                NotifyOfPropertyChange(nameof(StocklistId));
            }
        }

        #endregion

        #region Stocklist

        /// <summary>
        /// Resolves StocklistId to a ListStocklist. ContractStocklist resolves to the same list
        /// type, but from its own id.
        /// </summary>
        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_StockList))]
        public ListStocklist Stocklist => GetListObject<ListStocklist>(StocklistId);

        #endregion

        #endregion


        #region StockPricelist
        #region StockPricelistId

        /// <summary>
        /// Optional id of the price list used with stock. It resolves to the same
        /// ListIngredientPricelist type as the transfer, contract-stock and main ingredient price
        /// lists.
        /// </summary>
        private int? _stockPricelistId;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_StockPricelist))]
        public int? StockPricelistId
        {
            get { return _stockPricelistId; }
            set
            {
                if (_stockPricelistId == value) return;
                _stockPricelistId = value;
                NotifyOfPropertyChange(nameof(StockPricelist));
                NotifyOfPropertyChange(nameof(StockPricelistId));
            }
        }

        #endregion

        #region StockPricelist

        /// <summary>
        /// Recomputed from StockPricelistId on each read. It is marked JsonIgnore, so only the id
        /// round-trips through JSON.
        /// </summary>
        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_StockPricelist))]
        public ListIngredientPricelist StockPricelist => GetListObject<ListIngredientPricelist>(StockPricelistId);

        #endregion

        #endregion


        #region CalculateWithContractStock

        /// <summary>
        /// Persisted flag that works on its own. Setting it does not touch ContractStocklistId or
        /// ContractStockPricelistId.
        /// </summary>
        private bool _calculateWithContractStock;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithContractStock))]
        public bool CalculateWithContractStock
        {
            get { return _calculateWithContractStock; }
            set
            {
                if (_calculateWithContractStock == value) return;
                _calculateWithContractStock = value;
                NotifyOfPropertyChange(nameof(CalculateWithContractStock));
            }
        }
        #endregion

        #region ContractStocklist

        #region ContractStocklistId

        /// <summary>
        /// Optional contract stock list id. Its setter notifies ContractStocklist first, then the
        /// id itself.
        /// </summary>
        private int? _contractStocklistId;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_ContractStockList))]
        public int? ContractStocklistId
        {
            get { return _contractStocklistId; }
            set
            {
                if (_contractStocklistId == value) return;
                _contractStocklistId = value;
                NotifyOfPropertyChange(nameof(ContractStocklist));
                NotifyOfPropertyChange(nameof(ContractStocklistId));
            }
        }

        #endregion

        #region ContractStocklist

        /// <summary>
        /// Same lookup as Stocklist, but keyed by ContractStocklistId. The two can point to
        /// different lists.
        /// </summary>
        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_ContractStockList))]
        public ListStocklist ContractStocklist => GetListObject<ListStocklist>(ContractStocklistId);

        #endregion

        #endregion


        #region ContractStockPricelist

        #region ContractStockPricelistId

        /// <summary>
        /// Optional id of the price list used with contract stock. Its setter notifies
        /// ContractStockPricelist first, then the id itself.
        /// </summary>
        private int? _contractStockPricelistId;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_ContractStockPricelist))]
        public int? ContractStockPricelistId
        {
            get { return _contractStockPricelistId; }
            set
            {
                if (_contractStockPricelistId == value) return;
                _contractStockPricelistId = value;
                NotifyOfPropertyChange(nameof(ContractStockPricelist));
                NotifyOfPropertyChange(nameof(ContractStockPricelistId));
            }
        }

        #endregion

        #region ContractStockPricelist

        /// <summary>
        /// Looked up from ContractStockPricelistId on every read and not serialized.
        /// </summary>
        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_ContractStockPricelist))]
        public ListIngredientPricelist ContractStockPricelist => GetListObject<ListIngredientPricelist>(ContractStockPricelistId);

        #endregion

        #endregion


        #region CalculateWithContract

        /// <summary>
        /// Persisted flag with no dependent properties here. Its setter raises only its own change.
        /// </summary>
        private bool _calculateWithContract;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithContract))]
        public bool CalculateWithContract
        {
            get { return _calculateWithContract; }
            set
            {
                if (_calculateWithContract == value) return;
                _calculateWithContract = value;
                NotifyOfPropertyChange(nameof(CalculateWithContract));
            }
        }
        #endregion


        #region CompareWithProduction

        /// <summary>
        /// Persisted flag. Like the flags around it, it is compared with == and notifies only
        /// itself.
        /// </summary>
        private bool _compareWithProduction;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompareWithProduction))]
        public bool CompareWithProduction
        {
            get { return _compareWithProduction; }
            set
            {
                if (_compareWithProduction == value) return;
                _compareWithProduction = value;
                NotifyOfPropertyChange(nameof(CompareWithProduction));
            }
        }
        #endregion


        #region CompareAnalysis

        /// <summary>
        /// Persisted flag with its own FieldToken. Nothing else in this class reads it.
        /// </summary>
        private bool _compareAnalysis;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompareAnalysis))]
        public bool CompareAnalysis
        {
            get { return _compareAnalysis; }
            set
            {
                if (_compareAnalysis == value) return;
                _compareAnalysis = value;
                NotifyOfPropertyChange(nameof(CompareAnalysis));
            }
        }
        #endregion


        #region UseLocalIntegerRestrictions

        /// <summary>
        /// Persisted flag. Setting it does not change any of the constraint collections held by
        /// this object.
        /// </summary>
        private bool _useLocalIntegerRestrictions;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseLocalIntegerRestrictions))]
        public bool UseLocalIntegerRestrictions
        {
            get { return _useLocalIntegerRestrictions; }
            set
            {
                if (_useLocalIntegerRestrictions == value) return;
                _useLocalIntegerRestrictions = value;
                NotifyOfPropertyChange(nameof(UseLocalIntegerRestrictions));
            }
        }
        #endregion


        #region UseLocalLowerUpperLimits

        /// <summary>
        /// Persisted flag that is independent of the constraint collections and of the other flags.
        /// </summary>
        private bool _useLocalLowerUpperLimits;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseLocalLowerUpperLimits))]
        public bool UseLocalLowerUpperLimits
        {
            get { return _useLocalLowerUpperLimits; }
            set
            {
                if (_useLocalLowerUpperLimits == value) return;
                _useLocalLowerUpperLimits = value;
                NotifyOfPropertyChange(nameof(UseLocalLowerUpperLimits));
            }
        }
        #endregion


        #region ExecuteSingleBlendOptimization
        /// <summary>
        /// Persisted flag. The property name is spelled SingleBlend, but its token is
        /// Field_ExecuteSingleblendOptimization; both are used exactly as written.
        /// </summary>
        private bool _executeSingleBlendOptimization;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ExecuteSingleblendOptimization))]
        public bool ExecuteSingleBlendOptimization
        {
            get { return _executeSingleBlendOptimization; }
            set
            {
                if (_executeSingleBlendOptimization == value) return;
                _executeSingleBlendOptimization = value;
                NotifyOfPropertyChange(nameof(ExecuteSingleBlendOptimization));
            }
        }
        #endregion


        #region UsePriorityRule

        /// <summary>
        /// Persisted flag with no dependents. Its setter notifies only itself.
        /// </summary>
        private bool _usePriorityRule;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UsePriorityRule))]
        public bool UsePriorityRule
        {
            get { return _usePriorityRule; }
            set
            {
                if (_usePriorityRule == value) return;
                _usePriorityRule = value;
                NotifyOfPropertyChange(nameof(UsePriorityRule));
            }
        }
        #endregion


        #region CalculateSensitivity

        /// <summary>
        /// Persisted flag. Nothing in this class reads it.
        /// </summary>
        private bool _calculateSensitivity;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateSensitivity))]
        public bool CalculateSensitivity
        {
            get { return _calculateSensitivity; }
            set
            {
                if (_calculateSensitivity == value) return;
                _calculateSensitivity = value;
                NotifyOfPropertyChange(nameof(CalculateSensitivity));
            }
        }
        #endregion


        #region MinimumForecast

        /// <summary>
        /// Null means no minimum forecast is set. The setter compares nullable doubles with ==, so
        /// null to null is a no-op and null to 0 counts as a change. NaN never equals itself, so
        /// assigning NaN again still notifies.
        /// </summary>
        private double? _minimumForecast;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MinimumForecast))]
        public double? MinimumForecast
        {
            get { return _minimumForecast; }
            set
            {
                if (_minimumForecast == value) return;
                _minimumForecast = value;
                // HasMinimumForecast is notified before the value itself, because that property is
                // derived from MinimumForecast.HasValue.
                NotifyOfPropertyChange(nameof(HasMinimumForecast));
                NotifyOfPropertyChange(nameof(MinimumForecast));
            }
        }

        #region Visual

        /// <summary>
        /// True for any value, including 0, and false only when MinimumForecast is null. For
        /// example, 0.0 gives true.
        /// </summary>
        [JsonIgnore]
        public bool HasMinimumForecast => MinimumForecast.HasValue;

        /// <summary>
        /// Separate backing field that is never copied to or from _minimumForecast anywhere in this
        /// class.
        /// </summary>
        private double? _visualMinimumForecast;


        /// <summary>
        /// Shares the MinimumForecast field token but has no DatabaseField attribute. Changing it
        /// leaves MinimumForecast and HasMinimumForecast unchanged, and the reverse is also true.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_MinimumForecast))]
        public double? VisualMinimumForecast
        {
            get { return _visualMinimumForecast; }
            set
            {
                if (_visualMinimumForecast == value) return;
                _visualMinimumForecast = value;
                NotifyOfPropertyChange(nameof(VisualMinimumForecast));
            }
        }

        #endregion

        #endregion


        #region MinimumForecastAction

        /// <summary>
        /// Stores the enum name as text. MinimumForecastAction turns this text into a typed value.
        /// </summary>
        private string _minimumForecastActionName;
        [DatabaseField]
        [EnumNameField(nameof(MinimumForecastAction))]
        [FieldToken(nameof(BestmixToken.Field_MinimumForecastAction))]
        public string MinimumForecastActionName
        {
            get { return _minimumForecastActionName; }
            set
            {
                // The comparison ignores case, so changing only the letter case, for instance from
                // "a" to "A", returns early and keeps the casing already stored.
                if (string.Equals(_minimumForecastActionName, value, StringComparison.OrdinalIgnoreCase)) return;
                _minimumForecastActionName = value;
                NotifyOfPropertyChange(nameof(MinimumForecastAction));
                NotifyOfPropertyChange(nameof(MinimumForecastActionName));
            }
        }

        /// <summary>
        /// Resolved by name on each read and marked JsonIgnore. Only the name string is persisted
        /// and serialized.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_MinimumForecastAction))]
        public BestmixMinimumForecastActionType MinimumForecastAction => BestmixMinimumForecastActionType.GetByName(MinimumForecastActionName);
        #endregion


        #region UseDimensionParameters

        /// <summary>
        /// Chooses whether ParameterValues comes from RecipeProjectDimension. It has no
        /// DatabaseField attribute, unlike FormulaParameterValues.
        /// </summary>
        private bool _useDimensionParameters;
        public bool UseDimensionParameters
        {
            get { return _useDimensionParameters; }
            set
            {
                if (_useDimensionParameters == value) return;
                _useDimensionParameters = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
                // This literal matches the explicit IHasParameterValues.ParameterValues
                // implementation further down. Listeners bound through the interface are notified
                // only under this qualified name, and the literal must follow any rename of the
                // interface or its namespace.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(UseDimensionParameters));
            }
        }

        #endregion


        #region CustomerId

        /// <summary>
        /// Three values matter here. 0 means no customer: HasCustomer is false and
        /// CustomerPermissionVersionName is null. -1 means general: DisplayValue leaves out the
        /// customer part and the permission version is General. Any other value is a specific
        /// customer. The field is required and read-only for existing entities.
        /// </summary>
        private int _customerId;
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DomainKeyField(2)]
        [RequiredField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public int CustomerId
        {
            get { return _customerId; }
            set
            {
                if (_customerId == value) return;
                _customerId = value;

                // Nine computed properties read CustomerId, so each is notified here before
                // CustomerId itself. A new property that depends on the customer must be added to
                // this list.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(HasCustomer));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        #endregion


        #region Customer
        /// <summary>
        /// Resolved from CustomerId on each read. DisplayValue also uses it, and CustomerForReport
        /// falls back to it when ReportCustomer is null.
        /// </summary>
        [JsonIgnore]
        [LookupEditField(10, nameof(DescriptionOrNoDescription))]
        [OverviewField(10, nameof(DescriptionOrNoDescription))]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);


        /// <summary>
        /// Only positive ids count. Both -1 (general) and 0 give false, even though they mean
        /// different things elsewhere in this class.
        /// </summary>
        [JsonIgnore]
        public bool HasCustomer => CustomerId > 0;
        #endregion

        #region LocationCode
        /// <summary>
        /// Persisted location code with no FieldToken. The comparison ignores case, so an edit that
        /// only changes letter case is not stored.
        /// </summary>
        private string _locationCode;
        [DatabaseField]
        [ProtectedField, AlwaysAvailableField]
        public string LocationCode
        {
            get { return _locationCode; }
            set
            {
                // Case-insensitive equality: "ab" to "AB" returns early and keeps "ab".
                if (string.Equals(_locationCode, value, StringComparison.OrdinalIgnoreCase)) return;
                _locationCode = value;
                NotifyOfPropertyChange(nameof(LocationCode));

            }
        }

        #endregion

        #region AnimalGroupCode

        /// <summary>
        /// Persisted and compared the same way as LocationCode: a change in letter case alone is
        /// ignored.
        /// </summary>
        private string _animalGroupCode;
        [DatabaseField]
        [ProtectedField, AlwaysAvailableField]
        public string AnimalGroupCode
        {
            get { return _animalGroupCode; }
            set
            {
                if (string.Equals(_animalGroupCode, value, StringComparison.OrdinalIgnoreCase)) return;
                _animalGroupCode = value;
                NotifyOfPropertyChange(nameof(AnimalGroupCode));
            }
        }

        #endregion
        #region ModelAnimalGroupName

        /// <summary>
        /// Not marked DatabaseField and compared ignoring case. Nothing else in this class reads
        /// it.
        /// </summary>
        private string _modelAnimalGroupName;
        public string ModelAnimalGroupName
        {
            get
            {
                return _modelAnimalGroupName;
            }
            set
            {
                if (string.Equals(_modelAnimalGroupName, value, StringComparison.OrdinalIgnoreCase)) return;
                _modelAnimalGroupName = value;
                NotifyOfPropertyChange(nameof(ModelAnimalGroupName));
            }
        }

        #endregion



        #region AnimalTypeId

        /// <summary>
        /// Optional animal type id. The setter notifies AnimalType, which is derived from it.
        /// </summary>
        private int? _animalTypeId;
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public int? AnimalTypeId
        {
            get { return _animalTypeId; }
            set
            {
                if (_animalTypeId == value) return;
                _animalTypeId = value;
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        #region AnimalType

        /// <summary>
        /// Looked up from AnimalTypeId on every read and not serialized.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);
        #endregion
        #endregion

        #region AnalysisSiteId
        /// <summary>
        /// Optional id of the analysis site. It resolves to a ListSite, the same list type as
        /// SiteId.
        /// </summary>
        private int? _analysisSiteId;
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_AnalysisSite))]
        public int? AnalysisSiteId
        {
            get { return _analysisSiteId; }
            set
            {
                if (_analysisSiteId == value) return;
                _analysisSiteId = value;
                NotifyOfPropertyChange(nameof(AnalysisSite));
                NotifyOfPropertyChange(nameof(AnalysisSiteId));
            }
        }

        #region AnalysisSite

        /// <summary>
        /// Looked up from AnalysisSiteId on each read. It is independent of Site.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_AnalysisSite))]
        public ListSite AnalysisSite => GetListObject<ListSite>(AnalysisSiteId);

        #endregion
        #endregion


        #region CalculateWithTransfer

        /// <summary>
        /// Persisted flag. Its field token is Field_TransferPricelist, the same token that
        /// TransferPricelistId and TransferPricelist carry.
        /// </summary>
        private bool _calculateWithTransfer;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_TransferPricelist))]
        public bool CalculateWithTransfer
        {
            get { return _calculateWithTransfer; }
            set
            {
                if (_calculateWithTransfer == value) return;
                _calculateWithTransfer = value;
                NotifyOfPropertyChange(nameof(CalculateWithTransfer));
            }
        }
        #region TransferPricelistId

        /// <summary>
        /// Optional transfer price list id. Its setter notifies TransferPricelist first.
        /// </summary>
        private int? _transferPricelistId;
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_TransferPricelist))]
        public int? TransferPricelistId
        {
            get { return _transferPricelistId; }
            set
            {
                if (_transferPricelistId == value) return;
                _transferPricelistId = value;
                NotifyOfPropertyChange(nameof(TransferPricelist));
                NotifyOfPropertyChange(nameof(TransferPricelistId));
            }
        }

        #endregion

        #region TransferPricelist

        /// <summary>
        /// Resolves TransferPricelistId to a ListIngredientPricelist on each read.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_TransferPricelist))]
        public ListIngredientPricelist TransferPricelist => GetListObject<ListIngredientPricelist>(TransferPricelistId);

        #endregion

        #endregion

        #region IngredientPricelistId

        /// <summary>
        /// Optional id of the main ingredient price list. It carries AlwaysAvailableField, unlike
        /// the stock, contract and transfer price list ids.
        /// </summary>
        private int? _ingredientPricelistId;
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int? IngredientPricelistId
        {
            get { return _ingredientPricelistId; }
            set
            {
                if (_ingredientPricelistId == value) return;
                _ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        #endregion

        #region IngredientPricelist

        /// <summary>
        /// Looked up from IngredientPricelistId on every read and not serialized.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        #endregion

        #region ProjectTemplateId

        /// <summary>
        /// Non-nullable template id, so a new object starts at 0 until it is set. TemplateId reads
        /// and writes this same field, and SecurityKey and RecipeProjectTemplate are derived from
        /// it.
        /// </summary>
        private int _projectTemplateId;
        [DatabaseField]
        [RequiredField]
        [ProtectedField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public int ProjectTemplateId
        {
            get { return _projectTemplateId; }
            set
            {
                if (_projectTemplateId == value) return;
                _projectTemplateId = value;
                // Notifies SecurityKey, RecipeProjectTemplate and the TemplateId alias before the
                // id itself, because all three read this value.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(RecipeProjectTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
                NotifyOfPropertyChange(nameof(ProjectTemplateId));
            }
        }

        #endregion

        #region BatchWeight

        /// <summary>
        /// Optional batch weight. Null is kept as it is, and no default is substituted here.
        /// </summary>
        private double? _batchWeight;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        [AlwaysAvailableField]
        public double? BatchWeight
        {
            get { return _batchWeight; }
            set
            {
                if (_batchWeight == value) return;
                _batchWeight = value;
                NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }
        #endregion

        #region BatchWeightSourceName
        /// <summary>
        /// New instances start with the name "Recipe". Any assignment replaces it, including null,
        /// although the comparison ignores case.
        /// </summary>
        private string _batchWeightSourceName = "Recipe";
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseBatchWeightFrom))]
        [EnumNameField(nameof(BatchWeightSource))]
        public string BatchWeightSourceName
        {
            get { return _batchWeightSourceName; }
            set
            {
                if (string.Equals(_batchWeightSourceName, value, StringComparison.OrdinalIgnoreCase)) return;
                _batchWeightSourceName = value;
                NotifyOfPropertyChange(nameof(BatchWeightSource));
                NotifyOfPropertyChange(nameof(BatchWeightSourceName));
            }
        }
        #endregion

        #region BatchWeightSource
        /// <summary>
        /// Resolves BatchWeightSourceName to a typed value on each read. Only the name is persisted
        /// and serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixBatchWeightSource BatchWeightSource => BestmixBatchWeightSource.GetByName(BatchWeightSourceName);


        #endregion
        #region VisualBatchWeight

        /// <summary>
        /// Has the BatchWeight token but is stored separately and has no DatabaseField attribute.
        /// Nothing here copies values between it and BatchWeight.
        /// </summary>
        private double? _visualBatchWeight;
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        public double? VisualBatchWeight
        {
            get { return _visualBatchWeight; }
            set
            {
                if (_visualBatchWeight == value) return;
                _visualBatchWeight = value;
                NotifyOfPropertyChange(nameof(VisualBatchWeight));
            }
        }
        #endregion
        #region FormulaParameterValues
        /// <summary>
        /// Parameter values stored with the project. ParameterValues returns this collection unless
        /// the dimension's parameters are in use and available.
        /// </summary>
        private ParameterValueCollection _formulaParameterValues;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_InputResultParameters))]
        [RefMapId(31)]
        public ParameterValueCollection FormulaParameterValues
        {
            get { return _formulaParameterValues; }
            set
            {
                // The setter uses Equals, so replacing the collection with an equal instance
                // raises no notification. Adding or removing items inside the collection never
                // passes through this setter.
                if (Equals(_formulaParameterValues, value)) return;
                _formulaParameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(FormulaParameterValues));
            }
        }
        #endregion

        #region ParameterValues
        /// <summary>
        /// Takes the dimension's values only when UseDimensionParameters is true and
        /// RecipeProjectDimension and its ParameterValues are both non-null. Otherwise it falls
        /// back to FormulaParameterValues. For example, with the flag true and no dimension, the
        /// result is FormulaParameterValues.
        /// </summary>
        [JsonIgnore]
        public ParameterValueCollection ParameterValues => UseDimensionParameters ? (RecipeProjectDimension?.ParameterValues) ?? FormulaParameterValues : FormulaParameterValues;
        /// <summary>
        /// Always true. It is never stored and never changes.
        /// </summary>
        [JsonIgnore] public bool ShowParameterUnitField => true;

        /// <summary>
        /// The explicit interface implementation only forwards to the public property. Its
        /// notifications use the qualified name raised in the three setters above.
        /// </summary>
        ParameterValueCollection IHasParameterValues.ParameterValues => ParameterValues;
        #endregion

        #region TableParameters

        /// <summary>
        /// Returns the same collection object as ParameterValues. That is why each setter that
        /// notifies ParameterValues also notifies TableParameters.
        /// </summary>
        [JsonIgnore]
        public ParameterValueCollection TableParameters => ParameterValues;
        #endregion


        #region Formulas
        /// <summary>
        /// Persisted collection of formulas. Replacing it notifies only Formulas, and changes
        /// inside the collection are not reported by this setter.
        /// </summary>
        private FormulaProjectFormulaCollection _formulas;

        [DatabaseField]
        [RefMapId(67)]
        public FormulaProjectFormulaCollection Formulas
        {
            get { return _formulas; }
            set
            {
                if (Equals(_formulas, value)) return;
                _formulas = value;
                NotifyOfPropertyChange(nameof(Formulas));
            }
        }
        #endregion
        #region UserSetOptimizationTypes

        /// <summary>
        /// Persisted collection that is replaced as a whole. The setter's Equals check decides
        /// whether a replacement counts as a change.
        /// </summary>
        private FormulaProjectUserSetOptimizationTypeCollection _userSetOptimizationTypes;

        [DatabaseField]
        [RefMapId(187)]
        public FormulaProjectUserSetOptimizationTypeCollection UserSetOptimizationTypes
        {
            get { return _userSetOptimizationTypes; }
            set
            {
                if (Equals(_userSetOptimizationTypes, value)) return;
                _userSetOptimizationTypes = value;
                NotifyOfPropertyChange(nameof(UserSetOptimizationTypes));
            }
        }
        #endregion
        #region MaterialAvailabilityOverlays

        /// <summary>
        /// Persisted collection of availability overlays. Edits to its items do not go through this
        /// setter.
        /// </summary>
        private FormulaProjectMaterialAvailabilityOverlayCollection _materialAvailabilityOverlays;

        [DatabaseField]
        [RefMapId(206)]
        public FormulaProjectMaterialAvailabilityOverlayCollection MaterialAvailabilityOverlays
        {
            get { return _materialAvailabilityOverlays; }
            set
            {
                if (Equals(_materialAvailabilityOverlays, value)) return;
                _materialAvailabilityOverlays = value;
                NotifyOfPropertyChange(nameof(MaterialAvailabilityOverlays));
            }
        }
        #endregion
        #region Materials

        /// <summary>
        /// Persisted collection of materials. Only replacing the whole collection raises the
        /// Materials notification.
        /// </summary>
        private FormulaProjectMaterialCollection _materials;

        [DatabaseField]
        [RefMapId(68)]
        public FormulaProjectMaterialCollection Materials
        {
            get { return _materials; }
            set
            {
                if (Equals(_materials, value)) return;
                _materials = value;
                NotifyOfPropertyChange(nameof(Materials));
            }
        }
        #endregion
        #region MaterialConstraints

        /// <summary>
        /// Persisted material constraints. Its setter follows the same pattern as the other
        /// collections: an Equals check, then a notification for itself only.
        /// </summary>
        private FormulaProjectMaterialConstraintCollection _materialConstraints;

        [DatabaseField]
        [RefMapId(9)]
        public FormulaProjectMaterialConstraintCollection MaterialConstraints
        {
            get { return _materialConstraints; }
            set
            {
                if (Equals(_materialConstraints, value)) return;
                _materialConstraints = value;
                NotifyOfPropertyChange(nameof(MaterialConstraints));
            }
        }
        #endregion
        #region MaterialMarketConstraints

        /// <summary>
        /// Persisted market constraints. Replacing the collection notifies only this property.
        /// </summary>
        private FormulaProjectMaterialMarketConstraintCollection _materialMarketConstraints;

        [DatabaseField]
        [RefMapId(65)]
        public FormulaProjectMaterialMarketConstraintCollection MaterialMarketConstraints
        {
            get { return _materialMarketConstraints; }
            set
            {
                if (Equals(_materialMarketConstraints, value)) return;
                _materialMarketConstraints = value;
                NotifyOfPropertyChange(nameof(MaterialMarketConstraints));
            }
        }
        #endregion
        #region MaterialMarketTransferConstraints

        /// <summary>
        /// Persisted market transfer constraints, kept separate from MaterialMarketConstraints.
        /// </summary>
        private FormulaProjectMaterialMarketTransferConstraintCollection _materialMarketTransferConstraints;

        [DatabaseField]
        [RefMapId(218)]
        public FormulaProjectMaterialMarketTransferConstraintCollection MaterialMarketTransferConstraints
        {
            get { return _materialMarketTransferConstraints; }
            set
            {
                if (Equals(_materialMarketTransferConstraints, value)) return;
                _materialMarketTransferConstraints = value;
                NotifyOfPropertyChange(nameof(MaterialMarketTransferConstraints));
            }
        }
        #endregion
        #region MaterialStockConstraints

        /// <summary>
        /// Persisted stock constraints. They are not linked to CalculateWithStock anywhere in this
        /// class.
        /// </summary>
        private FormulaProjectMaterialStockConstraintCollection _materialStockConstraints;

        [DatabaseField]
        [RefMapId(66)]
        public FormulaProjectMaterialStockConstraintCollection MaterialStockConstraints
        {
            get { return _materialStockConstraints; }
            set
            {
                if (Equals(_materialStockConstraints, value)) return;
                _materialStockConstraints = value;
                NotifyOfPropertyChange(nameof(MaterialStockConstraints));
            }
        }
        #endregion
        #region MaterialStockTransferConstraints

        /// <summary>
        /// Persisted stock transfer constraints, kept separate from MaterialStockConstraints.
        /// </summary>
        private FormulaProjectMaterialStockTransferConstraintCollection _materialStockTransferConstraints;

        [DatabaseField]
        [RefMapId(219)]
        public FormulaProjectMaterialStockTransferConstraintCollection MaterialStockTransferConstraints
        {
            get { return _materialStockTransferConstraints; }
            set
            {
                if (Equals(_materialStockTransferConstraints, value)) return;
                _materialStockTransferConstraints = value;
                NotifyOfPropertyChange(nameof(MaterialStockTransferConstraints));
            }
        }
        #endregion
        #region ContractMaterialConstraints

        /// <summary>
        /// Persisted contract material constraints. Setting CalculateWithContract does not change
        /// this collection.
        /// </summary>
        private FormulaProjectContractMaterialConstraintCollection _contractMaterialConstraints;

        [DatabaseField]
        [RefMapId(231)]
        public FormulaProjectContractMaterialConstraintCollection ContractMaterialConstraints
        {
            get { return _contractMaterialConstraints; }
            set
            {
                if (Equals(_contractMaterialConstraints, value)) return;
                _contractMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(ContractMaterialConstraints));
            }
        }
        #endregion
        #region ConsolidatedMaterialConstraints

        /// <summary>
        /// Persisted consolidated constraints. Replacing the collection notifies only itself.
        /// </summary>
        private FormulaProjectConsolidatedMaterialConstraintCollection _consolidatedMaterialConstraints;

        [DatabaseField]
        [RefMapId(12)]
        public FormulaProjectConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints
        {
            get { return _consolidatedMaterialConstraints; }
            set
            {
                if (Equals(_consolidatedMaterialConstraints, value)) return;
                _consolidatedMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraints));
            }
        }
        #endregion
        #region InternalMaterialConstraints

        /// <summary>
        /// Persisted internal material constraints. They are replaced as a whole, like the other
        /// collections.
        /// </summary>
        private FormulaProjectInternalMaterialConstraintCollection _internalMaterialConstraints;

        [DatabaseField]
        [RefMapId(14)]
        public FormulaProjectInternalMaterialConstraintCollection InternalMaterialConstraints
        {
            get { return _internalMaterialConstraints; }
            set
            {
                if (Equals(_internalMaterialConstraints, value)) return;
                _internalMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(InternalMaterialConstraints));
            }
        }
        #endregion
        #region ExternalMaterialConstraints

        /// <summary>
        /// Persisted external material constraints. Changes to items are not reported through this
        /// setter.
        /// </summary>
        private FormulaProjectExternalMaterialConstraintCollection _externalMaterialConstraints;

        [DatabaseField]
        [RefMapId(13)]
        public FormulaProjectExternalMaterialConstraintCollection ExternalMaterialConstraints
        {
            get { return _externalMaterialConstraints; }
            set
            {
                if (Equals(_externalMaterialConstraints, value)) return;
                _externalMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(ExternalMaterialConstraints));
            }
        }
        #endregion
        #region Nutrients
        /// <summary>
        /// Not marked DatabaseField. InitializeInternalLists resets it together with
        /// NutrientSequenceFromConstraints.
        /// </summary>
        private FormulaProjectNutrientCollection _nutrients;
        public FormulaProjectNutrientCollection Nutrients
        {
            get { return _nutrients; }
            set
            {
                if (Equals(_nutrients, value)) return;
                _nutrients = value;
                // FilledMissingNutrients is derived from this collection, so replacing the
                // collection notifies it too. Adding items to the existing collection does not.
                NotifyOfPropertyChange(nameof(FilledMissingNutrients));
                NotifyOfPropertyChange(nameof(Nutrients));
            }
        }

        /// <summary>
        /// True once the collection holds at least one nutrient, for example Count 3 gives true. It
        /// requires Nutrients to be non-null, and the constructor sets it to an empty collection.
        /// </summary>
        [JsonIgnore]
        public bool FilledMissingNutrients => Nutrients.Count > 0;
        #endregion
        #region NutrientSequenceFromConstraints
        /// <summary>
        /// Plain List&lt;int&gt;, which does not override Equals. Assigning a different list with
        /// the same numbers therefore still counts as a change and notifies.
        /// </summary>
        private List<int> _nutrientSequenceFromConstraints;
        public List<int> NutrientSequenceFromConstraints
        {
            get { return _nutrientSequenceFromConstraints; }
            set
            {
                if (Equals(_nutrientSequenceFromConstraints, value)) return;
                _nutrientSequenceFromConstraints = value;
                NotifyOfPropertyChange(nameof(NutrientSequenceFromConstraints));
            }
        }
        #endregion

        #region OverviewParametersName
        /// <summary>
        /// Marked JsonIgnore and not DatabaseField, so this name is neither serialized nor flagged
        /// for storage. It is compared ignoring case.
        /// </summary>
        private string _overviewParametersName;
        [JsonIgnore]
        [EnumNameField(nameof(OverviewParameters))]
        public string OverviewParametersName
        {
            get { return _overviewParametersName; }
            set
            {
                if (string.Equals(_overviewParametersName, value, StringComparison.OrdinalIgnoreCase)) return;
                _overviewParametersName = value;
                NotifyOfPropertyChange(nameof(OverviewParameters));
                NotifyOfPropertyChange(nameof(OverviewParametersName));
            }
        }

        /// <summary>
        /// Resolved from OverviewParametersName on every read.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaProjectOverviewParameters OverviewParameters =>
            BestmixFormulaProjectOverviewParameters.GetByName(OverviewParametersName);
        #endregion
        #region DisplayValue

        /// <summary>
        /// Builds "Code - Description", then adds " - ", the translated customer label, a space and
        /// the customer's description, unless CustomerId is -1. For example, Code "A1" with
        /// description "Mix" and CustomerId -1 gives "A1 - Mix". When Customer is null, the ?.
        /// yields null, which concatenates as empty text.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue =>
            Code + " - " + DescriptionOrNoDescription +
            (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);
        #endregion
        #region DomainSubTypeName
        /// <summary>
        /// Required, and read-only once the entity exists. It is compared ignoring case.
        /// </summary>
        private string _domainSubTypeName;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get { return _domainSubTypeName; }
            set
            {
                if (string.Equals(_domainSubTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }
        /// <summary>
        /// Resolved through NorrorelDomainSubType.GetByName from the stored name on each read.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion
        #region OptimizationSolverOptions
        /// <summary>
        /// Solver options kept as free text. The case-insensitive comparison means an edit that
        /// only changes letter case is not stored.
        /// </summary>
        private string _optimizationSolverOptions;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_OptimizationSolverOptions))]
        public string OptimizationSolverOptions
        {
            get { return _optimizationSolverOptions; }
            set
            {
                if (string.Equals(_optimizationSolverOptions, value, StringComparison.OrdinalIgnoreCase)) return;
                _optimizationSolverOptions = value;
                NotifyOfPropertyChange(nameof(OptimizationSolverOptions));
            }
        }
        #endregion
        #region EquationId

        /// <summary>
        /// Always null. No equation is stored on this object.
        /// </summary>
        [JsonIgnore]
        public int? EquationId => null;
        #endregion

        #region Equation

        /// <summary>
        /// Always null, consistent with EquationId.
        /// </summary>
        [JsonIgnore]
        public ListEquation Equation => null;
        #endregion

        #region MaterialsAreRefreshed

        /// <summary>
        /// Flag kept in memory only, with no DatabaseField attribute. Nothing in this class sets or
        /// reads it.
        /// </summary>
        private bool _materialsAreRefreshed;
        public bool MaterialsAreRefreshed
        {
            get { return _materialsAreRefreshed; }
            set
            {
                if (_materialsAreRefreshed == value) return;
                _materialsAreRefreshed = value;
                NotifyOfPropertyChange(nameof(MaterialsAreRefreshed));
            }
        }
        #endregion


        #region RecipeProjectTemplate

        /// <summary>
        /// Resolves ProjectTemplateId on each read. The ProjectTemplateId setter notifies it when
        /// the id changes.
        /// </summary>
        [JsonIgnore]
        [OverviewField(13, nameof(DescriptionOrNoDescription))]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public ListRecipeProjectTemplate RecipeProjectTemplate => GetListObject<ListRecipeProjectTemplate>(ProjectTemplateId);

        /// <summary>
        /// Pairs the RecipeProjectTemplate domain type with ProjectTemplateId. It returns a typed
        /// id even when ProjectTemplateId is still 0.
        /// </summary>
        public NorrorelTypedId GetTemplateTypedId()
        {
            return NorrorelTypedId.Create(BestmixDomainType.RecipeProjectTemplate, ProjectTemplateId);
        }

        #endregion

        /// <summary>
        /// Always Recipe. It is not stored and has no setter.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType ForFormulaType => BestmixDomainType.Recipe;

        #region IHasTemplate Members

        /// <summary>
        /// Alias of ProjectTemplateId with no backing field of its own. For example, setting 7 when
        /// the id is 5 runs the ProjectTemplateId setter, which already notifies TemplateId, and
        /// then TemplateId is notified once more.
        /// </summary>
        [JsonIgnore]
        [ProtectedField]
        public int TemplateId
        {
            get { return ProjectTemplateId; }
            set
            {
                // Comparing through the getter stops the write early when the template id is
                // unchanged.
                if (TemplateId == value) return;
                ProjectTemplateId = value;
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }
        #endregion

        #region ProjectRelatedData

        /// <summary>
        /// Stored in the base class's RelatedData rather than in a field of its own. It is marked
        /// IgnoreWhenDiffPatching.
        /// </summary>
        [IgnoreWhenDiffPatching]
        public ProjectRelatedData<RecipeProjectTemplate> ProjectRelatedData
        {
            // An explicit cast. If RelatedData holds an object of another type, reading this
            // throws InvalidCastException. A null RelatedData reads as null.
            get { return (ProjectRelatedData<RecipeProjectTemplate>)RelatedData; }
            set
            {
                // The comparison reads the getter, so the cast above also runs on every
                // assignment.
                if (Equals(ProjectRelatedData, value)) return;
                RelatedData = value;
                NotifyOfPropertyChange(nameof(ProjectRelatedData));
            }
        }
        #endregion

        #region Report settings

        #region RecipeProjectDimension

        /// <summary>
        /// Dimension that supplies ParameterValues while UseDimensionParameters is true.
        /// </summary>
        private RecipeProjectDimension _recipeProjectDimension;

        /// <summary>
        /// Not marked DatabaseField. Replacing it notifies ParameterValues under both names and
        /// TableParameters, because those may read from the dimension.
        /// </summary>
        public RecipeProjectDimension RecipeProjectDimension
        {
            get { return _recipeProjectDimension; }
            set
            {
                if (Equals(_recipeProjectDimension, value)) return;
                _recipeProjectDimension = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(RecipeProjectDimension));
            }
        }

        #endregion
        #region Memo

        /// <summary>
        /// The only string here compared with ordinal, case-sensitive equality, so an edit that
        /// only changes letter case is stored and notified.
        /// </summary>
        private string _memo;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Memo))]
        public string Memo
        {
            get { return _memo; }
            set
            {
                if (string.Equals(_memo, value, StringComparison.Ordinal)) return;
                _memo = value;
                NotifyOfPropertyChange(nameof(Memo));
            }
        }

        #endregion
        #region ReportCustomerId

        /// <summary>
        /// Optional customer used for reports instead of CustomerId. Its setter notifies
        /// ReportCustomer and CustomerForReport.
        /// </summary>
        private int? _reportCustomerId;

        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_ReportCustomer))]
        public int? ReportCustomerId
        {
            get { return _reportCustomerId; }
            set
            {
                if (_reportCustomerId == value) return;
                _reportCustomerId = value;
                NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(ReportCustomerId));
            }
        }

        #endregion

        #region ReportCustomer

        /// <summary>
        /// Resolved from ReportCustomerId on every read and not serialized.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ReportCustomer))]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

        #endregion

        #region CustomerForReport

        /// <summary>
        /// Passes ReportCustomer when it is non-null and Customer otherwise to
        /// DomainReportHelper.GetCustomerForReport. For example, if ReportCustomer is null but
        /// Customer resolves, the customer from CustomerId is used.
        /// </summary>
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);
        #endregion

        #region CustomerPermissionVersionName

        /// <summary>
        /// Not stored. It is derived only from CustomerId, which is why the CustomerId setter
        /// notifies it.
        /// </summary>
        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                // 0 means no customer is chosen, so no permission version applies and null is
                // returned.
                if (CustomerId == 0) return null;
                // -1 maps to the General version name. Any other value, for example 42, maps to
                // the Customer version name.
                return CustomerId == -1
                    ? HasCustomerPermissionVersion.General.Name
                    : HasCustomerPermissionVersion.Customer.Name;
            }
        }

        #endregion

        #region CustomerPermissionVersion

        /// <summary>
        /// Looked up from CustomerPermissionVersionName, so it changes whenever CustomerId moves
        /// between 0, -1 and a real customer.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        #endregion
        #region PermissionVersionName

        /// <summary>
        /// The ?. turns a missing permission version into a null name rather than an exception.
        /// </summary>
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        #endregion

        #endregion


        #region ProjectTypeName

        /// <summary>
        /// Required, and read-only once the entity exists. Three booleans below are computed from
        /// this name, so the setter notifies each of them.
        /// </summary>
        private string _projectTypeName;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [EnumNameField(nameof(ProjectType))]
        public string ProjectTypeName
        {
            get { return _projectTypeName; }
            set
            {
                if (string.Equals(_projectTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _projectTypeName = value;
                NotifyOfPropertyChange(nameof(ProjectType));
                NotifyOfPropertyChange(nameof(IsBatchProject));
                NotifyOfPropertyChange(nameof(IsMultiSite));
                NotifyOfPropertyChange(nameof(IsMultiDimension));
                NotifyOfPropertyChange(nameof(ProjectTypeName));
            }
        }

        /// <summary>
        /// Resolved from ProjectTypeName on each read and not serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaProjectSpecificType ProjectType => BestmixFormulaProjectSpecificType.GetByName(ProjectTypeName);

        /// <summary>
        /// Asks BestmixFormulaProjectSpecificType whether the stored type name is a batch project
        /// type.
        /// </summary>
        [JsonIgnore]
        public bool IsBatchProject => BestmixFormulaProjectSpecificType.IsBatchProjectType(ProjectTypeName);

        /// <summary>
        /// Computed from ProjectTypeName in the same way as IsBatchProject, but for multi-site
        /// types.
        /// </summary>
        [JsonIgnore]
        public bool IsMultiSite => BestmixFormulaProjectSpecificType.IsMultiSiteType(ProjectTypeName);

        /// <summary>
        /// Computed from ProjectTypeName for multi-dimension types.
        /// </summary>
        [JsonIgnore]
        public bool IsMultiDimension => BestmixFormulaProjectSpecificType.IsMultiDimensionType(ProjectTypeName);

        #endregion

        #region SiteId

        /// <summary>
        /// Optional site id. Its setter notifies Site first.
        /// </summary>
        private int? _siteId;

        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int? SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        #region Site

        /// <summary>
        /// Resolves SiteId to a ListSite on each read. It is separate from AnalysisSite.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        #endregion

        #endregion

        #region ListsSourceName

        /// <summary>
        /// Its setter notifies MultiDimensionListSorceName as well, because that label is read
        /// through ListsSource.
        /// </summary>
        private string _listsSourceName;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseListsFrom))]
        [EnumNameField(nameof(ListsSource))]
        public string ListsSourceName
        {
            get { return _listsSourceName; }
            set
            {
                if (string.Equals(_listsSourceName, value, StringComparison.OrdinalIgnoreCase)) return;
                _listsSourceName = value;
                NotifyOfPropertyChange(nameof(ListsSource));
                NotifyOfPropertyChange(nameof(MultiDimensionListSorceName));
                NotifyOfPropertyChange(nameof(ListsSourceName));
            }
        }

        /// <summary>
        /// Uses the generic NorrorelEnum.GetByName instead of a type-specific GetByName.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_UseListsFrom))]
        [JsonIgnore]
        public BestmixMultiblendListsSource ListsSource => NorrorelEnum.GetByName<BestmixMultiblendListsSource>(ListsSourceName);

        #endregion

        #region DimensionId

        /// <summary>
        /// Optional dimension id. It is not linked to RecipeProjectDimension anywhere in this
        /// class.
        /// </summary>
        private int? _dimensionId;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Dimension))]
        public int? DimensionId
        {
            get { return _dimensionId; }
            set
            {
                if (_dimensionId == value) return;
                _dimensionId = value;
                NotifyOfPropertyChange(nameof(Dimension));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        #region Dimension

        /// <summary>
        /// Looked up from DimensionId on every read.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Dimension))]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        #endregion

        #endregion

        #region DimensionSelections

        /// <summary>
        /// Persisted selection collection. Replacing it notifies only itself, and item edits are
        /// not reported here.
        /// </summary>
        private BlockingEntityIdWithSequenceCollection _dimensionSelections;

        [DatabaseField]
        [RefMapId(149)]
        public BlockingEntityIdWithSequenceCollection DimensionSelections
        {
            get { return _dimensionSelections; }
            set
            {
                if (Equals(_dimensionSelections, value)) return;
                _dimensionSelections = value;
                NotifyOfPropertyChange(nameof(DimensionSelections));
            }
        }

        #endregion
        #region MultiDimensionListSorceName

        /// <summary>
        /// Reads the plural token of ListsSource without a null check. A read therefore relies on
        /// ListsSourceName resolving to a value. The misspelled name is used as it stands.
        /// </summary>
        [JsonIgnore]
        public string MultiDimensionListSorceName => ListsSource.TranslateTokenPlural.TokenTranslatedValue;

        #endregion

        #region OnlySaveDimensionChanges

        /// <summary>
        /// Persisted flag. Nothing in this class reads it.
        /// </summary>
        private bool _onlySaveDimensionChanges;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_OnlySaveDimensionChanges))]
        public bool OnlySaveDimensionChanges
        {
            get { return _onlySaveDimensionChanges; }
            set
            {
                if (_onlySaveDimensionChanges == value) return;
                _onlySaveDimensionChanges = value;
                NotifyOfPropertyChange(nameof(OnlySaveDimensionChanges));
            }
        }

        #endregion


        #region CalculateWithBinAllocation

        /// <summary>
        /// Persisted flag. It does not change MinimumAmountForBinAllocation.
        /// </summary>
        private bool _calculateWithBinAllocation;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithBinAllocation))]
        public bool CalculateWithBinAllocation
        {
            get { return _calculateWithBinAllocation; }
            set
            {
                if (_calculateWithBinAllocation == value) return;
                _calculateWithBinAllocation = value;
                NotifyOfPropertyChange(nameof(CalculateWithBinAllocation));
            }
        }

        #endregion


        #region CompareWithPreviousSolution

        /// <summary>
        /// Persisted flag with no dependent properties here.
        /// </summary>
        private bool _compareWithPreviousSolution;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompareWithPreviousSolution))]
        public bool CompareWithPreviousSolution
        {
            get { return _compareWithPreviousSolution; }
            set
            {
                if (_compareWithPreviousSolution == value) return;
                _compareWithPreviousSolution = value;
                NotifyOfPropertyChange(nameof(CompareWithPreviousSolution));
            }
        }

        #endregion


        #region MinimumAmountForBinAllocation

        /// <summary>
        /// Optional threshold. Null stays null, and == comparison makes null to null a no-op.
        /// </summary>
        private double? _minimumAmountForBinAllocation;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MinimumAmountForBinAllocation))]
        public double? MinimumAmountForBinAllocation
        {
            get { return _minimumAmountForBinAllocation; }
            set
            {
                if (_minimumAmountForBinAllocation == value) return;
                _minimumAmountForBinAllocation = value;
                NotifyOfPropertyChange(nameof(MinimumAmountForBinAllocation));
            }
        }

        #region Visual

        /// <summary>
        /// Separate backing field that is not synchronized with _minimumAmountForBinAllocation.
        /// </summary>
        private double? _visualMinimumAmountForBinAllocation;


        /// <summary>
        /// Has neither a DatabaseField nor a FieldToken attribute. Changing it leaves
        /// MinimumAmountForBinAllocation unchanged.
        /// </summary>
        public double? VisualMinimumAmountForBinAllocation
        {
            get { return _visualMinimumAmountForBinAllocation; }
            set
            {
                if (_visualMinimumAmountForBinAllocation == value) return;
                _visualMinimumAmountForBinAllocation = value;
                NotifyOfPropertyChange(nameof(VisualMinimumAmountForBinAllocation));
            }
        }

        #endregion

        #endregion


        #region ShowAlternativeSolutions

        /// <summary>
        /// Persisted flag. Its setter notifies only itself.
        /// </summary>
        private bool _showAlternativeSolutions;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ShowAlternativeSolutions))]
        public bool ShowAlternativeSolutions
        {
            get { return _showAlternativeSolutions; }
            set
            {
                if (_showAlternativeSolutions == value) return;
                _showAlternativeSolutions = value;
                NotifyOfPropertyChange(nameof(ShowAlternativeSolutions));
            }
        }

        #endregion



        #region ApplySwingConstraintsSettingName

        /// <summary>
        /// Persisted enum name. ApplySwingConstraintsSetting, further down, resolves it to a typed
        /// value.
        /// </summary>
        private string _applySwingConstraintsSettingName;

        [DatabaseField]
        [EnumNameField(nameof(ApplySwingConstraintsSetting))]
        [FieldToken(nameof(BestmixToken.Field_ApplySwingConstraints))]
        public string ApplySwingConstraintsSettingName
        {
            get { return _applySwingConstraintsSettingName; }
            set
            {
                // A change that only alters letter case is ignored by the case-insensitive
                // comparison.
                if (string.Equals(_applySwingConstraintsSettingName, value, StringComparison.OrdinalIgnoreCase)) return;
                _applySwingConstraintsSettingName = value;
                NotifyOfPropertyChange(nameof(ApplySwingConstraintsSetting));
                NotifyOfPropertyChange(nameof(ApplySwingConstraintsSettingName));
            }
        }

        #endregion

        #region AutoLoadConstraintsBeforeOptimization

        /// <summary>
        /// Persisted flag. This class itself never loads any constraints.
        /// </summary>
        private bool _autoLoadConstraintsBeforeOptimization;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_AutoLoadConstraintsBeforeOptimization))]
        public bool AutoLoadConstraintsBeforeOptimization
        {
            get { return _autoLoadConstraintsBeforeOptimization; }
            set
            {
                if (_autoLoadConstraintsBeforeOptimization == value) return;
                _autoLoadConstraintsBeforeOptimization = value;
                NotifyOfPropertyChange(nameof(AutoLoadConstraintsBeforeOptimization));
            }
        }
        #endregion
        #region EnforceSavingBeforePostProcessing
        /// <summary>
        /// Persisted flag. Nothing in this class enforces saving.
        /// </summary>
        private bool _enforceSavingBeforePostProcessing;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_EnforceSavingBeforePostProcessing))]
        public bool EnforceSavingBeforePostProcessing
        {
            get { return _enforceSavingBeforePostProcessing; }
            set
            {
                if (_enforceSavingBeforePostProcessing == value) return;
                _enforceSavingBeforePostProcessing = value;
                NotifyOfPropertyChange(nameof(EnforceSavingBeforePostProcessing));
            }
        }
        #endregion
        #region ApplySwingConstraintsSetting

        /// <summary>
        /// Resolved from ApplySwingConstraintsSettingName on each read and not serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixApplySwingConstraintsSetting ApplySwingConstraintsSetting => BestmixApplySwingConstraintsSetting.GetByName(ApplySwingConstraintsSettingName);
        #endregion
        #region CalculateWithSwingConstraints

        /// <summary>
        /// Persisted flag. It is independent of ApplySwingConstraintsSettingName.
        /// </summary>
        private bool _calculateWithSwingConstraints;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithSwingConstraints))]
        public bool CalculateWithSwingConstraints
        {
            get { return _calculateWithSwingConstraints; }
            set
            {
                if (_calculateWithSwingConstraints == value) return;
                _calculateWithSwingConstraints = value;
                NotifyOfPropertyChange(nameof(CalculateWithSwingConstraints));
            }
        }

        #endregion



        #region Production factor

        /// <summary>
        /// Non-nullable, so it starts at 0. Because of the == comparison, assigning NaN always
        /// notifies, since NaN never equals itself.
        /// </summary>
        private double _productionFactor;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ProductionFactor))]
        public double ProductionFactor
        {
            get { return _productionFactor; }
            set
            {
                if (_productionFactor == value) return;
                _productionFactor = value;
                NotifyOfPropertyChange(nameof(ProductionFactor));
            }
        }

        #region VisualProductionFactor

        /// <summary>
        /// Nullable, unlike ProductionFactor, and has no DatabaseField attribute. Nothing here
        /// copies values between the two.
        /// </summary>
        private double? _visualProductionFactor;

        [FieldToken(nameof(BestmixToken.Field_ProductionFactor))]
        public double? VisualProductionFactor
        {
            get { return _visualProductionFactor; }
            set
            {
                if (_visualProductionFactor == value) return;
                _visualProductionFactor = value;
                NotifyOfPropertyChange(nameof(VisualProductionFactor));
            }
        }

        #endregion

        #endregion
    }
}
