/*
 * Two-valued choice of how a loading sheet's composition is given, by number of animals or by
 * batch weight, each with a default English translation and typed lookups over the base class.
 */
using System.Collections.Generic;
using System.Data.Common;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLoadingSheetCompositionBy : NorrorelEnum, IHasTranslateToken
    {
        #region properties
        [DefaultTranslation("Number of animals")]
        public static BestmixLoadingSheetCompositionBy NumberOfAnimals;

        [DefaultTranslation("Batch weight")]
        public static BestmixLoadingSheetCompositionBy BatchWeight;

        #endregion properties
        /// <summary>
        /// Settable token that IHasTranslateToken requires; nothing in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixLoadingSheetCompositionBy GetByName (string name) => GetByName<BestmixLoadingSheetCompositionBy>(name);

        public static List<BestmixLoadingSheetCompositionBy> GetAll() => GetAll<BestmixLoadingSheetCompositionBy>();
    }
}
