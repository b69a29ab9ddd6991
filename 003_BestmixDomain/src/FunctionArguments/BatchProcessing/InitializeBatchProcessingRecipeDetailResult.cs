/*
 * Output of recipe detail initialization: rows, the domain keys of existing recipes and product
 * masters, product masters grouped under integer recipe ids, and product master info. Every member
 * starts as an empty instance, so a consumer sees empty rather than null unless a setter assigns
 * null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class InitializeBatchProcessingRecipeDetailResult : CustomFunctionArgument
    {
        public List<BatchProcessingRecipeDetailRow> Rows { get; set; } = new List<BatchProcessingRecipeDetailRow>();
        public List<string> ExistingRecipeDomainKeys { get; set; } = new List<string>();
        public List<string> ExistingProductMasterDomainKeys { get; set; } = new List<string>();

        public Dictionary<int, List<ListProductMaster>> ProductMastersByRecipeId { get; set; } = new Dictionary<int, List<ListProductMaster>>();
        public BatchProcessingRecipeDetailProductMasterInfo ProductMasterInfo { get; set; } = new BatchProcessingRecipeDetailProductMasterInfo();
    }
}
