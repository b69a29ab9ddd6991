/*
 * Builds the grid contexts for four detail grids of the recipe audit trail: extra material
 * constraints, analysis, nutrient constraints and parameters. Each method creates a
 * NorrorelGridContext for its row type and adds columns in display order. The sub-recipe and
 * dimension columns are added only when the matching application setting is on. It then binds
 * DynamicItems to a row collection property, loads the saved user settings under a key for that
 * grid, and assigns the finished context to a detail-view property. Analysis value cells also get
 * a decorator, and parameter value columns get a command that opens a table dialog.
 */
using Autofac;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using System;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
{
    private void SetDetailViewExtraMaterialConstraintsGridContext()
    {
        var context = new NorrorelGridContext<AuditTrailExtraMaterialConstraintsHistoryGridDataRow>();
        // The decimal count is read once, when the context is built, and is used for both value
        // columns of every row. The analysis, nutrient and parameter grids instead take a decimal
        // count from each row.
        var numberOfDecimals = GetCompositionDecimals();

        // The sub-recipe column comes first when present, because columns are added in the order
        // they should appear. The other three grids repeat the same conditional pattern.
        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
            context.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // The extended description column is registered but starts hidden.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        if (_applicationSettings.UseDimensions)
            context.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
        context.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        context.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, false, numberOfDecimals);
        context.AddFieldNumeric(NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, false, numberOfDecimals);
        context.AddFieldLabel(NorrorelTranslateToken.Field_OldType, x => x.OldType);
        context.AddFieldLabel(NorrorelTranslateToken.Field_NewType, x => x.NewType);

        // DynamicItems is a lambda, so the grid reads ExtraMaterialConstraintsRows each time it
        // asks for items. A collection assigned to that property later is picked up without
        // rebuilding the context.
        context.DynamicItems = () => ExtraMaterialConstraintsRows;
        // Each grid uses its own key, so its column layout and other control settings are stored
        // apart from the other audit trail grids.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_ExtraMaterialConstraintsGrid);

        // The property is assigned only after all columns and settings are configured, so a
        // consumer never sees a partly built context.
        DetailViewExtraMaterialConstraintsGridContext = context;
    }

    private void SetDetailViewAnalysisGridContext()
    {
        var context = new NorrorelGridContext<AuditTrailRecipeAnalysisHistoryGridDataRow>();

        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
            context.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        if (_applicationSettings.UseDimensions)
            context.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        context.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // A variable-type column takes its data type and decimal count from each row, so rows of
        // different types can share one column. The string passed to the decorator must match the
        // nameof comparison in AnalysisValueDecorator, or no icon is ever added.
        context.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, x => x.NumberOfDecimals)
            .WithDecorator(x => AnalysisValueDecorator(x, "VisualOldValue", _recipe.AllowManualAnalysis));

        context.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, x => x.NumberOfDecimals)
            .WithDecorator(x => AnalysisValueDecorator(x, "VisualNewValue", _recipe.AllowManualAnalysis));

        // AnalysisRows is read lazily here, in the same way as the other grids.
        context.DynamicItems = () => AnalysisRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_AnalysisGrid);

        DetailViewAnalysisGridContext = context;
    }

    /// <summary>
    /// For example, for an old-value cell whose row has OldSupplyFromEquation true, with
    /// allowManualAnalysis false, the cell gets the equation icon with the calculated-by-equation
    /// message. With allowManualAnalysis true, the decoration has no icons.
    /// </summary>
    private static NorrorelGridCellDecoration AnalysisValueDecorator(RowCellValue x, string fieldName, bool allowManualAnalysis)
    {
        // The cast assumes the decorator is attached only to the analysis grid. A row of any other
        // type throws InvalidCastException.
        var row = (AuditTrailRecipeAnalysisHistoryGridDataRow)x.CurrentRow;
        var decoration = new NorrorelGridCellDecoration();

        var isEquationCell = (fieldName == nameof(AuditTrailRecipeAnalysisHistoryGridDataRow.VisualOldValue) && row.OldSupplyFromEquation)
            || (fieldName == nameof(AuditTrailRecipeAnalysisHistoryGridDataRow.VisualNewValue) && row.NewSupplyFromEquation);

        // An unmatched field name leaves isEquationCell false, so an empty decoration is returned.
        if (!allowManualAnalysis && isEquationCell)
            decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));

        return decoration;
    }

    private void SetDetailViewNutrientConstraintsGridContext()
    {
        var context = new NorrorelGridContext<AuditTrailNutrientConstraintsHistoryGridDataRow>();

        // This grid binds its sub-recipe column to SubItem, not to SubRecipe as the other grids
        // do.
        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
            context.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubItem);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        if (_applicationSettings.UseDimensions)
            context.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
        context.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // These value columns have no decorator, so nutrient constraint values from equations are
        // shown without an icon.
        context.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, x => x.NumberOfDecimals);
        context.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, x => x.NumberOfDecimals);

        context.DynamicItems = () => NutrientConstraintsRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_NutrientsConstraintsGrid);

        DetailViewNutrientConstraintsGridContext = context;
    }

    private void SetDetailViewParametersGridContext()
    {
        var context = new NorrorelGridContext<AuditTrailParametersHistoryGridDataRow>();

        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
            context.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        if (_applicationSettings.UseDimensions)
            context.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        context.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // Parameter values can be list values, so this column also gets the row's ListValues, a
        // width argument of 2000 and a command that opens a table value in the table dialog.
        // The other grids pass null for list values.
        context.AddFieldVariableType(
                "Old value",
                NorrorelTranslateToken.Field_OldValue,
                x => x.VisualOldValue,
                x => x.DataType,
                x => x.ListValues,
                x => x.NumberOfDecimals,
                2000)
            .WithCommand(CommandBuilder.Create(o => ShowTableParameterDialog(o, x => x.VisualOldValue)))
            .WithAlwaysShowTableImageAndEditButton(true)
            .WithUseMultiLanguageTextLabel(true);

        // This mirrors the old-value column, but the dialog command reads VisualNewValue, so it
        // opens the new table value.
        context.AddFieldVariableType(
                "New value",
                NorrorelTranslateToken.Field_NewValue,
                x => x.VisualNewValue,
                x => x.DataType,
                x => x.ListValues,
                x => x.NumberOfDecimals,
                2000)
            .WithCommand(CommandBuilder.Create(o => ShowTableParameterDialog(o, x => x.VisualNewValue)))
            .WithAlwaysShowTableImageAndEditButton(true)
            .WithUseMultiLanguageTextLabel(true);

        // ParametersRows is evaluated each time the grid requests items.
        context.DynamicItems = () => ParametersRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_ParametersGrid);

        DetailViewParametersGridContext = context;
    }
}
