/*
 * Gathers the contracts of a full domain object: id, display value and token, overwriting, image,
 * audit fields, error info, domain key, field errors, meta-model, security key and related data.
 * On top of these it adds state flags, a Ts string, working copy data, the list of fields to save,
 * and conversions to a typed id, a list object and a clone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IDomainObject : IHasId, IHasDisplayValue, IHasDisplayToken, IOverwritable, IHasImage, IHasAuditUIFields,
    IHasAuditFields, INorrorelErrorInfo, IHasDomainKey, IHasFieldErrors, IMapsToDomainType, IMetaModelObject, IHasSecurityKey, IHasRelatedData
  {
    bool IsNew { get;}
    bool IsNotNew { get;}
    String Ts { get; set; }
    String DebugValue { get; }
    Boolean IsValid { get;}
    Boolean HasEntityError { get;}
    NorrorelTypedId GetTypedId();
    Boolean IsDummy { get; set; }
    [Browsable(false)]
    Int32 WorkingCopyId { get; set; }
    [Browsable(false)]
    Boolean HasWorkingCopy { get; }
    List<String> FieldsToSave { get; set; }
    IListObject ConvertToListObject();
    /// <summary>
    /// T must be a class that implements IDomainObject, so the clone comes back typed as the
    /// caller's concrete domain type.
    /// </summary>
    T CloneWithoutRelatedData<T>() where T : class, IDomainObject;
    void InitializeAllFields();
  }
}
