/*
 * Links a product to a communication route as a list entry, keyed by the pair of their ids and
 * carrying no folder-based security key. Its code and descriptions are read from the route and its
 * display value from the product. For that reason each id setter announces every derived property
 * that reads through it. It also holds a status kept by name, a collection of label ids, and
 * creator and modifier names resolved through the user list.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListProductCommunication : ListObject<ProductCommunication>, IHasCode, IHasDescription
    {

        #region Constructor

        public ListProductCommunication()
        {
            // A new instance starts with a label id collection created for the label domain type
            // rather than a null one.
            LabelIds = new EntityIdBlobCollection(BestmixDomainType.Label);
        }

        #endregion

        #region Domain Stuff
        /// <summary>
        /// The key is built from both ids, so two entries for the same product and route share one
        /// key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ProductId, CommunicationRouteId);

        /// <summary>
        /// Uses the shared no-security constant instead of a key derived from a folder.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        #endregion

        #region Display Values
        [JsonIgnore]
        public override string DisplayValue => Product?.DisplayValue;

        private int _communicationRouteId;
        public int CommunicationRouteId
        {
            get { return _communicationRouteId; }
            set
            {
                if (_communicationRouteId == value)
                    return;

                _communicationRouteId = value;
                // Code and all three description properties read through CommunicationRoute, so a
                // new route id must announce them together with the key. Dropping any of these
                // leaves bound views showing the previous route's text.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(CommunicationRoute));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(DescriptionText));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(CommunicationRouteId));

            }
        }


        [JsonIgnore]
        public ListCommunicationRoute CommunicationRoute => GetListObject<ListCommunicationRoute>(CommunicationRouteId, true);


        private int _productId;
        public int ProductId
        {
            get { return _productId; }
            set
            {
                if (_productId == value)
                    return;

                _productId = value;
                // The key, Product and DisplayValue all derive from this id and are announced with
                // it.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ProductId));

            }
        }

        [JsonIgnore]
        public ListProduct Product => GetListObject<ListProduct>(ProductId, true);



        private string _statusName;
        public string StatusName
        {
            get => _statusName;
            set
            {
                // Ordinal comparison, so a value that differs only in letter case counts as a
                // change and raises notifications.
                if (string.Equals(_statusName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _statusName = value;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusName));
            }
        }

        /// <summary>
        /// Looked up from StatusName on every read and never cached, so it cannot drift from the
        /// stored name.
        /// </summary>
        [JsonIgnore]
        public BestmixProductCommunicationStatus Status => BestmixProductCommunicationStatus.GetByName(StatusName);

        /// <summary>
        /// Finds the creator through the user list by domain key; when no user matches, the raw
        /// CreatedBy value is shown instead.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        /// <summary>
        /// Same lookup for the last modifier, falling back to the raw ModifiedBy value.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;


        EntityIdBlobCollection _labelIds;
        public EntityIdBlobCollection LabelIds
        {
            get
            {
                return _labelIds;
            }
            set
            {
                // An assignment that Equals treats as unchanged raises no notification.
                if (Equals(_labelIds, value))
                    return;

                _labelIds = value;
                this.NotifyOfPropertyChange(nameof(LabelIds));
            }
        }




        #region IHasCode Implementation
        /// <summary>
        /// helper property for easier code synchronization
        /// </summary>
        [JsonIgnore]
        public string Code
        {
            get => CommunicationRoute?.Code;
            set
            {
                // Nothing is stored here. The value is only compared with the route's code, and a
                // change is announced if they differ. Code keeps reading from CommunicationRoute
                // afterwards.
                if (string.Equals(Code, value, StringComparison.Ordinal))
                    return;

                NotifyOfPropertyChange(nameof(Code));
            }
        }
        #endregion
        #region IHasDescription Implementation
        /// <summary>
        /// helper property for easier code synchronization
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescription => CommunicationRoute?.DescriptionOrNoDescription;
        /// <summary>
        /// helper property for easier code synchronization
        /// </summary>
        [JsonIgnore]
        public string DescriptionText => CommunicationRoute?.DescriptionText;
        /// <summary>
        /// helper property for easier code synchronization
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead Description => CommunicationRoute?.Description;

        #endregion

        #endregion
    }
}
