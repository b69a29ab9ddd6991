/*
 * Requests list products for a set of product master ids, limited to a given number of versions.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.DomainObjects.Formulas;

using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class GetListProductsByProductMasterIdsAndAmountOfVersionsArg : CustomFunctionArgument
    {
        public GetListProductsByProductMasterIdsAndAmountOfVersionsArg(List<int?> productMasterIds, int amountOfVersions)
        {
            ProductMasterIds = productMasterIds;
            AmountOfVersions = amountOfVersions;
        }

        /// <summary>
        /// The element type is int?, so the list may hold null entries next to real ids.
        /// </summary>
        public List<int?> ProductMasterIds { get; set; }

        public int AmountOfVersions { get; set; }
    }
}
