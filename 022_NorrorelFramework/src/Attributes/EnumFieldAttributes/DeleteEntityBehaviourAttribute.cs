/*
 * Holds one flag, false unless passed in, for allowing deletion of entity references inside
 * private entities.
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class DeleteEntityBehaviourAttribute : Attribute
{
    public bool AllowDeleteEntityReferenceInPrivateEntities { get; set; } = false;
    
    public DeleteEntityBehaviourAttribute(bool allowDeleteEntityReferenceInPrivateEntities = false)
    {
        AllowDeleteEntityReferenceInPrivateEntities = allowDeleteEntityReferenceInPrivateEntities;
    }
}
