/*
 * Edits a recipe-forecast filter made of a chosen forecast list, a numeric operator and a value in
 * consumption units. The constructor resolves the unit caption from the working data set through
 * the list-object cache and defaults the operator. The forecast list is set either by the command,
 * which opens a selection dialog and replaces RecipeForecastValue, or by
 * SetFormulaForecastProperty, which changes the existing object in place from the cache. Value
 * holds the base amount and VisualValue converts it for display through the consumption converter.
 * Validate demands both a forecast and a value, but HasErrors reports only the value flag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas
{
    [AddINotifyPropertyChangedInterface]
    public class RecipeForecastOperatorAndValueViewModel : IOperatorAndValueViewModel
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly Func<bool> _isQueryDefinitionPrivate;
        private readonly IListObjectCache _listObjectCache;
        private readonly UnitConverterConsumption _unitConverter;

        // Values
        private RecipeForecastValueViewModel _forecastValue;
        private NumericFilterOperator _operators;

        public RecipeForecastOperatorAndValueViewModel(
            Func<bool> isQueryDefinitionPrivate,
            IDialogProvider dialogProvider,
            IListObjectCache listObjectCache,
            WorkingDataSet wds,
            UnitConverterConsumption consumptionConverter)
        {
            _listObjectCache = listObjectCache;
            _dialogProvider = dialogProvider;
            _isQueryDefinitionPrivate = isQueryDefinitionPrivate;
            // Starting with an empty forecast object lets ShowFilterOption and Validate
            // dereference RecipeForecastValue without null checks.
            _forecastValue = new RecipeForecastValueViewModel();
            _unitConverter = consumptionConverter;

            // Without a consumption weight unit the caption is empty; otherwise it is the cached
            // unit's description.
            DescriptionUnit = !wds.ConsumptionWeightUnitId.HasValue
                ? string.Empty
                : listObjectCache.Get<ListUnit>(wds.ConsumptionWeightUnitId.Value).DescriptionOrNoDescription;

            Operators = NorrorelEnum.GetAll<NumericFilterOperator>().ToReadOnlyCollection();
            Operator = NumericFilterOperator.IsGreaterThan;
            SetForecastConstraintsCommand = new RelayCommand(SetForecastConstraints);
        }

        public RelayCommand SetForecastConstraintsCommand { get; }

        public RecipeForecastValueViewModel RecipeForecastValue
        {
            get => _forecastValue;
            set
            {
                if (Equals(_forecastValue, value)) return;
                _forecastValue = value;
                // Replacing the forecast clears the value flag even when the numeric Value is
                // still missing; the next Validate sets it again.
                ValueHasErrors = false;
            }
        }

        public bool ValueHasErrors { get; private set; }
        public bool OperatorHasErrors { get; private set; }

        public bool HasErrors => ValueHasErrors;

        public void Validate()
        {
            // Either a missing forecast or a missing number marks the value as erroneous.
            ValueHasErrors = !RecipeForecastValue.HasValue || !Value.HasValue;
            OperatorHasErrors = string.IsNullOrEmpty(Operator?.Name);
        }

        public IReadOnlyCollection<NumericFilterOperator> Operators { get; }

        public NumericFilterOperator Operator
        {
            get => _operators;
            set
            {
                if (Equals(_operators, value)) return;
                _operators = value;
                OperatorHasErrors = false;
            }
        }

        public double? Value { get; set; }

        public double? VisualValue
        {
            // Converts the stored base amount into the user's unit system for display.
            get => _unitConverter.ConvertValueFromBaseToUnitSystem(Value);
            set
            {
                // The comparison is made in display units, so writing back the shown number leaves
                // Value untouched.
                if (VisualValue == value) return;
                // Unlike the forecast setter, this doesn't clear ValueHasErrors; only a new
                // forecast object or Validate changes that flag.
                Value = _unitConverter.ConvertValueFromUnitSystemToBase(value);
            }
        }

        public string DescriptionUnit { get; set; }
        /// <summary>
        /// The filter option appears only once a forecast list id has been set.
        /// </summary>
        public bool ShowFilterOption => RecipeForecastValue.ForecastListId.HasValue;

        private async Task SetForecastConstraints(object obj)
        {
            var context = new SelectFromListContext<ListForecastList>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = true
            };

            var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<ListForecastList>(null, context);

            // If the dialog returns false, the current forecast stays as it was.
            if (!await _dialogProvider.ShowDialog(dialog, null)) return;
            // The setter assigns a new object, so the value error flag is cleared.
            RecipeForecastValue = new RecipeForecastValueViewModel(dialog.SelectedItem);
        }

        /// <summary>
        /// The id and text are written into the current forecast object, so ValueHasErrors is not
        /// cleared here.
        /// </summary>
        public void SetFormulaForecastProperty(int id)
        {
            RecipeForecastValue.ForecastListId = id;

            // The display text comes from the cached list entry for the same id.
            RecipeForecastValue.DisplayText = _listObjectCache
                .Get<ListForecastList>(id)
                .DisplayValue;
        }
    }
}
