/*
 * Holds one material transfer between two dimensions at a site in a multiblend consumption detail,
 * with properties that raise change notices for binding. The second constructor fills in the site
 * and dimension ids and their display text. SetMaterialTransferConstraint then copies the material
 * identity, the Use flag, the price and the consumption from a constraint, and returns the row so
 * calls can be chained. DomainKey is rebuilt from the key fields each time it is read, and the
 * setter of each field it depends on also raises a notice for DomainKey. WithConsumption and
 * Rejected are exact opposites, both judged on VisualConsumption against a small tolerance.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialConsumptionDetailTransferRow : OverwritableObjectWithListObjects,
        IMaterialsDetailBaseTransferRow, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
    {
        /// <summary>
        /// Consumption values whose absolute value is below 1e-6 count as zero. For example,
        /// 0.0000005 makes Rejected true and WithConsumption false.
        /// </summary>
        private const double _tol = 0.000001;

        private int _materialId;
        private string _materialTypeName;
        private string _transferTypeName;
        private int _siteId;
        private string _site;
        private int _fromDimensionId;
        private string _fromDimension;
        private int _toDimensionId;
        private string _toDimension;
        private double? _visualPrice;
        private double? _visualConsumption;
        private bool _use;
        private string _error;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        /// <summary>
        /// Json.NET uses this constructor, so every field keeps its default. DimensionSequence is
        /// assigned only by the other constructor, so it stays 0 here.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialConsumptionDetailTransferRow()
        {
        }

        /// <summary>
        /// Goes through the property setters, so change notices fire. The material fields stay
        /// unset until SetMaterialTransferConstraint is called.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionDetailTransferRow(MultiblendTransferType transferType,
            ListSite site,
            ListDimension fromDimension, ListDimension toDimension, int dimensionSequence)
        {
            TransferTypeName = transferType.Name;
            SiteId = site.Id;
            Site = site.DescriptionOrNoDescription;
            FromDimensionId = fromDimension.Id;
            FromDimension = fromDimension.DescriptionOrNoDescription;
            ToDimensionId = toDimension.Id;
            ToDimension = toDimension.DescriptionOrNoDescription;
            DimensionSequence = dimensionSequence;
        }

        /// <summary>
        /// Stock-type transfers put a subtype between SiteId and the dimension ids, so a stock row
        /// and a non-stock row with the same ids still get different keys.
        /// </summary>
        public string DomainKey
        {
            get
            {
                if (MultiblendTransferType.IsStock(TransferTypeName))
                {
                    // The Stock transfer type maps to the Stock subtype. Any other type that
                    // IsStock accepts maps to Contract.
                    var subType = TransferTypeName == MultiblendTransferType.Stock.Name
                        ? BestmixStockSubType.Stock.Name
                        : BestmixStockSubType.Contract.Name;

                    return CreateDomainKey(MaterialTypedId.Id
                        , MaterialTypedId.DomainTypeName
                        , SiteId
                        , subType
                        , FromDimensionId
                        , ToDimensionId
                    );
                }

                return CreateDomainKey(MaterialTypedId.Id
                    , MaterialTypedId.DomainTypeName
                    , SiteId
                    , FromDimensionId
                    , ToDimensionId
                );
            }
        }

        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return _materialId; }
            set
            {
                // The early return keeps an unchanged value from raising change notices again.
                if (_materialId == value)
                {
                    return;
                }

                _materialId = value;
                // MaterialTypedId and DomainKey are computed from this field, so views bound to
                // them are refreshed as well.
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));

                NotifyOfPropertyChange(() => MaterialId);
            }
        }

        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                // The comparison ignores case under the current culture. A value that differs only
                // in case is dropped: the old spelling is kept and no notice is raised.
                if (string.Equals(_materialTypeName, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        [DomainKeyField(3)]
        public string TransferTypeName
        {
            get { return _transferTypeName; }
            set
            {
                if (string.Equals(_transferTypeName, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                _transferTypeName = value;
                
                // DomainKey picks its shape from this name, so it must be refreshed whenever the
                // name changes.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(TransferType));
                NotifyOfPropertyChange(() => TransferTypeName);
            }
        }

        [JsonIgnore]
        public MultiblendTransferType TransferType => MultiblendTransferType.GetByName(TransferTypeName);

        [DomainKeyField(4)]
        public int SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value)
                {
                    return;
                }

                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        public string Site
        {
            get { return _site; }
            set
            {
                // Site is display text only and is not part of DomainKey, so only its own notice
                // is raised.
                if (string.Equals(_site, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                _site = value;
                NotifyOfPropertyChange(() => Site);
            }
        }

        [DomainKeyField(5)]
        public int FromDimensionId
        {
            get { return _fromDimensionId; }
            set
            {
                if (_fromDimensionId == value)
                {
                    return;
                }

                _fromDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(() => FromDimensionId);
            }
        }

        public string FromDimension
        {
            get { return _fromDimension; }
            set
            {
                if (string.Equals(_fromDimension, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                _fromDimension = value;
                NotifyOfPropertyChange(() => FromDimension);
            }
        }

        [DomainKeyField(6)]
        public int ToDimensionId
        {
            get { return _toDimensionId; }
            set
            {
                if (_toDimensionId == value)
                {
                    return;
                }

                _toDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(() => ToDimensionId);
            }
        }

        public string ToDimension
        {
            get { return _toDimension; }
            set
            {
                if (string.Equals(_toDimension, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                _toDimension = value;
                NotifyOfPropertyChange(() => ToDimension);
            }
        }

        /// <summary>
        /// Read-only. It is set only by the constructor that takes the site and dimensions.
        /// </summary>
        public int DimensionSequence { get; }

        /// <summary>
        /// Throws ArgumentNullException when the constraint is null. Because the constraint is cast
        /// to IHasId, a type that does not implement IHasId throws InvalidCastException before any
        /// field changes.
        /// </summary>
        public RecipeMultiblendMaterialConsumptionDetailTransferRow SetMaterialTransferConstraint<T>(
            T transferConstraint) where T : IHasTransfer
        {
            if (transferConstraint is null)
            {
                throw new ArgumentNullException(nameof(transferConstraint));
            }

            // Each assignment below goes through a setter, so only the values that actually differ
            // raise notices.
            MaterialId = ((IHasId)transferConstraint).Id;
            MaterialTypeName = transferConstraint.MaterialTypeName;
            Use = transferConstraint.Use;
            VisualPrice = transferConstraint.VisualPrice;
            VisualConsumption = transferConstraint.VisualConsumption;

            return this;
        }

        /// <summary>
        /// Refreshes only Use from the constraint. A null constraint leaves the row unchanged.
        /// </summary>
        public void UpdateGlobalMaterialConstraint(IHasUseMinMaxLowerUpperLimit transferConstraint)
        {
            if (transferConstraint != null)
            {
                Use = transferConstraint.Use;
            }
        }

        public double? VisualPrice
        {
            get { return _visualPrice; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different.
                if (Nullable.Equals(_visualPrice, value))
                {
                    return;
                }

                _visualPrice = value;
                NotifyOfPropertyChange(() => VisualPrice);
            }
        }

        public double? VisualConsumption
        {
            get { return _visualConsumption; }
            set
            {
                if (Nullable.Equals(_visualConsumption, value))
                {
                    return;
                }

                _visualConsumption = value;
                // WithConsumption and Rejected are derived from this value, so their bindings need
                // the notice too.
                NotifyOfPropertyChange(nameof(WithConsumption));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(() => VisualConsumption);
            }
        }

        public bool Use
        {
            get { return _use; }
            set
            {
                if (_use == value)
                {
                    return;
                }

                _use = value;
                NotifyOfPropertyChange(() => Use);
            }
        }

        [JsonIgnore]
        public bool WithConsumption => VisualConsumption.HasValue && Math.Abs(VisualConsumption.Value) >= _tol;

        [JsonIgnore]
        public bool Rejected => !VisualConsumption.HasValue || Math.Abs(VisualConsumption.Value) < _tol;

        [JsonIgnore]
        public string Error
        {
            get { return _error; }
            set
            {
                // Like the other string setters, this ignores case, so a message that differs only
                // in case keeps the old text.
                if (string.Equals(_error, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                _error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        [JsonIgnore]
        public string this[string columnName] => null;

        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the translated text through the Error setter, so bound views are notified.
            Error = message.TokenTranslatedValue;
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                // The static Equals handles a null on either side without throwing.
                if (Equals(_rowColor, value))
                {
                    return;
                }

                _rowColor = value;
                NotifyOfPropertyChange(() => RowColor);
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
                NotifyOfPropertyChange(() => AlternateRowColor);
            }
        }

        public override string ToString()
        {
            // Shows the typed material id, the site and both dimensions. Transfer type and site id
            // are left out, so two different rows can produce the same text.
            return $"{MaterialTypedId} - {Site} - {FromDimension} - {ToDimension}";
        }
    }
}
