using Norrorel.Framework.Core;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Multiblend
{
    /// <summary>
    /// Consumption entry for the global optimiser that ties a material at a site to its solver
    /// variable. Equality and hashing are inherited, so two entries with the same material and site
    /// compare equal whatever their dimensions, variable or type.
    /// </summary>
    public class MultiblendOptimizerGlobalConsumptionMaterialData : MultiblendOptimizerGlobalUsedMaterial
    {
        /// <summary>
        /// Site id of the entries that take up consumption no real site covers; -1 is the global site.
        /// </summary>
        public const int ExcessDummySiteId = -2;

        /// <summary>
        /// Null when the entry is not mapped from another dimension; the short constructor always
        /// leaves it null.
        /// </summary>
        public int? MappedFromDimensionId { get; }
        public int? MappedToDimensionId { get; }
        public SolverVariable SolverVariable { get; }
        /// <summary>
        /// Null means no base price was given; the short constructor always leaves it null.
        /// </summary>
        public double? BasePrice { get; }
        public MultiblendOptimizerGlobalConsumptionMaterialDataType
            MultiblendOptimizerGlobalConsumptionMaterialDataType
        { get; }

        /// <summary>
        /// Set on the variables the priority rule created; false for all others.
        /// </summary>
        public bool IsPriorityRuleSolverVariable { get; init; }

        /// <summary>
        /// The contract of a contract material entry; null for other entries.
        /// </summary>
        public string ContractNumber { get; init; }

        /// <summary>
        /// The amount the entry stands for, when it has one (a stock or contract quantity); null otherwise.
        /// </summary>
        public double? Amount { get; init; }

        public MultiblendOptimizerGlobalConsumptionMaterialData(
            NorrorelTypedId materialTypedId, 
            int? mappedFromDimensionId,
            int? mappedToDimensionId,
            int siteId, 
            MultiblendOptimizerGlobalConsumptionMaterialDataType
                multiblendOptimizerGlobalConsumptionMaterialDataType, 
            SolverVariable solverVariable,
            double? basePrice) : base(materialTypedId, siteId)
        {
            MappedFromDimensionId = mappedFromDimensionId;
            MappedToDimensionId = mappedToDimensionId;
            MultiblendOptimizerGlobalConsumptionMaterialDataType
                = multiblendOptimizerGlobalConsumptionMaterialDataType;
            SolverVariable = solverVariable;
            BasePrice = basePrice;
        }

        /// <summary>
        /// Shorthand for entries with no source dimension and no base price.
        /// </summary>
        public MultiblendOptimizerGlobalConsumptionMaterialData(
            NorrorelTypedId materialTypedId, 
            int? mappedToDimensionId,
            int siteId, 
            MultiblendOptimizerGlobalConsumptionMaterialDataType
                multiblendOptimizerGlobalConsumptionMaterialDataType, 
            SolverVariable solverVariable) 
            : this(materialTypedId, null, mappedToDimensionId, siteId, multiblendOptimizerGlobalConsumptionMaterialDataType, solverVariable, null)
        {
        }
    }
}
