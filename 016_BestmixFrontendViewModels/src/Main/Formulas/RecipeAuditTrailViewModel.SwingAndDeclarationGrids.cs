/*
 * Builds the grid contexts for four audit-trail detail views of a recipe: swing history,
 * declaration history, list-of-ingredients history and production-parameter history. Each method
 * creates a typed grid context, adds header columns and then old/new value columns, and some
 * columns depend on application settings. Each method points the grid at a row collection through
 * a lambda, loads the grid's own user setting, and stores the finished context in a property. None
 * of the methods depends on another's result, so they can run in any order.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Autofac;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Newtonsoft.Json;
using System;
using System.Buffers.Text;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Bestmix.Domain.NorrorelEnums;
using System.Windows.Media.Media3D;
using System.CodeDom;
using Newtonsoft.Json.Serialization;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
    {
        /// <summary>
        /// Builds the swing history grid. Its old and new value columns take their data type and
        /// decimal count from each row, so one grid can show values of different types and
        /// precision.
        /// </summary>
        private void SetDetailViewSwingGridContext()
        {
            // Sub-recipe and dimension columns are added only when their application settings are
            // on.
            var gridContext = new NorrorelGridContext<AuditTrailSwingHistoryGridDataRow>();

            // Header
            if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
                gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);

            // The code column also shows the row's image next to the code text.
            gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            // The extended description column is added but set not visible.
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

            if (_applicationSettings.UseDimensions)
                gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

            gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

            // Detail lines
            gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, x => x.NumberOfDecimals);
            gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, x => x.NumberOfDecimals);

            gridContext.AddFieldLabel(BestmixToken.Field_OldDeviationType, x => x.OldDeviationType);
            gridContext.AddFieldLabel(BestmixToken.Field_NewDeviationType, x => x.NewDeviationType);

            // The lambda reads SwingRows each time it is called, so if the property is later given
            // a new collection, the grid gets it without a new context.
            gridContext.DynamicItems = () => SwingRows;
            // Each grid has its own settings key, so the four grids keep their user settings
            // apart.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_SwingGrid);
            DetailViewSwingGridContext = gridContext;
        }

        /// <summary>
        /// Builds the declaration history grid. Its old and new values are bold rich text, not
        /// typed values, so they are not formatted by data type or decimals.
        /// </summary>
        private void SetDetailViewDeclarationGridContext()
        {
            var gridContext = new NorrorelGridContext<AuditTrailRecipeDeclarationHistoryGridDataRow>();

            // Header
            gridContext.AddFieldLabel(BestmixToken.Field_DeclarationSet, x => x.DeclarationSet);
            // Shows the row's ParentDisplayValue under the "included in" label.
            gridContext.AddFieldLabel(BestmixToken.UiLabel_IncludedIn, x => x.ParentDisplayValue);
            gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            // Only this grid has a version column.
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

            if (_applicationSettings.UseDimensions)
                gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

            gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

            // Detail lines
            gridContext.AddFieldLabelRichText(NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, NorrorelTextStyle.Bold);
            gridContext.AddFieldLabelRichText(NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, NorrorelTextStyle.Bold);

            gridContext.DynamicItems = () => RecipeDeclarationRows;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_DeclarationGrid);
            DetailViewRecipeDeclarationGridContext = gridContext;
        }

        /// <summary>
        /// Builds the list-of-ingredients history grid. It uses a single decimal count, read from
        /// the user's composition-decimals setting, for every row.
        /// </summary>
        private void SetDetailViewListOfIngredientsGridContext()
        {
            var gridContext = new NorrorelGridContext<AuditTrailRecipeListOfIngredientsHistoryGridDataRow>();

            var numberOfDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);

            // If no value is stored the count falls back to 4; otherwise the stored JSON is parsed
            // as an int, so a stored "3" gives 3 decimals.
            var compositionDecimals = numberOfDecimals == null ? 4 : numberOfDecimals.FromJson<int>();

            // Header
            gridContext.AddFieldLabel(BestmixToken.UiLabel_Label, x => x.Label);
            // The description here is bold rich text, while the other grids show it as a plain
            // label.
            gridContext.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, x => x.Description, NorrorelTextStyle.Bold);

            if (_applicationSettings.UseDimensions)
                gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);

            gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

            // Detail lines
            gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, compositionDecimals);
            gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, compositionDecimals);

            gridContext.DynamicItems = () => ListOfIngredientsRows;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_ListOfIngredientsGrid);
            DetailViewListOfIngredientsGridContext = gridContext;
        }

        /// <summary>
        /// Builds the production-parameter history grid. It adds no site, customer or dimension
        /// column but adds a unit column, and it shows the code without an image.
        /// </summary>
        private void SetDetailViewProductionParametersGridContext()
        {
            var gridContext = new NorrorelGridContext<AuditTrailProductionParametersHistoryGridDataRow>();

            // Header
            if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
                gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
            gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
            
            // Detail lines
            gridContext.AddFieldVariableType("Old value", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, 2, 2000);
            gridContext.AddFieldVariableType("New value", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, 2, 2000);

            // As in the other grids, the lambda reads ProductionParametersRows each time it is
            // called, not once.
            gridContext.DynamicItems = () => ProductionParametersRows;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_ProductionParametersGrid);
            DetailViewProductionParametersGridContext = gridContext;
        }
    }
}
