/*
 * Lists the optimization states shown for a production order project: loaded, suboptimal, optimal
 * and infeasible. They are NorrorelEnum members with a per-instance translate token and typed
 * lookups over the base generics. Code holding a stored state name can resolve it with GetByName.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;


namespace Bestmix.Domain.NorrorelEnums
{
    public class ProductionOrderProjectVisualOptimizationStatus : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Loaded")]
        public static ProductionOrderProjectVisualOptimizationStatus Loaded;

        [DefaultTranslation("Suboptimal")]
        public static ProductionOrderProjectVisualOptimizationStatus Suboptimal;

        [DefaultTranslation("Optimal")]
        public static ProductionOrderProjectVisualOptimizationStatus Optimal;

        [DefaultTranslation("Infeasible")]
        public static ProductionOrderProjectVisualOptimizationStatus Infeasible;

        /// <summary>
        /// Required by IHasTranslateToken; this class never assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Forwards to the generic base lookup and returns the result as this status type.
        /// </summary>
        public static new ProductionOrderProjectVisualOptimizationStatus GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderProjectVisualOptimizationStatus>(name);
        }
        public static new System.Collections.Generic.List<ProductionOrderProjectVisualOptimizationStatus> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderProjectVisualOptimizationStatus>();
        }
    }
}
