using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries one or more material price changes for a single price field, plus flags for running
  /// the financial equation and for the prices to revert.
  /// </summary>
  public class FormulaSetMaterialPriceArg : CustomFunctionArgument
  {
    /// <summary>
    /// Leaves ValueArgs null, so a caller using this constructor must assign the list before the
    /// argument is read.
    /// </summary>
    public FormulaSetMaterialPriceArg()
    {
    }

    public FormulaSetMaterialPriceArg(
      FormulaMaterialArg formulaMaterial,
      double? visualPrice,
      string fieldName,
      bool executeFinancialEquation,
      bool setPricesToRevert)
    {
      FieldName = fieldName;

      // A single material and price are wrapped into a one-element list, so handlers can treat
      // single and batch updates the same way.
      ValueArgs = new List<ValueArg>
      {
        new ValueArg
        {
          FormulaMaterial = formulaMaterial,
          VisualPrice = visualPrice
        }
      };

      ExecuteFinancialEquation = executeFinancialEquation;

      SetPricesToRevert = setPricesToRevert;
    }

    /// <summary>
    /// Batch form: the caller's list is stored by reference, and setPricesToRevert defaults to
    /// false here while it is required in the single-value form.
    /// </summary>
    public FormulaSetMaterialPriceArg(
      string fieldName,
      List<ValueArg> valueArgs,
      bool executeFinancialEquation,
      bool setPricesToRevert = false)
    {
      FieldName = fieldName;

      ValueArgs = valueArgs;

      ExecuteFinancialEquation = executeFinancialEquation;

      SetPricesToRevert = setPricesToRevert;
    }

    public string FieldName { get; set; }

    public List<ValueArg> ValueArgs { get; set; }

    public bool ExecuteFinancialEquation { get; set; }

    public bool SetPricesToRevert { get; set; }

    /// <summary>
    /// Pairs a formula material with the new price to show; a null price clears it.
    /// </summary>
    public class ValueArg
    {
      public FormulaMaterialArg FormulaMaterial { get; set; }

      public double? VisualPrice { get; set; }
    }
  }
}
