/*
 * Holds two field attributes: CustomImageAttribute is a bare marker, and ImageNameAttribute stores
 * an image name, with a null argument stored as "None".
 */
namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class CustomImageAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public class ImageNameAttribute : Attribute
{
    public string ImageName { get; }

    public ImageNameAttribute(string imageName)
    {
        ImageName = imageName ?? "None";
    }
}
