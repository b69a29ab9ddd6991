/*
 * Declares six constraint kinds for feeding-sheet materials, three absolute and three percentage,
 * each with a default translation only. Lookup and listing go through the generic NorrorelEnum
 * helpers, so no hand-kept list needs updating when a member is added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Scripting.Common.Enums;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Ties this type to the name and type of FeedingSheetMaterialConstraint from the scripting
    /// enums; nameof keeps the name in step with that type.
    /// </summary>
    [ScriptTypeName( nameof( FeedingSheetMaterialConstraint ), typeof( FeedingSheetMaterialConstraint ) )]
    public class BestmixFormulaFeedingSheetMaterialConstraintType : NorrorelEnum
    {
        [DefaultTranslation( "Weight" )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType Absolute;

        [DefaultTranslation( "DM" )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType AbsoluteDM;

        [DefaultTranslation( "On ref" )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType AbsoluteRef;

        [DefaultTranslation( "%" )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType Amount;

        [DefaultTranslation( "% DM" )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType AmountDM;

        [DefaultTranslation( "% ref" )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType AmountRef;

        /// <summary>
        /// Both lookups are hidden from editor completion but remain public and defer to the base.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public static BestmixFormulaFeedingSheetMaterialConstraintType GetByName( string name )
        {
            return GetByName<BestmixFormulaFeedingSheetMaterialConstraintType>( name );
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public static List<BestmixFormulaFeedingSheetMaterialConstraintType> GetAll()
        {
            return GetAll<BestmixFormulaFeedingSheetMaterialConstraintType>();
        }
    }
}
