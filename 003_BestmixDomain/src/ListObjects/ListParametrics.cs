/*
 * Represents a parametrics entry as a list object. Its domain key combines Code, template id,
 * template domain type name and parametrics type name, and it uses the shared no-security key
 * constant. Each key part's setter ignores unchanged values (ordinal comparison for strings) and,
 * on change, notifies DomainKey along with the properties derived from that part. The template
 * domain type, typed id and parametrics type are all resolved from the stored values on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;
using static Norrorel.Framework.Constants;

namespace Bestmix.Domain.ListObjects
{
  public sealed class ListParametrics : ListObjectWithCodeDesc<Parametrics>
  {
    /// <summary>
    /// Entries with the same Code still get distinct keys when their template or parametrics type
    /// differs.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey
    {
      get => CreateDomainKey(Code, TemplateId, TemplateDomainTypeName, ParametricsTypeName);
    }

    [JsonIgnore]
    public override string SecurityKey => SECURITYKEYNONE;

    /// <summary>
    /// TemplateTypedId combines this id with TemplateDomainTypeName, so both setters notify it.
    /// </summary>
    public int TemplateId
    {
      get => _templateId;
      set
      {
        if (_templateId == value) return;
        _templateId = value;
        NotifyOfPropertyChange(nameof(DomainKey));
        NotifyOfPropertyChange(nameof(TemplateTypedId));
        NotifyOfPropertyChange(nameof(TemplateId));
      }
    }

    public string TemplateDomainTypeName
    {
      get => _templateDomainTypeName;
      set
      {
        if (string.Equals(_templateDomainTypeName, value, StringComparison.Ordinal)) return;
        _templateDomainTypeName = value;
        NotifyOfPropertyChange(nameof(DomainKey));
        NotifyOfPropertyChange(nameof(TemplateDomainType));
        NotifyOfPropertyChange(nameof(TemplateTypedId));
        NotifyOfPropertyChange(nameof(TemplateDomainTypeName));
      }
    }

    [JsonIgnore]
    public NorrorelDomainType TemplateDomainType
    {
      get => NorrorelDomainType.GetByName(TemplateDomainTypeName);
    }

    [JsonIgnore]
    public NorrorelTypedId TemplateTypedId
    {
      get => NorrorelTypedId.Create(TemplateDomainTypeName, TemplateId);
    }

    public string ParametricsTypeName
    {
      get => _parametricsTypeName;
      set
      {
        if (string.Equals(_parametricsTypeName, value, StringComparison.Ordinal)) return;
        _parametricsTypeName = value;
        NotifyOfPropertyChange(nameof(DomainKey));
        NotifyOfPropertyChange(nameof(ParametricsType));
        NotifyOfPropertyChange(nameof(ParametricsTypeName));
      }
    }

    /// <summary>
    /// Resolved from ParametricsTypeName on each read and kept out of JSON. The FieldToken
    /// attribute supplies its field label token.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [Norrorel.Framework.Attributes.FieldToken("Field_Type")]
    public BestmixParametricsType ParametricsType
    {
      get => BestmixParametricsType.GetByName(ParametricsTypeName);
    }

    private int _templateId;
    private string _templateDomainTypeName;
    private string _parametricsTypeName;
  }
}
