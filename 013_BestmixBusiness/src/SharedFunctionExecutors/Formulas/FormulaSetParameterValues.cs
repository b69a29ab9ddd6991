/*
 * Merges a JSON list of parameter values into the formula's own parameter values. A parameter
 * calculator is built over the existing values first. Then each incoming value that reports
 * HasValue is either added, when no existing value shares its DomainKey, or merged slot by slot
 * into the existing one. The merge only writes a visual, target, minimum or maximum slot that
 * ParameterHasValue reports empty on the existing value and set on the incoming one.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
  [ExecutesSharedFunction(nameof(Domain.SharedFunctions.SharedFunction.FormulaSetParameterValues), false)]
  public class FormulaSetParameterValues : BestmixSharedFunctionExecutor<Formula>
  {
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
      // One helper instance serves both the calculator build and every merge below.
      var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);

      // Built before the loop, so it works from Entity.ParameterValues as they were before any
      // incoming value is added or merged.
      await ParameterCalculatorFactory.BuildParameterCalculator(Entity.ParameterValues, BusinessServices, parameterValueHelper);

      // Incoming entries without a value are dropped here and never reach the collection, so a
      // list holding only empty entries leaves the entity unchanged.
      var parameterValueCollection = args.Json.FromJson<ParameterValueCollection>().Where(x => x.HasValue);
      foreach (ParameterValue parameterValue in parameterValueCollection)
      {
        // The DomainKey lookup alone decides between merging into an existing value and adding the
        // incoming one as a new entry.
        var existingParameterValue = Entity.ParameterValues.GetByDomainKey(parameterValue.DomainKey);
        if (existingParameterValue != null)
        {
          MergeParentParameterValue(parameterValue, existingParameterValue, parameterValueHelper);
        }
        else
        {
          Entity.ParameterValues.Add(parameterValue);
        }
      }

      return FunctionResponse.Ok();
    }

    /// <summary>
    /// Each of the four slots is handled the same way: the existing value keeps its own slot when
    /// it has one, and takes the incoming slot only when that slot has a value. For example, an
    /// existing value with target set and minimum empty, merged with an incoming value carrying
    /// both, keeps its target and gets the incoming minimum. The test reads the persisted string of
    /// each slot, while the value copied is the parsed property, which is Value for the visual
    /// slot.
    /// </summary>
    private void MergeParentParameterValue(ParameterValue parentParameterValue, ParameterValue existingParameterValue, ParameterValueHelper parameterValueHelper)
    {
      if (ParameterHasValue(existingParameterValue, ParameterType.VisualValue, existingParameterValue.PersistedValue, parameterValueHelper) == false)
      {
        if (ParameterHasValue(parentParameterValue, ParameterType.VisualValue, parentParameterValue.PersistedValue, parameterValueHelper))
        {
          parameterValueHelper.SetValueForTypeAndCalculateVisualValue(existingParameterValue, parentParameterValue.Value, ParameterType.VisualValue);
        }
      }
      if (ParameterHasValue(existingParameterValue, ParameterType.TargetValue, existingParameterValue.TargetPersistedValue, parameterValueHelper) == false)
      {
        if (ParameterHasValue(parentParameterValue, ParameterType.TargetValue, parentParameterValue.TargetPersistedValue, parameterValueHelper))
        {
          parameterValueHelper.SetValueForTypeAndCalculateVisualValue(existingParameterValue, parentParameterValue.TargetValue, ParameterType.TargetValue);
        }
      }
      if (ParameterHasValue(existingParameterValue, ParameterType.MinimumValue, existingParameterValue.MinimumPersistedValue, parameterValueHelper) == false)
      {
        if (ParameterHasValue(parentParameterValue, ParameterType.MinimumValue, parentParameterValue.MinimumPersistedValue, parameterValueHelper))
        {
          parameterValueHelper.SetValueForTypeAndCalculateVisualValue(existingParameterValue, parentParameterValue.MinimumValue, ParameterType.MinimumValue);
        }
      }
      if (ParameterHasValue(existingParameterValue, ParameterType.MaximumValue, existingParameterValue.MaximumPersistedValue, parameterValueHelper) == false)
      {
        if (ParameterHasValue(parentParameterValue, ParameterType.MaximumValue, parentParameterValue.MaximumPersistedValue, parameterValueHelper))
        {
          parameterValueHelper.SetValueForTypeAndCalculateVisualValue(existingParameterValue, parentParameterValue.MaximumValue, ParameterType.MaximumValue);
        }
      }

    }

    /// <summary>
    /// Decides whether a slot counts as set from that slot's persisted string. Multi-language text
    /// in the visual or target slot counts only when it parses to a non-empty text. A null string
    /// gives null, which is not equal to false, so the result is false.
    /// </summary>
    private bool ParameterHasValue(ParameterValue parameterValue, ParameterType parameterType, string persistedValue, ParameterValueHelper parameterValueHelper)
    {
      if (parameterType == ParameterType.VisualValue || parameterType == ParameterType.TargetValue)
      {
        if (parameterValue.DataTypeName == NorrorelDataType.MultiLanguageText.Name && parameterValue.DataTypeName != NorrorelDataType.MultiLanguageTextFieldList.Name)
        {
          return persistedValue?.FromJson<MultiLanguageText>()?.IsEmpty() == false;
        }
      }

      // Table data in the visual slot counts only when at least one row has values, so a table
      // string that parses to null, or holds only empty rows, counts as unset.
      if (parameterType == ParameterType.VisualValue)
      {
        if (parameterValue.DataTypeName == NorrorelDataType.Table.Name && persistedValue.IsNotNullOrEmpty())
        {
          var tableParameterValue =  persistedValue.FromJson<TableParameterValue>();
          if (tableParameterValue != null)
          {
            return tableParameterValue.TableParameterRowCollection.Any(r => r.HasValues);
          }

          return false;
        }
      }

      // For every other case, any non-empty string counts, so a persisted "0" is treated as set
      // and blocks the merge for that slot.
      return persistedValue.IsNotNullOrEmpty();
    }

  }
}
