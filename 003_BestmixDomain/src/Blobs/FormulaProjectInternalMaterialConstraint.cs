/*
 * Holds one internal-material constraint of a formula project as a serialisable blob value,
 * identified by a composite domain key built from Id, subtype name, site and an optional
 * dimension. Every setter returns early when the value is unchanged. Otherwise it stores the value
 * and raises change notifications for that property and for each derived property that reads it,
 * so that bound views refresh flags such as HasConstraintDefined, HasValue and Use. Whether a
 * constraint counts as defined depends on its subtype: ratio subtypes need at least two numerator
 * constraints in Constraints, and other subtypes need a Minimum or Maximum. LowerLimit,
 * UpperLimit, DomainType and LimitTypeId return null.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectInternalMaterialConstraint : BlobValue, IHasSite, IHasSiteId, IHasDimension, IHasNullableDimensionId, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasVisualMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasValue
    {
        #region fields
        /// <summary>
        /// Backing fields for the notifying properties below. In this class each one is assigned
        /// only inside its own property setter, so every change goes through the early-return check
        /// and the notifications.
        /// </summary>
        private int _mId;
        private string _mDomainSubTypeName;
        private int _mSiteId;
        private int? _mDimensionId;
        /// <summary>
        /// Both constructors set this to a new ExtraConstraints. HasConstraintDefined reads its
        /// NumeratorConstraints for ratio subtypes, so it has to be non-null whenever the subtype
        /// is Ratio or MainRatio.
        /// </summary>
        private ExtraConstraints _mConstraints;
        private double? _mMinimum;
        private double? _mVisualMinimum;
        private double? _mMaximum;
        private double? _mVisualMaximum;
        private double? _mValue;
        private double? _mVisualValue;
        private int _mNumberUsed;
        private double? _mCostUnit;
        private double? _mCostFrom;
        private double? _mCostTill;
        private double? _mVisualCostUnit;
        private double? _mVisualCostFrom;
        private double? _mVisualCostTill;
        #endregion

        /// <summary>
        /// Het domein object;
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // When no dimension is set, the three-argument overload is used, so the key has
                // three parts rather than four parts with a null fourth part. For example,
                // dimension 7 gives CreateDomainKey(Id, name, site, 7), and a null dimension gives
                // CreateDomainKey(Id, name, site).
                if (DimensionId.HasValue)
                {
                    return CreateDomainKey(Id, DomainSubTypeName, SiteId, DimensionId);
                }

                return CreateDomainKey(Id, DomainSubTypeName, SiteId);
            }
        }

        #region itor
        /// <summary>
        /// Json.NET calls this parameterless constructor first and then sets the key fields from
        /// the JSON. A "C" entry in the JSON replaces the empty Constraints created here.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectInternalMaterialConstraint()
        {
            Constraints = new ExtraConstraints();
        }

        /// <summary>
        /// Assigns the key parts through their setters, which raises notifications, and starts with
        /// empty Constraints. The collection's Find uses this constructor only to compute a
        /// DomainKey.
        /// </summary>
        public FormulaProjectInternalMaterialConstraint(
            int id,
            string domainSubTypeName,
            int siteId,
            int? dimensionId
        )
        {
            Id = id;
            DomainSubTypeName = domainSubTypeName;
            SiteId = siteId;
            DimensionId = dimensionId;

            Constraints = new ExtraConstraints();
        }
        #endregion

        #region Properties
        /// <summary>
        /// NIET null Foreign key
        /// </summary>
        [JsonProperty(PropertyName = "Id")]
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        public int Id
        {
            get => _mId;
            set
            {
                if (_mId == value)
                {
                    return; //unchanged!
                }

                _mId = value;

                // Id is part of DomainKey, so listeners bound to the key are told that it changed
                // as well.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Id));
            }
        }

        [FieldToken("Field_Type")] //affects error message
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]//SHOULD be protected (we want to be able to detect used/not used! rule)
        [ReadOnlyForExistingEntity] //do not allow type changes on existing entities!
        [DatabaseField]
        [AlwaysAvailableField] //not NULL Foreign key
        [EnumNameField(nameof(DomainSubType))]
        [JsonProperty(PropertyName = "ET")]
        public string DomainSubTypeName
        {
            get => _mDomainSubTypeName;
            set
            {
                // The comparison is ordinal, so a name that differs only in letter case counts as
                // a change and raises every notification below.
                if (string.Equals(_mDomainSubTypeName, value, System.StringComparison.Ordinal))
                {
                    return; //unchanged!
                }

                _mDomainSubTypeName = value;

                // The subtype name feeds the key, both subtype lookups and IsBinAllocation.
                // Through HasConstraintDefined it also feeds HasValue and Use, because ratio
                // subtypes use a different test for being defined.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(DomainSubType));
                this.NotifyOfPropertyChange(nameof(ExtraConstraintTypeName));
                this.NotifyOfPropertyChange(nameof(ExtraConstraintType));
                this.NotifyOfPropertyChange(nameof(IsBinAllocation));

                this.NotifyOfPropertyChange(nameof(HasConstraintDefined));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(Use));

                this.NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        //convenience:
        /// <summary>
        /// Type Paramater FieldToken => Type
        /// </summary>
        [FieldToken("Field_Type")] //affects error message
        [OverviewField(10.0)]
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            // The name is resolved on every read and nothing is cached, so the result always
            // follows DomainSubTypeName.
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

        /// <summary>
        /// NIET null Foreign key
        /// </summary>
        [JsonProperty(PropertyName = "SI")]
        [FieldToken("Field_Site")]
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        public int SiteId
        {
            get => _mSiteId;
            set
            {
                if (_mSiteId == value)
                {
                    return; //unchanged!
                }

                _mSiteId = value;

                this.NotifyOfPropertyChange(nameof(DomainKey));
                // Site is looked up from SiteId, so it is announced as changed together with the
                // key.
                this.NotifyOfPropertyChange(nameof(Site));
                this.NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Convenience: leest uit de databron!
        /// Niet database!
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site
        {
            // Fetched from the list data source on every read using the current SiteId. The value
            // is not stored in this blob.
            get { return GetListObject<ListSite>(SiteId, true); }
        }

        /// <summary>
        /// Optioneel
        /// </summary>
        [JsonProperty(PropertyName = "Dim")]
        [FieldToken("Field_Dimension")]
        [DomainKeyField(4)]
        [ProtectedField]
        [DatabaseField]
        public int? DimensionId
        {
            get => _mDimensionId;
            set
            {
                // Equals on nullable ints treats two nulls as equal. Changing the dimension from 3
                // to null is therefore a change, and the domain key switches to its three-part
                // form.
                if (Equals(_mDimensionId, value))
                {
                    return; //unchanged!
                }

                _mDimensionId = value;

                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Dimension));
                this.NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Dimension")]
        public ListDimension Dimension
        {
            // Resolved from DimensionId on every read in the same way as Site.
            get { return GetListObject<ListDimension>(DimensionId, true); }
        }

        [JsonIgnore]
        public string ExtraConstraintTypeName
        {
            // An alias of DomainSubTypeName, which is why the setter of that property also
            // announces this one.
            get { return DomainSubTypeName; }
        }

        //convenience:
        /// <summary>
        /// Convenience FieldToken Field_Type
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        public BestmixInternalMaterialConstraintType ExtraConstraintType
        {
            // Parses the same name as DomainSubType, but into the constraint-type set that
            // IsBinAllocation and HasConstraintDefined compare against.
            get { return BestmixInternalMaterialConstraintType.GetByName(DomainSubTypeName); }
        }

        #region actual values

        [JsonProperty(PropertyName = "C")]
        [DatabaseField]
        public ExtraConstraints Constraints
        {
            get => _mConstraints;
            set
            {
                // Only replacing the whole Constraints object raises the notifications below. This
                // class raises nothing when the contents of the existing object are edited.
                if (Equals(_mConstraints, value))
                {
                    return; //unchanged!
                }

                _mConstraints = value;

                this.NotifyOfPropertyChange(nameof(HasConstraintDefined));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(Use));

                this.NotifyOfPropertyChange(nameof(Constraints));
            }
        }

        /// <summary>
        /// Convenience
        /// </summary>
        [JsonIgnore]
        public bool IsBinAllocation
        {
            // True only for the MainComb subtype.
            get { return ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb; }
        }

        [JsonIgnore]
        public bool HasConstraintDefined
        {
            get
            {
                // Names are compared ordinally with ==. For Ratio and MainRatio, only the
                // numerator count matters and Minimum and Maximum are ignored. For example, a
                // Ratio with one numerator and Minimum 0.5 is not defined, while a Ratio with two
                // numerators and no bounds is defined.
                if(DomainSubTypeName == BestmixInternalMaterialConstraintType.Ratio.Name ||
                    DomainSubTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name)
                {
                    return Constraints.NumeratorConstraints.Count >= 2;
                }

                // For every other subtype, the constraint is defined as soon as any bound is set.
                return HasRestrictionDefined;
            }
        }

        [JsonIgnore]
        public bool HasRestrictionDefined
        {
            get
            {
                // A bound of 0 still counts as set, because only HasValue is tested. LowerLimit
                // and UpperLimit return null in this class, so in practice only Minimum and
                // Maximum can make this true.
                if (Minimum.HasValue)
                {
                    return true;
                }

                if (Maximum.HasValue)
                {
                    return true;
                }

                if (LowerLimit.HasValue)
                {
                    return true;
                }

                if (UpperLimit.HasValue)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Convenience: IHasValue
        /// </summary>
        [JsonIgnore]
        public bool HasValue
        {
            // Mirrors HasConstraintDefined. The collection's WithoutEmpty filters on this flag.
            get { return HasConstraintDefined; }
        }

        /// <summary>
        /// IHasValue Convenience
        /// </summary>
        [JsonIgnore]
        public bool Use
        {
            get { return HasConstraintDefined; }
            set
            {
                // Setting Use to the value it already has is accepted and does nothing. Any other
                // value throws, because the flag is computed from the bounds and Constraints
                // rather than stored.
                if (Use == value) return;
                //do NOT (empty) field!
                throw new System.NotImplementedException("set " + nameof(FormulaProjectInternalMaterialConstraint) + "." + nameof(HasConstraintDefined));
            }
        }

        [JsonProperty(PropertyName = "Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get => _mMinimum;
            set
            {
                if (Equals(_mMinimum, value))
                {
                    return; //unchanged!
                }

                _mMinimum = value;

                // A new Minimum can flip HasRestrictionDefined, and through it
                // HasConstraintDefined, HasValue and Use. RootMinimum reads Minimum, so it is
                // announced too.
                this.NotifyOfPropertyChange(nameof(HasRestrictionDefined));
                this.NotifyOfPropertyChange(nameof(HasConstraintDefined));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(Use));

                this.NotifyOfPropertyChange(nameof(RootMinimum));
                this.NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        /// <summary>
        /// Kept separate from Minimum and not marked as a database field. Changing it raises only
        /// its own notification and does not affect any derived flag.
        /// </summary>
        public double? VisualMinimum
        {
            get => _mVisualMinimum;
            set
            {
                if (Equals(_mVisualMinimum, value))
                {
                    return; //unchanged!
                }

                _mVisualMinimum = value;

                this.NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        [JsonProperty(PropertyName = "Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get => _mMaximum;
            set
            {
                if (Equals(_mMaximum, value))
                {
                    return; //unchanged!
                }

                _mMaximum = value;

                // Raises the same chain of notifications as Minimum, for the same reasons.
                this.NotifyOfPropertyChange(nameof(HasRestrictionDefined));
                this.NotifyOfPropertyChange(nameof(HasConstraintDefined));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(Use));

                this.NotifyOfPropertyChange(nameof(RootMaximum));
                this.NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        public double? VisualMaximum
        {
            get => _mVisualMaximum;
            set
            {
                if (Equals(_mVisualMaximum, value))
                {
                    return; //unchanged!
                }

                _mVisualMaximum = value;

                this.NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        /// <summary>
        /// nicely readable + INotifyProperty notifications.
        /// </summary>
        [JsonIgnore]
        public double? RootMinimum
        {
            // Reads Minimum. The setter stores nothing: for a different value it only raises a
            // notification, so writing RootMinimum leaves Minimum and the stored field unchanged.
            get { return Minimum; }
            set
            {

                if (Equals(RootMinimum, value))
                {
                    return; //unchanged!
                }

                this.NotifyOfPropertyChange(nameof(RootMinimum));
            }
        }

        /// <summary>
        /// nicely readable + INotifyProperty notifications.
        /// </summary>
        [JsonIgnore]
        public double? RootMaximum
        {
            // Reads Maximum. As with RootMinimum, the setter only raises a notification and never
            // changes Maximum.
            get { return Maximum; }
            set
            {

                if (Equals(RootMaximum, value))
                {
                    return; //unchanged!
                }

                this.NotifyOfPropertyChange(nameof(RootMaximum));
            }
        }

        /// <summary>
        /// Independent of HasValue, which comes from the constraint definition and not from this
        /// field. It is not marked as a database field and raises no derived notifications.
        /// </summary>
        public double? Value
        {
            get => _mValue;
            set
            {
                if (Equals(_mValue, value))
                {
                    return; //unchanged!
                }

                _mValue = value;

                this.NotifyOfPropertyChange(nameof(Value));

            }
        }

        public double? VisualValue
        {
            get => _mVisualValue;
            set
            {
                if (Equals(_mVisualValue, value))
                {
                    return; //unchanged!
                }

                _mVisualValue = value;

                this.NotifyOfPropertyChange(nameof(VisualValue));

            }
        }
        #endregion

        #region "Receipt flavor"

        /// <summary>
        /// A plain notifying counter. Nothing else in this class reads it.
        /// </summary>
        public int NumberUsed
        {
            get => _mNumberUsed;
            set
            {
                if (_mNumberUsed == value)
                {
                    return; //unchanged!
                }

                _mNumberUsed = value;

                this.NotifyOfPropertyChange(nameof(NumberUsed));

            }
        }

        /// <summary>
        /// Mengkosten bps opslag
        /// </summary>
        public double? CostUnit
        {
            // The cost fields and their visual counterparts are independent nullable values. Each
            // raises only its own notification and none is marked as a database field.
            get => _mCostUnit;
            set
            {
                if (Equals(_mCostUnit, value))
                {
                    return; //unchanged!
                }

                _mCostUnit = value;

                this.NotifyOfPropertyChange(nameof(CostUnit));
            }
        }

        public double? CostFrom
        {
            get => _mCostFrom;
            set
            {
                if (Equals(_mCostFrom, value))
                {
                    return; //unchanged!
                }

                _mCostFrom = value;

                this.NotifyOfPropertyChange(nameof(CostFrom));
            }
        }

        public double? CostTill
        {
            get => _mCostTill;
            set
            {
                if (Equals(_mCostTill, value))
                {
                    return; //unchanged!
                }

                _mCostTill = value;

                this.NotifyOfPropertyChange(nameof(CostTill));
            }
        }

        public double? VisualCostUnit
        {
            get => _mVisualCostUnit;
            set
            {
                if (Equals(_mVisualCostUnit, value))
                {
                    return; //unchanged!
                }

                _mVisualCostUnit = value;

                this.NotifyOfPropertyChange(nameof(VisualCostUnit));
            }
        }

        public double? VisualCostFrom
        {
            get => _mVisualCostFrom;
            set
            {
                if (Equals(_mVisualCostFrom, value))
                {
                    return; //unchanged!
                }

                _mVisualCostFrom = value;

                this.NotifyOfPropertyChange(nameof(VisualCostFrom));
            }
        }

        public double? VisualCostTill
        {
            get => _mVisualCostTill;
            set
            {
                if (Equals(_mVisualCostTill, value))
                {
                    return; //unchanged!
                }

                _mVisualCostTill = value;

                this.NotifyOfPropertyChange(nameof(VisualCostTill));
            }
        }
        #endregion

        #endregion

        #region rest
        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            // No domain type is reported for this blob.
            get { return null; }
        }

        [JsonIgnore]
        public double? LowerLimit
        {
            // The getter returns null. Assigning null is therefore accepted as no change, and any
            // other value throws.
            get => null;
            set
            {
                if (Equals(LowerLimit, value))
                {
                    return; //unchanged!
                }

                throw new System.NotImplementedException("set " + nameof(FormulaProjectInternalMaterialConstraint) + "." + nameof(LowerLimit));
            }
        }

        [JsonIgnore]
        public double? UpperLimit
        {
            // Behaves like LowerLimit: null is accepted and any other value throws.
            get => null;
            set
            {
                if (Equals(UpperLimit, value))
                {
                    return; //unchanged!
                }

                throw new System.NotImplementedException("set " + nameof(FormulaProjectInternalMaterialConstraint) + "." + nameof(UpperLimit));
            }
        }

        [JsonIgnore]
        public int? LimitTypeId
        {
            // There is no setter, and the value is null.
            get => null;
        }
        #endregion //rest
    }
}
