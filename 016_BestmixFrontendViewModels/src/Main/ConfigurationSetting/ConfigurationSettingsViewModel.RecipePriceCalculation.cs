/*
 * Builds the recipe price calculation settings form. It adds a required report-language lookup
 * that shows a failure indicator, and a required equation lookup limited to recipe price
 * calculation equations, whose changes go to OnRecipePriceEquationEdited. It also adds a
 * spreadsheet-definition lookup whose filter value depends on the entity's composed type.
 * DetermineSpreadsheetDefinitionType maps that composed type to a spreadsheet subtype, returning
 * null when none applies. The result is bound to Entity and stored in GeneralSettingsFormContext.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel
{
    private async Task CreateAndSetRecipePriceCalculationFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>(this);

        // Only languages with read permission pass opIsReadPossible, and the choice is stored
        // under ReportLanguageId.
        var spreadsheetLanguages = await ApiClient.GetListObjects<ListDataLanguage>();

        var opIsReadPossible = new NorrorelFilter<ListDataLanguage>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportLanguage, x => x.Settings.ReportLanguage,
                spreadsheetLanguages, opIsReadPossible, null,
                o => SetSettingsForeignKey(o, "ReportLanguageId"))
            .WithIsRequired(true)
                .WithShowFailureIndicator(true);

        var equations = await ApiClient.GetListObjects<ListEquation>();
        // Despite its name, this filter selects by EquationType, which must be
        // RecipePriceCalculation; no approval state is checked.
        var opIsApproved = new NorrorelFilter<ListEquation>(x => x.EquationType.Name, NorrorelFilterOperator.IsEqualTo, BestmixEquationType.RecipePriceCalculation.Name);

        // Unlike the other lookups, this one does not call SetSettingsForeignKey directly; its
        // edits are routed to OnRecipePriceEquationEdited.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Equation, x => x.Settings.RecipePriceCalculationEquation, equations,
                opIsApproved, null, OnRecipePriceEquationEdited)
            .WithIsRequired(true);

        var recipePriceCalculationSpreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>();

        var operatorRecipePriceCalculationSpreadsheetDefinitions = new NorrorelFilter<ListSpreadsheetDefinition>(
            x => x.DomainSubTypeName, NorrorelFilterOperator.IsEqualTo,
            DetermineSpreadsheetDefinitionType(Entity.ConfigurationComposedType));

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_SpreadsheetDefinition, x => x.Settings.RecipePriceCalculationSpreadsheetDefinition,
                recipePriceCalculationSpreadsheetDefinitions,
                operatorRecipePriceCalculationSpreadsheetDefinitions, null,
                o => SetSettingsForeignKey(o, "RecipePriceCalculationSpreadsheetDefinitionId"));

        ctx.Entity = Entity;
        GeneralSettingsFormContext = ctx;
    }

    /// <summary>
    /// Checks the eight composed types one by one and returns on the first match; for example,
    /// BatchProcessingRecipePriceCalculation maps to SpreadsheetRecipePriceCalculation, and
    /// ListReportRationCompare maps to RationCompare. Any type matching none of the eight,
    /// including null, reaches the final return.
    /// </summary>
    private static BestmixSpreadsheetDefinitionType? DetermineSpreadsheetDefinitionType(BestmixConfigurationComposedType? configurationComposedType)
    {
        if (configurationComposedType == BestmixConfigurationComposedType.ListReportRecipeCompare)
        {
            return BestmixSpreadsheetDefinitionType.RecipeCompare;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.ListReportRationCompare)
        {
            return BestmixSpreadsheetDefinitionType.RationCompare;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.ListReportProductCompare)
        {
            return BestmixSpreadsheetDefinitionType.ProductCompare;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation)
        {
            return BestmixSpreadsheetDefinitionType.SpreadsheetRecipePriceCalculation;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.ListReportForecastListCompare)
        {
            return BestmixSpreadsheetDefinitionType.ForecastListCompare;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.ListReportIngredientDeclaration)
        {
            return BestmixSpreadsheetDefinitionType.IngredientDeclaration;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims)
        {
            return BestmixSpreadsheetDefinitionType.IngredientAllergensAndClaims;
        }

        if (configurationComposedType == BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation)
        {
            return BestmixSpreadsheetDefinitionType.RecipeNutrientDeviation;
        }

        // With null here, the spreadsheet-definition filter compares DomainSubTypeName against
        // null.
        return null;
    }
}
