/*
 * Tags grid field keys with the domain types they apply to and filters keys by those tags.
 * Initialize fills DomainTypes from the field's GridFieldSetting attributes. IsForDomainType tests
 * one domain type against that set, and the two protected filters apply it to each key GetAll
 * returns. DomainTypes stays null until Initialize runs.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys;

public class BestmixGridFieldKey : NorrorelGridFieldKey
{
    private const string GeneralKey = "General";

    public HashSet<string> DomainTypes;

    public bool IsForDomainType(NorrorelDomainType domainType)
    {
        // Matches by domainType.Name, and a key holding General matches every domain type.
        return DomainTypes.Contains(domainType.Name) || DomainTypes.Contains(GeneralKey);
    }

    protected static List<TKeyEnum> GetAllForDomainType<TKeyEnum>(NorrorelDomainType domainType) where TKeyEnum : BestmixGridFieldKey
    {
        List<TKeyEnum> items = new List<TKeyEnum>();

        foreach (TKeyEnum item in GetAll<TKeyEnum>())
        {
            if (item.IsForDomainType(domainType))
            {
                items.Add(item);
            }
        }

        return items;
    }

    protected static List<TKeyEnum> GetAllForDomainTypes<TKeyEnum>(params NorrorelDomainType[] domainTypes) where TKeyEnum : BestmixGridFieldKey
    {
        List<TKeyEnum> items = new List<TKeyEnum>();

        foreach (TKeyEnum item in GetAll<TKeyEnum>())
        {
            // An empty domainTypes array yields an empty list, since Any is false on no elements.
            if (domainTypes.Any(item.IsForDomainType))
            {
                items.Add(item);
            }
        }

        return items;
    }

    public override void Initialize(FieldInfo field)
    {
        base.Initialize(field);

        List<Attributes.GridFieldSettingAttribute> settings = field.GetCustomAttributes<Attributes.GridFieldSettingAttribute>().ToList();

        DomainTypes = new HashSet<string>();
        foreach (Attributes.GridFieldSettingAttribute setting in settings)
        {
            DomainTypes.Add(setting.DomainTypeName);
        }

        // With no attribute the set would stay empty, so General is added. Two identical tags
        // collapse to one entry.
        if (!DomainTypes.Any())
        {
            DomainTypes.Add(GeneralKey);
        }
    }
};
