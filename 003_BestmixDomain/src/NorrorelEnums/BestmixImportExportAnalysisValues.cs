/*
 * Declares two ways, as overlays or as merged values, in which imported or exported analysis
 * values can be represented. They are static instances on the framework's enum base, in display
 * order 1 then 2. Both lookups pass this type to the base class's generic helpers and are hidden
 * from editor completion, as is the translate token.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class BestmixImportExportAnalysisValues : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        [DefaultTranslation("As overlays")]
        [DisplaySequence(1)]
        public static BestmixImportExportAnalysisValues AsOverlays;
        
        [DefaultTranslation("As merged values")]
        [DisplaySequence(2)]
        public static BestmixImportExportAnalysisValues AsMergedValues;

        #endregion

        #region Public Properties

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixImportExportAnalysisValues> GetAll()
        {
            return GetAll<BestmixImportExportAnalysisValues>();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixImportExportAnalysisValues GetByName(string name)
        {
            return GetByName<BestmixImportExportAnalysisValues>(name);
        }

        #endregion
    }
}
