/*
 * Holds bindable row and cell objects for batch-processing grids: lot analysis shown either as one
 * row per lot carrying a list of nutrient cells or as one row per lot and nutrient, overlay
 * analysis and price values tied to a site or customer, and a plain snapshot of a
 * composition-material replacement. In the bindable classes each setter stores its value only when
 * it differs, then raises a change notification for itself and for every computed property in the
 * same class that reads it, so bound views refresh derived lookups. Computed lookups such as Lot,
 * Nutrient, the display formatter and AnalysisBase are resolved from stored ids or names on each
 * read and are excluded from JSON. Serialized data therefore carries only ids, names and values.
 * Row colours are excluded from JSON as well.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    /// <summary>
    /// One grid row per lot; DisplayValues holds that lot's nutrient cells, each a
    /// NutrientAnalysisDisplayValue.
    /// </summary>
    public class LotAnalysisPerLotRow : BatchProcessingRowBase, IHasCustomRowColor
    {
        private int _lotId;
        private List<NutrientAnalysisDisplayValue> _displayValues;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        public LotAnalysisPerLotRow()
        {
            // Starts with an empty list so callers can add cells without a null check.
            DisplayValues = new List<NutrientAnalysisDisplayValue>();
        }

        public int LotId
        {
            get => _lotId;
            set
            {
                // Setting the same id again returns early and raises nothing; otherwise Lot and
                // Id, both computed from LotId, are notified along with it.
                if (_lotId == value)
                    return;
                _lotId = value;
                NotifyOfPropertyChange(nameof(Lot));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(LotId));
            }
        }

        /// <summary>
        /// Resolved through GetListObject from the current LotId on every read and left out of
        /// JSON, so only LotId is serialized.
        /// </summary>
        [JsonIgnore] public ListLot Lot => GetListObject<ListLot>(LotId);

        /// <summary>
        /// The lot id as text, so LotId 12 gives "12".
        /// </summary>
        [JsonIgnore] public override string Id => LotId.ToString();

        public List<NutrientAnalysisDisplayValue> DisplayValues
        {
            get => _displayValues;
            set
            {
                // List<T> does not override Equals, so this compares references: assigning a
                // different list notifies even when it holds the same items, while adding to or
                // removing from the current list raises no DisplayValues notification.
                if (Equals(_displayValues, value))
                    return;
                _displayValues = value;
                NotifyOfPropertyChange(nameof(DisplayValues));
            }
        }

        /// <summary>
        /// Excluded from JSON, so a deserialized row starts with the field's default colour until
        /// it is set again.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value))
                    return;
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
                    return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }
    }

    /// <summary>
    /// One grid row per lot and nutrient pair, with its own product and dry-matter values,
    /// tolerance and analysis base.
    /// </summary>
    public class LotAnalysisPerNutrientRow : BatchProcessingRowBase, IHasCustomRowColor
    {
        private int _lotId;
        private int _nutrientId;
        private int _unitSystemId;
        private AnalysisDisplayValue _displayValueOnProduct;
        private AnalysisDisplayValue _displayValueOnDryMatter;
        private ToleranceValue _tolerance;
        private string _analysisBaseName;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        public int LotId
        {
            get => _lotId;
            set
            {
                if (_lotId == value)
                    return;
                _lotId = value;
                NotifyOfPropertyChange(nameof(Lot));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(LotId));
            }
        }

        [JsonIgnore] public ListLot Lot => GetListObject<ListLot>(LotId);

        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                    return;
                _nutrientId = value;

                // Nutrient, IsReadOnly and NutrientDisplayFormatter all read NutrientId, and Id
                // embeds it, so each is notified before NutrientId itself.
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(IsReadOnly));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }
        [JsonIgnore] public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        public int UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                    return;
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        /// <summary>
        /// Depends on both ids: the unit system is looked up by UnitSystemId and then asked for the
        /// formatter of NutrientId, which is why a change to either id is notified as a formatter
        /// change.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

        /// <summary>
        /// Joins both ids with a pipe, so LotId 12 and NutrientId 7 give "12|7"; both id setters
        /// notify Id.
        /// </summary>
        [JsonIgnore] public override string Id => $"{LotId}|{NutrientId}";

        public AnalysisDisplayValue DisplayValueOnProduct
        {
            get => _displayValueOnProduct;
            set
            {
                if (Equals(_displayValueOnProduct, value))
                    return;
                _displayValueOnProduct = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnProduct));
            }
        }

        public AnalysisDisplayValue DisplayValueOnDryMatter
        {
            get => _displayValueOnDryMatter;
            set
            {
                if (Equals(_displayValueOnDryMatter, value))
                    return;
                _displayValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnDryMatter));
            }
        }

        public ToleranceValue Tolerance
        {
            get => _tolerance;
            set
            {
                if (Equals(_tolerance, value))
                    return;
                _tolerance = value;
                NotifyOfPropertyChange(nameof(Tolerance));
            }
        }

        /// <summary>
        /// Stored as a name string marked with EnumNameField; AnalysisBase turns it into a
        /// BestmixAnalysisBase through GetByName on each read.
        /// </summary>
        [EnumNameField("AnalysisBase")]
        public string AnalysisBaseName
        {
            get => _analysisBaseName;
            set
            {
                // Ordinal comparison is case-sensitive, so a value differing only in letter case
                // counts as a change and notifies.
                if (string.Equals(_analysisBaseName, value, StringComparison.Ordinal))
                    return;
                _analysisBaseName = value;

                NotifyOfPropertyChange(nameof(AnalysisBase));
                NotifyOfPropertyChange(nameof(AnalysisBaseName));
            }
        }
        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as IsSum || (IsRatio &amp;&amp;
        /// !HasExpression): a sum nutrient is read-only, a ratio nutrient is read-only only when it
        /// has no expression, and any other nutrient is editable.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnly => Nutrient.IsSum || Nutrient.IsRatio && !Nutrient.HasExpression;

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value))
                    return;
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
                    return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }
    }

    /// <summary>
    /// One nutrient cell inside a lot's DisplayValues list; unlike LotAnalysisPerNutrientRow it has
    /// no lot or Id, and IsReadOnly is a stored, settable flag rather than derived from the
    /// nutrient.
    /// </summary>
    public class NutrientAnalysisDisplayValue : OverwritableObjectWithListObjects, IMetaModelObject, IHasCustomRowColor
    {
        private AnalysisDisplayValue _displayValueOnProduct;
        private AnalysisDisplayValue _displayValueOnDryMatter;
        private bool _isReadOnly;
        private int _nutrientId;
        private int _unitSystemId;
        private string _analysisBaseName;
        private ToleranceValue _tolerance;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        public NutrientAnalysisDisplayValue()
        {
            // Both values are created through the setters, so neither is null after construction.
            DisplayValueOnProduct = new AnalysisDisplayValue();
            DisplayValueOnDryMatter = new AnalysisDisplayValue();
        }

        public AnalysisDisplayValue DisplayValueOnProduct
        {
            get => _displayValueOnProduct;
            set
            {
                if (Equals(_displayValueOnProduct, value))
                    return;
                _displayValueOnProduct = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnProduct));
            }
        }

        public AnalysisDisplayValue DisplayValueOnDryMatter
        {
            get => _displayValueOnDryMatter;
            set
            {
                if (Equals(_displayValueOnDryMatter, value))
                    return;
                _displayValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnDryMatter));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                    return;
                _nutrientId = value;

                // IsReadOnly is not notified here because it is stored, not computed from
                // NutrientId.
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        [JsonIgnore] public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        public int UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                    return;
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

        [EnumNameField("AnalysisBase")]
        public string AnalysisBaseName
        {
            get => _analysisBaseName;
            set
            {
                if (string.Equals(_analysisBaseName, value, StringComparison.Ordinal))
                    return;
                _analysisBaseName = value;

                NotifyOfPropertyChange(nameof(AnalysisBase));
                NotifyOfPropertyChange(nameof(AnalysisBaseName));
            }
        }

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        public ToleranceValue Tolerance
        {
            get => _tolerance;
            set
            {
                if (Equals(_tolerance, value))
                    return;
                _tolerance = value;
                NotifyOfPropertyChange(nameof(Tolerance));
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value))
                    return;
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
                    return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }
    }

    /// <summary>
    /// Plain snapshot without change notification of six replace-with properties read from the row
    /// at construction; later assignments to the row's properties do not reach it, while reference
    /// values such as ReplaceWithMaterial and the linked-products list are whatever objects the
    /// row's getters returned.
    /// </summary>
    public class OldReplaceCompositionMaterialData
    {
        public OldReplaceCompositionMaterialData(BatchProcessingChangeCompositionMaterialRow row)
        {
            // A null row throws NullReferenceException on this first read.
            ReplaceWithMaterialId = row.ReplaceWithMaterialId;
            ReplaceByMaterialTypeName = row.ReplaceByMaterialTypeName;
            ReplaceWithProductId = row.ReplaceWithProductId;
            ReplaceWithMaterial = row.ReplaceWithMaterial;
            ReplaceWithVersion = row.ReplaceWithVersion;
            ReplaceWithVersionLinkedProducts = row.ReplaceWithVersionLinkedProducts;
        }

        public int? ReplaceWithMaterialId { get; set; }
        public string ReplaceByMaterialTypeName { get; set; }
        public int? ReplaceWithProductId { get; set; }
        public IListObject ReplaceWithMaterial { get; set; }
        public int? ReplaceWithVersion { get; set; }
        public IList<ListProduct> ReplaceWithVersionLinkedProducts { get; set; }
    }

    /// <summary>
    /// Analysis value pair for one site or customer; OverlayEntityId picks which of the two ids
    /// identifies it.
    /// </summary>
    public class OverlayAnalysisDisplayValue : 
        OverwritableObjectWithListObjects, IMetaModelObject
    {
        private AnalysisDisplayValue _displayValueOnProduct;
        private AnalysisDisplayValue _displayValueOnDryMatter;
        private bool _isReadOnly;
        private int _siteId;
        private int _customerId;

        public OverlayAnalysisDisplayValue()
        {
            DisplayValueOnProduct = new AnalysisDisplayValue();
            DisplayValueOnDryMatter = new AnalysisDisplayValue();
        }

        public AnalysisDisplayValue DisplayValueOnProduct
        {
            get => _displayValueOnProduct;
            set
            {
                if (Equals(_displayValueOnProduct, value))
                    return;
                _displayValueOnProduct = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnProduct));
            }
        }

        public AnalysisDisplayValue DisplayValueOnDryMatter
        {
            get => _displayValueOnDryMatter;
            set
            {
                if (Equals(_displayValueOnDryMatter, value))
                    return;
                _displayValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(DisplayValueOnDryMatter));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(Site));
                // OverlayEntityId reads SiteId and CustomerId, so both setters notify it.
                NotifyOfPropertyChange(nameof(OverlayEntityId));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Looked up from SiteId on each read and left out of JSON, which keeps only the ids.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value)
                    return;
                _customerId = value;
                NotifyOfPropertyChange(nameof(OverlayEntityId));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        /// <summary>
        /// SiteId -1 falls back to the customer: SiteId -1 with CustomerId 5 gives 5, while SiteId
        /// 3 gives 3. Only exactly -1 triggers the fallback, so the default SiteId of 0 yields 0,
        /// not the customer id.
        /// </summary>
        [JsonIgnore]
        public int OverlayEntityId => SiteId == -1 ?
            CustomerId :
            SiteId;
        
        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);
    }

    /// <summary>
    /// Price counterpart of OverlayAnalysisDisplayValue: one PriceVisualValue instead of product
    /// and dry-matter analysis values, with the same site-or-customer resolution.
    /// </summary>
    public class OverlayPriceVisualValue : 
        OverwritableObjectWithListObjects, IMetaModelObject
    {
        private PriceVisualValue _visualValue;
        private bool _isReadonly;
        private int _siteId;
        private int _customerId;

        public OverlayPriceVisualValue()
        {
            // Starts with a new PriceVisualValue so VisualValue is not null before data is
            // assigned.
            VisualValue = new PriceVisualValue();
        }

        public PriceVisualValue VisualValue
        {
            get => _visualValue;
            set
            {
                if (Equals(_visualValue, value))
                    return;
                _visualValue = value;
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                if (_isReadonly == value)
                    return;
                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(OverlayEntityId));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value)
                    return;
                _customerId = value;
                NotifyOfPropertyChange(nameof(OverlayEntityId));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        /// <summary>
        /// Same rule as the analysis overlay: a SiteId of -1 selects CustomerId, and any other
        /// SiteId, including 0, is returned as is.
        /// </summary>
        [JsonIgnore]
        public int OverlayEntityId => SiteId == -1 ?
            CustomerId :
            SiteId;
        
        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);
    }
}
