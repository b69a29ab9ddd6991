/*
 * Links a working copy, by its id, to one domain object identified by object id and domain type
 * name, and carries a changes flag. Each setter returns early when the value is equal, so
 * assignments that change nothing raise no property change notification. DomainType and DomainKey
 * are left out of JSON and recomputed from the stored fields whenever they are read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Norrorel.Framework.WorkingCopies;

public class SubWorkingCopy : OverwritableObject, IHasDomainKey, IHasDomainType, IMetaModelObject
{
    int _domainObjectId;

    string _domainTypeName;

    int _workingCopyId;

    bool _hasChanges;

    public int DomainObjectId
    {
        get => this._domainObjectId;
        set
        {
            if (this._domainObjectId == value)
            {
                return;
            }

            this._domainObjectId = value;
            // DomainKey is built from this id, so listeners are also told that it changed.
            this.NotifyOfPropertyChange(nameof(this.DomainKey));
            this.NotifyOfPropertyChange(nameof(this.DomainObjectId));
        }
    }

    public string DomainTypeName
    {
        get => this._domainTypeName;
        set
        {
            // Ordinal comparison, so names differing only in letter case count as a change and
            // notify.
            if (String.Equals(this._domainTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            this._domainTypeName = value;
            // DomainType is looked up from this name, so it is also announced as changed.
            this.NotifyOfPropertyChange(nameof(this.DomainType));
            this.NotifyOfPropertyChange(nameof(this.DomainTypeName));
        }
    }

    public int WorkingCopyId
    {
        get => _workingCopyId;
        set
        {
            if (_workingCopyId == value)
            {
                return;
            }

            _workingCopyId = value;
            NotifyOfPropertyChange("WorkingCopyId");
        }
    }

    public bool HasChanges
    {
        get => _hasChanges;
        set
        {
            if (_hasChanges == value)
            {
                return;
            }

            _hasChanges = value;
            NotifyOfPropertyChange("HasChanges");
        }
    }

    [JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    [JsonIgnore]
    public String DomainKey => CreateDomainKey(DomainObjectId);
}
