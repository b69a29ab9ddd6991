using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.ProductCommunications
{
    /// <summary>
    /// Classe utilisée pour l'affichage de l'historique des produits envoyés
    ///
    /// ! Attention si vous modifiez cette classe, il faut aussi vérifier
    /// que les data-converters correspondants sont modifiés s'il y en a - Workbench
    /// </summary>
    public class ProductCommunicationRow : OverwritableObjectWithListObjects, IHasCustomer
    {
        #region Properties

        /// <summary>
        /// Product communication id
        /// </summary>

        public int ProductCommunicationId
        {
            get { return _productCommunicationId; }
            set
            {
                // Every setter returns early on an equal value, so no change notifications fire.
                // Derived properties are raised before the property itself.
                if (_productCommunicationId == value) return;
                _productCommunicationId = value;
                NotifyOfPropertyChange(nameof(ProductCommunicationId));
            }
        }

        /// <summary>
        /// Product id
        /// </summary>
        public int ProductId
        {
            get { return _productId; }
            set
            {
                if (_productId == value) return;
                _productId = value;
                // AutomationId is built from ProductId and CommunicationRouteId, so it must be
                // re-raised when either changes.
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }
        /// <summary>
        /// Communication route
        /// </summary>
        public int CommunicationRouteId
        {
            get { return _communicationRouteId; }
            set
            {
                if (_communicationRouteId == value) return;
                _communicationRouteId = value;
                // CommunicationRoute is looked up by this id on each read, so bindings must
                // refresh it.
                NotifyOfPropertyChange(nameof(CommunicationRoute));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(CommunicationRouteId));
            }
        }
        /// <summary>
        /// Time when the current row was updated in DB
        /// </summary>
        public DateTime ModifiedOn
        {
            get => _modifiedOn;
            set
            {
                // DateTime equality compares ticks only and ignores Kind. A value that differs
                // only in Kind is therefore not stored.
                if (DateTime.Equals(_modifiedOn, value)) return;
                _modifiedOn = value; 
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
                NotifyOfPropertyChange(nameof(ModifiedOn));
            }
        }

        /// <summary>
        /// ToLocalTime treats Unspecified values as UTC and leaves Local values unchanged.
        /// </summary>
        [JsonIgnore]
        public DateTime ModifiedOnLocalTime => ModifiedOn.ToLocalTime();

        /// <summary>
        /// The User code modifying this form
        /// Added to the list objects, security only if it is in the trigram list
        /// </summary>
        public string ModifiedBy
        {
            get => _modifiedBy;
            set
            {
                // The comparison is ordinal and case-sensitive, so a change in letter case counts
                // as a new value.
                if (String.Equals(_modifiedBy, value, StringComparison.Ordinal)) return;
                _modifiedBy = value; 
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
                NotifyOfPropertyChange(nameof(ModifiedBy));
            }
        }

        [JsonIgnore]
        public string ModifiedByUserName
        {
            get
            {
                // Falls back to the raw code when no matching user list object is found.
                var user = GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy));
                return user?.Name ?? ModifiedBy;
            }
        }

        /// <summary>
        /// Time when the product has been sent
        /// </summary>
        public DateTime? SentOn
        {
            get => _sentOn;
            set
            {
                // Two nulls count as equal. Non-null values compare by ticks, ignoring Kind.
                if (DateTime.Equals(_sentOn, value)) return;
                _sentOn = value; 
                // SentOnLocalTime is computed from SentOn, so it is raised with it.
                NotifyOfPropertyChange(nameof(SentOnLocalTime));
                NotifyOfPropertyChange(nameof(SentOn));
            }
        }

        /// <summary>
        /// Read only du SendOn mais local.
        /// </summary>
        [JsonIgnore]
        public DateTime? SentOnLocalTime => SentOn?.ToLocalTime();

        /// <summary>
        /// The User code sending this form with the given route
        /// Added to the list objects, security only if it is in the trigram list
        /// </summary>
        public string SentBy
        {
            get => _sentBy;
            set
            {
                if (String.Equals(_sentBy, value, StringComparison.Ordinal)) return;
                _sentBy = value; 
                NotifyOfPropertyChange(nameof(SentByUserName));
                NotifyOfPropertyChange(nameof(SentBy));
            }
        }

        [JsonIgnore]
        public string SentByUserName
        {
            get
            {
                // Falls back to the raw code when no matching user list object is found.
                var user = GetListObjectByDomainKey<ListUser>(CreateDomainKey(SentBy));
                return user?.Name ?? SentBy;
            }
        }

        /// <summary>
        /// The CommunicationRoute
        /// </summary>
        [JsonIgnore]
        public ListCommunicationRoute CommunicationRoute => GetListObject<ListCommunicationRoute>(CommunicationRouteId, true);

        /// <summary>
        /// Status name of the product communication
        /// </summary>
        public string StatusName
        {
            get => _statusName;
            set
            {
                if (string.Equals(_statusName, value, StringComparison.Ordinal)) return;
                _statusName = value; 
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusName));
            }
        }

        /// <summary>
        /// Status of the product communication
        /// </summary>
        [JsonIgnore]
        public BestmixProductCommunicationStatus Status => BestmixProductCommunicationStatus.GetByName(StatusName);

        /// <summary>
        /// Site Id 
        /// </summary>
        [JsonIgnore]
        public int SiteId => Product.SiteId;

        /// <summary>
        /// Like SiteId, this reads through Product and throws while Product is null.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => Product.Site;

        /// <summary>
        /// Customer Id 
        /// </summary>
        [JsonIgnore]
        public int CustomerId
        {
            get => Product.CustomerId;
            // Exists for IHasCustomer. Assigning the current value is a no-op, and any other value
            // throws, because the customer comes only from Product.
            set
            {
                if (CustomerId == value) return;
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public ListCustomer Customer => Product.Customer;

        /// <summary>
        /// The product linked to the current ProductCommunication
        /// May be or not the same object as Formula etc
        /// At the time of the creation
        /// </summary>
        public ListProduct Product
        {
            get => _product;
            set
            {
                // Every member below reads through Product, so all of them are re-raised when it
                // changes.
                if (Equals(_product, value)) return;
                _product = value; 
                NotifyOfPropertyChange(nameof(SiteId));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(CustomerId));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange(nameof(Product));
            }
        }
        
        /// <summary>
        /// Property used to store the fact that the user has selected the row
        /// The UI displays a checkbox bound to this property
        /// </summary>
        [JsonIgnore]
        public bool Selected {
            // UI selection state only. It is excluded from JSON, so it never travels with the row.
            get => _selected; 
            set {
                if (_selected == value) return;
                _selected = value;
                NotifyOfPropertyChange(nameof(Selected));
            }
        }
        
        /// <summary>
        /// Id used for automation to have a automation id for labels / buttons in a row of a DataGrid .
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.ProductCommunication.Name
            , CreateDomainKey(ProductId, CommunicationRouteId));
        
#endregion

        #region "- IHasCustomer Members"
        
        /// <summary>
        /// All IHasCustomer members delegate to Product. Setters accept only the current value and
        /// throw otherwise.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get { return Product.BlockedBySecurity; }
            set
            {
                if (BlockedBySecurity == value) return;
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get { return Product.Permission; }
            set
            {
                if (Permission == value) return;
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Read-only. Permissions cannot be set on the row itself.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission
        {
            get { return Product.HasReadPermission; }
        }

        [JsonIgnore]
        public bool HasUpdatePermission
        {
            get { return Product.HasUpdatePermission; }
        }

        [JsonIgnore]
        public bool HasDeletePermission
        {
            get { return Product.HasDeletePermission; }
        }
        
        #endregion
        #region < Private Members >

        private int _productCommunicationId;
        private int _productId;
        private int _communicationRouteId;
        private DateTime _modifiedOn;
        private string _modifiedBy;
        private DateTime? _sentOn;
        private string _sentBy;
        private string _statusName;
        private ListProduct _product;
        private bool _selected;
        #endregion
        
    }
}
