/*
 * Carries one field name and one or more new material values, together with flags for the handler
 * that applies them. The single-value constructor wraps its material, value and framework data
 * into a one-element ValueArgs list. The batch constructor takes that list ready-made. Both
 * constructors share the same flag parameters and defaults. Framework constraint data lives on
 * each ValueArg rather than on the argument.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetMaterialValueArg : CustomFunctionArgument
  {
    /// <summary>
    /// Unlike the other constructors, this leaves ValueArgs null and every flag false, including
    /// CorrectOwnWeight, Correct100Percent and UpdateClones, which the constructors otherwise
    /// default to true.
    /// </summary>
    public FormulaSetMaterialValueArg()
    {
    }

    /// <summary>
    /// Parameters after automaticRunFinancialEquation are optional; correctOwnWeight,
    /// correct100Percent and updateClones default to true, and the remaining flags to false.
    /// </summary>
    public FormulaSetMaterialValueArg(
      FormulaMaterialArg formulaMaterialArg,
      string fieldName,
      object newValue,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation,
      bool correctOwnWeight = true,
      bool shouldUpdatePreviousSolution = false,
      bool alwaysSetPreviousSolution = false,
      bool alwaysSavePreviousSolution = false,
      bool disableCalculateAnalysisAndPrices = false,
      bool correct100Percent = true,
      bool updateClones = true,
      MaterialConstraint frameworkMaterialConstraint = null,
      bool isFrameworkValueOverwritten = false)
    {
      FieldName = fieldName;

      // Wrapping the single value in a list lets the handler process single and batch changes
      // through ValueArgs alone.
      ValueArgs = new List<ValueArg>
      {
        new ValueArg
        {
          FormulaMaterialArg = formulaMaterialArg,
          NewValue = newValue,
          FrameworkMaterialConstraint = frameworkMaterialConstraint,
          IsFrameworkValueOverwritten = isFrameworkValueOverwritten
        }
      };
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
      CorrectOwnWeight = correctOwnWeight;
      ShouldUpdatePreviousSolution = shouldUpdatePreviousSolution;
      AlwaysSetPreviousSolution = alwaysSetPreviousSolution;
      AlwaysSavePreviousSolution = alwaysSavePreviousSolution;
      DisableCalculateAnalysisAndPrices = disableCalculateAnalysisAndPrices;
      Correct100Percent = correct100Percent;
      UpdateClones = updateClones;
    }

    /// <summary>
    /// Batch form with the same flag defaults but no framework parameters, because each ValueArg
    /// carries its own framework constraint and overwrite flag; the list is stored by reference.
    /// </summary>
    public FormulaSetMaterialValueArg(
      string fieldName,
      List<ValueArg> valueArgs,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation,
      bool correctOwnWeight = true,
      bool shouldUpdatePreviousSolution = false,
      bool alwaysSetPreviousSolution = false,
      bool alwaysSavePreviousSolution = false,
      bool disableCalculateAnalysisAndPrices = false,
      bool correct100Percent = true,
      bool updateClones = true)
    {
      FieldName = fieldName;

      ValueArgs = valueArgs;

      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
      CorrectOwnWeight = correctOwnWeight;
      ShouldUpdatePreviousSolution = shouldUpdatePreviousSolution;
      AlwaysSetPreviousSolution = alwaysSetPreviousSolution;
      AlwaysSavePreviousSolution = alwaysSavePreviousSolution;
      DisableCalculateAnalysisAndPrices = disableCalculateAnalysisAndPrices;
      Correct100Percent = correct100Percent;
      UpdateClones = updateClones;
    }

    public string FieldName { get; set; }

    public List<ValueArg> ValueArgs { get; set; }

    public bool DisableCalculateAnalysisAndPrices { get; set; }

    public bool Correct100Percent { get; set; }

    public bool UpdateClones { get; set; }

    public bool AutomaticRunEvaluationEquation { get; set; }

    public bool AutomaticRunFinancialEquation { get; set; }

    public bool CorrectOwnWeight { get; set; }

    public bool ShouldUpdatePreviousSolution { get; set; }

    public bool AlwaysSetPreviousSolution { get; set; }

    public bool AlwaysSavePreviousSolution { get; set; }

    /// <summary>
    /// No constructor sets this, so it stays false unless a caller assigns it.
    /// </summary>
    public bool SkipExceptions { get; set; }

    /// <summary>
    /// One material change: the material, its new value as object so different field types fit, and
    /// optional framework constraint data.
    /// </summary>
    public class ValueArg
    {
      public FormulaMaterialArg FormulaMaterialArg { get; set; }

      public object NewValue { get; set; }

      public MaterialConstraint FrameworkMaterialConstraint { get; set; }

      public bool IsFrameworkValueOverwritten { get; set; }
    }
  }
}
