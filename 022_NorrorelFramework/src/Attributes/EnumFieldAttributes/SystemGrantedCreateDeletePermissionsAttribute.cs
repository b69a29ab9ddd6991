/*
 * Argument-free marker, limited to fields, that carries no data.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class SystemGrantedCreateDeletePermissionsAttribute : Attribute { }
