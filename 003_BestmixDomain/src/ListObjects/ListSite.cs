/*
 * Holds a site as a list row that is identified by its code and secured by its folder. It is
 * placed in a tree through a parent id, a sibling position and a pair of nested-set bounds, with
 * the database id serving as the tree node id. Optional references to a name system, a currency
 * unit, a price weight unit and another site whose production parameters it uses are stored as ids
 * and resolved on each read. Address and contact fields are plain strings whose setters ignore
 * case-only changes. A negative id marks a system site, which displays only its code.
 */
#region using statements

using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    ///   Site.
    /// </summary>
    public sealed class ListSite : ListObjectWithCodeDescFolder<Site>, IDisplayHierarchical, IHasSupplier,
        IPermissionNoneAllowed
    {
        #region Properties

        /// <summary>
        ///   Gets the DomainKey.
        ///   Must be unique for complete table.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            // Depends on Code only; changing the code changes the key, while the id and parent
            // play no part in it.
            get { return CreateDomainKey(Code); }
        }

        /// <summary>
        ///   Gets the SecurityKey.
        ///   (Id)
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            // Derived from FolderId, so moving a site to another folder changes its security key.
            get { return CreateSecurityKey(FolderId); }
        }

        /// <summary>
        /// Get tree-wide unique id used to create tree structure by tree control.
        /// </summary>
        [JsonIgnore]
        public int HierarchicalId
        {
            // Reuses Id as the tree node id, so system sites appear in the tree with their
            // negative ids.
            get { return Id; }
        }

        /// <summary>
        /// Nullable; the setter's Equals treats null and null as equal, so clearing an already
        /// empty parent raises nothing.
        /// </summary>
        private int? _ParentId;

        /// <summary>
        ///   Gets or sets id of parent.
        /// </summary>
        public int? ParentId
        {
            get { return _ParentId; }
            set
            {
                // Nullable<int>.Equals boxes the new value and compares both presence and value,
                // so 3 to 3 and null to null return early while 3 to null proceeds.
                if (_ParentId.Equals(value)) return;
                _ParentId = value;
                NotifyOfPropertyChange(() => ParentId);
            }
        }

        private int _SiblingPosition;

        /// <summary>
        ///   Gets or sets position within nesting level.
        /// </summary>
        public int SiblingPosition
        {
            get { return _SiblingPosition; }
            set
            {
                if (_SiblingPosition == value) return;
                _SiblingPosition = value;
                NotifyOfPropertyChange(() => SiblingPosition);
            }
        }

        /// <summary>
        /// Stored exactly as assigned; nothing in this class keeps the left and right bounds in
        /// step with ParentId or with each other, so code that moves a site in the tree must set
        /// all of them.
        /// </summary>
        private int _NestedSetLeft;

        /// <summary>
        ///   Gets or sets nested set left.
        /// </summary>
        public int NestedSetLeft
        {
            get { return _NestedSetLeft; }
            set
            {
                if (_NestedSetLeft.Equals(value)) return;
                _NestedSetLeft = value;
                NotifyOfPropertyChange(() => NestedSetLeft);
            }
        }

        private int _NestedSetRight;

        /// <summary>
        ///   Gets or sets nested set Right.
        /// </summary>
        public int NestedSetRight
        {
            get { return _NestedSetRight; }
            set
            {
                // Checked separately from the left bound, so setting both bounds raises two
                // independent notifications.
                if (_NestedSetRight == value) return;
                _NestedSetRight = value;
                NotifyOfPropertyChange(() => NestedSetRight);
            }
        }

        /// <summary>
        /// Nullable reference to a name system; its setter also notifies NameSystem, which is
        /// looked up from this id on each read.
        /// </summary>
        private int? _NameSystemId;

        ///<summary>
        ///Gets or sets NameSystem of Details-Data.
        ///</summary>
        public int? NameSystemId
        {
            get { return _NameSystemId; }
            set
            {
                // Returns before notifying NameSystem, so an unchanged id never prompts bound
                // views to look it up again.
                if (_NameSystemId.Equals(value)) return;

                _NameSystemId = value;
                NotifyOfPropertyChange(() => NameSystem);
                NotifyOfPropertyChange(() => NameSystemId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListNameSystem NameSystem
        {
            get { return GetListObject<ListNameSystem>(NameSystemId); }
        }

        /// <summary>
        /// Nullable&lt;double&gt;.Equals compares through double.Equals, so NaN counts as equal to
        /// NaN and assigning NaN twice notifies only once; null and 0 are unequal.
        /// </summary>
        private double? _BatchWeight;

        ///<summary>
        ///Gets or sets Batch weight in kg.
        ///</summary>
        public double? BatchWeight
        {
            get { return _BatchWeight; }
            set
            {
                if (_BatchWeight.Equals(value)) return;

                _BatchWeight = value;
                NotifyOfPropertyChange(() => BatchWeight);
            }
        }

        /// <summary>
        /// Gets value if is System Site.
        /// </summary>
        [JsonIgnore]
        public bool SystemSite
        {
            // Any negative Id marks a system site: -1 and -5 are system sites, 0 and 3 are not.
            get { return Id < 0; }
        }

        /// <summary>
        /// Nullable currency id; the Currency property resolves it as a ListUnit, so currencies are
        /// looked up among the units.
        /// </summary>
        private int? _CurrencyId;

        ///<summary>
        ///Gets or sets Currency to convert price.
        ///</summary>
        public int? CurrencyId
        {
            get { return _CurrencyId; }
            set
            {
                if (_CurrencyId.Equals(value)) return;

                _CurrencyId = value;
                // Currency is derived from this id, so it is notified alongside the id itself.
                NotifyOfPropertyChange(() => Currency);
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListUnit Currency
        {
            get { return GetListObject<ListUnit>(CurrencyId); }
        }

        /// <summary>
        /// Nullable unit id for the weight that prices refer to; PriceWeightUnit resolves it the
        /// same way Currency does.
        /// </summary>
        private int? _PriceWeightUnitId;

        ///<summary>
        ///Gets or sets Unit of price weight.
        ///</summary>
        public int? PriceWeightUnitId
        {
            get { return _PriceWeightUnitId; }
            set
            {
                if (_PriceWeightUnitId.Equals(value)) return;

                _PriceWeightUnitId = value;
                NotifyOfPropertyChange(() => PriceWeightUnit);
                NotifyOfPropertyChange(() => PriceWeightUnitId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListUnit PriceWeightUnit
        {
            get { return GetListObject<ListUnit>(PriceWeightUnitId); }
        }

        /// <summary>
        /// Gets value to use on (e.g. combo box) lists.
        /// </summary>
        public override string DisplayValue
        {
            // Checks SystemSite first, so a site with Id -1 shows its Code alone while a site with
            // Id 4 uses the base class's display text.
            get { return SystemSite ? Code : base.DisplayValue; }
        }

        /// <summary>
        /// Points to another site whose production parameters apply to this one; only the directly
        /// referenced site is resolved here, with no walk along a chain of such references.
        /// </summary>
        private int? _UseProductionParametersFromSiteId;

        ///<summary>
        ///Gets or sets used production parameters of site.
        ///</summary>
        public int? UseProductionParametersFromSiteId
        {
            get { return _UseProductionParametersFromSiteId; }
            set
            {
                if (_UseProductionParametersFromSiteId.Equals(value)) return;

                _UseProductionParametersFromSiteId = value;
                NotifyOfPropertyChange(() => UseProductionParametersFromSite);
                NotifyOfPropertyChange(() => UseProductionParametersFromSiteId);
            }
        }

        /// <summary>
        ///   Gets referenced Object.
        /// </summary>
        [JsonIgnore]
        public ListSite UseProductionParametersFromSite
        {
            // Resolves to a ListSite through the same id lookup as the other references; nothing
            // here stops a site from naming its own id.
            get { return GetListObject<ListSite>(UseProductionParametersFromSiteId); }
        }

        /// <summary>
        /// Case-insensitive guard: changing "main st" to "Main St" is treated as no change, so the
        /// stored casing stays as it was; null and an empty string still count as different.
        /// </summary>
        private string _Address1;

        ///<summary>
        ///Gets or sets ADDRESS1.
        ///</summary>
        public string Address1
        {
            get { return _Address1; }
            set
            {
                if (string.Equals(_Address1, value, StringComparison.OrdinalIgnoreCase)) return;

                _Address1 = value;
                NotifyOfPropertyChange(() => Address1);
            }
        }

        private string _Address2;

        ///<summary>
        ///Gets or sets ADDRESS2.
        ///</summary>
        public string Address2
        {
            get { return _Address2; }
            set
            {
                if (string.Equals(_Address2, value, StringComparison.OrdinalIgnoreCase)) return;

                _Address2 = value;
                NotifyOfPropertyChange(() => Address2);
            }
        }

        private string _Address3;

        ///<summary>
        ///Gets or sets ADDRESS3.
        ///</summary>
        public string Address3
        {
            get { return _Address3; }
            set
            {
                if (string.Equals(_Address3, value, StringComparison.OrdinalIgnoreCase)) return;

                _Address3 = value;
                NotifyOfPropertyChange(() => Address3);
            }
        }

        private string _Address4;

        ///<summary>
        ///Gets or sets ADDRESS4.
        ///</summary>
        public string Address4
        {
            get { return _Address4; }
            set
            {
                if (string.Equals(_Address4, value, StringComparison.OrdinalIgnoreCase)) return;

                _Address4 = value;
                NotifyOfPropertyChange(() => Address4);
            }
        }

        /// <summary>
        /// Gets full address.
        /// </summary>
        [JsonIgnore]
        public string FullAddress
        {
            // Computed by SupplierHelper from this object on every read; no address setter raises
            // a notification for it, so bindings are not told when it changes.
            get { return SupplierHelper.FullAddress(this); }
        }

        private string _City;

        ///<summary>
        ///Gets or sets CITY.
        ///</summary>
        public string City
        {
            get { return _City; }
            set
            {
                // As with the address fields, a change to City that differs only in letter case is
                // dropped without storing or notifying.
                if (string.Equals(_City, value, StringComparison.OrdinalIgnoreCase)) return;

                _City = value;
                NotifyOfPropertyChange(() => City);
            }
        }

        private string _State;

        ///<summary>
        ///Gets or sets STATE.
        ///</summary>
        public string State
        {
            get { return _State; }
            set
            {
                if (string.Equals(_State, value, StringComparison.OrdinalIgnoreCase)) return;

                _State = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        private string _Country;

        ///<summary>
        ///Gets or sets COUNTRY.
        ///</summary>
        public string Country
        {
            get { return _Country; }
            set
            {
                if (string.Equals(_Country, value, StringComparison.OrdinalIgnoreCase)) return;

                _Country = value;
                NotifyOfPropertyChange(() => Country);
            }
        }

        private string _ZipCode;

        ///<summary>
        ///Gets or sets ZIPCODE.
        ///</summary>
        public string ZipCode
        {
            get { return _ZipCode; }
            set
            {
                // A postal code differing only in letter case, such as "ab1 2cd" versus "AB1 2CD",
                // is ignored by this guard.
                if (string.Equals(_ZipCode, value, StringComparison.OrdinalIgnoreCase)) return;

                _ZipCode = value;
                NotifyOfPropertyChange(() => ZipCode);
            }
        }

        private string _PhoneNumber;

        ///<summary>
        ///Gets or sets PHONENUMBER.
        ///</summary>
        public string PhoneNumber
        {
            get { return _PhoneNumber; }
            set
            {
                // Phone numbers compare as text, so "555-0100" and "5550100" count as different
                // values while letter case is ignored.
                if (string.Equals(_PhoneNumber, value, StringComparison.OrdinalIgnoreCase)) return;

                _PhoneNumber = value;
                NotifyOfPropertyChange(() => PhoneNumber);
            }
        }

        private string _MobilePhoneNumber;

        ///<summary>
        ///Gets or sets MOBILEPHONENUMBER.
        ///</summary>
        public string MobilePhoneNumber
        {
            get { return _MobilePhoneNumber; }
            set
            {
                if (string.Equals(_MobilePhoneNumber, value, StringComparison.OrdinalIgnoreCase)) return;

                _MobilePhoneNumber = value;
                NotifyOfPropertyChange(() => MobilePhoneNumber);
            }
        }

        private string _Email;

        ///<summary>
        ///Gets or sets EMAIL.
        ///</summary>
        public string Email
        {
            get { return _Email; }
            set
            {
                // Email addresses are compared ignoring case, so entering the same one again in
                // another casing keeps the old stored text.
                if (string.Equals(_Email, value, StringComparison.OrdinalIgnoreCase)) return;

                _Email = value;
                NotifyOfPropertyChange(() => Email);
            }
        }

        private string _Website;

        ///<summary>
        ///Gets or sets WEBSITE.
        ///</summary>
        public string Website
        {
            get { return _Website; }
            set
            {
                if (string.Equals(_Website, value, StringComparison.OrdinalIgnoreCase)) return;

                _Website = value;
                NotifyOfPropertyChange(() => Website);
            }
        }

        private string _RepresentativeName;

        ///<summary>
        ///Gets or sets REPRESENTATIVENAME.
        ///</summary>
        public string RepresentativeName
        {
            get { return _RepresentativeName; }
            set
            {
                // Representative fields follow the same rule: text equal apart from case leaves
                // the value and its notification untouched.
                if (string.Equals(_RepresentativeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _RepresentativeName = value;
                NotifyOfPropertyChange(() => RepresentativeName);
            }
        }

        private string _RepresentativeEmail;

        ///<summary>
        ///Gets or sets REPRESENTATIVEEMAIL.
        ///</summary>
        public string RepresentativeEmail
        {
            get { return _RepresentativeEmail; }
            set
            {
                // Representative email uses the same case-insensitive comparison as Email.
                if (string.Equals(_RepresentativeEmail, value, StringComparison.OrdinalIgnoreCase)) return;

                _RepresentativeEmail = value;
                NotifyOfPropertyChange(() => RepresentativeEmail);
            }
        }

        private string _RepresentativePhoneNumber;

        ///<summary>
        ///Gets or sets REPRESENTATIVEPHONENUMBER.
        ///</summary>
        public string RepresentativePhoneNumber
        {
            get { return _RepresentativePhoneNumber; }
            set
            {
                // Last contact field; it uses the same case-insensitive guard as every string
                // setter in this class.
                if (string.Equals(_RepresentativePhoneNumber, value, StringComparison.OrdinalIgnoreCase)) return;

                _RepresentativePhoneNumber = value;
                NotifyOfPropertyChange(() => RepresentativePhoneNumber);
            }
        }

        #endregion
    }
}
