using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.FunctionArguments.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.Stocklists;

/// <summary>
/// Registered under this shared function name but declares no Execute override, so any behaviour
/// comes from the base executor.
/// </summary>
[ExecutesSharedFunction("StocklistSaveStocklistSiteValues")]
public class StocklistSaveStocklistSiteValues : BestmixSharedFunctionExecutor<Stocklist>
{
}
