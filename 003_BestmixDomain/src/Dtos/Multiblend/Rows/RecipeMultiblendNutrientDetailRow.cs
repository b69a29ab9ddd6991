/*
 * Holds one row that pairs a formula (recipe or product) with one nutrient value type, together
 * with the formula's header data, the nutrient's constraint limits and its calculated, previous
 * and production-comparison values. A row gets its three key parts from the two-argument
 * constructor and is then filled by SetFormula, SetNutrientConstraint and SetAnalysisValue. Each
 * of these returns the same row, so the calls can be chained. Every setter ignores an unchanged
 * value; otherwise it announces a change for itself and for each computed property that reads it,
 * so observers reread derived values such as Image, HasConstraint and the difference columns.
 * Computed properties are marked JsonIgnore and are recomputed from the stored fields on each
 * read.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Also serves as a validation target through IDataErrorInfo: row-level messages go in Error,
    /// while per-column lookups report nothing. GetListObject, which Nutrient uses to resolve
    /// NutrientId, is inherited from the base class.
    /// </summary>
    public class RecipeMultiblendNutrientDetailRow : OverwritableObjectWithListObjects,
        INorrorelErrorInfo, IDataErrorInfo,
        IHasCustomRowColor,
        IMultiblendRecipeRow
    {
        /// <summary>
        /// Newtonsoft.Json uses this when deserializing. It sets nothing itself, so the key fields
        /// arrive from the JSON through their property setters.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendNutrientDetailRow() : base()
        {
        }

        /// <summary>
        /// Sets the three key parts. SetAnalysisValue reads NutrientValueType, so
        /// NutrientValueTypeName must already be set, as it is here, before that call.
        /// </summary>
        public RecipeMultiblendNutrientDetailRow(NorrorelTypedId formulaTypedId,
            BestmixFormulaNutrientValueType nutrientValueType) : this()
        {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            NutrientValueTypeName = nutrientValueType.Name;
        }

        #region HeaderInfo
        private bool _isFixed;

        public bool IsFixed
        {
            get => _isFixed;
            set
            {
                // The early return keeps an identical assignment from raising notifications. Image
                // is announced as well because its getter reads this flag.
                if (_isFixed == value) return;
                _isFixed = value;
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("IsFixed");
            }
        }

        private bool _isManual;

        public bool IsManual
        {
            get => _isManual;
            set
            {
                if (_isManual == value) return;
                _isManual = value;
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("IsManual");
            }
        }

        private int _id;

        /// <summary>
        /// Id, FormulaTypeName and NutrientValueTypeName are the three fields tagged as domain key
        /// fields, in positions 1 to 3, and all three are protected fields. Changing Id also
        /// changes FormulaTypedId, so that is announced too.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("Id");
            }
        }

        private string _formulaTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string FormulaTypeName
        {
            get => _formulaTypeName;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a new value and
                // raises every dependent notification.
                if (string.Equals(_formulaTypeName, value, StringComparison.Ordinal)) return;
                _formulaTypeName = value;
                // FormulaType, Image, FormulaTypedId, FromRecipe and FromProduct are all computed
                // from this name, so each one is announced.
                NotifyOfPropertyChange("FormulaType");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("FromRecipe");
                NotifyOfPropertyChange("FromProduct");
                NotifyOfPropertyChange("FormulaTypeName");
            }
        }

        /// <summary>
        /// Resolved by name on every read and never cached, so it always follows FormulaTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        /// <summary>
        /// Rebuilt from the two stored parts on each read, which is why both the Id setter and the
        /// FormulaTypeName setter announce it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

        /// <summary>
        /// Exact, case-sensitive comparison with the recipe domain type name. A row of any other
        /// type leaves both FromRecipe and FromProduct false.
        /// </summary>
        [JsonIgnore]
        public bool FromRecipe => FormulaTypeName == BestmixDomainType.Recipe.Name;

        [JsonIgnore]
        public bool FromProduct => FormulaTypeName == BestmixDomainType.Product.Name;

        private string _nutrientValueTypeName;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public string NutrientValueTypeName
        {
            get => _nutrientValueTypeName;
            set
            {
                if (string.Equals(_nutrientValueTypeName, value, StringComparison.Ordinal)) return;
                _nutrientValueTypeName = value;
                // IsSwingActiveReadonly is announced because it compares this name against the
                // on-product value type.
                NotifyOfPropertyChange("NutrientValueType");
                NotifyOfPropertyChange("IsSwingActiveReadonly");
                NotifyOfPropertyChange("NutrientValueTypeName");
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType =>
            BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

        /// <summary>
        /// Copies header data from the formula's list entry. formula, its Model and
        /// Model.ListFormula are dereferenced without checks, so none of them may be null; only
        /// Site and Customer are allowed to be null.
        /// </summary>
        public RecipeMultiblendNutrientDetailRow SetFormula(FormulaData formula)
        {
            Code = formula.Model.ListFormula.Code;
            Description = formula.Model.ListFormula.DescriptionText;
            ExtendedDescription = formula.Model.ListFormula.ExtendedDescriptionText;

            var site = formula.Model.ListFormula.Site;
            // With no site, SiteId becomes -1 and Site becomes null.
            SiteId = site?.Id ?? -1;
            Site = site?.DescriptionOrNoDescription;
            Customer = formula.Model.ListFormula.Customer?.DescriptionOrNoDescription;

            Version = formula.Model.ListFormula.Version;
            IsBlocked = formula.Model.ListFormula.BlockedRecipe;
            // These flags are assigned through their setters, so each change also announces Image.
            IsFixed = formula.IsCompositionFixed;
            IsManual = formula.IsManual;
            IsActiveProduct = formula.Model.IsActiveProduct;

            return this;
        }

        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                NotifyOfPropertyChange("Code");
            }
        }

        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        private string _extendedDescription;

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
                _extendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        private string _customer;

        public string Customer
        {
            get => _customer;
            set
            {
                if (string.Equals(_customer, value, StringComparison.Ordinal)) return;
                _customer = value;
                NotifyOfPropertyChange("Customer");
            }
        }

        private int? _version;

        public int? Version
        {
            get => _version;
            set
            {
                if (_version == value) return;
                _version = value;
                NotifyOfPropertyChange("Version");
            }
        }

        private bool _isBlocked;

        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                if (_isBlocked == value) return;
                _isBlocked = value;
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("IsBlocked");
            }
        }

        private bool _isActiveProduct;

        public bool IsActiveProduct
        {
            get => _isActiveProduct;
            set
            {
                if (_isActiveProduct == value) return;
                _isActiveProduct = value;
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("IsActiveProduct");
            }
        }

        private int _siteId;

        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange("SiteId");
            }
        }

        private string _site;

        public string Site
        {
            get => _site;
            set
            {
                if (string.Equals(_site, value, StringComparison.Ordinal)) return;
                _site = value;
                NotifyOfPropertyChange("Site");
            }
        }

        /// <summary>
        /// Products and recipes use separate icon sets. For products, blocked wins over active. For
        /// every other row, blocked wins over fixed, which wins over manual, and with none of these
        /// flags the domain type's own image is used. Example: a recipe with both IsBlocked and
        /// IsFixed true shows BlockedRecipe. A row whose type is neither recipe nor product still
        /// goes through the recipe checks.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (FromProduct)
                {
                    if (IsBlocked) return BestmixImage.BlockedProduct;
                    if (IsActiveProduct) return BestmixImage.ActiveProduct;

                    return BestmixImage.Product;
                }

                if (IsBlocked) return BestmixImage.BlockedRecipe;
                if (IsFixed) return BestmixImage.FixedRecipe;
                if (IsManual) return BestmixImage.RecipeManual;

                return FormulaType.Image;
            }
        }
        #endregion

        private int _numberOfDecimals;

        /// <summary>
        /// Filled by SetAnalysisValue from the nutrient value type and the analysis value's display
        /// formatter.
        /// </summary>
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value) return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange("NumberOfDecimals");
            }
        }

        private ListUnit _unit;

        public ListUnit Unit
        {
            get => _unit;
            set
            {
                // Compared with Equals, so whether a new but equal unit raises a notification
                // depends on how ListUnit defines equality.
                if (Equals(_unit, value)) return;
                _unit = value;
                NotifyOfPropertyChange("Unit");
            }
        }

        #region Calculated Values
        /// <summary>
        /// Fills the display values for this nutrient. analysisValue supplies the formatting, the
        /// unit and the supply-from-equation flag. calculatedAnalysisValue supplies
        /// DisplayValueOnType. compareAnalysisValue, which may be null, supplies the production
        /// comparison. previousAnalysisValue is stored unchanged.
        /// </summary>
        public RecipeMultiblendNutrientDetailRow SetAnalysisValue(AnalysisValue analysisValue,
            AnalysisValue calculatedAnalysisValue,
            CompareFormulaAnalysis? compareAnalysisValue, double? previousAnalysisValue,
            bool allowManualAnalysis, bool productAllowManualAnalysis)
        {
            DisplayValueOnType =
                FormulaNutrientConstraintHelper.GetDisplayValueOnType(calculatedAnalysisValue, NutrientValueType);

            NumberOfDecimals =
                FormulaNutrientConstraintHelper.GetNumberOfDecimals(NutrientValueType,
                    analysisValue.NutrientDisplayFormatter);

            Unit = FormulaNutrientConstraintHelper.GetUnit(NutrientValueType, analysisValue.NutrientDisplayFormatter);
            // A null flag on either side is read as false, and without a comparison value the
            // product flag is false.
            SupplyFromEquation = analysisValue.SupplyFromEquation ?? false;
            ProductSupplyFromEquation = compareAnalysisValue?.SupplyFromEquation ?? false;
            AllowManualAnalysis = allowManualAnalysis;
            ProductAllowManualAnalysis = productAllowManualAnalysis;
            // The condition reads the two properties assigned just above, so those assignments
            // must stay first. When neither flag holds, VisualSupply is left untouched and keeps
            // whatever it held before.
            if (SupplyFromEquation || AllowManualAnalysis)
                VisualSupply =
                    FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, NutrientValueType);

            // Takes the product's supply value when the product supplies from an equation, and its
            // plain value otherwise; the result is null when there is no comparison.
            // ProductSupplyFromEquation has to be assigned first because this choice reads it.
            CompareWithProductionDisplayValueOnType = ProductSupplyFromEquation
                ? compareAnalysisValue?.SupplyValue
                : compareAnalysisValue?.Value;

            // Stored as the raw previous value. PreviousSolutionCalculatedDisplayValueOnType later
            // decides whether this value or VisualSupply is shown.
            PreviousSolutionDisplayValueOnType = previousAnalysisValue;

            return this;
        }

        private AnalysisDisplayValue _displayValueOnType;

        public AnalysisDisplayValue DisplayValueOnType
        {
            get => _displayValueOnType;
            set
            {
                // Equality goes through Equals, so a new object equal to the old one raises
                // nothing. On a real change, every value that reads this one, directly or through
                // CalculatedDisplayValueOnType, is announced.
                if (Equals(_displayValueOnType, value)) return;
                _displayValueOnType = value;
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("PreviousSolutionValueOnTypeDiff");
                NotifyOfPropertyChange("CalculatedDisplayValueOnType");

                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffPerc");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffAbs");
                NotifyOfPropertyChange("CalculatedDisplayValueOnTypeDiff");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");

                NotifyOfPropertyChange("DisplayValueOnType");
            }
        }

        /// <summary>
        /// True when any of the three values exists. A null DisplayValueOnType makes the first test
        /// null, and comparing it with true turns that into false instead of an error.
        /// </summary>
        public bool HasValue => DisplayValueOnType?.Value.HasValue == true ||
                                CalculatedDisplayValueOnType.HasValue ||
                                CompareWithProductionDisplayValueOnType.HasValue;

        //CompareAnalysis
        private double? _compareWithProductionDisplayValueOnType;

        public double? CompareWithProductionDisplayValueOnType
        {
            get => _compareWithProductionDisplayValueOnType;
            set
            {
                if (_compareWithProductionDisplayValueOnType == value) return;
                _compareWithProductionDisplayValueOnType = value;
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffPerc");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffAbs");

                NotifyOfPropertyChange("CompareWithProductionDisplayValueOnType");
            }
        }

        /// <summary>
        /// Both differences compare CalculatedDisplayValueOnType with the production value. That is
        /// why the setters of DisplayValueOnType, SupplyFromEquation, VisualSupply and the
        /// production value all announce them.
        /// </summary>
        public double? CompareWithProductionValueOnTypeDiffPerc => ProductDifferenceHelper.CalculateProductDiffPercent(
            CalculatedDisplayValueOnType,
            CompareWithProductionDisplayValueOnType);

        public double? CompareWithProductionValueOnTypeDiffAbs => ProductDifferenceHelper.CalculateProductDiffAbs(
            CalculatedDisplayValueOnType,
            CompareWithProductionDisplayValueOnType);

        /// <summary>
        /// Backs PreviousSolutionDisplayValueOnType.
        /// </summary>
        private double? _previousSolutionCalculatedDisplayValueOnType;

        public double? PreviousSolutionDisplayValueOnType
        {
            get => _previousSolutionCalculatedDisplayValueOnType;
            set
            {
                if (_previousSolutionCalculatedDisplayValueOnType == value) return;
                _previousSolutionCalculatedDisplayValueOnType = value;
                NotifyOfPropertyChange("PreviousSolutionValueOnTypeDiff");
                NotifyOfPropertyChange("PreviousSolutionCalculatedDisplayValueOnType");
                NotifyOfPropertyChange("CalculatedDisplayValueOnTypeDiff");
                NotifyOfPropertyChange("PreviousSolutionDisplayValueOnType");
            }
        }

        /// <summary>
        /// Difference between the raw display value and the previous value, ignoring the
        /// supply-from-equation switch; null when either is missing. Example: 12.5 now and 10
        /// before gives 2.5.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionValueOnTypeDiff
        {
            get
            {
                var cal = DisplayValueOnType?.Value;
                var pre = PreviousSolutionDisplayValueOnType;
                return cal.HasValue && pre.HasValue ? cal - pre : null;
            }
        }
        #endregion

        /// <summary>
        /// Copies the limits, target and cost values from the constraint, turning null FromEquation
        /// flags into false. SwingActive, VisualSwingMinimum and VisualSwingMaximum are not
        /// assigned here and keep their current values.
        /// </summary>
        public RecipeMultiblendNutrientDetailRow SetNutrientConstraint(NutrientConstraint nutrientConstraint)
        {
            NutrientId = nutrientConstraint.NutrientId;
            Use = nutrientConstraint.Use;

            MinimumFromEquation = nutrientConstraint.MinimumFromEquation ?? false;
            VisualMinimum = nutrientConstraint.VisualMinimum;

            MaximumFromEquation = nutrientConstraint.MaximumFromEquation ?? false;
            VisualMaximum = nutrientConstraint.VisualMaximum;

            LowerLimitFromEquation = nutrientConstraint.LowerLimitFromEquation ?? false;
            VisualLowerLimit = nutrientConstraint.VisualLowerLimit;

            UpperLimitFromEquation = nutrientConstraint.UpperLimitFromEquation ?? false;
            VisualUpperLimit = nutrientConstraint.VisualUpperLimit;

            VisualRootMinimum = nutrientConstraint.VisualRootMinimum;
            VisualRootMaximum = nutrientConstraint.VisualRootMaximum;

            TargetFromEquation = nutrientConstraint.TargetFromEquation ?? false;
            VisualTarget = nutrientConstraint.VisualTarget;

            VisualCostUnit = nutrientConstraint.VisualCostUnit;
            VisualStdCostPerUnit = nutrientConstraint.VisualStdCostPerUnit;
            VisualCostFrom = nutrientConstraint.VisualCostFrom;
            VisualCostTill = nutrientConstraint.VisualCostTill;

            return this;
        }

        private int _nutrientId;

        /// <summary>
        /// Nutrient is looked up from this id, so it is announced as well.
        /// </summary>
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value) return;
                _nutrientId = value;
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        private bool _use;

        public bool Use
        {
            get => _use;
            set
            {
                if (_use == value) return;
                _use = value;
                NotifyOfPropertyChange("Use");
            }
        }

        private bool _minimumFromEquation;

        public bool MinimumFromEquation
        {
            get => _minimumFromEquation;
            set
            {
                if (_minimumFromEquation == value) return;
                _minimumFromEquation = value;
                NotifyOfPropertyChange("MinimumFromEquation");
            }
        }

        private double? _visualMinimum;

        /// <summary>
        /// Every limit setter announces HasConstraint, which is true when any limit, the target or
        /// a swing bound is present.
        /// </summary>
        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (_visualMinimum == value) return;
                _visualMinimum = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualMinimum");
            }
        }

        private bool _maximumFromEquation;

        public bool MaximumFromEquation
        {
            get => _maximumFromEquation;
            set
            {
                if (_maximumFromEquation == value) return;
                _maximumFromEquation = value;
                NotifyOfPropertyChange("MaximumFromEquation");
            }
        }

        private double? _visualMaximum;

        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (_visualMaximum == value) return;
                _visualMaximum = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualMaximum");
            }
        }

        private bool _lowerLimitFromEquation;

        public bool LowerLimitFromEquation
        {
            get => _lowerLimitFromEquation;
            set
            {
                if (_lowerLimitFromEquation == value) return;
                _lowerLimitFromEquation = value;
                NotifyOfPropertyChange("LowerLimitFromEquation");
            }
        }

        private double? _visualLowerLimit;

        public double? VisualLowerLimit
        {
            get => _visualLowerLimit;
            set
            {
                if (_visualLowerLimit == value) return;
                _visualLowerLimit = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualLowerLimit");
            }
        }

        private bool _upperLimitFromEquation;

        public bool UpperLimitFromEquation
        {
            get => _upperLimitFromEquation;
            set
            {
                if (_upperLimitFromEquation == value) return;
                _upperLimitFromEquation = value;
                NotifyOfPropertyChange("UpperLimitFromEquation");
            }
        }

        private double? _visualUpperLimit;

        public double? VisualUpperLimit
        {
            get => _visualUpperLimit;
            set
            {
                if (_visualUpperLimit == value) return;
                _visualUpperLimit = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualUpperLimit");
            }
        }

        private double? _visualRootMinimum;

        public double? VisualRootMinimum
        {
            get => _visualRootMinimum;
            set
            {
                if (_visualRootMinimum == value) return;
                _visualRootMinimum = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualRootMinimum");
            }
        }

        private double? _visualRootMaximum;

        public double? VisualRootMaximum
        {
            get => _visualRootMaximum;
            set
            {
                if (_visualRootMaximum == value) return;
                _visualRootMaximum = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualRootMaximum");
            }
        }

        private bool _swingActive;

        /// <summary>
        /// Only stored and announced; nothing else in this row reads it. Whether it can be edited
        /// comes from IsSwingActiveReadonly.
        /// </summary>
        public bool SwingActive
        {
            get => _swingActive;
            set
            {
                if (_swingActive == value) return;
                _swingActive = value;
                NotifyOfPropertyChange("SwingActive");
            }
        }

        private double? _visualSwingMinimum;

        public double? VisualSwingMinimum
        {
            get => _visualSwingMinimum;
            set
            {
                if (_visualSwingMinimum == value) return;
                _visualSwingMinimum = value;
                // A swing bound affects HasSwingConstraintValue, HasConstraint and
                // IsSwingActiveReadonly, so all three are announced.
                NotifyOfPropertyChange("HasSwingConstraintValue");
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("IsSwingActiveReadonly");
                NotifyOfPropertyChange("VisualSwingMinimum");
            }
        }

        private double? _visualSwingMaximum;

        public double? VisualSwingMaximum
        {
            get => _visualSwingMaximum;
            set
            {
                if (_visualSwingMaximum == value) return;
                _visualSwingMaximum = value;
                NotifyOfPropertyChange("HasSwingConstraintValue");
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("IsSwingActiveReadonly");
                NotifyOfPropertyChange("VisualSwingMaximum");
            }
        }

        /// <summary>
        /// True when at least one swing bound is set.
        /// </summary>
        public bool HasSwingConstraintValue => VisualSwingMinimum.HasValue || VisualSwingMaximum.HasValue;

        private bool _targetFromEquation;

        public bool TargetFromEquation
        {
            get => _targetFromEquation;
            set
            {
                if (_targetFromEquation == value) return;
                _targetFromEquation = value;
                NotifyOfPropertyChange("TargetFromEquation");
            }
        }

        private double? _visualTarget;

        public double? VisualTarget
        {
            get => _visualTarget;
            set
            {
                // The target feeds both target differences, so those are announced along with
                // HasConstraint.
                if (_visualTarget == value) return;
                _visualTarget = value;
                NotifyOfPropertyChange("HasConstraint");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("VisualTarget");
            }
        }

        private bool _supplyFromEquation;

        /// <summary>
        /// Switches CalculatedDisplayValueOnType and PreviousSolutionCalculatedDisplayValueOnType
        /// between VisualSupply and the stored values, so every value built on them is announced.
        /// </summary>
        public bool SupplyFromEquation
        {
            get => _supplyFromEquation;
            set
            {
                if (_supplyFromEquation == value) return;
                _supplyFromEquation = value;
                NotifyOfPropertyChange("CalculatedDisplayValueOnType");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffPerc");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffAbs");
                NotifyOfPropertyChange("CalculatedDisplayValueOnTypeDiff");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("PreviousSolutionCalculatedDisplayValueOnType");
                NotifyOfPropertyChange("SupplyFromEquation");
            }
        }

        private bool _productSupplyFromEquation;

        /// <summary>
        /// Only read by SetAnalysisValue when it chooses the comparison value. Changing it
        /// afterwards does not recompute CompareWithProductionDisplayValueOnType.
        /// </summary>
        public bool ProductSupplyFromEquation
        {
            get => _productSupplyFromEquation;
            set
            {
                if (_productSupplyFromEquation == value) return;
                _productSupplyFromEquation = value;
                NotifyOfPropertyChange("ProductSupplyFromEquation");
            }
        }

        private bool _allowManualAnalysis;

        /// <summary>
        /// Read by SetAnalysisValue to decide whether VisualSupply is refreshed.
        /// </summary>
        public bool AllowManualAnalysis
        {
            get => _allowManualAnalysis;
            set
            {
                if (_allowManualAnalysis == value) return;
                _allowManualAnalysis = value;
                NotifyOfPropertyChange("AllowManualAnalysis");
            }
        }

        private bool _productAllowManualAnalysis;

        public bool ProductAllowManualAnalysis
        {
            get => _productAllowManualAnalysis;
            set
            {
                if (_productAllowManualAnalysis == value) return;
                _productAllowManualAnalysis = value;
                NotifyOfPropertyChange("ProductAllowManualAnalysis");
            }
        }

        private double? _visualSupply;

        /// <summary>
        /// Affects the calculated values only while SupplyFromEquation is true, but it is announced
        /// either way.
        /// </summary>
        public double? VisualSupply
        {
            get => _visualSupply;
            set
            {
                if (_visualSupply == value) return;
                _visualSupply = value;
                NotifyOfPropertyChange("CalculatedDisplayValueOnType");
                NotifyOfPropertyChange("HasValue");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffPerc");
                NotifyOfPropertyChange("CompareWithProductionValueOnTypeDiffAbs");
                NotifyOfPropertyChange("CalculatedDisplayValueOnTypeDiff");
                NotifyOfPropertyChange("VisualDifferenceAbsolute");
                NotifyOfPropertyChange("VisualDifferencePercentage");
                NotifyOfPropertyChange("PreviousSolutionCalculatedDisplayValueOnType");
                NotifyOfPropertyChange("VisualSupply");
            }
        }

        /// <summary>
        /// The four cost values are copied from the constraint and only stored; nothing in this row
        /// derives from them.
        /// </summary>
        private double? _visualCostUnit;

        public double? VisualCostUnit
        {
            get => _visualCostUnit;
            set
            {
                if (_visualCostUnit == value) return;
                _visualCostUnit = value;
                NotifyOfPropertyChange("VisualCostUnit");
            }
        }

        private double? _visualStdCostPerUnit;

        public double? VisualStdCostPerUnit
        {
            get => _visualStdCostPerUnit;
            set
            {
                if (_visualStdCostPerUnit == value) return;
                _visualStdCostPerUnit = value;
                NotifyOfPropertyChange("VisualStdCostPerUnit");
            }
        }

        private double? _visualCostFrom;

        public double? VisualCostFrom
        {
            get => _visualCostFrom;
            set
            {
                if (_visualCostFrom == value) return;
                _visualCostFrom = value;
                NotifyOfPropertyChange("VisualCostFrom");
            }
        }

        private double? _visualCostTill;

        public double? VisualCostTill
        {
            get => _visualCostTill;
            set
            {
                if (_visualCostTill == value) return;
                _visualCostTill = value;
                NotifyOfPropertyChange("VisualCostTill");
            }
        }

        /// <summary>
        /// Example: a row with only VisualTarget set still has a constraint. Use and the cost
        /// values do not count.
        /// </summary>
        public bool HasConstraint =>
            VisualMinimum.HasValue ||
            VisualMaximum.HasValue ||
            VisualLowerLimit.HasValue ||
            VisualUpperLimit.HasValue ||
            VisualRootMinimum.HasValue ||
            VisualRootMaximum.HasValue ||
            VisualTarget.HasValue ||
            HasSwingConstraintValue;

        /// <summary>
        /// VisualSupply when the supply comes from an equation, otherwise the display value.
        /// Example: with SupplyFromEquation true, VisualSupply 8 and a display value of 7.5, it
        /// yields 8.
        /// </summary>
        [JsonIgnore]
        public double? CalculatedDisplayValueOnType => SupplyFromEquation
            ? VisualSupply
            : DisplayValueOnType?.Value;

        /// <summary>
        /// While SupplyFromEquation is true, both this and CalculatedDisplayValueOnType return
        /// VisualSupply. CalculatedDisplayValueOnTypeDiff is then 0 when VisualSupply is set and
        /// null when it is not.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionCalculatedDisplayValueOnType => SupplyFromEquation
            ? VisualSupply
            : PreviousSolutionDisplayValueOnType;

        /// <summary>
        /// Like PreviousSolutionValueOnTypeDiff, except that both sides follow the
        /// supply-from-equation switch; null when either side is missing.
        /// </summary>
        [JsonIgnore]
        public double? CalculatedDisplayValueOnTypeDiff
        {
            get
            {
                var cal = CalculatedDisplayValueOnType;
                var pre = PreviousSolutionCalculatedDisplayValueOnType;
                return cal.HasValue && pre.HasValue ? cal - pre : null;
            }
        }

        /// <summary>
        /// Calculated value minus target, null unless both exist. Example: 11 against a target of
        /// 10 gives 1.
        /// </summary>
        [JsonIgnore]
        public double? VisualDifferenceAbsolute
        {
            get
            {
                var cal = CalculatedDisplayValueOnType;
                var tar = VisualTarget;
                return cal.HasValue && tar.HasValue ? cal - tar : null;
            }
        }

        /// <summary>
        /// Deviation from the target in percent. Example: 11 against 10 gives 1 / 10 * 100 = 10.
        /// Any null carries through to a null result. A target of 0 throws nothing: with double
        /// arithmetic, a non-zero difference gives positive or negative infinity and a zero
        /// difference gives NaN.
        /// </summary>
        [JsonIgnore]
        public double? VisualDifferencePercentage
        {
            get
            {
                var diffPerc = VisualDifferenceAbsolute;
                var target = VisualTarget;
                var division = (diffPerc.HasValue && target.HasValue ? diffPerc / target : null);
                double multiplier = 100;
                return division * multiplier;
            }
        }

        /// <summary>
        /// Looked up by NutrientId on each read through the inherited GetListObject. The explicit
        /// cast assumes the stored entry is a ListNutrient.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => (ListNutrient)GetListObject(BestmixDomainType.Nutrient, NutrientId);

        /// <summary>
        /// Editable only when a swing bound exists and the value type is OnProduct. Example: a
        /// bound set under any other value type stays read-only, and a row with no bounds at all is
        /// read-only too.
        /// </summary>
        [JsonIgnore]
        public bool IsSwingActiveReadonly => !HasSwingConstraintValue ||
            (NutrientValueTypeName != BestmixFormulaNutrientValueType.OnProduct.Name);

        /// <summary>
        /// Null parts print as empty text. Example: Code A1 with no description gives "A1 - ".
        /// </summary>
        public override string ToString()
        {
            return $"{Code} - {Description}";
        }

        private string _error;

        /// <summary>
        /// Row-level message for IDataErrorInfo. It is excluded from JSON, so it does not survive
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal)) return;
                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// IDataErrorInfo's per-column lookup. Returning null reports no error for any column,
        /// which leaves Error as the only message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as the row error; the Error setter then announces the
        /// change.
        /// </summary>
        public void  SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// Row and alternate row colors are kept only in memory, because of JsonIgnore. Each is
        /// compared with Equals before being replaced.
        /// </summary>
        private NorrorelColor _rowColor;
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value)) return;
                _rowColor = value;
                NotifyOfPropertyChange("RowColor");
            }
        }
        private NorrorelColor _alternateRowColor;
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value)) return;
                _alternateRowColor = value;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }
    }
}
