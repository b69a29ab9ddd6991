/*
 * Builds the form for the recipe-comparison part of a Configuration's settings and stores it in
 * GeneralSettingsFormContext. A deviation-type lookup and two top-level checkboxes come first,
 * then a heading label and a run of sections. Each section has a switch checkbox at indentation
 * 25, most of them with a selection callback, and detail checkboxes at indentation 50 whose
 * visibility is read from a Show... property through a lambda. The swing rows depend on
 * _wds.SwingEnabled() and the declaration section on a feature permission; both are checked once,
 * while the form is built. The entity is attached and the context published only after every field
 * has been added.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Its only effect is to replace
        /// GeneralSettingsFormContext, and it reads _wds, Permissions, Entity and the Show...
        /// properties. The conditional sections and the unit-based captions are decided inside this
        /// method, so a change in swing support, feature permissions or composition unit reaches
        /// the form only when the method runs again.
        /// </summary>
        private void CreateCompareRecipeContext()
        {
            // Gathered before the context is created and used only as the item source of the
            // lookup that follows.
            List<BestmixDeviationType> deviationTypes = NorrorelEnum.GetAll<BestmixDeviationType>();

            // The context is typed to Configuration, so every binding expression below starts from
            // a Configuration and reaches into its Settings object. The constructor is given null
            // here, and the entity is attached only at the end of the method.
            NorrorelFormContext<Configuration> generalSettingsContext = new(null);

            // The lookup offers every BestmixDeviationType returned by NorrorelEnum.GetAll, so a
            // new enum value appears here without changes to this method. The selection is written
            // through SetSettingsEnum with the Settings.DeviationType property name instead of the
            // expression binding, so a rename of that property must keep nameof in step.
            generalSettingsContext.AddFieldEnumLookup(
                        BestmixToken.Field_Difference,
                        x => x.Settings.DeviationType,
                        deviationTypes,
                        o => SetSettingsEnum(o, nameof(Settings.DeviationType), false),
                        DisplayWidth.Width300);
            // Match on code is a top-level option at the default indentation. Besides its binding
            // it gets an information button: CreateDialogCommand pairs the compare-report image
            // with a title token and a message token, and it receives this view model as its last
            // argument.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.UiLabel_MatchOnCode,
                        x => x.Settings.MatchOnCode).WithInformationTokenDialogCommand(
                         FieldInformationDialogViewModel.CreateDialogCommand(
                             BestmixImage.CompareReport,
                             BestmixToken.UiLabel_MatchOnCodeTitle,
                             BestmixToken.UiLabel_MatchOnCodeMessage,
                             this));

            // A plain top-level checkbox with no callback, no information command and no
            // visibility rule. Its value goes straight through the
            // Settings.RecalculateProductAnalysis binding.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.Field_RecalculateProductAnalysis,
                x => x.Settings.RecalculateProductAnalysis);

            // A label with no binding that heads the per-section options. Everything added after
            // it is indented: section switches at 25 and their detail rows at 50.
            generalSettingsContext.AddFieldLabel(
                BestmixToken.UILabel_Compare);

            // Section switch for composition, given OnIsDeviationReportCompositionSelected as its
            // third argument. The detail rows below do not reference this checkbox; each reads
            // ShowCompositionValues through its WithDynamicIsVisible lambda. That property and
            // this switch must agree for the details to follow the switch.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Composition,
                        x => x.Settings.Composition,
                        OnIsDeviationReportCompositionSelected)
                        .WithIndentation(25);
            // The caption is built here from the current composition unit's description through
            // WithParams, so the unit shown is fixed when the form is built. The visibility
            // lambda, by contrast, reads ShowCompositionValues each time it is evaluated instead
            // of capturing its value now. The consolidated, external-sum and external-ratio
            // sections repeat the same caption expression.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription),
                        x => x.Settings.CompositionIngoingWeight)
                       .WithDynamicIsVisible(() => ShowCompositionValues)
                       .WithIndentation(50);

            // GetCompositionDisplayValue supplies the caption instead of a fixed token. It is
            // called separately for each section that has a value-type row: composition,
            // consolidated composition and external sum.
            generalSettingsContext.AddFieldCheckBox(
                GetCompositionDisplayValue(),
                x => x.Settings.CompositionValueType)
                .WithDynamicIsVisible(() => ShowCompositionValues)
                .WithIndentation(50);
            // The minimum, maximum, lower and upper rows share their label tokens with the other
            // sections, so editing one of those tokens changes that caption in every section at
            // once. Only the bound property differs between sections.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.CompositionMinimum)
                       .WithDynamicIsVisible(() => ShowCompositionValues)
                       .WithIndentation(50);

            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.CompositionMaximum)
                       .WithDynamicIsVisible(() => ShowCompositionValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_LowerLimit,
                        x => x.Settings.CompositionLower)
                       .WithDynamicIsVisible(() => ShowCompositionValues)
                       .WithIndentation(50);
            // Upper limit closes the bound rows that are always present in this section. The
            // optional swing pair follows only when swing is enabled.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_UpperLimit,
                        x => x.Settings.CompositionUpper)
                       .WithDynamicIsVisible(() => ShowCompositionValues)
                       .WithIndentation(50);
            // SwingEnabled is evaluated once here while building, so the swing rows either exist
            // in the context or do not. Changing swing support afterwards adds or removes nothing
            // until this method runs again. Separate checks of the same call guard the analysis
            // and external-sum swing rows.
            if (_wds.SwingEnabled())
            {
                // When present, the swing rows use the same visibility lambda as their siblings,
                // so they hide together with the rest of the composition details.
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_SwingMin,
                            x => x.Settings.CompositionSwingMinimum)
                           .WithDynamicIsVisible(() => ShowCompositionValues)
                           .WithIndentation(50);
                // The swing maximum is bound to its own property, CompositionSwingMaximum, beside
                // the swing minimum above it.
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_SwingMax,
                            x => x.Settings.CompositionSwingMaximum)
                           .WithDynamicIsVisible(() => ShowCompositionValues)
                           .WithIndentation(50);
            }

            // The framework row appears only in the composition and analysis sections, and like
            // match on code it carries an information button. Both framework buttons are built
            // from the same title and message tokens, but each call creates its own command.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.Navigation_Framework,
                x => x.Settings.CompositionFramework)
                .WithDynamicIsVisible(() => ShowCompositionValues)
                .WithIndentation(50)
                .WithInformationTokenDialogCommand(
                         FieldInformationDialogViewModel.CreateDialogCommand(
                             BestmixImage.CompareReport,
                             BestmixToken.UiLabel_FrameworkInformationTitle,
                             BestmixToken.UiLabel_CompareRecipeFrameworkMessage,
                             this));
            // The constraint-type row ends the composition details, and the next call starts a new
            // section at indentation 25.
            generalSettingsContext.AddFieldCheckBox(
                    BestmixToken.Field_RecipeCompareConstraintType,
                    x => x.Settings.CompositionType)
                  .WithDynamicIsVisible(() => ShowCompositionValues)
                  .WithIndentation(50);
            // Consolidated composition is a second section with its own callback and its own
            // ShowConsolidatedCompositionValues switch. Its detail set mirrors composition without
            // the swing pair and the framework row.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.UiLabel_ConsolidatedComposition,
                x => x.Settings.ConsolidatedComposition,
                OnIsDeviationReportConsolidatedCompositionSelected)
                .WithIndentation(25);

            // Uses the same unit-based caption as the composition ingoing weight, evaluated again
            // here from _wds.UnitSystem, but bound to the consolidated property.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription),
                x => x.Settings.ConsolidatedCompositionIngoingWeight)
                .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                .WithIndentation(50);
            // A second, independent call to GetCompositionDisplayValue, so this caption is
            // produced when this line runs rather than shared with the composition row.
            generalSettingsContext.AddFieldCheckBox(
                GetCompositionDisplayValue(),
                x => x.Settings.ConsolidatedCompositionValueType)
                .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                .WithIndentation(50);
            // Consolidated bounds bind their own ConsolidatedComposition... properties. Ticking
            // one here leaves the matching composition setting untouched.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.ConsolidatedCompositionMinimum)
                       .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                       .WithIndentation(50);

            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.ConsolidatedCompositionMaximum)
                       .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_LowerLimit,
                        x => x.Settings.ConsolidatedCompositionLower)
                       .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_UpperLimit,
                        x => x.Settings.ConsolidatedCompositionUpper)
                       .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                       .WithIndentation(50);
            // The constraint type closes the consolidated section; no swing rows and no framework
            // row are added for it.
            generalSettingsContext.AddFieldCheckBox(
                    BestmixToken.Field_RecipeCompareConstraintType,
                    x => x.Settings.ConsolidatedCompositionType)
                  .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
                  .WithIndentation(50);


            // Analysis section switch. Its details start with value and target rows instead of
            // ingoing weight and value type. Like composition, it includes optional swing rows and
            // a framework row.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Analysis,
                        x => x.Settings.Analysis,
                        OnIsDeviationReportAnalysisSelected)
                        .WithIndentation(25);
            // The value caption comes from NorrorelTranslateToken rather than a BestmixToken, as
            // do the value rows of the input-parameter, result-parameter and declaration sections.
            generalSettingsContext.AddFieldCheckBox(
                        NorrorelTranslateToken.Field_Value,
                        x => x.Settings.AnalysisValue)
                        .WithDynamicIsVisible(() => ShowAnalysisValues)
                        .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Target,
                        x => x.Settings.AnalysisTarget)
                        .WithDynamicIsVisible(() => ShowAnalysisValues)
                        .WithIndentation(50);
            // From here the analysis rows repeat the four bound captions used by composition, each
            // bound to an Analysis... property and shown through ShowAnalysisValues.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.AnalysisMinimum)
                       .WithDynamicIsVisible(() => ShowAnalysisValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.AnalysisMaximum)
                       .WithDynamicIsVisible(() => ShowAnalysisValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_LowerLimit,
                        x => x.Settings.AnalysisLower)
                       .WithDynamicIsVisible(() => ShowAnalysisValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_UpperLimit,
                        x => x.Settings.AnalysisUpper)
                       .WithDynamicIsVisible(() => ShowAnalysisValues)
                       .WithIndentation(50);

            // Guards the analysis swing pair in the same way as the composition pair above, with
            // its own call to SwingEnabled.
            if (_wds.SwingEnabled())
            {
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_SwingMin,
                            x => x.Settings.AnalysisSwingMinimum)
                           .WithDynamicIsVisible(() => ShowAnalysisValues)
                           .WithIndentation(50);
                // Swing maximum for analysis, bound to AnalysisSwingMaximum and hidden together
                // with the other analysis details.
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_SwingMax,
                            x => x.Settings.AnalysisSwingMaximum)
                           .WithDynamicIsVisible(() => ShowAnalysisValues)
                           .WithIndentation(50);
            }

            // The analysis framework row reuses the composition framework's tokens for its
            // information dialog, so the two buttons show the same title and message.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.Navigation_Framework,
                x => x.Settings.AnalysisFramework)
                .WithDynamicIsVisible(() => ShowAnalysisValues)
                .WithIndentation(50)
                .WithInformationTokenDialogCommand(
                         FieldInformationDialogViewModel.CreateDialogCommand(
                             BestmixImage.CompareReport,
                             BestmixToken.UiLabel_FrameworkInformationTitle,
                             BestmixToken.UiLabel_CompareRecipeFrameworkMessage,
                             this));

            // The input-parameters section has only value, target, minimum and maximum rows, all
            // tied to ShowInputParametersValues. It has no limit, swing or framework rows.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.UiLabel_InputParameters,
                        x => x.Settings.InputParameters,
                        OnIsCompareRecipeInputParametersSelected)
                        .WithIndentation(25);
            generalSettingsContext.AddFieldCheckBox(
                        NorrorelTranslateToken.Field_Value,
                        x => x.Settings.InputParameterValue)
                       .WithDynamicIsVisible(() => ShowInputParametersValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Target,
                        x => x.Settings.InputParameterTarget)
                        .WithDynamicIsVisible(() => ShowInputParametersValues)
                        .WithIndentation(50);
            // Minimum and maximum here bind InputParameter... properties and use the same captions
            // as every other section.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.InputParameterMinimum)
                       .WithDynamicIsVisible(() => ShowInputParametersValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.InputParameterMaximum)
                       .WithDynamicIsVisible(() => ShowInputParametersValues)
                       .WithIndentation(50);
            // -- ResultParameters ---------------------
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.UiLabel_ResultParameters,
                        x => x.Settings.ResultParameters,
                        OnIsCompareRecipeResultParametersSelected)
                        .WithIndentation(25);
            // Result-parameter details repeat the input-parameter set of value, target, minimum
            // and maximum. They follow ShowResultParametersValues, which sits beside the section
            // switch above that passes OnIsCompareRecipeResultParametersSelected.
            generalSettingsContext.AddFieldCheckBox(
                        NorrorelTranslateToken.Field_Value,
                        x => x.Settings.ResultParameterValue)
                     .WithDynamicIsVisible(() => ShowResultParametersValues)
                     .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Target,
                        x => x.Settings.ResultParameterTarget)
                      .WithDynamicIsVisible(() => ShowResultParametersValues)
                      .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.ResultParameterMinimum)
                  .WithDynamicIsVisible(() => ShowResultParametersValues)
                  .WithIndentation(50);
            // The last result-parameter detail. The price switch that follows has no detail rows
            // of its own.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.ResultParameterMaximum)
                  .WithDynamicIsVisible(() => ShowResultParametersValues)
                  .WithIndentation(50);
            // -- END ResultParameters ---------------------

            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Price,
                        x => x.Settings.Price)
                        .WithIndentation(25);
            // Price, just above, is a section switch with no callback and no detail rows. External
            // sum has a callback and, after composition, the fullest detail set: ingoing weight,
            // value type, four bounds, an optional swing pair and a constraint type.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_ExternalSum,
                        x => x.Settings.ExternalSum,
                        OnIsCompareRecipeExternalSumSelected)
                        .WithIndentation(25);
            // The unit caption is built once more from the composition unit, although this row
            // binds the external-sum property.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription),
                        x => x.Settings.ExternalSumIngoingWeight)
                       .WithDynamicIsVisible(() => ShowExternalSumValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                GetCompositionDisplayValue(),
                x => x.Settings.ExternalSumValueType)
                .WithDynamicIsVisible(() => ShowExternalSumValues)
                .WithIndentation(50);
            // External-sum bounds follow ShowExternalSumValues, not the composition visibility, so
            // they are shown or hidden independently of the composition details.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.ExternalSumMinimum)
                       .WithDynamicIsVisible(() => ShowExternalSumValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.ExternalSumMaximum)
                       .WithDynamicIsVisible(() => ShowExternalSumValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_LowerLimit,
                        x => x.Settings.ExternalSumLower)
                       .WithDynamicIsVisible(() => ShowExternalSumValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_UpperLimit,
                        x => x.Settings.ExternalSumUpper)
                       .WithDynamicIsVisible(() => ShowExternalSumValues)
                       .WithIndentation(50);
            // The third separate SwingEnabled check, guarding the external-sum swing pair.
            if (_wds.SwingEnabled())
            {
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_SwingMin,
                            x => x.Settings.ExternalSumSwingMinimum)
                           .WithDynamicIsVisible(() => ShowExternalSumValues)
                           .WithIndentation(50);
                // Swing maximum for external sum, bound to ExternalSumSwingMaximum.
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_SwingMax,
                            x => x.Settings.ExternalSumSwingMaximum)
                           .WithDynamicIsVisible(() => ShowExternalSumValues)
                           .WithIndentation(50);
            }
            // The constraint-type row binds ExternalSumConstraintType, while the composition
            // sections bind ...Type properties. The shared label token hides that naming
            // difference.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.Field_RecipeCompareConstraintType,
                x => x.Settings.ExternalSumConstraintType)
              .WithDynamicIsVisible(() => ShowExternalSumValues)
              .WithIndentation(50);

            // External ratio has no value-type row and no swing pair, unlike external sum. Its
            // details follow ShowExternalRatioValues.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_ExternalRatio,
                        x => x.Settings.ExternalRatio,
                        OnIsCompareRecipeExternalRatioSelected)
                        .WithIndentation(25);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription),
                        x => x.Settings.ExternalRatioIngoingWeight)
                       .WithDynamicIsVisible(() => ShowExternalRatioValues)
                       .WithIndentation(50);
            // The four bound rows of external ratio bind ExternalRatio... properties with the
            // shared captions.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.ExternalRatioMinimum)
                       .WithDynamicIsVisible(() => ShowExternalRatioValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.ExternalRatioMaximum)
                       .WithDynamicIsVisible(() => ShowExternalRatioValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_LowerLimit,
                        x => x.Settings.ExternalRatioLower)
                       .WithDynamicIsVisible(() => ShowExternalRatioValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_UpperLimit,
                        x => x.Settings.ExternalRatioUpper)
                       .WithDynamicIsVisible(() => ShowExternalRatioValues)
                       .WithIndentation(50);
            // The constraint type closes the external-ratio section.
            generalSettingsContext.AddFieldCheckBox(
                BestmixToken.Field_RecipeCompareConstraintType,
                x => x.Settings.ExternalRatioConstraintType)
              .WithDynamicIsVisible(() => ShowExternalRatioValues)
              .WithIndentation(50);

            // External combination is the smallest detail group: ingredients used plus minimum and
            // maximum, with no limit or constraint rows.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_ExternalCombination,
                        x => x.Settings.ExternalCombination,
                        OnIsCompareRecipeExternalCombinationSelected)
                        .WithIndentation(25);
            // Ingredients used appears only in this section, and like its siblings it is shown
            // through ShowExternalCombinationValues.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_IngredientsUsed,
                        x => x.Settings.ExternalCombinationIngredientsUsed)
                       .WithDynamicIsVisible(() => ShowExternalCombinationValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Minimum,
                        x => x.Settings.ExternalCombinationMinimum)
                       .WithDynamicIsVisible(() => ShowExternalCombinationValues)
                       .WithIndentation(50);
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.Field_Maximum,
                        x => x.Settings.ExternalCombinationMaximum)
                       .WithDynamicIsVisible(() => ShowExternalCombinationValues)
                       .WithIndentation(50);
            // The declaration section is added only when the current permissions include the
            // UseDeclaration feature, checked once while building. Without that feature, none of
            // the Declaration properties appear on this form, so it offers no way to change them.
            if (Permissions.HasFeature(BestmixFeature.UseDeclaration))
            {
                generalSettingsContext.AddFieldCheckBox(
                     BestmixToken.Navigation_Declaration,
                     x => x.Settings.Declaration,
                     OnIsCompareRecipeDeclarationSelected)
                     .WithIndentation(25);
                // The declaration details start with value and target, like analysis, and follow
                // ShowDeclarationValues.
                generalSettingsContext.AddFieldCheckBox(
                            NorrorelTranslateToken.Field_Value,
                            x => x.Settings.DeclarationValue)
                           .WithDynamicIsVisible(() => ShowDeclarationValues)
                           .WithIndentation(50);
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_Target,
                            x => x.Settings.DeclarationTarget)
                          .WithDynamicIsVisible(() => ShowDeclarationValues)
                          .WithIndentation(50);
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_Minimum,
                            x => x.Settings.DeclarationMinimum)
                          .WithDynamicIsVisible(() => ShowDeclarationValues)
                          .WithIndentation(50);
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_Maximum,
                            x => x.Settings.DeclarationMaximum)
                          .WithDynamicIsVisible(() => ShowDeclarationValues)
                          .WithIndentation(50);
                // Priority exists only in the declaration section and is its last detail row.
                generalSettingsContext.AddFieldCheckBox(
                            BestmixToken.Field_Priority,
                            x => x.Settings.DeclarationPriority)
                          .WithDynamicIsVisible(() => ShowDeclarationValues)
                          .WithIndentation(50);
            }

            // Overview is a top-level section switch added after the optional declaration block,
            // so it is present whether or not that block was added. It has no callback and no
            // detail rows.
            generalSettingsContext.AddFieldCheckBox(
                        BestmixToken.UiLabel_Overview,
                        x => x.Settings.Overview)
                        .WithIndentation(25);

            // The entity is attached only after all fields exist, so every binding above is
            // defined before a Configuration is connected to the context.
            generalSettingsContext.Entity = Entity;
            // The finished context is assigned to GeneralSettingsFormContext last, replacing any
            // earlier instance in one step. Readers of that property therefore never get a partly
            // built form from this method.
            GeneralSettingsFormContext = generalSettingsContext;
        }

    }
}
