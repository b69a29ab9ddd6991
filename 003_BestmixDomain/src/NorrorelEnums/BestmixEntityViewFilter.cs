using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix entity view filter.
    /// </summary>
    [ComVisible(true)]
    public class BestmixEntityViewFilter : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Two filter choices: All shows every entry and WithValues narrows the view to entries
        /// that carry a value.
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixEntityViewFilter All;
        [DefaultTranslation("With values")]
        public static BestmixEntityViewFilter WithValues;

        /// <summary>
        /// Hidden from editor completion, like the lookup methods below, so the filter is reached
        /// through its static members.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Gets the <see cref="BestmixEntityViewFilter"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixEntityViewFilter GetByName(string name) => GetByName<BestmixEntityViewFilter>(name);

        /// <summary>
        /// Gets all <see cref="BestmixEntityViewFilter"/> instances.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixEntityViewFilter> GetAll() => GetAll<BestmixEntityViewFilter>();
    }
}
