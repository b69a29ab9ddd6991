/*
 * Holds one row of a multiblend formula analysis grid: one nutrient combined with one nutrient
 * value type. The row carries the nutrient's identity texts, the constraint values, the calculated
 * or supplied analysis value, and comparison values from the recalculated product, the historical
 * product and a previous solution. The fluent methods SetAnalysisValue, SetNutrientConstraint,
 * SetLinkedProductValue and SetPreviousSolutionValue copy those sources into properties and return
 * the row, so calls can be chained. Most setters do nothing when the value is unchanged; otherwise
 * they raise change notifications for themselves and for every derived property that reads them.
 * Differences, HasValue, HasConstraint and the security block are computed on each read and never
 * stored.
 */
using System;
using System.Collections.Immutable;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using System.ComponentModel;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
	/// <summary>
	/// Identified by the pair NutrientId and NutrientValueTypeName, the two DomainKeyField
	/// properties; the remaining state is either copied in by the Set methods or derived from them
	/// on read.
	/// </summary>
	public class RecipeMultiblendFormulaDetailAnalysisRow : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo, ICanBeBlockedBySecurity, IHasCustomRowColor
	{
		private int _nutrientId;
		private string _nutrientValueTypeName;
		private string _code;
		private string _description;
		private string _extendedDescription;
		private bool _isFixed;
		private int _numberOfDecimals;
		private ListUnit _unit;
		/// <summary>
		/// Calculated analysis value; its Value is what CalculatedDisplayValueOnType returns when
		/// neither equation supply nor manual analysis applies.
		/// </summary>
		private AnalysisDisplayValue _displayValueOnType;
		private bool _use;
		private bool _minimumFromEquation;
		private double? _visualMinimum;
		private bool _maximumFromEquation;
		private double? _visualMaximum;
		private bool _lowerLimitFromEquation;
		private double? _visualLowerLimit;
		private bool _upperLimitFromEquation;
		private double? _visualUpperLimit;
		private double? _visualRootMinimum;
		private double? _visualRootMaximum;
		private bool _swingActive;
		private double? _visualSwingMinimum;
		private double? _visualSwingMaximum;
		private bool _targetFromEquation;
		private double? _visualTarget;
		private bool _supplyFromEquation;
		private bool _productSupplyFromEquation;
		private bool _historicalProductSupplyFromEquation;
		private bool _allowManualAnalysis;
		private bool _productAllowManualAnalysis;
		/// <summary>
		/// Supplied or manually entered value; it replaces the calculated value in every difference
		/// once SupplyFromEquation or AllowManualAnalysis is true.
		/// </summary>
		private double? _visualSupply;
		private double? _visualCostUnit;
		private double? _visualStdCostPerUnit;
		private double? _visualCostFrom;
		private double? _visualCostTill;
		private bool _subOptimal;
		private bool _isNotEmptyOrDefault;
		private double? _compareWithProductionDisplayValueOnType;
		private double? _compareWithHistoricalProductionDisplayValueOnType;
		private double? _previousSolutionDisplayValueOnType;
		private string _error;
		private NorrorelColor _rowColor;
		private NorrorelColor _alternateRowColor;

		/// <summary>
		/// Used for JSON deserialization; the key properties arrive under the JSON names "Id" and
		/// "NVT", and the descriptive texts stay as serialized.
		/// </summary>
		[JsonConstructor]
		public RecipeMultiblendFormulaDetailAnalysisRow()
		{
		}

		/// <summary>
		/// Copies the nutrient's id and texts, then the value type name. A null nutrient fails
		/// inside SetNutrient, and a null value type throws ArgumentNullException only after
		/// NutrientId and the texts have already been set.
		/// </summary>
		public RecipeMultiblendFormulaDetailAnalysisRow(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType, bool isFixed)
		{
			SetNutrient(nutrient);
			NutrientValueTypeName = nutrientValueType?.Name ?? throw new ArgumentNullException(nameof(nutrientValueType));
			IsFixed = isFixed;
		}

		/// <summary>
		/// Rebuilt on every read from the two key fields, so it is never stale; the setters of both
		/// key fields notify it.
		/// </summary>
		[JsonIgnore]
		public string DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName);

		/// <summary>
		/// Derived on each read from the nutrient id and the resolved value type; both key setters
		/// raise its notification.
		/// </summary>
		public int SequenceId
		{
			get { return NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType); }
		}

		[ProtectedField]
		[DomainKeyField(1)]
		[JsonProperty("Id")]
		[RequiredField]
		public int NutrientId
		{
			get { return _nutrientId; }
			set
			{
				// Unchanged ids return early, so nothing is notified and the domain key is not
				// rebuilt.
				if (_nutrientId == value)
				{
					return;
				}
				_nutrientId = value;
				// Every property that reads NutrientId is notified, including Nutrient and
				// BlockedBySecurity, so bound views refresh the looked-up nutrient and its block
				// state.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(SequenceId));
				NotifyOfPropertyChange(nameof(Nutrient));
				NotifyOfPropertyChange(nameof(BlockedBySecurity));
				NotifyOfPropertyChange(nameof(NutrientId));
			}
		}

		[JsonIgnore]
		public ListNutrient Nutrient
		{
			// Looked up by id on every read rather than cached, so it follows NutrientId changes
			// without extra bookkeeping.
			get { return GetListObject<ListNutrient>(NutrientId); }
		}

		[JsonIgnore]
		public BestmixFormulaNutrientValueType NutrientValueType
		{
			// Resolved from the name on each read; only the name is serialized, so rows round-trip
			// through JSON by name alone.
			get { return BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName); }
		}

		[ProtectedField]
		[DomainKeyField(2)]
		[JsonProperty("NVT")]
		public string NutrientValueTypeName
		{
			get { return _nutrientValueTypeName; }
			set
			{
				// Ordinal comparison means a name differing only in letter case counts as a change
				// and re-raises every dependent notification.
				if (string.Equals(_nutrientValueTypeName, value, StringComparison.Ordinal))
				{
					return;
				}
				_nutrientValueTypeName = value;
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(NutrientValueType));
				NotifyOfPropertyChange(nameof(SequenceId));
				// IsSwingActiveReadonly compares this name with the OnProduct type name, so it
				// must be refreshed here as well.
				NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
				NotifyOfPropertyChange(nameof(NutrientValueTypeName));
			}
		}

		/// <summary>
		/// Copies only the id, code and the two description texts; the nutrient object itself is
		/// not kept and is found again through Nutrient.
		/// </summary>
		private void SetNutrient(ListNutrient nutrient)
		{
			NutrientId = nutrient.Id;
			Code = nutrient.Code;
			Description = nutrient.DescriptionText;
			ExtendedDescription = nutrient.ExtendedDescriptionText;
		}

		public string Code
		{
			get { return _code; }
			set
			{
				if (string.Equals(_code, value, StringComparison.Ordinal))
				{
					return;
				}
				_code = value;
				NotifyOfPropertyChange(nameof(Code));
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (string.Equals(_description, value, StringComparison.Ordinal))
				{
					return;
				}
				_description = value;
				NotifyOfPropertyChange(nameof(Description));
			}
		}

		public string ExtendedDescription
		{
			get { return _extendedDescription; }
			set
			{
				if (string.Equals(_extendedDescription, value, StringComparison.Ordinal))
				{
					return;
				}
				_extendedDescription = value;
				NotifyOfPropertyChange(nameof(ExtendedDescription));
			}
		}

		public bool IsFixed
		{
			get { return _isFixed; }
			set
			{
				if (_isFixed == value)
				{
					return;
				}

				_isFixed = value;
				NotifyOfPropertyChange(nameof(IsFixed));
			}
		}

		public int NumberOfDecimals
		{
			get { return _numberOfDecimals; }
			set
			{
				if (_numberOfDecimals == value)
				{
					return;
				}
				_numberOfDecimals = value;
				NotifyOfPropertyChange(nameof(NumberOfDecimals));
			}
		}

		public ListUnit Unit
		{
			get { return _unit; }
			set
			{
				// Static Equals treats two nulls as equal and otherwise defers to the unit's own
				// Equals.
				if (Equals(_unit, value))
				{
					return;
				}
				_unit = value;
				NotifyOfPropertyChange(nameof(Unit));
			}
		}

		/// <summary>
		/// Fills the value part of the row. NutrientValueType is resolved from
		/// NutrientValueTypeName, so the name must already be set. Display value, decimals and unit
		/// always come from the helpers; VisualSupply is only overwritten when supply comes from an
		/// equation or manual analysis is allowed, otherwise it keeps whatever it held before.
		/// </summary>
		public RecipeMultiblendFormulaDetailAnalysisRow SetAnalysisValue(AnalysisValue analysisValue, AnalysisValue calculatedAnalysisValue, bool allowManualAnalysis)
		{
			DisplayValueOnType = FormulaNutrientConstraintHelper.GetDisplayValueOnType(calculatedAnalysisValue, NutrientValueType);
			NumberOfDecimals = FormulaNutrientConstraintHelper.GetNumberOfDecimals(NutrientValueType, analysisValue.NutrientDisplayFormatter);

			Unit = FormulaNutrientConstraintHelper.GetUnit(NutrientValueType, analysisValue.NutrientDisplayFormatter);

			// A null flag on the source is treated as false, so the calculated value is used
			// unless manual analysis is allowed.
			SupplyFromEquation = analysisValue.SupplyFromEquation ?? false;
			AllowManualAnalysis = allowManualAnalysis;

			// Both flags are set before this test, so it sees the new values and not the previous
			// ones.
			if (SupplyFromEquation || AllowManualAnalysis)
			{
				VisualSupply = FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, NutrientValueType);
			}

			return this;
		}

		public AnalysisDisplayValue DisplayValueOnType
		{
			get { return _displayValueOnType; }
			set
			{
				// Static Equals: assigning the same reference or an equal value raises nothing.
				if (Equals(_displayValueOnType, value))
				{
					return;
				}
				_displayValueOnType = value;
				// Every computed view that reads DisplayValueOnType through
				// CalculatedDisplayValueOnType is re-announced before the property itself.
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
				NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
				NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffPerc));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffAbs));
				NotifyOfPropertyChange(nameof(PreviousSolutionValueOnTypeDiff));
				NotifyOfPropertyChange(nameof(DisplayValueOnType));
			}
		}

		/// <summary>
		/// True when any of the calculated, effective, production or historical values exists; the
		/// previous-solution value is not counted.
		/// </summary>
		public bool HasValue => DisplayValueOnType.Value.HasValue || CalculatedDisplayValueOnType.HasValue ||
		                        CompareWithProductionDisplayValueOnType.HasValue || CompareWithHistoricalProductionDisplayValueOnType.HasValue;

		/// <summary>
		/// Copies every constraint field in a fixed pattern: each null FromEquation flag becomes
		/// false and each visual value is copied as is, nulls included. SwingActive and the swing
		/// bounds are not touched here, so they keep their earlier values.
		/// </summary>
		public RecipeMultiblendFormulaDetailAnalysisRow SetNutrientConstraint(NutrientConstraint nutrientConstraint)
		{
			Use = nutrientConstraint.Use;

			// Minimum
			MinimumFromEquation = nutrientConstraint.MinimumFromEquation ?? false;
			VisualMinimum = nutrientConstraint.VisualMinimum;

			// Maximum
			MaximumFromEquation = nutrientConstraint.MaximumFromEquation ?? false;
			VisualMaximum = nutrientConstraint.VisualMaximum;

			// LowerLimit
			LowerLimitFromEquation = nutrientConstraint.LowerLimitFromEquation ?? false;
			VisualLowerLimit = nutrientConstraint.VisualLowerLimit;

			// UpperLimit
			UpperLimitFromEquation = nutrientConstraint.UpperLimitFromEquation ?? false;
			VisualUpperLimit = nutrientConstraint.VisualUpperLimit;

			// RootMinimum
			VisualRootMinimum = nutrientConstraint.VisualRootMinimum;

			// RootMaximum
			VisualRootMaximum = nutrientConstraint.VisualRootMaximum;

			// Target
			TargetFromEquation = nutrientConstraint.TargetFromEquation ?? false;
			VisualTarget = nutrientConstraint.VisualTarget;

			VisualCostUnit = nutrientConstraint.VisualCostUnit;
			VisualStdCostPerUnit = nutrientConstraint.VisualStdCostPerUnit;
			VisualCostFrom = nutrientConstraint.VisualCostFrom;
			VisualCostTill = nutrientConstraint.VisualCostTill;

			SubOptimal = nutrientConstraint.SubOptimal;

			// Set last; together with Nutrient it decides BlockedBySecurity.
			IsNotEmptyOrDefault = nutrientConstraint.IsNotEmptyOrDefault;

			return this;
		}

		/// <summary>
		/// Stores only the value; its setter notifies PreviousSolutionValueOnTypeDiff.
		/// </summary>
		public RecipeMultiblendFormulaDetailAnalysisRow SetPreviousSolutionValue(PreviousSolutionFormulaAnalysis previousSolutionValue)
		{
			PreviousSolutionDisplayValueOnType = previousSolutionValue.Value;
			return this;
		}

		/// <summary>
		/// Copies the recalculated and the historical product values. For each one the supply value
		/// is used when the source reports supply from an equation, otherwise its plain value; the
		/// flags are kept alongside so the grid can show which source was used.
		/// </summary>
		public RecipeMultiblendFormulaDetailAnalysisRow SetLinkedProductValue(CompareFormulaAnalysis productRecalculatedAnalysisValue, CompareFormulaAnalysis productHistoricalAnalysisValue, bool allowManualAnalysis)
		{
			ProductAllowManualAnalysis = allowManualAnalysis;
			ProductSupplyFromEquation = productRecalculatedAnalysisValue.SupplyFromEquation;
			// The chosen production value drives both production difference properties through its
			// setter.
			CompareWithProductionDisplayValueOnType = productRecalculatedAnalysisValue.SupplyFromEquation ? productRecalculatedAnalysisValue.SupplyValue : productRecalculatedAnalysisValue.Value;

			HistoricalProductSupplyFromEquation = productHistoricalAnalysisValue.SupplyFromEquation;
			CompareWithHistoricalProductionDisplayValueOnType = productHistoricalAnalysisValue.SupplyFromEquation ? productHistoricalAnalysisValue.SupplyValue : productHistoricalAnalysisValue.Value;

			return this;
		}

		public bool Use
		{
			get { return _use; }
			set
			{
				if (_use == value)
				{
					return;
				}
				_use = value;
				NotifyOfPropertyChange(nameof(Use));
			}
		}

		#region Minimum
		public bool MinimumFromEquation
		{
			get { return _minimumFromEquation; }
			set
			{
				if (_minimumFromEquation == value)
				{
					return;
				}
				_minimumFromEquation = value;
				NotifyOfPropertyChange(nameof(MinimumFromEquation));
			}
		}

		public double? VisualMinimum
		{
			get { return _visualMinimum; }
			set
			{
				// Static Equals on the boxed nullables treats two nulls as equal; the .Equals form
				// on the other limits gives the same result, so reassigning null raises nothing.
				if (Equals(_visualMinimum, value))
				{
					return;
				}
				_visualMinimum = value;
				// HasConstraint is notified because it is true whenever any visual bound is set.
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualMinimum));
			}
		}
		#endregion Minimum

		#region Maximum
		public bool MaximumFromEquation
		{
			get { return _maximumFromEquation; }
			set
			{
				if (_maximumFromEquation == value)
				{
					return;
				}
				_maximumFromEquation = value;
				NotifyOfPropertyChange(nameof(MaximumFromEquation));
			}
		}

		public double? VisualMaximum
		{
			get { return _visualMaximum; }
			set
			{
				if (Equals(_visualMaximum, value))
				{
					return;
				}
				_visualMaximum = value;
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualMaximum));
			}
		}
		#endregion Maximum

		#region LowerLimit
		public bool LowerLimitFromEquation
		{
			get { return _lowerLimitFromEquation; }
			set
			{
				if (_lowerLimitFromEquation == value)
				{
					return;
				}
				_lowerLimitFromEquation = value;
				NotifyOfPropertyChange(nameof(LowerLimitFromEquation));
			}
		}

		public double? VisualLowerLimit
		{
			get { return _visualLowerLimit; }
			set
			{
				if (_visualLowerLimit.Equals(value))
				{
					return;
				}
				_visualLowerLimit = value;
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualLowerLimit));
			}
		}
		#endregion LowerLimit

		#region UpperLimit
		public bool UpperLimitFromEquation
		{
			get { return _upperLimitFromEquation; }
			set
			{
				if (_upperLimitFromEquation == value)
				{
					return;
				}
				_upperLimitFromEquation = value;
				NotifyOfPropertyChange(nameof(UpperLimitFromEquation));
			}
		}

		public double? VisualUpperLimit
		{
			get { return _visualUpperLimit; }
			set
			{
				if (_visualUpperLimit.Equals(value))
				{
					return;
				}
				_visualUpperLimit = value;
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualUpperLimit));
			}
		}
		#endregion UpperLimit

		#region RootMinimum
		public double? VisualRootMinimum
		{
			get { return _visualRootMinimum; }
			set
			{
				if (_visualRootMinimum.Equals(value))
				{
					return;
				}
				_visualRootMinimum = value;
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualRootMinimum));
			}
		}
		#endregion RootMinimum

		#region RootMaximum
		public double? VisualRootMaximum
		{
			get { return _visualRootMaximum; }
			set
			{
				if (_visualRootMaximum.Equals(value))
				{
					return;
				}
				_visualRootMaximum = value;
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualRootMaximum));
			}
		}
		#endregion RootMaximum

		/// <summary>
		/// This flag is not part of HasConstraint or IsSwingActiveReadonly; only the swing bound
		/// values affect those.
		/// </summary>
		public bool SwingActive
		{
			get { return _swingActive; }
			set
			{
				if (_swingActive == value)
				{
					return;
				}
				_swingActive = value;
				NotifyOfPropertyChange(nameof(SwingActive));
			}
		}

		public double? VisualSwingMinimum
		{
			get { return _visualSwingMinimum; }
			set
			{
				if (Equals(_visualSwingMinimum, value))
				{
					return;
				}
				_visualSwingMinimum = value;
				// A swing bound feeds HasSwingConstraintValue, HasConstraint through it, and
				// IsSwingActiveReadonly, so all three are re-announced.
				NotifyOfPropertyChange(nameof(HasSwingConstraintValue));
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
				NotifyOfPropertyChange(nameof(VisualSwingMinimum));
			}
		}

		public double? VisualSwingMaximum
		{
			get { return _visualSwingMaximum; }
			set
			{
				if (Equals(_visualSwingMaximum, value))
				{
					return;
				}
				_visualSwingMaximum = value;
				NotifyOfPropertyChange(nameof(HasSwingConstraintValue));
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
				NotifyOfPropertyChange(nameof(VisualSwingMaximum));
			}
		}

		/// <summary>
		/// True when at least one swing bound is set, whether or not SwingActive is on.
		/// </summary>
		public bool HasSwingConstraintValue => VisualSwingMinimum != null || VisualSwingMaximum != null;

		#region Target
		public bool TargetFromEquation
		{
			get { return _targetFromEquation; }
			set
			{
				if (_targetFromEquation == value)
				{
					return;
				}
				_targetFromEquation = value;
				NotifyOfPropertyChange(nameof(TargetFromEquation));
			}
		}

		public double? VisualTarget
		{
			get { return _visualTarget; }
			set
			{
				if (_visualTarget.Equals(value))
				{
					return;
				}
				_visualTarget = value;
				// The target is the denominator and subtrahend of both visual differences, so they
				// are re-announced with it.
				NotifyOfPropertyChange(nameof(HasConstraint));
				NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
				NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
				NotifyOfPropertyChange(nameof(VisualTarget));
			}
		}
		#endregion Target

		public bool SupplyFromEquation
		{
			get { return _supplyFromEquation; }
			set
			{
				if (_supplyFromEquation == value)
				{
					return;
				}
				_supplyFromEquation = value;
				// Toggling this flag switches CalculatedDisplayValueOnType between the calculated
				// value and VisualSupply, so everything built on it is re-announced.
				NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
				NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffPerc));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffAbs));
				NotifyOfPropertyChange(nameof(PreviousSolutionValueOnTypeDiff));
				NotifyOfPropertyChange(nameof(SupplyFromEquation));
			}
		}

		#region ProductSupplyFromEquation
		public bool ProductSupplyFromEquation
		{
			get { return _productSupplyFromEquation; }
			set
			{
				if (_productSupplyFromEquation == value)
				{
					return;
				}

				_productSupplyFromEquation = value;
				NotifyOfPropertyChange(nameof(ProductSupplyFromEquation));
			}
		}
		#endregion ProductSupplyFromEquation

		#region HistoricalProductSupplyFromEquation
		public bool HistoricalProductSupplyFromEquation
		{
			get { return _historicalProductSupplyFromEquation; }
			set
			{
				if (_historicalProductSupplyFromEquation == value)
				{
					return;
				}

				_historicalProductSupplyFromEquation = value;
				NotifyOfPropertyChange(nameof(HistoricalProductSupplyFromEquation));
			}
		}
		#endregion HistoricalProductSupplyFromEquation

		#region AllowManualAnalysis
		public bool AllowManualAnalysis
		{
			get { return _allowManualAnalysis; }
			set
			{
				if (_allowManualAnalysis == value)
				{
					return;
				}

				_allowManualAnalysis = value;
				// Same switch as SupplyFromEquation: either flag being true selects VisualSupply.
				NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
				NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffPerc));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffAbs));
				NotifyOfPropertyChange(nameof(PreviousSolutionValueOnTypeDiff));
				NotifyOfPropertyChange(nameof(AllowManualAnalysis));
			}
		}
		#endregion AllowManualAnalysis

		public bool ProductAllowManualAnalysis
		{
			get { return _productAllowManualAnalysis; }
			set
			{
				if (_productAllowManualAnalysis == value)
				{
					return;
				}

				_productAllowManualAnalysis = value;
				NotifyOfPropertyChange(nameof(ProductAllowManualAnalysis));
			}
		}

		#region VisualSupply
		/// <summary>
		/// Editing the supplied value only changes derived values while one of the two flags is
		/// true, but the notifications are raised either way.
		/// </summary>
		public double? VisualSupply
		{
			get { return _visualSupply; }
			set
			{
				if (Equals(_visualSupply, value))
				{
					return;
				}

				_visualSupply = value;

				NotifyOfPropertyChange(nameof(CalculatedDisplayValueOnType));
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(VisualDifferenceAbsolute));
				NotifyOfPropertyChange(nameof(VisualDifferencePercentage));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffPerc));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffAbs));
				NotifyOfPropertyChange(nameof(PreviousSolutionValueOnTypeDiff));
				NotifyOfPropertyChange(nameof(VisualSupply));
			}
		}
		#endregion VisualSupply

		#region VisualCostUnit
		/// <summary>
		/// The cost values are copied and notified but take part in neither HasConstraint nor any
		/// difference.
		/// </summary>
		public double? VisualCostUnit
		{
			get { return _visualCostUnit; }
			set
			{
				if (_visualCostUnit.Equals(value))
				{
					return;
				}
				_visualCostUnit = value;
				NotifyOfPropertyChange(nameof(VisualCostUnit));
			}
		}
		#endregion VisualCostUnit

		#region VisualStdCostPerUnit
		public double? VisualStdCostPerUnit
		{
			get { return _visualStdCostPerUnit; }
			set
			{
				if (_visualStdCostPerUnit.Equals(value))
				{
					return;
				}
				_visualStdCostPerUnit = value;
				NotifyOfPropertyChange(nameof(VisualStdCostPerUnit));
			}
		}
		#endregion VisualStdCostPerUnit

		#region VisualCostFrom
		public double? VisualCostFrom
		{
			get { return _visualCostFrom; }
			set
			{
				if (_visualCostFrom.Equals(value))
				{
					return;
				}
				_visualCostFrom = value;
				NotifyOfPropertyChange(nameof(VisualCostFrom));
			}
		}
		#endregion VisualCostFrom

		#region VisualCostTill
		public double? VisualCostTill
		{
			get { return _visualCostTill; }
			set
			{
				if (_visualCostTill.Equals(value))
				{
					return;
				}
				_visualCostTill = value;
				NotifyOfPropertyChange(nameof(VisualCostTill));
			}
		}
		#endregion VisualCostTill

		/// <summary>
		/// True when any bound, target, root bound or swing bound is set; each of those setters
		/// notifies this property. Cost values and the Use flag are ignored.
		/// </summary>
		public bool HasConstraint => 
			VisualMinimum != null ||
			VisualMaximum != null ||
			VisualLowerLimit != null ||
			VisualUpperLimit != null ||
			VisualTarget != null ||
			VisualRootMinimum != null ||
			VisualRootMaximum != null ||
			HasSwingConstraintValue;

		#region SubOptimal
		public bool SubOptimal
		{
			get { return _subOptimal; }
			set
			{
				if (_subOptimal == value)
				{
					return;
				}
				_subOptimal = value;
				NotifyOfPropertyChange(nameof(SubOptimal));
			}
		}
		#endregion SubOptimal
		/// <summary>
		/// Notifies BlockedBySecurity because a row with non-default data is never reported as
		/// blocked.
		/// </summary>
		public bool IsNotEmptyOrDefault
		{
			get { return _isNotEmptyOrDefault; }
			set
			{
				if (_isNotEmptyOrDefault == value)
				{
					return;
				}
				_isNotEmptyOrDefault = value;
				NotifyOfPropertyChange(nameof(BlockedBySecurity));
				NotifyOfPropertyChange(nameof(IsNotEmptyOrDefault));
			}
		}

		/// <summary>
		/// Effective value of the row. Example: with SupplyFromEquation false and
		/// AllowManualAnalysis false it returns DisplayValueOnType.Value; if either flag is true it
		/// returns VisualSupply, even when that is null.
		/// </summary>
		[JsonIgnore]
		public double? CalculatedDisplayValueOnType => !SupplyFromEquation && !AllowManualAnalysis ? DisplayValueOnType.Value : VisualSupply;

		#region VisualDifferenceAbsolute
		/// <summary>
		/// Effective value minus target, or null when either is missing. Example: effective 12.5
		/// and target 10 give 2.5.
		/// </summary>
		[JsonIgnore]
		public double? VisualDifferenceAbsolute
		{
			get
			{
				var value1 = CalculatedDisplayValueOnType;
				var value2 = VisualTarget;

				return value1 != null && value2 != null
					? value1 - value2
					: (double?) null;
			}
		}
		#endregion VisualDifferenceAbsolute

		#region VisualDifferencePercentage
		[JsonIgnore]
		public double? VisualDifferencePercentage
		{
			get
			{
				// Null propagates through the lifted operators, so a missing difference or target
				// gives null. Example: 2.5 / 10 * 100 = 25. A target of 0 with a known difference
				// yields infinity or NaN from the double division, not null.
				double? a = VisualDifferenceAbsolute /
				            VisualTarget;
				double b = 100;
				return a * b;
			}
		}
		#endregion VisualDifferencePercentage

		/// <summary>
		/// Filled by SetLinkedProductValue with the recalculated product value; both production
		/// differences are computed against it.
		/// </summary>
		public double? CompareWithProductionDisplayValueOnType
		{
			get { return _compareWithProductionDisplayValueOnType; }
			set
			{
				if (Equals(_compareWithProductionDisplayValueOnType, value))
				{
					return;
				}
				_compareWithProductionDisplayValueOnType = value;
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffPerc));
				NotifyOfPropertyChange(nameof(CompareWithProductionValueOnTypeDiffAbs));
				NotifyOfPropertyChange(nameof(CompareWithProductionDisplayValueOnType));
			}
		}

		/// <summary>
		/// Both helpers receive the row's effective value first and the production value second.
		/// </summary>
		public double? CompareWithProductionValueOnTypeDiffPerc => ProductDifferenceHelper.CalculateProductDiffPercent(CalculatedDisplayValueOnType, CompareWithProductionDisplayValueOnType);

		public double? CompareWithProductionValueOnTypeDiffAbs => ProductDifferenceHelper.CalculateProductDiffAbs(CalculatedDisplayValueOnType, CompareWithProductionDisplayValueOnType);

		/// <summary>
		/// Historical value only counts towards HasValue; no difference is derived from it here.
		/// </summary>
		public double? CompareWithHistoricalProductionDisplayValueOnType
		{
			get { return _compareWithHistoricalProductionDisplayValueOnType; }
			set
			{
				if (Equals(_compareWithHistoricalProductionDisplayValueOnType, value))
				{
					return;
				}
				_compareWithHistoricalProductionDisplayValueOnType = value;
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(CompareWithHistoricalProductionDisplayValueOnType));
			}
		}

		#region PreviousSolutionDisplayValueOnType
		public double? PreviousSolutionDisplayValueOnType
		{
			get { return _previousSolutionDisplayValueOnType; }
			set
			{
				if (Equals(_previousSolutionDisplayValueOnType, value))
				{
					return;
				}
				_previousSolutionDisplayValueOnType = value;
				NotifyOfPropertyChange(nameof(PreviousSolutionValueOnTypeDiff));
				NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueOnType));
			}
		}
		#endregion PreviousSolutionDisplayValueOnType

		/// <summary>
		/// Effective value minus previous solution value, or null when either is missing. Example:
		/// 12.5 and 11 give 1.5.
		/// </summary>
		[JsonIgnore]
		public double? PreviousSolutionValueOnTypeDiff
		{
			get
			{
				double? value1 = CalculatedDisplayValueOnType;
				double? value2 = PreviousSolutionDisplayValueOnType;

				return value1 != null && value2 != null
					? value1 - value2
					: (double?) null;
			}
		}

		/// <summary>
		/// Read-only unless the row is of the OnProduct type and has at least one swing bound.
		/// Example: an OnProduct row with only VisualSwingMaximum set is editable; the same row
		/// with no swing bounds is read-only.
		/// </summary>
		[JsonIgnore]
		public bool IsSwingActiveReadonly => HasSwingConstraintValue == false || NutrientValueTypeName != BestmixFormulaNutrientValueType.OnProduct.Name;

        public override string ToString() => $"NutrientId: {NutrientId} - NutrientValueType: {NutrientValueTypeName}";

		#region Error
		/// <summary>
		/// Entity-level message, filled through SetEntityError and never serialized.
		/// </summary>
		[JsonIgnore]
		public string Error
		{
			get { return _error; }
			set
			{
				if (string.Equals(_error, value, StringComparison.Ordinal))
				{
					return;
				}
				_error = value;
				NotifyOfPropertyChange(nameof(Error));
			}
		}
		#endregion Error

		#region INorrorelErrorHandling Members
		/// <summary>
		/// Every column reports no error; errors exist only at row level through Error.
		/// </summary>
		[JsonIgnore]
		public string this[string columnName] => null;

		/// <summary>
		/// Stores the already translated text of the token, so the message follows the language
		/// active when it is set.
		/// </summary>
		public void SetEntityError(NorrorelTranslateToken message)
		{
			Error = message.TokenTranslatedValue;
		}
		#endregion

		/// <summary>
		/// Blocked only when the looked-up nutrient is blocked and the row holds nothing but empty
		/// or default data.
		/// </summary>
		public bool BlockedBySecurity
		{
			get { return Nutrient.BlockedBySecurity && IsNotEmptyOrDefault == false; }
			set
			{
				// Assigning the current value is accepted as a no-op so bindings can write it
				// back; any other value throws NotSupportedException because the value is only
				// derived.
				if (BlockedBySecurity == value)
				{
					return;
				}
				throw new NotSupportedException();
			}
		}

		#region RowColor
		/// <summary>
		/// Display colors are runtime state only and are not serialized.
		/// </summary>
		[JsonIgnore]
		public NorrorelColor RowColor
		{
			get { return _rowColor; }
			set
			{
				if (Equals(_rowColor, value))
				{
					return;
				}
				_rowColor = value;
				NotifyOfPropertyChange(nameof(RowColor));
			}
		}
		#endregion RowColor

		#region AlternateRowColor
		[JsonIgnore]
		public NorrorelColor AlternateRowColor
		{
			get { return _alternateRowColor; }
			set
			{
				if (Equals(_alternateRowColor, value))
				{
					return;
				}
				_alternateRowColor = value;
				NotifyOfPropertyChange(nameof(AlternateRowColor));
			}
		}
		#endregion AlternateRowColor
	}
}
