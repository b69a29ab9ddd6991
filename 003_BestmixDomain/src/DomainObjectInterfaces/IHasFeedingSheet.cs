/*
 * Contract for feeding sheet settings on a domain object: an equation id, a cap on complement
 * materials, total balanced minimum and maximum, and robot feeding bounds both per item and in
 * total. Almost every stored bound is paired with a settable Visual counterpart.
 */
#nullable enable

using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasFeedingSheet : IDomainObject
    {
        bool FeedingSheetNotApplicableForType { get; }

        int? FeedingSheetEquationId { get; set; }

        short? FeedingSheetMaxComplementMaterials { get; set; }

        /// <summary>
        /// The stored cap is a short while this Visual counterpart is an int, so a value copied
        /// back from here can exceed the short range.
        /// </summary>
        int? VisualFeedingSheetMaxComplementMaterials { get; set; }

        double? TotalBalancedMinimum { get; set; }

        double? TotalBalancedMaximum { get; set; }

        double? TotalBalancedVisualMinimum { get; set; }

        double? TotalBalancedVisualMaximum { get; set; }

        string? TotalBalancedConstraintTypeName { get; set; }

        double? RobotFeedingMinimum { get; set; }

        double? RobotFeedingMaximum { get; set; }

        double? RobotFeedingVisualMinimum { get; set; }

        double? RobotFeedingVisualMaximum { get; set; }

        double? RobotFeedingTotalMinimum { get; set; }

        double? RobotFeedingTotalMaximum { get; set; }

        double? RobotFeedingVisualTotalMinimum { get; set; }

        double? RobotFeedingVisualTotalMaximum { get; set; }

        /// <summary>
        /// Unlike TotalBalancedConstraintTypeName, this enum form is get-only, so writes go through
        /// the name string.
        /// </summary>
        BestmixFormulaMaterialConstraintType TotalBalancedConstraintType { get; }

        double? VisualFeedingSheetValue { get; set; }
    }
}
