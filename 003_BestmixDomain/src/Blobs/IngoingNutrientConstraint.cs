/*
 * Holds one nutrient constraint as a blob value. A nutrient id and a constraint type name form its
 * domain key, while Use and Target carry the constraint itself. Each setter returns early when the
 * value is unchanged; otherwise it stores the value and raises change notifications for the
 * property and for derived properties that read it. Two callbacks let an owner react: NotifyChange
 * fires when Use flips, and ParentNotifier fires when VisualTarget changes. The has-constraint and
 * emptiness flags are recomputed from Use and Target on every read.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    public sealed class IngoingNutrientConstraint: 
        BlobValue

        , IHasGetConstraintDetailInfo
    {
        public IngoingNutrientConstraint()
        {
        }

        /// <summary>
        /// Use stays false and Target null until set, so a new instance counts as not empty
        /// (IsNotEmptyOrDefault is true).
        /// </summary>
        public IngoingNutrientConstraint(int nutrientId, string constraintTypeName)
        {
            NutrientId = nutrientId;
            ConstraintTypeName = constraintTypeName;
        }

        /// <summary>
        /// Recomputed on every read from ConstraintTypeName and NutrientId, the two fields marked
        /// as key parts 1 and 2, which is why both setters raise a DomainKey change.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ConstraintTypeName, NutrientId);


        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }
                _nutrientId = value;
                // Raises changes for every property derived from the id (key, sequence, Id, the
                // looked-up nutrient and its code) before the id itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(Code));
                
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// Depends on both the nutrient id and the constraint type, so the setters of both raise a
        /// SequenceId change.
        /// </summary>
        [JsonIgnore]
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, ConstraintType);

        [JsonIgnore]
        public int Id => NutrientId;

        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.Nutrient;

        [JsonIgnore]
        public Action ParentNotifier
        {
            get => _parentNotifier;
            set
            {
                if (Equals(_parentNotifier, value))
                {
                    return;
                }
                _parentNotifier = value;
                NotifyOfPropertyChange(nameof(ParentNotifier));
            }
        }

        /// <summary>
        /// Only the VisualTarget setter calls this, so a change to Target does not reach the
        /// parent.
        /// </summary>
        private void NotifyParent()
        {
            ParentNotifier?.Invoke();
        }

        /// <summary>
        /// Looked up by id on every read. Code and GetConstraintDetailInfo read members of the
        /// result without a null check, so they need the id to resolve to a list nutrient.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonIgnore]
        public string Code => Nutrient.Code;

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
                NotifyOfPropertyChange(nameof(NotifyChange));
            }
        }

        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken("Field_Use")]
        public bool Use
        {
            get => _use;
            set
            {
                if (value != _use)
                {
                    _use = value;
                    NotifyOfPropertyChange(nameof(HasConstraintWithApplyUse));
                    NotifyOfPropertyChange(nameof(HasConstraintWithoutApplyUse));
                    NotifyOfPropertyChange(nameof(IsNotEmptyOrDefault));
                    NotifyOfPropertyChange(nameof(Use));
                    // Runs after the notifications and only when Use actually changes, so
                    // assigning the same value never triggers the owner's callback.
                    NotifyChange?.Invoke();
                }
            }
        }

        [JsonProperty("Target")]
        [DatabaseField]
        [FieldToken("Field_Target")]
        public double? Target
        {
            // Use and the has-constraint flags read whatever this field holds. The setter is what
            // lets the stored "Target" be read back from the blob.
            get => _target;
            set
            {
                if (Equals(_target, value))
                {
                    return;
                }
                _target = value;
                NotifyOfPropertyChange(nameof(Target));
                NotifyOfPropertyChange(nameof(IsNotEmptyOrDefault));
            }
        }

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
                NotifyOfPropertyChange(nameof(VisualTarget));
                // This is the only property that informs the parent. Unlike Target, it carries no
                // JsonProperty or DatabaseField attribute.
                NotifyParent();
            }
        }

        [JsonProperty("ConstraintType")]
        [DomainKeyField(1)]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                // The comparison is ordinal, so names differing only in case count as different
                // and raise the key notifications.
                if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType
        {
            get
            {
                // A null name falls back to OnProduct, so a constraint with no type name still
                // reports OnProduct.
                return ConstraintTypeName != null
                    ? BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName)
                    : BestmixFormulaNutrientValueType.OnProduct;
            }
            set
            {
                // Compares against the derived type. Assigning OnProduct while the name is null
                // returns here and leaves the name null. Assigning null stores a null name, which
                // still reads back as OnProduct.
                if (Equals(ConstraintType, value))
                {
                    return;
                }

                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }
        
        /// <summary>
        /// With applyUse, an unused constraint never counts; without it, only the presence of
        /// Target matters. Example: Use false and Target 5 gives false with applyUse and true
        /// without it.
        /// </summary>
        bool HasConstraint(bool applyUse)
        {
            if (applyUse && !Use)
            {
                return false;
            }

            return Target.HasValue;
        }

        [JsonIgnore]
        public bool HasConstraintWithApplyUse => HasConstraint(true);

        [JsonIgnore]
        public bool HasConstraintWithoutApplyUse => HasConstraint(false);

        /// <summary>
        /// An unused constraint always counts as kept, and a used one needs a Target. Example: Use
        /// true with Target null gives false, so WithoutEmpty drops it.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmptyOrDefault => Use ? Target.HasValue : true;

        public string GetConstraintDetailInfo()
        {
            // Produces the nutrient code, a dash, then the nutrient's description.
            return $"{Code} - {Nutrient.DescriptionOrNoDescription}";
        }
        [JsonIgnore]
        public bool HasValues => Target.IsNotNullNaNOrInfinity();
      
        private int _nutrientId;
        private Action _parentNotifier;
        private Action _notifyChange;
        private bool _use;
        private double? _target;
        private double? _visualTarget;
        private string _constraintTypeName;
    }
}
