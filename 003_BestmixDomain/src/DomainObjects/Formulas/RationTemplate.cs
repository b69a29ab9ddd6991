/*
 * Holds the settings of a ration formula template: feeding-sheet balancing bounds, robot-feeding
 * bounds, view and optimization names, and product options, on top of what FormulaTemplate
 * provides. Every setter follows one pattern: return early when the value is unchanged, store it,
 * then raise change notifications for the property and for each computed property that reads it.
 * For example, FolderId also notifies SecurityKey, and TotalBalancedConstraintTypeName also
 * notifies TotalBalancedConstraintType. Names are stored as strings, and JsonIgnore'd typed
 * properties resolve them with GetByName on each read, so only the strings are serialized. The
 * constructor leaves both feeding-sheet collections non-null, which FeedingSheetEquationRequired
 * relies on.
 */
#region Using Directives

using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using System.ComponentModel;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

#endregion

namespace Bestmix.Domain.DomainObjects.Formulas
{
    // These class-level attributes name properties by plain strings rather than nameof, so
    // renaming a property silently drops it from these lists unless the string is changed here as
    // well.
    [ProtectedField("IsProduction")]
    [ProtectedField("WithdrawalLimit")]
    [ProtectedField("EnableFormulaSearchField")]
    [ProtectedField("StopAllCalculationWhenError")]
    [ProtectedField("ForceCreateRationDocuments")]
    [BrowsableField("IsProduction", false)]
    [BrowsableField("WithdrawalLimit", false)]
    [BrowsableField("TempPriority", false)]
    [BrowsableField("IsForExport", false)]
    [BrowsableField("EnableFormulaSearchField", false)]
    [BrowsableField("ReOrganizeFormulaName", false)]
    [BrowsableField("UsePreviousConnections", false)]
    [BrowsableField("FolderId", false)]
    [BrowsableField("StopAllCalculationWhenError", false)]
    [BrowsableField("ForceCreateRationDocuments", false)]
    [BrowsableField("Level", false)]
    [AlwaysAvailableField("ValueToOptimize")]
    [AlwaysAvailableField("DomainSubTypeName")]
    [AlwaysAvailableField("Code")]
    [AlwaysAvailableField("Name")]
    [AlwaysAvailableField("Description")]
    [AlwaysAvailableField("SetOptimizationOn")]
    [AlwaysAvailableField("UnitIdentifier")]
    [AlwaysAvailableField("MaximumNumberOfIterations")]
    [AlwaysAvailableField("MaximumPercentageViolationEquationalConstraint")]
    [AlwaysAvailableField("OutputPrecision")]
    [AlwaysAvailableField("OutputDecimalSeparator")]
    [AlwaysAvailableField("Language")]
    [AlwaysAvailableField("Price")]
    [AlwaysAvailableField("PricePerUnitIdentifierName")]
    [AlwaysAvailableField("PricePerUnitProductIdentifierName")]            
    [RefMapId(RefMappingIdentifier.NutrientSelectionFeedingSheet)]
    [RefMapId(RefMappingIdentifier.ParameterSelectionFeedingSheet)]
    [AlwaysAvailableField("NutrientSelectionFeedingSheet")]
    [AlwaysAvailableField("ParameterSelectionFeedingSheet")]
    [AlwaysAvailableField("UndefinedParameterValueFormulaId")]
    [AlwaysAvailableField("FeedingSheetMaxComplementMaterials")]
    [AlwaysAvailableField("TotalBalancedMinimum")]
    [AlwaysAvailableField("TotalBalancedMaximum")]
    [AlwaysAvailableField("TotalBalancedConstraintTypeName")]
    [AlwaysAvailableField("RobotFeedingMinimum")]
    [AlwaysAvailableField("RobotFeedingMaximum")]
    [AlwaysAvailableField("RobotFeedingTotalMinimum")]
    [AlwaysAvailableField("RobotFeedingTotalMaximum")]
    [AlwaysAvailableField("FormulateRationsAsConcentrates")]
    [AlwaysAvailableField("CompositionViewName")]
    [AlwaysAvailableField("AnalysisViewName")]
    [AlwaysAvailableField("OptimizationOnName")]
    [AlwaysAvailableField("ApplyFactor100ToComposition")]
    [AlwaysAvailableField("DisplayDomainPosition")]
    [AlwaysAvailableField("ImageId")]
    [AlwaysAvailableField("UseProduct")]
    [Serializable]
    public sealed class RationTemplate : FormulaTemplate, IHasDomainSubType<BestmixRationSubType>, IHasFeedingSheet
    {
        #region Fields

