/*
 * Returns the label creation data: a flag for whether recipe label settings exist, plus product
 * master rows. The constructor starts the row list empty rather than null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetCreateLabelsDataResult : CustomFunctionArgument
    {
        public RecipeGetCreateLabelsDataResult()
        {
            CreateLabelsProductMasterRows = new List<CreateLabelsProductMasterRow>();
        }

        public bool HasRecipeLabelSettings { get; set; }
        public List<CreateLabelsProductMasterRow> CreateLabelsProductMasterRows { get; set; }
    }
}
