/*
 * Class attribute that can be repeated, each use naming one target type; ReverseMap is false
 * unless set as a named argument.
 */
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MapsToAttribute : Attribute
    {
        #region Constructors

        public MapsToAttribute(Type targetType)
        {
            TargetType = targetType;
        }

        #endregion Constructors

        #region Properties

        public Type TargetType { get; set; }
        public bool ReverseMap { get; set; }

        #endregion Properties
    }
}
