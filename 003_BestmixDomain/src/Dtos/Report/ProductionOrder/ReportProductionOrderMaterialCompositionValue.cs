/*
 * Describes one material's line in a production order material composition report. The material is
 * identified by an id and a domain type name, and its code, descriptions, version, customer and
 * site are looked up on demand instead of being stored. The remaining properties are plain
 * amounts, limits and counts, and each raises a change notification only when its value actually
 * changes. The setters of the key and of the inputs to QuantityPerBatch also announce every
 * property derived from them, so bound views refresh together.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    public class ReportProductionOrderMaterialCompositionValue : BlobValue
    {
        /// <summary>
        /// Key part one; together with _materialTypeName it identifies the material and forms
        /// DomainKey.
        /// </summary>
        private int _materialId;
        /// <summary>
        /// Stored as a name and resolved into MaterialType on each read.
        /// </summary>
        private string _materialTypeName;

        /// <summary>
        /// Backing fields for the report amounts. The nullable ones start as null and the int
        /// counts start at 0.
        /// </summary>
        private double? _productionOrderVisualAmountOnType;
        private string _constraintTypeName;
        private double? _productionOrderVisualAmountPercentage;
        private double? _previousProductionOrderVisualAmountPercentage;
        private double? _productVisualAmountPercentage;
        private double? _productVisualAmountAbsolute;
        private double? _visualLowerLimit;
        private double? _visualUpperLimit;

        private double? _visualMinimum;
        private double? _visualMaximum;

        private double? _visualMinimumQuantity;
        private double? _visualMaximumQuantity;

        private double? _visualMinimumBatch;
        private double? _visualMaximumBatch;

        private double? _visualProductionMinimum;
        private double? _visualCapacity;
        private double? _visualStepValue;
        private double? _allocatedQuantity;
        /// <summary>
        /// Unlike the other amounts, this one is non-nullable and defaults to 0.
        /// </summary>
        private double _availableQuantity;
        /// <summary>
        /// Divisor for QuantityPerBatch; it stays 0 until set.
        /// </summary>
        private int _numberOfBatches;

        private int _numberOfLots;
        private int _allocatedLots;


        /// <summary>
        /// Not serialized; rebuilt from MaterialId and MaterialTypeName, the properties marked as
        /// key positions 1 and 2.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(
                    MaterialId,
                    MaterialTypeName
                ); ;
            }
        }

        /// <summary>
        /// On every read, looks up the list object of the material's domain type with the id. The
        /// as-cast yields null when the object found is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                return GetListObject(
                    MaterialType.ListObjectType,
                    MaterialId
                ) as IMaterial;
            }
        }

        [DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                // Equal ids return early, so assigning the same id again raises nothing.
                if (_materialId == value)
                {
                    return;
                }

                _materialId = value;
                // Every property computed from the material is announced here, because Material,
                // and through it the code, descriptions, version, customer and site, all read this
                // id. A new derived property needs a line here and in the MaterialTypeName setter.
                NotifyOfPropertyChange(
                    nameof(DomainKey)
                );
                NotifyOfPropertyChange(
                    nameof(Material)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialCode)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialDescription)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialExtendedDescription)
                );
                NotifyOfPropertyChange(
                    nameof(Version)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialCustomer)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialSite)
                );
                // The id itself is announced last, after everything derived from it.
                NotifyOfPropertyChange(
                    nameof(MaterialId)
                );
            }
        }

        [DomainKeyField(2)]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // Case-insensitive: a value that differs only in casing is ignored and the stored
                // casing stays.
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _materialTypeName = value;
                NotifyOfPropertyChange(
                    nameof(DomainKey)
                );
                // Unlike the id setter, this one also announces MaterialType, the one derived
                // property that depends on the name alone.
                NotifyOfPropertyChange(
                    nameof(MaterialType)
                );
                NotifyOfPropertyChange(
                    nameof(Material)
                );

                NotifyOfPropertyChange(
                    nameof(MaterialCode)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialDescription)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialExtendedDescription)
                );
                NotifyOfPropertyChange(
                    nameof(Version)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialCustomer)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialSite)
                );
                NotifyOfPropertyChange(
                    nameof(MaterialTypeName)
                );
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get
            {
                // Looked up by name on each read, so changing MaterialTypeName is enough to change
                // the type.
                return NorrorelDomainType.GetByName(
                    MaterialTypeName
                );
            }
        }


        [JsonIgnore]
        public string MaterialCode
        {
            get
            {
                // Requires Material to resolve to an object, because a null material throws
                // NullReferenceException here; Version uses ?. instead and yields null.
                return Material.Code;
            }
        }

        [JsonIgnore]
        public IMultiLanguageTextRead MaterialDescription
        {
            get
            {
                // Same direct dereference of Material as MaterialCode.
                return Material.Description;
            }
        }

        [JsonIgnore]
        public IMultiLanguageTextRead MaterialExtendedDescription
        {
            get
            {
                return Material.ExtendedDescription;
            }
        }

        [JsonIgnore]
        public int? Version
        {
            get
            {
                // Null when the material is missing or does not carry a version.
                return (Material as IHasVersion)
                    ?.Version;
            }
        }


        [JsonIgnore]
        public ListCustomer MaterialCustomer
        {
            get
            {
                // Passes the customer id of a material that carries one, and null otherwise, to
                // the generic list lookup.
                return GetListObject<ListCustomer>(
                    (Material as IHasCustomer)
                    ?.CustomerId
                );
            }
        }


        [JsonIgnore]
        public ListSite MaterialSite
        {
            get
            {
                // Same lookup as MaterialCustomer, but with the site id of an IHasSite material.
                return GetListObject<ListSite>(
                    (Material as IHasSite)
                    ?.SiteId
                );
            }
        }


        /// <summary>
        /// From here down, the amounts are stored values with no relation enforced between them in
        /// this class, each with its own notification.
        /// </summary>
        public double? ProductionOrderVisualAmountOnType
        {
            get
            {
                return _productionOrderVisualAmountOnType;
            }
            set
            {
                // Lifted nullable comparison: null equals null, and a number never equals null, so
                // switching between null and a value notifies. NaN never equals itself, so
                // assigning NaN always notifies.
                if (_productionOrderVisualAmountOnType == value)
                {
                    return;
                }

                _productionOrderVisualAmountOnType = value;
                NotifyOfPropertyChange(
                    nameof(ProductionOrderVisualAmountOnType)
                );
            }
        }

        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                // Case-insensitive, like MaterialTypeName. ConstraintType is announced first
                // because it is parsed from this name.
                if (string.Equals(_constraintTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Parsed from the name on every read and not serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType => BestmixFormulaMaterialConstraintType.GetByName(
            ConstraintTypeName
        );


        public double? ProductionOrderVisualAmountPercentage
        {
            get
            {
                return _productionOrderVisualAmountPercentage;
            }
            set
            {
                // Exact double comparison, so 12.5 followed by 12.500000001 counts as a change.
                if (_productionOrderVisualAmountPercentage == value)
                {
                    return;
                }

                _productionOrderVisualAmountPercentage = value;
                NotifyOfPropertyChange(
                    nameof(ProductionOrderVisualAmountPercentage)
                );
            }
        }


        /// <summary>
        /// Held beside the current percentage with no link in code; setting one never touches or
        /// announces the other.
        /// </summary>
        public double? PreviousProductionOrderVisualAmountPercentage
        {
            get
            {
                return _previousProductionOrderVisualAmountPercentage;
            }
            set
            {
                if (_previousProductionOrderVisualAmountPercentage == value)
                {
                    return;
                }

                _previousProductionOrderVisualAmountPercentage = value;
                NotifyOfPropertyChange(
                    nameof(PreviousProductionOrderVisualAmountPercentage)
                );
            }
        }

        public double? ProductVisualAmountPercentage
        {
            get
            {
                return _productVisualAmountPercentage;
            }
            set
            {
                if (_productVisualAmountPercentage == value)
                {
                    return;
                }

                _productVisualAmountPercentage = value;
                NotifyOfPropertyChange(
                    nameof(ProductVisualAmountPercentage)
                );
            }
        }

        public double? ProductVisualAmountAbsolute
        {
            get
            {
                return _productVisualAmountAbsolute;
            }
            set
            {
                if (_productVisualAmountAbsolute == value)
                {
                    return;
                }

                _productVisualAmountAbsolute = value;
                NotifyOfPropertyChange(
                    nameof(ProductVisualAmountAbsolute)
                );
            }
        }

        /// <summary>
        /// No check keeps VisualLowerLimit at or below VisualUpperLimit; either may be null on its
        /// own.
        /// </summary>
        public double? VisualLowerLimit
        {
            get
            {
                return _visualLowerLimit;
            }
            set
            {
                if (_visualLowerLimit == value)
                {
                    return;
                }

                _visualLowerLimit = value;
                NotifyOfPropertyChange(
                    nameof(VisualLowerLimit)
                );
            }
        }

        public double? VisualUpperLimit
        {
            get
            {
                return _visualUpperLimit;
            }
            set
            {
                if (_visualUpperLimit == value)
                {
                    return;
                }

                _visualUpperLimit = value;
                NotifyOfPropertyChange(
                    nameof(VisualUpperLimit)
                );
            }
        }

        public double? VisualMinimum
        {
            get
            {
                return _visualMinimum;
            }
            set
            {
                if (_visualMinimum == value)
                {
                    return;
                }

                _visualMinimum = value;
                NotifyOfPropertyChange(
                    nameof(VisualMinimum)
                );
            }
        }

        public double? VisualMaximum
        {
            get
            {
                return _visualMaximum;
            }
            set
            {
                if (_visualMaximum == value)
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange(
                    nameof(VisualMaximum)
                );
            }
        }


        /// <summary>
        /// The quantity and batch pairs follow the same pattern: two separate nullable bounds with
        /// no cross-check.
        /// </summary>
        public double? VisualMinimumQuantity
        {
            get
            {
                return _visualMinimumQuantity;
            }
            set
            {
                if (_visualMinimumQuantity == value)
                {
                    return;
                }

                _visualMinimumQuantity = value;
                NotifyOfPropertyChange(
                    nameof(VisualMinimumQuantity)
                );
            }
        }

        public double? VisualMaximumQuantity
        {
            get
            {
                return _visualMaximumQuantity;
            }
            set
            {
                if (_visualMaximumQuantity == value)
                {
                    return;
                }

                _visualMaximumQuantity = value;
                NotifyOfPropertyChange(
                    nameof(VisualMaximumQuantity)
                );
            }
        }


        public double? VisualMinimumBatch
        {
            get
            {
                return _visualMinimumBatch;
            }
            set
            {
                if (_visualMinimumBatch == value)
                {
                    return;
                }

                _visualMinimumBatch = value;
                NotifyOfPropertyChange(
                    nameof(VisualMinimumBatch)
                );
            }
        }


        public double? VisualMaximumBatch
        {
            get
            {
                return _visualMaximumBatch;
            }
            set
            {
                if (_visualMaximumBatch == value)
                {
                    return;
                }

                _visualMaximumBatch = value;
                NotifyOfPropertyChange(
                    nameof(VisualMaximumBatch)
                );
            }
        }


        /// <summary>
        /// Stored only; nothing here compares the production minimum with the capacity.
        /// </summary>
        public double? VisualProductionMinimum
        {
            get
            {
                return _visualProductionMinimum;
            }
            set
            {
                if (_visualProductionMinimum == value)
                {
                    return;
                }

                _visualProductionMinimum = value;
                NotifyOfPropertyChange(
                    nameof(VisualProductionMinimum)
                );
            }
        }


        public double? VisualCapacity
        {
            get
            {
                return _visualCapacity;
            }
            set
            {
                if (_visualCapacity == value)
                {
                    return;
                }

                _visualCapacity = value;
                NotifyOfPropertyChange(
                    nameof(VisualCapacity)
                );
            }
        }

        /// <summary>
        /// Stored only; nothing in this class rounds other values to this step.
        /// </summary>
        public double? VisualStepValue
        {
            get
            {
                return _visualStepValue;
            }
            set
            {
                if (_visualStepValue == value)
                {
                    return;
                }

                _visualStepValue = value;
                NotifyOfPropertyChange(
                    nameof(VisualStepValue)
                );
            }
        }

        /// <summary>
        /// May be null, and that state passes straight through to QuantityPerBatch.
        /// </summary>
        public double? AllocatedQuantity
        {
            get
            {
                return _allocatedQuantity;
            }
            set
            {
                if (_allocatedQuantity == value)
                {
                    return;
                }

                _allocatedQuantity = value;
                // QuantityPerBatch is computed from this value, so it is announced first.
                NotifyOfPropertyChange(
                    nameof(QuantityPerBatch)
                );
                NotifyOfPropertyChange(
                    nameof(AllocatedQuantity)
                );
            }
        }

        /// <summary>
        /// Non-nullable, so a plain double comparison applies; 0 is both the default and a value
        /// that can be set, and the two cannot be told apart.
        /// </summary>
        public double AvailableQuantity
        {
            get
            {
                return _availableQuantity;
            }
            set
            {
                if (_availableQuantity == value)
                {
                    return;
                }

                _availableQuantity = value;
                NotifyOfPropertyChange(
                    nameof(AvailableQuantity)
                );
            }
        }

        /// <summary>
        /// Only a count; no check keeps it positive, which matters for QuantityPerBatch.
        /// </summary>
        public int NumberOfBatches
        {
            get
            {
                return _numberOfBatches;
            }
            set
            {
                if (_numberOfBatches == value)
                {
                    return;
                }

                _numberOfBatches = value;
                // Also announces QuantityPerBatch, which divides by this count.
                NotifyOfPropertyChange(
                    nameof(QuantityPerBatch)
                );
                NotifyOfPropertyChange(
                    nameof(NumberOfBatches)
                );
            }
        }

        /// <summary>
        /// Not serialized; computed on each read from AllocatedQuantity and NumberOfBatches.
        /// </summary>
        [JsonIgnore]
        public double? QuantityPerBatch
        {
            get
            {
                var totalAmount = AllocatedQuantity;
                var numberOfBatches = NumberOfBatches;

                // A missing allocation gives null, whatever the batch count.
                if (totalAmount == null)
                {
                    return null;
                }

                // The int count is widened to double. For example, 1200 over 4 batches gives 300
                // and 10 over 4 gives 2.5. A positive allocation over 0 batches gives positive
                // infinity and 0 over 0 gives NaN, instead of an exception.
                return totalAmount.Value / numberOfBatches;
            }
        }

        /// <summary>
        /// The lot counts are plain ints with no relation enforced between them, so AllocatedLots
        /// may exceed NumberOfLots.
        /// </summary>
        public int NumberOfLots
        {
            get
            {
                return _numberOfLots;
            }
            set
            {
                if (_numberOfLots == value)
                {
                    return;
                }

                _numberOfLots = value;
                NotifyOfPropertyChange(
                    nameof(NumberOfLots)
                );
            }
        }

        public int AllocatedLots
        {
            get
            {
                return _allocatedLots;
            }
            set
            {
                if (_allocatedLots == value)
                {
                    return;
                }

                _allocatedLots = value;
                NotifyOfPropertyChange(
                    nameof(AllocatedLots)
                );
            }
        }
    }
}
