/*
 * Carries a formula and two flags to a refresh operation. The Formula property is skipped by
 * Newtonsoft.Json, so when the argument is serialized the formula travels only as the string in
 * FormulaJson. That string is built from the formula the first time it is read, unless a value has
 * been assigned to FormulaJson before then.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaRefreshFormulaRelatedDataArg : CustomFunctionArgument
  {
    /// <summary>
    /// Holds the JSON text for FormulaJson; replaced as a whole when FormulaJson is assigned.
    /// </summary>
    private Lazy<string> _lazyJson;

    public FormulaRefreshFormulaRelatedDataArg(Formula formula, bool applyProductionProperties, bool processIncludes)
    {
      Formula = formula;

      // Deferring the call means the formula is only converted if FormulaJson is actually read;
      // the lambda captures the constructor's formula parameter.
      _lazyJson = new Lazy<string>(
        () =>
        {
          return formula.ToJsonWithoutRelatedData();
        });

      ApplyProductionProperties = applyProductionProperties;
      ProcessIncludes = processIncludes;
    }

    [JsonIgnore]
    public Formula Formula { get; private set; }

    public string FormulaJson
    {
      get { return _lazyJson.Value; }
      // An assigned string replaces any conversion not yet run; later reads return exactly that
      // value.
      set { _lazyJson = new Lazy<string>(() => { return value; }); }
    }

    public bool ApplyProductionProperties { get; private set; }

    public bool ProcessIncludes { get; set; }
  }
}
