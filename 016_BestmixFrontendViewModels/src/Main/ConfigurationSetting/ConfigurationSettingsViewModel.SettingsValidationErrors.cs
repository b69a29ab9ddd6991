/*
 * Prepares and checks the settings of the edited configuration. It marks lookup fields in every
 * available settings form so that lookup values are hidden when the user lacks permission. It
 * picks the validation routine that matches the configuration's composed type or type. It fills
 * missing import/export separator settings from the current culture. It also builds the info
 * dialog command that lists the placeholders allowed in an export file name. All of these read the
 * shared Entity and the form contexts held by the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Gathers the fields that own a grid context from each form context that is currently set,
    /// then switches on HideLookupEditValueWhenNoPermission for all of them. A context that is
    /// still null is skipped, so its fields are not marked if this runs before that context exists.
    /// </summary>
    private void HideBlockedListObjects()
    {
        List<INorrorelFormField> lookupFields = new List<INorrorelFormField>();
        if (GeneralSettingsFormContext != null)
        {
            lookupFields.AddRange(GeneralSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (SettingsViewModel != null)
        {
            // SettingsViewModel can supply several form contexts, so their grid-backed fields are
            // flattened into one sequence.
            lookupFields.AddRange(SettingsViewModel.GetFormContexts().SelectMany(x => x.FormFields.Where(a => a.GridContext != null)));
        }

        if (ConsumptionSettingsFormContext != null)
        {
            lookupFields.AddRange(ConsumptionSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (CompositionFormContext != null)
        {
            lookupFields.AddRange(CompositionFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (AnalysisSettingsFormContext != null)
        {
            lookupFields.AddRange(AnalysisSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (ParameterSettingsFormContext != null)
        {
            lookupFields.AddRange(ParameterSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (ActionsSettingsFormContext != null)
        {
            lookupFields.AddRange(ActionsSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (PostProcessingGeneralSettingsFormContext != null)
        {
            lookupFields.AddRange(PostProcessingGeneralSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (PostProcessingReportConfigurationSettingsFormContext != null)
        {
            lookupFields.AddRange(PostProcessingReportConfigurationSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (PostProcessingIngredientSettingsFormContext != null)
        {
            lookupFields.AddRange(PostProcessingIngredientSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        if (PostProcessingMultiblendActionsSettingsFormContext != null)
        {
            lookupFields.AddRange(PostProcessingMultiblendActionsSettingsFormContext.FormFields.Where(x => x.GridContext != null));
        }

        // The null-forgiving operator holds here, because only fields with a non-null GridContext
        // were added to the list.
        lookupFields.ForEach(field => { field.GridContext!.HideLookupEditValueWhenNoPermission = true; });
    }

    /// <summary>
    /// The first matching branch wins. The composed-type checks for ExportTranslations and
    /// CopyToDimensions therefore come before the broader type checks. When Entity is null, each
    /// null-conditional comparison is against null, so control falls through to the empty list
    /// unless a compared Name is itself null.
    /// </summary>
    internal IEnumerable<NorrorelTranslateToken> GetSettingsValidationErrors()
    {
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name)
        {
            return GetTranslationExportValidationErrors();
        }

        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions.Name)
        {
            return GetCopyToDimensionValidationErrors();
        }

        if (Entity?.ConfigurationTypeName == BestmixConfigurationType.Import.Name)
        {
            return GetImportSettingsValidationErrors();
        }

        if (Entity?.ConfigurationTypeName == BestmixConfigurationType.Export.Name)
        {
            return GetExportSettingsValidationErrors();
        }

        // This composed type is tested before the general BatchProcessing type, so label-selection
        // configurations get their own validation instead of the generic batch-processing checks.
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
        {
            return GetBatchProcessingRecipesAssignLabelValidationErrors();
        }

        if (Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name)
        {
            return GetBatchProcessingValidationErrors();
        }

        // All three report types share one validation routine.
        if (Entity?.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
            || Entity?.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name
            || Entity?.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name)
        {
            return GetReportSettingsValidationErrors();
        }

        if (Entity?.ConfigurationTypeName == BestmixConfigurationType.MaterialEvaluation.Name)
        {
            return GetIngredientStepValidationErrors();
        }

        if (Entity?.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name)
        {
            return GetDeviationReportValidationErrors();
        }

        // A configuration that matches no branch yields an empty list, which callers see as no
        // validation errors.
        return new List<NorrorelTranslateToken>();
    }
    
    /// <summary>
    /// Entity and its Settings are dereferenced without null checks, so both must be set before
    /// this is called. Missing delimiter, decimal sign and thousand separator values are filled
    /// from CurrentCulture and CurrentInfo. Values that are already stored are kept.
    /// </summary>
    private void SetImportExportCurrentDelimiterSeparatorSign()
    {
        if (Entity.Settings.ImportExportDelimiter == null)
        {
            Entity.Settings.ImportExportDelimiter = BestmixDelimiter.ConvertDelimiter(System.Globalization.CultureInfo.CurrentCulture.TextInfo!.ListSeparator).Name;
        }
        if (Entity.Settings.ImportExportDecimalSign == null)
        {
            Entity.Settings.ImportExportDecimalSign = BestmixDecimalSign.ConvertDecimalSign(System.Globalization.NumberFormatInfo.CurrentInfo!.NumberDecimalSeparator).Name;
        }
        // This runs after the culture default is applied. A decimal sign that is stored as "None"
        // or converted to "None" therefore ends up as Period.
        if (Entity.Settings.ImportExportDecimalSign == "None")
        {
            Entity.Settings.ImportExportDecimalSign = BestmixDecimalSign.Period.Name;
        }

        if (Entity.Settings.ImportExportThousandSeparator == null)
        {
            // The culture's group separator is converted with the decimal-sign converter, so the
            // thousand separator is stored as a decimal-sign name.
            Entity.Settings.ImportExportThousandSeparator = BestmixDecimalSign.ConvertDecimalSign(System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator).Name;
        }

        // This runs last so that culture defaults are included in the comparison. Whenever the
        // decimal sign and delimiter names are equal, the delimiter becomes Semicolon and the
        // decimal sign is kept.
        if (Entity.Settings.ImportExportDecimalSign == Entity.Settings.ImportExportDelimiter)
        {
            Entity.Settings.ImportExportDelimiter = BestmixDelimiter.Semicolon.Name;
        }
    }

    /// <summary>
    /// Chooses the placeholder text by specific composed type first, then by the broader
    /// configuration type, and otherwise falls back to a minimal list. The result is wrapped in a
    /// field information dialog command.
    /// </summary>
    private ICommand InfoCmdExportFile()
    {
        // This shared list is used for ingredient item reports, recipe and ration project reports,
        // and any other item report.
        const string placeholders = "\n\t%Date%\n\t%Time%\n\t%ReportDefinitionCode%\n\t%Code%\n\t%Description%\n\t%CustomerCode%\n\t%Name%\n\t%WindowsUser%";

        NorrorelTranslateToken content;
        if (Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportIngredients)
        {
            content = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(placeholders);
        }
        else if (Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportProductionOrders)
        {
            // Production-order reports get the shared list without %CustomerCode%.
            content = BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n\t%Date%\n\t%Time%\n\t%ReportDefinitionCode%\n\t%Code%\n\t%Description%\n\t%Name%\n\t%WindowsUser%");
        }
        else if (Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportRecipes ||
                 Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportRations ||
                 Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportProducts)
        {
            content = GetFormulaReportPlaceholderInfo();
        }
        else if (Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportRecipeProjects ||
                 Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportRationProjects)
        {
            content = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(placeholders);
        }
        else if (Entity?.ConfigurationType == BestmixConfigurationType.ItemReport)
        {
            content = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(placeholders);
        }
        else if (Entity?.ConfigurationType == BestmixConfigurationType.OverviewReport)
        {
            content = BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n\t%Date%\n\t%Time%\n\t%ReportDefinitionCode%\n\t%Name%\n\t%WindowsUser%");
            // Only overview reports get the save-as-PDF notice placed in front of their
            // placeholder list.
            content = AddSaveAsPdfMessage(content);
        }
        else
        {
            // All other configuration types offer only date, time, name and Windows user.
            content = BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n\t%Date%\n\t%Time%\n\t%Name%\n\t%WindowsUser%");
        }

        return FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Configuration, BestmixToken.UiLabel_ExportFileInfoTitle, content, this);
    }

    /// <summary>
    /// %Version% is inserted between %CustomerCode% and %AnimalTypeCode% for product reports, and
    /// for recipe reports only when _appSettings.UseRecipeVersions is on. Ration reports never get
    /// it. For example, a recipe report with versions turned off lists CustomerCode followed
    /// directly by AnimalTypeCode.
    /// </summary>
    private NorrorelTranslateToken GetFormulaReportPlaceholderInfo()
    {
        var showRecipeVersion = (Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportRecipes && _appSettings.UseRecipeVersions) ||
                              Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.ItemReportProducts;
        return BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n\t%Date%\n\t%Time%\n\t%ReportDefinitionCode%\n\t%Code%\n\t%Description%\n\t%SiteCode%\n\t%SiteDescription%\n\t%CustomerCode%"
            + (showRecipeVersion ? "\n\t%Version%" : "")
            + "\n\t%AnimalTypeCode%\n\t%AnimalTypeDescription%\n\t%Name%\n\t%WindowsUser%");
    }

    /// <summary>
    /// Changes the passed token in place and returns that same instance. Its translated text
    /// becomes the translated PDF message, a blank line, and then the token's previous text.
    /// </summary>
    private NorrorelTranslateToken AddSaveAsPdfMessage(NorrorelTranslateToken token)
    {
        var tokenValue = NorrorelTranslateToken.UILabel_SaveAsPdfMessage.TokenTranslatedValue + "\n\n" + token.TokenTranslatedValue;
        token.TokenTranslatedValue = tokenValue;
        return token;
    }
}
