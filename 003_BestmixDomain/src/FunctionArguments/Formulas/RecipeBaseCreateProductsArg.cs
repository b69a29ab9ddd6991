/*
 * Carries everything needed to create products for a recipe: the products, the product master ids
 * to send, the main recipe id, and a price list id per product master id. It also holds a label
 * generation flag and, optionally, linked tags, labels and a set of product master ids. The class
 * is sealed and every property is settable.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public sealed class RecipeBaseCreateProductsArg : CustomFunctionArgument
    {
        /// <summary>
        /// Json.NET uses this constructor when deserializing, matching JSON properties to
        /// parameters by name. The last three parameters default to null when omitted, so receivers
        /// must allow for null tags, labels and id set.
        /// </summary>
        [JsonConstructor]
        public RecipeBaseCreateProductsArg(
            List<Product> products,
            List<int> productMasterIdsToSend,
            int mainRecipeId,
            Dictionary<int, int> productMasterIdWithPriceListId,
            bool canGenerateLabels,
            List<ListTag> linkedTags = null,
            List<Label> labels = null,
            HashSet<int> productMasterIdsToSetValidTillDateForPreviousProductFor = null)
        {
            Products = products;
            ProductMasterIdsToSend = productMasterIdsToSend;
            MainRecipeId = mainRecipeId;
            ProductMasterIdWithPriceListId = productMasterIdWithPriceListId;
            CanGenerateLabels = canGenerateLabels;
            LinkedTags = linkedTags;
            Labels = labels;
            ProductMasterIdsToSetValidTillDateForPreviousProductFor = productMasterIdsToSetValidTillDateForPreviousProductFor;
        }

        public List<Product> Products { get; set; }
        public List<int> ProductMasterIdsToSend { get; set; }
        public int MainRecipeId { get; set; }
        public Dictionary<int, int> ProductMasterIdWithPriceListId { get; set; }
        public bool CanGenerateLabels { get; set; }
        public List<ListTag> LinkedTags { get; set; }
        public List<Label> Labels { get; set; }
        public HashSet<int> ProductMasterIdsToSetValidTillDateForPreviousProductFor { get; set; }
    }
}
