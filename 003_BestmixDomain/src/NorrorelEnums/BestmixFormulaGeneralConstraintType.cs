/*
 * Lists the ration-wide constraint kinds of a formula. These are totals by weight, percentage and
 * DM for the basis ration, concentrate and total ration, plus silo counts and five batch kinds
 * whose names start with Report. GetAll returns whatever the generic base helper yields, while
 * GetAllNonReports removes the five Report members. ToNonStaticCloneForTranslation gives a
 * separate instance carrying the same Name and token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaGeneralConstraintType : NorrorelEnum, IHasTranslateToken
    {
        public NorrorelTranslateToken TranslateToken { get; set; }


        [DefaultTranslation( "Total weight in basis ration" )]
        public static BestmixFormulaGeneralConstraintType QuantityBasis;

        [DefaultTranslation( "Total weight in concentrate" )]
        public static BestmixFormulaGeneralConstraintType QuantityConcentrate;

        [DefaultTranslation( "Total weight in total ration" )]
        public static BestmixFormulaGeneralConstraintType QuantityTotal;

        [DefaultTranslation( "Total % in basis ration" )]
        public static BestmixFormulaGeneralConstraintType AmountBasis;

        [DefaultTranslation( "Total % in concentrate" )]
        public static BestmixFormulaGeneralConstraintType AmountConcentrate;

        [DefaultTranslation( "DM in basis ration" )]
        public static BestmixFormulaGeneralConstraintType DMQuantityBasis;

        [DefaultTranslation( "DM in concentrate" )]
        public static BestmixFormulaGeneralConstraintType DMQuantityConcentrate;

        [DefaultTranslation( "DM in total ration" )]
        public static BestmixFormulaGeneralConstraintType DMQuantityTotal;

        [DefaultTranslation( "% DM in basis ration" )]
        public static BestmixFormulaGeneralConstraintType DMPercentageBasis;

        [DefaultTranslation( "% DM in concentrate" )]
        public static BestmixFormulaGeneralConstraintType DMPercentageConcentrate;

        [DefaultTranslation( "% DM in total ration" )]
        public static BestmixFormulaGeneralConstraintType DMPercentageTotal;

        [DefaultTranslation( "% of the concentrate in the total ration on product" )]
        public static BestmixFormulaGeneralConstraintType PercentageConcentrate;

        [DefaultTranslation( "% of the concentrate in the total ration in DM" )]
        public static BestmixFormulaGeneralConstraintType PercentageDMConcentrate;

        [DefaultTranslation( "Number of silos in basis ration" )]
        public static BestmixFormulaGeneralConstraintType SilosBasis;

        [DefaultTranslation( "Number of silos in concentrate" )]
        public static BestmixFormulaGeneralConstraintType SilosConcentrate;

        /// <summary>
        /// The five Report members from here down are the ones GetAllNonReports excludes by name. A
        /// new report kind must also be added to that filter, or it will be returned among the
        /// non-reports.
        /// </summary>
        [DefaultTranslation( "Total batch in basis ration" )]
        public static BestmixFormulaGeneralConstraintType ReportBatchBasis;

        [DefaultTranslation( "Total batch in concentrate" )]
        public static BestmixFormulaGeneralConstraintType ReportBatchConcentrate;

        [DefaultTranslation( "Batch DM in basis ration" )]
        public static BestmixFormulaGeneralConstraintType ReportDMBatchBasis;

        [DefaultTranslation( "Batch DM in concentrate" )]
        public static BestmixFormulaGeneralConstraintType ReportDMBatchConcentrate;

        [DefaultTranslation( "Batch DM in total ration" )]
        public static BestmixFormulaGeneralConstraintType ReportDMBatchTotal;

        /// <summary>
        /// Creates a new instance rather than returning a static member, so its TranslateToken can
        /// be replaced without touching the shared field. This type has no DisplaySequence, so only
        /// Name and token are carried over.
        /// </summary>
        public BestmixFormulaGeneralConstraintType ToNonStaticCloneForTranslation()
        {
            var other = new BestmixFormulaGeneralConstraintType();
            other.InternalSetName( this.Name );
            other.TranslateToken = this.TranslateToken;

            return other;
        }

        /// <summary>
        /// Any name, including the Report ones, is resolved by the generic base lookup.
        /// </summary>
        public static BestmixFormulaGeneralConstraintType GetByName( string name )
        {
            return GetByName<BestmixFormulaGeneralConstraintType>( name );
        }

        public static List<BestmixFormulaGeneralConstraintType> GetAllNonReports()
        {
            // Takes the generic member list, drops each entry that compares equal with != to one
            // of the five Report fields, and copies the rest into a new List. For example, if the
            // base yields all twenty declared members, fifteen come back.
            return ( GetAll<BestmixFormulaGeneralConstraintType>()
                     .Where( x =>
                             x != ReportBatchBasis &&
                             x != ReportBatchConcentrate &&
                             x != ReportDMBatchBasis &&
                             x != ReportDMBatchConcentrate &&
                             x != ReportDMBatchTotal
                     ) ).ToList();
        }

        /// <summary>
        /// This is the unfiltered counterpart of GetAllNonReports, so the Report members are
        /// included.
        /// </summary>
        public static List<BestmixFormulaGeneralConstraintType> GetAll()
        {
            return GetAll<BestmixFormulaGeneralConstraintType>();
        }
    }
}
