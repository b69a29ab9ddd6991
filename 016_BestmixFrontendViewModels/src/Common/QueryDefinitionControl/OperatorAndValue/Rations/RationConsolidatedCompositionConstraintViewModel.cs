/*
 * Edits one consolidated composition constraint of a ration query, made up of a constraint type, a
 * numeric comparison operator and a value. The value is kept in one scale and shown in another:
 * VisualValue is Value times a Factor that is recomputed on every Type change, so the view can
 * bind to VisualValue while Value holds the stored number. Editing the type, the operator or the
 * visual value clears all error flags, and Validate sets them again from whatever is missing. Each
 * flag change also raises HasErrors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations
{
	public class RationConsolidatedCompositionConstraintViewModel : IRationCompositionSubViewModel, INotifyPropertyChanged
	{
		private readonly UnitConverterComposition _unitConverterComposition;

		private string                 _typeName;
		private NumericFilterOperator _operator;
		private readonly string        _consolidatedCompositionUnitDescription;

		/// <summary>
		/// Type must be set after the operator list is filled, because the Type getter looks up the
		/// current name in that list; setting it also computes the first Factor.
		/// </summary>
		public RationConsolidatedCompositionConstraintViewModel(WorkingDataSet wds, IUserSettingsService userSettingsService, UnitConverterComposition unitConverterComposition)
        {
            _unitConverterComposition = unitConverterComposition;
            // A missing unit system or composition unit gives an empty description rather than
            // null.
            _consolidatedCompositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            FormulaMaterialConsolidatedConstraintTypeOperators = GetTranslatedConsolidatedMaterialConstraintTypes();
			Type = BestmixFormulaConsolidatedMaterialConstraintType.Absolute;
			Operator = NumericFilterOperator.IsGreaterThan;

			// CompositionDecimals
			var compositionDecimalsValue = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name);
			// Falls back to 4 decimals when the user has no stored setting; otherwise the stored
			// JSON is read as an int.
			CompositionDecimals = compositionDecimalsValue == null ? 4 : compositionDecimalsValue.FromJson<int>();
		}


        public IReadOnlyCollection<BestmixFormulaConsolidatedMaterialConstraintType> FormulaMaterialConsolidatedConstraintTypeOperators { get; }
        public BestmixFormulaConsolidatedMaterialConstraintType Type
        {
            // Only the name is stored, so this returns the matching entry of the translated list,
            // or null when no entry has that name.
            get => FormulaMaterialConsolidatedConstraintTypeOperators.FirstOrDefault(t => t.Name == _typeName);
			set
			{
                if (Equals(Type, value))
                    return;

				_typeName = value?.Name;
				// Recomputing Factor changes VisualValue while Value stays the same: switching to
				// AmountMain gives Factor 100, so a stored 0.25 is then shown as 25.
				Factor = value == null ? (double?)null : GetFactor(value);
				ClearErrors();
				OnPropertyChanged(nameof(UnitDescription));
				OnPropertyChanged();
			}
		}

		private bool _typeHasErrors;
		public bool TypeHasErrors
		{
			get => _typeHasErrors;
			set
			{
				if (_typeHasErrors == value)
					return;

				_typeHasErrors = value;
				OnPropertyChanged(nameof(HasErrors));
				OnPropertyChanged();
			}
		}


		public IReadOnlyCollection<NumericFilterOperator> Operators => NorrorelEnum.GetAll<NumericFilterOperator>();
		public NumericFilterOperator Operator
		{
			get => _operator;
			set
			{
                if (Equals(_operator, value))
                    return;

				_operator = value;
				OnPropertyChanged();
				ClearErrors();
            }
		}

		private bool _operatorHasErrors;
		public bool OperatorHasErrors
		{
			get => _operatorHasErrors;
			set
			{
				if (_operatorHasErrors == value)
					return;

				_operatorHasErrors = value;
				OnPropertyChanged(nameof(HasErrors));
				OnPropertyChanged();
			}
		}

		private double? _value;
		public double? Value
		{
			get => _value;
			set
			{
				// Nullable Equals counts null and null as equal; unlike VisualValue, setting Value
				// directly leaves the error flags as they are.
				if (_value.Equals(value))
					return;

				_value = value;
				OnPropertyChanged(nameof(VisualValue));
				OnPropertyChanged();
			}
		}


		private double? _factor;
		public double? Factor
		{
			get => _factor;
			set
			{
				if (_factor.Equals(value))
					return;

				_factor = value;
				OnPropertyChanged(nameof(VisualValue));
				OnPropertyChanged();
			}
		}

		public double? VisualValue
		{
			// The lifted multiplication gives null when either Value or Factor is null.
			get => Value * Factor;
			set
			{
				if (VisualValue.Equals(value))
					return;

				// Divides back into the stored scale: with Factor 100, entering 30 stores 0.3, and
				// a null Factor makes Value null.
				Value = value / Factor;
				ClearErrors();
				OnPropertyChanged();
			}
		}


		private bool _valueHasErrors;
		public bool ValueHasErrors
		{
			get => _valueHasErrors;
			set
			{
				if (_valueHasErrors == value)
					return;

				_valueHasErrors = value;
				OnPropertyChanged(nameof(HasErrors));
				OnPropertyChanged();
			}
		}


		public int CompositionDecimals { get; }

		public string UnitDescription
		{
			get
			{
				// Only the absolute types show the composition unit; the amount types, whose
				// factor is a plain 100, show none.
				switch (Type?.Name)
				{
					case "Absolute":
                    case "AbsoluteDM":
                        return _consolidatedCompositionUnitDescription;
					default:
						return null;
				}
			}
		}


		#region Validation

		public bool HasErrors => TypeHasErrors || OperatorHasErrors || ValueHasErrors;

		public void Validate()
		{
			// Each flag is set from its own field, so afterwards HasErrors is true if any of type,
			// operator or value is missing.
			TypeHasErrors = Type == null;
			OperatorHasErrors = Operator == null;
			ValueHasErrors = !Value.HasValue;
		}

		/// <summary>
		/// Runs on every edit of type, operator or visual value, so error marks stay cleared until
		/// the next Validate.
		/// </summary>
		private void ClearErrors()
		{
			TypeHasErrors = false;
			OperatorHasErrors = false;
			ValueHasErrors = false;
		}

		#endregion Validation

		#region Helper

		private List<BestmixFormulaConsolidatedMaterialConstraintType> GetTranslatedConsolidatedMaterialConstraintTypes()
		{
            return FormulaTranslatedEnumHelper.TranslateFormulaConsolidatedMaterialConstraintEnumsBase(BestmixQueryDefinitionType.RationQueryDefinition.Name);
        }

		private double GetFactor(BestmixFormulaConsolidatedMaterialConstraintType constraintType)
		{
			switch (constraintType.Name)
			{
				case "Absolute" :
				case "AbsoluteDM" :
                    // The absolute types scale by what 100 base units convert to in the working
                    // unit system, so their factor follows that unit system, while the amount
                    // types use a fixed 100.
                    return _unitConverterComposition.ConvertValueFromBaseToUnitSystem(100.0).Value;
				case "AmountMain":
				case "AmountDMMain":
					return 100d;
				default:
					// Any other name throws, so setting Type to any other type name raises this
					// exception.
					throw new ArgumentOutOfRangeException();
			}
		}

		#endregion Helper

		#region PropertyChanged

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}

		#endregion PropertyChanged
	}
}