        /// <summary>
        /// Backing fields. Several come in pairs: a stored value marked DatabaseField on its
        /// property, and a "Visual" counterpart whose property has no DatabaseField but shares the
        /// same FieldToken.
        /// </summary>
        private int? _undefinedParameterValueFormulaId;
        private NutrientSelectionFeedingSheetValueCollection _nutrientSelectionFeedingSheet;
        private ParameterSelectionFeedingSheetValueCollection _parameterSelectionFeedingSheet;
        private int? _feedingSheetEquationId;
        private short? _feedingSheetMaxComplementMaterials;
        /// <summary>
        /// Typed int? while the stored FeedingSheetMaxComplementMaterials is short?, and this class
        /// does no conversion between the two.
        /// </summary>
        private int? _visualFeedingSheetMaxComplementMaterials;
        private double? _totalBalancedMinimum;
        private double? _totalBalancedVisualMinimum;
        private double? _totalBalancedMaximum;
        private double? _totalBalancedVisualMaximum;
        private string _totalBalancedConstraintTypeName;
        private double? _robotFeedingMinimum;
        private double? _robotFeedingVisualMinimum;
        private double? _robotFeedingMaximum;
        private double? _robotFeedingVisualMaximum;
        private double? _robotFeedingTotalMinimum;
        private double? _robotFeedingVisualTotalMinimum;
        private double? _robotFeedingTotalMaximum;
        private double? _robotFeedingVisualTotalMaximum;
        private double? _visualFeedingSheetValue;
        private bool _formulateRationsAsConcentrates;
        private string _compositionViewName;
        private string _analysisViewName;
        /// <summary>
        /// Backs OptimizationOnName; the field name simply omits the "Name" suffix.
        /// </summary>
        private string _optimizationOn;
        private bool _applyFactor100ToComposition;
        private bool _useProduct;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty template. Base initialization runs first, then both feeding-sheet
        /// collections are replaced with new empty instances through their setters.
        /// </summary>
        public RationTemplate()
        {
            InitializeFormulaTemplate();

            // Non-null empty collections matter because FeedingSheetEquationRequired calls Any()
            // on this collection, and LINQ's Any throws ArgumentNullException on a null source.
            NutrientSelectionFeedingSheet = new NutrientSelectionFeedingSheetValueCollection();
            ParameterSelectionFeedingSheet = new ParameterSelectionFeedingSheetValueCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Rebuilt from Code on every read rather than cached, so it follows Code immediately.
        /// JsonIgnore keeps it out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        /// <summary>
        /// Derived from FolderId on every read, which is why the FolderId setter raises a
        /// SecurityKey notification.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]				
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get => base.FolderId;
            // The early return skips both the store and the SecurityKey notification when the
            // folder is unchanged. Otherwise the base setter stores the value, and SecurityKey is
            // notified because bindings to it cannot see the FolderId change on their own.
            set
            {
                if (FolderId == value)
                {
                    return;
                }

                base.FolderId = value;
                NotifyOfPropertyChange(() => SecurityKey);
            }
        }

        #region UndefinedParameterValue Properties

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Parameter")]
        public override int? UndefinedParameterValueFormulaId
        {
            get => _undefinedParameterValueFormulaId;
            // The two derived lookups are notified before the id itself, so listeners to either
            // one re-read the object for the new id.
            set
            {
                if (_undefinedParameterValueFormulaId == value)
                {
                    return;
                }

                _undefinedParameterValueFormulaId = value;
                NotifyOfPropertyChange(() => UndefinedParameterValueRation);
                NotifyOfPropertyChange(() => UndefinedParameterValueFormula);
                NotifyOfPropertyChange(() => UndefinedParameterValueFormulaId);
            }
        }
		
        /// <summary>
        /// Resolves the referenced ration from the id on each read through GetListObject, so it
        /// always matches the current id and nothing is cached here.
        /// </summary>
        [JsonIgnore]
        public ListRation UndefinedParameterValueRation => GetListObject<ListRation>(UndefinedParameterValueFormulaId, true);

