/*
 * References a domain object by its domain type name and id and resolves it to a list object on
 * demand. DomainTypeName and Id are the only stored fields and together form the domain key;
 * DomainType, ListObject, Code, EquationCode and DomainKey are recomputed from them on each read
 * and excluded from JSON.
 */
#region

using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.Dtos
{
  public class UsedEntity
    : OverwritableObjectWithListObjects, IHasDomainType, IMetaModelObject, IHasDomainKey
  {
    private int _id;
    private string _domainTypeName;

    [DomainKeyField(2)]
    public int Id
    {
      get { return _id; }
      set
      {
        if (_id == value) return;
        _id = value;

        // Every property derived from Id is notified here, since none of them has a setter that
        // could raise it.
        NotifyOfPropertyChange(() => ListObject);
        NotifyOfPropertyChange(() => Code);
        NotifyOfPropertyChange(() => EquationCode);
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => Id);
      }
    }

    [EnumNameField("DomainType")]
    [DomainKeyField(1)]
    public string DomainTypeName
    {
      get { return _domainTypeName; }
      set
      {
        // Ordinal comparison, so a change in letter case alone counts as a new type name and
        // triggers all notifications.
        if (string.Equals(_domainTypeName, value, StringComparison.Ordinal)) return;
        _domainTypeName = value;

        NotifyOfPropertyChange(() => DomainType);
        NotifyOfPropertyChange(() => ListObject);
        NotifyOfPropertyChange(() => Code);
        NotifyOfPropertyChange(() => EquationCode);
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => DomainTypeName);
      }
    }

    [JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    [JsonIgnore]
    public IListObject ListObject => GetListObject(DomainType.ListObjectType, Id);

    [JsonIgnore]
    public string Code
    {
      get
      {
        // List users report an empty code rather than null, while any other list object lacking
        // IListObjectWithCodeDesc yields null.
        if (ListObject is ListUser) return string.Empty;
        var listObjectWithDesc = ListObject as IListObjectWithCodeDesc;
        return listObjectWithDesc?.Code;
      }
    }

    [JsonIgnore]
    public string EquationCode
    {
      get
      {
        var hasEquationCode = ListObject as IHasEquationCode;
        return hasEquationCode?.EquationCode;
      }
    }

    [JsonIgnore]
    public string DomainKey => CreateDomainKey(DomainTypeName, Id);
  }
}
