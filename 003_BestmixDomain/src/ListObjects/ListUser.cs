/*
 * Represents a user as a list object with code, name, organisation, active flag, folder, status
 * name and address and contact strings. Each setter ignores ordinally equal values and otherwise
 * notifies the property plus every derived property computed from it. Code drives DomainKey and
 * DisplayValue; FolderId drives SecurityKey and the resolved Folder; StatusName drives the parsed
 * Status. Creator and modifier names come from looking up another ListUser by a domain key built
 * from the stored CreatedBy or ModifiedBy text.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects.Common;
using Newtonsoft.Json;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
namespace Bestmix.Domain.ListObjects;

public class ListUser : ListObject<DomainObjects.User>, IUser, IHasSupplier, Norrorel.Framework.DomainObjectInterfaces.IHasFolderId
{
	private string _code;
	public string Code
	{
		get => _code;
		set
		{
			// Ordinal comparison means a change in letter case alone still counts as a change and
			// notifies DisplayValue and DomainKey.
			if (string.Equals(_code, value, StringComparison.Ordinal))
			{
				return;
			}
			_code = value;
			NotifyOfPropertyChange(nameof(DisplayValue));
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(Code));
		}
	}

	private string _name;
	public string Name
	{
		get => _name;
		set
		{
			if (string.Equals(_name, value, StringComparison.Ordinal))
			{
				return;
			}
			_name = value;
			NotifyOfPropertyChange(nameof(DisplayValue));
			// CreatedByUserName and ModifiedByUserName are notified on this object as well; both
			// read the Name of the ListUser found for the stored creator or modifier.
			NotifyOfPropertyChange(nameof(CreatedByUserName));
			NotifyOfPropertyChange(nameof(ModifiedByUserName));
			NotifyOfPropertyChange(nameof(Name));
		}
	}

	private string _organisation;

	public string Organisation
	{
		get => _organisation;
		set
		{
			if (string.Equals(_organisation, value, StringComparison.Ordinal))
			{
				return;
			}
			_organisation = value;
			NotifyOfPropertyChange(nameof(Organisation));
		}
	}

	private bool _active;

	public bool Active
	{
		get => _active;
		set
		{
			if (_active == value)
			{
				return;
			}
			_active = value;
			NotifyOfPropertyChange(nameof(Active));
		}
	}

	/// <summary>
	/// Falls back to Code when Name is null or empty, so Name "" with Code "U01" displays "U01".
	/// </summary>
	[JsonIgnore]
	public override string DisplayValue => Name.IsNullOrEmpty() ? Code : Name;
	
	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	private int _folderId;

	public int FolderId
	{
		get => _folderId;
		set
		{
			if (_folderId == value)
			{
				return;
			}

			// SecurityKey and Folder are both computed from FolderId, so they are notified before
			// FolderId itself.
			_folderId = value;
			NotifyOfPropertyChange(nameof(SecurityKey));
			NotifyOfPropertyChange(nameof(Folder));
			NotifyOfPropertyChange(nameof(FolderId));
		}
	}

	[JsonIgnore]
	public ListFolder Folder => GetListObject<ListFolder>(FolderId);

	#region SystemUser

	/// <summary>
	/// Any negative Id marks a system user; zero and positive ids do not.
	/// </summary>
	[JsonIgnore]
	public bool SystemUser => Id < 0;

	#endregion


	/// <summary>
	/// CreatedBy is turned into a key the same way DomainKey is built from Code, so a match needs
	/// CreatedBy to hold a user's Code. Without a match, or when that user's Name is null, the raw
	/// CreatedBy text is returned.
	/// </summary>
	[JsonIgnore]
	public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(
		CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;


	[JsonIgnore]
	public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(
		CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

	#region Adress, Contact

	private string _address1;
	public string Address1
	{
		get => _address1;
		set
		{
			if (string.Equals(_address1, value, StringComparison.Ordinal))
			{
				return;
			}
			_address1 = value;
			NotifyOfPropertyChange(nameof(Address1));
		}
	}

	private string _address2;
	public string Address2
	{
		get => _address2;
		set
		{
			if (string.Equals(_address2, value, StringComparison.Ordinal))
			{
				return;
			}
			_address2 = value;
			NotifyOfPropertyChange(nameof(Address2));
		}
	}

	private string _address3;
	public string Address3
	{
		get => _address3;
		set
		{
			if (string.Equals(_address3, value, StringComparison.Ordinal))
			{
				return;
			}
			_address3 = value;
			NotifyOfPropertyChange(nameof(Address3));
		}
	}

	private string _address4;
	public string Address4
	{
		get => _address4;
		set
		{
			if (string.Equals(_address4, value, StringComparison.Ordinal))
			{
				return;
			}
			_address4 = value;
			NotifyOfPropertyChange(nameof(Address4));
		}
	}

	/// <summary>
	/// Computed by SupplierHelper on each read; none of the address or city setters notify
	/// FullAddress.
	/// </summary>
	[JsonIgnore]
	public string FullAddress => SupplierHelper.FullAddress(this);

	private string _city;
	public string City
	{
		get => _city;
		set
		{
			if (string.Equals(_city, value, StringComparison.Ordinal))
			{
				return;
			}
			_city = value;
			NotifyOfPropertyChange(nameof(City));
		}
	}

	private string _state;
	public string State
	{
		get => _state;
		set
		{
			if (string.Equals(_state, value, StringComparison.Ordinal))
			{
				return;
			}
			_state = value;
			NotifyOfPropertyChange(nameof(State));
		}
	}

	private string _country;
	public string Country
	{
		get => _country;
		set
		{
			if (string.Equals(_country, value, StringComparison.Ordinal))
			{
				return;
			}
			_country = value;
			NotifyOfPropertyChange(nameof(Country));
		}
	}

	private string _zipCode;
	public string ZipCode
	{
		get => _zipCode;
		set
		{
			if (string.Equals(_zipCode, value, StringComparison.Ordinal))
			{
				return;
			}
			_zipCode = value;
			NotifyOfPropertyChange(nameof(ZipCode));
		}
	}

	private string _phoneNumber;
	public string PhoneNumber
	{
		get => _phoneNumber;
		set
		{
			if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
			{
				return;
			}
			_phoneNumber = value;
			NotifyOfPropertyChange(nameof(PhoneNumber));
		}
	}

	private string _mobilePhoneNumber;
	public string MobilePhoneNumber
	{
		get => _mobilePhoneNumber;
		set
		{
			if (string.Equals(_mobilePhoneNumber, value, StringComparison.Ordinal))
			{
				return;
			}
			_mobilePhoneNumber = value;
			NotifyOfPropertyChange(nameof(MobilePhoneNumber));
		}
	}

	private string _email;
	public string Email
	{
		get => _email;
		set
		{
			if (string.Equals(_email, value, StringComparison.Ordinal))
			{
				return;
			}
			_email = value;
			NotifyOfPropertyChange(nameof(Email));
		}
	}

	private string _website;
	public string Website
	{
		get => _website;
		set
		{
			if (string.Equals(_website, value, StringComparison.Ordinal))
			{
				return;
			}
			_website = value;
			NotifyOfPropertyChange(nameof(Website));
		}
	}

	private string _representativeName;
	public string RepresentativeName
	{
		get => _representativeName;
		set
		{
			if (string.Equals(_representativeName, value, StringComparison.Ordinal))
			{
				return;
			}
			_representativeName = value;
			NotifyOfPropertyChange(nameof(RepresentativeName));
		}
	}

	private string _representativeEmail;
	public string RepresentativeEmail
	{
		get => _representativeEmail;
		set
		{
			if (string.Equals(_representativeEmail, value, StringComparison.Ordinal))
			{
				return;
			}
			_representativeEmail = value;
			NotifyOfPropertyChange(nameof(RepresentativeEmail));
		}
	}

	private string _representativePhoneNumber;
	public string RepresentativePhoneNumber
	{
		get => _representativePhoneNumber;
		set
		{
			if (string.Equals(_representativePhoneNumber, value, StringComparison.Ordinal))
			{
				return;
			}
			_representativePhoneNumber = value;
			NotifyOfPropertyChange(nameof(RepresentativePhoneNumber));
		}
	}

	#endregion

	/// <summary>
	/// The backing field is named _status while the property is StatusName; setting it also
	/// notifies the parsed Status.
	/// </summary>
	private string _status;
	public string StatusName
	{
		get => _status;
		set
		{
			if (string.Equals(_status, value, StringComparison.Ordinal))
			{
				return;
			}
			_status = value;
			NotifyOfPropertyChange(nameof(Status));
			NotifyOfPropertyChange(nameof(StatusName));
		}
	}

	/// <summary>
	/// Parsed on every read by UserStatus.GetByName; what null or an unknown name yields is decided
	/// there.
	/// </summary>
	[JsonIgnore]
	public UserStatus Status => UserStatus.GetByName(StatusName);
}
