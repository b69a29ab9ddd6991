/*
 * Three-way filter choice (all, with value, without value) built on the NorrorelEnum base, with
 * name and list lookups forwarded to its generic helpers. No display sequence is declared here, so
 * list order is left to the base.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixIngredientViewFilter : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixIngredientViewFilter All;

        [DefaultTranslation("With value")]
        public static BestmixIngredientViewFilter WithValue;

        [DefaultTranslation("Without value")]
        public static BestmixIngredientViewFilter WithoutValue;

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Passes this type to the generic base lookup, so only the three filter entries are
        /// searched.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixIngredientViewFilter GetByName(string name)
        {
            return GetByName<BestmixIngredientViewFilter>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixIngredientViewFilter> GetAll()
        {
            return GetAll<BestmixIngredientViewFilter>();
        }
    }
}
