/*
 * Builds the column layouts for four audit-trail detail grids of the recipe view model: parameter
 * settings, material constraints, main material constraints and consolidated material constraints.
 * Each method creates a NorrorelGridContext for its row type and adds columns one after another,
 * with some columns included only when an _applicationSettings flag is set. It then binds the rows
 * through a lambda, attaches the user's stored grid settings under a key for that grid, and stores
 * the finished context in a DetailView property as the last step. The three material grids format
 * old and new values with the decimal count from GetCompositionDecimals, while the parameter
 * settings grid uses a fixed two decimals.
 */
using System.Dynamic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

using System;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;

public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
{
    /// <summary>
    /// Builds the parameter settings history grid. The SubRecipe, Version and Dimension columns are
    /// each added only when their setting flag is true, so the column set depends on the flags at
    /// the moment this runs.
    /// </summary>
    private void SetDetailViewParameterSettingsGridSettings()
    {
        var gridContext = new NorrorelGridContext<AuditTrailParameterSettingsHistoryGridDataRow>();

        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);
        }

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

        if (_applicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        }

        if (_applicationSettings.UseDimensions)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // Old and new values go through a variable-type field whose format follows each row's
        // DataType, with a fixed precision of 2 rather than the composition decimals used by the
        // material grids.
        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, 2);
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, 2);

        // The lambda reads ParameterSettingsRows each time it is invoked, so the grid sees
        // whatever collection the property holds then, not the one present when the context was
        // built.
        gridContext.DynamicItems = () => ParameterSettingsRows;

        // Layout choices the user has saved are loaded from, or created under, a key used only by
        // this grid, so the four grids keep separate settings.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_ParameterSettingsGrid);
        // The context is assigned only after it is fully configured, so anything reading this
        // property gets the complete column set.
        DetailViewParameterSettingsGridContext = gridContext;
    }

    /// <summary>
    /// Builds the material constraints history grid. Unlike the parameter settings grid, it always
    /// shows the Version column and adds image, extended description, old and new type and action
    /// columns.
    /// </summary>
    private void SetDetailViewMaterialConstraintsGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailMaterialConstraintsHistoryGridDataRow>();
        // Read once and shared by both value columns, so old and new values always show the same
        // number of decimals.
        var numMaterialsDecimals = GetCompositionDecimals();

        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
        {
            // This column reads SubItem, not a SubRecipe member as the other grids do.
            gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubItem);
        }

        // The Code column also shows the row's Image next to the code text.
        gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // Extended description is registered but starts hidden, so it is available in the grid
        // without taking space by default.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

        if (_applicationSettings.UseDimensions)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // Value columns use the row's DataType to pick their format, with the composition decimal
        // count as precision.
        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, numMaterialsDecimals);
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, numMaterialsDecimals);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_OldType, x => x.OldType);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_NewType, x => x.NewType);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Action, x => x.Action);

        gridContext.DynamicItems = () => MaterialConstraintsRows;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_MaterialConstraintsGrid);
        DetailViewMaterialConstraintsGridContext = gridContext;
    }

    /// <summary>
    /// Builds the main material constraints history grid. The SubRecipe column is always present
    /// here, the Version column is absent, and values are plain numeric columns.
    /// </summary>
    private void SetDetailViewMainMaterialConstraintsGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailMainMaterialConstraintsHistoryGridDataRow>();
        var numMaterialsDecimals = GetCompositionDecimals();

        gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

        if (_applicationSettings.UseDimensions)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        // Unlike the other grids, SubRecipe is not tied to RecipeAuditTrailIncludeSubRecipes, and
        // its extended description is added hidden.
        gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);
        gridContext.AddFieldLabel(BestmixToken.Field_SubRecipeExtendedDescription, x => x.SubRecipeExtendedDescription).WithIsVisible(false);

        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // The false argument and numMaterialsDecimals are passed the same way to both value
        // columns, so old and new values are formatted alike.
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, false, numMaterialsDecimals);
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, false, numMaterialsDecimals);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_OldType, x => x.OldType);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_NewType, x => x.NewType);

        gridContext.DynamicItems = () => MainMaterialConstraintsRows;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_MainMaterialConstraintsGrid);
        DetailViewMainMaterialConstraintsGridContext = gridContext;
    }
    
    /// <summary>
    /// Builds the consolidated material constraints history grid. It is like the main grid but
    /// shows SubRecipe only when the flag is set, has no Site column, and shows Code as plain text
    /// without an image.
    /// </summary>
    private void SetDetailViewConsolidatedMaterialConstraintsGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow>();
        var numMaterialsDecimals = GetCompositionDecimals();

        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);
        }

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

        if (_applicationSettings.UseDimensions)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        // Values are numeric columns with the composition decimals, matching the main grid rather
        // than the variable-type columns of the material constraints grid.
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, false, numMaterialsDecimals);
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, false, numMaterialsDecimals);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_OldType, x => x.OldType);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_NewType, x => x.NewType);

        // The lambda reads ConsolidatedMaterialConstraintsRows on each call, so replacing that
        // collection later is picked up without rebuilding the context.
        gridContext.DynamicItems = () => ConsolidatedMaterialConstraintsRows;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_ConsolidatedMaterialConstraintsGrid);
        DetailViewConsolidatedMaterialConstraintsGridContext = gridContext;
    }
}
