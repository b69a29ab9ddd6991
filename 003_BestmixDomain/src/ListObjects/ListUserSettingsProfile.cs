/*
 * Profile list object with code, description and folder, keyed by Code and secured by FolderId,
 * with a Public flag that notifies only when it actually changes.
 */
using Newtonsoft.Json;
namespace Bestmix.Domain.ListObjects;

public sealed class ListUserSettingsProfile: ListObjectWithCodeDescFolder<DomainObjects.UserSettingsProfile>
{
	private bool _public;

	public bool Public
	{
		get => _public;
		set
		{
			if (_public == value)
			{
				return;
			}
			_public = value;
			NotifyOfPropertyChange(nameof(Public));
		}
	}

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);
}