        /// <summary>
        /// Exposes the same ListRation object through the IListFormula type the base class
        /// declares.
        /// </summary>
        [JsonIgnore]
        public override IListFormula UndefinedParameterValueFormula => UndefinedParameterValueRation;

        #endregion

        /// <summary>
        /// Fixed to the Ration domain type for every instance of this template.
        /// </summary>
        [JsonIgnore]
        public override NorrorelDomainType ForDomainType => BestmixDomainType.Ration;

        #region FeedingSheet Properties

        /// <summary>
        /// True as soon as the nutrient selection holds at least one entry. The collection must
        /// stay non-null, or this getter throws.
        /// </summary>
        [JsonIgnore]
        public bool FeedingSheetEquationRequired => NutrientSelectionFeedingSheet.Any();

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(RefMappingIdentifier.NutrientSelectionFeedingSheet)]
        public NutrientSelectionFeedingSheetValueCollection NutrientSelectionFeedingSheet
        {
            get => _nutrientSelectionFeedingSheet;
            set
            {
                // Static Equals returns true for the same reference or for both null, so assigning
                // the same instance again raises nothing. Adding to or removing from the
                // collection in place also raises no notification from this property.
                if (Equals(_nutrientSelectionFeedingSheet, value))
                {
                    return;
                }

                _nutrientSelectionFeedingSheet = value;

                // FeedingSheetEquationRequired is computed from this collection, so it is notified
                // along with the collection itself.
                NotifyOfPropertyChange(() => FeedingSheetEquationRequired);
                NotifyOfPropertyChange(() => NutrientSelectionFeedingSheet);
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(RefMappingIdentifier.ParameterSelectionFeedingSheet)]
        public ParameterSelectionFeedingSheetValueCollection ParameterSelectionFeedingSheet
        {
            get => _parameterSelectionFeedingSheet;
            set
            {
                if (Equals(_parameterSelectionFeedingSheet, value))
                {
                    return;
                }

                _parameterSelectionFeedingSheet = value;

                // No computed property reads this collection, so only its own notification is
                // raised.
                NotifyOfPropertyChange(() => ParameterSelectionFeedingSheet);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_FeedingSheetEquation")]
        public int? FeedingSheetEquationId
        {
            get => _feedingSheetEquationId;
            set
            {
                if (_feedingSheetEquationId == value)
                {
                    return;
                }

                // FeedingSheetEquation is looked up from this id, so it is notified before the id
                // itself.
                _feedingSheetEquationId = value;
                NotifyOfPropertyChange(() => FeedingSheetEquation);
                NotifyOfPropertyChange(() => FeedingSheetEquationId);
            }
        }

        /// <summary>
        /// Shares its FieldToken with FeedingSheetEquationId, so both the id and the resolved
        /// equation map to the same field label.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_FeedingSheetEquation")]
        public ListEquation FeedingSheetEquation => GetListObject<ListEquation>(FeedingSheetEquationId, true);

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaxNumberMaterialsToBalance")]
        public short? FeedingSheetMaxComplementMaterials
        {
            get => _feedingSheetMaxComplementMaterials;
            set
            {
                if (_feedingSheetMaxComplementMaterials == value)
                {
                    return;
                }

                _feedingSheetMaxComplementMaterials = value;
                NotifyOfPropertyChange(() => FeedingSheetMaxComplementMaterials);
            }
        }
        
        /// <summary>
        /// Unlike the stored value above, this has no DatabaseField or ProtectedField attribute. It
        /// only shares the field token.
        /// </summary>
        [FieldToken("Field_MaxNumberMaterialsToBalance")]
        public int? VisualFeedingSheetMaxComplementMaterials
        {
            get => _visualFeedingSheetMaxComplementMaterials;
            set
            {
                if (_visualFeedingSheetMaxComplementMaterials == value)
                {
                    return;
                }

                _visualFeedingSheetMaxComplementMaterials = value;
                NotifyOfPropertyChange(() => VisualFeedingSheetMaxComplementMaterials);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_TotalMinimum")]
        public double? TotalBalancedMinimum
        {
            get => _totalBalancedMinimum;
            set
            {
                // Comparison uses lifted nullable equality. Setting null when the value is already
                // null returns early, while setting double.NaN twice stores it and notifies both
                // times, because NaN == NaN is false.
                if (_totalBalancedMinimum == value)
                {
                    return;
                }

                _totalBalancedMinimum = value;
                NotifyOfPropertyChange(() => TotalBalancedMinimum);
            }
        }

        /// <summary>
        /// Visual counterpart of TotalBalancedMinimum with the same token. Nothing in this class
        /// copies values between the two.
        /// </summary>
        [FieldToken("Field_TotalMinimum")]
        public double? TotalBalancedVisualMinimum
        {
            get => _totalBalancedVisualMinimum;
            set
            {
                if (_totalBalancedVisualMinimum == value)
                {
                    return;
                }

                _totalBalancedVisualMinimum = value;
                NotifyOfPropertyChange(() => TotalBalancedVisualMinimum);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_TotalMaximum")]
        public double? TotalBalancedMaximum
        {
            get => _totalBalancedMaximum;

            set
            {
                if (_totalBalancedMaximum == value)
                {
                    return;
                }

                _totalBalancedMaximum = value;
                NotifyOfPropertyChange(() => TotalBalancedMaximum);
            }
        }

        [FieldToken("Field_TotalMaximum")]
        public double? TotalBalancedVisualMaximum
        {
            get => _totalBalancedVisualMaximum;
            set
            {
                if (_totalBalancedVisualMaximum == value)
                {
                    return;
                }

                _totalBalancedVisualMaximum = value;
                NotifyOfPropertyChange(() => TotalBalancedVisualMaximum);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_TotalBalancedConstraintType")]
        public string TotalBalancedConstraintTypeName
        {
            get => _totalBalancedConstraintTypeName;
            set
            {
                // The comparison is ordinal, so "Absolute" and "absolute" count as different
                // values and raise notifications.
                if (string.Equals(_totalBalancedConstraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _totalBalancedConstraintTypeName = value;
                // TotalBalancedConstraintType is computed from this name, so it is notified before
                // the name.
                NotifyOfPropertyChange(() => TotalBalancedConstraintType);
                NotifyOfPropertyChange(() => TotalBalancedConstraintTypeName);
            }
        }
        
        /// <summary>
        /// Robot-feeding bounds follow the same stored/visual pairing as the balanced totals above:
        /// a protected DatabaseField value plus an unpersisted visual twin.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_RobotFeedingMinimum")]
        public double? RobotFeedingMinimum
        {
            get => _robotFeedingMinimum;
            set
            {
                if (_robotFeedingMinimum == value)
                {
                    return;
                }

                _robotFeedingMinimum = value;
                NotifyOfPropertyChange(() => RobotFeedingMinimum);
            }
        }

        [FieldToken("Field_RobotFeedingMinimum")]
        public double? RobotFeedingVisualMinimum
        {
            get => _robotFeedingVisualMinimum;
            set
            {
                if (_robotFeedingVisualMinimum == value)
                {
                    return;
                }

                _robotFeedingVisualMinimum = value;
                NotifyOfPropertyChange(() => RobotFeedingVisualMinimum);
            }
        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_RobotFeedingMaximum")]
        public double? RobotFeedingMaximum
        {
            get => _robotFeedingMaximum;

            set
            {
                if (_robotFeedingMaximum == value)
                {
                    return;
                }

                _robotFeedingMaximum = value;
                NotifyOfPropertyChange(() => RobotFeedingMaximum);
            }
        }

        [FieldToken("Field_RobotFeedingMaximum")]
        public double? RobotFeedingVisualMaximum
        {
            get => _robotFeedingVisualMaximum;
            set
            {
                if (_robotFeedingVisualMaximum == value)
                {
                    return;
                }

                _robotFeedingVisualMaximum = value;
                NotifyOfPropertyChange(() => RobotFeedingVisualMaximum);
            }
        }


        /// <summary>
        /// Reuses the Field_TotalMinimum token also carried by TotalBalancedMinimum, so both show
        /// the same field label.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_TotalMinimum")]
        public double? RobotFeedingTotalMinimum
        {
            get => _robotFeedingTotalMinimum;
            set
            {
                if (_robotFeedingTotalMinimum == value)
                {
                    return;
                }

                _robotFeedingTotalMinimum = value;
                NotifyOfPropertyChange(() => RobotFeedingTotalMinimum);
            }
        }

        [FieldToken("Field_TotalMinimum")]
        public double? RobotFeedingVisualTotalMinimum
        {
            get => _robotFeedingVisualTotalMinimum;
            set
            {
                if (_robotFeedingVisualTotalMinimum == value)
                {
                    return;
                }

                _robotFeedingVisualTotalMinimum = value;
                NotifyOfPropertyChange(() => RobotFeedingVisualTotalMinimum);
            }
        }

        /// <summary>
        /// Reuses the Field_TotalMaximum token of TotalBalancedMaximum.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_TotalMaximum")]
        public double? RobotFeedingTotalMaximum
        {
            get => _robotFeedingTotalMaximum;

            set
            {
                if (_robotFeedingTotalMaximum == value)
                {
                    return;
                }

                _robotFeedingTotalMaximum = value;
                NotifyOfPropertyChange(() => RobotFeedingTotalMaximum);
            }
        }

        [FieldToken("Field_TotalMaximum")]
        public double? RobotFeedingVisualTotalMaximum
        {
            get => _robotFeedingVisualTotalMaximum;
            set
            {
                if (_robotFeedingVisualTotalMaximum == value)
                {
                    return;
                }

                _robotFeedingVisualTotalMaximum = value;
                NotifyOfPropertyChange(() => RobotFeedingVisualTotalMaximum);
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TotalBalancedConstraintType
        {
            // A null name falls back to Absolute; any other name goes through GetByName. The
            // default is therefore Absolute even though no name is stored.
            get
            {
                return TotalBalancedConstraintTypeName != null
                    ? BestmixFormulaMaterialConstraintType.GetByName(TotalBalancedConstraintTypeName)
                    : BestmixFormulaMaterialConstraintType.Absolute;
            }
            set
            {
                // Compares against the computed value, not the stored name. With a null name,
                // assigning Absolute finds Equals(Absolute, Absolute) true and returns, so the
                // name stays null.
                if (Equals(TotalBalancedConstraintType, value))
                {
                    return;
                }

                // Stores only the name; the name setter performs the ordinal check and its own
                // notifications. Assigning null clears the name, after which the getter reports
                // Absolute again.
                TotalBalancedConstraintTypeName = value == null
                    ? null
                    : value.Name;

                NotifyOfPropertyChange(() => TotalBalancedConstraintType);
            }
        }

        /// <summary>
        /// Carries no DatabaseField or FieldToken attribute, so it is a plain in-memory value next
        /// to the persisted feeding-sheet settings.
        /// </summary>
        public double? VisualFeedingSheetValue
        {
            get => _visualFeedingSheetValue;
            set
            {
                if (_visualFeedingSheetValue == value)
                {
                    return;
                }

                _visualFeedingSheetValue = value;
                NotifyOfPropertyChange(() => VisualFeedingSheetValue);
            }
        }

        /// <summary>
        /// True for every subtype except AbsoluteRation, compared by name with ordinal string
        /// inequality. A null subtype name also counts as not applicable.
        /// </summary>
        [JsonIgnore]
        public bool FeedingSheetNotApplicableForType => DomainSubTypeName != BestmixRationSubType.AbsoluteRation.Name;

        #endregion

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_FormulateRationsAsConcentrates")]
        public bool FormulateRationsAsConcentrates
        {
            get => _formulateRationsAsConcentrates;
            set
            {
                if (_formulateRationsAsConcentrates == value)
                {
                    return;
                }

                // Both HasAdditionalExtraInformation and HasConcentrateOption read this flag, so
                // each is notified before the flag itself.
                _formulateRationsAsConcentrates = value;
                NotifyOfPropertyChange(() => HasAdditionalExtraInformation);
                NotifyOfPropertyChange(() => HasConcentrateOption);
                NotifyOfPropertyChange(() => FormulateRationsAsConcentrates);
            }
        }

        /// <summary>
        /// EnumNameField links this stored string to the typed CompositionView property, which
        /// resolves the name on every read.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_CompositionView")]
        [EnumNameField(nameof(CompositionView))]
        [AlwaysAvailableField]
        public string CompositionViewName
        {
            get => _compositionViewName;
            set
            {
                if (string.Equals(_compositionViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _compositionViewName = value;
                NotifyOfPropertyChange(() => CompositionView);
                NotifyOfPropertyChange(() => CompositionViewName);
            }
        }
        /// <summary>
        /// Passes the stored name straight to GetByName. Unlike TotalBalancedConstraintType, there
        /// is no null fallback in this class.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_CompositionView")]
        public BestmixFormulaCompositionView CompositionView => BestmixFormulaCompositionView.GetByName(CompositionViewName);

        /// <summary>
        /// Lacks the property-level AlwaysAvailableField that CompositionViewName carries; the
        /// class-level attribute list still names it.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_AnalysisView")]
        [EnumNameField(nameof(AnalysisView))]
        public string AnalysisViewName
        {
            get => _analysisViewName;
            set
            {
                if (string.Equals(_analysisViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _analysisViewName = value;
                NotifyOfPropertyChange(() => AnalysisView);
                NotifyOfPropertyChange(() => AnalysisViewName);
            }
        }
        [JsonIgnore]
        [FieldToken("Field_AnalysisView")]
        public BestmixFormulaAnalysisView AnalysisView => BestmixFormulaAnalysisView.GetByName(AnalysisViewName);

        [DatabaseField]
        [FieldToken("Field_OptimizationOn")]
        [EnumNameField(nameof(OptimizationOn))]
        public string OptimizationOnName
        {
            // Reads the _optimizationOn field, whose name differs from this property's.
            get => _optimizationOn;
            set
            {
                if (string.Equals(_optimizationOn, value, StringComparison.Ordinal))
                {
                    return;
                }

                _optimizationOn = value;
                NotifyOfPropertyChange(() => OptimizationOn);
                NotifyOfPropertyChange(() => OptimizationOnName);
            }
        }
        /// <summary>
        /// Resolved from OptimizationOnName on each read, the same way as the two view properties
        /// above.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_OptimizationOn")]
        public BestmixFormulaOptimizationOn OptimizationOn => BestmixFormulaOptimizationOn.GetByName(OptimizationOnName);

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ApplyFactor100ToComposition")]
        public bool ApplyFactor100ToComposition
        {
            get => _applyFactor100ToComposition;
            set
            {
                if (_applyFactor100ToComposition == value)
                {
                    return;
                }

                _applyFactor100ToComposition = value;
                NotifyOfPropertyChange(() => ApplyFactor100ToComposition);
            }
        }

        /// <summary>
        /// With concentrates off, this equals the base result. With concentrates on, it is also
        /// true when any extra general parameter value has AdditionalBasis or AdditionalConcentrate
        /// set. For example, a base result of false and one entry with AdditionalConcentrate true
        /// gives true only while FormulateRationsAsConcentrates is true.
        /// </summary>
        [JsonIgnore]
        public override bool HasAdditionalExtraInformation => FormulateRationsAsConcentrates 
                                                              ? base.HasAdditionalExtraInformation 
                                                                || ExtraGeneralParameterInformationValues.Any(x => x.AdditionalBasis)
                                                                || ExtraGeneralParameterInformationValues.Any(x => x.AdditionalConcentrate)
                                                              : base.HasAdditionalExtraInformation;

        /// <summary>
        /// Mirrors FormulateRationsAsConcentrates directly, which is why that setter notifies this
        /// property.
        /// </summary>
        [JsonIgnore]
        public override bool HasConcentrateOption => FormulateRationsAsConcentrates;

        #region Product support

        /// <summary>
        /// Overrides the base UseProduct with its own backing field, so the value is stored and
        /// notified here rather than in the base class.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_UseProductRation")]
        public override bool UseProduct
        {
            get => _useProduct;
            set
            {
                if (_useProduct == value)
                {
                    return;
                }

                _useProduct = value;
                NotifyOfPropertyChange(() => UseProduct);
            }
        }

        /// <summary>
        /// Points back to the Ration domain type, the same value as ForDomainType.
        /// </summary>
        [JsonIgnore]
        public override NorrorelDomainType RelatedDomainType => BestmixDomainType.Ration;

        #endregion

        #endregion
    }    
}
