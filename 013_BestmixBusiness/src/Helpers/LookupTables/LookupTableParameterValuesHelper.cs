/*
 * Brings every row of a lookup table's parameter values in line with the table's current input
 * parameters, result parameters and nutrient constraints. For each row, entries whose parameter id
 * or constraint key is no longer defined on the table are removed first. An entry is then added
 * for each defined item the row lacks. Existing entries that remain keep their contents.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.LookupTables
{
    public class LookupTableParameterValuesHelper
    {
        public void RefreshLookupTableParameterValues(LookupTable entity)
        {
            // The id sets are built once and shared by every row; duplicate ids in the table
            // collapse to one entry.
            var availableInputParameterIds = new HashSet<int>(entity.Parameters.InputParameterIds.EntityIds);
            var availableResultParameterIds = new HashSet<int>(entity.Parameters.ResultParameterIds.EntityIds);

            // Keyed by DomainKey, which row values match through NutrientConstraintKey;
            // ToDictionary throws when two constraints share a key.
            var availableNutrientConstraints = entity.Parameters.NutrientConstraints.ToDictionary(x => x.DomainKey);

            foreach (LookupTableParameterValues parameterValues in entity.Parameters.ParameterValues)
            {
                RemoveObsoleteParameters(availableInputParameterIds, parameterValues.InputParameterValues);
                RemoveObsoleteParameters(availableResultParameterIds, parameterValues.ResultParameterValues);
                RemoveObsoleteNutrientConstraints(availableNutrientConstraints, parameterValues.NutrientConstraintValues);

                AddMissingParameters(availableInputParameterIds, parameterValues.InputParameterValues);
                AddMissingParameters(availableResultParameterIds, parameterValues.ResultParameterValues);
                AddMissingNutrientConstraints(availableNutrientConstraints, parameterValues.NutrientConstraintValues);
            }
        }

        private static void RemoveObsoleteParameters(HashSet<int> availableParameterIds, ParameterValueCollection parameterValueCollection)
        {
            // remove parameter values that no longer belong in the list (if they were removed from the list)
            foreach (ParameterValue parameterValue in parameterValueCollection.ToList())
            {
                // The loop runs over a ToList copy, so Remove can change the collection without
                // breaking the enumeration.
                if (!availableParameterIds.Contains(parameterValue.ParameterId))
                {
                    parameterValueCollection.Remove(parameterValue);
                }
            }
        }

        private static void AddMissingParameters(HashSet<int> availableParameterIds, ParameterValueCollection parameterValueCollection)
        {
            // add parameter values that used to belong to the list (when the values were first created)
            foreach (int parameterId in availableParameterIds)
            {
                // A new value is built only to obtain its DomainKey for the lookup, and it is
                // added only when no entry with that key exists.
                var missingParameterValue = new ParameterValue(parameterId);
                if (parameterValueCollection.GetByDomainKey(missingParameterValue.DomainKey) == null)
                {
                    parameterValueCollection.Add(missingParameterValue);
                }
            }
        }

        private static void RemoveObsoleteNutrientConstraints(Dictionary<string, LookupTableNutrientConstraint> availableNutrientConstraints, LookupTableNutrientConstraintValueCollection nutrientConstraintValues)
        {
            // remove nutrient constraint values that no longer belong in the list (if they were removed from the list)
            foreach (LookupTableNutrientConstraintValue nutrientConstraintValue in nutrientConstraintValues.ToList())
            {
                // Row values are matched by NutrientConstraintKey against the keys of the table's
                // constraints.
                if (!availableNutrientConstraints.ContainsKey(nutrientConstraintValue.NutrientConstraintKey))
                {
                    nutrientConstraintValues.Remove(nutrientConstraintValue);
                }
            }
        }

        private static void AddMissingNutrientConstraints(Dictionary<string, LookupTableNutrientConstraint> availableNutrientConstraints, LookupTableNutrientConstraintValueCollection nutrientConstraintValues)
        {
            // add nutrient constraint values that used to belong to the list (when the values were first created)
            foreach (LookupTableNutrientConstraint nutrientConstraint in availableNutrientConstraints.Values)
            {
                var missingNutrientConstraintValue = new LookupTableNutrientConstraintValue(nutrientConstraint);
                // Same pattern as for parameters: a new value is created from the constraint and
                // added only when the row has no entry with that key.
                if (nutrientConstraintValues.GetByDomainKey(missingNutrientConstraintValue.NutrientConstraintKey) == null)
                {
                    nutrientConstraintValues.Add(missingNutrientConstraintValue);
                }
            }
        }
    }
}
