/*
 * Lists the two forms in which recipe constraints can appear in a file, per batch or percentual.
 * DisplaySequence fixes Batch first and Percentual second. Members carry translate tokens, and
 * GetByName and GetAll forward to the base enum with typed results.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixRecipeConstraintsInFileType : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        /// <summary>
        /// DisplaySequence values 1 and 2 give the display order explicitly, so reordering or
        /// renaming the fields does not change it.
        /// </summary>
        [DefaultTranslation("Batch")]
        [DisplaySequence(1)]
        public static BestmixRecipeConstraintsInFileType Batch;

        [DefaultTranslation("Percentual")]
        [DisplaySequence(2)]
        public static BestmixRecipeConstraintsInFileType Percentual;

        #endregion

        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It holds each member's translated text.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region NorrorelEnum Members

        public new static BestmixRecipeConstraintsInFileType GetByName(string name)
        {
            return (BestmixRecipeConstraintsInFileType)GetByName<BestmixRecipeConstraintsInFileType>(name);
        }

        public static List<BestmixRecipeConstraintsInFileType> GetAll()
        {
            return GetAll<BestmixRecipeConstraintsInFileType>();
        }

        #endregion
    }
}
