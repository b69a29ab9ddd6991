/*
 * Defines how a query definition's result is shown, as a report preview or side by side. Its
 * members carry translate tokens, and GetAll lists them by translated text, not by their
 * DisplaySequence values.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixQueryDefinitionResultType : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DisplaySequence(1)]
        [DefaultTranslation("Report preview")]
        public static BestmixQueryDefinitionResultType ReportPreview;

        [DisplaySequence(2)]
        [DefaultTranslation("Side by Side")]
        public static BestmixQueryDefinitionResultType SideBySide;

        #endregion
        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. GetAll reads TokenTranslatedValue from it, so every
        /// member needs a token before GetAll runs.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members
        
        public static List<BestmixQueryDefinitionResultType> GetAll()
        {
            // Sorting is by translated text with the default string comparer, so the order can
            // change with the language. With the default texts, "Report preview" comes before
            // "Side by Side". A member whose token is null throws NullReferenceException when
            // ToList runs the sort.
            return GetAll<BestmixQueryDefinitionResultType>()
                        .OrderBy(x => x.TranslateToken.TokenTranslatedValue)
                        .ToList();
        }

        public new static BestmixQueryDefinitionResultType GetByName(string name)
        {
            return (BestmixQueryDefinitionResultType)GetByName<BestmixQueryDefinitionResultType>(name);
        }

        #endregion
    }
}
