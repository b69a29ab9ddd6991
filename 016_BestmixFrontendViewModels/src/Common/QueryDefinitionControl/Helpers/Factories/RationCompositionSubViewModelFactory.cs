/*
 * Builds the editor view model for one sub-option of a ration composition query clause, choosing
 * the concrete type from the runtime type of the selected option. The four values taken by the
 * constructor are passed on unchanged. The working data set, user settings service and composition
 * converter go to the constraint and value-type editors. The query type goes to the value-type and
 * usage editors. The two dispatch methods are the entry points, and each remaining public method
 * builds one editor type and can also be called on its own.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories
{
    public class
        RationCompositionSubViewModelFactory
    {
        private readonly WorkingDataSet _workingDataSet;
        private readonly IUserSettingsService _userSettingsService;
        private readonly UnitConverterComposition _compositionConverter;
        private readonly BestmixQueryDefinitionType _queryType;


        public RationCompositionSubViewModelFactory(WorkingDataSet workingDataSet,
            IUserSettingsService userSettingsService,
            UnitConverterComposition compositionConverter,
            BestmixQueryDefinitionType queryType)
        {
            _workingDataSet = workingDataSet;
            _userSettingsService = userSettingsService;
            _compositionConverter = compositionConverter;
            _queryType = queryType;
        }

        public IRationCompositionSubViewModel CreateRationCompositionSubViewModel(NorrorelEnum option,
            RationCompositionMaterialType materialType)
        {
            // Dispatches on the option's runtime type. The value-type arm passes the matched
            // instance itself on, so the editor knows which value type was picked, while the
            // constraint and usage arms need only the type match. A null option means nothing is
            // selected and yields a null editor; any other enum type throws.
            IRationCompositionSubViewModel optionViewModel =  option switch
            {
                FormulaCompositionConstraint => CreateRationCompositionConstraintViewModel(),
                FormulaCompositionValueType formulaCompositionValueType => CreateFormulaCompositionValueTypeViewModel(
                    formulaCompositionValueType, materialType),
                FormulaCompositionUsage => CreateRationCompositionUsageViewModel(materialType),
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };
            return optionViewModel;
        }
        public IRationCompositionSubViewModel CreateRationConsolidatedCompositionSubViewModel(NorrorelEnum option)
        {
            // Consolidated variant: it has no usage arm, so a FormulaCompositionUsage option
            // reaches the throw. Because no material type is supplied, value-type editors built
            // here are always for Ingredient.
            IRationCompositionSubViewModel optionViewModel =  option switch
            {
                FormulaCompositionConstraint => CreateRationConsolidatedCompositionConstraintViewModel(),
                FormulaCompositionValueType formulaCompositionValueType => CreateFormulaCompositionValueTypeViewModel(
                    formulaCompositionValueType, RationCompositionMaterialType.Ingredient),
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };
            return optionViewModel;
        }

        public FormulaCompositionValueTypeViewModel CreateFormulaCompositionValueTypeViewModel(
            FormulaCompositionValueType materialFilterOption,
            RationCompositionMaterialType materialType)
        {
            return new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter,
                materialFilterOption, _queryType,
                materialType);
        }

        public RationCompositionConstraintViewModel CreateRationCompositionConstraintViewModel()
        {
            return new RationCompositionConstraintViewModel(_workingDataSet, _userSettingsService, _compositionConverter);
        }

        public RationConsolidatedCompositionConstraintViewModel CreateRationConsolidatedCompositionConstraintViewModel()
        {
            return new RationConsolidatedCompositionConstraintViewModel(_workingDataSet, _userSettingsService, _compositionConverter);
        }

        public RationCompositionUsageViewModel CreateRationCompositionUsageViewModel(
            RationCompositionMaterialType materialType)
        {
            // The usage editor receives only the material type and query type, not the data set,
            // settings or converter.
            return new RationCompositionUsageViewModel(materialType, _queryType);
        }
    }
}
