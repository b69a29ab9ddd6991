/*
 * Builds a display row for one lot in a production-order view. SetLot copies the lot's descriptive
 * data and masks code and description when read permission is missing, and SetOptimizationResult
 * adds the allocated amount, price and average packaging size. Both return the same instance, so
 * calls can be chained. Every property setter returns early on an unchanged value, otherwise
 * stores it and raises change notifications, including for the read-only values derived from it
 * (Allocated, Available, NumberOfPackagings and the local-time date views). Derived values and the
 * row colors carry JsonIgnore, so Newtonsoft.Json neither writes nor reads them.
 */
using System;
using System.Globalization;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public partial class ProductionOrderProjectProductionOrderLotRow : BlobValue, IHasCustomRowColor
    {
        /// <summary>
        /// Backing fields for the notifying properties below. Each holds its type's default until a
        /// setter or one of the two Set methods assigns it.
        /// </summary>
        private int _iD;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _internalReference;
        private string _siteDescription;
        private string _storageBin;
        private string _storageLocation;
        private string _lotPackaging;
        private string _averagePackagingSizeWithUnit;
        private double? _averagePackagingWeight;
        private string _status;
        private double _availableQuantity;
        private double? _allocatedQuantity;
        private double? _visualPrice;
        private DateTime? _intakeDate;
        private DateTime? _availableDate;
        private DateTime? _shelflifeDate;
        /// <summary>
        /// Neither SetLot nor SetOptimizationResult assigns this flag, so it keeps whatever value a
        /// caller gives it.
        /// </summary>
        private bool _ignoreCompletePackaging;
        private NorrorelTypedId _linkedMaterialTypedId;
        private string _linkedMaterialCode;
        private string _linkedMaterialDescription;
        private string _linkedMaterialExtendedDescription;
        private string _linkedMaterialSite;
        private int? _linkedMaterialVersion;
        private int? _linkedProductMasterId;
        private double? _visualMinimum;
        private double? _visualMaximum;
        /// <summary>
        /// Row colors are not set by either Set method and are excluded from JSON, so they are not
        /// carried over when the row is serialized.
        /// </summary>
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        /// <summary>
        /// Leaves Id at 0, so DomainKey and MaterialTypedId are built from 0 until Id is assigned.
        /// </summary>
        public ProductionOrderProjectProductionOrderLotRow()
        {
        }

        /// <summary>
        /// Goes through the Id setter. Passing 0 leaves the field unchanged and raises no
        /// notifications, because the setter skips equal values.
        /// </summary>
        public ProductionOrderProjectProductionOrderLotRow(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Id is the single key field, and DomainKey and MaterialTypedId are both derived from it.
        /// </summary>
        [DomainKeyField(1)]
        public int Id
        {
            get { return _iD; }
            set
            {
                if (_iD == value)
                {
                    return;
                }

                _iD = value;
                // DomainKey and MaterialTypedId are computed from Id and have no setters of their
                // own, so the Id setter must announce them for bound views to refresh.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange("Id");
            }
        }

        /// <summary>
        /// Recomputed from Id on every read rather than stored, which keeps it in step with Id.
        /// </summary>
        public override string DomainKey => CreateDomainKey(Id);

        /// <summary>
        /// Pairs the fixed type name "Lot" with this row's Id. It is rebuilt from Id on every read,
        /// so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create("Lot", Id);

        /// <summary>
        /// Copies one lot into the row and returns this. Without read permission, only Code and
        /// Description are masked; extended description, internal reference, storage, quantities
        /// and dates are still copied. The lot and its LinkedMaterial are both dereferenced
        /// directly, so neither may be null.
        /// </summary>
        public ProductionOrderProjectProductionOrderLotRow SetLot(Lot lot, bool hasReadPermission)
        {
            SetCode(lot, hasReadPermission);
            Description = hasReadPermission ? lot.DescriptionText : (string)NorrorelTranslateToken.Security_Blocked;
            ExtendedDescription = lot.ExtendedDescriptionText;
            InternalReference = lot.InternalReference;
            // Null-conditional reads give null when the lot has no site, bin, packaging or status.
            // The setter then stores null or skips if the value was already null.
            SiteDescription = lot.Site?.DescriptionOrNoDescription;
            StorageBin = lot.StorageBinEntity?.DescriptionOrNoDescription;
            StorageLocation = lot.StorageLocation;
            LotPackaging = lot.LotPackaging?.DescriptionOrNoDescription;
            Status = lot.Status?.DescriptionOrNoDescription;
            // Feeds the Available flag, which is true only for a quantity above zero.
            AvailableQuantity = lot.VisualAvailableQuantity;
            IntakeDate = lot.IntakeDate;
            AvailableDate = lot.Available;
            ShelflifeDate = lot.ShelflifeDate;
            SetLinkedMaterial(lot.LinkedMaterial);
            LinkedProductMasterId = lot.ProductMasterId;
            return this;
        }

        /// <summary>
        /// Independent of SetLot: the allocated amount comes from the visualAmount argument, not
        /// from the optimization result, and the lot is read only for its packaging unit.
        /// lotOptimizationResult must not be null. AllocatedQuantity and AveragePackagingWeight set
        /// here together drive NumberOfPackagings.
        /// </summary>
        public ProductionOrderProjectProductionOrderLotRow SetOptimizationResult(Lot lot, ProductionOrderLotOptimizationResult lotOptimizationResult, double? visualAmount)
        {
            AllocatedQuantity = visualAmount;
            VisualPrice = lotOptimizationResult.VisualPriceOnProduct;
            AveragePackagingWeight = lotOptimizationResult.AveragePackagingSize;
            // Reads AveragePackagingWeight, which the previous line has just set, so those two
            // lines must stay in this order.
            AveragePackagingSizeWithUnit = SetAveragePackagingSizeWithUnit(lot, AveragePackagingWeight);
            return this;
        }

        /// <summary>
        /// Three outcomes. With permission, the real lot code is used. Without permission inside
        /// the application's non-external scope, the code becomes "&lt;blocked:" plus the lot's
        /// typed id, so the row still identifies its lot. Without permission in external scope,
        /// only the translated blocked token is shown.
        /// </summary>
        private void SetCode(Lot lot, bool hasReadPermission)
        {
            Code = hasReadPermission ? lot.Code : !NorrorelApplication.CurrentApplication.IsExternalScope ? $"<blocked:{lot.GetTypedId()}>" : (string)NorrorelTranslateToken.Security_Blocked;
        }

        /// <summary>
        /// Returns null when there is no average weight. Otherwise it converts the weight to the
        /// packaging unit, formats it with "N" and two decimals, then appends a space and the
        /// unit's description. Example: weight 12.5 with unit factor 1 gives "12.50 " followed by
        /// the unit text; when the packaging or unit is missing, the string ends in that trailing
        /// space.
        /// </summary>
        private static string SetAveragePackagingSizeWithUnit(Lot lot, double? averagePackagingWeight)
        {
            if (!averagePackagingWeight.HasValue)
            {
                return null;
            }

            // A freshly constructed NumberFormatInfo uses invariant separators (comma for groups,
            // dot for decimals), so the text does not depend on the current culture. For example,
            // 1234.5 becomes "1,234.50".
            return $"{string.Format(new NumberFormatInfo { NumberDecimalDigits = 2 }, "{0:N}", CalculateForUnitAveragePackagingSize(lot, averagePackagingWeight))} {lot.LotPackaging?.Unit?.DescriptionOrNoDescription}";
        }

        /// <summary>
        /// Multiplies the weight by the packaging unit's factor, falling back to 1 when the
        /// packaging, the unit or the factor is absent. Example: weight 2.5 with factor 1000 gives
        /// 2500, and a null weight gives null.
        /// </summary>
        private static double? CalculateForUnitAveragePackagingSize(Lot lot, double? averagePackagingWeight)
        {
            var unitFactor = lot.LotPackaging?.Unit?.Factor ?? 1;
            return averagePackagingWeight * unitFactor;
        }

        public string Code
        {
            get { return _code; }
            set
            {
                // Case-insensitive comparison means a change in letter case only, such as "ab" to
                // "AB", is ignored: the old text stays and no notification is raised. Every string
                // property in this class behaves the same way.
                if (string.Equals(_code, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _code = value;
                NotifyOfPropertyChange("Code");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        public string ExtendedDescription
        {
            get { return _extendedDescription; }
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        public string InternalReference
        {
            get { return _internalReference; }
            set
            {
                if (string.Equals(_internalReference, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _internalReference = value;
                NotifyOfPropertyChange("InternalReference");
            }
        }

        public string SiteDescription
        {
            get { return _siteDescription; }
            set
            {
                if (string.Equals(_siteDescription, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _siteDescription = value;
                NotifyOfPropertyChange("SiteDescription");
            }
        }

        public string StorageBin
        {
            get { return _storageBin; }
            set
            {
                if (string.Equals(_storageBin, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _storageBin = value;
                NotifyOfPropertyChange("StorageBin");
            }
        }

        public string StorageLocation
        {
            get { return _storageLocation; }
            set
            {
                if (string.Equals(_storageLocation, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _storageLocation = value;
                NotifyOfPropertyChange("StorageLocation");
            }
        }

        public string LotPackaging
        {
            get { return _lotPackaging; }
            set
            {
                if (string.Equals(_lotPackaging, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _lotPackaging = value;
                NotifyOfPropertyChange("LotPackaging");
            }
        }

        public string AveragePackagingSizeWithUnit
        {
            get { return _averagePackagingSizeWithUnit; }
            set
            {
                if (string.Equals(_averagePackagingSizeWithUnit, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _averagePackagingSizeWithUnit = value;
                NotifyOfPropertyChange("AveragePackagingSizeWithUnit");
            }
        }

        public double? AveragePackagingWeight
        {
            get { return _averagePackagingWeight; }
            set
            {
                // Besides itself, this setter announces NumberOfPackagings and
                // IsAveragePackagingWeightEmpty, both computed from this weight.
                if (Nullable.Equals(_averagePackagingWeight, value))
                {
                    return;
                }

                _averagePackagingWeight = value;
                NotifyOfPropertyChange("NumberOfPackagings");
                NotifyOfPropertyChange("IsAveragePackagingWeightEmpty");
                NotifyOfPropertyChange("AveragePackagingWeight");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _status = value;
                NotifyOfPropertyChange("Status");
            }
        }

        public double AvailableQuantity
        {
            get { return _availableQuantity; }
            set
            {
                // Exact double comparison, so even a rounding-level difference counts as a change
                // and notifies both Available and AvailableQuantity.
                if (_availableQuantity == value)
                {
                    return;
                }

                _availableQuantity = value;
                NotifyOfPropertyChange("Available");
                NotifyOfPropertyChange("AvailableQuantity");
            }
        }

        public double? AllocatedQuantity
        {
            get { return _allocatedQuantity; }
            set
            {
                // Nullable.Equals treats two nulls as equal, but null and 0 as different, so
                // clearing a zero allocation still raises notifications.
                if (Nullable.Equals(_allocatedQuantity, value))
                {
                    return;
                }

                _allocatedQuantity = value;
                NotifyOfPropertyChange("Allocated");
                NotifyOfPropertyChange("NumberOfPackagings");
                NotifyOfPropertyChange("AllocatedQuantity");
            }
        }

        /// <summary>
        /// The "is &gt; 0" pattern is false for null as well as for zero and negative amounts, so
        /// only a positive allocation counts.
        /// </summary>
        [JsonIgnore]
        public bool Allocated => AllocatedQuantity is > 0;

        [JsonIgnore]
        public bool Available => AvailableQuantity > 0;

        /// <summary>
        /// No average packaging weight, or one of zero, gives no packaging count.
        /// </summary>
        [JsonIgnore]
        public bool IsAveragePackagingWeightEmpty => !AveragePackagingWeight.HasValue || AveragePackagingWeight == 0;

        /// <summary>
        /// Example: allocated 250 with weight 25 gives 10. A null allocation gives null through
        /// lifted division, and a zero weight yields null rather than the infinity a double
        /// division by zero would produce.
        /// </summary>
        [JsonIgnore]
        public double? NumberOfPackagings => !IsAveragePackagingWeightEmpty ? AllocatedQuantity / AveragePackagingWeight : null;

        public double? VisualPrice
        {
            get { return _visualPrice; }
            set
            {
                if (Nullable.Equals(_visualPrice, value))
                {
                    return;
                }

                _visualPrice = value;
                NotifyOfPropertyChange("VisualPrice");
            }
        }

        public DateTime? IntakeDate
        {
            get { return _intakeDate; }
            set
            {
                if (Nullable.Equals(_intakeDate, value))
                {
                    return;
                }

                _intakeDate = value;
                NotifyOfPropertyChange("IntakeDateLocal");
                NotifyOfPropertyChange("IntakeDate");
            }
        }

        /// <summary>
        /// Local-time view of IntakeDate. Reading uses ToLocalTime, which treats an Unspecified
        /// kind as UTC; writing converts back with ToUniversalTime and goes through IntakeDate, so
        /// the stored value and both notifications stay consistent.
        /// </summary>
        public DateTime? IntakeDateLocal
        {
            get { return IntakeDate?.ToLocalTime(); }
            set
            {
                // Compares the incoming value with the current local view. DateTime equality looks
                // only at ticks, not at Kind.
                if (Nullable.Equals(IntakeDateLocal, value))
                {
                    return;
                }

                IntakeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange("IntakeDateLocal");
            }
        }

        public DateTime? AvailableDate
        {
            get { return _availableDate; }
            set
            {
                if (Nullable.Equals(_availableDate, value))
                {
                    return;
                }

                _availableDate = value;
                NotifyOfPropertyChange("AvailableDateLocal");
                NotifyOfPropertyChange("AvailableDate");
            }
        }

        /// <summary>
        /// Same local and universal conversion as IntakeDateLocal, applied to AvailableDate.
        /// </summary>
        public DateTime? AvailableDateLocal
        {
            get { return AvailableDate?.ToLocalTime(); }
            set
            {
                if (Nullable.Equals(AvailableDateLocal, value))
                {
                    return;
                }

                AvailableDate = value?.ToUniversalTime();
                NotifyOfPropertyChange("AvailableDateLocal");
            }
        }

        public DateTime? ShelflifeDate
        {
            get { return _shelflifeDate; }
            set
            {
                if (Nullable.Equals(_shelflifeDate, value))
                {
                    return;
                }

                _shelflifeDate = value;
                NotifyOfPropertyChange("ShelflifeDateLocal");
                NotifyOfPropertyChange("ShelflifeDate");
            }
        }

        /// <summary>
        /// Same local and universal conversion as IntakeDateLocal, applied to ShelflifeDate.
        /// </summary>
        public DateTime? ShelflifeDateLocal
        {
            get { return ShelflifeDate?.ToLocalTime(); }
            set
            {
                if (Nullable.Equals(ShelflifeDateLocal, value))
                {
                    return;
                }

                ShelflifeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange("ShelflifeDateLocal");
            }
        }

        public bool IgnoreCompletePackaging
        {
            get { return _ignoreCompletePackaging; }
            set
            {
                if (_ignoreCompletePackaging == value)
                {
                    return;
                }

                _ignoreCompletePackaging = value;
                NotifyOfPropertyChange("IgnoreCompletePackaging");
            }
        }

        /// <summary>
        /// Builds the typed id from the material's own type name and id, so it can refer to any
        /// material type. Site and version are filled only when the material implements IHasSite or
        /// IHasVersion; otherwise they become null.
        /// </summary>
        private void SetLinkedMaterial(IMaterial linkedMaterial)
        {
            LinkedMaterialTypedId = NorrorelTypedId.Create(linkedMaterial.MaterialTypeName, linkedMaterial.Id);
            LinkedMaterialCode = linkedMaterial.Code;
            LinkedMaterialDescription = linkedMaterial.DescriptionText;
            LinkedMaterialExtendedDescription = linkedMaterial.ExtendedDescriptionText;
            // The "as" cast yields null for materials without a site, and the null-conditional
            // chain then gives null instead of throwing.
            LinkedMaterialSite = (linkedMaterial as IHasSite)?.Site?.DescriptionOrNoDescription;
            LinkedMaterialVersion = (linkedMaterial as IHasVersion)?.Version;
        }

        public NorrorelTypedId LinkedMaterialTypedId
        {
            get { return _linkedMaterialTypedId; }
            set
            {
                if (_linkedMaterialTypedId == value)
                {
                    return;
                }

                _linkedMaterialTypedId = value;
                NotifyOfPropertyChange("LinkedMaterialTypedId");
            }
        }

        public string LinkedMaterialCode
        {
            get { return _linkedMaterialCode; }
            set
            {
                if (string.Equals(_linkedMaterialCode, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _linkedMaterialCode = value;
                NotifyOfPropertyChange("LinkedMaterialCode");
            }
        }

        public string LinkedMaterialDescription
        {
            get { return _linkedMaterialDescription; }
            set
            {
                if (string.Equals(_linkedMaterialDescription, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _linkedMaterialDescription = value;
                NotifyOfPropertyChange("LinkedMaterialDescription");
            }
        }

        public string LinkedMaterialExtendedDescription
        {
            get { return _linkedMaterialExtendedDescription; }
            set
            {
                if (string.Equals(_linkedMaterialExtendedDescription, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _linkedMaterialExtendedDescription = value;
                NotifyOfPropertyChange("LinkedMaterialExtendedDescription");
            }
        }

        public string LinkedMaterialSite
        {
            get { return _linkedMaterialSite; }
            set
            {
                if (string.Equals(_linkedMaterialSite, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _linkedMaterialSite = value;
                NotifyOfPropertyChange("LinkedMaterialSite");
            }
        }

        public int? LinkedMaterialVersion
        {
            get { return _linkedMaterialVersion; }
            set
            {
                if (Nullable.Equals(_linkedMaterialVersion, value))
                {
                    return;
                }

                _linkedMaterialVersion = value;
                NotifyOfPropertyChange("LinkedMaterialVersion");
            }
        }

        /// <summary>
        /// Filled by SetLot from the lot's ProductMasterId; null when the lot has none.
        /// </summary>
        public int? LinkedProductMasterId
        {
            get { return _linkedProductMasterId; }
            set
            {
                if (Nullable.Equals(_linkedProductMasterId, value))
                {
                    return;
                }

                _linkedProductMasterId = value;
                NotifyOfPropertyChange("LinkedProductMasterId");
            }
        }

        /// <summary>
        /// Neither SetLot nor SetOptimizationResult assigns the visual minimum or maximum.
        /// </summary>
        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                if (Nullable.Equals(_visualMinimum, value))
                {
                    return;
                }

                _visualMinimum = value;
                NotifyOfPropertyChange("VisualMinimum");
            }
        }

        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                if (Nullable.Equals(_visualMaximum, value))
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange("VisualMaximum");
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                // Static object.Equals handles a null on either side before calling the instance
                // Equals, so assigning or clearing a color cannot throw here.
                if (Equals(_rowColor, value))
                {
                    return;
                }

                _rowColor = value;
                NotifyOfPropertyChange("RowColor");
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return _alternateRowColor; }
            set
            {
                if (Equals(_alternateRowColor, value))
                {
                    return;
                }

                _alternateRowColor = value;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }
    }
}
