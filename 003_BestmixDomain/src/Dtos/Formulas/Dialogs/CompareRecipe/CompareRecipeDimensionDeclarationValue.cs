/*
 * Holds the numeric figures of one labeling ingredient detail row, and for each figure its
 * difference from another instance of the same type. The second constructor copies eleven figures
 * from the row, multiplying the six minimum and maximum figures by 100. It then builds one
 * editable integer PriorityData entry per given priority id, fills in the row's priority numbers,
 * and calls SetDifferences last. SetDifferences passes each source/target pair to
 * CompareDifferenceHelper.CalculateDifferences and stores the DifferenceValue and DifferencePerc
 * results in a matching pair of properties. Every setter ignores an unchanged value and otherwise
 * raises NotifyOfPropertyChange.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
	/// <summary>
	/// Each compared figure has three kinds of members: the figure itself, set from the detail row;
	/// a Difference; and a DifferencePerc. The Difference and DifferencePerc are filled only
	/// through SetDifferences, never by the figure's own setter.
	/// </summary>
	public class CompareRecipeDimensionDeclarationValue : OverwritableObject
	{
		/// <summary>
		/// Leaves every figure and difference null and Priorities as an empty dictionary, so the
		/// caller must fill them in itself.
		/// </summary>
		public CompareRecipeDimensionDeclarationValue()
		{
		}

		/// <summary>
		/// sourceDeclarationValue is the value this one is compared against. When it is omitted,
		/// every source figure handed to the helper is null. priorityIds decides which keys
		/// Priorities will contain, whether or not the row supplies a number for them.
		/// </summary>
		public CompareRecipeDimensionDeclarationValue(LabelingListOfIngredientDetailRow labelingListOfIngredientDetailRow, HashSet<int> priorityIds, CompareRecipeDimensionDeclarationValue sourceDeclarationValue = null)
		{
			// A null row makes each null-conditional read yield null, so all eleven figures become
			// null. Priorities still gets one empty entry per priority id.
			Value = labelingListOfIngredientDetailRow?.Value;
			Target = labelingListOfIngredientDetailRow?.TargetValue;
			RehydratedValue = labelingListOfIngredientDetailRow?.NonHydratedValue;
			NonWaterValue = labelingListOfIngredientDetailRow?.NonWaterValue;
			// The multiplication is lifted over double?, so a null bound stays null instead of
			// becoming 0. For example, a NonWaterMinimum of 0.25 is stored as 25, while Value,
			// Target and the other non-bound figures are copied unscaled.
			NonWaterValueMinimum = labelingListOfIngredientDetailRow?.NonWaterMinimum * 100;
			NonWaterValueMaximum = labelingListOfIngredientDetailRow?.NonWaterMaximum * 100;
			NonWater = labelingListOfIngredientDetailRow?.NonWaterHydratedValue;
			// RehydratedMinimum and Minimum both come from row.Minimum times 100, and
			// RehydratedMaximum and Maximum both from row.Maximum times 100. Their differences
			// therefore match whenever the source carries matching figures too.
			RehydratedMinimum = labelingListOfIngredientDetailRow?.Minimum * 100;
			RehydratedMaximum = labelingListOfIngredientDetailRow?.Maximum * 100;
			Minimum = labelingListOfIngredientDetailRow?.Minimum * 100;
			Maximum = labelingListOfIngredientDetailRow?.Maximum * 100;

			// priorityIds must not be null, because foreach over null throws
			// NullReferenceException. Being a HashSet, it cannot hold a duplicate id, which keeps
			// Dictionary.Add from throwing on a repeated key.
			foreach (var priorityId in priorityIds)
			{
				// Every entry starts as a whole-number integer with zero decimals and IsReadOnly
				// false. Its Value is left unset until the row supplies one.
				Priorities.Add(priorityId, new PriorityData() {DataType = NorrorelDataType.NumericInt, NumberOfDecimals = 0, IsReadOnly = false});
			}

			if (labelingListOfIngredientDetailRow?.Priorities != null)
			{
				// Each row priority id must already be a key taken from priorityIds, or the
				// indexer throws KeyNotFoundException. Ids in priorityIds that the row does not
				// list keep an unset Value.
				foreach (var priorityRow in labelingListOfIngredientDetailRow.Priorities)
				{
					Priorities[priorityRow.Id].Value = priorityRow.Priority;
				}
			}

			// This runs after all figures are assigned because SetDifferences reads them as the
			// target side. Moving it earlier would compute every difference against null targets.
			SetDifferences(sourceDeclarationValue);
		}

		private double? _value;

		/// <summary>
		/// All setters in this class follow the same pattern. Equals on boxed double? treats null
		/// and null, and NaN and NaN, as equal, so those assignments raise no change notification.
		/// Changing a figure here does not refresh its Difference properties, so SetDifferences
		/// must be called again.
		/// </summary>
		public double? Value
		{
			get => _value;
			set
			{
				if (Equals(_value, value)) return;
				_value = value;
				NotifyOfPropertyChange(nameof(Value));
			}
		}

		private double? _target;

		public double? Target
		{
			get => _target;
			set
			{
				if (Equals(_target, value)) return;
				_target = value;
				NotifyOfPropertyChange(nameof(Target));
			}
		}

		private double? _minimum;

		public double? Minimum
		{
			get => _minimum;
			set
			{
				if (Equals(_minimum, value)) return;
				_minimum = value;
				NotifyOfPropertyChange(nameof(Minimum));
			}
		}

		private double? _maximum;

		public double? Maximum
		{
			get => _maximum;
			set
			{
				if (Equals(_maximum, value)) return;
				_maximum = value;
				NotifyOfPropertyChange(nameof(Maximum));
			}
		}

		private double? _nonWater;

		public double? NonWater
		{
			get => _nonWater;
			set
			{
				if (Equals(_nonWater, value)) return;
				_nonWater = value;
				NotifyOfPropertyChange(nameof(NonWater));
			}
		}

		private double? _rehydratedValue;

		public double? RehydratedValue
		{
			get => _rehydratedValue;
			set
			{
				if (Equals(_rehydratedValue, value)) return;
				_rehydratedValue = value;
				NotifyOfPropertyChange(nameof(RehydratedValue));
			}
		}

		private double? _rehydratedMinimum;

		public double? RehydratedMinimum
		{
			get => _rehydratedMinimum;
			set
			{
				if (Equals(_rehydratedMinimum, value)) return;
				_rehydratedMinimum = value;
				NotifyOfPropertyChange(nameof(RehydratedMinimum));
			}
		}

		private double? _rehydratedMaximum;

		public double? RehydratedMaximum
		{
			get => _rehydratedMaximum;
			set
			{
				if (Equals(_rehydratedMaximum, value)) return;
				_rehydratedMaximum = value;
				NotifyOfPropertyChange(nameof(RehydratedMaximum));
			}
		}

		private double? _nonWaterValue;

		public double? NonWaterValue
		{
			get => _nonWaterValue;
			set
			{
				if (Equals(_nonWaterValue, value)) return;
				_nonWaterValue = value;
				NotifyOfPropertyChange(nameof(NonWaterValue));
			}
		}

		private double? _nonWaterValueMinimum;

		public double? NonWaterValueMinimum
		{
			get => _nonWaterValueMinimum;
			set
			{
				if (Equals(_nonWaterValueMinimum, value)) return;
				_nonWaterValueMinimum = value;
				NotifyOfPropertyChange(nameof(NonWaterValueMinimum));
			}
		}

		private double? _nonWaterValueMaximum;

		public double? NonWaterValueMaximum
		{
			get => _nonWaterValueMaximum;
			set
			{
				if (Equals(_nonWaterValueMaximum, value)) return;
				_nonWaterValueMaximum = value;
				NotifyOfPropertyChange(nameof(NonWaterValueMaximum));
			}
		}

		/// <summary>
		/// The setter compares dictionary references, so assigning the same instance is ignored.
		/// Adding, removing or editing entries inside the dictionary raises no notification for
		/// Priorities.
		/// </summary>
		private Dictionary<int, PriorityData> _priorities = new Dictionary<int, PriorityData>();

		public Dictionary<int, PriorityData> Priorities
		{
			get => _priorities;
			set
			{
				if (Equals(_priorities, value)) return;
				_priorities = value;
				NotifyOfPropertyChange(nameof(Priorities));
			}
		}

		/// <summary>
		/// The argument is the source side and this instance's current figures are the target side.
		/// All eleven pairs are recalculated on every call, so it can be run again after figures
		/// change or against a different source. Passing null sends null as every source value.
		/// </summary>
		public void SetDifferences(CompareRecipeDimensionDeclarationValue sourceDeclarationValue)
		{
			SetDifferencesValue(sourceDeclarationValue?.Value, Value);
			SetDifferencesTarget(sourceDeclarationValue?.Target, Target);
			SetDifferencesMinimum(sourceDeclarationValue?.Minimum, Minimum);
			SetDifferencesMaximum(sourceDeclarationValue?.Maximum, Maximum);
			SetDifferencesNonWater(sourceDeclarationValue?.NonWater, NonWater);
			SetDifferencesRehydratedValue(sourceDeclarationValue?.RehydratedValue, RehydratedValue);
			SetDifferencesRehydratedMinimum(sourceDeclarationValue?.RehydratedMinimum, RehydratedMinimum);
			SetDifferencesRehydratedMaximum(sourceDeclarationValue?.RehydratedMaximum, RehydratedMaximum);
			SetDifferencesNonWaterValue(sourceDeclarationValue?.NonWaterValue, NonWaterValue);
			SetDifferencesNonWaterValueMinimum(sourceDeclarationValue?.NonWaterValueMinimum, NonWaterValueMinimum);
			SetDifferencesNonWaterValueMaximum(sourceDeclarationValue?.NonWaterValueMaximum, NonWaterValueMaximum);
		}

		private double? _valueDifference;

		/// <summary>
		/// Filled only by SetDifferencesValue from the helper's DifferenceValue. It stays null
		/// after the parameterless constructor until SetDifferences runs.
		/// </summary>
		public double? ValueDifference
		{
			get => _valueDifference;
			set
			{
				if (Equals(_valueDifference, value)) return;
				_valueDifference = value;
				NotifyOfPropertyChange(nameof(ValueDifference));
			}
		}

		private double? _valueDifferencePerc;

		public double? ValueDifferencePerc
		{
			get => _valueDifferencePerc;
			set
			{
				if (Equals(_valueDifferencePerc, value)) return;
				_valueDifferencePerc = value;
				NotifyOfPropertyChange(nameof(ValueDifferencePerc));
			}
		}

		/// <summary>
		/// Each SetDifferences method makes one helper call and copies both results into its own
		/// property pair. The exact arithmetic, including null handling, lies in
		/// CompareDifferenceHelper.CalculateDifferences.
		/// </summary>
		private void SetDifferencesValue(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			ValueDifference = differences.DifferenceValue;
			ValueDifferencePerc = differences.DifferencePerc;
		}

		private double? _targetDifference;

		public double? TargetDifference
		{
			get => _targetDifference;
			set
			{
				if (Equals(_targetDifference, value)) return;
				_targetDifference = value;
				NotifyOfPropertyChange(nameof(TargetDifference));
			}
		}

		private double? _targetDifferencePerc;

		public double? TargetDifferencePerc
		{
			get => _targetDifferencePerc;
			set
			{
				if (Equals(_targetDifferencePerc, value)) return;
				_targetDifferencePerc = value;
				NotifyOfPropertyChange(nameof(TargetDifferencePerc));
			}
		}

		/// <summary>
		/// Same as SetDifferencesValue, but writes Target's pair into TargetDifference and
		/// TargetDifferencePerc.
		/// </summary>
		private void SetDifferencesTarget(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			TargetDifference = differences.DifferenceValue;
			TargetDifferencePerc = differences.DifferencePerc;
		}

		private double? _minimumDifference;

		public double? MinimumDifference
		{
			get => _minimumDifference;
			set
			{
				if (Equals(_minimumDifference, value)) return;
				_minimumDifference = value;
				NotifyOfPropertyChange(nameof(MinimumDifference));
			}
		}

		private double? _minimumDifferencePerc;

		public double? MinimumDifferencePerc
		{
			get => _minimumDifferencePerc;
			set
			{
				if (Equals(_minimumDifferencePerc, value)) return;
				_minimumDifferencePerc = value;
				NotifyOfPropertyChange(nameof(MinimumDifferencePerc));
			}
		}

		/// <summary>
		/// Compares the Minimum figures, which the constructor has already multiplied by 100.
		/// </summary>
		private void SetDifferencesMinimum(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			MinimumDifference = differences.DifferenceValue;
			MinimumDifferencePerc = differences.DifferencePerc;
		}

		private double? _maximumDifference;

		public double? MaximumDifference
		{
			get => _maximumDifference;
			set
			{
				if (Equals(_maximumDifference, value)) return;
				_maximumDifference = value;
				NotifyOfPropertyChange(nameof(MaximumDifference));
			}
		}

		private double? _maximumDifferencePerc;

		public double? MaximumDifferencePerc
		{
			get => _maximumDifferencePerc;
			set
			{
				if (Equals(_maximumDifferencePerc, value)) return;
				_maximumDifferencePerc = value;
				NotifyOfPropertyChange(nameof(MaximumDifferencePerc));
			}
		}

		/// <summary>
		/// Compares the Maximum figures, which the constructor has already multiplied by 100.
		/// </summary>
		private void SetDifferencesMaximum(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			MaximumDifference = differences.DifferenceValue;
			MaximumDifferencePerc = differences.DifferencePerc;
		}

		private double? _nonWaterDifference;

		public double? NonWaterDifference
		{
			get => _nonWaterDifference;
			set
			{
				if (Equals(_nonWaterDifference, value)) return;
				_nonWaterDifference = value;
				NotifyOfPropertyChange(nameof(NonWaterDifference));
			}
		}

		private double? _nonWaterDifferencePerc;

		public double? NonWaterDifferencePerc
		{
			get => _nonWaterDifferencePerc;
			set
			{
				if (Equals(_nonWaterDifferencePerc, value)) return;
				_nonWaterDifferencePerc = value;
				NotifyOfPropertyChange(nameof(NonWaterDifferencePerc));
			}
		}

		/// <summary>
		/// Compares NonWater, which the constructor fills from the row's NonWaterHydratedValue.
		/// </summary>
		private void SetDifferencesNonWater(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			NonWaterDifference = differences.DifferenceValue;
			NonWaterDifferencePerc = differences.DifferencePerc;
		}

		private double? _rehydratedValueDifference;

		public double? RehydratedValueDifference
		{
			get => _rehydratedValueDifference;
			set
			{
				if (Equals(_rehydratedValueDifference, value)) return;
				_rehydratedValueDifference = value;
				NotifyOfPropertyChange(nameof(RehydratedValueDifference));
			}
		}

		private double? _rehydratedValueDifferencePerc;

		public double? RehydratedValueDifferencePerc
		{
			get => _rehydratedValueDifferencePerc;
			set
			{
				if (Equals(_rehydratedValueDifferencePerc, value)) return;
				_rehydratedValueDifferencePerc = value;
				NotifyOfPropertyChange(nameof(RehydratedValueDifferencePerc));
			}
		}

		/// <summary>
		/// Compares RehydratedValue, which the constructor fills from the row's NonHydratedValue.
		/// </summary>
		private void SetDifferencesRehydratedValue(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			RehydratedValueDifference = differences.DifferenceValue;
			RehydratedValueDifferencePerc = differences.DifferencePerc;
		}

		private double? _rehydratedMinimumDifference;

		public double? RehydratedMinimumDifference
		{
			get => _rehydratedMinimumDifference;
			set
			{
				if (Equals(_rehydratedMinimumDifference, value)) return;
				_rehydratedMinimumDifference = value;
				NotifyOfPropertyChange(nameof(RehydratedMinimumDifference));
			}
		}

		private double? _rehydratedMinimumDifferencePerc;

		public double? RehydratedMinimumDifferencePerc
		{
			get => _rehydratedMinimumDifferencePerc;
			set
			{
				if (Equals(_rehydratedMinimumDifferencePerc, value)) return;
				_rehydratedMinimumDifferencePerc = value;
				NotifyOfPropertyChange(nameof(RehydratedMinimumDifferencePerc));
			}
		}

		/// <summary>
		/// Compares RehydratedMinimum, which holds the same scaled row.Minimum as Minimum.
		/// </summary>
		private void SetDifferencesRehydratedMinimum(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			RehydratedMinimumDifference = differences.DifferenceValue;
			RehydratedMinimumDifferencePerc = differences.DifferencePerc;
		}

		private double? _rehydratedMaximumDifference;

		public double? RehydratedMaximumDifference
		{
			get => _rehydratedMaximumDifference;
			set
			{
				if (Equals(_rehydratedMaximumDifference, value)) return;
				_rehydratedMaximumDifference = value;
				NotifyOfPropertyChange(nameof(RehydratedMaximumDifference));
			}
		}

		private double? _rehydratedMaximumDifferencePerc;

		public double? RehydratedMaximumDifferencePerc
		{
			get => _rehydratedMaximumDifferencePerc;
			set
			{
				if (Equals(_rehydratedMaximumDifferencePerc, value)) return;
				_rehydratedMaximumDifferencePerc = value;
				NotifyOfPropertyChange(nameof(RehydratedMaximumDifferencePerc));
			}
		}

		/// <summary>
		/// Compares RehydratedMaximum, which holds the same scaled row.Maximum as Maximum.
		/// </summary>
		private void SetDifferencesRehydratedMaximum(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			RehydratedMaximumDifference = differences.DifferenceValue;
			RehydratedMaximumDifferencePerc = differences.DifferencePerc;
		}

		private double? _nonWaterValueDifference;

		public double? NonWaterValueDifference
		{
			get => _nonWaterValueDifference;
			set
			{
				if (Equals(_nonWaterValueDifference, value)) return;
				_nonWaterValueDifference = value;
				NotifyOfPropertyChange(nameof(NonWaterValueDifference));
			}
		}

		private double? _nonWaterValueDifferencePerc;

		public double? NonWaterValueDifferencePerc
		{
			get => _nonWaterValueDifferencePerc;
			set
			{
				if (Equals(_nonWaterValueDifferencePerc, value)) return;
				_nonWaterValueDifferencePerc = value;
				NotifyOfPropertyChange(nameof(NonWaterValueDifferencePerc));
			}
		}

		/// <summary>
		/// Compares NonWaterValue, which the constructor copies unscaled from the row.
		/// </summary>
		private void SetDifferencesNonWaterValue(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			NonWaterValueDifference = differences.DifferenceValue;
			NonWaterValueDifferencePerc = differences.DifferencePerc;
		}

		private double? _nonWaterValueMinimumDifference;

		public double? NonWaterValueMinimumDifference
		{
			get => _nonWaterValueMinimumDifference;
			set
			{
				if (Equals(_nonWaterValueMinimumDifference, value)) return;
				_nonWaterValueMinimumDifference = value;
				NotifyOfPropertyChange(nameof(NonWaterValueMinimumDifference));
			}
		}

		private double? _nonWaterValueMinimumDifferencePerc;

		public double? NonWaterValueMinimumDifferencePerc
		{
			get => _nonWaterValueMinimumDifferencePerc;
			set
			{
				if (Equals(_nonWaterValueMinimumDifferencePerc, value)) return;
				_nonWaterValueMinimumDifferencePerc = value;
				NotifyOfPropertyChange(nameof(NonWaterValueMinimumDifferencePerc));
			}
		}

		/// <summary>
		/// Compares NonWaterValueMinimum, which is the row's NonWaterMinimum multiplied by 100.
		/// </summary>
		private void SetDifferencesNonWaterValueMinimum(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			NonWaterValueMinimumDifference = differences.DifferenceValue;
			NonWaterValueMinimumDifferencePerc = differences.DifferencePerc;
		}

		private double? _nonWaterValueMaximumDifference;

		public double? NonWaterValueMaximumDifference
		{
			get => _nonWaterValueMaximumDifference;
			set
			{
				if (Equals(_nonWaterValueMaximumDifference, value)) return;
				_nonWaterValueMaximumDifference = value;
				NotifyOfPropertyChange(nameof(NonWaterValueMaximumDifference));
			}
		}

		private double? _nonWaterValueMaximumDifferencePerc;

		public double? NonWaterValueMaximumDifferencePerc
		{
			get => _nonWaterValueMaximumDifferencePerc;
			set
			{
				if (Equals(_nonWaterValueMaximumDifferencePerc, value)) return;
				_nonWaterValueMaximumDifferencePerc = value;
				NotifyOfPropertyChange(nameof(NonWaterValueMaximumDifferencePerc));
			}
		}

		/// <summary>
		/// The last of the eleven pairs that SetDifferences updates, comparing
		/// NonWaterValueMaximum, which is the row's NonWaterMaximum multiplied by 100.
		/// </summary>
		private void SetDifferencesNonWaterValueMaximum(double? valueSource, double? valueTarget)
		{
			var differences = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
			NonWaterValueMaximumDifference = differences.DifferenceValue;
			NonWaterValueMaximumDifferencePerc = differences.DifferencePerc;
		}
	}
}
