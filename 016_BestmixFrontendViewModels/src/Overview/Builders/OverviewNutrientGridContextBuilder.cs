/*
 * Sets up the overview grid for nutrients. Nutrient-specific columns for unit type, nutrient type,
 * expressions, unit, analysis method and sequence sit between the shared default fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewNutrientGridContextBuilder : OverviewGridContextBuilderBase<OverviewNutrient>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();

        // Unit type and nutrient type are renamed to their property name followed by
        // TranslateTokenTokenTranslatedValue. Because the name is built with nameof, renaming the
        // property also changes the field name.
        Context.AddFieldLabel(BestmixToken.Field_UnitType, nameof(OverviewNutrient.UnitType))
            .WithName($"{nameof(OverviewNutrient.UnitType)}TranslateTokenTokenTranslatedValue");
        Context.AddFieldLabel(BestmixToken.Field_NutrientType, nameof(OverviewNutrient.DomainSubType))
            .WithName($"{nameof(OverviewNutrient.DomainSubType)}TranslateTokenTokenTranslatedValue");
        // Expressions is a checkbox bound to UserExpressionStoredHasExpression. It passes
        // BestmixImage.Equation and NorrorelImage.None as images and turns on checkbox auto-filter
        // options.
        Context.AddFieldCheckBox(BestmixToken.Field_Expressions, nameof(OverviewNutrient.UserExpressionStoredHasExpression),
                false, null, false, null, BestmixImage.Equation, NorrorelImage.None)
            .WithShowCheckboxAutoFilterOptions(showCheckboxAutoFilterOptions: true);

        Context.AddFieldLabel(BestmixToken.Field_Unit, nameof(OverviewNutrient.UnitDescriptionOrNoDescription));
        Context.AddFieldLabel(BestmixToken.Field_AnalysisMethod, nameof(OverviewNutrient.AnalysisMethodDescription));
        // The sequence field is named SequenceValue. The object returned by WithName then has its
        // HorizontalAlignment assigned Center directly, instead of through WithAlignment.
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, nameof(OverviewNutrient.Sequence))
                .WithName($"{nameof(OverviewNutrient.Sequence)}Value")
            .HorizontalAlignment = NorrorelGridFieldAlignment.Center;

        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
