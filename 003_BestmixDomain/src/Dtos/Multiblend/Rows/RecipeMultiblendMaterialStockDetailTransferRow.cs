/*
 * Holds one row of material stock transfer data for a multiblend recipe: a material at one site
 * moving from one dimension to another, with displayed price, consumption, limit and cost values.
 * The parameterized constructor fills the location part from list objects.
 * SetMaterialStockConstraint then fills the material identity and visual values, so both are
 * needed before DomainKey and the numeric fields mean anything. Each setter returns early when the
 * value is unchanged. Otherwise it raises change notifications for itself and for each computed
 * property that reads it, such as DomainKey, MaterialTypedId, Rejected or HasConstraint.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Per-row colors are exposed through RowColor and AlternateRowColor, both kept out of JSON
    /// like the other derived or view-only members.
    /// </summary>
    public class RecipeMultiblendMaterialStockDetailTransferRow : OverwritableObjectWithListObjects,
        IMaterialsDetailTransferRow,
        IHasCustomRowColor
    {
        /// <summary>
        /// Parameterless constructor used by Json.NET; it leaves every field at its default, so
        /// DimensionSequence, which has no setter, stays 0 here.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialStockDetailTransferRow()
        {
        }

        /// <summary>
        /// Stores ids and display descriptions of the site and both dimensions, and the stock
        /// subtype by name. Material fields stay at their defaults (MaterialId 0, MaterialTypeName
        /// null) until SetMaterialStockConstraint runs. No argument is checked, so a null one fails
        /// at its first member access.
        /// </summary>
        public RecipeMultiblendMaterialStockDetailTransferRow(ListSite site, BestmixStockSubType stockType,
            ListDimension fromDimension, ListDimension toDimension, int dimensionSequence)
        {
            SiteId = site.Id;
            Site = site.DescriptionOrNoDescription;

            DomainSubTypeName = stockType.Name;

            FromDimensionId = fromDimension.Id;
            FromDimension = fromDimension.DescriptionOrNoDescription;

            ToDimensionId = toDimension.Id;
            ToDimension = toDimension.DescriptionOrNoDescription;

            DimensionSequence = dimensionSequence;
        }

        /// <summary>
        /// Recomputed on every read from six values: the id and domain type name of
        /// MaterialTypedId, the site id, the subtype name and both dimension ids. Each setter
        /// feeding these raises a DomainKey notification so bound views re-read it.
        /// </summary>
        public string DomainKey =>
            CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, DomainSubTypeName,
                FromDimensionId, ToDimensionId);

        /// <summary>
        /// A new id also changes MaterialTypedId and DomainKey, so their notifications are raised
        /// before this property's own.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                if (_materialId == value)
                {
                    return;
                }

                _materialId = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get => _materialType;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "A" to "a" counts as a change
                // and notifies MaterialType, MaterialTypedId and DomainKey.
                if (string.Equals(_materialType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialType = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Resolved by name on each read and excluded from JSON; only MaterialTypeName is
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Built fresh on each read from MaterialTypeName and MaterialId, which is why both setters
        /// notify it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        [DomainKeyField(3)]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Display text only; it is not part of DomainKey, so changing it raises just its own
        /// notification.
        /// </summary>
        public string Site
        {
            get => _site;
            set
            {
                if (string.Equals(_site, value, StringComparison.Ordinal))
                {
                    return;
                }

                _site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        /// <summary>
        /// Holds the stock subtype by name; DomainSubType resolves it on read, and the name also
        /// feeds DomainKey.
        /// </summary>
        public string DomainSubTypeName
        {
            get => _stockSubType;
            set
            {
                if (string.Equals(_stockSubType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stockSubType = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [JsonIgnore]
        public BestmixStockSubType DomainSubType => BestmixStockSubType.GetByName(DomainSubTypeName);

        [DomainKeyField(4)]
        public int FromDimensionId
        {
            get => _fromDimensionId;
            set
            {
                if (_fromDimensionId == value)
                {
                    return;
                }

                _fromDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FromDimensionId));
            }
        }

        public string FromDimension
        {
            get => _fromDimension;
            set
            {
                if (string.Equals(_fromDimension, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fromDimension = value;
                NotifyOfPropertyChange(nameof(FromDimension));
            }
        }

        [DomainKeyField(5)]
        public int ToDimensionId
        {
            get => _toDimensionId;
            set
            {
                if (_toDimensionId == value)
                {
                    return;
                }

                _toDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ToDimensionId));
            }
        }

        public string ToDimension
        {
            get => _toDimension;
            set
            {
                if (string.Equals(_toDimension, value, StringComparison.Ordinal))
                {
                    return;
                }

                _toDimension = value;
                NotifyOfPropertyChange(nameof(ToDimension));
            }
        }

        /// <summary>
        /// Get-only, assigned only by the parameterized constructor.
        /// </summary>
        public int DimensionSequence { get; }

        /// <summary>
        /// Throws ArgumentNullException on null, then copies material identity, Use and seven
        /// visual values through their setters, so only values that differ raise notifications.
        /// Returns this so it can be chained after the constructor.
        /// </summary>
        public RecipeMultiblendMaterialStockDetailTransferRow SetMaterialStockConstraint(
            FormulaProjectMaterialStockTransferConstraint materialConstraint)
        {
            if (materialConstraint is null)
            {
                throw new ArgumentNullException(nameof(materialConstraint));
            }

            MaterialId = materialConstraint.Id;
            MaterialTypeName = materialConstraint.MaterialTypeName;
            Use = materialConstraint.Use;
            VisualPrice = materialConstraint.VisualPrice;
            VisualConsumption = materialConstraint.VisualConsumption;
            VisualMinimum = materialConstraint.VisualMinimum;
            VisualMaximum = materialConstraint.VisualMaximum;
            VisualCostPerUnit = materialConstraint.VisualCostUnit;
            VisualFrom = materialConstraint.VisualCostFrom;
            VisualTill = materialConstraint.VisualCostTill;

            return this;
        }

        /// <summary>
        /// Copies only Use and does nothing on null, unlike SetMaterialStockConstraint; material
        /// identity and visual values keep their current values.
        /// </summary>
        public void UpdateMaterialStockConstraint(FormulaProjectMaterialStockTransferConstraint materialConstraint)
        {
            if (materialConstraint is not null)
            {
                Use = materialConstraint.Use;
            }
        }

        public double? VisualPrice
        {
            get => _visualPrice;
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a value as different,
                // so clearing an already empty price raises nothing.
                if (Nullable.Equals(_visualPrice, value))
                {
                    return;
                }

                _visualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }

        public double? VisualConsumption
        {
            get => _visualConsumption;
            set
            {
                if (Nullable.Equals(_visualConsumption, value))
                {
                    return;
                }

                _visualConsumption = value;
                // WithConsumption and Rejected both read consumption, so they are notified with
                // it.
                NotifyOfPropertyChange(nameof(WithConsumption));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(VisualConsumption));
            }
        }

        public bool Use
        {
            get => _use;
            set
            {
                if (_use == value)
                {
                    return;
                }

                _use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (Nullable.Equals(_visualMinimum, value))
                {
                    return;
                }

                _visualMinimum = value;
                // HasConstraint reads both minimum and maximum, so each of their setters notifies
                // it.
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (Nullable.Equals(_visualMaximum, value))
                {
                    return;
                }

                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        public double? VisualCostPerUnit
        {
            get => _visualCostPerUnit;
            set
            {
                if (Nullable.Equals(_visualCostPerUnit, value))
                {
                    return;
                }

                _visualCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostPerUnit));
            }
        }

        public double? VisualFrom
        {
            get => _visualFrom;
            set
            {
                if (Nullable.Equals(_visualFrom, value))
                {
                    return;
                }

                _visualFrom = value;
                NotifyOfPropertyChange(nameof(VisualFrom));
            }
        }

        public double? VisualTill
        {
            get => _visualTill;
            set
            {
                if (Nullable.Equals(_visualTill, value))
                {
                    return;
                }

                _visualTill = value;
                NotifyOfPropertyChange(nameof(VisualTill));
            }
        }

        /// <summary>
        /// True only when consumption has a value whose magnitude is at least _tol: 0.5 gives true,
        /// 0.0000005 gives false.
        /// </summary>
        [JsonIgnore]
        public bool WithConsumption => VisualConsumption.HasValue && Math.Abs(VisualConsumption.Value) >= _tol;

        /// <summary>
        /// Exact complement of WithConsumption: null consumption or a magnitude below 0.000001
        /// counts as rejected, so -0.0000001 is rejected while -0.001 is not.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !VisualConsumption.HasValue || Math.Abs(VisualConsumption.Value) < _tol;

        /// <summary>
        /// True when either bound is set; with both null the row has no constraint.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

        /// <summary>
        /// Excluded from JSON, so a message set here does not survive serialization.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }

                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Returns null for every column name, so no per-column message is reported; only Error
        /// carries one.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => default;

        /// <summary>
        /// Stores the token's translated text as the row error; a null token throws
        /// NullReferenceException.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                // Static Equals returns true when both are null and otherwise defers to the type's
                // own Equals, so assigning the same color again raises nothing.
                if (Equals(_rowColor, value))
                {
                    return;
                }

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
                if (Equals(_alternateRowColor, value))
                {
                    return;
                }

                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// Joins typed id, site, from dimension and to dimension with " - ".
        /// </summary>
        public override string ToString() => $"{MaterialTypedId} - {Site} - {FromDimension} - {ToDimension}";

        /// <summary>
        /// Magnitude below which consumption counts as zero for WithConsumption and Rejected.
        /// </summary>
        private const double _tol = 0.000001;

        private int _materialId;
        private string _materialType;
        private int _siteId;
        private string _site;
        private string _stockSubType;
        private int _fromDimensionId;
        private string _fromDimension;
        private int _toDimensionId;
        private string _toDimension;

        private double? _visualPrice;
        private double? _visualConsumption;
        private bool _use;
        private double? _visualMinimum;
        private double? _visualMaximum;
        private double? _visualCostPerUnit;
        private double? _visualFrom;
        private double? _visualTill;
        private string _error;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
    }
}
