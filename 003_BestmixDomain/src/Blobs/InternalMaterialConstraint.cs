/*
 * Holds one internal material constraint as a blob value that raises change notifications. It
 * stores six numeric bounds, a constraint type name, a push-pull framework id, an optional
 * nutrient id and a set of extra constraints, each marked as a database field with a short JSON
 * name. Alongside these it keeps visual copies, cost figures, usage count, order and a label
 * override, which carry no such markings. The subtype name drives the domain key, the code, both
 * enum lookups, whether a constraint counts as defined and the default label. The constraint type
 * name decides which of seven visual amount slots VisualAmountOnType returns. Most setters skip
 * equal values, then store the field and notify every read-only property computed from it, so
 * bound views refresh derived values too.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// The interfaces expose the same instance through restriction, min/max, limit, sensitivity,
    /// domain key and detail-info views, so consumers can handle it next to other constraint kinds.
    /// </summary>
    public sealed class InternalMaterialConstraint : BlobValue, IHasRestriction, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasGetConstraintDetailInfo
    {
        /// <summary>
        /// Starting with an empty ExtraConstraints lets HasConstraintDefined read
        /// NumeratorConstraints on a fresh Ratio or MainRatio instance without meeting a null
        /// collection.
        /// </summary>
        public InternalMaterialConstraint()
        {
            Constraints = new ExtraConstraints();
        }

        #region Domain Properties

        /// <summary>
        /// The key is computed from Id and DomainSubTypeName, the two DomainKeyField members in
        /// their declared order. Because it is never stored, the setters of both inputs must raise
        /// its notification themselves.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey { get { return CreateDomainKey(Id, DomainSubTypeName); } }

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [DatabaseField]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                // Returning early on an equal Id keeps listeners from receiving notifications when
                // nothing changed.
                if (id == value)
                    return;

                id = value;
                // DomainKey and Code both embed Id, so they are announced along with Id itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => Id);
            }
        }

        /// <summary>
        /// No domain type is attached to this constraint; the property always yields null.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => null;

        [JsonIgnore]
        public string Code
        {
            // Subtype name and Id are joined with no separator. For example, subtype name "A" with
            // Id 3 gives "A3". A null subtype name gives just "3".
            get { return $"{DomainSubTypeName}{Id}"; }
        }

        [JsonIgnore]
        public bool Use
        {
            // Use mirrors HasConstraintDefined. The setter stores nothing and only raises a
            // notification when the given value differs, so assigning Use never changes what it
            // reports.
            get => HasConstraintDefined;
            set
            {
                if (Use == value)
                    return;

                NotifyOfPropertyChange(() => Use);
            }
        }

        [JsonIgnore]
        [ProtectedField]
        [RequiredField]
        [DomainKeyField(2)]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainSubType")]
        [JsonProperty("ET")]
        public string DomainSubTypeName
        {
            get
            {
                return _domainSubTypeName;
            }
            set
            {
                // string.Equals compares ordinally, and two nulls count as equal, so clearing an
                // already-null name is a no-op.
                if (string.Equals(_domainSubTypeName, value))
                    return;

                _domainSubTypeName = value;
                // Every property read from the subtype name is announced here: key, code, both
                // enum views, HasConstraintDefined (which branches on Ratio/MainRatio) and Use.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(()=> ExtraConstraintTypeName);
                NotifyOfPropertyChange(() => ExtraConstraintType);
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(()=> HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        [JsonIgnore]
        public string ExtraConstraintTypeName { get { return DomainSubTypeName; } }

        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType { get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); } }

        [JsonIgnore]
        [FieldToken("Field_Type")]
        public BestmixInternalMaterialConstraintType ExtraConstraintType { get { return BestmixInternalMaterialConstraintType.GetByName(DomainSubTypeName); } }

        [JsonProperty("C")]
        [DatabaseField]
        public ExtraConstraints Constraints
        {
            get => _extraConstraints;
            set
            {
                // Equals(object, object) uses the ExtraConstraints equality, which is reference
                // equality unless that type overrides it. Replacing the set with an equal one
                // therefore raises nothing.
                if (Equals(_extraConstraints, value))
                    return;

                _extraConstraints = value;
                // For Ratio and MainRatio subtypes, HasConstraintDefined counts numerator
                // constraints in this set, so swapping the set can flip it and Use.
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => Constraints);
            }
        }

        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get { return _min; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a number as
                // different, so going from null to 0 is a real change and does notify.
                if (Nullable.Equals(_min, value))
                    return;

                _min = value;
                // Each of the six stored bounds feeds HasRestrictionDefined, which in turn feeds
                // HasConstraintDefined and Use, so all three are raised before the bound's own
                // name.
                NotifyOfPropertyChange(() => HasRestrictionDefined);
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => Minimum);
            }
        }

        /// <summary>
        /// The visual copies are independent values with only their own notification; writing one
        /// changes no stored bound and no derived flag.
        /// </summary>
        public double? VisualMinimum
        {
            get { return _visualMin; }
            set
            {
                if (Nullable.Equals(_visualMin, value))
                    return;

                _visualMin = value;
                NotifyOfPropertyChange(() => VisualMinimum);
            }
        }

        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get { return _max; }
            set
            {
                if (Nullable.Equals(_max, value))
                    return;

                _max = value;
                NotifyOfPropertyChange(() => HasRestrictionDefined);
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => Maximum);
            }
        }

        public double? VisualMaximum
        {
            get { return _visualMax; }
            set
            {
                if (Nullable.Equals(_visualMax, value))
                    return;

                _visualMax = value;
                NotifyOfPropertyChange(() => VisualMaximum);
            }
        }

        [JsonProperty("LL")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public double? LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                if (Nullable.Equals(_lowerLimit, value))
                    return;

                _lowerLimit = value;
                NotifyOfPropertyChange(() => HasRestrictionDefined);
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => LowerLimit);
            }
        }

        public double? VisualLowerLimit
        {
            get { return _visualLowerLimit; }
            set
            {
                if (Nullable.Equals(_visualLowerLimit, value))
                    return;

                _visualLowerLimit = value;
                NotifyOfPropertyChange(() => VisualLowerLimit);
            }
        }

        [JsonProperty("UL")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public double? UpperLimit
        {
            get { return _upperLimit; }
            set
            {
                if (Nullable.Equals(_upperLimit, value))
                    return;

                _upperLimit = value;
                NotifyOfPropertyChange(() => HasRestrictionDefined);
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => UpperLimit);
            }
        }

        public double? VisualUpperLimit
        {
            get { return _visualUpperLimit; }
            set
            {
                if (Nullable.Equals(_visualUpperLimit, value))
                    return;

                _visualUpperLimit = value;
                NotifyOfPropertyChange(() => VisualUpperLimit);
            }
        }

        /// <summary>
        /// No limit type is associated; the value is always null.
        /// </summary>
        [JsonIgnore]
        public int? LimitTypeId => null;

        /// <summary>
        /// Root minimum and maximum count toward HasRestrictionDefined just like the other four
        /// bounds, so setting only a root bound already makes the constraint defined.
        /// </summary>
        [JsonProperty("RMin")]
        [DatabaseField]
        [FieldToken("Field_RootMin")]
        public double? RootMinimum
        {
            get { return _rootMinimum; }
            set
            {
                if (Nullable.Equals(_rootMinimum, value))
                    return;

                _rootMinimum = value;
                NotifyOfPropertyChange(() => HasRestrictionDefined);
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => RootMinimum);
            }
        }

        public double? VisualRootMinimum
        {
            get { return _visualRootMinimum; }
            set
            {
                if (Nullable.Equals(_visualRootMinimum, value))
                    return;

                _visualRootMinimum = value;
                NotifyOfPropertyChange(() => VisualRootMinimum);
            }
        }

        [JsonProperty("RMax")]
        [DatabaseField]
        [FieldToken("Field_RootMax")]
        public double? RootMaximum
        {
            get { return _rootMaximum; }
            set
            {
                if (Nullable.Equals(_rootMaximum, value))
                    return;

                _rootMaximum = value;
                NotifyOfPropertyChange(() => HasRestrictionDefined);
                NotifyOfPropertyChange(() => HasConstraintDefined);
                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => RootMaximum);
            }
        }

        public double? VisualRootMaximum
        {
            get { return _visualRootMaximum; }
            set
            {
                if (Nullable.Equals(_visualRootMaximum, value))
                    return;

                _visualRootMaximum = value;
                NotifyOfPropertyChange(() => VisualRootMaximum);
            }
        }

        [JsonProperty("ConstraintType")]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get { return constraintTypeName; }
            set
            {
                if (string.Equals(constraintTypeName, value))
                    return;

                constraintTypeName = value;
                // Every Is* flag and VisualAmountOnType are computed from the resolved
                // ConstraintType, so a new name must announce them all.
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => IsAbsolute);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => IsAbsoluteDM);
                NotifyOfPropertyChange(() => IsAbsoluteRef);
                NotifyOfPropertyChange(() => IsAmountMain);
                NotifyOfPropertyChange(() => IsAmountDMMain);
                NotifyOfPropertyChange(() => IsAmountRefMain);
                NotifyOfPropertyChange(() => IsAmountConcentrate);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        [JsonIgnore]
        public BestmixFormulaExtraMaterialConstraintType ConstraintType
        {
            // A null name resolves to AmountMain. A new instance therefore reports IsAmountMain as
            // true, and VisualAmountOnType returns VisualAmountPercentage.
            get { return ConstraintTypeName != null ? BestmixFormulaExtraMaterialConstraintType.GetByName(ConstraintTypeName) : BestmixFormulaExtraMaterialConstraintType.AmountMain; }
            set
            {
                // The comparison uses the resolved type, not the stored name. Assigning AmountMain
                // while the name is null returns early and leaves the name null, which still reads
                // back as AmountMain.
                if (Equals(ConstraintType, value))
                    return;

                // Assigning null stores a null name, which the getter again resolves to
                // AmountMain. This goes through ConstraintTypeName, so those notifications fire as
                // well as the ones below.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(() => IsAbsolute);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => IsAbsoluteDM);
                NotifyOfPropertyChange(() => IsAbsoluteRef);
                NotifyOfPropertyChange(() => IsAmountMain);
                NotifyOfPropertyChange(() => IsAmountDMMain);
                NotifyOfPropertyChange(() => IsAmountRefMain);
                NotifyOfPropertyChange(() => IsAmountConcentrate);
                NotifyOfPropertyChange(() => ConstraintType);
            }
        }

        /// <summary>
        /// Only stored and announced; nothing in this class reads the framework id.
        /// </summary>
        [JsonProperty("PPF")]
        [DatabaseField]
        [FieldToken("Field_PushPullFramework")]
        public int PushPullFrameworkId
        {
            get { return _pushPullFrameworkId; }
            set
            {
                if (_pushPullFrameworkId == value)
                    return;

                _pushPullFrameworkId = value;
                NotifyOfPropertyChange(() => PushPullFrameworkId);
            }
        }
        
        [JsonProperty("N")]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int? NutrientId
        {
            get => _nutrientId;
            set
            {
                // The lifted int? comparison treats null against null as equal, and null against
                // any number, zero included, as a change.
                if (_nutrientId == value)
                    return;

                _nutrientId = value;
                // Nutrient is resolved from the id, so it is announced before the id itself.
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        /// <summary>
        /// The list object is fetched on each read; with no id it is null without a lookup.
        /// GetConstraintDetailInfo relies on this null to fall back to its default label.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => NutrientId == null ? null : GetListObject<ListNutrient>(NutrientId);

        #endregion

        #region Business Properties

        [JsonIgnore]
        public bool HasConstraintDefined
        {
            get
            {
                // Ratio and MainRatio are defined only by having at least two numerator
                // constraints, and bounds are ignored. A Ratio with one numerator and Minimum 5
                // reports false, while one with two numerators and no bounds reports true. Every
                // other subtype uses the bounds check.
                if (DomainSubTypeName == BestmixInternalMaterialConstraintType.Ratio.Name || DomainSubTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name)
                    return Constraints.NumeratorConstraints.Count >= 2;

                return HasRestrictionDefined;
            }
        }

        [JsonIgnore]
        public bool HasRestrictionDefined
        {
            // True when any of the six stored bounds has a value, a zero bound included. Visual
            // copies and cost values never count.
            get { return Minimum.HasValue || Maximum.HasValue || LowerLimit.HasValue || UpperLimit.HasValue || RootMinimum.HasValue || RootMaximum.HasValue; }
        }

        public double? VisualAmountAbsolute
        {
            get
            {
                return _visualAmountAbsolute;
            }
            set
            {
                if (Nullable.Equals(_visualAmountAbsolute, value))
                    return;

                _visualAmountAbsolute = value;
                // VisualAmountOnType may be returning this slot for the current constraint type,
                // so it is announced alongside the slot.
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountAbsolute);
            }
        }

        public double? VisualAmountAbsoluteDM
        {
            get
            {
                return _visualAmountAbsoluteDM;
            }
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteDM, value))
                    return;

                _visualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountAbsoluteDM);
            }
        }

        public double? VisualAmountAbsoluteRef
        {
            get
            {
                return _visualAmountAbsoluteRef;
            }
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteRef, value))
                    return;

                _visualAmountAbsoluteRef = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountAbsoluteRef);
            }
        }

        public double? VisualAmountPercentage
        {
            get
            {
                return _visualAmountPercentage;
            }
            set
            {
                if (Nullable.Equals(_visualAmountPercentage, value))
                    return;

                _visualAmountPercentage = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountPercentage);
            }
        }

        public double? VisualAmountPercentageDM
        {
            get
            {
                return _visualAmountPercentageDM;
            }
            set
            {
                if (Nullable.Equals(_visualAmountPercentageDM, value))
                    return;

                _visualAmountPercentageDM = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountPercentageDM);
            }
        }

        public double? VisualAmountPercentageRef
        {
            get
            {
                return _visualAmountPercentageRef;
            }
            set
            {
                if (Nullable.Equals(_visualAmountPercentageRef, value))
                    return;

                _visualAmountPercentageRef = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountPercentageRef);
            }
        }

        public double? VisualAmountPercentageConcentrate
        {
            get
            {
                return _visualAmountPercentageConcentrate;
            }
            set
            {
                if (Nullable.Equals(_visualAmountPercentageConcentrate, value))
                    return;

                _visualAmountPercentageConcentrate = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountPercentageConcentrate);
            }
        }

        [JsonIgnore]
        public double? VisualAmountOnType
        {
            get
            {
                // The checks run in a fixed order and return the first match. Each flag tests a
                // different constraint type, except that IsAmountMain accepts two, so at most one
                // branch applies.
                if (IsAbsolute)
                    return VisualAmountAbsolute;

                if (IsAbsoluteDM)
                    return VisualAmountAbsoluteDM;

                if (IsAbsoluteRef)
                    return VisualAmountAbsoluteRef;

                // AmountMain and AmountExternalSum both land on VisualAmountPercentage through
                // IsAmountMain.
                if (IsAmountMain)
                    return VisualAmountPercentage;

                if (IsAmountDMMain)
                    return VisualAmountPercentageDM;

                if (IsAmountRefMain)
                    return VisualAmountPercentageRef;

                if (IsAmountConcentrate)
                    return VisualAmountPercentageConcentrate;

                // Reached for any constraint type that none of the seven flags covers.
                return null;
            }
        }

        /// <summary>
        /// The three cost values and their visual copies stand apart from the bounds: they raise
        /// only their own notification and feed no derived property.
        /// </summary>
        public double? CostUnit
        {
            get { return _costUnit; }

            set
            {
                if (Nullable.Equals(_costUnit, value))
                    return;

                _costUnit = value;
                NotifyOfPropertyChange(() => CostUnit);
            }
        }

        public double? CostFrom
        {
            get { return _costFrom; }

            set
            {
                if (Nullable.Equals(_costFrom, value))
                    return;

                _costFrom = value;
                NotifyOfPropertyChange(() => CostFrom);
            }
        }

        public double? CostTill
        {
            get { return _costTill; }

            set
            {
                if (Nullable.Equals(_costTill, value))
                    return;

                _costTill = value;
                NotifyOfPropertyChange(() => CostTill);
            }
        }

        public double? VisualCostUnit
        {
            get { return _visualCostUnit; }

            set
            {
                if (Nullable.Equals(_visualCostUnit, value))
                    return;

                _visualCostUnit = value;
                NotifyOfPropertyChange(() => VisualCostUnit);
            }
        }

        public double? VisualCostFrom
        {
            get { return _visualCostFrom; }

            set
            {
                if (Nullable.Equals(_visualCostFrom, value))
                    return;

                _visualCostFrom = value;
                NotifyOfPropertyChange(() => VisualCostFrom);
            }
        }

        public double? VisualCostTill
        {
            get { return _visualCostTill; }

            set
            {
                if (Nullable.Equals(_visualCostTill, value))
                    return;

                _visualCostTill = value;
                NotifyOfPropertyChange(() => VisualCostTill);
            }
        }

        /// <summary>
        /// A plain counter with change notification. Nothing in this class reads or updates it.
        /// </summary>
        public int NumberUsed
        {
            get
            {
                return numberUsed;
            }
            set
            {
                if (numberUsed == value)
                    return;

                numberUsed = value;
                NotifyOfPropertyChange(() => NumberUsed);
            }
        }

        /// <summary>
        /// When not null, this replaces the generated label returned by GetConstraintDetailInfo.
        /// </summary>
        public string ConstraintDetailInfoOverrule
        {
            get
            {
                return constraintNameOverrule;
            }
            set
            {
                if (string.Equals(constraintNameOverrule, value))
                    return;

                constraintNameOverrule = value;
                NotifyOfPropertyChange(() => ConstraintDetailInfoOverrule);
            }
        }

        /// <summary>
        /// Order is passed as the parameter of the Sum, Ratio and Comb labels and is appended in
        /// the default label.
        /// </summary>
        public int Order
        {
            get
            {
                return order;
            }
            set
            {
                if (order == value)
                    return;

                order = value;
                NotifyOfPropertyChange(() => Order);
            }
        }

        public string GetConstraintDetailInfo()
        {
            // The override wins whenever it is not null, and ?? checks only for null, so an empty
            // override yields an empty label.
            return ConstraintDetailInfoOverrule ?? GetConstraintName();

            // Subtypes are matched by name against the Bestmix constraint types, with main and
            // non-main variants sharing one label where both are listed.
            string GetConstraintName()
            {
                // A translated token with Order as its parameter. A null translation becomes an
                // empty string, so callers never get null from these branches.
                if (DomainSubTypeName == BestmixInternalMaterialConstraintType.MainSum.Name || DomainSubTypeName == BestmixInternalMaterialConstraintType.Sum.Name)
                    return BestmixToken.Field_Sum.WithParams(Order).TokenTranslatedValue ?? "";

                if (DomainSubTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name || DomainSubTypeName == BestmixInternalMaterialConstraintType.Ratio.Name)
                    return BestmixToken.Field_Ratio.WithParams(Order).TokenTranslatedValue ?? "";

                // Only MainComb has a combination label; any other comb-like name falls to the
                // default.
                if (DomainSubTypeName == BestmixInternalMaterialConstraintType.MainComb.Name)
                    return BestmixToken.Field_Comb.WithParams(Order).TokenTranslatedValue ?? "";

                // The nutrient label needs a resolved Nutrient. A MainNutrientContribution with no
                // nutrient id falls through to the subtype-name-plus-order default.
                if (DomainSubTypeName == BestmixInternalMaterialConstraintType.MainNutrientContribution.Name && Nutrient != null)
                    return BestmixToken.Field_NutrientContribution.WithParams(Nutrient.DescriptionOrNoDescription).TokenTranslatedValue ?? "";

                // Default label. For example, subtype name "A" with Order 2 gives "A2", and a null
                // subtype name gives just "2".
                return $"{DomainSubTypeName}{Order}";
            }
        }

        #endregion
        
        [JsonIgnore]
        public bool IsAbsolute => ConstraintType == BestmixFormulaExtraMaterialConstraintType.Absolute;

        [JsonIgnore]
        public bool IsAbsoluteDM => ConstraintType == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM;

        [JsonIgnore]
        public bool IsAbsoluteRef => ConstraintType == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef;

        /// <summary>
        /// AmountExternalSum shares the AmountMain flag, and so shares its percentage slot in
        /// VisualAmountOnType.
        /// </summary>
        [JsonIgnore]
        public bool IsAmountMain => ConstraintType == BestmixFormulaExtraMaterialConstraintType.AmountMain || ConstraintType == BestmixFormulaExtraMaterialConstraintType.AmountExternalSum;

        [JsonIgnore]
        public bool IsAmountDMMain => ConstraintType == BestmixFormulaExtraMaterialConstraintType.AmountDMMain;

        [JsonIgnore]
        public bool IsAmountRefMain => ConstraintType == BestmixFormulaExtraMaterialConstraintType.AmountRefMain;

        /// <summary>
        /// Basis amounts never apply to this constraint; the flag is always false.
        /// </summary>
        [JsonIgnore]
        public bool IsAmountBasis => false;

        [JsonIgnore]
        public bool IsAmountConcentrate => ConstraintType == BestmixFormulaExtraMaterialConstraintType.AmountConcentrate;

        #region privates

        private int id;

        /// <summary>
        /// Set non-null by the constructor and replaced only through Constraints.
        /// </summary>
        private ExtraConstraints _extraConstraints;
        /// <summary>
        /// Read by DomainKey, Code, both enum views, HasConstraintDefined and the label builder.
        /// </summary>
        private string _domainSubTypeName;

        /// <summary>
        /// The six stored bounds that decide HasRestrictionDefined.
        /// </summary>
        private double? _min;
        private double? _max;
        private double? _lowerLimit;
        private double? _upperLimit;
        private double? _rootMinimum;
        private double? _rootMaximum;

        /// <summary>
        /// Display copies of the six bounds; they are not read by any derived property.
        /// </summary>
        private double? _visualMin;
        private double? _visualMax;
        private double? _visualLowerLimit;
        private double? _visualUpperLimit;
        private double? _visualRootMinimum;
        private double? _visualRootMaximum;

        /// <summary>
        /// One display slot per constraint type family; VisualAmountOnType picks among them.
        /// </summary>
        private double? _visualAmountAbsolute;
        private double? _visualAmountAbsoluteDM;
        private double? _visualAmountAbsoluteRef;
        private double? _visualAmountPercentage;
        private double? _visualAmountPercentageDM;
        private double? _visualAmountPercentageRef;
        private double? _visualAmountPercentageConcentrate;

        private double? _costUnit;
        private double? _costFrom;
        private double? _costTill;
        private double? _visualCostUnit;
        private double? _visualCostFrom;
        private double? _visualCostTill;

        /// <summary>
        /// A null value here reads as AmountMain through ConstraintType.
        /// </summary>
        private string constraintTypeName;
        private int numberUsed;
        /// <summary>
        /// Backs ConstraintDetailInfoOverrule despite its different name.
        /// </summary>
        private string constraintNameOverrule;
        private int order;
        private int _pushPullFrameworkId;
        private int? _nutrientId;
        #endregion
    }
}
