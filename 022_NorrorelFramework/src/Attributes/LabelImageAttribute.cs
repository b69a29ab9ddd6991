/*
 * Property attribute holding one string, ImageField, set by the constructor, stored as passed and
 * changeable afterwards.
 */
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LabelImageAttribute : Attribute
    {
        #region Properties

        public string ImageField { get; set; }

        #endregion Properties

        #region Constructors

        public LabelImageAttribute(string imageField)
        {
            ImageField = imageField;
        }

        #endregion Constructors
    }
}
