/*
 * Site is a domain object that holds a site's folder and its place in a site hierarchy (parent,
 * sibling position and nested-set bounds), along with its name system, currency, price weight
 * unit, batch weights, assigned ingredients, a link to another site for production parameters, and
 * address and contact text. Every setter follows the same pattern. It compares the new value with
 * the backing field and returns early if they are equal. Otherwise it stores the value and raises
 * change notifications, first for any derived property that reads that field and then for the
 * property itself. The derived list properties keep no state of their own; each read resolves the
 * stored id through GetListObject from the base class, and all of them are marked JsonIgnore so
 * they are not serialized. SystemSite and DisplayValue depend only on the sign of Id and on Code.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Site : DomainObjectWithCodeDescFolder, IDisplayHierarchical, IHasBatchWeight, IHasSupplier
    {
        #region Constructors

        /// <summary>
        /// AssignedIngredients starts as an empty collection, so a new site never begins with a
        /// null collection; the setter can still replace it later.
        /// </summary>
        public Site()
        {
            AssignedIngredients = new AssignedIngredientsCollection();
        }

        #endregion

        #region Overrides of DomainObjectWithCodeDescFolder

        /// <summary>
        /// The domain key is built from Code only, while the security key below is built from
        /// FolderId, so moving a site to another folder changes its permission key but not its
        /// domain key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Also used in Access Permissions
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #region FolderId

        /// <summary>
        /// Folder id
        /// </summary>
        [FieldToken("Field_Folder")]
        [BrowsableAttribute(false)]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        public override int FolderId
        {
            get { return _folderId; }
            // SecurityKey and Folder are both computed from FolderId, so they are notified before
            // FolderId itself; without these calls a bound view would keep showing the old folder
            // and permission key after a change.
            set
            {
                if (_folderId == value)
                    return;
                _folderId = value;
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Folder);
                NotifyOfPropertyChange(() => FolderId);
            }
        }

        #endregion

        #region Folder

        [JsonIgnore]
        [FieldToken("Field_Folder")]
        [OverviewField(4, new[] { "DisplayValue" })]
        public override ListFolder Folder
        {
            // Folder has no backing field; each read looks up the list object for the current
            // FolderId, so it always reflects the latest id.
            get{ return GetListObject<ListFolder>(FolderId);}
        }

        #endregion

        #endregion

        #region IDisplayHierarchical

        /// <summary>
        /// The hierarchy id is simply the entity Id, so a child's ParentId refers to another site's
        /// Id.
        /// </summary>
        [JsonIgnore]
        public int HierarchicalId => Id;

        #region ParentId

        /// <summary>
        /// Parent id
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public Int32? ParentId
        {
            get { return _parentId; }
            // ParentId is nullable, and null is accepted like any other value. ParentSite is
            // computed from this id, so it is notified before ParentId.
            set
            {
                if (_parentId == value)
                    return;
                _parentId = value;
                NotifyOfPropertyChange(() => ParentSite);
                NotifyOfPropertyChange(() => ParentId);
            }
        }

        #endregion

        #region SiblingPosition

        /// <summary>
        /// SiblingPosition
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public int SiblingPosition
        {
            get { return _siblingPosition; }
            // SiblingPosition is a plain stored value; nothing in this class renumbers siblings
            // when it or ParentId changes.
            set
            {
                if (_siblingPosition == value)
                    return;
                _siblingPosition = value;
                NotifyOfPropertyChange(() => SiblingPosition);
            }
        }

        #endregion

        #region NestedSetLeft

        /// <summary>
        /// NestedSetLeft
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public int NestedSetLeft
        {
            get { return _nestedSetLeft; }
            // NestedSetLeft and NestedSetRight are stored as given; nothing in this class
            // recomputes them when ParentId changes.
            set
            {
                if (_nestedSetLeft == value)
                    return;
                _nestedSetLeft = value;
                NotifyOfPropertyChange(() => NestedSetLeft);
            }
        }

        #endregion

        #region NestedSetRight

        /// <summary>
        /// NestedSetRight
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public int NestedSetRight
        {
            get { return _nestedSetRight; }
            set
            {
                if (_nestedSetRight == value)
                    return;
                _nestedSetRight = value;
                NotifyOfPropertyChange(() => NestedSetRight);
            }
        }

        #endregion

        #endregion

        #region SystemSite

        /// <summary>
        /// A negative Id marks a system site: for example, Id -1 gives true, while Id 0 and Id 5
        /// give false.
        /// </summary>
        [JsonIgnore]
        public Boolean SystemSite=>Id < 0;

        #endregion

        #region ParentSite

        /// <summary>
        /// Parent site
        /// </summary>
        [JsonIgnore]
        public ListSite ParentSite
        {
            // ParentSite resolves the nullable ParentId through GetListObject on every read; what
            // comes back for a null ParentId is decided by that base method.
            get { return GetListObject<ListSite>(ParentId); }
        }

        #endregion

        #region NameSystemId

        /// <summary>
        /// Name system id
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public Int32? NameSystemId
        {
            // The value is stored in NSId, and NameSystem is computed from it, so NameSystem is
            // notified before NameSystemId.
            get { return NSId; }
            set
            {
                if (NSId == value)
                    return;
                NSId = value;
                NotifyOfPropertyChange(() => NameSystem);
                NotifyOfPropertyChange(() => NameSystemId);
            }
        }

        #endregion

        #region NameSystem

        /// <summary>
        /// NameSystem
        /// </summary>
        [JsonIgnore]
        public ListNameSystem NameSystem
        {
            // NameSystem is looked up from NameSystemId on each read and keeps no cached copy.
            get{ return GetListObject<ListNameSystem>(NameSystemId);}
        }

        #endregion

        #region CurrencyId

        /// <summary>
        /// Currency id
        /// </summary>
        [FieldToken("Field_Currency")]
        [DatabaseField]
        public Int32? CurrencyId
        {
            // Currency is computed from this id, so it is notified first; the currency is read
            // from the same ListUnit list type as the price weight unit.
            get{ return _currencyId;}
            set
            {
                if (_currencyId == value)
                    return;
                _currencyId = value;
                NotifyOfPropertyChange(() => Currency);
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        #endregion

        #region Currency

        [JsonIgnore]
        [FieldToken("Field_Currency")]
        public ListUnit Currency
        {
            // The currency resolves through ListUnit rather than a separate currency list type.
            get { return GetListObject<ListUnit>(CurrencyId); }
        }

        #endregion

        #region PriceWeightUnitId

        /// <summary>
        /// Price weight unitid
        /// </summary>
        [FieldToken("Field_PriceWeightUnit")]
        [DatabaseField]
        public Int32? PriceWeightUnitId
        {
            // PriceWeightUnit is computed from this id and is notified before PriceWeightUnitId.
            get { return _priceWeightUnitId; }
            set
            {
                if (_priceWeightUnitId == value)
                    return;
                _priceWeightUnitId = value;
                NotifyOfPropertyChange(() => PriceWeightUnit);
                NotifyOfPropertyChange(() => PriceWeightUnitId);
            }
        }

        #endregion

        #region PriceWeightUnit

        [JsonIgnore]
        [FieldToken("Field_PriceWeightUnit")]
        public ListUnit PriceWeightUnit
        {
            get{ return GetListObject<ListUnit>(PriceWeightUnitId);}
        }

        #endregion

        #region BatchWeight

        /// <summary>
        /// BatchWeight
        /// </summary>
        [FieldToken("Field_BatchWeight")]
        [DatabaseField]
        [AlwaysAvailableField]
        public Double? BatchWeight
        {
            get { return _batchWeight; }
            set
            {
                // Nullable.Equals treats two nulls as equal but null and 0 as different, so
                // clearing a weight of 0 to null still raises a change; non-null values are
                // compared exactly as doubles.
                if (Nullable.Equals(_batchWeight, value))
                    return;
                _batchWeight = value;
                NotifyOfPropertyChange(() => BatchWeight);
            }
        }

        #endregion

        #region VisualBatchWeight

        /// <summary>
        /// VisualBatchWeight has its own backing field and carries no DatabaseField attribute, so
        /// it is independent of BatchWeight: setting one never changes or notifies the other.
        /// </summary>
        public Double? VisualBatchWeight
        {
            get { return _nonmodelBatchWeight; }
            set
            {
                // This uses the same null-aware comparison as BatchWeight, so setting the current
                // value again raises no event.
                if (Nullable.Equals(_nonmodelBatchWeight, value))
                    return;
                _nonmodelBatchWeight = value;
                NotifyOfPropertyChange(() => VisualBatchWeight);
            }
        }

        #endregion

        #region DisplayValue

        [JsonIgnore]
        public override String DisplayValue
        {
            // A system site (negative Id) shows its Code; every other site shows the base
            // DisplayValue. For example, Id -2 with Code "X" displays "X".
            get { return !SystemSite ? base.DisplayValue : Code; }
        }

        #endregion

        #region AssignedIngredients

        /// <summary>
        /// A site can have more than one assigned ingredient
        /// </summary>
        [DatabaseField]
        [RefMapIdAttribute(124)]
        public AssignedIngredientsCollection AssignedIngredients
        {
            get { return _assignedIngredients; }
            set
            {
                // Equals compares the collection against the current one, so assigning the same
                // collection instance again raises no change notification.
                if (Equals(_assignedIngredients, value))
                    return;
                _assignedIngredients = value;
                NotifyOfPropertyChange(() => AssignedIngredients);
            }
        }

        #endregion

        #region UseProductionParametersFromSiteId

        /// <summary>
        /// The value is stored in _link. UseProductionParametersFromSite is computed from it, so
        /// that property is notified before the id.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public Int32? UseProductionParametersFromSiteId
        {
            get { return _link; }
            set
            {
                if (_link == value)
                    return;
                _link = value;
                NotifyOfPropertyChange(() => UseProductionParametersFromSite);
                NotifyOfPropertyChange(() => UseProductionParametersFromSiteId);
            }
        }

        #endregion

        #region UseProductionParametersFromSite

        [JsonIgnore]
        public ListSite UseProductionParametersFromSite
        {
            // This resolves the linked site through GetListObject from the nullable id on each
            // read.
            get{ return GetListObject<ListSite>(UseProductionParametersFromSiteId);}
        }

        #endregion

        #region Address1

        /// <summary>
        /// Address1
        /// </summary>
        [FieldToken("Field_Address")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Address1
        {
            // Address1 to Address4 share the Field_Address token with FullAddress; string ==
            // compares text, so null and an empty string count as different values.
            get { return _address1; }
            set
            {
                if (_address1 == value)
                    return;
                _address1 = value;
                NotifyOfPropertyChange(() => Address1);
            }
        }

        #endregion

        #region Address2

        /// <summary>
        /// Address2
        /// </summary>
        [FieldToken("Field_Address")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Address2
        {
            get { return _address2; }
            set
            {
                if (_address2 == value)
                    return;
                _address2 = value;
                NotifyOfPropertyChange(() => Address2);
            }
        }

        #endregion

        #region Address3

        /// <summary>
        /// Address3
        /// </summary>
        [FieldToken("Field_Address")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Address3
        {
            get { return _address3; }
            set
            {
                if (_address3 == value)
                    return;
                _address3 = value;
                NotifyOfPropertyChange(() => Address3);
            }
        }

        #endregion

        #region Address4

        /// <summary>
        /// Address4
        /// </summary>
        [FieldToken("Field_Address")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Address4
        {
            get { return _address4; }
            set
            {
                if (_address4 == value)
                    return;
                _address4 = value;
                NotifyOfPropertyChange(() => Address4);
            }
        }

        #endregion

        #region FullAddress

        /// <summary>
        /// FullAddress is computed by SupplierHelper from this site on each read, and none of the
        /// address setters raise a notification for it.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Address")]
        [AlwaysAvailableField]
        public String FullAddress => SupplierHelper.FullAddress(this);

        #endregion

        #region City

        /// <summary>
        /// City
        /// </summary>
        [FieldToken("Field_City")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String City
        {
            // City, State, Country and ZipCode follow the same text comparison: assigning equal
            // text raises nothing, while switching between null and an empty string does raise a
            // change.
            get { return _city; }
            set
            {
                if (_city == value)
                    return;
                _city = value;
                NotifyOfPropertyChange(() => City);
            }
        }

        #endregion

        #region State

        /// <summary>
        /// State
        /// </summary>
        [FieldToken("Field_State")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        #endregion

        #region Country

        /// <summary>
        /// Country
        /// </summary>
        [FieldToken("Field_Country")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Country
        {
            get { return _country; }
            set
            {
                if (_country == value)
                    return;
                _country = value;
                NotifyOfPropertyChange(() => Country);
            }
        }

        #endregion

        #region ZipCode

        /// <summary>
        /// ZipCode
        /// </summary>
        [FieldToken("Field_ZipCode")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String ZipCode
        {
            get { return _zipCode; }
            set
            {
                if (_zipCode == value)
                    return;
                _zipCode = value;
                NotifyOfPropertyChange(() => ZipCode);
            }
        }

        #endregion

        #region PhoneNumber

        /// <summary>
        /// PhoneNumber
        /// </summary>
        [FieldToken("Field_PhoneNumber")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String PhoneNumber
        {
            // The phone, email, website and representative fields are plain text with no format
            // checks in this class.
            get { return _phoneNumber; }
            set
            {
                if (_phoneNumber == value)
                    return;
                _phoneNumber = value;
                NotifyOfPropertyChange(() => PhoneNumber);
            }
        }

        #endregion

        #region MobilePhoneNumber

        /// <summary>
        /// MobilePhoneNumber
        /// </summary>
        [FieldToken("Field_MobilePhoneNumber")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String MobilePhoneNumber
        {
            get { return _mobilePhoneNumber; }
            set
            {
                if (_mobilePhoneNumber == value)
                    return;
                _mobilePhoneNumber = value;
                NotifyOfPropertyChange(() => MobilePhoneNumber);
            }
        }

        #endregion

        #region Email

        /// <summary>
        /// Email
        /// </summary>
        [FieldToken("Field_Email")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Email
        {
            get { return _email; }
            set
            {
                if (_email == value)
                    return;
                _email = value;
                NotifyOfPropertyChange(() => Email);
            }
        }

        #endregion

        #region Website

        /// <summary>
        /// Website
        /// </summary>
        [FieldToken("Field_Website")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String Website
        {
            get { return _website; }
            set
            {
                if (_website == value)
                    return;
                _website = value;
                NotifyOfPropertyChange(() => Website);
            }
        }

        #endregion

        #region RepresentativeName

        /// <summary>
        /// RepresentativeName
        /// </summary>
        [FieldToken("Field_RepresentativeName")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String RepresentativeName
        {
            get { return _representativeName; }
            set
            {
                if (_representativeName == value)
                    return;
                _representativeName = value;
                NotifyOfPropertyChange(() => RepresentativeName);
            }
        }

        #endregion

        #region RepresentativeEmail

        /// <summary>
        /// RepresentativeEmail
        /// </summary>
        [FieldToken("Field_RepresentativeEmail")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String RepresentativeEmail
        {
            get { return _representativeEmail; }
            set
            {
                if (_representativeEmail == value)
                    return;
                _representativeEmail = value;
                NotifyOfPropertyChange(() => RepresentativeEmail);
            }
        }

        #endregion

        #region RepresentativePhoneNumber

        /// <summary>
        /// RepresentativePhoneNumber
        /// </summary>
        [FieldToken("Field_RepresentativePhoneNumber")]
        [DatabaseField]
        [AlwaysAvailableField]
        public String RepresentativePhoneNumber
        {
            get { return _representativePhoneNumber; }
            set
            {
                if (_representativePhoneNumber == value)
                    return;
                _representativePhoneNumber = value;
                NotifyOfPropertyChange(() => RepresentativePhoneNumber);
            }
        }

        #endregion

        #region private variables

        /// <summary>
        /// These fields are the backing store for the properties above. Only the setters write to
        /// them, and that is what keeps the change notifications in step with the values.
        /// </summary>
        private Int32 _folderId;

        private Int32? _parentId;
        private Int32  _siblingPosition;
        private Int32  _nestedSetLeft;
        private Int32  _nestedSetRight;
        /// <summary>
        /// NSId backs NameSystemId.
        /// </summary>
        private Int32? NSId;
        private Int32? _currencyId;
        private Int32? _priceWeightUnitId;
        private Double? _batchWeight;
        /// <summary>
        /// This backs VisualBatchWeight and is separate from _batchWeight.
        /// </summary>
        private Double? _nonmodelBatchWeight;
        private AssignedIngredientsCollection _assignedIngredients;
        /// <summary>
        /// _link backs UseProductionParametersFromSiteId.
        /// </summary>
        private Int32? _link;
        private String _address1;
        private String _address2;
        private String _address3;
        private String _address4;
        private String _city;
        private String _state;
        private String _country;
        private String _zipCode;
        private String _phoneNumber;
        private String _mobilePhoneNumber;
        private String _email;
        private String _website;
        private String _representativeName;
        private String _representativeEmail;
        private String _representativePhoneNumber;

        #endregion
    }

}
