/*
 * Marker limited to fields, with no arguments or values.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class NoWorkingCopyAttribute : Attribute { }
