/*
 * Holds the settings of one nutrient constraint: nullable bounds (minimum, maximum, lower and
 * upper limit, root minimum and maximum, target, guaranteed minimum and maximum), supply values,
 * flags that mark a value as coming from an equation, "visual" counterparts, cost fields and
 * command ids. ConstraintTypeName and NutrientId together form the identity, and DomainKey,
 * NutrientTypedId and SequenceId are built from them. Every setter compares the old and new value,
 * returns early when they are equal, and otherwise stores the value and raises change
 * notifications for itself and for the computed properties that read it. Two callbacks let an
 * owner react: NotifyChange fires when Use changes, and ParentNotifier fires when VisualTarget
 * changes.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects;
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// The class implements many narrow interfaces, so other code can work with it through a single
    /// view of its keys, bounds, visual values or sensitivities; the class itself only supplies the
    /// properties those interfaces require.
    /// </summary>
    public sealed class NutrientConstraint : BlobValue, IHasGetConstraintDetailInfo, IHasDomainKey, IHasRestrictionSensitivity, IHasCostSensitivity,
        IHasNutrientConstraintsDecoration, IHasPushPullFrameworkNutrientConstraintValue, IHasPushPullFrameworkNutrientValue, IHasPushPullFrameworkValue,
        IHasPushPullFrameworkConstraint, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasPushPullFrameworkVisualNutrientConstraint,
        IHasPushPullFrameworkVisualMinMaxLowerUpperLimit, IHasUseMinMaxLowerUpperLimit
    {
        /// <summary>
        /// Leaves NutrientId at 0 and ConstraintTypeName at null, so ConstraintType reads as
        /// OnProduct until a name is set; Json.NET can create the instance through this constructor
        /// and then fill the properties by their JsonProperty names.
        /// </summary>
        public NutrientConstraint()
        {

        }

        /// <summary>Initialisiert eine neue <see cref="NutrientConstraint"/>-Instanz.</summary>
        public NutrientConstraint(int nutrientId, string constraintTypeName)
        {
            // Assigns through the property setters, so change notifications fire; passing
            // nutrientId 0 raises nothing, because the backing field already holds 0 and the
            // setter returns early.
            NutrientId = nutrientId;
            // A null constraintTypeName equals the initial field value, so the setter returns
            // without notifying, and ConstraintType then falls back to OnProduct.
            ConstraintTypeName = constraintTypeName;
        }

        /// <summary>
        /// The key takes ConstraintTypeName first and NutrientId second, which matches the
        /// DomainKeyField(1) and DomainKeyField(2) order on those properties; it is recomputed on
        /// every read and is never serialized.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ConstraintTypeName, NutrientId);

        int _nutrientId;

        /// <summary>
        /// The value is written to JSON as "Id"; the separate Id property below reads the same
        /// value but is JsonIgnore, so the two names do not collide.
        /// </summary>
        [ProtectedField, DomainKeyField(2), JsonProperty("Id"), RequiredField, DatabaseField, FieldToken("Field_Nutrient")]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                // The early return keeps an unchanged assignment, such as reloading the same id,
                // from firing the whole chain of notifications below.
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;
                // Every property notified here is computed from NutrientId: DomainKey, SequenceId
                // (via NutrientSequenceHelper with ConstraintType), Id, NutrientTypedId, and the
                // Nutrient lookup together with its Code, so bindings to any of them refresh when
                // the id changes.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(() => SequenceId);
                NotifyOfPropertyChange(() => Id);
                NotifyOfPropertyChange(() => NutrientTypedId);
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => Code);
            }
        }

        /// <summary>Ermittelt die sequenzielle Id aus der id des Nutrients und des Constraints.</summary>
        [JsonIgnore]
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, ConstraintType);

        /// <summary>
        /// Read-only alias of NutrientId, excluded from JSON because NutrientId is already written
        /// under the name "Id".
        /// </summary>
        [JsonIgnore]
        public int Id => NutrientId;

        /// <summary>
        /// A new NutrientTypedId is built from NutrientId and ConstraintTypeName on each read, so
        /// both setters raise a notification for it.
        /// </summary>
        [JsonIgnore]
        public NutrientTypedId NutrientTypedId => new NutrientTypedId(NutrientId, ConstraintTypeName);
        /// <summary>
        /// Constant for every instance: the domain type is Nutrient whatever the constraint type.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.Nutrient;

        /// <summary>
        /// Callback supplied by the owning object; the only place that calls it is NotifyParent.
        /// </summary>
        Action _parentNotifier;
        [JsonIgnore]
        public Action ParentNotifier
        {
            get => _parentNotifier;
            set
            {
                // Equals on delegates compares the target and method, so assigning an equivalent
                // delegate again raises no notification.
                if (Equals(_parentNotifier, value))
                {
                    return;
                }

                _parentNotifier = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Runs the parent callback only when one is set; VisualTarget's setter calls it once the
        /// property notification has been raised.
        /// </summary>
        void NotifyParent()
        {
            ParentNotifier?.Invoke();
        }

        /// <summary>
        /// Returns the corresponding nutrient-object.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        /// <summary>
        /// Read through the Nutrient lookup, so it follows NutrientId; this is why the NutrientId
        /// setter also notifies Code.
        /// </summary>
        [JsonIgnore]
        public string Code => Nutrient.Code;

        /// <summary>
        /// Owner callback run after a change to Use, once the property notifications for Use have
        /// been raised.
        /// </summary>
        Action _notifyChange;
        [JsonIgnore]
        public Action NotifyChange
        {
            get => _notifyChange;
            set
            {
                if (Equals(_notifyChange, value))
                {
                    return;
                }

                _notifyChange = value;
                NotifyOfPropertyChange();
            }
        }

        bool _use;
        /// <summary>
        /// Nährstoff ist als zu berücksichtigender in die Mischungsberechnung inkludiert.
        /// </summary>
        [JsonProperty("Use"), DatabaseField, FieldToken("Field_Use")]
        public bool Use
        {
            get => _use;
            set
            {
                // Only a real change of Use proceeds; assigning the same value does nothing, and
                // NotifyChange is not called.
                if (value != _use)
                {
                    _use = value;

                    // HasConstraintWithApplyUse and IsNotEmptyOrDefault both read Use; for
                    // example, switching Use from true to false makes IsNotEmptyOrDefault true
                    // even when every bound is null.
                    NotifyOfPropertyChange(() => HasConstraintWithApplyUse);
                    NotifyOfPropertyChange(() => HasConstraintWithoutApplyUse);
                    NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                    NotifyOfPropertyChange();
                    // The owner is told after this object's own listeners, so it sees the new Use
                    // and its dependent values already notified.
                    NotifyChange?.Invoke();
                }
            }
        }

        /// <summary>
        /// Backing field for the minimum bound; null means no minimum is set.
        /// </summary>
        double? _minimum;

        /// <summary>
        /// Gibt das Minimum des Nährstoffes an.
        /// </summary>
        [JsonProperty("Min"), DatabaseField, FieldToken("Field_Min")]
        public double? Minimum
        {
            get => _minimum;
            set
            {
                // Boxed Equals on nullable doubles treats null and null as equal, and also NaN and
                // NaN, so storing NaN twice raises a single notification.
                if (Equals(_minimum, value))
                {
                    return;
                }
                _minimum = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Three states are kept: null, true and false; going from null to false counts as a change
        /// and notifies. The value is marked as a database field but carries no FieldToken.
        /// </summary>
        bool? _minimumFromEquation;
        [JsonProperty("MinEq"), DatabaseField]
        public bool? MinimumFromEquation
        {
            get => _minimumFromEquation;
            set
            {
                if (Equals(_minimumFromEquation, value))
                {
                    return;
                }

                _minimumFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The visual values carry a JsonProperty name but no DatabaseField attribute, unlike the
        /// bounds they accompany.
        /// </summary>
        double? _visualMinimum;
        [JsonProperty("VisMin")]
        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (Equals(_visualMinimum, value))
                {
                    return;
                }

                _visualMinimum = value;
                NotifyOfPropertyChange();
            }
        }

        double? _maximum;
        /// <summary>
        /// Gibt das Maximum des Nährstoffes an.
        /// </summary>
        [JsonProperty("Max"), DatabaseField, FieldToken("Field_Max")]
        public double? Maximum
        {
            get => _maximum;
            set
            {
                if (Equals(_maximum, value))
                {
                    return;
                }
                _maximum = value;
                NotifyOfPropertyChange();
            }
        }

        bool? _maximumFromEquation;
        [JsonProperty("MaxEq"), DatabaseField]
        public bool? MaximumFromEquation
        {
            get => _maximumFromEquation;
            set
            {
                if (Equals(_maximumFromEquation, value))
                {
                    return;
                }

                _maximumFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualMaximum;
        [JsonProperty("VisMax")]
        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (Equals(_visualMaximum, value))
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Lower bound of the limits pair; LimitsCommandId and LimitTypeId belong to this pair and
        /// the upper limit.
        /// </summary>
        double? _lowerLimit;
        /// <summary>
        /// Gibt die untere Grenze des Nährstoffes an.
        /// </summary>
        [JsonProperty("LL"), DatabaseField, FieldToken("Field_LowerLimit")]
        public double? LowerLimit
        {
            get => _lowerLimit;
            set
            {
                if (Equals(_lowerLimit, value))
                {
                    return;
                }
                _lowerLimit = value;
                NotifyOfPropertyChange();
            }
        }

        bool? _lowerLimitFromEquation;
        [JsonProperty("LLEq"), DatabaseField]
        public bool? LowerLimitFromEquation
        {
            get => _lowerLimitFromEquation;
            set
            {
                if (Equals(_lowerLimitFromEquation, value))
                {
                    return;
                }

                _lowerLimitFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualLowerLimit;
        [JsonProperty("VisLL")]
        public double? VisualLowerLimit
        {
            get => _visualLowerLimit;
            set
            {
                if (Equals(_visualLowerLimit, value))
                {
                    return;
                }

                _visualLowerLimit = value;
                NotifyOfPropertyChange();
            }
        }

        double? _upperLimit;
        /// <summary>
        /// Gibt die obere Grenze des Nährstoffes an.
        /// </summary>
        [JsonProperty("UL"), DatabaseField, FieldToken("Field_UpperLimit")]
        public double? UpperLimit
        {
            get => _upperLimit;
            set
            {
                if (Equals(_upperLimit, value))
                {
                    return;
                }
                _upperLimit = value;
                NotifyOfPropertyChange();
            }
        }

        bool? _upperLimitFromEquation;
        [JsonProperty("ULEq"), DatabaseField]
        public bool? UpperLimitFromEquation
        {
            get => _upperLimitFromEquation;
            set
            {
                if (Equals(_upperLimitFromEquation, value))
                {
                    return;
                }

                _upperLimitFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualUpperLimit;
        [JsonProperty("VisUL")]
        public double? VisualUpperLimit
        {
            get => _visualUpperLimit;
            set
            {
                if (Equals(_visualUpperLimit, value))
                {
                    return;
                }

                _visualUpperLimit = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The root bounds have no FromEquation flag, unlike the minimum, maximum, limits, target
        /// and guaranteed values.
        /// </summary>
        double? _rootMinimum;
        /// <summary>
        /// Gibt das Minimum der Wurzel des Nährstoffes an.
        /// </summary>
        [JsonProperty("RMin"), DatabaseField, FieldToken("Field_RootMin")]
        public double? RootMinimum
        {
            get => _rootMinimum;
            set
            {
                if (Equals(_rootMinimum, value))
                {
                    return;
                }
                _rootMinimum = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualRootMinimum;
        [JsonProperty("VisRMin")]
        public double? VisualRootMinimum
        {
            get => _visualRootMinimum;
            set
            {
                if (Equals(_visualRootMinimum, value))
                {
                    return;
                }

                _visualRootMinimum = value;
                NotifyOfPropertyChange();
            }
        }

        double? _rootMaximum;
        /// <summary>
        /// Gibt das Maximum der Wurzel des Nährstoffes an.
        /// </summary>
        [JsonProperty("RMax"), DatabaseField, FieldToken("Field_RootMax")]
        public double? RootMaximum
        {
            get => _rootMaximum;
            set
            {
                if (Equals(_rootMaximum, value))
                {
                    return;
                }
                _rootMaximum = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualRootMaximum;
        [JsonProperty("VisRMax")]
        public double? VisualRootMaximum
        {
            get => _visualRootMaximum;
            set
            {
                if (Equals(_visualRootMaximum, value))
                {
                    return;
                }

                _visualRootMaximum = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Target is one of the five values that HasConstraint checks for non-null.
        /// </summary>
        double? _target;
        /// <summary>
        /// Gibt das Ziel des Nährstoffgehaltes an.
        /// </summary>
        [JsonProperty("Target"), DatabaseField, FieldToken("Field_Target")]
        public double? Target
        {
            get => _target;
            set
            {
                if (Equals(_target, value))
                {
                    return;
                }
                _target = value;
                NotifyOfPropertyChange();
            }
        }

        bool? _targetFromEquation;
        [JsonProperty("TargetEq"), DatabaseField]
        public bool? TargetFromEquation
        {
            get => _targetFromEquation;
            set
            {
                if (Equals(_targetFromEquation, value))
                {
                    return;
                }

                _targetFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// No JsonProperty attribute; unlike the other visual values, its setter also calls
        /// NotifyParent after raising its own notification.
        /// </summary>
        double? _visualTarget;
        public double? VisualTarget
        {
            get => _visualTarget;
            set
            {
                if (Equals(_visualTarget, value))
                {
                    return;
                }

                _visualTarget = value;
                NotifyOfPropertyChange();

                // Only a real change reaches this point, because an equal value returned early
                // above; the parent therefore hears only about actual changes to the visual
                // target.
                NotifyParent();
            }
        }

        /// <summary>
        /// Stored and notified like the other visual values, without calling the parent.
        /// </summary>
        double? _visualIngoingTarget;
        public double? VisualIngoingTarget
        {
            get => _visualIngoingTarget;
            set
            {
                if (Equals(_visualIngoingTarget, value))
                {
                    return;
                }

                _visualIngoingTarget = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The guaranteed bounds stand apart from HasConstraint; HasGuaranteedConstraint,
        /// IsNotEmptyOrDefault and HasValues read them, so each of these is notified on change.
        /// </summary>
        double? _minimumGuaranteed;
        [JsonProperty("MinG"), DatabaseField]
        public double? MinimumGuaranteed
        {
            get => _minimumGuaranteed;
            set
            {
                if (Equals(_minimumGuaranteed, value))
                {
                    return;
                }

                _minimumGuaranteed = value;
                // Setting MinimumGuaranteed from null to a number turns HasGuaranteedConstraint
                // true even when MaximumGuaranteed stays null.
                NotifyOfPropertyChange(() => HasGuaranteedConstraint);
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => HasValues);
                NotifyOfPropertyChange();
            }
        }

        bool? _minimumGuaranteedFromEquation;
        [JsonProperty("MinGEq"), DatabaseField]
        public bool? MinimumGuaranteedFromEquation
        {
            get => _minimumGuaranteedFromEquation;
            set
            {
                if (Equals(_minimumGuaranteedFromEquation, value))
                {
                    return;
                }

                _minimumGuaranteedFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualMinimumGuaranteed;
        public double? VisualMinimumGuaranteed
        {
            get => _visualMinimumGuaranteed;
            set
            {
                if (Equals(_visualMinimumGuaranteed, value))
                {
                    return;
                }
                _visualMinimumGuaranteed = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Mirrors MinimumGuaranteed; either of the two being non-null is enough for
        /// HasGuaranteedConstraint.
        /// </summary>
        double? _maximumGuaranteed;
        [JsonProperty("MaxG"), DatabaseField]
        public double? MaximumGuaranteed
        {
            get => _maximumGuaranteed;
            set
            {
                if (Equals(_maximumGuaranteed, value))
                {
                    return;
                }

                _maximumGuaranteed = value;
                NotifyOfPropertyChange(() => HasGuaranteedConstraint);
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange(() => HasValues);
                NotifyOfPropertyChange();
            }
        }

        bool? _maximumGuaranteedFromEquation;
        [JsonProperty("MaxGEq"), DatabaseField]
        public bool? MaximumGuaranteedFromEquation
        {
            get => _maximumGuaranteedFromEquation;
            set
            {
                if (Equals(_maximumGuaranteedFromEquation, value))
                {
                    return;
                }

                _maximumGuaranteedFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualMaximumGuaranteed;
        public double? VisualMaximumGuaranteed
        {
            get => _visualMaximumGuaranteed;
            set
            {
                if (Equals(_visualMaximumGuaranteed, value))
                {
                    return;
                }
                _visualMaximumGuaranteed = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The three supply values count toward IsNotEmptyOrDefault but not toward HasConstraint or
        /// HasValues, so only IsNotEmptyOrDefault is notified besides the property itself.
        /// </summary>
        double? _supply;
        /// <summary>
        /// Gibt die Beschränkung des Nährstoffes an.
        /// </summary>
        [JsonProperty("Supply"), DatabaseField, FieldToken("Field_Supply")]
        public double? Supply
        {
            get => _supply;
            set
            {
                if (Equals(_supply, value))
                {
                    return;
                }

                _supply = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange();
            }
        }

        bool? _supplyFromEquation;
        [JsonProperty("SupplyEq"), DatabaseField]
        public bool? SupplyFromEquation
        {
            get => _supplyFromEquation;
            set
            {
                if (Equals(_supplyFromEquation, value))
                {
                    return;
                }

                _supplyFromEquation = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Marked as a database field and written to JSON as "RefSupply"; it has no FieldToken,
        /// unlike Supply.
        /// </summary>
        double? _referenceSupply;
        [DatabaseField, JsonProperty("RefSupply")]
        public double? ReferenceSupply
        {
            get => _referenceSupply;
            set
            {
                if (Equals(_referenceSupply, value))
                {
                    return;
                }

                _referenceSupply = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Notifies IsNotEmptyOrDefault, because a non-null value here alone makes that property
        /// true.
        /// </summary>
        double? _previousSolutionSupply;
        [DatabaseField, JsonProperty("PrevSolSupply")]
        public double? PreviousSolutionSupply
        {
            get => _previousSolutionSupply;
            set
            {
                if (Equals(_previousSolutionSupply, value))
                {
                    return;
                }

                _previousSolutionSupply = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Backing field for the first domain key part; ConstraintType parses it on every read.
        /// </summary>
        string _constraintTypeName;
        [JsonProperty("ConstraintType"), ProtectedField, DomainKeyField(1), DatabaseField, FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                // The comparison is ordinal and case-sensitive, so changing only the letter case
                // counts as a change and triggers every notification below.
                if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _constraintTypeName = value;
                // DomainKey, NutrientTypedId, ConstraintType and SequenceId are all derived from
                // the name, so each of them is notified along with the name itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => NutrientTypedId);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => SequenceId);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType
        {
            // A null name reads as OnProduct; otherwise the name is resolved through GetByName on
            // every read.
            get => ConstraintTypeName != null ? BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName) : BestmixFormulaNutrientValueType.OnProduct;
            set
            {
                // The comparison uses the derived type, not the stored name; with a null name,
                // assigning OnProduct equals the current value and returns, so the name stays
                // null.
                if (Equals(ConstraintType, value))
                {
                    return;
                }
                // Assigning null stores a null name, which later reads back as OnProduct; the
                // notifications that follow are already raised by the ConstraintTypeName setter as
                // well.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(() => SequenceId);
                NotifyOfPropertyChange(() => ConstraintType);

            }
        }

        /// <summary>
        /// Id of the limit type; the LimitType lookup depends on it, and a non-null id alone makes
        /// IsNotEmptyOrDefault true.
        /// </summary>
        int? _limitTypeId;
        /// <summary>
        /// Gibt den Typ der Limits an.
        /// </summary>
        [JsonProperty("LTId"), DatabaseField, FieldToken("Field_LimitType")]
        public int? LimitTypeId
        {
            get => _limitTypeId;
            set
            {
                if (Equals(_limitTypeId, value))
                {
                    return;
                }

                _limitTypeId = value;
                NotifyOfPropertyChange(() => LimitType);
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up with the nullable id on each read, so it is notified whenever LimitTypeId
        /// changes.
        /// </summary>
        [JsonIgnore]
        public ListLimitType LimitType => GetListObject<ListLimitType>(LimitTypeId);

        /// <summary>
        /// Written to JSON as "MMCId"; a non-null value counts toward IsNotEmptyOrDefault, which is
        /// why that property is notified.
        /// </summary>
        int? _minMaxCommandId;
        /// <summary>
        /// Gibt die Id des Kommandos für die Ziele, also <see cref="Minimum"/>, <see cref="Maximum"/> und <see cref="Target"/>, an.
        /// </summary>
        [JsonProperty("MMCId"), DatabaseField]
        public int? MinMaxCommandId
        {
            get => _minMaxCommandId;
            set
            {
                if (Equals(_minMaxCommandId, value))
                {
                    return;
                }

                _minMaxCommandId = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Written to JSON as "LLULCId" and, like MinMaxCommandId, counted by IsNotEmptyOrDefault.
        /// </summary>
        int? _limitsCommandId;
        /// <summary>
        /// Gibt die Id des Kommandos für die Ziele, also <see cref="LowerLimit"/> und <see cref="UpperLimit"/>, an.
        /// </summary>
        [JsonProperty("LLULCId"), DatabaseField]
        public int? LimitsCommandId
        {
            get => _limitsCommandId;
            set
            {
                if (Equals(_limitsCommandId, value))
                {
                    return;
                }

                _limitsCommandId = value;
                NotifyOfPropertyChange(() => IsNotEmptyOrDefault);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Unlike the other two command ids, this one is not part of IsNotEmptyOrDefault, so its
        /// setter notifies only the property itself.
        /// </summary>
        int? _minMaxGuaranteedCommandId;
        [JsonProperty("MMGCID"), DatabaseField]
        public int? MinMaxGuaranteedCommandId
        {
            get => _minMaxGuaranteedCommandId;
            set
            {
                if (Equals(_minMaxGuaranteedCommandId, value))
                {
                    return;
                }

                _minMaxGuaranteedCommandId = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain flags that default to false; none of the three Overwritten flags takes part in
        /// IsNotEmptyOrDefault, HasConstraint or HasValues.
        /// </summary>
        bool _isMinMaxFrameworkValueOverwritten;
        [JsonProperty("MMFVO"), DatabaseField]
        public bool IsMinMaxFrameworkValueOverwritten
        {
            get => _isMinMaxFrameworkValueOverwritten;
            set
            {
                if (_isMinMaxFrameworkValueOverwritten == value)
                {
                    return;
                }

                _isMinMaxFrameworkValueOverwritten = value;
                NotifyOfPropertyChange();
            }
        }

        bool _isLimitsFrameworkValueOverwritten;
        [JsonProperty("LLULFVO"), DatabaseField]
        public bool IsLimitsFrameworkValueOverwritten
        {
            get => _isLimitsFrameworkValueOverwritten;
            set
            {
                if (_isLimitsFrameworkValueOverwritten == value)
                {
                    return;
                }

                _isLimitsFrameworkValueOverwritten = value;
                NotifyOfPropertyChange();
            }
        }

        bool _isMinMaxGuaranteedFrameworkValueOverwritten;
        [JsonProperty("MMGFVO"), DatabaseField]
        public bool IsMinMaxGuaranteedFrameworkValueOverwritten
        {
            get => _isMinMaxGuaranteedFrameworkValueOverwritten;
            set
            {
                if (_isMinMaxGuaranteedFrameworkValueOverwritten == value)
                {
                    return;
                }

                _isMinMaxGuaranteedFrameworkValueOverwritten = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Example: with Use false and Minimum 5, passing true gives false because Use is required,
        /// and passing false gives true. Root, guaranteed and supply values are not checked here.
        /// </summary>
        bool HasConstraint(bool applyUse)
        {
            return (!applyUse || Use) && (Minimum != null || Maximum != null || LowerLimit != null || UpperLimit != null || Target != null);
        }

        /// <summary>
        /// Requires Use to be true as well as one of the five bounds; the Use setter notifies this
        /// property.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraintWithApplyUse => HasConstraint(true);

        /// <summary>
        /// Ignores Use and checks only whether any of minimum, maximum, lower limit, upper limit or
        /// target is set.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraintWithoutApplyUse => HasConstraint(false);

        /// <summary>
        /// True when either guaranteed bound is non-null; NaN counts as set here, unlike in
        /// HasValues.
        /// </summary>
        [JsonIgnore]
        public bool HasGuaranteedConstraint => MinimumGuaranteed != null || MaximumGuaranteed != null;

        /// <summary>
        /// Written to JSON under "IgnSubOpt" but not marked as a database field; SubOptimal is its
        /// negation and is not stored.
        /// </summary>
        bool _ignoreSubOptimal;
        [JsonProperty("IgnSubOpt")]
        public bool IgnoreSubOptimal
        {
            get => _ignoreSubOptimal;
            set
            {
                if (_ignoreSubOptimal == value)
                {
                    return;
                }

                _ignoreSubOptimal = value;
                // SubOptimal is derived from this flag, so it is notified together with the flag.
                NotifyOfPropertyChange(() => SubOptimal);
                NotifyOfPropertyChange(() => IgnoreSubOptimal);
            }
        }

        [JsonIgnore]
        public bool SubOptimal
        {
            // Example: IgnoreSubOptimal true reads as SubOptimal false; setting SubOptimal to
            // false stores IgnoreSubOptimal true.
            get => !IgnoreSubOptimal;
            set
            {
                // The write goes through IgnoreSubOptimal's guarded setter; the notification after
                // it is raised even when the value did not change, because there is no equality
                // check here.
                IgnoreSubOptimal = !value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The cost fields carry no JsonProperty or DatabaseField attribute; only their visual
        /// counterparts have JSON names.
        /// </summary>
        double? _costUnit;
        public double? CostUnit
        {
            get => _costUnit;
            set
            {
                if (Equals(_costUnit, value))
                {
                    return;
                }

                _costUnit = value;
                NotifyOfPropertyChange();
            }
        }

        double? _costFrom;
        public double? CostFrom
        {
            get => _costFrom;
            set
            {
                if (Equals(_costFrom, value))
                {
                    return;
                }

                _costFrom = value;
                NotifyOfPropertyChange();
            }
        }

        double? _costTill;
        public double? CostTill
        {
            get => _costTill;
            set
            {
                if (Equals(_costTill, value))
                {
                    return;
                }

                _costTill = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Changing the id also notifies AnalysisMethod and AnalysisMethodDescription, which are
        /// both looked up from it.
        /// </summary>
        int? _analysisMethodId;
        public int? AnalysisMethodId
        {
            get => _analysisMethodId;
            set
            {
                if (Equals(_analysisMethodId, value))
                {
                    return;
                }

                _analysisMethodId = value;
                NotifyOfPropertyChange(() => AnalysisMethod);
                NotifyOfPropertyChange(() => AnalysisMethodDescription);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Lookup by the nullable id on each read; it is excluded from JSON, which stores only the
        /// id.
        /// </summary>
        [JsonIgnore]
        public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId);

        /// <summary>
        /// The null-conditional access gives null when the lookup returns null, instead of reading
        /// a description.
        /// </summary>
        [JsonIgnore]
        public string AnalysisMethodDescription => AnalysisMethod?.DescriptionOrNoDescriptionWithoutWhitespaces;

        /// <summary>
        /// Visual cost values have JSON names "VisCostUnit", "VisCostFrom" and "VisCostTill", while
        /// VisualStdCostPerUnit further down is JsonIgnore.
        /// </summary>
        double? _visualCostUnit;
        [JsonProperty("VisCostUnit")]
        public double? VisualCostUnit
        {
            get => _visualCostUnit;
            set
            {
                if (Equals(_visualCostUnit, value))
                {
                    return;
                }

                _visualCostUnit = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualCostFrom;
        [JsonProperty("VisCostFrom")]
        public double? VisualCostFrom
        {
            get => _visualCostFrom;
            set
            {
                if (Equals(_visualCostFrom, value))
                {
                    return;
                }

                _visualCostFrom = value;
                NotifyOfPropertyChange();
            }
        }

        double? _visualCostTill;
        [JsonProperty("VisCostTill")]
        public double? VisualCostTill
        {
            get => _visualCostTill;
            set
            {
                if (Equals(_visualCostTill, value))
                {
                    return;
                }

                _visualCostTill = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored and notified like the other visual values but excluded from JSON, so it does not
        /// survive a serialization round trip.
        /// </summary>
        double? _visualStdCostPerUnit;
        [JsonIgnore]
        public double? VisualStdCostPerUnit
        {
            get => _visualStdCostPerUnit;
            set
            {
                if (Equals(_visualStdCostPerUnit, value))
                {
                    return;
                }

                _visualStdCostPerUnit = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True when Use is false or any of fifteen listed fields is non-null; a freshly
        /// constructed instance has Use false and so reads true. It is false only when Use is true
        /// and all the listed bounds, supplies, command ids and the limit type id are null.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmptyOrDefault => !Use || Minimum != null || Maximum != null || LowerLimit != null || UpperLimit != null ||
                                           RootMinimum != null || RootMaximum != null || Target != null || MinimumGuaranteed != null || MaximumGuaranteed != null ||
                                           Supply != null || ReferenceSupply != null || PreviousSolutionSupply != null || LimitsCommandId != null ||
                                           MinMaxCommandId != null || LimitTypeId != null;

        /// <summary>
        /// Joins Code and the nutrient's DescriptionOrNoDescription with " - "; for code "A" and
        /// description "B" the result is "A - B". Code reads Nutrient again, so the lookup runs
        /// twice.
        /// </summary>
        public string GetConstraintDetailInfo() => Code + " - " + Nutrient.DescriptionOrNoDescription;

        /// <summary>
        /// Differs from IsNotEmptyOrDefault: it ignores Use, supplies and ids, and tests nine
        /// numeric bounds through IsNotNullNaNOrInfinity instead of a plain null check; the
        /// guaranteed setters notify it.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => Target.IsNotNullNaNOrInfinity() || Minimum.IsNotNullNaNOrInfinity() || Maximum.IsNotNullNaNOrInfinity() ||
                                 LowerLimit.IsNotNullNaNOrInfinity() || UpperLimit.IsNotNullNaNOrInfinity() || RootMinimum.IsNotNullNaNOrInfinity() ||
                                 RootMaximum.IsNotNullNaNOrInfinity() || MinimumGuaranteed.IsNotNullNaNOrInfinity() || MaximumGuaranteed.IsNotNullNaNOrInfinity();
    }
}
