/*
 * Defines two values, All and Available, each with a default translation, along with typed lookups
 * that forward to the generic base methods with this type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaViewAvailability : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixFormulaViewAvailability All;

        [DefaultTranslation("Available")]
        public static BestmixFormulaViewAvailability Available;

        /// <summary>
        /// Unlike the sibling enums, this type has no DisplaySequence property or attributes, and
        /// EditorBrowsable Never hides even this token from IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFormulaViewAvailability GetByName(string name)
        {
            return GetByName<BestmixFormulaViewAvailability>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixFormulaViewAvailability> GetAll()
        {
            return GetAll<BestmixFormulaViewAvailability>();
        }
    }
}
