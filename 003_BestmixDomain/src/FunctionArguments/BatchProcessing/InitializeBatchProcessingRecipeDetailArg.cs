/*
 * Input for initializing recipe detail batch processing. It carries four boolean switches named
 * for animal type, site product and version changes, and the rows, which start as an empty list.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class InitializeBatchProcessingRecipeDetailArg : CustomFunctionArgument
    {
        public bool ChangeAnimalType { get; set; }
        public bool ChangeAnimalTypeUpdateProducts { get; set; }
        public bool ChangeSiteUpdateProducts { get; set; }
        public bool ChangeVersion { get; set; }
        public List<BatchProcessingRecipeDetailRow> Rows { get; set; } = new List<BatchProcessingRecipeDetailRow>();
    }
}
