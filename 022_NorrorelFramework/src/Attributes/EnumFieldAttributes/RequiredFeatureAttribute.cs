/*
 * Repeatable field attribute listing feature names with an entity permission, which stays None
 * unless the second constructor sets it.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class RequiredFeatureAttribute : Attribute
{
    public List<string>? FeatureNames { get; set; }
    public EntityPermission RequiredPermission { get; set; }

    public RequiredFeatureAttribute(params string[]? featureNames)
    {
        FeatureNames = featureNames?.ToList();
        RequiredPermission = EntityPermission.None;
    }

    public RequiredFeatureAttribute(EntityPermission requiredPermission, params string[]? featureNames)
    {
        RequiredPermission = requiredPermission;
        FeatureNames = featureNames?.ToList();
    }

    /// <summary>
    /// Writing the attribute with no arguments picks this constructor and gives an empty list;
    /// passing an explicit null array to the others leaves FeatureNames null.
    /// </summary>
    public RequiredFeatureAttribute()
    {
        FeatureNames = new List<string>();
        RequiredPermission = EntityPermission.None;
    }
}
