/*
 * Argument listing temporary store ids to save after a preview. The parameterless constructor
 * leaves the list null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ImportExport;

public class SaveAfterPreviewArg : CustomFunctionArgument
{
    public SaveAfterPreviewArg() { }

    public SaveAfterPreviewArg(List<int> tempStoreIds)
    {
        TempStoreIds = tempStoreIds;
    }

    public List<int> TempStoreIds { get; set; }
}
