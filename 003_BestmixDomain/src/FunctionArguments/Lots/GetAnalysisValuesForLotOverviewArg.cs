/*
 * Selects which lots and which nutrients the lot overview reads analysis values for. The
 * parameterless constructor leaves both lists null until they are assigned.
 */
#nullable disable
using Norrorel.Framework.Core;
using System.Collections.Generic;
namespace Bestmix.Domain.FunctionArguments.Lots;

public class GetAnalysisValuesForLotOverviewArg : CustomFunctionArgument
{
    public List<int> LotIds { get; set; }
    public List<int> NutrientIds { get; set; }

    public GetAnalysisValuesForLotOverviewArg()
    {
    }

    public GetAnalysisValuesForLotOverviewArg(List<int> lotIds, List<int> nutrientIds)
    {
        LotIds = lotIds;
        NutrientIds = nutrientIds;
    }
}
