using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos.Solver;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// What an optimizable recipe or included sub recipe exposes to the solver.
    /// </summary>
    public interface ICanOptimize : IHasId, IHasCustomerIdAndSiteId, IHasCosts, IBackupable
    {
        NorrorelTypedId GetTypedId();
        int CloneFromId { get; }

        /// <summary>
        /// Resolves an id to this recipe or one of its includes.
        /// </summary>
        ICanOptimize GetSelfOrInclude(NorrorelTypedId norrorelTypedId);
        bool IsMain(ICanOptimize entity);

        bool FormulateAsConcentrate { get; }

        BestmixFormulaOptimizationOn OptimizationOn { get; }
        BestmixFormulaOptimizationType OptimizationType { get; }

        /// <summary>
        ///     For optimization type ForNearestSteps
        /// </summary>
        double? AllowedDeviation { get; }

        /// <summary>
        ///     For formulas set to fixed composition, changing the total weight in a sub recipe, will change the composition of
        ///     the parent
        /// </summary>
        bool HasFixedComposition { get; }

        /// <summary>
        ///     All seventhSense formulas will have this set to true, others will have this property to false
        /// </summary>
        bool AllowManualAnalysis { get; }

        bool IsConcentrate { get; }

        bool IsPercentual { get; }

        bool IsProduct { get; }

        /// <summary>
        ///     Indicates that the ingredients of this recipe may have a historical contract and the application should check this
        ///     and use the last used price
        /// </summary>
        bool HasHistoricalPrice { get; }

        /// <summary>
        ///     Indicates if the amounts of this formula are absolute
        /// </summary>
        bool HasAbsoluteComposition { get; }

        /// <summary>
        ///     If user has defined the total amount on sub recipe, this field is != null
        /// </summary>
        double? TotalWeight { get; }

        string EvaporationMethodName { get; }
        double EvaporationFactor { get; }
        double OptimizationEvaporationFactor { get; }

        double? EvaporationTill { get; }
        bool HasEvaporationTill { get; }

        bool HasTotalOnSub { get; }
        int? ReferenceNutrientId { get; }
        double? ReferenceNutrientValue { get; }
        bool HasValidReferenceNutrientAndValue { get; }
        string CompositionStateIncName { get; }
        bool BlockedRecipe { get; }

        double? BatchWeight { get; }

        /// <summary>
        ///     If set, we're going to optimize at this weight, otherwise will optimize at BatchWeight
        /// </summary>
        double? BatchWeightOverride { get; }

        /// <summary>
        /// The override wins when set; e.g. BatchWeight 1000 and override 800 optimizes at 800, and
        /// with no override it uses 1000.
        /// </summary>
        double? ActualBatchWeight
        {
            get { return BatchWeightOverride ?? BatchWeight; }
        }

        int ProductMasterId { get; }
        string UseAnalysisOptionName { get; }

        IEnumerable<ICanOptimize> Includes { get; }

        MaterialConstraintCollection MaterialConstraints { get; }
        MainMaterialConstraintCollection MainMaterialConstraints { get; }
        CompositionValueCollection Composition { get; }

        Dictionary<int, double> AmountsByContractId { get; }
        NutrientConstraintCollection NutrientConstraints { get; }
        NutrientConstraintCollection BasisNutrientConstraints { get; }
        NutrientConstraintCollection ConcentrateNutrientConstraints { get; }
        ConcentrateRatioConstraintCollection ConcentrateRatioConstraints { get; }

        #region Swing

        ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; }
        ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; }
        InternalMaterialConstraintCollection InternalMaterialConstraints { get; }
        GeneralConstraintCollection GeneralConstraints { get; }
        MaterialInfoCollection MaterialInfos { get; }
        List<DeclarationConstraintSet> DeclarationConstraintSets { get; }

        #endregion

        AnalysisValueCollection Analysis { get; }

        bool Premix { get; }
        bool SwingUseConstraints { get; }
        SwingConstraints SwingConstraints { get; }
        SensitivityData? SensitivityData { get; set; } // for settings the sensitivities.
    }

    public static class HasMaterialConstraintExtensions
    {
        /// <summary>
        /// Copies the solver bounds only; the visual bounds are left as they are and are copied
        /// separately.
        /// </summary>
        public static void TakeOverBaseBoundsFromConstraint(this IHasMaterialConstraint targetMaterialConstraint,
            IHasMaterialConstraint sourceMaterialConstraint)
        {
            targetMaterialConstraint.Minimum = sourceMaterialConstraint.Minimum;
            targetMaterialConstraint.Maximum = sourceMaterialConstraint.Maximum;
            targetMaterialConstraint.LowerLimit = sourceMaterialConstraint.LowerLimit;
            targetMaterialConstraint.UpperLimit = sourceMaterialConstraint.UpperLimit;
            targetMaterialConstraint.RootMinimum = sourceMaterialConstraint.RootMinimum;
            targetMaterialConstraint.RootMaximum = sourceMaterialConstraint.RootMaximum;
        }

        /// <summary>
        /// Copies the displayed bounds only, leaving the solver bounds untouched.
        /// </summary>
        public static void TakeOverVisualBoundsFromConstraint(this IHasMaterialConstraint targetMaterialConstraint,
            IHasMaterialConstraint sourceMaterialConstraint)
        {
            targetMaterialConstraint.VisualMinimum = sourceMaterialConstraint.VisualMinimum;
            targetMaterialConstraint.VisualMaximum = sourceMaterialConstraint.VisualMaximum;
            targetMaterialConstraint.VisualLowerLimit = sourceMaterialConstraint.VisualLowerLimit;
            targetMaterialConstraint.VisualUpperLimit = sourceMaterialConstraint.VisualUpperLimit;
            targetMaterialConstraint.VisualRootMinimum = sourceMaterialConstraint.VisualRootMinimum;
            targetMaterialConstraint.VisualRootMaximum = sourceMaterialConstraint.VisualRootMaximum;
        }
    }
}
