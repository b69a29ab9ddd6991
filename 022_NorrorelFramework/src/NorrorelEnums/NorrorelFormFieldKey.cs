/*
 * Enum for form field keys that carries a translation token and, once Initialize has run with its
 * declaring field, that field's RepresentsProperty attribute.
 */
using System.Collections.Generic;
using System.Reflection;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelFormFieldKey : NorrorelEnum, IHasTranslateToken
{
    public NorrorelTranslateToken TranslateToken { get; set; }

    public static NorrorelFormFieldKey GetByName(string name)
    {
        return GetByName<NorrorelFormFieldKey>(name);
    }

    public static List<NorrorelFormFieldKey> GetAll()
    {
        return GetAll<NorrorelFormFieldKey>();
    }

    public RepresentsPropertyAttribute RepresentsProperty { get; set; }

    public override void Initialize(FieldInfo field)
    {
        base.Initialize(field);
        // The attribute is read from the FieldInfo passed in, not from this class.
        RepresentsProperty = field.GetAttribute<RepresentsPropertyAttribute>(true);
    }
}
