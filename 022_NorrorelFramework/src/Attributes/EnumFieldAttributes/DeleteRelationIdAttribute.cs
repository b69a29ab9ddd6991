/*
 * Field attribute holding three names, each fixed at construction: a source type, a target type
 * and the referencing field, all plain strings that are not checked here.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class DeleteRelationIdAttribute : Attribute
{
    public string SourceTypeName { get; }
    public string TargetTypeName { get; }
    public string ReferencedByFieldName { get; }

    public DeleteRelationIdAttribute(
        string sourceTypeName,
        string targetTypeName,
        string referencedByFieldName)
    {
        SourceTypeName = sourceTypeName;
        TargetTypeName = targetTypeName;
        ReferencedByFieldName = referencedByFieldName;
    }
}
