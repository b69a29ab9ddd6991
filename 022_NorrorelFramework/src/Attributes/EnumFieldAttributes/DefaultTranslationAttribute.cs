/*
 * Two field attributes of the same shape give default singular and plural texts for a marked
 * member, each with an optional tooltip and remark.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DefaultTranslationAttribute : Attribute
{
    public string DefaultValue { get; }
    public string? DefaultTooltip { get; }
    /// <summary>
    /// Unlike the value and tooltip, Remark stays writable, so it can also be set as a named
    /// attribute argument.
    /// </summary>
    public string? Remark { get; set; }

    public DefaultTranslationAttribute(
        string defaultValue,
        string? defaultTooltip = null,
        string? remark = null)
    {
        DefaultValue = defaultValue;
        DefaultTooltip = defaultTooltip;
        Remark = remark;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class DefaultTranslationPluralAttribute : Attribute
{
    public string DefaultValue { get; }
    public string? DefaultTooltip { get; }
    public string? Remark { get; set; }

    public DefaultTranslationPluralAttribute(
        string defaultValue,
        string? defaultTooltip = null,
        string? remark = null)
    {
        DefaultValue = defaultValue;
        DefaultTooltip = defaultTooltip;
        Remark = remark;
    }
}
