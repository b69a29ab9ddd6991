using System;

namespace Norrorel.Framework.Frontend.Attributes
{
    /// <summary>
    ///     Attribute applicable for classes.
    ///     <para>
    ///         Use this attribute on a class specifying which viewmodel it should use as its visual representation when it is
    ///         processed by the ViewLocator.LocateForModel
    ///     </para>
    ///     <para>A wanted result is that when using translations to text and headers the translations will come from the class
    ///         that is reused</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UseViewFromAttribute : Attribute
    {
        public Type ViewModelType { get; }

        /// <summary>
        ///     Constructor
        /// </summary>
        public UseViewFromAttribute(Type viewModelType)
        {
            // The type is stored unchecked; a null type or one that is not a viewmodel is not
            // rejected here.
            ViewModelType = viewModelType;
        }
    }
}
