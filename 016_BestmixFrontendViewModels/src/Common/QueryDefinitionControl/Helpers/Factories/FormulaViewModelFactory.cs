/*
 * Maps a formula list parameter to the sub view model that edits its arguments, choosing by the
 * parameter's domain subtype name. Each view model gets only the dependencies it needs from the
 * two held for the factory's lifetime: the user settings service goes only to field-list view
 * models, and the working data set only to numeric or price ones.
 */
using System;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories
{
    public class FormulaViewModelFactory
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly WorkingDataSet _wds;

        public FormulaViewModelFactory(IUserSettingsService userSettingsService, WorkingDataSet wds)
        {
            _userSettingsService = userSettingsService;
            _wds = wds;
        }

        /// <summary>
        /// A null parameter and a parameter whose DomainSubTypeName is null both match the null arm
        /// and yield null. Any subtype name not listed throws ArgumentOutOfRangeException. The text
        /// and multi-language text subtypes share one view model, as do the four field-list
        /// subtypes, and the numeric and price subtypes.
        /// </summary>
        public IFormulaParametersSubViewModel CreateParametersSubViewModel(ListParameter parameter)
        {
            return parameter?.DomainSubTypeName switch
            {
                null => null,
                "TextParameter" or "MultiLanguageTextParameter" => CreateFormulaParametersTextViewModel(),
                "TextFieldListParameter" or "MultiLanguageTextFieldListParameter" or "NumericFieldListParameter" or "PriceFieldListParameter" => CreateFormulaParametersFieldListViewModel(parameter),
                "BoolParameter" => CreateFormulaParametersBooleanViewModel(),
                "NumericParameter" or "PriceParameter" => CreateFormulaParametersNumericOrPriceViewModel(parameter),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public FormulaParametersTextViewModel CreateFormulaParametersTextViewModel()
        {
            return new FormulaParametersTextViewModel();
        }

        public FormulaParametersFieldListViewModel CreateFormulaParametersFieldListViewModel(ListParameter parameter)
        {
            return new FormulaParametersFieldListViewModel(parameter, _userSettingsService);
        }

        public FormulaParametersBooleanViewModel CreateFormulaParametersBooleanViewModel()
        {
            return new FormulaParametersBooleanViewModel();
        }

        public FormulaParametersNumericOrPriceViewModel CreateFormulaParametersNumericOrPriceViewModel(ListParameter parameter)
        {
            return new FormulaParametersNumericOrPriceViewModel(_wds, parameter);
        }
    }
}
