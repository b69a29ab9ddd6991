/*
 * Marker attribute with no data and no AttributeUsage, so it may go on any target, once per
 * member.
 */
using System;

namespace Norrorel.Framework.Attributes
{
    public class RowModelIgnoreAttribute : Attribute
    {

    }
}
