/*
 * Creates the editor for one sub-option of a recipe composition query clause, selecting the editor
 * class by pattern matching on the option's runtime type. Dependencies given to the constructor
 * are kept for the factory's lifetime and handed to each editor built. Constraint and value-type
 * editors get the data set, settings service and converter. The query type goes to the value-type
 * and usage editors. Callers normally go through the two dispatch methods, though each builder
 * method is public and usable directly.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories
{
    public class
        RecipeCompositionSubViewModelFactory
    {
        private readonly WorkingDataSet _workingDataSet;
        private readonly IUserSettingsService _userSettingsService;
        private readonly UnitConverterComposition _compositionConverter;
        private readonly BestmixQueryDefinitionType _queryType;


        public RecipeCompositionSubViewModelFactory(WorkingDataSet workingDataSet,
            IUserSettingsService userSettingsService,
            UnitConverterComposition compositionConverter,
            BestmixQueryDefinitionType queryType)
        {
            _workingDataSet = workingDataSet;
            _userSettingsService = userSettingsService;
            _compositionConverter = compositionConverter;
            _queryType = queryType;
        }

        public IRecipeCompositionSubViewModel CreateRecipeCompositionSubViewModel(NorrorelEnum option,
            RecipeCompositionMaterialType materialType, string queryTypeName)
        {
            // The value-type arm forwards the matched option instance so the editor is bound to
            // that specific value type, while constraint and usage need only the type. A null
            // option means no sub-option has been chosen and returns null; an option of any other
            // enum type throws ArgumentOutOfRangeException.
            IRecipeCompositionSubViewModel optionViewModel =  option switch
            {
                FormulaCompositionConstraint => CreateRecipeCompositionConstraintViewModel(),
                FormulaCompositionValueType formulaCompositionValueType => CreateFormulaCompositionValueTypeViewModel(
                    formulaCompositionValueType, materialType),
                FormulaCompositionUsage => CreateRecipeCompositionUsageViewModel(materialType),
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };
            return optionViewModel;
        }
        public IRecipeCompositionSubViewModel CreateRecipeConsolidatedCompositionSubViewModel(NorrorelEnum option)
        {
            // Consolidated composition offers no usage editor, so a FormulaCompositionUsage option
            // ends in the throw here. Value-type editors are fixed to the Ingredient material type
            // because the caller passes none.
            IRecipeCompositionSubViewModel optionViewModel =  option switch
            {
                FormulaCompositionConstraint => CreateRecipeConsolidatedCompositionConstraintViewModel(),
                FormulaCompositionValueType formulaCompositionValueType => CreateFormulaCompositionValueTypeViewModel(
                    formulaCompositionValueType, RecipeCompositionMaterialType.Ingredient),
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };
            return optionViewModel;
        }

        public FormulaCompositionValueTypeViewModel CreateFormulaCompositionValueTypeViewModel(
            FormulaCompositionValueType materialFilterOption,
            RecipeCompositionMaterialType materialType)
        {
            return new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter,
                materialFilterOption, _queryType,
                materialType);
        }

        public RecipeCompositionConstraintViewModel CreateRecipeCompositionConstraintViewModel()
        {
            return new RecipeCompositionConstraintViewModel(_workingDataSet, _userSettingsService, _compositionConverter);
        }

        public RecipeConsolidatedCompositionConstraintViewModel CreateRecipeConsolidatedCompositionConstraintViewModel()
        {
            return new RecipeConsolidatedCompositionConstraintViewModel(_workingDataSet, _userSettingsService, _compositionConverter);
        }

        public RecipeCompositionUsageViewModel CreateRecipeCompositionUsageViewModel(
            RecipeCompositionMaterialType materialType)
        {
            // Unlike the other editors, the usage editor is built from just the material type and
            // the query type.
            return new RecipeCompositionUsageViewModel(materialType, _queryType);
        }
    }
}
