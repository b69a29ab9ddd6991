/*
 * Settings table list object keyed by Code and secured by FolderId. It stores its subtype as a
 * name string and parses it into a NorrorelDomainSubType on every read.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
namespace Bestmix.Domain.ListObjects;

public class ListUserSettingsTable: ListObjectWithCodeDescFolder<DomainObjects.UserSettingsTable>, IHasDomainSubType<BestmixUserSettingsTableType>
{
	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);
    
	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	private string _domainSubType;

	public string DomainSubTypeName
	{
		get => _domainSubType;
		set
		{
			if (string.Equals(_domainSubType, value, StringComparison.Ordinal))
			{
				return;
			}
			_domainSubType = value;
			// DomainSubType is recomputed from this name, so it is notified as well.
			NotifyOfPropertyChange(nameof(DomainSubType));
			NotifyOfPropertyChange(nameof(DomainSubTypeName));
		}
	}

	[JsonIgnore]
	public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
}
