/*
 * Property attribute holding a filter display option, an options type and filter option strings,
 * all read-only.
 */
using Norrorel.Framework.Enums;
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OverviewDisplayAttribute : Attribute
    {
        public NorrorelFilterDisplayOption FilterDisplayOption { get; }
        public string[] FilterOptions { get; }
        public Type OptionsType { get; }

        /// <summary>
        /// Leaves every member at its default: FilterDisplayOption has the enum's zero value, and
        /// OptionsType and FilterOptions are null.
        /// </summary>
        public OverviewDisplayAttribute()
        {
        }

        public OverviewDisplayAttribute(NorrorelFilterDisplayOption filterDisplayOption, Type optionsType, params string[] filterOptions)
        {
            FilterDisplayOption = filterDisplayOption;
            OptionsType = optionsType;
            FilterOptions = filterOptions;
        }
    }
}
