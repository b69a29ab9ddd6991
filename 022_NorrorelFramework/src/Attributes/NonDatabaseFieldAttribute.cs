/*
 * Marker attribute with no data, allowed on properties only.
 */
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NonDatabaseFieldAttribute : Attribute
    {
    }
}
