/*
 * Argument-free marker, limited to fields, that carries no values.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class IsParameterDataTypeAttribute : Attribute { }
