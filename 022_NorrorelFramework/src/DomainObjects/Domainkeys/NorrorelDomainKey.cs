/*
 * Represents the identifying key of a domain object as an ordered list of field-name and
 * string-value pairs together with the domain type. The constructors fill the list, sorted by
 * sequence, from the meta model's domain key fields, from DomainKeyFieldAttribute markers on a
 * type, or from a dictionary of values. The key can be rendered as text or turned into a
 * NorrorelFilter that joins its conditions with And. It is compared by value: Equals and
 * GetHashCode both use the type and the normalized values, ignoring case.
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

namespace Norrorel.Framework.DomainObjects.Domainkeys
{
  public class NorrorelDomainKey
  {
    public Type Type { get; set; }

    public record PropertyValue(string FieldName, string Value);

    public List<PropertyValue> PropertyValues { get; set; } = new List<PropertyValue>();

    public NorrorelDomainKey()
    {
    }

    public NorrorelDomainKey(object entity)
    {
      Ensure.NotNull(entity, $@"{nameof(entity)} != null");

      //If the entity is an IDomainObject, we can use NorrorelMetaModel to get the domain key fields sorted by DomainKeySequence.
      if (entity is IDomainObject && NorrorelMetaModel.GetClassInfo(entity.GetType()) != null)
      {
        foreach (var c in NorrorelMetaModel.GetClassInfo(entity.GetType()).GetDomainKeyFields().OrderBy(x => x.DomainKeySequence))
        {
          PropertyValues.Add(new PropertyValue(c.FieldName, c.FieldPropInfo.GetValue(entity)?.ToString()));
        }
      }
      //If the entity is not an IDomainObject, we fall back to using attributes to find domain key fields sorted by DomainKeyFieldAttribute.Sequence.
      else
      {
        foreach (var c in entity.GetType().GetPropertiesWithAttribute<DomainKeyFieldAttribute>().OrderBy(x => x.Value.Single().Sequence))
        {
          PropertyValues.Add(new PropertyValue(c.Key, entity.GetPropertyValue(c.Key)?.ToString()));
        }
      }
      Type = entity.GetType();
    }

    /// <summary>
    /// Uses domainType for both the field list and Type, while the values are looked up on entity
    /// by property name.
    /// </summary>
    public NorrorelDomainKey(object entity, Type domainType)
    {
      Ensure.NotNull(entity, $@"{nameof(entity)} != null");

      foreach (var c in domainType.GetPropertiesWithAttribute<DomainKeyFieldAttribute>().OrderBy(x => x.Value.Single().Sequence))
      {
        PropertyValues.Add(new PropertyValue(c.Key, entity.GetPropertyValue(c.Key)?.ToString()));
      }
      Type = domainType;
    }

    /// <summary>
    /// Each domain key field of domainType must be present in the dictionary, since the indexer
    /// throws KeyNotFoundException for a missing name; a null value stays null.
    /// </summary>
    public NorrorelDomainKey(Dictionary<string, object> propertyValuesByFieldName, Type domainType)
    {
      foreach (var c in domainType.GetPropertiesWithAttribute<DomainKeyFieldAttribute>().OrderBy(x => x.Value.Single().Sequence))
      {
        PropertyValues.Add(new PropertyValue(c.Key, propertyValuesByFieldName[c.Key]?.ToString()));
      }
      Type = domainType;
    }

    public IEnumerable<string> FieldNames => PropertyValues?.Select(x => x.FieldName);
    
    public override string ToString()
    {
      // For values A and B the result is DOMAINKEYPREFIX, then A, then DOMAINKEYSEPARATOR, then B;
      // null values join as empty text.
      return DOMAINKEYPREFIX + string.Join(DOMAINKEYSEPARATOR, PropertyValues.Select(x => x.Value));
    }

    public static implicit operator string(NorrorelDomainKey dk)
    {
      return dk?.ToString();
    }

    public string ToDynamicLinqString()
    {
      return ToNorrorelFilter().ToDynamicLinqString();
    }

    /// <summary>
    /// Returns an Norrorel filter for these domain key fields, not table.domainkeyField, just domainkeyField.
    /// </summary>
    /// <returns></returns>
    public INorrorelFilter ToNorrorelFilter()
    {
      // Builds a NorrorelFilter<Type> through reflection, so Type must be set; each field adds an
      // And condition, which is IsNull for a null value and Equals otherwise.
      var norrorelFilter = (INorrorelFilter)Activator.CreateInstance(typeof(NorrorelFilter<>).MakeGenericType(Type));
      foreach (var c in PropertyValues)
      {
        if (c.Value == null)
          norrorelFilter.AddFilterField(NorrorelBooleanOperator.And, c.FieldName, NorrorelFilterOperator.IsNull, null, NorrorelFilterFieldParenthesisMode.None);
        else
          norrorelFilter.AddFilterField(NorrorelBooleanOperator.And, c.FieldName, NorrorelFilterOperator.Equals, c.Value, NorrorelFilterFieldParenthesisMode.None);
      }

      return norrorelFilter;
    }

    public override bool Equals(object obj)
    {
      if (obj is not NorrorelDomainKey instk)
      {
        return false;
      }
      else
      {
        if (Type != instk.Type)
        {
          return false;
        }
        // Values are compared position by position and field names are not compared, so both keys
        // rely on the same sequence ordering of their fields.
        if (PropertyValues.Count != instk.PropertyValues.Count)
        {
          return false;
        }
        for (int i = 0; i < PropertyValues.Count; i++)
        {
          if(!string.Equals(PropertyValues[i].Value.NormalizeDomainKeyForIgnoreCaseComparison(), instk.PropertyValues[i].Value.NormalizeDomainKeyForIgnoreCaseComparison(), StringComparison.InvariantCultureIgnoreCase))
          {
            return false;
          }
        }

        return true;
      }
    }

    public static bool operator ==(NorrorelDomainKey a, NorrorelDomainKey b)
    {
      // The static object.Equals handles null on either side before calling the override, so two
      // null keys are equal, while a null key and a non-null key are not.
      return Equals(a, b);
    }

    public static bool operator !=(NorrorelDomainKey a, NorrorelDomainKey b)
    {
      return !(a == b);
    }

    public override int GetHashCode()
    {
      var hash = new HashCode();
      hash.Add(Type);
      foreach (var c in PropertyValues)
      {
        // A null normalized value hashes as empty text. The comparer uses the same invariant,
        // case-insensitive rule as Equals, so equal keys get equal hashes.
        hash.Add(StringComparer.InvariantCultureIgnoreCase.GetHashCode(c.Value.NormalizeDomainKeyForIgnoreCaseComparison() ?? string.Empty));
      }
      return hash.ToHashCode();
    }
  }
}
