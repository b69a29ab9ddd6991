/*
 * Holds the stored settings of a recipe project template as change-notifying properties on top of
 * FormulaProjectTemplate. Each stored value lives in a private field. Its setter returns early
 * when the new value equals the old one; otherwise it writes the field and calls
 * NotifyOfPropertyChange for the property and for the properties in this class that are computed
 * from it. Computed properties read those fields again on each get: list references are looked up
 * from an Id through GetListObject, enumerated values are resolved from a stored name through
 * GetByName, and keys are built from Code or FolderId. The computed members carry JsonIgnore, so
 * Newtonsoft.Json skips them and leaves only the underlying Ids and names to serialize.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Sealed, so the overrides of FolderId, DomainKey, SecurityKey, ForDomainType and
    /// RelatedDomainType made here are final for this type; both domain-type overrides return
    /// BestmixDomainType.RecipeProject.
    /// </summary>
    public sealed class RecipeProjectTemplate : FormulaProjectTemplate, IHasMinimumForecast, IHasProjectType, IHasUseBinAllocation
    {
        #region Local variables
        /// <summary>
        /// Nullable Id fields for referenced lists start as null, and that null is passed as is to
        /// GetListObject by the matching reference property.
        /// </summary>
        private int? _forecastListId;
        /// <summary>
        /// Most switches are bool? so that null stays distinct from false: lifted == treats null ==
        /// null as true but null == false as false, so moving from null to false counts as a change
        /// and notifies.
        /// </summary>
        private bool? _compareWithProduction;
        /// <summary>
        /// _compareAnalysis and _saveAveragePrices are plain bool and start as false, unlike the
        /// nullable switches, which start as null.
        /// </summary>
        private bool _compareAnalysis;
        private bool? _applyTransfer;
        private bool? _applyStock;
        private bool? _applyContractStock;
        private bool? _applyContract;
        private bool _saveAveragePrices;
        private int? _averagePriceListId;
        private int? _stocklistId;
        private int? _stockPriceListId;
        private int? _contractStocklistId;
        private int? _contractStockPriceListId;
        private int? _transferPriceListId;
        private bool? _useLocalIntegerRestrictions;
        private bool? _useLocalLowerUpperLimits;
        private bool? _executeSingleBlendOptimization;
        /// <summary>
        /// Solver options are kept as one opaque string; this class only stores it and compares it
        /// ordinally.
        /// </summary>
        private string _optimizationSolverOptions;
        private bool? _usePriorityRule;
        private bool? _calculateSensitivity;
        /// <summary>
        /// _minimumForecast backs the stored value; _visualMinimumForecast is a separate field that
        /// no code here keeps in step with it.
        /// </summary>
        private double? _minimumForecast;
        private double? _visualMinimumForecast;
        /// <summary>
        /// String names that back enumerated properties; each enum property resolves its name again
        /// on every read, so only the name needs storing.
        /// </summary>
        private string _minimumForecastActionName;
        private string _projectTypeName;
        private string _listsSourceName;
        private int? _dimensionId;
        private bool? _onlySaveDimensionChanges;
        private bool? _applyBinAllocation;
        private double? _minimumAmountForBinAllocation;
        private double? _visualMinimumAmountForBinAllocation;
        private bool? _showAlternativeSolutions;
        private string _applySwingConstraintsSettingName;
        /// <summary>
        /// Set in the constructor, so a new instance holds a collection here until a caller assigns
        /// another value, null included.
        /// </summary>
        private ReportDefinitionSelectionValueCollection _recipeItemReportDefinitionSelections;
        private bool? _compareWithPreviousSolution;
        private int? _multiblendRecipeEquationId;
        /// <summary>
        /// The only field with an initializer: a new template resolves BatchWeightSource from the
        /// name "Recipe", while the other enum names start as null.
        /// </summary>
        private string _batchWeightSourceName = "Recipe";
        private bool? _autoLoadConstraintsBeforeOptimization;
        private bool? _enforceSavingBeforePostProcessing;
        #endregion

        ///<summary>Create instance of RecipeProjectTemplate</summary>
        public RecipeProjectTemplate()
        {
            // Base initialization runs first. The collection is then assigned through its property
            // setter, and because the field is still null and the new instance is not, that
            // assignment counts as a change and notifies RecipeItemReportDefinitionSelections.
            InitializeFormulaProjectTemplate();
            RecipeItemReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();
        }

        #region Key properties
        /// <summary>Returns the domain key for this item.</summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>Returns the security key for this item.</summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>Link to the folder that this object belongs to.</summary>
        [DatabaseField]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        [Browsable(false)]
        public override int FolderId
        {
            // Reads and writes go to the base storage; this override only adds the SecurityKey
            // notification, because SecurityKey is built from FolderId through CreateSecurityKey.
            get
            {
                return base.FolderId;
            }

            // Nothing in this setter enforces the ReadOnlyForExistingEntity or RequiredField
            // attributes on the property.
            set
            {
                // Comparing against the getter skips both the write and the SecurityKey
                // notification when the folder is unchanged; for example, assigning 7 when
                // FolderId is already 7 does nothing.
                if (FolderId == value)
                {
                    return;
                }

                // The base setter runs before the notification, so a listener that reads
                // SecurityKey on notification sees the key for the new folder; this setter raises
                // no FolderId notification of its own.
                base.FolderId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                return;
            }
        }

        /// <summary>Returns the enumerated domain type.</summary>
        [JsonIgnore]
        public override NorrorelDomainType ForDomainType => BestmixDomainType.RecipeProject;
        #endregion

        #region For Database
        /// <summary>Stored Id of the Forecast List that this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_ForecastList")]
        [ProtectedField]
        public int? ForecastListId
        {
            // The Id is the stored form, and ForecastList is derived from it on each read.
            get
            {
                return _forecastListId;
            }

            set
            {
                // int? equality treats two nulls as equal, so clearing an Id that is already empty
                // does nothing, while null to 5 or 5 to 6 goes on to write and notify.
                if (_forecastListId == value)
                {
                    return;
                }

                _forecastListId = value;
                // ForecastList is notified before ForecastListId; both read only the new field
                // value, so a listener gets the same result in either order.
                NotifyOfPropertyChange(nameof(ForecastList));
                NotifyOfPropertyChange(nameof(ForecastListId));
                return;
            }
        }

        /// <summary>Reference to the Forecast List that this item is associated with.</summary>
        [JsonIgnore]
        public ListForecastList ForecastList
        {
            get
            {
                // Looked up on every get with no cache in this class, so the next read after
                // ForecastListId changes already uses the new Id; every list lookup in this class
                // passes true as the second argument.
                return GetListObject<ListForecastList>(ForecastListId, true);
            }
        }

        ///<summary>Stored property CompareWithProduction</summary>
        [DatabaseField]
        [FieldToken("Field_CompareWithProduction")]
        public bool? CompareWithProduction
        {
            // A plain stored switch with no derived properties, so the setter notifies only its
            // own name.
            get
            {
                return _compareWithProduction;
            }

            set
            {
                if (_compareWithProduction == value)
                {
                    return;
                }

                _compareWithProduction = value;
                NotifyOfPropertyChange(nameof(CompareWithProduction));
                return;
            }
        }

        ///<summary>Stored property CompareAnalysis</summary>
        [DatabaseField]
        [FieldToken("Field_CompareAnalysis")]
        public bool CompareAnalysis
        {
            // Non-nullable, so it has no unset state; a new template starts with false.
            get
            {
                return _compareAnalysis;
            }

            set
            {
                if (_compareAnalysis == value)
                {
                    return;
                }

                _compareAnalysis = value;
                NotifyOfPropertyChange(nameof(CompareAnalysis));
                return;
            }
        }

        ///<summary>Stored property ApplyTransfer</summary>
        [DatabaseField]
        [FieldToken("Field_ApplyTransfer")]
        [AlwaysAvailableField]
        public bool? ApplyTransfer
        {
            // Carries AlwaysAvailableField, unlike the other apply switches; its accessor logic is
            // the same as theirs.
            get
            {
                return _applyTransfer;
            }

            set
            {
                // Example: starting from null, assigning true notifies once, and assigning true
                // again stops at this check.
                if (_applyTransfer == value)
                {
                    return;
                }

                _applyTransfer = value;
                NotifyOfPropertyChange(nameof(ApplyTransfer));
                return;
            }
        }

        ///<summary>Stored property ApplyStock</summary>
        [DatabaseField]
        [FieldToken("Field_ApplyStock")]
        public bool? ApplyStock
        {
            // Stored apart from StocklistId and StockPricelistId; setting this switch neither
            // changes nor notifies them.
            get
            {
                return _applyStock;
            }

            set
            {
                if (_applyStock == value)
                {
                    return;
                }

                _applyStock = value;
                NotifyOfPropertyChange(nameof(ApplyStock));
                return;
            }
        }

        ///<summary>Stored property ApplyContractStock</summary>
        [DatabaseField]
        [FieldToken("Field_ApplyContractStock")]
        public bool? ApplyContractStock
        {
            // Independent of ContractStocklistId and ContractStockPricelistId in this class; each
            // is stored and notified on its own.
            get
            {
                return _applyContractStock;
            }

            set
            {
                if (_applyContractStock == value)
                {
                    return;
                }

                _applyContractStock = value;
                NotifyOfPropertyChange(nameof(ApplyContractStock));
                return;
            }
        }

        ///<summary>Stored property ApplyContract</summary>
        [DatabaseField]
        [FieldToken("Field_ApplyContract")]
        public bool? ApplyContract
        {
            // No list Id in this class is tied to this switch; it notifies only itself.
            get
            {
                return _applyContract;
            }

            set
            {
                if (_applyContract == value)
                {
                    return;
                }

                _applyContract = value;
                NotifyOfPropertyChange(nameof(ApplyContract));
                return;
            }
        }

        ///<summary>Save the currently valid prices as a new average pricelist after optimization</summary>
        [DatabaseField]
        [FieldToken("Field_SaveAveragePrices")]
        public bool SaveAveragePrices
        {
            // Not linked to AveragePriceListId here: turning this on leaves the Id as it was, null
            // included.
            get
            {
                return _saveAveragePrices;
            }

            set
            {
                if (_saveAveragePrices == value)
                {
                    return;
                }

                _saveAveragePrices = value;
                NotifyOfPropertyChange(nameof(SaveAveragePrices));
                return;
            }
        }

        /// <summary>Stored Id of the Pricelist that is used to store the average prices</summary>
        [DatabaseField]
        [FieldToken("Field_AveragePricelist")]
        [ProtectedField]
        public int? AveragePriceListId
        {
            // The Id side of the pair with AveragePriceList; the setter notifies both names, so
            // listeners of either one hear of a change.
            get
            {
                return _averagePriceListId;
            }

            set
            {
                // Uses the same null-aware int? comparison as the other Id setters.
                if (_averagePriceListId == value)
                {
                    return;
                }

                _averagePriceListId = value;
                NotifyOfPropertyChange(nameof(AveragePriceList));
                NotifyOfPropertyChange(nameof(AveragePriceListId));
                return;
            }
        }

        /// <summary>Reference to the Pricelist that is used to store the average prices</summary>
        [JsonIgnore]
        [FieldToken("Field_AveragePricelist")]
        public ListIngredientPricelist AveragePriceList
        {
            get
            {
                // Resolved as a ListIngredientPricelist, the same list type used for the stock,
                // contract stock and transfer price lists.
                return GetListObject<ListIngredientPricelist>(AveragePriceListId, true);
            }
        }

        /// <summary>Stored Id of the Stocklist that this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_StockList")]
        [ProtectedField]
        public int? StocklistId
        {
            // StocklistId and ContractStocklistId both resolve to ListStocklist but are stored and
            // notified separately.
            get
            {
                return _stocklistId;
            }

            set
            {
                if (_stocklistId == value)
                {
                    return;
                }

                _stocklistId = value;
                NotifyOfPropertyChange(nameof(Stocklist));
                NotifyOfPropertyChange(nameof(StocklistId));
                return;
            }
        }

        /// <summary>Reference to the Stocklist that this item is associated with.</summary>
        [JsonIgnore]
        [FieldToken("Field_StockList")]
        public ListStocklist Stocklist
        {
            get
            {
                // Returns whatever GetListObject gives for the current StocklistId, including when
                // that Id is null.
                return GetListObject<ListStocklist>(StocklistId, true);
            }
        }

        /// <summary>Stored Id of the Stocklist Pricelist that this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_StockPricelist")]
        [ProtectedField]
        public int? StockPricelistId
        {
            // Backed by _stockPriceListId; the setter notifies StockPricelist, which reads this
            // Id, before notifying the Id itself.
            get
            {
                return _stockPriceListId;
            }

            set
            {
                if (_stockPriceListId == value)
                {
                    return;
                }

                _stockPriceListId = value;
                NotifyOfPropertyChange(nameof(StockPricelist));
                NotifyOfPropertyChange(nameof(StockPricelistId));
                return;
            }
        }

        /// <summary>Reference to the Stocklist Pricelist that this item is associated with.</summary>
        [JsonIgnore]
        [FieldToken("Field_StockPricelist")]
        public ListIngredientPricelist StockPricelist
        {
            get
            {
                return GetListObject<ListIngredientPricelist>(StockPricelistId, true);
            }
        }

        /// <summary>Stored Id of the Stocklist that this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_ContractStockList")]
        [ProtectedField]
        public int? ContractStocklistId
        {
            // Same pattern as StocklistId: the Id is stored and the list reference is computed
            // from it.
            get
            {
                return _contractStocklistId;
            }

            set
            {
                if (_contractStocklistId == value)
                {
                    return;
                }

                _contractStocklistId = value;
                NotifyOfPropertyChange(nameof(ContractStocklist));
                NotifyOfPropertyChange(nameof(ContractStocklistId));
                return;
            }
        }

        /// <summary>Reference to the Stocklist that this item is associated with.</summary>
        [JsonIgnore]
        [FieldToken("Field_ContractStockList")]
        public ListStocklist ContractStocklist
        {
            get
            {
                // Looked up from ContractStocklistId on each read, with the same list type as
                // Stocklist.
                return GetListObject<ListStocklist>(ContractStocklistId, true);
            }
        }

        /// <summary>Stored Id of the Stocklist Pricelist that this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_ContractStockPricelist")]
        [ProtectedField]
        public int? ContractStockPricelistId
        {
            // Backed by _contractStockPriceListId; the setter notifies ContractStockPricelist
            // before its own name.
            get
            {
                return _contractStockPriceListId;
            }

            set
            {
                if (_contractStockPriceListId == value)
                {
                    return;
                }

                _contractStockPriceListId = value;
                NotifyOfPropertyChange(nameof(ContractStockPricelist));
                NotifyOfPropertyChange(nameof(ContractStockPricelistId));
                return;
            }
        }

        /// <summary>Reference to the Stocklist Pricelist that this item is associated with.</summary>
        [JsonIgnore]
        [FieldToken("Field_ContractStockPricelist")]
        public ListIngredientPricelist ContractStockPricelist
        {
            get
            {
                return GetListObject<ListIngredientPricelist>(ContractStockPricelistId, true);
            }
        }

        /// <summary>Stored Id of the Pricelist that is used to store the Transfer prices</summary>
        [DatabaseField]
        [FieldToken("Field_TransferPricelist")]
        [ProtectedField]
        public int? TransferPricelistId
        {
            // Pairs with TransferPricelist; ApplyTransfer is a separate switch that this setter
            // does not touch.
            get
            {
                return _transferPriceListId;
            }

            set
            {
                if (_transferPriceListId == value)
                {
                    return;
                }

                _transferPriceListId = value;
                NotifyOfPropertyChange(nameof(TransferPricelist));
                NotifyOfPropertyChange(nameof(TransferPricelistId));
                return;
            }
        }

        /// <summary>Reference to the Pricelist that is used to store the Transfer prices</summary>
        [JsonIgnore]
        [FieldToken("Field_StockPricelist")]
        public ListIngredientPricelist TransferPricelist
        {
            get
            {
                // Resolved through the same lookup as the other price lists, with
                // TransferPricelistId as the key.
                return GetListObject<ListIngredientPricelist>(TransferPricelistId, true);
            }
        }

        /// <summary>Use the integer flag for the ingredient in the formula when optimizing this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_UseLocalIntegerRestrictions")]
        public bool? UseLocalIntegerRestrictions
        {
            // Three states: null, false and true are distinct values, and each transition between
            // them writes the field and notifies.
            get
            {
                return _useLocalIntegerRestrictions;
            }

            set
            {
                if (_useLocalIntegerRestrictions == value)
                {
                    return;
                }

                _useLocalIntegerRestrictions = value;
                NotifyOfPropertyChange(nameof(UseLocalIntegerRestrictions));
                return;
            }
        }

        /// <summary>Use the lower and upper limits for the ingredient in the formula when optimizing this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_UseLocalLowerUpperLimits")]
        public bool? UseLocalLowerUpperLimits
        {
            // Stored apart from UseLocalIntegerRestrictions; each of these flags notifies only its
            // own name.
            get
            {
                return _useLocalLowerUpperLimits;
            }

            set
            {
                if (_useLocalLowerUpperLimits == value)
                {
                    return;
                }

                _useLocalLowerUpperLimits = value;
                NotifyOfPropertyChange(nameof(UseLocalLowerUpperLimits));
                return;
            }
        }

        /// <summary>Execute single blend optimizations for all rows when optimizing a multiblend run</summary>
        [DatabaseField]
        [FieldToken("Field_ExecuteSingleblendOptimization")]
        public bool? ExecuteSingleBlendOptimization
        {
            // No code in this class ties this switch to ListsSource or MultiblendRecipeEquationId.
            get
            {
                return _executeSingleBlendOptimization;
            }

            set
            {
                if (_executeSingleBlendOptimization == value)
                {
                    return;
                }

                _executeSingleBlendOptimization = value;
                NotifyOfPropertyChange(nameof(ExecuteSingleBlendOptimization));
                return;
            }
        }

        /// <summary>The Optimization solver options to apply when optimizing this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_OptimizationSolverOptions")]
        public string OptimizationSolverOptions
        {
            // Free text; nothing here parses or validates it.
            get
            {
                return _optimizationSolverOptions;
            }

            set
            {
                // String == compares ordinally and case-sensitively, so changing only the case,
                // for example "x" to "X", counts as a change and notifies.
                if (_optimizationSolverOptions == value)
                {
                    return;
                }

                _optimizationSolverOptions = value;
                NotifyOfPropertyChange(nameof(OptimizationSolverOptions));
                return;
            }
        }

        /// <summary>Apply the priority rule when optimizing this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_UsePriorityRule")]
        public bool? UsePriorityRule
        {
            // A stored three-state switch with no derived properties.
            get
            {
                return _usePriorityRule;
            }

            set
            {
                if (_usePriorityRule == value)
                {
                    return;
                }

                _usePriorityRule = value;
                NotifyOfPropertyChange(nameof(UsePriorityRule));
                return;
            }
        }

        /// <summary>Calculate sensitivity after optimization this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_CalculateSensitivity")]
        public bool? CalculateSensitivity
        {
            // A stored three-state switch; the setter notifies only CalculateSensitivity.
            get
            {
                return _calculateSensitivity;
            }

            set
            {
                if (_calculateSensitivity == value)
                {
                    return;
                }

                _calculateSensitivity = value;
                NotifyOfPropertyChange(nameof(CalculateSensitivity));
                return;
            }
        }

        /// <summary>The minimum quantity for each item if optimized</summary>
        [DatabaseField]
        [FieldToken("Field_MinimumForecast")]
        public double? MinimumForecast
        {
            // The stored quantity; VisualMinimumForecast is a separate value and is not updated
            // from here.
            get
            {
                return _minimumForecast;
            }

            set
            {
                // Nullable.Equals compares through double.Equals, so two NaNs match and assigning
                // NaN twice notifies once, where == would find NaN unequal and notify every time;
                // 0.0 and -0.0 also match, as do two nulls.
                if (Nullable.Equals(_minimumForecast, value))
                {
                    return;
                }

                _minimumForecast = value;
                NotifyOfPropertyChange(nameof(MinimumForecast));
                return;
            }
        }

        /// <summary>The minimum quantity for each item if optimized</summary>
        [FieldToken("Field_MinimumForecast")]
        public double? VisualMinimumForecast
        {
            // Has a FieldToken but no DatabaseField, so it is not marked as stored; its value
            // lives only in _visualMinimumForecast.
            get
            {
                return _visualMinimumForecast;
            }

            set
            {
                // Uses the same NaN- and null-aware comparison as MinimumForecast; for example,
                // changing 0.0 to -0.0 counts as no change.
                if (Nullable.Equals(_visualMinimumForecast, value))
                {
                    return;
                }

                _visualMinimumForecast = value;
                NotifyOfPropertyChange(nameof(VisualMinimumForecast));
                return;
            }
        }

        /// <summary>Action to perform if the minimum forecast operation fails</summary>
        [DatabaseField]
        [FieldToken("Field_MinimumForecastAction")]
        [EnumNameField(nameof(MinimumForecastAction))]
        public string MinimumForecastActionName
        {
            // The stored name; EnumNameField links it to MinimumForecastAction, which is resolved
            // from this name.
            get
            {
                return _minimumForecastActionName;
            }

            set
            {
                if (_minimumForecastActionName == value)
                {
                    return;
                }

                // Notifies the enum first and then the name; both are computed from the field on
                // their next read.
                _minimumForecastActionName = value;
                NotifyOfPropertyChange(nameof(MinimumForecastAction));
                NotifyOfPropertyChange(nameof(MinimumForecastActionName));
                return;
            }
        }

        /// <summary>The enumerated value of the Minimum Forecast Action</summary>
        [JsonIgnore]
        [FieldToken("Field_MinimumForecastAction")]
        public BestmixMinimumForecastActionType MinimumForecastAction
        {
            get
            {
                // Resolved by name on every get; what comes back for a null or unknown name is
                // decided by BestmixMinimumForecastActionType.GetByName.
                return BestmixMinimumForecastActionType.GetByName(MinimumForecastActionName);
            }
        }

        /// <summary>The Project Type of this RecipeProjectTemplate</summary>
        [DatabaseField]
        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        [EnumNameField(nameof(ProjectType))]
        public string ProjectTypeName
        {
            // The setter does no check of its own for the RequiredField or
            // ReadOnlyForExistingEntity attributes; it only compares and assigns.
            get
            {
                return _projectTypeName;
            }

            set
            {
                if (_projectTypeName == value)
                {
                    return;
                }

                // Notifies ProjectType, which is derived from this name, before notifying the name
                // itself.
                _projectTypeName = value;
                NotifyOfPropertyChange(nameof(ProjectType));
                NotifyOfPropertyChange(nameof(ProjectTypeName));
                return;
            }
        }

        /// <summary>The enumerated value of ProjectTypeName</summary>
        [JsonIgnore]
        public BestmixFormulaProjectSpecificType ProjectType
        {
            get
            {
                // Resolved from ProjectTypeName on every get through
                // BestmixFormulaProjectSpecificType.GetByName.
                return BestmixFormulaProjectSpecificType.GetByName(ProjectTypeName);
            }
        }

        /// <summary>The domain type of the item this item can generate</summary>
        [JsonIgnore]
        public override NorrorelDomainType RelatedDomainType => BestmixDomainType.RecipeProject;

        /// <summary>The name of which list source to use when optimizing multiblend runs</summary>
        [DatabaseField]
        [FieldToken("Field_UseListsFrom")]
        [EnumNameField("ListsSource")]
        public string ListsSourceName
        {
            // The EnumNameField here names ListsSource by a string literal rather than nameof, so
            // renaming ListsSource also means changing this literal.
            get
            {
                return _listsSourceName;
            }

            set
            {
                if (_listsSourceName == value)
                {
                    return;
                }

                // Three notifications are raised: ListsSource is resolved from this name,
                // MultiDimensionListSorceName reads ListsSource, and the name itself changed.
                _listsSourceName = value;
                NotifyOfPropertyChange(nameof(ListsSource));
                NotifyOfPropertyChange(nameof(MultiDimensionListSorceName));
                NotifyOfPropertyChange(nameof(ListsSourceName));
                return;
            }
        }

        /// <summary>The enumerated value of Listssource</summary>
        [JsonIgnore]
        [FieldToken("Field_UsePricelistFrom")]
        public BestmixMultiblendListsSource ListsSource
        {
            get
            {
                // Uses the generic NorrorelEnum.GetByName, while the other enum properties here
                // call a static GetByName on their own type.
                return NorrorelEnum.GetByName<BestmixMultiblendListsSource>(ListsSourceName);
            }
        }

        /// <summary>Id of the Dimension this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_Dimension")]
        public int? DimensionId
        {
            // The stored Id; Dimension resolves it as a ListDimension through GetListObject.
            get
            {
                return _dimensionId;
            }

            set
            {
                if (_dimensionId == value)
                {
                    return;
                }

                _dimensionId = value;
                NotifyOfPropertyChange(nameof(Dimension));
                NotifyOfPropertyChange(nameof(DimensionId));
                return;
            }
        }

        /// <summary>Reference to the Dimension this item is associated with.</summary>
        [JsonIgnore]
        [FieldToken("Field_Dimension")]
        public ListDimension Dimension
        {
            get
            {
                return GetListObject<ListDimension>(DimensionId, true);
            }
        }

        /// <summary>The translated text for the multiblend list source</summary>
        [JsonIgnore]
        public string MultiDimensionListSorceName
        {
            // Translated plural display text for the current ListsSource, fetched on every read;
            // it has no field and is refreshed for listeners only by the ListsSourceName setter.
            get
            {
                return ListsSource.TranslateTokenPlural.TokenTranslatedValue;
            }
        }

        /// <summary>Only save weighting factors and constraint groups if they are changed when optimizing this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_OnlySaveDimensionChanges")]
        public bool? OnlySaveDimensionChanges
        {
            // A stored switch with no derived properties; the setter notifies only its own name.
            get
            {
                return _onlySaveDimensionChanges;
            }

            set
            {
                if (_onlySaveDimensionChanges == value)
                {
                    return;
                }

                _onlySaveDimensionChanges = value;
                NotifyOfPropertyChange(nameof(OnlySaveDimensionChanges));
                return;
            }
        }

        /// <summary>Apply the bin allocation for this recipe</summary>
        [DatabaseField]
        [FieldToken("Field_ApplyBinAllocation")]
        public bool? ApplyBinAllocation
        {
            // Stored independently of MinimumAmountForBinAllocation; no code here ties the amount
            // to this switch.
            get
            {
                return _applyBinAllocation;
            }

            set
            {
                if (_applyBinAllocation == value)
                {
                    return;
                }

                _applyBinAllocation = value;
                NotifyOfPropertyChange(nameof(ApplyBinAllocation));
                return;
            }
        }

        /// <summary>The minimum amount for bin allocation</summary>
        [DatabaseField]
        [FieldToken("Field_MinimumAmountForBinAllocation")]
        public double? MinimumAmountForBinAllocation
        {
            // Uses the same Nullable.Equals comparison as MinimumForecast; there is no range
            // check, so a negative amount is stored as given.
            get
            {
                return _minimumAmountForBinAllocation;
            }

            set
            {
                if (Nullable.Equals(_minimumAmountForBinAllocation, value))
                {
                    return;
                }

                _minimumAmountForBinAllocation = value;
                NotifyOfPropertyChange(nameof(MinimumAmountForBinAllocation));
                return;
            }
        }

        /// <summary>The minimum amount for bin allocation</summary>
        public double? VisualMinimumAmountForBinAllocation
        {
            // Carries neither DatabaseField nor FieldToken; it is a separate value and is not kept
            // in step with MinimumAmountForBinAllocation.
            get
            {
                return _visualMinimumAmountForBinAllocation;
            }

            set
            {
                if (Nullable.Equals(_visualMinimumAmountForBinAllocation, value))
                {
                    return;
                }

                _visualMinimumAmountForBinAllocation = value;
                NotifyOfPropertyChange(nameof(VisualMinimumAmountForBinAllocation));
                return;
            }
        }

        /// <summary>Show alternative solutions for multiblend runs</summary>
        [DatabaseField]
        [FieldToken("Field_ShowAlternativeSolutions")]
        public bool? ShowAlternativeSolutions
        {
            // A stored three-state switch; the setter notifies only ShowAlternativeSolutions.
            get
            {
                return _showAlternativeSolutions;
            }

            set
            {
                if (_showAlternativeSolutions == value)
                {
                    return;
                }

                _showAlternativeSolutions = value;
                NotifyOfPropertyChange(nameof(ShowAlternativeSolutions));
                return;
            }
        }

        /// <summary>The Apply Swing constraints settings name</summary>
        [DatabaseField]
        [FieldToken("Field_ApplySwingConstraints")]
        [EnumNameField(nameof(ApplySwingConstraintsSetting))]
        public string ApplySwingConstraintsSettingName
        {
            // The stored name; ApplySwingConstraintsSetting is resolved from it, and the setter
            // notifies both.
            get
            {
                return _applySwingConstraintsSettingName;
            }

            set
            {
                if (_applySwingConstraintsSettingName == value)
                {
                    return;
                }

                _applySwingConstraintsSettingName = value;
                NotifyOfPropertyChange(nameof(ApplySwingConstraintsSetting));
                NotifyOfPropertyChange(nameof(ApplySwingConstraintsSettingName));
                return;
            }
        }

        /// <summary>The Apply Swing constraints setting</summary>
        [JsonIgnore]
        public BestmixApplySwingConstraintsSetting ApplySwingConstraintsSetting
        {
            get
            {
                // Resolved from the stored name on every get through
                // BestmixApplySwingConstraintsSetting.GetByName.
                return BestmixApplySwingConstraintsSetting.GetByName(ApplySwingConstraintsSettingName);
            }
        }

        /// <summary>The selected reports for the recipe items</summary>
        [DatabaseField]
        [RefMapId(174)]
        public ReportDefinitionSelectionValueCollection RecipeItemReportDefinitionSelections
        {
            // Holds the collection instance itself, so adding or removing items inside it does not
            // go through this setter or raise its notification.
            get
            {
                return _recipeItemReportDefinitionSelections;
            }

            set
            {
                // Static object.Equals returns true for the same instance or for two nulls and
                // otherwise calls the collection's Equals, so reassigning the current instance
                // does nothing.
                if (Equals(_recipeItemReportDefinitionSelections, value))
                {
                    return;
                }

                _recipeItemReportDefinitionSelections = value;
                NotifyOfPropertyChange(nameof(RecipeItemReportDefinitionSelections));
                return;
            }
        }

        /// <summary>Compare the current result with the previous solution</summary>
        [DatabaseField]
        [FieldToken("Field_CompareWithPreviousSolution")]
        public bool? CompareWithPreviousSolution
        {
            // A stored three-state switch with no derived properties.
            get
            {
                return _compareWithPreviousSolution;
            }

            set
            {
                if (_compareWithPreviousSolution == value)
                {
                    return;
                }

                _compareWithPreviousSolution = value;
                NotifyOfPropertyChange(nameof(CompareWithPreviousSolution));
                return;
            }
        }

        /// <summary>Id of the Equation this item is associated with.</summary>
        [DatabaseField]
        [FieldToken("Field_Equation")]
        [ProtectedField]
        [AlwaysAvailableField]
        public int? MultiblendRecipeEquationId
        {
            // Stored as int? like the other Ids; MultiblendRecipeEquation is computed from it on
            // each read.
            get
            {
                return _multiblendRecipeEquationId;
            }

            set
            {
                if (_multiblendRecipeEquationId == value)
                {
                    return;
                }

                _multiblendRecipeEquationId = value;
                NotifyOfPropertyChange(nameof(MultiblendRecipeEquation));
                NotifyOfPropertyChange(nameof(MultiblendRecipeEquationId));
                return;
            }
        }

        /// <summary>Reference to the Equation this item is associated with.</summary>
        [JsonIgnore]
        public ListEquation MultiblendRecipeEquation
        {
            get
            {
                // Looked up as a ListEquation from MultiblendRecipeEquationId on every get.
                return GetListObject<ListEquation>(MultiblendRecipeEquationId, true);
            }
        }

        /// <summary>Name of the batch weight source</summary>
        [DatabaseField]
        [EnumNameField(nameof(BatchWeightSource))]
        [FieldToken("Field_UseBatchWeightFrom")]
        public string BatchWeightSourceName
        {
            // Returns "Recipe" from the field initializer until a caller assigns another name.
            get
            {
                return _batchWeightSourceName;
            }

            set
            {
                if (_batchWeightSourceName == value)
                {
                    return;
                }

                // Notifies BatchWeightSource before the name; both read the new field value.
                _batchWeightSourceName = value;
                NotifyOfPropertyChange(nameof(BatchWeightSource));
                NotifyOfPropertyChange(nameof(BatchWeightSourceName));
                return;
            }
        }

        /// <summary>The batch weight source to use when calculating formula batches</summary>
        [JsonIgnore]
        public BestmixBatchWeightSource BatchWeightSource
        {
            get
            {
                // Resolved by name on every get, so a new template resolves the name "Recipe"
                // through BestmixBatchWeightSource.GetByName.
                return BestmixBatchWeightSource.GetByName(BatchWeightSourceName);
            }
        }

        /// <summary>If true load the constraints automatically before optimization</summary>
        [DatabaseField]
        [FieldToken("Field_AutoLoadConstraintsBeforeOptimization")]
        public bool? AutoLoadConstraintsBeforeOptimization
        {
            // A stored three-state switch; null stays distinct from false.
            get
            {
                return _autoLoadConstraintsBeforeOptimization;
            }

            set
            {
                if (_autoLoadConstraintsBeforeOptimization == value)
                {
                    return;
                }

                _autoLoadConstraintsBeforeOptimization = value;
                NotifyOfPropertyChange(nameof(AutoLoadConstraintsBeforeOptimization));
                return;
            }
        }

        /// <summary>If true prompt for user to confirm saving before post processing is allowed</summary>
        [DatabaseField]
        [FieldToken("Field_EnforceSavingBeforePostProcessing")]
        public bool? EnforceSavingBeforePostProcessing
        {
            // A stored three-state switch; the setter notifies only
            // EnforceSavingBeforePostProcessing.
            get
            {
                return _enforceSavingBeforePostProcessing;
            }

            set
            {
                if (_enforceSavingBeforePostProcessing == value)
                {
                    return;
                }

                _enforceSavingBeforePostProcessing = value;
                NotifyOfPropertyChange(nameof(EnforceSavingBeforePostProcessing));
                return;
            }
        }
        #endregion
    }
}
