/*
 * Property attribute holding two image names, one for the true state and one for the false state.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CheckBoxImagesAttribute : Attribute
    {
        #region Properties

        public string TrueImageName { get; }
        public string FalseImageName { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// A null name, including an omitted false name, becomes the literal "None", so neither
        /// property is ever null; a call with only "On" gives "On" and "None".
        /// </summary>
        public CheckBoxImagesAttribute(string trueImageName, string falseImageName = null)
        {
            TrueImageName = trueImageName == null ? "None" : trueImageName;
            FalseImageName = falseImageName == null ? "None" : falseImageName;
        }

        #endregion Constructors
    }
}
