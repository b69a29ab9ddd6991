/*
 * Field attribute tying the marked member to one ExceptionCodeType value, fixed at construction.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class ExceptionCodeTypeAttribute : Attribute
{
    public ExceptionCodeType ExceptioncodeType { get;}

    public ExceptionCodeTypeAttribute(ExceptionCodeType exceptioncodeType)
    {
        ExceptioncodeType = exceptioncodeType;
    }
}
