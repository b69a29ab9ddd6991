/*
 * Holds the parent domain object type and the name of its blob value collection property, both set
 * by the constructor and left writable afterwards.
 */
namespace Norrorel.Framework.Attributes.BlobAttributes;

public class BlobViewEntityAttribute : Attribute
{
    public Type ParentDomainObjectType { get; set; }
    public string BlobValueCollectionPropertyName { get; set; }

    public BlobViewEntityAttribute(Type parentDomainObjectType, string blobValueCollectionPropertyName)
    {
        ParentDomainObjectType = parentDomainObjectType;
        BlobValueCollectionPropertyName = blobValueCollectionPropertyName;
    }
}
