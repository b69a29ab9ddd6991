/*
 * Snapshots and restores parameter values by copying between the persisted and serialized-visual
 * slots and their reference slots. Calling Set and later Restore puts each value back to its state
 * at Set time. Reset clears the reference slots, so a Restore after Reset writes nulls into the
 * live slots.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Calculation
{
	public class ParameterReferenceHelper
	{
		public void SetParameterReferenceValues(IEnumerable<ParameterValue> parameterValues)
		{
			foreach(var parameterValue in parameterValues)
			{
				// Raw and visual values are copied together so the snapshot stays a matching pair.
				parameterValue.PersistedReferenceValue = parameterValue.PersistedValue;
				parameterValue.SerializedReferenceVisualValue = parameterValue.SerializedVisualValue;
			}
		}

		public void RestoreParameterReferenceValues(IEnumerable<ParameterValue> parameterValues)
		{
			foreach(var parameterValue in parameterValues)
			{
				parameterValue.PersistedValue = parameterValue.PersistedReferenceValue;
				parameterValue.SerializedVisualValue = parameterValue.SerializedReferenceVisualValue;
			}
		}

		public void ResetParameterReferenceValues(IEnumerable<ParameterValue> parameterValues)
		{
			foreach(var parameterValue in parameterValues)
			{
				parameterValue.PersistedReferenceValue = null;
				parameterValue.SerializedReferenceVisualValue = null;
			}
		}
	}
}
