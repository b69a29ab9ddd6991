/*
 * Single-value enum offering a show-analysis option for lots; unlike its neighbours it has no
 * typed GetByName or GetAll wrappers, only the TranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLotShowAnalysisFilter : NorrorelEnum, IHasTranslateToken
    {

        #region properties

        [DefaultTranslation("Show analysis")]
        public static BestmixLotShowAnalysisFilter ShowAnalysis;

        #endregion properties

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
