/*
 * Label language choices, with an extra GetAll overload that can hide the fixed-language option.
 * That overload builds on the plain GetAll and removes one entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLabelLanguageOption : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Main and extra languages")]
        public static BestmixLabelLanguageOption MainAndExtraLanguages;

        [DefaultTranslation("Main language")]
        public static BestmixLabelLanguageOption MainLanguage;

        [DefaultTranslation("Fixed language")]
        public static BestmixLabelLanguageOption FixedLanguage;

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixLabelLanguageOption GetByName(string name)
        {
            return GetByName<BestmixLabelLanguageOption>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixLabelLanguageOption> GetAll()
        {
            return GetAll<BestmixLabelLanguageOption>();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixLabelLanguageOption> GetAll(bool includeFixedLanguage) {
            // Starts from the full list of all three options, then narrows it.
            var l = GetAll();

            if (!includeFixedLanguage) {
                // List.Remove drops the first element equal to FixedLanguage and does nothing if
                // none is present. Passing false therefore yields two options, and passing true
                // yields all three.
                l.Remove(FixedLanguage);
            }

            return l;
        }
    }
}
