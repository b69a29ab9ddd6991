/*
 * Defines the fixed set of constraint kinds for extra materials in a formula. Each kind carries a
 * default translation, a display position and a filter-character string. The filter strings are
 * built once from FormulaMaterialConstraintHelper.GenerateTokens and chosen per instance by
 * matching its Name. A copy made by ToNonStaticCloneForTranslation keeps the Name, so it resolves
 * to the same string as its source. The static list methods return new lists of chosen members,
 * while GetByName defers to the generic lookup of the NorrorelEnum base.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Scripting.Common.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// ComVisible makes the type and its public members reachable from COM callers.
    /// </summary>
    [ComVisible( true )]
    public class BestmixFormulaExtraMaterialConstraintType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence, IHasFilterCharacters
    {
        /// <summary>
        /// EditorBrowsable Never only hides this property from editor completion; it stays public
        /// and is assigned directly by ToNonStaticCloneForTranslation.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public NorrorelTranslateToken TranslateToken { get; set; }


        /// <summary>
        /// DisplaySequence values run from 1 to 8 in declaration order across the eight members
        /// below.
        /// </summary>
        [DefaultTranslation( "Weight" ), DisplaySequence( 1 )]
        public static BestmixFormulaExtraMaterialConstraintType Absolute;

        [DefaultTranslation( "DM" ), DisplaySequence( 2 )]
        public static BestmixFormulaExtraMaterialConstraintType AbsoluteDM;

        [DefaultTranslation( "On ref" ), DisplaySequence( 3 )]
        public static BestmixFormulaExtraMaterialConstraintType AbsoluteRef;

        [DefaultTranslation( "%" ), DisplaySequence( 4 )]
        public static BestmixFormulaExtraMaterialConstraintType AmountMain;

        [DefaultTranslation( "% DM" ), DisplaySequence( 5 )]
        public static BestmixFormulaExtraMaterialConstraintType AmountDMMain;

        [DefaultTranslation( "% ref" ), DisplaySequence( 6 )]
        public static BestmixFormulaExtraMaterialConstraintType AmountRefMain;

        [DefaultTranslation( "% concentrate" ), DisplaySequence( 7 )]
        public static BestmixFormulaExtraMaterialConstraintType AmountConcentrate;

        [DefaultTranslation( "% of external sum" ), DisplaySequence( 8 )]
        public static BestmixFormulaExtraMaterialConstraintType AmountExternalSum;

        // Filter characters of each constraint type
        private static readonly string FilterCharactersAbsolute       = FormulaMaterialConstraintHelper.GenerateTokens( null, false, null, null, null, false, null, null, null, null );
        /// <summary>
        /// Each string is computed once, when the type is initialized, from ten nullable flags, and
        /// then shared by every instance with the matching Name; the rows differ only in which
        /// positions are null, true or false.
        /// </summary>
        private static readonly string FilterCharactersAbsoluteDM     = FormulaMaterialConstraintHelper.GenerateTokens( null, false, true, null, null, false, null, null, null, null );
        private static readonly string FilterCharactersAbsoluteRef    = FormulaMaterialConstraintHelper.GenerateTokens( null, false, true, true, null, false, null, null, null, null );
        private static readonly string FilterCharactersAmountMain     = FormulaMaterialConstraintHelper.GenerateTokens( null, false, null, null, null, null, null, null, null, null );
        private static readonly string FilterCharactersAmountDMMain    = FormulaMaterialConstraintHelper.GenerateTokens( null, false, null, null, null, false, null, null, null, null );
        private static readonly string FilterCharactersAmountRefMain   = FormulaMaterialConstraintHelper.GenerateTokens( null, false, null, true, null, false, null, null, null, null );
        /// <summary>
        /// This is the only row passing true in the first and seventh positions.
        /// </summary>
        private static readonly string FilterCharactersAmountConcentrate = FormulaMaterialConstraintHelper.GenerateTokens( true, false, null, null, null, false, true, null, null, null );
        /// <summary>
        /// This is the only row with a null second flag and a true tenth flag.
        /// </summary>
        private static readonly string FilterCharactersAmountExternalSum = FormulaMaterialConstraintHelper.GenerateTokens( null, null, null, null, null, false, null, null, null, true );

        /// <summary>
        /// Nullable and settable, and copied as-is by ToNonStaticCloneForTranslation.
        /// </summary>
        public double? DisplaySequence { get; set; }

        /// <summary>
        /// The cases use nameof, so renaming a static field keeps the case label in step. A Name
        /// that matches none of the eight, such as null, falls to the default branch.
        /// </summary>
        public string FilterCharacters
        {
            get
            {
                switch ( Name )
                {
                    case nameof( Absolute ):
                        return FilterCharactersAbsolute;
                    case nameof( AbsoluteDM ):
                        return FilterCharactersAbsoluteDM;
                    case nameof( AbsoluteRef ):
                        return FilterCharactersAbsoluteRef;
                    case nameof( AmountMain ):
                        return FilterCharactersAmountMain;
                    case nameof( AmountDMMain ):
                        return FilterCharactersAmountDMMain;
                    case nameof( AmountRefMain ):
                        return FilterCharactersAmountRefMain;
                    case nameof( AmountConcentrate ):
                        return FilterCharactersAmountConcentrate;
                    case nameof( AmountExternalSum ):
                        return FilterCharactersAmountExternalSum;
                    default:
                        // Unmatched names get a single space rather than null, so callers always
                        // receive a non-null string.
                        return " ";
                }
            }
        }

        /// <summary>
        /// Builds a separate instance rather than returning one of the static fields, copying the
        /// token and display position. Assigning a new TranslateToken to the copy later leaves the
        /// source's property unchanged.
        /// </summary>
        public BestmixFormulaExtraMaterialConstraintType ToNonStaticCloneForTranslation()
        {
            var other = new BestmixFormulaExtraMaterialConstraintType
            {
                TranslateToken = this.TranslateToken,
                DisplaySequence = this.DisplaySequence
            };

            // FilterCharacters reads Name, so this call is what makes the copy return the same
            // filter string as its source.
            other.InternalSetName( this.Name );

            return other;
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public static BestmixFormulaExtraMaterialConstraintType GetByName( string name )
        {
            // Any behaviour for an unknown or null name comes from the generic base lookup.
            return GetByName<BestmixFormulaExtraMaterialConstraintType>( name );
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public static List<BestmixFormulaExtraMaterialConstraintType> GetAll()
        {
            // The members are written out here rather than taken from GetAll<T>(), so membership
            // and order are exactly as listed. A new list is built on each call, so callers can
            // change it without affecting later calls.
            return new List<BestmixFormulaExtraMaterialConstraintType>
            {
                Absolute,
                AbsoluteDM,
                AbsoluteRef,
                AmountMain,
                AmountDMMain,
                AmountRefMain,
                AmountConcentrate
            };
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public static List<BestmixFormulaExtraMaterialConstraintType> GetPercentual()
        {
            // This is also a new hand-written list; its order follows the display positions of the
            // chosen members, 1 and then 4 to 7.
            return new List<BestmixFormulaExtraMaterialConstraintType>
            {
                Absolute,
                AmountMain,
                AmountDMMain,
                AmountRefMain,
                AmountConcentrate
            };
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public static List<BestmixFormulaExtraMaterialConstraintType> GetNonAbsolute()
        {
            // Returns the members with display positions 4 to 7, in that order, as a new list.
            return new List<BestmixFormulaExtraMaterialConstraintType>
            {
                AmountMain,
                AmountDMMain,
                AmountRefMain,
                AmountConcentrate
            };
        }

        public static List<BestmixFormulaExtraMaterialConstraintType> GetAbsolute()
        {
            // Returns the three members whose names start with Absolute, display positions 1 to 3.
            // Unlike the other list methods, it is not hidden from the editor.
            return new List<BestmixFormulaExtraMaterialConstraintType>
            {
                Absolute,
                AbsoluteDM,
                AbsoluteRef
            };
        }
    }
}
