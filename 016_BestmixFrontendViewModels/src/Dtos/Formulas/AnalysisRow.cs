/*
 * Holds one nutrient's analysis figures for a formula as a data-bound row. Stored values sit in
 * change-notifying properties, while differences, percentages and fallback values are computed on
 * each read. Setters return early when the value is unchanged. Otherwise they raise notifications
 * for the computed properties whose getters read the changed field, and then for the property
 * itself. The NutrientConstraint and the AnalysisDisplayValue children get a ParentNotifier
 * callback when assigned through their properties, so edits made inside them re-raise the row's
 * derived values through Notify. The nutrient lookup, sequence, automation id and security
 * blocking all derive from NutrientId.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    /// <summary>
    /// Serialised with Newtonsoft.Json: NutrientId is written under the short name in its
    /// JsonProperty attribute, while computed and UI-only members carry JsonIgnore and are left
    /// out.
    /// </summary>
    public class AnalysisRow : OverwritableObjectWithListObjects, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId, ICanBeBlockedBySecurity
    {
        #region PRIVATE MEMBERS /////

        private int _nutrientId;
        private NutrientConstraint _nutrientConstraint;
        private AnalysisValue _analysisValue;
        /// <summary>
        /// These public backing fields hold the display-value children. Assigning through the
        /// matching property, not the field, is what raises the dependent notifications and hooks
        /// ParentNotifier.
        /// </summary>
        public AnalysisDisplayValue _displayValueOnType;
        public AnalysisDisplayValue _displaySupplyValueOnType;
        public AnalysisDisplayValue _referenceVisualSupply;
        public AnalysisDisplayValue _previousSolutionVisualSupply;
        private BestmixFormulaNutrientValueType _bestmixFormulaNutrientValueType;
        private int _numberOfDecimals;
        private int _numberOfDecimalsAbsolute;
        private ListUnit _unit;
        private ListUnit _weightBaseUnit;
        private ListUnit _absoluteUnit;
        private bool _disAllowSuboptimal;
        private double? _productDisplayValue;
        private bool? _productSupplyFromEquation;
        private bool _isActiveProductSelected;

        /// <summary>
        /// Of these flags, only IsReadOnly feeds a computed value (Use), and only IsTargetReadOnly
        /// has a mirror (IsGuaranteedReadOnly). The others are stored for the view.
        /// </summary>
        private bool _isReadOnly;
        private bool _isValueReadOnly;
        private bool _isTargetReadOnly;
        private bool _allowManualAnalysis;
        private bool _productAllowManualAnalysis;
        private double? _historicalProductDisplayValue;
        /// <summary>
        /// Plain stored figures: no computed property in this class reads them, so their setters
        /// raise only their own name.
        /// </summary>
        private double? _visualAnalysis;
        private double? _visualContributionAbsolute;
        private double? _visualContributionPercentage;

        private bool _isInfluencedByEnzyme;

        /// <summary>
        /// Backs Error, which SetEntityError fills from a translated token.
        /// </summary>
        private string _errorMessageFromBusiness;

        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
        /// <summary>
        /// Both swing bounds feed IsSwingEmptyOrDefault and, through it, BlockedBySecurity.
        /// </summary>
        private double? _visualSwingMinimum;
        private double? _visualSwingMaximum;
        /// <summary>
        /// Serving, per-day and Ri figures are stored as given and never derived here. All carry
        /// JsonIgnore on their properties, so they are not serialised.
        /// </summary>
        private double? _servingOnProductValue;
        private double? _perServingValue;
        private double? _perDayValue;
        private double? _servingOnProductProductValue;
        private double? _perServingProductValue;
        private double? _perDayProductValue;
        private double? _ri;
        private double? _perServingPercentageRi;
        private double? _servingOnProductPercentageRi;
        private double? _perDayPercentageRi;
        /// <summary>
        /// Backs AnalysisRemark, which reads and writes its Value directly, so this must be
        /// assigned before the remark is used.
        /// </summary>
        public AnalysisRemarkValue _analysisRemark;

        #endregion PRIVATE MEMBERS

        #region PROPERTIES //////

        //
        // DATAMODEL PROPERTIES (Nutrient_Type_Product_Visual_Analysis):
        [DomainKeyField(1)]
        [RequiredField]
        [ForeignKeyId("Nutrient", NorrorelForeignKeyDeleteAction.NoAction)]
        [JsonProperty("NutId")]
        [ProtectedField]
        // Använd NutrientId istället för Nutrient At Runtime måste NutrientId finnas för att SequenceId bestämmas. Nutrient kan vara null.
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value) return;
                _nutrientId = value;
                // SequenceId, Nutrient, AutomationId and BlockedBySecurity are all derived from
                // the id, so each is re-announced after it changes.
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// Recomputed on every read from the id and the constraint's type. With no constraint, the
        /// helper receives a null type. Both the NutrientId and NutrientConstraint setters raise
        /// it.
        /// </summary>
        public int SequenceId => Bestmix.Domain.Helpers.NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientConstraint?.ConstraintType);

        /// <summary>
        /// Target of every child's ParentNotifier callback. The callback takes no argument and
        /// cannot say which child changed, so this raises every computed value that reads any
        /// child's Value.
        /// </summary>
        private void Notify()
        {
            NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ReferenceCalculatedDisplayValueOnType));
            NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
            NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
            NotifyOfPropertyChange(nameof(ProductDiffPercent));
            NotifyOfPropertyChange(nameof(ProductDiffAbs));
            NotifyOfPropertyChange(nameof(DiffDisplayValueOnType));
            NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));
            NotifyOfPropertyChange(nameof(PreviousSolutionCalculatedDisplayValueOnType));
            NotifyOfPropertyChange(nameof(PreviousSolutionDiffDisplayValueOnType));
            NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));
            NotifyOfPropertyChange(nameof(DisplaySupplyValueOnType));
            NotifyOfPropertyChange(nameof(ReferenceVisualSupply));
            NotifyOfPropertyChange(nameof(PreviousSolutionVisualSupply));

        }

        //
        // OTHER PROPERTIES: 
        //
        [ReportProperty("Nutrient", ReportPropertyAttribute.ShowReportProperty.OnProductLevel)]
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(_nutrientId, true);

        /// <summary>
        /// Besides being a child with a callback, the constraint supplies the target for
        /// VisualDifference*, the flag behind Use, and part of the BlockedBySecurity test.
        /// </summary>
        public NutrientConstraint NutrientConstraint
        {
            get => _nutrientConstraint;
            set
            {
                if (Equals(_nutrientConstraint, value)) return;
                _nutrientConstraint = value;
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(Use));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(NutrientConstraint));
                // Only the newly assigned constraint is hooked. Notify does not include
                // SequenceId, Use or BlockedBySecurity, so those are raised only here, when the
                // constraint object itself is replaced.
                if (_nutrientConstraint != null) _nutrientConstraint.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Stored only: no computed property reads it, and it gets no ParentNotifier hook.
        /// </summary>
        public AnalysisValue AnalysisValue
        {
            get => _analysisValue;
            set
            {
                if (Equals(_analysisValue, value)) return;
                _analysisValue = value;
                NotifyOfPropertyChange(nameof(AnalysisValue));
            }
        }

        public AnalysisDisplayValue DisplayValueOnType
        {
            get => _displayValueOnType;
            set
            {
                if (Equals(_displayValueOnType, value)) return;
                _displayValueOnType = value;
                // DisplayValueOnType feeds both display diffs and HasValue. It also feeds
                // CalculatedDisplayValueOnType as the fallback, so the calculated diffs, visual
                // and product differences depend on it too.
                NotifyOfPropertyChange(nameof(DiffDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffDisplayValueOnType));
                NotifyOfPropertyChange(nameof(HasValue));

                NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));

                NotifyOfPropertyChange(nameof(DisplayValueOnType));
                if (_displayValueOnType != null) _displayValueOnType.ParentNotifier = () => Notify();
            }
        }


        /// <summary>
        /// Preferred source for CalculatedDisplayValueOnType. When manual analysis is allowed, it
        /// is the only source.
        /// </summary>
        public AnalysisDisplayValue DisplaySupplyValueOnType
        {
            get => _displaySupplyValueOnType;
            set
            {
                if (Equals(_displaySupplyValueOnType, value)) return;
                _displaySupplyValueOnType = value;

                NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));

                NotifyOfPropertyChange(nameof(DisplaySupplyValueOnType));
                if (_displaySupplyValueOnType != null) _displaySupplyValueOnType.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Wins over ReferenceDisplayValueOnType when building
        /// ReferenceCalculatedDisplayValueOnType, so only reference-based values are raised.
        /// </summary>
        public AnalysisDisplayValue ReferenceVisualSupply
        {
            get => _referenceVisualSupply;
            set
            {
                if (Equals(_referenceVisualSupply, value)) return;
                _referenceVisualSupply = value;
                NotifyOfPropertyChange(nameof(ReferenceCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(ReferenceVisualSupply));
                if (_referenceVisualSupply != null) _referenceVisualSupply.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Wins over PreviousSolutionDisplayValueOnType in
        /// PreviousSolutionCalculatedDisplayValueOnType.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionVisualSupply
        {
            get => _previousSolutionVisualSupply;
            set
            {
                if (Equals(_previousSolutionVisualSupply, value)) return;
                _previousSolutionVisualSupply = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(PreviousSolutionVisualSupply));
                if (_previousSolutionVisualSupply != null) _previousSolutionVisualSupply.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Fallback for ReferenceCalculatedDisplayValueOnType and the direct comparison value for
        /// DiffDisplayValueOnType.
        /// </summary>
        public AnalysisDisplayValue ReferenceDisplayValueOnType
        {
            get => _referenceDisplayValueOnType;
            set
            {
                if (Equals(_referenceDisplayValueOnType, value)) return;
                _referenceDisplayValueOnType = value;
                NotifyOfPropertyChange(nameof(DiffDisplayValueOnType));

                NotifyOfPropertyChange(nameof(ReferenceCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(ReferenceDisplayValueOnType));
                if (_referenceDisplayValueOnType != null) _referenceDisplayValueOnType.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Fallback for PreviousSolutionCalculatedDisplayValueOnType and the comparison value for
        /// PreviousSolutionDiffDisplayValueOnType.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnType
        {
            get => _previousSolutionDisplayValueOnType;
            set
            {
                if (Equals(_previousSolutionDisplayValueOnType, value)) return;
                _previousSolutionDisplayValueOnType = value;

                NotifyOfPropertyChange(nameof(PreviousSolutionDiffDisplayValueOnType));

                NotifyOfPropertyChange(nameof(PreviousSolutionCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueOnType));
                if (_previousSolutionDisplayValueOnType != null) _previousSolutionDisplayValueOnType.ParentNotifier = () => Notify();
            }
        }

        /// <summary>
        /// Lifted subtraction: own value 8 and reference 5 give 3, and a null on either side gives
        /// null. DisplayValueOnType is dereferenced without ?., so it must be assigned before these
        /// are read.
        /// </summary>
        public double? DiffDisplayValueOnType => DisplayValueOnType.Value - ReferenceDisplayValueOnType?.Value;
        public double? PreviousSolutionDiffDisplayValueOnType => DisplayValueOnType.Value - PreviousSolutionDisplayValueOnType?.Value;



        /// <summary>
        /// Dynamic property that defines if this nutrient has a value set on type or on product
        /// </summary>
        public bool HasValue
        {
            get
            {
                // Checked in order: own value, then product value, then calculated value. Example:
                // manual analysis off, own value null, product null, supply 2 gives true at the
                // third check.
                if (DisplayValueOnType.Value.HasValue) return true;
                if (ProductDisplayValue.HasValue) return true;
                if (CalculatedDisplayValueOnType.HasValue) return true;
                return false;
            }
        }



        public double? CalculatedDisplayValueOnType
        {
            // The ?? binds before ?:. Example: own value 5 and no supply value gives null when
            // AllowManualAnalysis is true, but gives 5 when it is false.
            get => AllowManualAnalysis ? DisplaySupplyValueOnType?.Value : DisplaySupplyValueOnType?.Value ?? DisplayValueOnType.Value;

            set
            {
                // Compared against the getter. With manual analysis off and no supply child,
                // assigning the current fallback value is a no-op and creates nothing.
                if (CalculatedDisplayValueOnType == value) return;

                // Lazily creates the supply child through the property so it is hooked to Notify.
                // The flag passed depends on whether the constraint's type name equals OnDM's, so
                // NutrientConstraint must be set by then.
                if (DisplaySupplyValueOnType == null)
                    DisplaySupplyValueOnType = new AnalysisDisplayValue(NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name);

                DisplaySupplyValueOnType.Value = value;

                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));

                NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
            }
        }

        /// <summary>
        /// Example: reference supply 4 and reference display 6 give 4. With supply null or its
        /// Value null, the result is 6.
        /// </summary>
        public double? ReferenceCalculatedDisplayValueOnType => ReferenceVisualSupply?.Value ?? ReferenceDisplayValueOnType?.Value;
        /// <summary>
        /// Example: calculated 10 minus reference 4 gives 6. A null on either side gives null.
        /// </summary>
        public double? DiffCalculatedDisplayValueOnType => CalculatedDisplayValueOnType - ReferenceCalculatedDisplayValueOnType;

        public double? PreviousSolutionCalculatedDisplayValueOnType => PreviousSolutionVisualSupply?.Value ?? PreviousSolutionDisplayValueOnType?.Value;
        /// <summary>
        /// Same pattern as the reference diff, but measured against the previous solution:
        /// calculated 10 with previous 7 gives 3.
        /// </summary>
        public double? PreviousSolutionDiffCalculatedDisplayValueOnType => CalculatedDisplayValueOnType - PreviousSolutionCalculatedDisplayValueOnType;


        /// <summary>
        /// Stored separately from the constraint's type. No getter here reads it; the
        /// CalculatedDisplayValueOnType setter uses NutrientConstraint.ConstraintTypeName instead.
        /// </summary>
        public BestmixFormulaNutrientValueType NutrientValueType
        {
            get => _bestmixFormulaNutrientValueType;

            set
            {
                if (Equals(_bestmixFormulaNutrientValueType, value)) return;
                _bestmixFormulaNutrientValueType = value;
                NotifyOfPropertyChange(nameof(NutrientValueType));
            }
        }

        /// <summary>
        /// Example: calculated 12 with visual target 10 gives 2. No constraint, or a null target or
        /// value, gives null.
        /// </summary>
        public double? VisualDifferenceAbsolute => CalculatedDisplayValueOnType - NutrientConstraint?.VisualTarget;

        /// <summary>
        /// Continuing the example, 2 / 10 * 100 gives 20. A target of 0 is plain double division,
        /// giving infinity, or NaN when the difference is also 0.
        /// </summary>
        public double? VisualDifferencePercentage => (VisualDifferenceAbsolute / NutrientConstraint?.VisualTarget) * 100;



        /// <summary>
        /// Decimal counts are stored for the view. No getter in this class rounds with them.
        /// </summary>
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value) return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        public int NumberOfDecimalsAbsolute
        {
            get => _numberOfDecimalsAbsolute;
            set
            {
                if (_numberOfDecimalsAbsolute == value) return;
                _numberOfDecimalsAbsolute = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimalsAbsolute));
            }
        }

        /// <summary>
        /// Units are stored for display only. No value here is converted between them.
        /// </summary>
        public ListUnit Unit
        {
            get => _unit;

            set
            {
                if (Equals(_unit, value)) return;
                _unit = value;
                NotifyOfPropertyChange(nameof(Unit));
            }
        }

        public ListUnit WeightBaseUnit
        {
            get => _weightBaseUnit;

            set
            {
                if (Equals(_weightBaseUnit, value)) return;
                _weightBaseUnit = value;
                NotifyOfPropertyChange(nameof(WeightBaseUnit));
            }
        }

        public ListUnit AbsoluteUnit
        {
            get => _absoluteUnit;

            set
            {
                if (Equals(_absoluteUnit, value)) return;
                _absoluteUnit = value;
                NotifyOfPropertyChange(nameof(AbsoluteUnit));
            }
        }


        /// <summary>
        /// Only allow to set this value from class FormulaAnalysisViewModel.SetPropertyForAll()
        /// </summary>
        public bool DisAllowSuboptimal
        {
            get => _disAllowSuboptimal;
            // The setter is internal, so only code in this assembly can change it.
            internal set
            {
                if (_disAllowSuboptimal == value) return;
                _disAllowSuboptimal = value;
                NotifyOfPropertyChange(nameof(DisAllowSuboptimal));
            }
        }

        /// <summary>
        /// Feeds HasValue and both product differences, which are raised before the property's own
        /// name.
        /// </summary>
        public double? ProductDisplayValue
        {
            get => _productDisplayValue;
            set
            {
                if (Equals(_productDisplayValue, value)) return;
                _productDisplayValue = value;

                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));
                NotifyOfPropertyChange(nameof(ProductDisplayValue));


            }
        }

        /// <summary>
        /// Stored flag only. Nothing here reads it.
        /// </summary>
        public bool? ProductSupplyFromEquation
        {
            get => _productSupplyFromEquation;
            set
            {
                if (Equals(_productSupplyFromEquation, value)) return;
                _productSupplyFromEquation = value;
                NotifyOfPropertyChange(nameof(ProductSupplyFromEquation));
            }
        }

        /// <summary>
        /// Gates ProductDiffPercent only. ProductDiffAbs does not read this flag, so it is not
        /// raised here.
        /// </summary>
        public bool IsActiveProductSelected
        {
            get => _isActiveProductSelected;

            set
            {
                if (_isActiveProductSelected == value) return;
                _isActiveProductSelected = value;

                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(IsActiveProductSelected));
            }
        }

        /// <summary>
        /// Being read-only forces Use to false, hence the Use notification.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(Use));
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        public bool IsValueReadOnly
        {
            get => _isValueReadOnly;
            set
            {
                if (_isValueReadOnly == value) return;
                _isValueReadOnly = value;
                NotifyOfPropertyChange(nameof(IsValueReadOnly));
            }
        }

        public bool IsTargetReadOnly
        {
            get => _isTargetReadOnly;
            set
            {
                if (_isTargetReadOnly == value) return;
                _isTargetReadOnly = value;
                // IsGuaranteedReadOnly simply mirrors this flag, so it is raised together with it.
                NotifyOfPropertyChange(nameof(IsGuaranteedReadOnly));
                NotifyOfPropertyChange(nameof(IsTargetReadOnly));
            }
        }
        [JsonIgnore]
        public bool IsGuaranteedReadOnly => IsTargetReadOnly;

        /// <summary>
        /// Switches CalculatedDisplayValueOnType between supply-only and supply-with-fallback.
        /// Every value built on it is raised.
        /// </summary>
        public bool AllowManualAnalysis
        {
            get => _allowManualAnalysis;
            set
            {
                if (_allowManualAnalysis == value) return;
                _allowManualAnalysis = value;


                NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(DiffCalculatedDisplayValueOnType));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffCalculatedDisplayValueOnType));

                NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
                NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));
                NotifyOfPropertyChange(nameof(AllowManualAnalysis));
            }
        }

        /// <summary>
        /// Stored separately from AllowManualAnalysis and does not influence
        /// CalculatedDisplayValueOnType.
        /// </summary>
        public bool ProductAllowManualAnalysis
        {
            get => _productAllowManualAnalysis;

            set
            {
                if (_productAllowManualAnalysis == value) return;
                _productAllowManualAnalysis = value;
                NotifyOfPropertyChange(nameof(ProductAllowManualAnalysis));
            }
        }

        [JsonIgnore]
        public bool Use
        {
            // True only when the constraint's Use is set and the row is not read-only.
            // NutrientConstraint must be non-null to read it.
            get => NutrientConstraint.Use && !IsReadOnly;
            set
            {
                // Compared against the combined getter. On a read-only row Use reads false, so
                // setting false is a no-op. Setting true writes NutrientConstraint.Use but Use
                // still reads false.
                if (Use == value) return;
                NutrientConstraint.Use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        /// <summary>
        /// Null whenever no active product is selected. The helper then never sees the values. The
        /// absolute difference below is always computed.
        /// </summary>
        public double? ProductDiffPercent =>
            IsActiveProductSelected ? ProductDifferenceHelper.CalculateProductDiffPercent(CalculatedDisplayValueOnType, ProductDisplayValue) : null;
        public double? ProductDiffAbs =>
            ProductDifferenceHelper.CalculateProductDiffAbs(CalculatedDisplayValueOnType, ProductDisplayValue);


        /// <summary>
        /// Historical product value, stored only and not used in any difference here.
        /// </summary>
        public double? HistoricalProductDisplayValue
        {
            get => _historicalProductDisplayValue;

            set
            {
                if (Equals(_historicalProductDisplayValue, value)) return;
                _historicalProductDisplayValue = value;
                NotifyOfPropertyChange(nameof(HistoricalProductDisplayValue));
            }
        }

        public double? VisualAnalysis
        {
            get => _visualAnalysis;

            set
            {
                if (Equals(_visualAnalysis, value)) return;
                _visualAnalysis = value;
                NotifyOfPropertyChange(nameof(VisualAnalysis));
            }
        }

        public double? VisualContributionAbsolute
        {
            get => _visualContributionAbsolute;

            set
            {
                if (Equals(_visualContributionAbsolute, value)) return;
                _visualContributionAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualContributionAbsolute));
            }
        }

        public double? VisualContributionPercentage
        {
            get => _visualContributionPercentage;

            set
            {
                if (Equals(_visualContributionPercentage, value)) return;
                _visualContributionPercentage = value;
                NotifyOfPropertyChange(nameof(VisualContributionPercentage));
            }
        }


        /// <summary>
        /// Internal setter, so only code in this assembly can set the enzyme flag.
        /// </summary>
        public bool IsInfluencedByEnzyme
        {
            get => _isInfluencedByEnzyme;
            internal set
            {
                if (_isInfluencedByEnzyme == value) return;
                _isInfluencedByEnzyme = value;
                NotifyOfPropertyChange(nameof(IsInfluencedByEnzyme));
            }
        }

        public string DebugValue => "";

        #endregion PROPERTIES

        /// <summary>
        /// These start non-null through initialisers rather than the setters. The starting
        /// instances therefore get no ParentNotifier hook; only instances assigned through the
        /// properties are hooked.
        /// </summary>
        public AnalysisDisplayValue _referenceDisplayValueOnType = new AnalysisDisplayValue();
        public AnalysisDisplayValue _previousSolutionDisplayValueOnType = new AnalysisDisplayValue();


        public override string ToString()
        {
            // Identifies the row by nutrient id only, e.g. "NutrientId: 42".
            return "NutrientId: " + NutrientId;
        }

        #region IADIFOERRORINFO PROPERTIES /////

        [JsonIgnore]
        public string Error
        {
            get => _errorMessageFromBusiness;
            set
            {
                // Ordinal comparison, so a change in case alone counts as a new message and is
                // announced.
                if (string.Equals(_errorMessageFromBusiness, value, StringComparison.Ordinal)) return;
                _errorMessageFromBusiness = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Returns null for every column, so all error text surfaces at row level through Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text, which Error then exposes to the view.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

        #endregion

        #region IHASCUSTOMROWCOLOR PROPERTIES ///////
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                // Row colours use Equals on the colour value and raise only their own names.
                if (Equals(_rowColor, value)) return;
                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value)) return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion

        /// <summary>
        /// Built from the nutrient domain type name and the nutrient's key. When the nutrient
        /// lookup returns null, the key passed is null.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Nutrient.Name, Nutrient?.DomainKey);

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // Blocked only when all three hold: no read permission (a missing nutrient counts as
            // none), constraint missing or empty/default, and both swing bounds null. Any swing
            // bound set unblocks it.
            get => !(Nutrient?.HasReadPermission ?? false) && !(NutrientConstraint?.IsNotEmptyOrDefault ?? false) && IsSwingEmptyOrDefault;
            set
            {
                // Assigning the current value is a no-op; any other value throws
                // NotSupportedException.
                if (BlockedBySecurity == value) return;
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// True only when both bounds are null. A bound of 0 counts as set.
        /// </summary>
        public bool IsSwingEmptyOrDefault => VisualSwingMinimum == null && VisualSwingMaximum == null;

        [JsonIgnore]
        public double? VisualSwingMinimum
        {
            get => _visualSwingMinimum;

            set
            {
                // Changing a bound can flip IsSwingEmptyOrDefault and therefore BlockedBySecurity,
                // so both are raised.
                if (Equals(_visualSwingMinimum, value)) return;
                _visualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(IsSwingEmptyOrDefault));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(VisualSwingMinimum));
            }
        }

        [JsonIgnore]
        public double? VisualSwingMaximum
        {
            get => _visualSwingMaximum;

            set
            {
                if (Equals(_visualSwingMaximum, value)) return;
                _visualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(IsSwingEmptyOrDefault));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(VisualSwingMaximum));
            }
        }

        /// <summary>
        /// Serving, per-day and product figures are stored as supplied. None of them is derived
        /// from the others here.
        /// </summary>
        [JsonIgnore]
        public double? ServingOnProductValue
        {
            get => _servingOnProductValue;
            set
            {
                if (Equals(_servingOnProductValue, value)) return;
                _servingOnProductValue = value;
                NotifyOfPropertyChange(nameof(ServingOnProductValue));
            }
        }

        [JsonIgnore]
        public double? PerServingValue
        {
            get => _perServingValue;
            set
            {
                if (Equals(_perServingValue, value)) return;
                _perServingValue = value;
                NotifyOfPropertyChange(nameof(PerServingValue));
            }
        }

        [JsonIgnore]
        public double? PerDayValue
        {
            get => _perDayValue;
            set
            {
                if (Equals(_perDayValue, value)) return;
                _perDayValue = value;
                NotifyOfPropertyChange(nameof(PerDayValue));
            }
        }

        [JsonIgnore]
        public double? ServingOnProductProductValue
        {
            get => _servingOnProductProductValue;
            set
            {
                if (Equals(_servingOnProductProductValue, value)) return;
                _servingOnProductProductValue = value;
                NotifyOfPropertyChange(nameof(ServingOnProductProductValue));
            }
        }

        [JsonIgnore]
        public double? PerServingProductValue
        {
            get => _perServingProductValue;
            set
            {
                if (Equals(_perServingProductValue, value)) return;
                _perServingProductValue = value;
                NotifyOfPropertyChange(nameof(PerServingProductValue));
            }
        }

        [JsonIgnore]
        public double? PerDayProductValue
        {
            get => _perDayProductValue;
            set
            {
                if (Equals(_perDayProductValue, value)) return;
                _perDayProductValue = value;
                NotifyOfPropertyChange(nameof(PerDayProductValue));
            }
        }

        /// <summary>
        /// Ri and the percentage-Ri values are stored as given; no percentage is computed in this
        /// class.
        /// </summary>
        [JsonIgnore]
        public double? Ri
        {
            get => _ri;
            set
            {
                if (Equals(_ri, value)) return;
                _ri = value;
                NotifyOfPropertyChange(nameof(Ri));
            }
        }

        [JsonIgnore]
        public double? PerServingPercentageRi
        {
            get => _perServingPercentageRi;
            set
            {
                if (Equals(_perServingPercentageRi, value)) return;
                _perServingPercentageRi = value;
                NotifyOfPropertyChange(nameof(PerServingPercentageRi));
            }
        }

        [JsonIgnore]
        public double? ServingOnProductPercentageRi
        {
            get => _servingOnProductPercentageRi;
            set
            {
                if (Equals(_servingOnProductPercentageRi, value)) return;
                _servingOnProductPercentageRi = value;
                NotifyOfPropertyChange(nameof(ServingOnProductPercentageRi));
            }
        }

        [JsonIgnore]
        public double? PerDayPercentageRi
        {
            get => _perDayPercentageRi;
            set
            {
                if (Equals(_perDayPercentageRi, value)) return;
                _perDayPercentageRi = value;
                NotifyOfPropertyChange(nameof(PerDayPercentageRi));
            }
        }




        [JsonIgnore]
        public string AnalysisRemark
        {
            // Reads straight through to the remark object's Value.
            get => _analysisRemark.Value;
            set
            {
                // Compares the untrimmed input to the stored text. With "abc" stored, assigning
                // "abc " passes this check, stores "abc" again and still raises the notification.
                if (string.Equals(AnalysisRemark, value, StringComparison.Ordinal)) return;
                // Only trailing whitespace is removed, and null stays null.
                _analysisRemark.Value = value?.TrimEnd();
                NotifyOfPropertyChange(nameof(AnalysisRemark));
            }
        }
    }
}
