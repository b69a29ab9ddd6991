/*
 * Returns product master rows for export in a concrete List rather than an IList; the property
 * cannot be reassigned, but the list stays mutable.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetExtraIngredientDataForExportResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetExtraIngredientDataForExportResult(List<RecipeMultiblendProductMasterForExportDataRowModel> productMasterData)
        {
            ProductMasterData = productMasterData;
        }

        public List<RecipeMultiblendProductMasterForExportDataRowModel> ProductMasterData { get; }
    }
}
