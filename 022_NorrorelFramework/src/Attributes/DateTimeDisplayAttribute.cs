/*
 * Property attribute carrying one flag, DisplayFullDateTime, set by the constructor and still
 * settable afterwards.
 */
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DateTimeDisplayAttribute : Attribute
    {
        public bool DisplayFullDateTime { get; set; }

        public DateTimeDisplayAttribute(bool displayFullDateTime)
        {
            DisplayFullDateTime = displayFullDateTime;
        }
    }
}
