/*
 * Stores one user's setting as a list object keyed only by the owning user's id. DomainKey and
 * DisplayValue both derive from UserId, so changing UserId notifies all three.
 */
using Newtonsoft.Json;
using Norrorel.Framework.ListObjects;
namespace Bestmix.Domain.ListObjects;

public class ListUserSetting: ListObject<DomainObjects.UserSetting>
{
	private int _userId;
	public int UserId
	{
		get => _userId;
		set
		{
			if (_userId == value)
			{
				return;
			}
			_userId = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(DisplayValue));
			NotifyOfPropertyChange(nameof(UserId));
		}
	}

	public override string DisplayValue => DomainKey;

	public override string DomainKey => CreateDomainKey(UserId);

	/// <summary>
	/// The framework's no-security-key constant is used instead of a folder-based key.
	/// </summary>
	[JsonIgnore]
	public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;
	
	/// <summary>
	/// Creator and modifier names resolve through ListUser lookups, falling back to the raw stored
	/// text.
	/// </summary>
	[JsonIgnore]
	public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(
		CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

	[JsonIgnore]
	public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(
		CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
}
