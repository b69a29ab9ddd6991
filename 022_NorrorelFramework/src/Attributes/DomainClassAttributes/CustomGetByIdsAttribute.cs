/*
 * Class attribute holding one read-only string, GetEntitiesByIdFunctionName, stored exactly as
 * passed with no check, null included.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainClassAttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomGetByIdsAttribute : Attribute
    {
        public CustomGetByIdsAttribute(string getEntitiesByIdFunctionName)
        {
            GetEntitiesByIdFunctionName = getEntitiesByIdFunctionName;
        }

        public string GetEntitiesByIdFunctionName { get; }
    }
}
