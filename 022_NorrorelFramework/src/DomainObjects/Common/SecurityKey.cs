/*
 * Builds a string key from the values of an entity's security properties, plus the UserId when the
 * entity implements IHasIsPrivate. The constructors read the field list from either the meta
 * model's class info or SecurityPropertyAttribute markers, order it by sequence, and store the
 * stringified values in a read-only dictionary. ToString and the implicit string conversion then
 * join those values into the key text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using static Norrorel.Framework.Constants;
using System.Collections.ObjectModel;

namespace Norrorel.Framework.DomainObjects.Common
{
  public class SecurityKey
  {
    public Type Type { get; set; }

    public ReadOnlyDictionary<string, string> PropertyValues { get; set; }

    public SecurityKey()
    {

    }

    public SecurityKey(object entity)
    {
      Ensure.NotNull(entity, $@"{nameof(entity)} != null");

      // Dictionary.Add throws on a repeated key, so security field names must be unique and must
      // not be UserId, which is added afterwards.
      var dict = new Dictionary<string, string>();
      //If the entity is an IDomainObject, we can use NorrorelMetaModel to get the security fields sorted by SecurityKeySequence.
      if (entity is IDomainObject && NorrorelMetaModel.GetClassInfo(entity.GetType()) != null)
      {
        foreach (var c in NorrorelMetaModel.GetClassInfo(entity.GetType()).GetSecurityProperties().OrderBy(x => x.SecurityKeySequence))
        {
          dict.Add(c.FieldName, c.FieldPropInfo.GetValue(entity)?.ToString());
        }
      }
      //If the entity is not an IDomainObject, we fall back to using attributes to find security fields sorted by SecurityPropertyAttribute.Sequence.
      else
      {
        // Single requires each matched property to carry exactly one SecurityPropertyAttribute;
        // null property values are kept as null entries.
        foreach (var c in entity.GetType().GetPropertiesWithAttribute<SecurityPropertyAttribute>().OrderBy(x => x.Value.Single().Sequence))
        {
          dict.Add(c.Key, entity.GetPropertyValue(c.Key)?.ToString());
        }
      }
      Type = entity.GetType();

      //Add UserId. If IsPrivate is false, UserId should be empty.
      if (entity is IHasIsPrivate hasIsPrivate)
      {
        dict.Add("UserId", hasIsPrivate.UserId?.ToString() ?? "");
      }

      PropertyValues = new ReadOnlyDictionary<string, string>(dict);
    }

    /// <summary>
    /// Takes the field list from domainType but reads the values from entity by property name, and
    /// records domainType as Type rather than the entity's runtime type.
    /// </summary>
    public SecurityKey(object entity, Type domainType)
    {
      Ensure.NotNull(entity, $@"{nameof(entity)} != null");

      var dict = new Dictionary<string, string>();
      foreach (var c in domainType.GetPropertiesWithAttribute<SecurityPropertyAttribute>().OrderBy(x => x.Value.Single().Sequence))
      {
        dict.Add(c.Key, entity.GetPropertyValue(c.Key)?.ToString());
      }
      Type = domainType;

      //Add UserId. If IsPrivate is false, UserId should be empty.
      if (entity is IHasIsPrivate hasIsPrivate)
      {
        dict.Add("UserId", hasIsPrivate.UserId?.ToString() ?? "");
      }

      PropertyValues = new ReadOnlyDictionary<string, string>(dict);
    }

    public IEnumerable<string> FieldNames => PropertyValues?.Keys;

    public bool ContainsField(string fieldname)
    {
      if (string.IsNullOrEmpty(fieldname))
      {
        return false;
      }
      return PropertyValues.ContainsKey(fieldname);
    }

    public override string ToString()
    {
      // With no fields at all the result is SECURITYKEYNONE; otherwise only the values, not the
      // field names, are joined after SECURITYKEYPREFIX, and null values join as empty text.
      if (PropertyValues.Count == 0)
      {
        return SECURITYKEYNONE;
      }
      return SECURITYKEYPREFIX + string.Join(SECURITYKEYSEPARATOR, PropertyValues.Select(x => x.Value));
    }

    public static implicit operator string(SecurityKey dk)
    {
      return dk?.ToString();
    }
  }
}
