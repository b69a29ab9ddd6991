/*
 * Holds the bounds set for one material in a consolidated formula: minimum and maximum, lower and
 * upper limit, and root minimum and maximum. Each bound has a visual counterpart, and there are
 * cost values. An item's identity is its Id, material type name and concentrate flag, which
 * together form DomainKey. Every setter returns early when the value is unchanged. Otherwise it
 * stores the value and raises change notifications for itself and for each derived property that
 * reads it. The material is looked up through GetListObject from MaterialType and Id on each read,
 * and Code and GetConstraintDetailInfo read through that lookup.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using System;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs
{
    public class ConsolidatedMaterialConstraint : BlobValue, IHasRestriction, IHasUseMinMaxLowerUpperLimit, IHasDomainKey, IHasGetConstraintDetailInfo, IHasPushPullFrameworkMaterialConstraintValue,
                                                        IHasMaterialConstraintsDecoration, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit, IHasMaterialTypedId
    {
        /// <summary>
        /// The key is rebuilt on every read from the three DomainKeyField properties, numbered 1 to
        /// 3. The setters of Id, MaterialTypeName and IsConcentrate each notify DomainKey for this
        /// reason.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

        #region Constructors
        /// <summary>
        /// Leaves Id at 0, MaterialTypeName null and IsConcentrate false; the properties can then
        /// be assigned one by one, each raising its own notifications.
        /// </summary>
        public ConsolidatedMaterialConstraint()
        {

        }

        /// <summary>
        /// Assigns through the properties, so change notifications fire during construction. The
        /// collection's Find builds a key-only probe with this constructor.
        /// </summary>
        public ConsolidatedMaterialConstraint(string materialTypeName, int id, bool isConcentrate = false)
        {
            MaterialTypeName = materialTypeName;
            Id = id;
            IsConcentrate = isConcentrate;
        }
        #endregion

        #region IHasMaterialType
        /// <summary>
        /// Identical to MaterialType, which is why the MaterialTypeName setter notifies both.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;
        #endregion

        private int _id;
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get => _id;
            set
            {
                // An unchanged Id raises no notifications.
                if (_id == value)
                    return;

                _id = value;
                // Derived properties are notified before Id itself, and all of them read Id.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _materialTypeName;
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField, FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        [EnumNameField(nameof(MaterialType))]
        [RequiredField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // The comparison ignores case, so changing only the casing (for example
                // "ingredient" to "Ingredient") is dropped and the old spelling stays stored.
                if (String.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _materialTypeName = value;
                // Every property computed from the type name is notified here: the key, typed id,
                // type lookups, material, code and the ingredient or recipe-base flags.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(DomainType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IsRecipeBase));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Recomputed from the current name and Id on each read, never cached.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        private bool _isConcentrate;
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("C")]
        [FieldToken("Field_Concentrate")]
        public bool IsConcentrate
        {
            get => _isConcentrate;
            set
            {
                // Only DomainKey reads this flag, so only it and the flag itself are notified.
                if (_isConcentrate == value)
                    return;

                _isConcentrate = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        /// <summary>
        /// Looked up by name on every read.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Returns null when the lookup finds no object or the object is not an IMaterial, because
        /// of the as cast.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        #region IHasMaterialTypeName
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);
        #endregion

        #region IHashGetCode
        /// <summary>
        /// Null whenever Material is null.
        /// </summary>
        [JsonIgnore]
        public string Code => Material?.Code;
        #endregion

        #region IHasMinMaxUpperLowerLimit
        private double? _minimum;
        [JsonProperty("Min")]
        [DatabaseField, FieldToken("Field_Min")]
        public double? Minimum
        {
            get => _minimum;
            set
            {
                // Nullable equality treats null as equal to null and compares doubles exactly, so
                // assigning null over null, or 5.0 over 5.0, is a no-op.
                if (_minimum.Equals(value))
                    return;

                _minimum = value;
                // The six persisted bounds feed HasConstraintDefined, so each of their setters
                // notifies it.
                NotifyOfPropertyChange(nameof(HasConstraintDefined));
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        /// <summary>
        /// Visual values carry no DatabaseField attribute and take no part in HasConstraintDefined;
        /// their setters notify only themselves.
        /// </summary>
        private double? _visualMinimum;
        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (_visualMinimum.Equals(value))
                    return;

                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        private double? _maximum;
        [JsonProperty("Max")]
        [DatabaseField, FieldToken("Field_Max")]
        public double? Maximum
        {
            get => _maximum;
            set
            {
                if (_maximum.Equals(value))
                    return;

                _maximum = value;
                NotifyOfPropertyChange(nameof(HasConstraintDefined));
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        private double? _visualMaximum;
        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (_visualMaximum.Equals(value))
                    return;

                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private double? _lowerLimit;
        [JsonProperty("LL")]
        [DatabaseField, FieldToken("Field_LowerLimit")]
        public double? LowerLimit
        {
            get => _lowerLimit;
            set
            {
                if (_lowerLimit.Equals(value))
                    return;

                _lowerLimit = value;
                NotifyOfPropertyChange(nameof(HasConstraintDefined));
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        private double? _visualLowerLimit;
        public double? VisualLowerLimit
        {
            get => _visualLowerLimit;
            set
            {
                if (_visualLowerLimit.Equals(value))
                    return;

                _visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        private double? _upperLimit;
        [JsonProperty("UL")]
        [DatabaseField, FieldToken("Field_UpperLimit")]
        public double? UpperLimit
        {
            get => _upperLimit;
            set
            {
                if (_upperLimit.Equals(value))
                    return;

                _upperLimit = value;
                NotifyOfPropertyChange(nameof(HasConstraintDefined));
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        private double? _visualUpperLimit;
        public double? VisualUpperLimit
        {
            get => _visualUpperLimit;
            set
            {
                if (_visualUpperLimit.Equals(value))
                    return;

                _visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }


        /// <summary>
        /// Always null for this type.
        /// </summary>
        [JsonIgnore]
        public int? LimitTypeId => null;

        /// <summary>
        /// RootMinimum and RootMaximum count toward HasConstraintDefined in the same way as the
        /// other persisted bounds.
        /// </summary>
        private double? _rootMinimum;
        [JsonProperty("RMin")]
        [DatabaseField, FieldToken("Field_RootMin")]
        public double? RootMinimum
        {
            get => _rootMinimum;
            set
            {
                if (_rootMinimum.Equals(value))
                    return;

                _rootMinimum = value;

                NotifyOfPropertyChange(nameof(HasConstraintDefined));
                NotifyOfPropertyChange(nameof(RootMinimum));
            }
        }

        private double? _visualRootMinimum;
        public double? VisualRootMinimum
        {
            get => _visualRootMinimum;
            set
            {
                if (_visualRootMinimum.Equals(value))
                    return;

                _visualRootMinimum = value;
                NotifyOfPropertyChange(nameof(VisualRootMinimum));
            }
        }

        private double? _rootMaximum;
        [JsonProperty("RMax")]
        [DatabaseField, FieldToken("Field_RootMax")]
        public double? RootMaximum
        {
            get => _rootMaximum;
            set
            {
                if (_rootMaximum.Equals(value))
                    return;

                _rootMaximum = value;
                NotifyOfPropertyChange(nameof(HasConstraintDefined));
                NotifyOfPropertyChange(nameof(RootMaximum));
            }
        }

        private double? _visualRootMaximum;
        public double? VisualRootMaximum
        {
            get => _visualRootMaximum;
            set
            {
                if (_visualRootMaximum.Equals(value))
                    return;

                _visualRootMaximum = value;
                NotifyOfPropertyChange(nameof(VisualRootMaximum));
            }
        }
        #endregion

        #region IHasRestrictionType
        private string _constraintType;
        [JsonProperty("ConstraintType")]
        [DatabaseField, FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get => _constraintType;
            set
            {
                // Like MaterialTypeName, a change of casing alone is ignored.
                if (String.Equals(_constraintType, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _constraintType = value;
                // ConstraintType and all six Is* flags derive from this string, so each is
                // notified.
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(IsAbsolute));
                NotifyOfPropertyChange(nameof(IsAbsoluteDM));
                NotifyOfPropertyChange(nameof(IsAbsoluteRef));
                NotifyOfPropertyChange(nameof(IsAmountMain));
                NotifyOfPropertyChange(nameof(IsAmountDMMain));
                NotifyOfPropertyChange(nameof(IsAmountRefMain));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType
        {
            // A null name reads as AmountMain, so a freshly built item reports IsAmountMain as
            // true with nothing stored.
            get => ConstraintTypeName != null ? BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName) : BestmixFormulaConsolidatedMaterialConstraintType.AmountMain;
            set
            {
                // The check runs against the getter. Assigning AmountMain while the name is null
                // is therefore a no-op, and the name stays null.
                if (Equals(ConstraintType, value))
                    return;

                // Assigning null stores a null name, which the getter again reports as AmountMain.
                // The ConstraintTypeName setter has already raised the Is* notifications, and they
                // are raised again below.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(IsAbsolute));
                NotifyOfPropertyChange(nameof(IsAbsoluteDM));
                NotifyOfPropertyChange(nameof(IsAbsoluteRef));
                NotifyOfPropertyChange(nameof(IsAmountMain));
                NotifyOfPropertyChange(nameof(IsAmountDMMain));
                NotifyOfPropertyChange(nameof(IsAmountRefMain));
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }
        #endregion

        #region IHasPushPullFrameworkValue
        /// <summary>
        /// A non-null command id keeps the item when the collection filters out empty entries, even
        /// if no bound is set.
        /// </summary>
        private int? _minMaxCommandId;
        [JsonProperty("MMCId")]
        [DatabaseField]
        public int? MinMaxCommandId
        {
            get => _minMaxCommandId;
            set
            {
                if (_minMaxCommandId == value)
                    return;

                _minMaxCommandId = value;
                NotifyOfPropertyChange(nameof(MinMaxCommandId));
            }
        }

        private int? _limitsCommandId;
        [JsonProperty("LLULCId")]
        [DatabaseField]
        public int? LimitsCommandId
        {
            get => _limitsCommandId;
            set
            {
                if (_limitsCommandId == value)
                    return;

                _limitsCommandId = value;
                NotifyOfPropertyChange(nameof(LimitsCommandId));
            }
        }

        /// <summary>
        /// The two overwritten flags are plain persisted booleans; nothing in this class reads
        /// them.
        /// </summary>
        private bool _isMinMaxFrameworkValueOverwritten;
        [JsonProperty("MMFVO")]
        [DatabaseField]
        public bool IsMinMaxFrameworkValueOverwritten
        {
            get => _isMinMaxFrameworkValueOverwritten;
            set
            {
                if (_isMinMaxFrameworkValueOverwritten == value)
                    return;

                _isMinMaxFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsMinMaxFrameworkValueOverwritten));
            }
        }

        private bool _isLimitsFrameworkValueOverwritten;
        [JsonProperty("LLULFVO")]
        [DatabaseField]
        public bool IsLimitsFrameworkValueOverwritten
        {
            get => _isLimitsFrameworkValueOverwritten;
            set
            {
                if (_isLimitsFrameworkValueOverwritten == value)
                    return;

                _isLimitsFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsLimitsFrameworkValueOverwritten));
            }
        }



        #endregion

        #region IHasMaterialConstraintsDecoration
        /// <summary>
        /// True when any of the six persisted bounds has a value; visual and cost values are not
        /// considered.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraintDefined => Minimum.HasValue
                                         || Maximum.HasValue
                                         || LowerLimit.HasValue
                                         || UpperLimit.HasValue
                                         || RootMinimum.HasValue
                                         || RootMaximum.HasValue;

        /// <summary>
        /// Each Is* flag compares ConstraintType, so with a null name only IsAmountMain is true.
        /// </summary>
        [JsonIgnore]
        public bool IsAbsolute => ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.Absolute;

        [JsonIgnore]
        public bool IsAbsoluteDM => ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM;

        [JsonIgnore]
        public bool IsAbsoluteRef => ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef;

        [JsonIgnore]
        public bool IsAmountMain => ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain;

        [JsonIgnore]
        public bool IsAmountDMMain => ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain;

        [JsonIgnore]
        public bool IsAmountRefMain => ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain;

        //Not used in consolidated formula
        [JsonIgnore]
        public bool IsAmountBasis => false;

        //Not used in consolidated formula
        [JsonIgnore]
        public bool IsAmountConcentrate => false;
        #endregion

        /// <summary>
        /// Always reads true and stores nothing. Assigning true returns early. Assigning false
        /// raises a notification, yet the value read afterwards is still true.
        /// </summary>
        [JsonIgnore]
        public bool Use
        {
            get => true;
            set
            {
                if (Use == value)
                    return;

                NotifyOfPropertyChange(nameof(Use));
            }
        }

        #region IHasSecundaryValues
        /// <summary>
        /// The cost values, actual and visual, carry no persistence or JSON-name attributes and
        /// affect no derived property.
        /// </summary>
        private double? _costUnit;
        public double? CostUnit
        {
            get => _costUnit;
            set
            {
                if (_costUnit.Equals(value))
                    return;

                _costUnit = value;
                NotifyOfPropertyChange(nameof(CostUnit));
            }
        }

        private double? _costFrom;
        public double? CostFrom
        {
            get => _costFrom;
            set
            {
                if (_costFrom.Equals(value))
                    return;

                _costFrom = value;
                NotifyOfPropertyChange(nameof(CostFrom));
            }
        }

        private double? _costTill;
        public double? CostTill
        {
            get => _costTill;
            set
            {
                if (_costTill.Equals(value))
                    return;

                _costTill = value;
                NotifyOfPropertyChange(nameof(CostTill));
            }
        }

        private double? _visualCostUnit;
        public double? VisualCostUnit
        {
            get => _visualCostUnit;
            set
            {
                if (_visualCostUnit.Equals(value))
                    return;

                _visualCostUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostUnit));
            }
        }

        private double? _visualCostFrom;
        public double? VisualCostFrom
        {
            get => _visualCostFrom;
            set
            {
                if (_visualCostFrom.Equals(value))
                    return;

                _visualCostFrom = value;
                NotifyOfPropertyChange(nameof(VisualCostFrom));
            }
        }

        private double? _visualCostTill;
        public double? VisualCostTill
        {
            get => _visualCostTill;
            set
            {
                if (_visualCostTill.Equals(value))
                    return;

                _visualCostTill = value;
                NotifyOfPropertyChange(nameof(VisualCostTill));
            }
        }
        #endregion

        #region IGetConstraintDetailInfo
        /// <summary>
        /// Joins the material code and its description with " - ". A null Code adds nothing to the
        /// text, because string concatenation treats null as an empty string.
        /// </summary>
        public string GetConstraintDetailInfo() => Code + " - " + Material.DescriptionOrNoDescription;
        #endregion
    }
}
