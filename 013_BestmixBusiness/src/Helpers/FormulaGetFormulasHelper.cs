/*
 * Fetches formulas of a chosen formula type through the API layer and deserializes the JSON reply.
 * On request, it links each formula to the formula cache that came back with them.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers;

public class FormulaGetFormulasHelper
{
    private readonly ICanExecuteApiFunction _canExecuteApiFunction;

    public FormulaGetFormulasHelper(ICanExecuteApiFunction canExecuteApiFunction)
    {
        _canExecuteApiFunction = canExecuteApiFunction;
    }

    public async Task<List<T>> GetFormulas<T>(FormulaGetFormulasArg arg) where T : Formula, new()
    {
        // A fresh, empty T is handed to the API call along with the argument.
        var result = (await _canExecuteApiFunction.ExecuteFunction(ApiFunction.FormulaGetFormulas, new T(), arg, null)).Result;
        FormulaGetFormulasResult<T> formulaGetFormulasResult = result.Json.FromJson<FormulaGetFormulasResult<T>>();
        // The shared cache is attached only when initialization is requested. Otherwise the
        // formulas are returned without a cache.
        if (arg.Initialize)
        {
            foreach (T formula in formulaGetFormulasResult.Formulas)
            {
                formula.FormulaRelatedData.FormulaCache = formulaGetFormulasResult.FormulaCache;
            }
        }

        return formulaGetFormulasResult.Formulas;
    }
}
