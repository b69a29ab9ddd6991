/*
 * Holds the list-level entry for a SyncConfiguration, with a domain key from Code and a security
 * key from FolderId. Its sub-type is stored as a name string, and the matching
 * NorrorelDomainSubType is looked up from that name on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Dtos;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects.SyncTenants;

/// <summary>
/// Object with list properties of <see cref="SyncConfiguration"/>
/// </summary>
public sealed class ListSyncConfiguration : ListObjectWithCodeDescFolder<SyncConfiguration>, IHasDomainSubType<BestmixSyncConfigurationSubType>
{
    private string _bestmixSyncConfigurationSubType;

    [JsonIgnore] public override string DomainKey => CreateDomainKey(Code);

    [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId);

    public string DomainSubTypeName
    {
        get => _bestmixSyncConfigurationSubType;
        set
        {
            // The ordinal check is case-sensitive. Only a real change stores the name and then
            // notifies both DomainSubType, which is derived from the name, and the name itself.
            if (string.Equals(_bestmixSyncConfigurationSubType, value, StringComparison.Ordinal)) return;
            _bestmixSyncConfigurationSubType = value;
            NotifyOfPropertyChange(nameof(DomainSubType));
            NotifyOfPropertyChange(nameof(DomainSubTypeName));
        }
    }

    [JsonIgnore] public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
}
