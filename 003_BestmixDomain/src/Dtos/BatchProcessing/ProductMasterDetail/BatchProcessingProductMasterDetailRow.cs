/*
 * Holds one product master row of a batch-processing detail. Nullable and plain ids, flags, a
 * batch weight and two use-option names are the stored, serialized values. The product master,
 * template, price list, configurations, status, use options and validation label are all resolved
 * from those values on each read and are excluded from JSON. Each setter returns when the value is
 * unchanged. Otherwise it stores the value and passes NotifyOfPropertyChange the names of the
 * property itself and of every property that reads it. NoUpdateRights feeds both ValidationState
 * and ValidationStateImage.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.BatchProcessing.ProductMasterDetail;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.ProductMasterDetail
{
    public class BatchProcessingProductMasterDetailRow : OverwritableObjectWithListObjects
    {
        private int _productMasterId;
        private int _templateId;
        private int? _priceListId;
        private double? _batchWeight;
        private bool _activateNewProduct;
        private bool _performGhsClassification;
        /// <summary>
        /// The options are kept as name strings rather than as option objects. The object-typed
        /// properties below resolve them on every read and are not serialized.
        /// </summary>
        private string _usePriceOptionName;
        private string _useAnalysisOptionName;
        private int? _productMasterConfigurationMainId;
        private int? _productMasterConfigurationSubId;
        private int? _statusId;
        private bool _noUpdateRights;
        private BatchProcessingProductMasterDetailChanges _productMasterChanges;

        public int ProductMasterId
        {
            get { return _productMasterId; }
            set
            {
                // This is an int comparison. ProductMaster's name is passed with the id's because
                // its getter reads this id.
                if (_productMasterId == value)
                {
                    return;
                }
                _productMasterId = value;
                this.NotifyOfPropertyChange(nameof(ProductMaster));
                this.NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }

        [JsonIgnore]
        public ListProductMaster ProductMaster
        {
            get
            {
                // Resolved on each read through the base class's GetListObject from the current
                // ProductMasterId.
                return GetListObject<ListProductMaster>(ProductMasterId, true);
            }
        }

        public int TemplateId
        {
            get { return _templateId; }
            set
            {
                if (_templateId == value)
                {
                    return;
                }
                _templateId = value;
                this.NotifyOfPropertyChange(nameof(ProductMasterTemplate));
                this.NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        [JsonIgnore]
        public ListProductMasterTemplate ProductMasterTemplate
        {
            get
            {
                return GetListObject<ListProductMasterTemplate>(TemplateId, true);
            }
        }

        public int? PriceListId
        {
            get { return _priceListId; }
            set
            {
                // object.Equals on int? treats null to null as no change, so clearing an already
                // empty price list id passes no names.
                if (Equals(_priceListId, value))
                {
                    return;
                }
                _priceListId = value;
                this.NotifyOfPropertyChange(nameof(PriceList));
                this.NotifyOfPropertyChange(nameof(PriceListId));
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist PriceList
        {
            get
            {
                // The price list is looked up by the nullable PriceListId with the same call shape
                // as the other nullable ids in this row.
                return GetListObject<ListIngredientPricelist>(PriceListId, true);
            }
        }

        public double? BatchWeight
        {
            get { return _batchWeight; }
            set
            {
                // Boxed double comparison through object.Equals: 12.5 to 12.5 and NaN to NaN both
                // count as unchanged, because Double.Equals treats NaN as equal to itself, unlike
                // ==. 12.5 to null is a change.
                if (Equals(_batchWeight, value))
                {
                    return;
                }
                _batchWeight = value;
                // Nothing reads BatchWeight, so only its own name is passed.
                this.NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }

        public bool ActivateNewProduct
        {
            get { return _activateNewProduct; }
            set
            {
                if (_activateNewProduct == value)
                {
                    return;
                }
                _activateNewProduct = value;
                this.NotifyOfPropertyChange(nameof(ActivateNewProduct));
            }
        }

        public bool PerformGhsClassification
        {
            get { return _performGhsClassification; }
            set
            {
                if (_performGhsClassification == value)
                {
                    return;
                }
                _performGhsClassification = value;
                this.NotifyOfPropertyChange(nameof(PerformGhsClassification));
            }
        }

        public string UsePriceOptionName
        {
            get { return _usePriceOptionName; }
            set
            {
                // Ordinal comparison: null to null is unchanged, and names that differ only in
                // case count as different.
                if (string.Equals(_usePriceOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _usePriceOptionName = value;
                // UsePriceOption reads this name, so its name is passed before the field's own.
                this.NotifyOfPropertyChange(nameof(UsePriceOption));
                this.NotifyOfPropertyChange(nameof(UsePriceOptionName));
            }
        }

        [JsonIgnore]
        public BestmixProductMasterUseOption UsePriceOption
        {
            // Resolved through BestmixProductMasterUseOption.GetByName on every read. The same
            // option type serves both the price and the analysis choice, and each is backed by its
            // own name string.
            get { return BestmixProductMasterUseOption.GetByName(UsePriceOptionName); }
            set
            {
                // Compared with the resolved option, then written through UsePriceOptionName. That
                // setter already passes UsePriceOption, so the call below passes it a second time.
                if (Equals(UsePriceOption, value))
                {
                    return;
                }
                UsePriceOptionName = value.Name;
                this.NotifyOfPropertyChange(nameof(UsePriceOption));
            }
        }

        public string UseAnalysisOptionName
        {
            get { return _useAnalysisOptionName; }
            set
            {
                if (string.Equals(_useAnalysisOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _useAnalysisOptionName = value;
                this.NotifyOfPropertyChange(nameof(UseAnalysisOption));
                this.NotifyOfPropertyChange(nameof(UseAnalysisOptionName));
            }
        }

        [JsonIgnore]
        public BestmixProductMasterUseOption UseAnalysisOption
        {
            // Same pattern as UsePriceOption, but backed by UseAnalysisOptionName, so the two
            // choices change independently.
            get { return BestmixProductMasterUseOption.GetByName(UseAnalysisOptionName); }
            set
            {
                if (Equals(UseAnalysisOption, value))
                {
                    return;
                }
                UseAnalysisOptionName = value.Name;
                this.NotifyOfPropertyChange(nameof(UseAnalysisOption));
            }
        }

        public int? ProductMasterConfigurationMainId
        {
            get { return _productMasterConfigurationMainId; }
            set
            {
                // The main and sub configuration ids are separate nullable fields. Changing one
                // never passes the other's lookup name.
                if (Equals(_productMasterConfigurationMainId, value))
                {
                    return;
                }
                _productMasterConfigurationMainId = value;
                this.NotifyOfPropertyChange(nameof(ProductMasterConfigurationMain));
                this.NotifyOfPropertyChange(nameof(ProductMasterConfigurationMainId));
            }
        }

        [JsonIgnore]
        public ListConfiguration ProductMasterConfigurationMain
        {
            get
            {
                // Main and sub both resolve to ListConfiguration and differ only in which id is
                // passed.
                return GetListObject<ListConfiguration>(ProductMasterConfigurationMainId, true);
            }
        }

        public int? ProductMasterConfigurationSubId
        {
            get { return _productMasterConfigurationSubId; }
            set
            {
                if (Equals(_productMasterConfigurationSubId, value))
                {
                    return;
                }
                _productMasterConfigurationSubId = value;
                this.NotifyOfPropertyChange(nameof(ProductMasterConfigurationSub));
                this.NotifyOfPropertyChange(nameof(ProductMasterConfigurationSubId));
            }
        }

        [JsonIgnore]
        public ListConfiguration ProductMasterConfigurationSub
        {
            get
            {
                return GetListObject<ListConfiguration>(ProductMasterConfigurationSubId, true);
            }
        }

        public int? StatusId
        {
            get { return _statusId; }
            set
            {
                // Same nullable comparison as the other ids, and Status is recomputed from this
                // value on read.
                if (Equals(_statusId, value))
                {
                    return;
                }
                _statusId = value;
                this.NotifyOfPropertyChange(nameof(Status));
                this.NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        [JsonIgnore]
        public ListStatus Status
        {
            get
            {
                return GetListObject<ListStatus>(StatusId, true);
            }
        }

        [JsonIgnore]
        public NorrorelImage ValidationStateImage
        {
            // Gives Ok only when ValidationState's Name equals that of UILabel_CanBeUpdated, which
            // is the NoUpdateRights == false branch below. Anything else gives Cancel.
            get { return ValidationState?.Name == BestmixToken.UILabel_CanBeUpdated.Name ? NorrorelImage.Ok : NorrorelImage.Cancel; }
        }

        [JsonIgnore]
        public NorrorelTranslateToken ValidationState
        {
            // Not serialized: it is rebuilt from NoUpdateRights, the stored and serialized flag.
            get { return NoUpdateRights ? BestmixToken.UILabel_NoUpdateRights : BestmixToken.UILabel_CanBeUpdated; }
        }

        public bool NoUpdateRights
        {
            get { return _noUpdateRights; }
            set
            {
                if (_noUpdateRights == value)
                {
                    return;
                }
                _noUpdateRights = value;
                // ValidationState and ValidationStateImage have no setters and read only this
                // flag, so their names are passed here along with the flag's own.
                this.NotifyOfPropertyChange(nameof(ValidationState));
                this.NotifyOfPropertyChange(nameof(ValidationStateImage));
                this.NotifyOfPropertyChange(nameof(NoUpdateRights));
            }
        }

        public BatchProcessingProductMasterDetailChanges ProductMasterChanges
        {
            get { return _productMasterChanges; }
            set
            {
                // Compared with ==, then stored and notified; no derived property reads it.
                if (_productMasterChanges == value)
                {
                    return;
                }
                _productMasterChanges = value;
                this.NotifyOfPropertyChange(nameof(ProductMasterChanges));
            }
        }

        public BatchProcessingProductMasterDetailRow()
        {
        }
    }
}
