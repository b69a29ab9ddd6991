/*
 * Builds a display row for one lot in a production order's composition, copying the lot's values
 * into flat, change-notifying properties. The constructor fills the lot data through SetLot, with
 * code, description and several lookups masked when read permission is missing. The fluent methods
 * SetNumberOfBatches, SetLotConstraint and SetCompositionValue then add batch count, constraint
 * and composition values. Each return this, so they can be chained. Computed properties such as
 * QuantityPerBatch, NumberOfPackagings, Available, InComposition and Rejected read the stored
 * values on every access. For each one, the setters of its inputs raise its change notification so
 * bound views refresh together.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public partial class ProductionOrderLotCompositionRow : OverwritableObjectWithListObjects,
                                                            IHasVisualMinMaxBatchQuantity,
                                                            INorrorelErrorInfo,
                                                            IDataErrorInfo,
                                                            IHasDisplaySequence,
                                                            IHasCustomRowColor,
                                                            IHasDynamicNutrientValues
    {
        /// <summary>
        /// Backing fields for the properties below. Each setter compares the new value with the
        /// stored one and returns early when they are equal, so change notifications fire only on a
        /// real change.
        /// </summary>
        bool _isReadonly;
        int _numberOfBatches;
        int _id;
        string _materialTypeName;
        string _code;
        MultiLanguageText _description;
        string _descriptionText;
        string _descriptionOrNoDescription;
        MultiLanguageText _extendedDescription;
        string _internalReference;
        string _siteDescription;
        string _storageBin;
        string _storageLocation;
        string _lotPackaging;
        int? _packagingId;
        /// <summary>
        /// Holds text that SetLot formats once from the lot; it is not rebuilt when
        /// AveragePackagingWeight is changed afterwards.
        /// </summary>
        string _averagePackagingSizeWithUnit;
        double? _averagePackagingWeight;
        string _status;
        string _externalReference;
        string _articleType;
        bool _hasUnlimitedQuantity;
        double _availableQuantity;
        double? _visualPrice;
        DateTime? _intakeDate;
        DateTime? _availableDate;
        DateTime? _shelflifeDate;
        bool _ignoreCompletePackaging;
        bool _ignoreLotAnalysis;
        NorrorelTypedId _linkedMaterialTypedId;
        string _linkedMaterialCode;
        string _linkedMaterialDescription;
        string _linkedMaterialExtendedDescription;
        string _linkedMaterialSite;
        int? _linkedMaterialVersion;
        int? _linkedProductMasterId;
        bool _use;
        double? _visualMinimum;
        double? _visualMaximum;
        double? _visualMinimumQuantity;
        double? _visualMaximumQuantity;
        double? _visualMinimumBatch;
        double? _visualMaximumBatch;
        double? _visualAmountPercentage;
        double? _allocatedQuantity;
        string _constraintTypeName;
        bool _alwaysShow;
        double? _displaySequence;
        /// <summary>
        /// Replaced only as a whole through DynamicNutrientValues; edits inside the collection do
        /// not pass through that setter.
        /// </summary>
        ObservableCollection<double?> _dynamicNutrientValues;
        string _error;
        NorrorelColor _rowColor;
        NorrorelColor _alternateRowColor;

        /// <summary>
        /// Used by Newtonsoft.Json when deserializing; the properties are then filled through their
        /// setters, so notifications are raised for each value that differs from its default.
        /// </summary>
        [JsonConstructor]
        public ProductionOrderLotCompositionRow()
        {

        }

        /// <summary>
        /// Builds a row from a lot. The lot and its LinkedMaterial must not be null, because both
        /// are dereferenced without a check.
        /// </summary>
        public ProductionOrderLotCompositionRow(
            Lot    lot,
            double? visualAddedCost,
            bool   isApprovedPO,
            bool   hasReadPermission)
            : this()
        {
            // Id and MaterialTypeName are set before SetLot, so MaterialTypedId is complete by the
            // time the lot values arrive.
            Id = lot.Id;
            MaterialTypeName = BestmixDomainType.Lot.Name;
            SetLot(lot, visualAddedCost, hasReadPermission);

            // Set last, after all lot values; an approved order makes the row read-only.
            IsReadonly = isApprovedPO;
        }

        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                if (_isReadonly == value) return;
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        /// <summary>
        /// QuantityPerBatch and NumberOfPackagingsPerBatch divide by this count, so they are
        /// notified along with it.
        /// </summary>
        public int NumberOfBatches
        {
            get => _numberOfBatches;
            set
            {
                if (_numberOfBatches == value) return;
                _numberOfBatches = value;
                NotifyOfPropertyChange(nameof(QuantityPerBatch));
                NotifyOfPropertyChange(nameof(NumberOfPackagingsPerBatch));
                NotifyOfPropertyChange(nameof(NumberOfBatches));
            }
        }

        /// <summary>
        /// Takes the batch count from the helper; returns this row for chaining.
        /// </summary>
        public ProductionOrderLotCompositionRow SetNumberOfBatches(
            ProductionOrderMaterialConstraintHelper materialConstraintHelper)
        {
            return SetNumberOfBatches(materialConstraintHelper.NumberOfBatches);
        }

        public ProductionOrderLotCompositionRow SetNumberOfBatches(int numberOfBatches)
        {
            NumberOfBatches = numberOfBatches;

            return this;
        }

        /// <summary>
        /// Forms the two-part domain key together with MaterialTypeName. A change also notifies
        /// MaterialTypedId, which is built from both.
        /// </summary>
        [RequiredField]
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // string.Equals is ordinal and case-sensitive, and two nulls compare equal, so
                // assigning null over null raises nothing.
                if (string.Equals(_materialTypeName, value)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Resolved by name lookup on every read. It is ignored for JSON, so only MaterialTypeName
        /// is serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Copies the lot's values into this row. Code and description are set first because they
        /// depend on the permission flag; the other fields check read permission on their own
        /// lookup entities.
        /// </summary>
        void SetLot(Lot    lot,
                    double? visualAddedCost,
                    bool   hasReadPermission)
        {
            SetCode(lot, hasReadPermission);
            SetDescription(lot, hasReadPermission);
            ExtendedDescription  = lot.ExtendedDescription;
            InternalReference    = lot.InternalReference;
            // A missing site gives null here. The bin, packaging and status lines below give an
            // empty string when the entity is missing or unreadable.
            SiteDescription      = lot.Site?.DescriptionOrNoDescription;
            // The == true comparison treats a null entity and a denied permission alike. For
            // example, a bin without read permission shows an empty string instead of its
            // description.
            StorageBin           = lot.StorageBinEntity?.HasReadPermission == true ? lot.StorageBinEntity?.DescriptionOrNoDescription : string.Empty;
            StorageLocation      = lot.StorageLocation;
            LotPackaging         = lot.LotPackaging?.HasReadPermission == true ? lot.LotPackaging?.DescriptionOrNoDescription : string.Empty;
            // The packaging id is copied whatever the packaging's read permission is, while the
            // packaging text above may be blanked.
            PackagingId          = lot.LotPackaging?.Id;
            // Formatted text built from the lot's own weight and unit factor, not from the
            // AveragePackagingWeight property set further down.
            AveragePackagingSizeWithUnit = SetAveragePackagingSizeWithUnit(lot);
            Status              = lot.Status?.HasReadPermission == true ? lot.Status?.DescriptionOrNoDescription : string.Empty;
            ExternalReference   = lot.ExternalReference;
            ArticleType         = lot.ArticleType;
            HasUnlimitedQuantity = lot.HasUnlimitedQuantity;
            AvailableQuantity   = lot.VisualAvailableQuantity;
            // A null added cost counts as zero. For example, a price of 10.0 with an added cost of
            // 1.5 gives 11.5.
            VisualPrice        = lot.VisualPrice + (visualAddedCost ?? 0.0);
            IntakeDate          = lot.IntakeDate;
            AvailableDate       = lot.Available;
            ShelflifeDate       = lot.ShelflifeDate;
            SetLinkedMaterial(lot.LinkedMaterial);
            LinkedProductMasterId = lot.ProductMasterId;
            // Assigned last; its setter notifies NumberOfPackagings, NumberOfPackagingsPerBatch
            // and IsAveragePackagingWeightEmpty.
            AveragePackagingWeight = lot.AveragePackagingWeight;
        }

        /// <summary>
        /// There are three cases. With permission, the lot's code is shown. Without permission in
        /// an external scope, the shown code is the blocked token. Otherwise it is the text
        /// "&lt;blocked:" followed by the lot's typed id and "&gt;".
        /// </summary>
        void SetCode(Lot lot, bool hasReadPermission)
        {
            Code = hasReadPermission
                       ? lot.Code
                       : NorrorelApplication.CurrentApplication.IsExternalScope
                           ? NorrorelTranslateToken.Security_Blocked
                           : $"<blocked:{lot.GetTypedId()}>";
        }

        /// <summary>
        /// Without permission, all three description forms get the blocked token, so no readable
        /// lot description reaches the row.
        /// </summary>
        void SetDescription(Lot lot, bool hasReadPermission)
        {
            Description = hasReadPermission ? lot.Description : new MultiLanguageText(NorrorelTranslateToken.Security_Blocked);
            DescriptionText = hasReadPermission ? lot.DescriptionText : NorrorelTranslateToken.Security_Blocked;
            DescriptionOrNoDescription = hasReadPermission ? lot.DescriptionOrNoDescription : NorrorelTranslateToken.Security_Blocked;
        }

        /// <summary>
        /// Returns null when the lot has no average weight. Otherwise it joins the scaled size,
        /// formatted with two decimals, and the unit description with a space. For example, 25 with
        /// unit text "kg" gives "25.00 kg". A missing unit leaves "25.00 " with a trailing space.
        /// </summary>
        string SetAveragePackagingSizeWithUnit(Lot lot) => lot.AveragePackagingWeight is not null
                                                               ? string.Join(
                                                                             " ",
                                                                             string.Format(
                                                                                           new NumberFormatInfo { NumberDecimalDigits = 2 },
                                                                                           "{0:N}",
                                                                                           CalculateForUnitAveragePackagingSize(lot)),
                                                                             $"{lot.LotPackaging?.Unit?.DescriptionOrNoDescription}")
                                                               : null;

        /// <summary>
        /// Multiplies the average weight by the packaging unit's factor, which is 1 when there is
        /// no packaging or no unit. For example, 12.5 × 2 = 25; a null weight gives null.
        /// </summary>
        double? CalculateForUnitAveragePackagingSize(Lot lot)
        {
            var averagePackagingWeight = lot.AveragePackagingWeight;
            var lotPackagingUnitFactor = lot.LotPackaging?.Unit?.Factor ?? 1;

            return averagePackagingWeight * lotPackagingUnitFactor;
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value)) return;
                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public MultiLanguageText Description
        {
            get => _description;
            set
            {
                if (_description == value) return;
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string DescriptionText
        {
            get => _descriptionText;
            set
            {
                if (string.Equals(_descriptionText, value)) return;
                _descriptionText = value;
                NotifyOfPropertyChange(nameof(DescriptionText));
            }
        }

        public string DescriptionOrNoDescription
        {
            get => _descriptionOrNoDescription;
            set
            {
                if (string.Equals(_descriptionOrNoDescription, value)) return;
                _descriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
            }
        }

        /// <summary>
        /// ExtendedDescriptionText is read from this value, so it is notified as well.
        /// </summary>
        public MultiLanguageText ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (_extendedDescription == value) return;
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescriptionText));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        /// <summary>
        /// Null when there is no extended description.
        /// </summary>
        public string ExtendedDescriptionText => ExtendedDescription?.Text;

        [JsonIgnore]
        public NorrorelImage Image => BestmixImage.IngredientLot;

        public string InternalReference
        {
            get => _internalReference;
            set
            {
                if (string.Equals(_internalReference, value)) return;
                _internalReference = value;
                NotifyOfPropertyChange(nameof(InternalReference));
            }
        }

        public string SiteDescription
        {
            get => _siteDescription;
            set
            {
                if (string.Equals(_siteDescription, value)) return;
                _siteDescription = value;
                NotifyOfPropertyChange(nameof(SiteDescription));
            }
        }

        public string StorageBin
        {
            get => _storageBin;
            set
            {
                if (string.Equals(_storageBin, value)) return;
                _storageBin = value;
                NotifyOfPropertyChange(nameof(StorageBin));
            }
        }

        public string StorageLocation
        {
            get => _storageLocation;
            set
            {
                if (string.Equals(_storageLocation, value)) return;
                _storageLocation = value;
                NotifyOfPropertyChange(nameof(StorageLocation));
            }
        }

        public string LotPackaging
        {
            get => _lotPackaging;
            set
            {
                if (string.Equals(_lotPackaging, value)) return;
                _lotPackaging = value;
                NotifyOfPropertyChange(nameof(LotPackaging));
            }
        }

        public int? PackagingId
        {
            get => _packagingId;
            set
            {
                if (_packagingId == value) return;
                _packagingId = value;
                NotifyOfPropertyChange(nameof(PackagingId));
            }
        }

        public string AveragePackagingSizeWithUnit
        {
            get => _averagePackagingSizeWithUnit;
            set
            {
                if (string.Equals(_averagePackagingSizeWithUnit, value)) return;
                _averagePackagingSizeWithUnit = value;
                NotifyOfPropertyChange(nameof(AveragePackagingSizeWithUnit));
            }
        }

        /// <summary>
        /// Three computed properties depend on this weight, so their notifications are raised
        /// before the weight's own.
        /// </summary>
        public double? AveragePackagingWeight
        {
            get => _averagePackagingWeight;
            set
            {
                if (Nullable.Equals(_averagePackagingWeight, value)) return;
                _averagePackagingWeight = value;
                NotifyOfPropertyChange(nameof(NumberOfPackagings));
                NotifyOfPropertyChange(nameof(NumberOfPackagingsPerBatch));
                NotifyOfPropertyChange(nameof(IsAveragePackagingWeightEmpty));
                NotifyOfPropertyChange(nameof(AveragePackagingWeight));
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value)) return;
                _status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        public string ExternalReference
        {
            get => _externalReference;
            set
            {
                if (string.Equals(_externalReference, value)) return;
                _externalReference = value;
                NotifyOfPropertyChange(nameof(ExternalReference));
            }
        }

        public string ArticleType
        {
            get => _articleType;
            set
            {
                if (string.Equals(_articleType, value)) return;
                _articleType = value;
                NotifyOfPropertyChange(nameof(ArticleType));
            }
        }

        public bool HasUnlimitedQuantity
        {
            get => _hasUnlimitedQuantity;
            set
            {
                if (_hasUnlimitedQuantity == value) return;
                _hasUnlimitedQuantity = value;
                NotifyOfPropertyChange(nameof(HasUnlimitedQuantity));
            }
        }

        /// <summary>
        /// Available reads this quantity, so it is notified too.
        /// </summary>
        public double AvailableQuantity
        {
            get => _availableQuantity;
            set
            {
                if (_availableQuantity == value) return;
                _availableQuantity = value;
                NotifyOfPropertyChange(nameof(Available));
                NotifyOfPropertyChange(nameof(AvailableQuantity));
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal and null against a value as unequal.
        /// </summary>
        public double? VisualPrice
        {
            get => _visualPrice;
            set
            {
                if (Nullable.Equals(_visualPrice, value)) return;
                _visualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }

        public DateTime? IntakeDate
        {
            get => _intakeDate;
            set
            {
                if (_intakeDate == value) return;
                _intakeDate = value;
                NotifyOfPropertyChange(nameof(IntakeDateLocal));
                NotifyOfPropertyChange(nameof(IntakeDate));
            }
        }

        /// <summary>
        /// Local-time view of IntakeDate, which holds the value in universal time. The getter
        /// converts to local time, and the setter converts back before storing.
        /// </summary>
        public DateTime? IntakeDateLocal
        {
            get => IntakeDate?.ToLocalTime();
            set
            {
                // Compares in local time, so a value equal to the current one after conversion
                // raises nothing.
                if (IntakeDateLocal == value) return;
                // The IntakeDate setter already notifies IntakeDateLocal when the stored value
                // changes.
                IntakeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(IntakeDateLocal));
            }
        }

        public DateTime? AvailableDate
        {
            get => _availableDate;
            set
            {
                if (_availableDate == value) return;
                _availableDate = value;
                NotifyOfPropertyChange(nameof(AvailableDateLocal));
                NotifyOfPropertyChange(nameof(AvailableDate));
            }
        }

        /// <summary>
        /// Local-time view of AvailableDate, converted the same way as IntakeDateLocal.
        /// </summary>
        public DateTime? AvailableDateLocal
        {
            get => AvailableDate?.ToLocalTime();
            set
            {
                if (AvailableDateLocal == value) return;
                AvailableDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(AvailableDateLocal));
            }
        }

        public DateTime? ShelflifeDate
        {
            get => _shelflifeDate;
            set
            {
                if (_shelflifeDate == value) return;
                _shelflifeDate = value;
                NotifyOfPropertyChange(nameof(ShelflifeDateLocal));
                NotifyOfPropertyChange(nameof(ShelflifeDate));
            }
        }

        /// <summary>
        /// Local-time view of ShelflifeDate, converted the same way as IntakeDateLocal.
        /// </summary>
        public DateTime? ShelflifeDateLocal
        {
            get => ShelflifeDate?.ToLocalTime();
            set
            {
                if (ShelflifeDateLocal == value) return;
                ShelflifeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(ShelflifeDateLocal));
            }
        }

        public bool IgnoreCompletePackaging
        {
            get => _ignoreCompletePackaging;
            set
            {
                if (_ignoreCompletePackaging == value) return;
                _ignoreCompletePackaging = value;
                NotifyOfPropertyChange(nameof(IgnoreCompletePackaging));
            }
        }

        public bool IgnoreLotAnalysis
        {
            get => _ignoreLotAnalysis;
            set
            {
                if (_ignoreLotAnalysis == value) return;
                _ignoreLotAnalysis = value;
                NotifyOfPropertyChange(nameof(IgnoreLotAnalysis));
            }
        }

        /// <summary>
        /// Copies the identity and display texts of the linked material. The material must not be
        /// null.
        /// </summary>
        void SetLinkedMaterial(IMaterial linkedMaterial)
        {
            LinkedMaterialTypedId                  = NorrorelTypedId.Create(linkedMaterial.MaterialTypeName, linkedMaterial.Id);
            LinkedMaterialCode                     = linkedMaterial.Code;
            LinkedMaterialDescription              = linkedMaterial.DescriptionText;
            LinkedMaterialExtendedDescription      = linkedMaterial.ExtendedDescriptionText;
            // Site and version are read only when the material implements IHasSite or IHasVersion;
            // otherwise the values stay null.
            LinkedMaterialSite                     = (linkedMaterial as IHasSite)?.Site?.DescriptionOrNoDescription;
            LinkedMaterialVersion                  = (linkedMaterial as IHasVersion)?.Version;
        }

        public NorrorelTypedId LinkedMaterialTypedId
        {
            get => _linkedMaterialTypedId;
            set
            {
                if (_linkedMaterialTypedId == value) return;
                _linkedMaterialTypedId = value;
                NotifyOfPropertyChange(nameof(LinkedMaterialTypedId));
            }
        }

        public string LinkedMaterialCode
        {
            get => _linkedMaterialCode;
            set
            {
                if (string.Equals(_linkedMaterialCode, value)) return;
                _linkedMaterialCode = value;
                NotifyOfPropertyChange(nameof(LinkedMaterialCode));
            }
        }

        public string LinkedMaterialDescription
        {
            get => _linkedMaterialDescription;
            set
            {
                if (string.Equals(_linkedMaterialDescription, value)) return;
                _linkedMaterialDescription = value;
                NotifyOfPropertyChange(nameof(LinkedMaterialDescription));
            }
        }

        public string LinkedMaterialExtendedDescription
        {
            get => _linkedMaterialExtendedDescription;
            set
            {
                if (string.Equals(_linkedMaterialExtendedDescription, value)) return;
                _linkedMaterialExtendedDescription = value;
                NotifyOfPropertyChange(nameof(LinkedMaterialExtendedDescription));
            }
        }

        public string LinkedMaterialSite
        {
            get => _linkedMaterialSite;
            set
            {
                if (string.Equals(_linkedMaterialSite, value)) return;
                _linkedMaterialSite = value;
                NotifyOfPropertyChange(nameof(LinkedMaterialSite));
            }
        }

        public int? LinkedMaterialVersion
        {
            get => _linkedMaterialVersion;
            set
            {
                if (_linkedMaterialVersion == value) return;
                _linkedMaterialVersion = value;
                NotifyOfPropertyChange(nameof(LinkedMaterialVersion));
            }
        }

        public int? LinkedProductMasterId
        {
            get => _linkedProductMasterId;
            set
            {
                if (_linkedProductMasterId == value) return;
                _linkedProductMasterId = value;
                NotifyOfPropertyChange(nameof(LinkedProductMasterId));
            }
        }

        /// <summary>
        /// Applies a material constraint and returns this row for chaining. A null constraint sets
        /// Use to false and the Absolute constraint type.
        /// </summary>
        public ProductionOrderLotCompositionRow SetLotConstraint(
            MaterialConstraint              materialConstraint,
            ProductionOrderMaterialConstraintHelper lotMaterialConstraintHelper)
        {
            Use                 = materialConstraint?.Use ?? false;
            ConstraintTypeName  = materialConstraint?.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.Absolute.Name;
            // Passes the raw visual minimum and maximum, which are null for a null constraint, to
            // the helper together with this row.
            lotMaterialConstraintHelper.SetVisualMinimumQuantity(materialConstraint?.VisualMinimum, this);
            lotMaterialConstraintHelper.SetVisualMaximumQuantity(materialConstraint?.VisualMaximum, this);

            return this;
        }

        public bool Use
        {
            get => _use;
            set
            {
                if (_use == value) return;
                _use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (Nullable.Equals(_visualMinimum, value)) return;
                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (Nullable.Equals(_visualMaximum, value)) return;
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        public double? VisualMinimumQuantity
        {
            get => _visualMinimumQuantity;
            set
            {
                if (Nullable.Equals(_visualMinimumQuantity, value)) return;
                _visualMinimumQuantity = value;
                NotifyOfPropertyChange(nameof(VisualMinimumQuantity));
            }
        }

        public double? VisualMaximumQuantity
        {
            get => _visualMaximumQuantity;
            set
            {
                if (Nullable.Equals(_visualMaximumQuantity, value)) return;
                _visualMaximumQuantity = value;
                NotifyOfPropertyChange(nameof(VisualMaximumQuantity));
            }
        }

        public double? VisualMinimumBatch
        {
            get => _visualMinimumBatch;
            set
            {
                if (Nullable.Equals(_visualMinimumBatch, value)) return;
                _visualMinimumBatch = value;
                NotifyOfPropertyChange(nameof(VisualMinimumBatch));
            }
        }

        public double? VisualMaximumBatch
        {
            get => _visualMaximumBatch;
            set
            {
                if (Nullable.Equals(_visualMaximumBatch, value)) return;
                _visualMaximumBatch = value;
                NotifyOfPropertyChange(nameof(VisualMaximumBatch));
            }
        }

        /// <summary>
        /// Copies composition values and returns this row for chaining. A null composition value
        /// clears the percentage, the allocation, the sequence and the nutrient values, and sets
        /// AlwaysShow to false.
        /// </summary>
        public ProductionOrderLotCompositionRow SetCompositionValue(CompositionValue compositionValue)
        {
            VisualAmountPercentage = compositionValue?.VisualAmountPercentageFE;
            AllocatedQuantity      = compositionValue?.VisualAmountAbsoluteFE;
            AlwaysShow             = compositionValue?.AlwaysShow ?? false;
            DisplaySequence        = compositionValue?.DisplaySequence;
            DynamicNutrientValues  = compositionValue?.DynamicNutrientValues;

            return this;
        }

        /// <summary>
        /// No average packaging weight, or one of zero, gives no packaging count.
        /// </summary>
        [JsonIgnore]
        public bool IsAveragePackagingWeightEmpty => !AveragePackagingWeight.HasValue || AveragePackagingWeight == 0;

        /// <summary>
        /// Allocated quantity divided by the average packaging weight. For example, 100 / 25 = 4
        /// packagings. It is null when the weight is empty or zero, which avoids a division by
        /// zero, and also null when nothing is allocated.
        /// </summary>
        [JsonIgnore]
        public double? NumberOfPackagings => IsAveragePackagingWeightEmpty ? null : AllocatedQuantity / AveragePackagingWeight;

        /// <summary>
        /// Per-batch quantity divided by the average weight. For example, 120 allocated over 4
        /// batches gives 30, and 30 / 25 = 1.2 packagings per batch.
        /// </summary>
        [JsonIgnore]
        public double? NumberOfPackagingsPerBatch => IsAveragePackagingWeightEmpty ? null : QuantityPerBatch / AveragePackagingWeight;

        public double? VisualAmountPercentage
        {
            get => _visualAmountPercentage;
            set
            {
                if (Nullable.Equals(_visualAmountPercentage, value)) return;
                _visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }

        /// <summary>
        /// Six computed properties read this quantity, so each is notified with it.
        /// </summary>
        public double? AllocatedQuantity
        {
            get => _allocatedQuantity;
            set
            {
                if (Nullable.Equals(_allocatedQuantity, value)) return;
                _allocatedQuantity = value;
                NotifyOfPropertyChange(nameof(NumberOfPackagings));
                NotifyOfPropertyChange(nameof(QuantityPerBatch));
                NotifyOfPropertyChange(nameof(NumberOfPackagingsPerBatch));
                NotifyOfPropertyChange(nameof(Allocated));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(AllocatedQuantity));
            }
        }

        /// <summary>
        /// Divides only when the batch count is nonzero; with zero batches, the whole allocated
        /// quantity counts as one batch. For example, 120 over 4 batches gives 30, and 120 over 0
        /// batches gives 120.
        /// </summary>
        [JsonIgnore]
        public double? QuantityPerBatch => NumberOfBatches != 0
                                               ? AllocatedQuantity / NumberOfBatches
                                               : AllocatedQuantity;

        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                if (string.Equals(_constraintTypeName, value)) return;
                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Resolved by name lookup on every read; only ConstraintTypeName is serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType => BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);

        /// <summary>
        /// A null allocation compares as false, so only a positive quantity counts as allocated.
        /// </summary>
        [JsonIgnore]
        public bool Allocated => AllocatedQuantity > 0.0;

        /// <summary>
        /// Fixed to the Absolute amount base. It is get-only and not marked JsonIgnore, so it is
        /// written to JSON but never read back from it.
        /// </summary>
        public string AmountBaseName => BestmixAmountBase.Absolute.Name;

        [JsonIgnore]
        public BestmixAmountBase AmountBase => BestmixAmountBase.GetByName(AmountBaseName);

        /// <summary>
        /// Available, InComposition and Rejected each OR this flag in, so all three are notified.
        /// </summary>
        public bool AlwaysShow
        {
            get => _alwaysShow;
            set
            {
                if (_alwaysShow == value) return;
                _alwaysShow = value;
                NotifyOfPropertyChange(nameof(Available));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(AlwaysShow));
            }
        }

        /// <summary>
        /// True for stock above zero, or when AlwaysShow forces the row into view.
        /// </summary>
        [JsonIgnore]
        public bool Available => AvailableQuantity > 0.0 || AlwaysShow;

        /// <summary>
        /// True when some quantity is allocated, or when AlwaysShow is set.
        /// </summary>
        [JsonIgnore]
        public bool InComposition => Allocated || AlwaysShow;

        /// <summary>
        /// With AlwaysShow false, this is true exactly when nothing is allocated. With AlwaysShow
        /// true, it is always true, so such a row counts both as in the composition and as
        /// rejected.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !Allocated || AlwaysShow;

        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                if (Nullable.Equals(_displaySequence, value)) return;
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        /// <summary>
        /// Equals compares the collection by reference here, so assigning the same instance raises
        /// nothing.
        /// </summary>
        public ObservableCollection<double?> DynamicNutrientValues
        {
            get => _dynamicNutrientValues;
            set
            {
                if (Equals(_dynamicNutrientValues, value)) return;
                _dynamicNutrientValues = value;
                NotifyOfPropertyChange(nameof(DynamicNutrientValues));
            }
        }


        /// <summary>
        /// The row-level error text for IDataErrorInfo, kept out of JSON. It is set through
        /// SetEntityError.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value)) return;
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Returns null for every column, so per-column validation reports no errors; only Error
        /// carries a message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the translated text of the token as the row error, which raises the Error
        /// notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

        /// <summary>
        /// Display colors; they are not serialized and are compared with Equals before each change.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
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

        /// <summary>
        /// Code and description joined by " - ". Without permission, this shows the blocked values
        /// set by SetCode and SetDescription.
        /// </summary>
        public override string ToString() => $"{Code} - {DescriptionOrNoDescription}";
    }
}
