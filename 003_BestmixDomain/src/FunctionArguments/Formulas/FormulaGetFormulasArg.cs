/*
 * Carries the ids and options for loading formulas of one domain type. Every member is fixed at
 * construction except IgnorePermissionCheckOnDimension, which has a public setter.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas {
    public class FormulaGetFormulasArg : CustomFunctionArgument {
        /// <summary>
        /// A call that passes only the first four arguments leaves IngredientPricelistId and
        /// OverrideDimensionId null and both dimension flags false.
        /// </summary>
        public FormulaGetFormulasArg(
            string domainObjectTypeName,
            List<int> formulaIds,
            bool setIngredientOverlayDescriptionsForCustomer,
            bool initialize,
            int? ingredientPricelistId = null,
            bool shouldOnlyTakeOverrideDimensionId = false,
            int? overrideDimensionId = default,
            bool ignorePermissionCheckOnDimension = false) {
            DomainObjectTypeName = domainObjectTypeName;
            FormulaIds = formulaIds;
            SetIngredientOverlayDescriptionsForCustomer = setIngredientOverlayDescriptionsForCustomer;
            Initialize = initialize;
            IngredientPricelistId = ingredientPricelistId;
            // The override flag and the override id are set independently, and nothing here
            // requires an id when the flag is true.
            ShouldOnlyTakeOverrideDimensionId = shouldOnlyTakeOverrideDimensionId;
            OverrideDimensionId = overrideDimensionId;
            IgnorePermissionCheckOnDimension = ignorePermissionCheckOnDimension;
        }

        public string DomainObjectTypeName { get; }
        /// <summary>
        /// Kept by reference, not copied.
        /// </summary>
        public List<int> FormulaIds { get; }
        public bool SetIngredientOverlayDescriptionsForCustomer { get; }
        public bool Initialize { get; }
        public int? IngredientPricelistId { get; }
        public bool ShouldOnlyTakeOverrideDimensionId { get;  }
        public int? OverrideDimensionId { get;  }
        public bool IgnorePermissionCheckOnDimension { get; set; }
    }
}
