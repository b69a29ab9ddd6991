/*
 * Maps a formula's total weight for scripts: reads pass the stored value through unchanged, while
 * writes run the total-weight routine on the parent formula synchronously and return the weight it
 * leaves behind.
 */
using Norrorel.Framework.Scripting.Converters;
using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using System;

namespace Bestmix.Business.Equations.ScriptValueConverters;

public class TotalWeightScriptConverter : NorrorelScriptValueConverter<Formula, Double?>, ITotalWeightScriptConverter
{
    private readonly ISharedBusinessServices _sharedBusinessServices;

    public TotalWeightScriptConverter(ISharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
    }

    public override double? ConvertGet(Formula parent, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        return propvalue;
    }

    public override double? ConvertSet(Formula parent, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // Each write creates a new executor, gives it the shared services and binds it to the
        // parent formula before the routine runs.
        var executor = new FormulaSetTotalWeight();
        executor.Init(_sharedBusinessServices);
        executor.Entity = parent;
        AsyncHelpers.RunSync(async () =>
        {
            await executor.DoFormulaSetTotalWeight(new FormulaSetTotalWeightArg(propvalue, false, false, parent.RecalculateTotalTo100Percent, default(OptimizationType)));
        });
        // Returns the formula's visual total weight after the routine, which need not equal the
        // value that was assigned.
        return parent.VisualTotalWeight;
    }
}
