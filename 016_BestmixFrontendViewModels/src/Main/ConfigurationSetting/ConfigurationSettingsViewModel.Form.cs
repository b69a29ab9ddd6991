/*
 * Builds the deviation-report part of the configuration settings form and keeps its nested fields'
 * visibility in line with the user's choices. CreateDeviationReportContext adds lookups and
 * checkboxes bound to Entity.Settings. The checkboxes sit in groups under parent options:
 * Composition, Consolidated composition, Analysis, and External sum, ratio and combination. Child
 * rows read Show* members through WithDynamicIsVisible lambdas, so the handlers below only have to
 * recompute those members from the changed value and the other current settings, then call
 * FlagIsDirty. The finished context gets the current Entity and is stored in
 * GeneralSettingsFormContext.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Adds each field in turn. The indentation shows the nesting: top-level options sit at 25,
    /// their value groups at 50 and sub-values at 75. Parent checkboxes and the two lower lookups
    /// pass a handler. Child rows pass a Show* lambda, which is read again each time visibility is
    /// evaluated.
    /// </summary>
    private void CreateDeviationReportContext()
    {
        // The context is built with a null argument. Entity is attached only at the end, after
        // every field has been added.
        var formContext = new NorrorelFormContext<Configuration>(null);

        // Offers every BestmixDeviationType. A change goes through SetSettingsEnum with the
        // property name. Visibility comes from whether ParentViewModel is null, checked once here
        // rather than through a dynamic lambda.
        var deviationTypes = NorrorelEnum.GetAll<BestmixDeviationType>();
        formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Deviation,
                x => x.Settings.DeviationType, deviationTypes,
                o => SetSettingsEnum(o, nameof(Configuration.Settings.DeviationType)), DisplayWidth.W300)
            .WithIsVisible(ParentViewModel != null);

        // Only the subset from GetValidateForDeviationReport is offered. OnChangeValidateType uses
        // the chosen value to show or hide the rounded-batch and recalculate-analysis rows.
        var validateTypes = BestmixRecipeCompositionDisplayType.GetValidateForDeviationReport();
        formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Validate,
            x => x.Settings.ValidateType, validateTypes,
            OnChangeValidateType, DisplayWidth.W150);

        // All BestmixValidateWithConstraints values are offered. OnChangeValidateWith controls the
        // swing rows and the whole external-constraints block.
        var validateWithConstraintsTypes = NorrorelEnum.GetAll<BestmixValidateWithConstraints>();
        formContext.AddFieldEnumLookup(BestmixToken.UILabel_With,
            x => x.Settings.ValidateWith, validateWithConstraintsTypes,
            OnChangeValidateWith, DisplayWidth.W150).WithIndentation(25);

        // Compare is a plain heading. The Composition checkbox under it drives the composition
        // group through OnIsDeviationReportCompositionSelected.
        formContext.AddFieldLabel(BestmixToken.UILabel_Compare);
        formContext.AddFieldCheckBox(
            BestmixToken.Field_Composition,
            x => x.Settings.Composition,
            OnIsDeviationReportCompositionSelected).WithIndentation(25);

        // Besides its own visibility, this row has an information dialog command built from an
        // image, a title token and a message token, with this view model passed as the last
        // argument.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_MatchOnCode,
                x => x.Settings.MatchOnCode)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(50)
            .WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(
                BestmixImage.DeviationReport, BestmixToken.UiLabel_MatchOnCodeTitle,
                BestmixToken.UiLabel_MatchOnCodeMessage, this));
        formContext.AddFieldLabel(NorrorelTranslateToken.Field_Value).WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(50);

        // GetCompositionDisplayValue is called while the form is built, so this label is fixed for
        // the lifetime of the context. The same call is repeated for the consolidated and
        // external-sum groups.
        formContext.AddFieldCheckBox(
                GetCompositionDisplayValue(),
                x => x.Settings.CompositionValueType)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(75);

        // The label embeds the composition unit's description, read once at build time. The
        // null-forgiving operator assumes CompositionUnit is set when the form is created.
        formContext.AddFieldCheckBox(
                BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit!
                    .DescriptionOrNoDescription),
                x => x.Settings.CompositionIngoingWeight)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(75);
        // Rounded batch has its own flag. It needs both the Composition checkbox and ValidateType
        // equal to Recipe.Name, so it can be hidden while its sibling rows show.
        formContext.AddFieldCheckBox(
                BestmixToken.Field_RoundedBatch,
                x => x.Settings.CompositionRoundedBatch)
            .WithDynamicIsVisible(() => ShowRoundedBatch)
            .WithIndentation(75);
        formContext.AddFieldCheckBox(
                GetCompositionInSubRecipeValue(),
                x => x.Settings.CompositionTypeInSubRecipe)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(75);

        formContext.AddFieldCheckBox(
                NorrorelTranslateToken.Field_Type,
                x => x.Settings.CompositionType)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(50);

        formContext.AddFieldCheckBox(
                BestmixToken.Field_MinimumMaximum,
                x => x.Settings.CompositionMinMax)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.UiLabel_LowerLimitUpperLimit,
                x => x.Settings.CompositionLowerLimitUpperLimit)
            .WithDynamicIsVisible(() => ShowCompositionValues)
            .WithIndentation(50);

        // Swing rows are only added when swing is enabled at build time. When it is not, the rows
        // do not exist, and setting ShowCompositionSwingMinMax changes nothing on screen.
        if (_wds.SwingEnabled())
        {
            formContext.AddFieldCheckBox(
                    BestmixToken.UiLabel_SwingMinSwingMax,
                    x => x.Settings.CompositionSwingMinSwingMax)
                .WithDynamicIsVisible(() => ShowCompositionSwingMinMax)
                .WithIndentation(50);
        }

        // A single flag governs every child of consolidated composition. This group has no
        // rounded-batch, sub-recipe or swing row.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_ConsolidatedComposition,
                x => x.Settings.ConsolidatedComposition,
                OnIsDeviationReportConsolidatedCompositionSelected).WithIndentation(25);

        formContext.AddFieldLabel(NorrorelTranslateToken.Field_Value)
            .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
            .WithIndentation(50);

        formContext.AddFieldCheckBox(GetCompositionDisplayValue(),
                x => x.Settings.ConsolidatedCompositionValueType)
            .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
            .WithIndentation(75);

        formContext.AddFieldCheckBox(
                BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit!
                    .DescriptionOrNoDescription),
                x => x.Settings.ConsolidatedCompositionIngoingWeight)
            .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
            .WithIndentation(75);

        formContext.AddFieldCheckBox(
                NorrorelTranslateToken.Field_Type,
                x => x.Settings.ConsolidatedCompositionType)
            .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
            .WithIndentation(50);

        formContext.AddFieldCheckBox(
                BestmixToken.Field_MinimumMaximum,
                x => x.Settings.ConsolidatedCompositionMinMax)
            .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.UiLabel_LowerLimitUpperLimit,
                x => x.Settings.ConsolidatedCompositionLowerLimitUpperLimit)
            .WithDynamicIsVisible(() => ShowConsolidatedCompositionValues)
            .WithIndentation(50);

        // Under Analysis, the recalculate row has its own flag, which also depends on ValidateType
        // being ActiveProduct.Name. Min/max and lower/upper follow ShowAnalysisValues alone.
        formContext.AddFieldCheckBox(BestmixToken.Field_Analysis,
                x => x.Settings.Analysis,
                OnIsDeviationReportAnalysisSelected).WithIndentation(25);

        formContext.AddFieldCheckBox(BestmixToken.Field_RecalculateAnalysis,
                x => x.Settings.DoRecalculateAnalysisValues)
            .WithDynamicIsVisible(() => ShowDeviationRecalculateAnalysis)
            .WithIndentation(50);

        formContext.AddFieldCheckBox(
                BestmixToken.Field_MinimumMaximum,
                x => x.Settings.AnalysisMinMax)
            .WithDynamicIsVisible(() => ShowAnalysisValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.UiLabel_LowerLimitUpperLimit,
                x => x.Settings.AnalysisLowerLimitUpperLimit)
            .WithDynamicIsVisible(() => ShowAnalysisValues)
            .WithIndentation(50);

        if (_wds.SwingEnabled())
        {
            formContext.AddFieldCheckBox(
                    BestmixToken.UiLabel_SwingMinSwingMax,
                    x => x.Settings.AnalysisSwingMinSwingMax)
                .WithDynamicIsVisible(() => ShowAnalysisSwingMinMax)
                .WithIndentation(50);
        }

        // The External sum, ratio and combination checkboxes and Declaration show only while
        // ShowExternalConstraints is true. Their child rows use separate flags set by the checkbox
        // handlers.
        formContext.AddFieldCheckBox(BestmixToken.Field_ExternalSum,
                x => x.Settings.ExternalSum,
                OnIsDeviationReportExternalSumSelected).WithDynamicIsVisible(() => ShowExternalConstraints)
            .WithIndentation(25);

        formContext.AddFieldLabel(NorrorelTranslateToken.Field_Value).WithDynamicIsVisible(() => ShowExternalSumValues)
            .WithIndentation(50);

        formContext.AddFieldCheckBox(
                GetCompositionDisplayValue(),
                x => x.Settings.ExternalSumValueType)
            .WithDynamicIsVisible(() => ShowExternalSumValues)
            .WithIndentation(75);

        formContext.AddFieldCheckBox(
                BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit!
                    .DescriptionOrNoDescription),
                x => x.Settings.ExternalSumIngoingWeight)
            .WithDynamicIsVisible(() => ShowExternalSumValues)
            .WithIndentation(75);
        formContext.AddFieldCheckBox(
                NorrorelTranslateToken.Field_Type,
                x => x.Settings.ExternalSumConstraintType)
            .WithDynamicIsVisible(() => ShowExternalSumValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.Field_MinimumMaximum,
                x => x.Settings.ExternalSumMinMax)
            .WithDynamicIsVisible(() => ShowExternalSumValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.UiLabel_LowerLimitUpperLimit,
                x => x.Settings.ExternalSumLowerUpper)
            .WithDynamicIsVisible(() => ShowExternalSumValues)
            .WithIndentation(50);

        // Unlike the composition and analysis swing rows, this one reuses ShowExternalSumValues.
        // It therefore follows the External sum checkbox and does not check ValidateWith
        // separately.
        if (_wds.SwingEnabled())
        {
            formContext.AddFieldCheckBox(
                    BestmixToken.UiLabel_SwingMinSwingMax,
                    x => x.Settings.ExternalSumSwingMinMax)
                .WithDynamicIsVisible(() => ShowExternalSumValues)
                .WithIndentation(50);
        }

        formContext.AddFieldCheckBox(BestmixToken.Field_ExternalRatio,
                x => x.Settings.ExternalRatio,
                OnIsDeviationReportExternalRatioSelected).WithDynamicIsVisible(() => ShowExternalConstraints)
            .WithIndentation(25);

        formContext.AddFieldLabel(NorrorelTranslateToken.Field_Value).WithDynamicIsVisible(() => ShowExternalRatioValues)
            .WithIndentation(50);

        // The ratio group has no value-type row, only ingoing weight, type, min/max and
        // lower/upper.
        formContext.AddFieldCheckBox(
                BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem.CompositionUnit!
                    .DescriptionOrNoDescription),
                x => x.Settings.ExternalRatioIngoingWeight)
            .WithDynamicIsVisible(() => ShowExternalRatioValues)
            .WithIndentation(75);
        formContext.AddFieldCheckBox(
                NorrorelTranslateToken.Field_Type,
                x => x.Settings.ExternalRatioConstraintType)
            .WithDynamicIsVisible(() => ShowExternalRatioValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.Field_MinimumMaximum,
                x => x.Settings.ExternalRatioMinMax)
            .WithDynamicIsVisible(() => ShowExternalRatioValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(
                BestmixToken.UiLabel_LowerLimitUpperLimit,
                x => x.Settings.ExternalRatioLowerUpper)
            .WithDynamicIsVisible(() => ShowExternalRatioValues)
            .WithIndentation(50);

        formContext.AddFieldCheckBox(BestmixToken.Field_ExternalCombination,
                x => x.Settings.ExternalCombination,
                OnIsDeviationReportExternalCombinationSelected).WithDynamicIsVisible(() => ShowExternalConstraints)
            .WithIndentation(25);

        // The combination group has just the min/max row.
        formContext.AddFieldCheckBox(
                BestmixToken.Field_MinimumMaximum,
                x => x.Settings.ExternalCombinationMinMax)
            .WithDynamicIsVisible(() => ShowExternalCombinationValues)
            .WithIndentation(50);
        formContext.AddFieldCheckBox(BestmixToken.Navigation_Declaration,
                x => x.Settings.Declaration)
            .WithDynamicIsVisible(() => ShowExternalConstraints)
            .WithIndentation(25);

        // Overview has no dynamic visibility lambda, so it does not react to any of the handlers
        // below.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_Overview,
                x => x.Settings.Overview)
            .WithIndentation(25);

        // The entity is assigned only after all fields exist. The whole context then replaces
        // GeneralSettingsFormContext.
        formContext.Entity = Entity;
        GeneralSettingsFormContext = formContext;
    }

    /// <summary>
    /// Example: when the box is checked with ValidateType Recipe.Name and ValidateWith
    /// RecipeConstraints.Name, all three flags become true. With ValidateType ActiveProduct.Name,
    /// the rounded-batch row stays hidden. Unchecking clears all three.
    /// </summary>
    async Task OnIsDeviationReportCompositionSelected(bool isSelected)
    {
        ShowCompositionValues = isSelected;
        ShowRoundedBatch = isSelected && Entity.Settings.ValidateType == BestmixRecipeCompositionDisplayType.Recipe.Name;
        ShowCompositionSwingMinMax =
            isSelected && Entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// Only one flag is needed because every consolidated child row reads
    /// ShowConsolidatedCompositionValues.
    /// </summary>
    async Task OnIsDeviationReportConsolidatedCompositionSelected(bool isSelected)
    {
        ShowConsolidatedCompositionValues = isSelected;
        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// The flags are computed from newValue, not Entity.Settings.ValidateType, and each is combined
    /// with whether its parent group is showing. Example: when composition is showing and newValue
    /// is Recipe.Name, ShowRoundedBatch becomes true. ShowDeviationRecalculateAnalysis then becomes
    /// false, because it needs ActiveProduct.Name.
    /// </summary>
    async Task OnChangeValidateType(string newValue)
    {
        ShowRoundedBatch =
            ShowCompositionValues && newValue == BestmixRecipeCompositionDisplayType.Recipe.Name;
        ShowDeviationRecalculateAnalysis =
            ShowAnalysisValues && newValue == BestmixRecipeCompositionDisplayType.ActiveProduct.Name;
        // The value is written through the same SetSettingsEnum helper the deviation lookup uses,
        // keyed by property name.
        await SetSettingsEnum(newValue, nameof(Configuration.Settings.ValidateType));
        await FlagIsDirty(true);
    }

    /// <summary>
    /// Swing flags become true only for RecipeConstraints.Name, and only while their parent group
    /// shows. The same test gates the external block.
    /// </summary>
    async Task OnChangeValidateWith(string newValue)
    {
        ShowAnalysisSwingMinMax = ShowAnalysisValues &&
                                  newValue == BestmixValidateWithConstraints.RecipeConstraints.Name;
        ShowCompositionSwingMinMax = ShowCompositionValues &&
                                     newValue == BestmixValidateWithConstraints.RecipeConstraints.Name;
        // This must be set before the three lines below, because they read it.
        ShowExternalConstraints = newValue == BestmixValidateWithConstraints.RecipeConstraints.Name;
        // The external value flags are rebuilt from the stored checkboxes. Example: switching away
        // from RecipeConstraints hides them all but leaves ExternalSum and the other stored
        // checkboxes untouched. Switching back then shows again only the groups whose checkbox is
        // still set.
        ShowExternalSumValues = ShowExternalConstraints && Entity.Settings.ExternalSum;
        ShowExternalRatioValues = ShowExternalConstraints && Entity.Settings.ExternalRatio;
        ShowExternalCombinationValues = ShowExternalConstraints && Entity.Settings.ExternalCombination;
        await SetSettingsEnum(newValue, nameof(Configuration.Settings.ValidateWith));
        await FlagIsDirty(true);
    }

    /// <summary>
    /// This mirrors the composition handler. Swing min/max needs RecipeConstraints.Name, and
    /// recalculate needs ActiveProduct.Name, each read from the current Entity.Settings.
    /// </summary>
    async Task OnIsDeviationReportAnalysisSelected(bool isSelected)
    {
        ShowAnalysisValues = isSelected;
        ShowAnalysisSwingMinMax =
            isSelected && Entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
        ShowDeviationRecalculateAnalysis = isSelected &&
                                           Entity.Settings.ValidateType == BestmixRecipeCompositionDisplayType.ActiveProduct.Name;
        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// Only this group's value flag changes. Whether the checkbox itself shows is left to
    /// ShowExternalConstraints.
    /// </summary>
    async Task OnIsDeviationReportExternalSumSelected(bool isSelected)
    {
        ShowExternalSumValues = isSelected;
        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// This works the same way as the external-sum handler, but for the ratio rows.
    /// </summary>
    async Task OnIsDeviationReportExternalRatioSelected(bool isSelected)
    {
        ShowExternalRatioValues = isSelected;
        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// This controls the combination min/max row, the only child of this checkbox.
    /// </summary>
    async Task OnIsDeviationReportExternalCombinationSelected(bool isSelected)
    {
        ShowExternalCombinationValues = isSelected;
        await FlagIsDirty(isSelected);
    }
}
