/*
 * Presents an ingredient as a list row whose code and descriptions can be replaced by a static
 * overlay looked up by Id. Related records such as the customer, equation, article and status are
 * stored as ids and looked up again on every read. Each setter returns early when the value is
 * unchanged, then raises change notifications for itself and for every derived property that reads
 * it, so bound views refresh keys, display strings and lookups together. A CustomerId of -1 means
 * the ingredient has no customer, and this choice drives the display text, the equation code and
 * the permission version name. Validity dates are stored in UTC and exposed through local-time
 * wrappers.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListIngredient : ListObjectWithCodeDescFolder<Ingredient>, IMaterial, IHasCustomer, IHasCustomerId, IHasStatus, Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion, Norrorel.Framework.DomainObjectInterfaces.IHasSiteAvailabilityFlag, Norrorel.Framework.DomainObjectInterfaces.IHasAssignedToSiteFlag
    {
        /// <summary>
        /// Shared by all instances and keyed by ingredient Id. When the dictionary is null, or has
        /// no overlay for this Id, the getters below fall back to the stored base values.
        /// </summary>
        public static Dictionary<int, NameSystemIngredientOverlayValue> NameSystemOverlays { get; set; }

        public override string Code
        {
            // The overlay code wins only when it is non-null, so an overlay entry with a null
            // NameSystemCode still shows the stored code.
            get => NameSystemOverlays?.GetValueForKey(Id)?.NameSystemCode ?? base.Code;
            set
            {
                // This compares against the effective code, which may come from the overlay, not
                // against the stored one. Assigning the overlay's code therefore writes nothing to
                // the stored code.
                if(string.Equals(Code, value, StringComparison.InvariantCulture))
                    return;

                // The stored code is written even while an overlay masks it, so Code can still
                // return the overlay value after this assignment. BaseCode always shows what was
                // stored.
                base.Code = value;
                NotifyOfPropertyChange("BaseCode");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("ListViewDisplayValue");
                NotifyOfPropertyChange("EquationCode");
                NotifyOfPropertyChange("ArticleCode");
            }
        }

        /// <summary>
        /// Reads the stored code directly, bypassing the overlay, and is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public string BaseCode => base.Code;

        public override MultiLanguageTextDto Description
        {
            // This uses the same overlay-then-base fallback as Code. An overlay with a null
            // DescriptionDto leaves the stored description visible.
            get => NameSystemOverlays?.GetValueForKey(Id)?.DescriptionDto ?? base.Description;
            set
            {
                // This uses object equality on the effective description, including one supplied
                // by an overlay, so a matching overlay value also skips the write.
                if(Equals(Description, value))
                    return;

                base.Description = value;
                NotifyOfPropertyChange("BaseDescription");
                NotifyOfPropertyChange("BaseDescriptionText");
                NotifyOfPropertyChange("ArticleDescription");
            }
        }

        [JsonIgnore]
        public MultiLanguageTextDto BaseDescription => base.Description;
        [JsonIgnore]
        public string BaseDescriptionText => base.Description.GetCurrentDataLanguageText();

        public override MultiLanguageTextDto ExtendedDescription
        {
            // An overlay entry with a null ExtendedDescriptionDto falls back to the stored
            // extended description.
            get => NameSystemOverlays?.GetValueForKey(Id)?.ExtendedDescriptionDto ?? base.ExtendedDescription;
            set
            {
                if(Equals(ExtendedDescription, value))
                    return;

                base.ExtendedDescription = value;
                NotifyOfPropertyChange("BaseExtendedDescription");
                NotifyOfPropertyChange("BaseExtendedDescriptionText");
            }
        }

        [JsonIgnore]
        public MultiLanguageTextDto BaseExtendedDescription => base.ExtendedDescription;
        [JsonIgnore]
        public string BaseExtendedDescriptionText => base.ExtendedDescription.GetCurrentDataLanguageText();

        /// <summary>
        /// Combines the effective code with CustomerId, so the same code under different customers
        /// yields distinct keys. Both the Code and CustomerId setters therefore notify DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);

        /// <summary>
        /// Depends on folder, template and customer. The TemplateId and CustomerId setters notify
        /// it for that reason.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, TemplateId, CustomerId);

        private string _analysisBase;
        public string AnalysisBaseName
        {
            get => _analysisBase;
            set
            {
                if(string.Equals(_analysisBase, value, StringComparison.InvariantCulture))
                    return;

                _analysisBase = value;
                NotifyOfPropertyChange("AnalysisBase");
                NotifyOfPropertyChange("AnalysisBaseName");
            }
        }

        /// <summary>
        /// Resolved by name on every read; only the name is stored and serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        private string _priceBase;
        public string PriceBaseName
        {
            get => _priceBase;
            set
            {
                if(string.Equals(_priceBase, value, StringComparison.InvariantCulture))
                    return;

                _priceBase = value;
                NotifyOfPropertyChange("PriceBase");
                NotifyOfPropertyChange("PriceBaseName");
            }
        }

        [JsonIgnore]
        public BestmixPriceBase PriceBase => BestmixPriceBase.GetByName(PriceBaseName);

        /// <summary>
        /// This is constant for ingredients and never reports a historical price.
        /// </summary>
        [JsonIgnore]
        public bool HasHistoricalPrice => false;

        private int _customerId;
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if(_customerId == value)
                    return;

                // Every property listed below reads CustomerId directly or indirectly, so each one
                // must be renotified when it changes.
                _customerId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SecurityKey");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("CustomerDescription");
                NotifyOfPropertyChange("CustomerForReport");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("ListViewDisplayValue");
                NotifyOfPropertyChange("EquationCode");
                NotifyOfPropertyChange("HasCustomer");
                NotifyOfPropertyChange("CustomerPermissionVersionName");
                NotifyOfPropertyChange("CustomerPermissionVersion");
                NotifyOfPropertyChange("PermissionVersionName");
                NotifyOfPropertyChange("CustomerId");
            }
        }

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// Gives an empty string for -1. It is also empty when the id does not resolve to a
        /// customer.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => CustomerId == -1
                                             ? string.Empty
                                             : Customer?.DescriptionOrNoDescription ?? string.Empty;

        /// <summary>
        /// This is true for any id other than -1, including 0, whereas
        /// CustomerPermissionVersionName treats 0 separately.
        /// </summary>
        [JsonIgnore]
        public bool HasCustomer => CustomerId != -1;

        private int? _reportCustomerId;
        public int? ReportCustomerId
        {
            get => _reportCustomerId;
            set
            {
                if(_reportCustomerId == value)
                    return;

                _reportCustomerId = value;
                NotifyOfPropertyChange("ReportCustomer");
                NotifyOfPropertyChange("CustomerForReport");
                NotifyOfPropertyChange("ReportCustomerId");
            }
        }

        /// <summary>
        /// Resolves through the nullable id, so a null ReportCustomerId gives no report customer.
        /// </summary>
        [JsonIgnore]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

        /// <summary>
        /// The report customer overrides the regular customer when it resolves; otherwise the
        /// regular customer is passed on.
        /// </summary>
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        /// <summary>
        /// The type name is taken from the object's typed id rather than from a stored field.
        /// </summary>
        [JsonIgnore]
        public string MaterialTypeName => GetTypedId().DomainTypeName;

        private int? _coefficientSetId;
        public int? CoefficientSetId
        {
            get => _coefficientSetId;
            set
            {
                if(_coefficientSetId == value)
                    return;

                _coefficientSetId = value;
                NotifyOfPropertyChange("CoefficientSet");
                NotifyOfPropertyChange("CoefficientSetId");
            }
        }

        [JsonIgnore]
        public ListCoefficientSet CoefficientSet => GetListObject<ListCoefficientSet>(CoefficientSetId);

        private int? _equationId;
        public int? EquationId
        {
            get => _equationId;
            set
            {
                if(_equationId == value)
                    return;

                _equationId = value;
                NotifyOfPropertyChange("Equation");
                NotifyOfPropertyChange("EquationId");
            }
        }

        [JsonIgnore]
        public ListEquation Equation => GetListObject<ListEquation>(EquationId);

        private string _enzymeType;
        public string EnzymeTypeName
        {
            get => _enzymeType;
            set
            {
                if(string.Equals(_enzymeType, value, StringComparison.InvariantCulture))
                    return;

                _enzymeType = value;
                NotifyOfPropertyChange("EnzymeType");
                NotifyOfPropertyChange("EnzymeTypeName");
            }
        }

        [JsonIgnore]
        public BestmixEnzymeType EnzymeType => BestmixEnzymeType.GetByName(EnzymeTypeName);

        private int? _enzymeUseId;
        public int? EnzymeUseIngredientId
        {
            get => _enzymeUseId;
            set
            {
                if(_enzymeUseId == value)
                    return;

                _enzymeUseId = value;
                NotifyOfPropertyChange("EnzymeUseIngredient");
                NotifyOfPropertyChange("EnzymeUseIngredientId");
            }
        }

        /// <summary>
        /// This points at another ingredient of the same list type, resolved the same way as the
        /// other lookups.
        /// </summary>
        [JsonIgnore]
        public ListIngredient EnzymeUseIngredient => GetListObject<ListIngredient>(EnzymeUseIngredientId);

        private double? _dryMatterValue;
        public double? DryMatterValue
        {
            get => _dryMatterValue;
            set
            {
                if(_dryMatterValue == value)
                    return;

                _dryMatterValue = value;
                NotifyOfPropertyChange("DryMatterValue");
            }
        }

        private double? _enzymeInclusionRate;
        public double? EnzymeInclusionRate
        {
            get => _enzymeInclusionRate;
            set
            {
                if(_enzymeInclusionRate == value)
                    return;

                _enzymeInclusionRate = value;
                NotifyOfPropertyChange("EnzymeInclusionRate");
            }
        }

        private int? _sequence;
        public int? Sequence
        {
            get => _sequence;
            set
            {
                if(_sequence == value)
                    return;

                _sequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        /// <summary>
        /// For example, with code MAIZE, description Maize and CustomerId -1, this gives "MAIZE -
        /// Maize". With a customer it appends " - ", the translated customer label, a space and the
        /// customer's description.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription + (CustomerId == -1 ? string.Empty : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + (Customer?.DescriptionOrNoDescription ?? string.Empty));
        /// <summary>
        /// This is the shorter list form. The same ingredient with customer CustX reads "MAIZE -
        /// Maize (CustX)".
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => Code + " - " + DescriptionOrNoDescription + (CustomerId == -1 ? string.Empty : " (" + (Customer?.DescriptionOrNoDescription ?? string.Empty) + ")");

        private int _templateId;
        public int TemplateId
        {
            get => _templateId;
            set
            {
                if(_templateId == value)
                    return;

                _templateId = value;
                // The template id is part of SecurityKey, so the key must be renotified together
                // with the template lookup.
                NotifyOfPropertyChange("SecurityKey");
                NotifyOfPropertyChange("IngredientTemplate");
                NotifyOfPropertyChange("TemplateId");
            }
        }

        [JsonIgnore]
        public ListIngredientTemplate IngredientTemplate => GetListObject<ListIngredientTemplate>(TemplateId);

        private bool _lockSiteAnalysis;
        public bool LockSiteAnalysis
        {
            get => _lockSiteAnalysis;
            set
            {
                if(_lockSiteAnalysis == value)
                    return;

                _lockSiteAnalysis = value;
                // The lock image is derived from this flag, so it is notified together with it.
                NotifyOfPropertyChange("LockSiteAnalysisImage");
                NotifyOfPropertyChange("LockSiteAnalysis");
            }
        }

        private bool _lockCustomerAnalysis;
        public bool LockCustomerAnalysis
        {
            get => _lockCustomerAnalysis;
            set
            {
                if(_lockCustomerAnalysis == value)
                    return;

                _lockCustomerAnalysis = value;
                NotifyOfPropertyChange("LockCustomerAnalysisImage");
                NotifyOfPropertyChange("LockCustomerAnalysis");
            }
        }

        /// <summary>
        /// The lock image is shown only when the flag is set; otherwise no image is shown.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage LockSiteAnalysisImage => LockSiteAnalysis ? BestmixImage.Lock : NorrorelImage.None;

        [JsonIgnore]
        public NorrorelImage LockCustomerAnalysisImage => LockCustomerAnalysis ? BestmixImage.Lock : NorrorelImage.None;

        [JsonIgnore]
        [AlwaysAvailableField]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        public string CustomerPermissionVersionName => CustomerId == 0 ? null :
                                                                        CustomerId == -1 ? HasCustomerPermissionVersion.General.Name :
                                                                                           HasCustomerPermissionVersion.Customer.Name;

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// This only forwards CustomerPermissionVersionName, which is why the CustomerId setter
        /// notifies both.
        /// </summary>
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersionName;

        private bool _isAvailableForSelectedSite;
        [JsonIgnore]
        public bool IsAvailableForSelectedSite
        {
            get => _isAvailableForSelectedSite;
            set
            {
                if(_isAvailableForSelectedSite == value)
                    return;

                _isAvailableForSelectedSite = value;
                NotifyOfPropertyChange("IsAvailableForSelectedSite");
            }
        }

        /// <summary>
        /// Unlike IsAvailableForSelectedSite, this auto-property raises no change notification, so
        /// bindings are not told when it changes.
        /// </summary>
        [JsonIgnore]
        public bool IsAssignedToSelectedSite { get; set; }

        [JsonIgnore]
        [AlwaysAvailableField]
        public string EquationCode => CustomerId == -1 ? Code : string.Join(Norrorel.Framework.Constants.EQUATIONKEYSEPARATOR, Code, Customer?.Code);

        private bool _evaporate;
        public bool Evaporate
        {
            get => _evaporate;
            set
            {
                if(_evaporate == value)
                    return;

                _evaporate = value;
                NotifyOfPropertyChange("Evaporate");
            }
        }

        private int? _articleId;
        public int? ArticleId
        {
            get => _articleId;
            set
            {
                if(_articleId == value)
                    return;

                _articleId = value;
                NotifyOfPropertyChange("Article");
                // The article code and description are read through Article, so they are
                // renotified when the id changes.
                NotifyOfPropertyChange("ArticleCode");
                NotifyOfPropertyChange("ArticleDescription");
                NotifyOfPropertyChange("ArticleId");
            }
        }

        [JsonIgnore]
        public ListArticle Article => GetListObject<ListArticle>(ArticleId);

        [JsonIgnore]
        public string ArticleCode => Article?.Code;

        [JsonIgnore]
        public string ArticleDescription => Article?.Description?.ToString();

        private int? _statusId;
        public int? StatusId
        {
            get => _statusId;
            set
            {
                if(_statusId == value)
                    return;

                _statusId = value;
                // The status description depends on the resolved status, so it is renotified with
                // the id.
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("StatusDescriptionOrNoDescription");
                NotifyOfPropertyChange("StatusId");
            }
        }

        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId);

        [JsonIgnore]
        public string StatusDescriptionOrNoDescription => Status?.DescriptionOrNoDescription;

        private DateTime? _validFrom;
        public DateTime? ValidFrom
        {
            get => _validFrom;
            set
            {
                if(_validFrom == value)
                    return;

                _validFrom = value;
                NotifyOfPropertyChange("ValidFromLocal");
                NotifyOfPropertyChange("ValidFrom");
            }
        }

        /// <summary>
        /// Not serialized; it only converts the stored UTC value. ToLocalTime treats a stored value
        /// of unspecified kind as UTC.
        /// </summary>
        [JsonIgnore]
        public DateTime? ValidFromLocal
        {
            get => ValidFrom?.ToLocalTime();
            set
            {
                // This compares in local time, because that is the form callers assign.
                if(Equals(ValidFromLocal, value))
                    return;

                // The value is stored back as UTC. ToUniversalTime treats an unspecified kind as
                // local, and a null value clears the date.
                ValidFrom = value?.ToUniversalTime();

                NotifyOfPropertyChange("ValidFromLocal");
            }
        }

        private DateTime? _validTill;
        public DateTime? ValidTill
        {
            get => _validTill;
            set
            {
                if(_validTill == value)
                    return;

                _validTill = value;
                NotifyOfPropertyChange("ValidTillLocal");
                NotifyOfPropertyChange("ValidTill");
            }
        }

        [JsonIgnore]
        public DateTime? ValidTillLocal
        {
            get => ValidTill?.ToLocalTime();
            set
            {
                if(Equals(ValidTillLocal, value))
                    return;

                ValidTill = value?.ToUniversalTime();

                NotifyOfPropertyChange("ValidTillLocal");
            }
        }

        private double? _scrap;
        public double? Scrap
        {
            get => _scrap;
            set
            {
                if(_scrap == value)
                    return;

                _scrap = value;
                NotifyOfPropertyChange("VisualScrap");
                NotifyOfPropertyChange("Scrap");
            }
        }

        /// <summary>
        /// Scales the stored fraction for display, so 0.025 shows as 2.5. A null Scrap stays null.
        /// </summary>
        [JsonIgnore]
        public double? VisualScrap => Scrap * 100;

        private bool _ignoreStatusPermissions;
        public bool IgnoreStatusPermissions
        {
            get => _ignoreStatusPermissions;
            set
            {
                if(_ignoreStatusPermissions == value)
                    return;

                _ignoreStatusPermissions = value;
                NotifyOfPropertyChange("IgnoreStatusPermissions");
            }
        }
    }
}
