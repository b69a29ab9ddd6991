/*
 * Defines a domain record holding sync settings: a sub type name, exclusion and filter
 * collections, and a flag for syncing only modified data. Its domain key comes from Code and its
 * security key from FolderId, and both are left out of JSON because they are derived. Each mapped
 * setter returns early when the value is unchanged. Otherwise it stores the value and raises
 * change notifications, so listeners hear only of real changes.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.SyncTenants;

public sealed class SyncConfiguration : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixSyncConfigurationSubType>
{
    private ExclusionCollection _exclusions;
    private FilterCollection _filters;
    private bool _syncModifiedOnly;
    private string _domainSubTypeName;

    /// <summary>
    /// Both collections start non-null, so a new configuration can be filled in without null
    /// checks.
    /// </summary>
    public SyncConfiguration()
    {
        Exclusions = new ExclusionCollection();
        Filters = new FilterCollection();
    }

    #region Domain key methods

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId);

    #endregion

    #region Mapped properties

    [DatabaseField]
    [RequiredField]
    [ProtectedField]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [FieldToken("Field_Type")]
    [EnumNameField("DomainSubType")]
    public string DomainSubTypeName
    {
        get => _domainSubTypeName;
        set
        {
            // The ordinal comparison makes a case-only edit count as a change. DomainSubType is
            // notified too, since it is computed from this name.
            if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                return;
            _domainSubTypeName = value;
            NotifyOfPropertyChange("DomainSubType");
            NotifyOfPropertyChange("DomainSubTypeName");
        }
    }

    [JsonIgnore]
    [OverviewField(10)]
    [FieldToken("Field_Type")]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    [DatabaseField]
    [RefMapIgnore]
    public ExclusionCollection Exclusions
    {
        get => _exclusions;
        set
        {
            // Equals decides whether the incoming collection counts as the current one. If it
            // does, nothing is stored and no notification is raised.
            if (Equals(_exclusions, value))
                return;
            _exclusions = value;
            NotifyOfPropertyChange("Exclusions");
        }
    }

    [DatabaseField]
    [RefMapIgnore]
    public FilterCollection Filters
    {
        get => _filters;
        set
        {
            if (Equals(_filters, value))
                return;
            _filters = value;
            NotifyOfPropertyChange("Filters");
        }
    }

    [DatabaseField]
    public bool SyncModifiedOnly
    {
        get => _syncModifiedOnly;
        set
        {
            if (_syncModifiedOnly == value)
                return;
            _syncModifiedOnly = value;
            NotifyOfPropertyChange("SyncModifiedOnly");
        }
    }

    #endregion
}
