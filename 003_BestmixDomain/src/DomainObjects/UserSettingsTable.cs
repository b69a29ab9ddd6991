/*
 * Describes a table of user settings identified by Code and secured by FolderId. Its sub type name
 * is resolved through BestmixUserSettingsTableType.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class UserSettingsTable : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixUserSettingsTableType>
{
    private string _domainSubTypeName;

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId);

    [DatabaseField]
    [RequiredField]
    [EnumNameField("DomainSubType")]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    public string DomainSubTypeName
    {
        get => _domainSubTypeName;
        set
        {
            // The ordinal comparison makes case-only edits count as changes. DomainSubType is
            // notified as well, since it is derived from this name.
            if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                return;
            _domainSubTypeName = value;
            NotifyOfPropertyChange("DomainSubType");
            NotifyOfPropertyChange("DomainSubTypeName");
        }
    }

    [JsonIgnore]
    public NorrorelDomainSubType DomainSubType => BestmixUserSettingsTableType.GetByName(DomainSubTypeName);
}
