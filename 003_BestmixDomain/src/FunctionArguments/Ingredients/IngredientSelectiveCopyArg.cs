/*
 * Argument for a selective copy from a source ingredient id to a target ingredient id, limited to
 * the given selection items. All three remain editable through setters.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class IngredientSelectiveCopyArg : CustomFunctionArgument
{
    public IngredientSelectiveCopyArg(int sourceId, int targetId, List<IngredientSelectionItem> selectionItems)
    {
        SourceId = sourceId;
        TargetId = targetId;
        SelectionItems = selectionItems;
    }

    public int SourceId { get; set; }

    public int TargetId { get; set; }

    public List<IngredientSelectionItem> SelectionItems { get; set; }
}
