/*
 * Supplies translation tokens for the application's ribbon pages and UI labels, each with default
 * English text attached through DefaultTranslation. It also resolves tokens specific to a domain
 * type or category. Lookups built from a type name go through GetByName. The category lookups map
 * the two BestmixDomainCategory values and throw NorrorelException for anything else.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.TranslateTokens
{
    public partial class BestmixToken : NorrorelTranslateToken
    {
        [DefaultTranslation("Main application")]
        public static NorrorelTranslateToken Ribbon_Page_MainApplication;

        [DefaultTranslation("Management application")]
        public static NorrorelTranslateToken Ribbon_Page_ManagementApplication;

        [DefaultTranslation("Management application")] 
        public static NorrorelTranslateToken UiLabel_ManagementApplication;

        [DefaultTranslation("Main application")] 
        public static NorrorelTranslateToken UiLabel_MainApplication;

        public static NorrorelTranslateToken Select_DomainType(NorrorelDomainType type)
        {
            // The token name is "Select_" followed by the type's Name.
            return GetByName($"Select_{type.Name}");
        }

        /// <summary>
        /// Unlike Select_DomainType, a missing token is not returned as null but reported as a
        /// NotImplementedException.
        /// </summary>
        public static NorrorelTranslateToken YouNeedToSelect_DomainTyp_ToCopyTo(NorrorelDomainType type)
        {
            var token = GetByName($"YouNeedToSelect_{type.Name}_ToCopyTo");

            if (token == null)
            {
                throw new NotImplementedException($"Please provide a copy to token for {type}");
            }
            return token;
        }

        /// <summary>
        /// Compares against the two known categories with ==; any other category throws.
        /// </summary>
        public static NorrorelTranslateToken GetApplicationRibbonPageToken(NorrorelDomainCategory category)
        {
            if (category == BestmixDomainCategory.Main)
                return Ribbon_Page_MainApplication;
            if (category == BestmixDomainCategory.Management)
                return Ribbon_Page_ManagementApplication;
            

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Unknown category: " + category.Name);
        }

        /// <summary>
        /// Settable static property that, unlike the fields above, carries no default translation.
        /// </summary>
        public static NorrorelTranslateToken Timeout { get; set; }

        /// <summary>
        /// Same mapping as GetApplicationRibbonPageToken, but returns the UI label tokens.
        /// </summary>
        public static NorrorelTranslateToken GetApplicationToken(NorrorelDomainCategory category)
        {
            if (category == BestmixDomainCategory.Main)
                return UiLabel_MainApplication;
            if (category == BestmixDomainCategory.Management)
                return UiLabel_ManagementApplication;
            

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Unknown category: " + category.Name);
        }

    }
}
