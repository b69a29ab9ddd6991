/*
 * Argument object carrying a linked active product id and its product rows. Its properties are
 * read-only after construction.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaGetLinkedProductRowModelsResult : CustomFunctionArgument
    {
        public FormulaGetLinkedProductRowModelsResult() { }

        /// <summary>
        /// The properties are get-only, so Newtonsoft uses this constructor and matches its
        /// parameter names to the JSON. The parameterless constructor leaves the id at 0 and the
        /// list null.
        /// </summary>
        [JsonConstructor]
        public FormulaGetLinkedProductRowModelsResult(int linkedActiveProductId, List<ProductRowModel> products)
        {
            LinkedActiveProductId = linkedActiveProductId;
            Products = products;
        }

        public int LinkedActiveProductId { get; }
        public List<ProductRowModel> Products { get; }
    }
}
