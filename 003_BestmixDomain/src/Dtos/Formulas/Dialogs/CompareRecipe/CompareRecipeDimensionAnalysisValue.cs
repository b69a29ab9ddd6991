/*
 * Holds one analysis value in a recipe comparison: the displayed nutrient value, its target,
 * minimum, maximum, lower and upper limits and swing bounds, plus a difference and a difference
 * percentage for each, measured against the row's source value. SetAnalysisValues fills the values
 * from an analysis value and its constraints. When called for the source, it also writes the row's
 * decimals and unit. It then calls SetDifferences with the parent row's SourceAnalysisValue.
 * SetDifferences sends each pair of values through CalculateDifferences, which delegates to
 * CompareDifferenceHelper. Every property raises a change notification only when its value
 * actually changes.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
	/// <summary>
	/// Analysewaarde
	/// </summary>
	public class CompareRecipeDimensionAnalysisValue : Norrorel.Framework.Core.OverwritableObject
	{
		#region Konstruktoren en declaraties

		/// <summary>
		/// Standaardconstructor
		/// </summary>
		[JsonConstructor]
		public CompareRecipeDimensionAnalysisValue(CompareRecipeDimensionAnalysisRow parentRow)
		{
			// The parent row is shared with the row's other values. SetAnalysisValues reads and
			// writes it, and CalculateDifferences reads NutrientValueTypeName from it for the six
			// bound-style values, so it must not be null when those run.
			_parentRow = parentRow;
		}

		/// <summary>
		/// Bovenliggende row
		/// </summary>
		private CompareRecipeDimensionAnalysisRow _parentRow;

		#endregion

		#region Eigenschappen

		#region ConstraintValue
        /// <summary>
        /// Backing field for the displayed analysis value. Like every property here, the setter
        /// compares old and new with Nullable.Equals and returns early on a match, so an unchanged
        /// value raises no change notification.
        /// </summary>
        private double? _constraintValue;
		/// <summary>
		/// ConstraintValue
		/// </summary>
		public double? ConstraintValue
		{
			get { return _constraintValue; }
			set
			{
				// Nullable.Equals treats two nulls as equal and a null as different from any
				// number: setting 2.5 over 2.5 does nothing, while setting 0 over null stores 0
				// and notifies.
				if (Nullable.Equals(_constraintValue, value)) return;
				_constraintValue = value;
				NotifyOfPropertyChange(() => ConstraintValue);
			}
		}
		#endregion

		#region ConstraintTarget
		/// <summary>
		/// Filled from the constraint's VisualTarget; its difference is computed like the value's,
		/// without the min/max rule, so it never depends on NutrientValueTypeName.
		/// </summary>
		private double? _constraintTarget;
		/// <summary>
		/// ConstraintTarget
		/// </summary>
		public double? ConstraintTarget
		{
			get { return _constraintTarget; }
			set
			{
				if (Nullable.Equals(_constraintTarget, value)) return;
				_constraintTarget = value;
				NotifyOfPropertyChange(() => ConstraintTarget);
			}
		}
		#endregion

		#region ConstraintMinimum
		/// <summary>
		/// Filled from VisualMinimum. This and the following three bounds pass true as
		/// isMinMaxValue, so whether their difference is computed depends on the parent row having
		/// a NutrientValueTypeName.
		/// </summary>
		private double? _constraintMinimum;
		/// <summary>
		/// ConstraintMinimum
		/// </summary>
		public double? ConstraintMinimum
		{
			get { return _constraintMinimum; }
			set
			{
				if (Nullable.Equals(_constraintMinimum, value)) return;
				_constraintMinimum = value;
				NotifyOfPropertyChange(() => ConstraintMinimum);
			}
		}
		#endregion

		#region ConstraintMaximum
		/// <summary>
		/// Filled from VisualMaximum; the same min/max difference rule as the minimum applies.
		/// </summary>
		private double? _constraintMaximum;
		/// <summary>
		/// ConstraintMaximum
		/// </summary>
		public double? ConstraintMaximum
		{
			get { return _constraintMaximum; }
			set
			{
				if (Nullable.Equals(_constraintMaximum, value)) return;
				_constraintMaximum = value;
				NotifyOfPropertyChange(() => ConstraintMaximum);
			}
		}
		#endregion

		#region ConstraintLowerLimit
		/// <summary>
		/// Filled from VisualLowerLimit; the same min/max difference rule applies.
		/// </summary>
		private double? _constraintLowerLimit;
		/// <summary>
		/// ConstraintLowerLimit
		/// </summary>
		public double? ConstraintLowerLimit
		{
			get { return _constraintLowerLimit; }
			set
			{
				if (Nullable.Equals(_constraintLowerLimit, value)) return;
				_constraintLowerLimit = value;
				NotifyOfPropertyChange(() => ConstraintLowerLimit);
			}
		}
		#endregion

		#region ConstraintUpperLimit
		/// <summary>
		/// Filled from VisualUpperLimit; the same min/max difference rule applies.
		/// </summary>
		private double? _constraintUpperLimit;
		/// <summary>
		/// ConstraintUpperLimit
		/// </summary>
		public double? ConstraintUpperLimit
		{
			get { return _constraintUpperLimit; }
			set
			{
				if (Nullable.Equals(_constraintUpperLimit, value)) return;
				_constraintUpperLimit = value;
				NotifyOfPropertyChange(() => ConstraintUpperLimit);
			}
		}
		#endregion

		#region ConstraintSwingMinimum
		/// <summary>
		/// Swing bounds are set only when a swing constraint is given and the constraint type is
		/// OnProduct; otherwise they keep their previous value, which is null on a fresh instance.
		/// </summary>
		private double? _constraintSwingMinimum;
		/// <summary>
		/// ConstraintSwingMinimum
		/// </summary>
		public double? ConstraintSwingMinimum
		{
			get { return _constraintSwingMinimum; }
			set
			{
				if (Nullable.Equals(_constraintSwingMinimum, value)) return;
				_constraintSwingMinimum = value;
				NotifyOfPropertyChange(() => ConstraintSwingMinimum);
			}
		}
		#endregion

		#region ConstraintSwingMaximum
		/// <summary>
		/// Upper swing bound, filled and compared together with the swing minimum under the same
		/// condition.
		/// </summary>
		private double? _constraintSwingMaximum;
		/// <summary>
		/// ConstraintSwingMaximum
		/// </summary>
		public double? ConstraintSwingMaximum
		{
			get { return _constraintSwingMaximum; }
			set
			{
				if (Nullable.Equals(_constraintSwingMaximum, value)) return;
				_constraintSwingMaximum = value;
				NotifyOfPropertyChange(() => ConstraintSwingMaximum);
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Bepaal de analysewaardes
		/// </summary>
		public CompareRecipeDimensionAnalysisValue SetAnalysisValues(AnalysisValue analysisValue, NutrientConstraint nutrientConstraint, SwingNutrientConstraint swingConstraint, bool isSource)
		{
			// Als het de source is, moeten ook de decimalen en de eenheid worden bepaald. De source wint vooralsnog altijd
			if(isSource == true)
			{
				// Only the source value sets the row's number of decimals and unit name, both
				// derived from the constraint type and the analysis value's display formatter;
				// values for the other recipes leave these as the source set them.
				_parentRow.NumberOfDecimals	= FormulaNutrientConstraintHelper.GetNumberOfDecimals(nutrientConstraint.ConstraintType, analysisValue.NutrientDisplayFormatter);
				_parentRow.NutrientUnitName	= FormulaNutrientConstraintHelper.GetUnit(nutrientConstraint.ConstraintType, analysisValue.NutrientDisplayFormatter).DescriptionOrNoDescription;
			}

			// The supply value on the constraint type is preferred; the plain display value on
			// that type is used only when the supply value is null.
			ConstraintValue			= FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, nutrientConstraint.ConstraintType) ?? FormulaNutrientConstraintHelper.GetDisplayValueOnType(analysisValue, nutrientConstraint.ConstraintType).Value;
			// The visual constraint values are copied as they are into the notifying properties,
			// so each one only notifies when it differs from what was there.
			ConstraintTarget		= nutrientConstraint.VisualTarget;
			ConstraintMinimum		= nutrientConstraint.VisualMinimum;
			ConstraintMaximum		= nutrientConstraint.VisualMaximum;
			ConstraintLowerLimit	= nutrientConstraint.VisualLowerLimit;
			ConstraintUpperLimit	= nutrientConstraint.VisualUpperLimit;

			// The type is matched by Name against OnProduct, so swing bounds appear only for
			// values on product; any other type, or a missing swing constraint, skips both
			// assignments.
			if(swingConstraint != null && nutrientConstraint?.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
			{
				ConstraintSwingMinimum	= swingConstraint?.Minimum;
				ConstraintSwingMaximum	= swingConstraint?.Maximum;
			}

			// Differences are computed last so they use the values just assigned; when the row has
			// no source value yet, every source value passed on is null.
			SetDifferences(_parentRow.SourceAnalysisValue);

			// Returning the instance lets a caller create, fill and store a value in one
			// expression.
			return this;
		}

		/// <summary>
		/// Set de verschillen
		/// </summary>
		public void SetDifferences(CompareRecipeDimensionAnalysisValue sourceAnalysisValue)
		{
			// Each of the eight values is compared in turn, the source's value first and this
			// instance's second; a null source passes null for every source value. Being public,
			// this can be called again to refresh all differences after the source changes,
			// without refilling the values.
			SetDifferencesConstraintValue(sourceAnalysisValue?.ConstraintValue, ConstraintValue);
			SetDifferencesConstraintTarget(sourceAnalysisValue?.ConstraintTarget, ConstraintTarget);
			SetDifferencesConstraintMinimum(sourceAnalysisValue?.ConstraintMinimum, ConstraintMinimum);
			SetDifferencesConstraintMaximum(sourceAnalysisValue?.ConstraintMaximum, ConstraintMaximum);
			SetDifferencesConstraintLowerLimit(sourceAnalysisValue?.ConstraintLowerLimit, ConstraintLowerLimit);
			SetDifferencesConstraintUpperLimit(sourceAnalysisValue?.ConstraintUpperLimit, ConstraintUpperLimit);
			SetDifferencesConstraintSwingMinimum(sourceAnalysisValue?.ConstraintSwingMinimum, ConstraintSwingMinimum);
			SetDifferencesConstraintSwingMaximum(sourceAnalysisValue?.ConstraintSwingMaximum, ConstraintSwingMaximum);
		}

		/// <summary>
		/// Bereken de verschillen
		/// </summary>
		private (double? valueDifference, double? valueDifferencePercentage) CalculateDifferences(double? valueSource, double? valueTarget, bool isMinMaxValue = false)
		{
			// Both results start as null, which is what a bound value keeps as its difference when
			// the parent row has no NutrientValueTypeName.
			double? valueDifference			= null;
			double? valueDifferencePercentage = null;

			// For the value and the target the difference is always computed; for the six bound
			// values only when the parent row's NutrientValueTypeName is not null. The condition
			// covers this line only.
			if(isMinMaxValue == false || _parentRow.NutrientValueTypeName != null) valueDifference			= CompareDifferenceHelper.CalculateDifference(valueSource, valueTarget);
													// The percentage is computed in every case and
													// receives the difference from the line above, or
													// null when that line was skipped; a minimum with no
													// NutrientValueTypeName, for example, gets a null
													// difference but still has
													// CalculateNumericDifferencePercentage called with
													// it.
													valueDifferencePercentage	= CompareDifferenceHelper.CalculateNumericDifferencePercentage(valueSource, valueTarget, valueDifference);

			return (valueDifference, valueDifferencePercentage);
		}

		#region ConstraintValueDifference
		/// <summary>
		/// Difference between the source's and this instance's displayed value, as returned by
		/// CompareDifferenceHelper.CalculateDifference.
		/// </summary>
		private double? _constraintValueDifference;
		/// <summary>
		/// ConstraintValueDifference
		/// </summary>
		public double? ConstraintValueDifference
		{
			get { return _constraintValueDifference; }
			set
			{
				if (Nullable.Equals(_constraintValueDifference, value)) return;
				_constraintValueDifference = value;
				NotifyOfPropertyChange(() => ConstraintValueDifference);
			}
		}
		#endregion

		#region ConstraintValueDifferencePerc
		/// <summary>
		/// Percentage that goes with ConstraintValueDifference, from
		/// CalculateNumericDifferencePercentage.
		/// </summary>
		private double? _constraintValueDifferencePerc;
		/// <summary>
		/// ConstraintValueDifferencePerc
		/// </summary>
		public double? ConstraintValueDifferencePerc
		{
			get { return _constraintValueDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintValueDifferencePerc, value)) return;
				_constraintValueDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintValueDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// SetDifferencesConstraintValue
		/// </summary>
		private void SetDifferencesConstraintValue(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget);

			// Both results go through the notifying setters, so a recomputation that yields the
			// same numbers raises no notifications.
			ConstraintValueDifference		= valueDifference;
			ConstraintValueDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintTargetDifference
		/// <summary>
		/// Target difference; computed without the min/max rule, so it is filled even when the
		/// parent row has no NutrientValueTypeName.
		/// </summary>
		private double? _constraintTargetDifference;
		/// <summary>
		/// ConstraintTargetDifference
		/// </summary>
		public double? ConstraintTargetDifference
		{
			get { return _constraintTargetDifference; }
			set
			{
				if (Nullable.Equals(_constraintTargetDifference, value)) return;
				_constraintTargetDifference = value;
				NotifyOfPropertyChange(() => ConstraintTargetDifference);
			}
		}
		#endregion

		#region ConstraintTargetDifferencePerc
		private double? _constraintTargetDifferencePerc;
		/// <summary>
		/// ConstraintTargetDifferencePerc
		/// </summary>
		public double? ConstraintTargetDifferencePerc
		{
			get { return _constraintTargetDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintTargetDifferencePerc, value)) return;
				_constraintTargetDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintTargetDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintTarget(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget);

			ConstraintTargetDifference		= valueDifference;
			ConstraintTargetDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintMinimumDifference
		/// <summary>
		/// Minimum difference; stays null whenever the parent row has no NutrientValueTypeName.
		/// </summary>
		private double? _constraintMinimumDifference;
		/// <summary>
		/// ConstraintMinimumDifference
		/// </summary>
		public double? ConstraintMinimumDifference
		{
			get { return _constraintMinimumDifference; }
			set
			{
				if (Nullable.Equals(_constraintMinimumDifference, value)) return;
				_constraintMinimumDifference = value;
				NotifyOfPropertyChange(() => ConstraintMinimumDifference);
			}
		}
		#endregion

		#region ConstraintMinimumDifferencePerc
		private double? _constraintMinimumDifferencePerc;
		/// <summary>
		/// ConstraintMinimumDifferencePerc
		/// </summary>
		public double? ConstraintMinimumDifferencePerc
		{
			get { return _constraintMinimumDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintMinimumDifferencePerc, value)) return;
				_constraintMinimumDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintMinimumDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintMinimum(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget, true);

			// The pair is stored together, so the difference and its percentage always come from
			// the same CalculateDifferences call.
			ConstraintMinimumDifference		= valueDifference;
			ConstraintMinimumDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintMaximumDifference
		/// <summary>
		/// Maximum difference; follows the same rule as the minimum.
		/// </summary>
		private double? _constraintMaximumDifference;
		/// <summary>
		/// ConstraintMaximumDifference
		/// </summary>
		public double? ConstraintMaximumDifference
		{
			get { return _constraintMaximumDifference; }
			set
			{
				if (Nullable.Equals(_constraintMaximumDifference, value)) return;
				_constraintMaximumDifference = value;
				NotifyOfPropertyChange(() => ConstraintMaximumDifference);
			}
		}
		#endregion

		#region ConstraintMaximumDifferencePerc
		private double? _constraintMaximumDifferencePerc;
		/// <summary>
		/// ConstraintMaximumDifferencePerc
		/// </summary>
		public double? ConstraintMaximumDifferencePerc
		{
			get { return _constraintMaximumDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintMaximumDifferencePerc, value)) return;
				_constraintMaximumDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintMaximumDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintMaximum(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget, true);

			ConstraintMaximumDifference		= valueDifference;
			ConstraintMaximumDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintLowerLimitDifference
		/// <summary>
		/// Lower limit difference; follows the same min/max rule.
		/// </summary>
		private double? _constraintLowerLimitDifference;
		/// <summary>
		/// ConstraintLowerLimitDifference
		/// </summary>
		public double? ConstraintLowerLimitDifference
		{
			get { return _constraintLowerLimitDifference; }
			set
			{
				if (Nullable.Equals(_constraintLowerLimitDifference, value)) return;
				_constraintLowerLimitDifference = value;
				NotifyOfPropertyChange(() => ConstraintLowerLimitDifference);
			}
		}
		#endregion

		#region ConstraintLowerLimitDifferencePerc
		private double? _constraintLowerLimitDifferencePerc;
		/// <summary>
		/// ConstraintLowerLimitDifferencePerc
		/// </summary>
		public double? ConstraintLowerLimitDifferencePerc
		{
			get { return _constraintLowerLimitDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintLowerLimitDifferencePerc, value)) return;
				_constraintLowerLimitDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintLowerLimitDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintLowerLimit(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget, true);

			ConstraintLowerLimitDifference		= valueDifference;
			ConstraintLowerLimitDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintUpperLimitDifference
		/// <summary>
		/// Upper limit difference; follows the same min/max rule.
		/// </summary>
		private double? _constraintUpperLimitDifference;
		/// <summary>
		/// ConstraintUpperLimitDifference
		/// </summary>
		public double? ConstraintUpperLimitDifference
		{
			get { return _constraintUpperLimitDifference; }
			set
			{
				if (Nullable.Equals(_constraintUpperLimitDifference, value)) return;
				_constraintUpperLimitDifference = value;
				NotifyOfPropertyChange(() => ConstraintUpperLimitDifference);
			}
		}
		#endregion

        #region ConstraintUpperLimitDifferencePerc
        private double? _constraintUpperLimitDifferencePerc;
		/// <summary>
		/// ConstraintUpperLimitDifferencePerc
		/// </summary>
		public double? ConstraintUpperLimitDifferencePerc
		{
			get { return _constraintUpperLimitDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintUpperLimitDifferencePerc, value)) return;
				_constraintUpperLimitDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintUpperLimitDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintUpperLimit(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget, true);

			ConstraintUpperLimitDifference		= valueDifference;
			ConstraintUpperLimitDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintSwingMinimumDifference
		/// <summary>
		/// Swing minimum difference; the swing values also use the min/max rule, and when neither
		/// side had a swing constraint both inputs are null.
		/// </summary>
		private double? _constraintSwingMinimumDifference;
		/// <summary>
		/// ConstraintSwingMinimumDifference
		/// </summary>
		public double? ConstraintSwingMinimumDifference
		{
			get { return _constraintSwingMinimumDifference; }
			set
			{
				if (Nullable.Equals(_constraintSwingMinimumDifference, value)) return;
				_constraintSwingMinimumDifference = value;
				NotifyOfPropertyChange(() => ConstraintSwingMinimumDifference);
			}
		}
		#endregion

		#region ConstraintSwingMinimumDifferencePerc
		private double? _constraintSwingMinimumDifferencePerc;
		/// <summary>
		/// ConstraintSwingMinimumDifferencePerc
		/// </summary>
		public double? ConstraintSwingMinimumDifferencePerc
		{
			get { return _constraintSwingMinimumDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintSwingMinimumDifferencePerc, value)) return;
				_constraintSwingMinimumDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintSwingMinimumDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintSwingMinimum(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget, true);

			ConstraintSwingMinimumDifference		= valueDifference;
			ConstraintSwingMinimumDifferencePerc	= valueDifferencePercentage;
		}

		#region ConstraintSwingMaximumDifference
		/// <summary>
		/// Swing maximum difference; follows the same rule as the swing minimum.
		/// </summary>
		private double? _constraintSwingMaximumDifference;
		/// <summary>
		/// ConstraintSwingMaximumDifference
		/// </summary>
		public double? ConstraintSwingMaximumDifference
		{
			get { return _constraintSwingMaximumDifference; }
			set
			{
				if (Nullable.Equals(_constraintSwingMaximumDifference, value)) return;
				_constraintSwingMaximumDifference = value;
				NotifyOfPropertyChange(() => ConstraintSwingMaximumDifference);
			}
		}
		#endregion

		#region ConstraintSwingMaximumDifferencePerc
		private double? _constraintSwingMaximumDifferencePerc;
		/// <summary>
		/// ConstraintSwingMaximumDifferencePerc
		/// </summary>
		public double? ConstraintSwingMaximumDifferencePerc
		{
			get { return _constraintSwingMaximumDifferencePerc; }
			set
			{
				if (Nullable.Equals(_constraintSwingMaximumDifferencePerc, value)) return;
				_constraintSwingMaximumDifferencePerc = value;
				NotifyOfPropertyChange(() => ConstraintSwingMaximumDifferencePerc);
			}
		}
		#endregion

		/// <summary>
		/// Set de verschillen
		/// </summary>
		private void SetDifferencesConstraintSwingMaximum(double? valueSource, double? valueTarget)
		{
			(double? valueDifference, double? valueDifferencePercentage) = CalculateDifferences( valueSource, valueTarget, true);

			// Like the other pairs, this is overwritten on every SetDifferences call, so it
			// reflects the source passed most recently.
			ConstraintSwingMaximumDifference		= valueDifference;
			ConstraintSwingMaximumDifferencePerc	= valueDifferencePercentage;
		}
	}
}
